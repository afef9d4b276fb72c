/*
 * Maps a zero-based update step index to the preview drawable name update_stepN_preview, where N
 * is one higher; for example 2 gives update_step3_preview, and indices outside 0 to 3 fall back to
 * step 1.
 */
using System;
using System.Globalization;
using MvvmCross.Platform.Converters;

namespace BearingChecker.Droid.ValueConverters
{
    public class DroidUpdateStepValueConverter : MvxValueConverter<int, string>
    {
        protected override string Convert(int value, Type targetType, object parameter, CultureInfo culture)
        {
            switch (value)
            {
                case 0:
                    return "update_step1_preview";
                case 1:
                    return "update_step2_preview";
                case 2:
                    return "update_step3_preview";
                case 3:
                    return "update_step4_preview";
                default:
                    return "update_step1_preview";
            }
        }
    }
}
