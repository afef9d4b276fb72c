/*
 * Two-way converter that binds one checkable speed option to a SpeedCategory value; the parameter
 * chooses the option, with 0 for High, 1 for Medium and any other value for Low.
 */
using System;
using System.Globalization;
using static BearingChecker.Core.WlsCore.Measurement;
using MvvmCross.Platform.Converters;

namespace BearingChecker.Droid.ValueConverters.Settings
{
    public class DroidSettingsRPMValueConverter : MvxValueConverter<SpeedCategory, bool>
    {
        protected override bool Convert(SpeedCategory value, Type targetType, object parameter, CultureInfo culture)
        {
            // The parameter is unboxed to long, so it must arrive as a boxed long; an int or a
            // string throws InvalidCastException.
            if ((long)parameter == 0)
            {
                return value == SpeedCategory.High;
            }
            if ((long)parameter == 1)
            {
                return value == SpeedCategory.Medium;
            }
            return value == SpeedCategory.Low;
        }

        protected override SpeedCategory ConvertBack(bool value, Type targetType, object parameter, CultureInfo culture)
        {
            // Unchecking an option falls back to High, or to Medium for the High option itself;
            // for example, unchecking option 1 gives High.
            if ((long)parameter == 0)
            {
                return value ? SpeedCategory.High : SpeedCategory.Medium;
            }
            if ((long)parameter == 1)
            {
                return value ? SpeedCategory.Medium : SpeedCategory.High;
            }
            return value ? SpeedCategory.Low : SpeedCategory.High;
        }
    }
}
