/*
 * The defaults give a metric, linear-axis, medium-speed, low-power, rigidly mounted, triaxial
 * setup with the standard factor and high-frequency acceleration off.
 */
using static BearingChecker.Core.WlsCore.Measurement;

namespace BearingChecker.Core.Models
{
    /// <summary>
    /// The user's measurement settings, saved as settings.json.
    /// </summary>
    public class BCDeviceSetting
    {
        /// <summary>
        /// Json.NET fills a newly constructed object, so a setting missing from the saved file
        /// keeps its default here.
        /// </summary>
        public UnitType Unit { get; set; } = UnitType.Metric;
        public FFTAxisType FFTAxis { get; set; } = FFTAxisType.FFTAxisLinear;
        public SpeedCategory Speed { get; set; } = SpeedCategory.Medium;
        public PowerType Power { get; set; } = PowerType.Low;
        public MountingType Mounting { get; set; } = MountingType.Rigid;
        public DefaultFactorType DefaultFactor { get; set; } = DefaultFactorType.Standard;
        public bool TriaxisMode { get; set; } = true;
        public bool HFAccelerationActive { get; set; }
    }
}
