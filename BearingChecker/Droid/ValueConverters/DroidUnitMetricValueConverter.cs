/*
 * Converts in both directions between UnitType and the zero-based choice index of a two-option
 * selector.
 */
using System;
using MvvmCross.Platform.Converters;
using System.Globalization;
using BearingChecker.Core.Models;

namespace BearingChecker.Droid.ValueConverters
{
    public class DroidUnitMetricValueConverter : MvxValueConverter<UnitType, int>
    {
        protected override int Convert(UnitType value, Type targetType, object parameter, CultureInfo culture)
        {
            // Any value other than Imperial, not only Metric, maps to index 0.
            if (value != UnitType.Imperial)
            {
                return 0; //Metric = button 1
            }

            return 1; //Inch = button 2
        }

        protected override UnitType ConvertBack(int value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == 0)
            {
                return UnitType.Metric;
            }

            if (value == 1)
            {
                return UnitType.Imperial;
            }

            // Indices other than 0 and 1 fall back to Metric, so an unknown index round-trips to
            // 0.
            return UnitType.Metric;
        }
    }
}
