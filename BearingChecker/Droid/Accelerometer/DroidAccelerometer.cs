/*
 * Implements IAccelerometer on Android's SensorManager. Initialize fixes the sampling period,
 * StartAccelerometer stores the callback and registers this object as the listener, and each
 * sensor event is passed on in g.
 */
using Android.App;
using Android.Content;
using Android.Hardware;
using Android.Runtime;
using BearingChecker.Core.Accelerometer;
using static BearingChecker.Core.WlsCore.Measurement;

namespace BearingChecker.Droid.Accelerometer
{
    /// <summary>
    /// The phone's accelerometer, read every interval and reported in g.
    /// </summary>
    public class DroidAccelerometer : Java.Lang.Object, IAccelerometer, ISensorEventListener
    {
        private const float STANDARD_GRAVITY = 9.80665f;
        private readonly SensorManager _sensorManager = (SensorManager)Application.Context.GetSystemService(Context.SensorService);
        private int _samplingPeriodUs;
        private OnReceiveLocalAccelerometer _callback;

        public void Initialize(double interval, SettingsInit init)
        {
            // Seconds to microseconds: 0.02 s gives 20000.
            _samplingPeriodUs = (int)(interval * 1000000);
        }

        public void StartAccelerometer(OnReceiveLocalAccelerometer callback)
        {
            _callback = callback;
            // Android reads this value as a delay in microseconds unless it equals one of the
            // SensorDelay constants 0 to 3, and takes it only as a hint.
            _sensorManager.RegisterListener(this, _sensorManager.GetDefaultSensor(SensorType.Accelerometer), (SensorDelay)_samplingPeriodUs);
        }

        public void StopAccelerometer()
        {
            _sensorManager.UnregisterListener(this);
        }

        public void OnSensorChanged(SensorEvent e)
        {
            // Divides m/s² by standard gravity: 19.6133 m/s² gives 2 g.
            _callback?.Invoke(e.Values[0] / STANDARD_GRAVITY, e.Values[1] / STANDARD_GRAVITY, e.Values[2] / STANDARD_GRAVITY);
        }

        public void OnAccuracyChanged(Sensor sensor, [GeneratedEnum] SensorStatus accuracy)
        {
        }
    }
}
