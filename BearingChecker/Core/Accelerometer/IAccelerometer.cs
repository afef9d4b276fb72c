/*
 * Platform accelerometer contract. BearingCheckerDevice calls Initialize, then StartAccelerometer,
 * which passes each x, y, z reading to the callback until StopAccelerometer.
 */
using static BearingChecker.Core.WlsCore.Measurement;

namespace BearingChecker.Core.Accelerometer
{
    public delegate void OnReceiveLocalAccelerometer(double x, double y, double z);

    public interface IAccelerometer
    {
        void Initialize(double interval, SettingsInit init);
        void StartAccelerometer(OnReceiveLocalAccelerometer callback);
        void StopAccelerometer();
    }
}
