/*
 * Maps a bool to a view visibility: by default true hides the view (Gone) and false shows it,
 * while the parameter string "Reverse" makes true show it instead.
 */
using System;
using System.Globalization;
using Android.Views;
using MvvmCross.Platform.Converters;

namespace BearingChecker.Droid.ValueConverters
{
    public class DroidBoolToVisibilityValueConverter : MvxValueConverter<bool, ViewStates>
    {
        protected override ViewStates Convert(bool value, Type targetType, object parameter, CultureInfo culture)
        {
            if(parameter is string && (string)parameter == "Reverse")
            {
                return value ? ViewStates.Visible : ViewStates.Gone;
            }
            return value ? ViewStates.Gone : ViewStates.Visible;
        }
    }
}
