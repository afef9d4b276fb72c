/*
 * Maps a zero-based onboarding step index to a drawable name string rather than an image, the kind
 * of name DroidImageViewValueConverter resolves when no file has that path.
 */
using System;
using System.Globalization;
using MvvmCross.Platform.Converters;

namespace BearingChecker.Droid.ValueConverters
{
    public class DroidOnboardingStepImageValueConverter : MvxValueConverter<int, string>
    {
        protected override string Convert(int value, Type targetType, object parameter, CultureInfo culture)
        {
            String prefix = "onboarding_step_";
            // Indices 0 to 7 give onboarding_step_one to onboarding_step_eight; negative or larger
            // indices fall back to step one.
            switch (value)
            {
                case 0:
                    return prefix + "one";
                case 1:
                    return prefix + "two";
                case 2:
                    return prefix + "three";
                case 3:
                    return prefix + "four";
                case 4:
                    return prefix + "five";
                case 5:
                    return prefix + "six";
                case 6:
                    return prefix + "seven";
                case 7:
                    return prefix + "eight";
                default:
                    return prefix + "one";
            }
        }
    }
}
