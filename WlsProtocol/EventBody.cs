using System;

namespace WlsProtocol
{
    public enum EnumTypeSensorMode
    {
        Waiting,
        Ready,
        Factory,
        Autotest,
        Measurement,
        USBD
    };

    public enum EnumTypeEvent
    {
        ModeChanged,
        Battery,
        AutotestResult,
        InactivityTimeout
    };

    /// <summary>
    /// An event from the sensor. Value is the new EnumTypeSensorMode, the battery level (1 to 4),
    /// the autotest result (1 passed, 0 failed) or, for the inactivity timeout, 0.
    /// </summary>
    public class EventBody : MessageBody
    {
        public EnumTypeEvent Type;
        public byte Value;
    }

    public class WlsSensorEventArgs : EventArgs
    {
        public WlsSensorEventArgs(EventBody body)
        {
            Type = body.Type;
            Value = body.Value;
        }

        public EnumTypeEvent Type { get; }
        public byte Value { get; }
    }
}
