/*
 * Shows the view only when the step index is 7, the last step
 * DroidOnboardingStepImageValueConverter maps; any other index makes it Invisible, so it still
 * takes up layout space.
 */
using System;
using System.Globalization;
using Android.Views;
using MvvmCross.Platform.Converters;

namespace BearingChecker.Droid.ValueConverters
{
    public class DroidOnboardingShowAgainValueConverter : MvxValueConverter<int, ViewStates>
    {
        protected override ViewStates Convert(int value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == 7)
            {
                return ViewStates.Visible;
            }
            else
            {
                return ViewStates.Invisible;
            }
        }
    }
}
