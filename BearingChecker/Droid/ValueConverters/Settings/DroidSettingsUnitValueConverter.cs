/*
 * Two-way converter that ties one checkable unit option to UnitType: parameter 0 stands for Metric
 * and any other value for Imperial.
 */
using System;
using System.Globalization;
using BearingChecker.Core.Models;
using MvvmCross.Platform.Converters;

namespace BearingChecker.Droid.ValueConverters.Settings
{
    public class DroidSettingsUnitValueConverter : MvxValueConverter<UnitType, bool>
    {
        protected override bool Convert(UnitType value, Type targetType, object parameter, CultureInfo culture)
        {
            if ((long)parameter == 0)
            {
                return value == UnitType.Metric;
            }
            return value == UnitType.Imperial;
        }

        protected override UnitType ConvertBack(bool value, Type targetType, object parameter, CultureInfo culture)
        {
            // The parameter must be a boxed long. Unchecking an option selects the other unit, so
            // unchecking option 0 yields Imperial.
            if ((long)parameter == 0)
            {
                return value ? UnitType.Metric : UnitType.Imperial;
            }
            return value ? UnitType.Imperial : UnitType.Metric;
        }
    }
}
