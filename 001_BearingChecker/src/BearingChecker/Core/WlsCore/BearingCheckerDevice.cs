using WlsProtocol;

using BearingChecker.Core.Accelerometer;
using BearingChecker.Core.AudioBuffer;
using BearingChecker.Core.Managers;
using BearingChecker.Core.Models;
using BearingChecker.Core.WlsCore.Measurement;
using MvvmCross.Platform.Platform;
using Plugin.Media.Abstractions;
using MvvmCross.Platform;

namespace BearingChecker.Core.WlsCore
{
    /// <summary>
    /// Unlike the other handlers here, sender is typed as BearingCheckerDevice, not object.
    /// </summary>
    public delegate void BCDeviceStartMeasurmentError(BearingCheckerDevice sender);

    /// <summary>
    /// pIsReady carries the state, so one handler serves both outcomes.
    /// </summary>
    public delegate void BCDeviceAcquisitionIsReady(BearingCheckerDevice sender, bool pIsReady);
}
