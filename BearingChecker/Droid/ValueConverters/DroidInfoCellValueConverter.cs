/*
 * Formats a double with exactly two decimals and a '.' separator in any locale: 3.14159 becomes
 * "3.14" and 2 becomes "2.00".
 */
using System;
using System.Globalization;
using MvvmCross.Platform.Converters;

namespace BearingChecker.Droid.ValueConverters
{
    public class DroidInfoCellValueConverter : MvxValueConverter<double, string>
    {
        protected override string Convert(double value, Type targetType, object parameter, CultureInfo culture)
        {
            return string.Format(CultureInfo.InvariantCulture, "{0:0.00}", value);
        }
    }
}
