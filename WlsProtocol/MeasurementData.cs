using System;

namespace WlsProtocol
{
    public enum EnumTypeBinDataFormat
    {
        PCM24BITS
    };

    /// <summary>
    /// One frame of samples, PCM 24-bit (3 bytes, signed, little-endian); the code 8388607 is FullScale g.
    /// Interleaved x,y,z,x,y,z when InterleavedMode, else one axis after the other.
    /// </summary>
    public class MeasurementData : MessageBody
    {
        public EnumTypeBinDataFormat BinDataFormat;
        public byte AxisNumber;
        public ushort SamplingFrequency;
        public ushort SendingPeriod;
        public bool InterleavedMode;
        public float FullScale;
        public byte[] Samples;

        /// <summary>
        /// The samples in g, indexed [axis, sample].
        /// </summary>
        public float[,] GetSamplesInG()
        {
            int total = Samples.Length / 3;
            int count = total / AxisNumber;
            float[,] result = new float[AxisNumber, count];
            for (int i = 0; i < total; i++)
            {
                int code = (Samples[3 * i] | Samples[3 * i + 1] << 8 | Samples[3 * i + 2] << 16) << 8 >> 8;
                float g = code * FullScale / 8388607f;
                if (InterleavedMode)
                {
                    result[i % AxisNumber, i / AxisNumber] = g;
                }
                else
                {
                    result[i / count, i % count] = g;
                }
            }
            return result;
        }
    }

    public class WlsSensorDataArgs : EventArgs
    {
        public WlsSensorDataArgs(MeasurementData data)
        {
            Data = data;
        }

        public MeasurementData Data { get; }
    }
}
