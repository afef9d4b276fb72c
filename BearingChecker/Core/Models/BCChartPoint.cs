namespace BearingChecker.Core.Models
{
    /// <summary>
    /// One point of the spectrum chart: a frequency in Hz and its amplitude.
    /// </summary>
    public class BCChartPoint
    {
        public BCChartPoint(float pFrequency, float pAmplitude)
        {
            Frequency = pFrequency;
            Amplitude = pAmplitude;
        }

        public float Frequency { get; set; }
        public float Amplitude { get; set; }
    }
}
