/*
 * Immutable event arguments for the device's events: a device mode, an old and a new status, a
 * measurement mode, or the values of a finished record, each set once in its constructor.
 */
using System;
using static BearingChecker.Core.WlsCore.Measurement;

namespace BearingChecker.Core.Models
{
    public class BCDeviceModeEventArgs : EventArgs
    {
        public BCDeviceModeEventArgs(BCDeviceMode pMode)
        {
            Mode = pMode;
        }

        public BCDeviceMode Mode { get; }
    }

    public class BCDeviceStatusEventArgs : EventArgs
    {
        /// <summary>
        /// Both statuses are kept so a handler can tell which transition happened, such as from
        /// connected to disconnected.
        /// </summary>
        public BCDeviceStatusEventArgs(BCDeviceStatus pOldStatus, BCDeviceStatus pNewStatus)
        {
            OldStatus = pOldStatus;
            NewStatus = pNewStatus;
        }

        public BCDeviceStatus OldStatus { get; }
        public BCDeviceStatus NewStatus { get; }
    }

    public class BearingCheckerMeasurementModeArgs : EventArgs
    {
        public BearingCheckerMeasurementModeArgs(BCMeasurementMode pState)
        {
            State = pState;
        }

        public BCMeasurementMode State { get; }
    }

    public class BearingCheckerRecordEndedArgs : EventArgs
    {
        public BearingCheckerRecordEndedArgs(RecordingValues pValues)
        {
            Values = pValues;
        }

        public RecordingValues Values { get; }
    }
}
