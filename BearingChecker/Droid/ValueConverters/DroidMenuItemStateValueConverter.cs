/*
 * Maps a bool to an alpha value: false dims to 0.4 and true is fully opaque, the float form that
 * ImageViewAlphaTargetBinding expects.
 */
using System;
using System.Globalization;
using MvvmCross.Platform.Converters;

namespace BearingChecker.Droid.ValueConverters
{
    public class DroidMenuItemStateValueConverter : MvxValueConverter<bool, float>
    {
        protected override float Convert(bool value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == false)
            {
                return 0.4f;
            }
            else
            {
                return 1f;
            }
        }
    }
}
