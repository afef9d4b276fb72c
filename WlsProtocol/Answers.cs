namespace WlsProtocol
{
    /// <summary>
    /// The answer to a command that asks for nothing.
    /// </summary>
    public class Acknowledge : MessageBody
    {
        public bool Accepted;
    }

    /// <summary>
    /// The answer to GetStatus: the sensor's state and what the set commands set.
    /// </summary>
    public class SensorStatus : MessageBody
    {
        public EnumTypeSensorMode Mode;
        public byte BatteryLevel;
        public string FirmwareVersion;
        public EnumTypeBinDataFormat BinDataFormat;
        public ushort SendingPeriod;
        public byte AxisNumber;
        public ushort SamplingFrequency;
        public bool InterleavedMode;
        public bool SensitivityAuto;
        public byte ChannelNumber;
        public float ChannelSensitivityX;
        public float ChannelSensitivityY;
        public float ChannelSensitivityZ;
        public ushort InactivityTimeout;
    }

    /// <summary>
    /// The answer to GetLicense: the licence text last set.
    /// </summary>
    public class SensorLicense : MessageBody
    {
        public string License;
    }
}
