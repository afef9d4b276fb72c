/*
 * Maps a measurement kind to the unit label shown for it, choosing metric or inch-based labels
 * from the device setting's Unit.
 */
using BearingChecker.Core.Managers;
using BearingChecker.Core.Models;

namespace BearingChecker.Core.Utils
{
    public class UnitUtils
    {
        public static string GetUnit(UnitsType pType, BCDeviceSetting pSetting)
        {
            // A null setting yields an empty label rather than a default unit system.
            if (pSetting != null)
            {
                if (pSetting.Unit == UnitType.Metric)
                {
                    switch (pType)
                    {
                        case UnitsType.Velocity:
                        // Velocity and FTTDisplay share one label in both systems; kinds with no
                        // case get an empty string.
                        case UnitsType.FTTDisplay: return "mm/s";
                        case UnitsType.Displacement: return "µm";
                        case UnitsType.Frequency: return "Hz";
                        case UnitsType.Acceleration: return "g";
                        case UnitsType.DefaultFactor: return "DEF";
                        default: return "";
                    }
                }
                else
                {
                    // Every Unit value other than Metric lands here, so it gets the inch-based
                    // labels.
                    switch (pType)
                    {
                        case UnitsType.Velocity:
                        case UnitsType.FTTDisplay: return "inch/s";
                        case UnitsType.Displacement: return "mils";
                        case UnitsType.Frequency: return "Hz";
                        case UnitsType.Acceleration: return "g";
                        case UnitsType.DefaultFactor: return "DEF";
                        default: return "";
                    }
                }
            }
            return "";
        }
    }
}
