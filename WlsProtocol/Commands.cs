/*
 * Plain message classes, one for each command sent to the sensor. Each message's payload is its
 * public fields in declared order. MessageBody.Write and Read serialise them by reflection, so
 * adding, removing or reordering a field changes the wire format.
 */
namespace WlsProtocol
{
    /// <summary>
    /// Sets the format and pace of the measurement frames.
    /// </summary>
    public class SetConfiguration : MessageBody
    {
        /// <summary>
        /// Goes on the wire as a single byte, so the enum's values must fit in 0 to 255.
        /// </summary>
        public EnumTypeBinDataFormat BinDataFormat;
        public ushort SendingPeriod;
        public byte AxisNumber;
        public ushort SamplingFrequency;
        public bool InterleavedMode;
        public bool SensitivityAuto;
    }

    public class SetWifiChannel : MessageBody
    {
        public byte ChannelNumber;
    }

    public class SetSensitivity : MessageBody
    {
        /// <summary>
        /// Each float goes as a 4-byte little-endian IEEE single.
        /// </summary>
        public float ChannelSensitivityX;
        public float ChannelSensitivityY;
        public float ChannelSensitivityZ;
    }

    /// <summary>
    /// Duration in seconds; 0 measures until StopMeasurement.
    /// </summary>
    public class StartMeasurement : MessageBody
    {
        public ushort Duration;
    }

    /// <summary>
    /// Having no fields, this goes as a bare 5-byte header with payload length 0.
    /// </summary>
    public class StopMeasurement : MessageBody
    {
    }

    public class ExecuteAutotest : MessageBody
    {
    }

    public class PowerOff : MessageBody
    {
    }

    /// <summary>
    /// Timeout in minutes.
    /// </summary>
    public class SetInactivityTimeout : MessageBody
    {
        public ushort Timeout;
    }

    public class SetLicense : MessageBody
    {
        /// <summary>
        /// Written with a length prefix and UTF-8 bytes by BinaryWriter; a null value goes as an
        /// empty string.
        /// </summary>
        public string License;
    }

    public class GetStatus : MessageBody
    {
    }

    public class GetLicense : MessageBody
    {
    }
}
