/*
 * Resolves each menu entry to the integer drawable id from the generated Resource class, for menu
 * views bound to a resource id instead of a bitmap.
 */
using MvvmCross.Platform.Converters;
using System;
using System.Globalization;
using BearingChecker.Core.Models;
using BearingChecker.Core.ViewModels;

namespace BearingChecker.Droid.ValueConverters
{
    /// <summary>
    /// Maps each menu entry to its drawable. Unknown values fall back to the antenna icon, the same
    /// one as SensorInfo.
    /// </summary>
    public class DroidMenuIconValueConverter : MvxValueConverter<MenuIcon, int>
    {
        protected override int Convert(MenuIcon value, Type targetType, object parameter, CultureInfo culture)
        {
            // Several drawables do not share the entry's name, such as Home to installation, Chart
            // to historic, Buy to update and About to help, so a renamed drawable must be changed
            // here.
            switch (value)
            {
                case MenuIcon.SensorInfo:
                    return Resource.Drawable.menu_antenna;
                case MenuIcon.Bearing:
                    return Resource.Drawable.menu_bearing;
                case MenuIcon.Home:
                    return Resource.Drawable.menu_installation;
                case MenuIcon.Screenshot:
                    return Resource.Drawable.menu_file_explorer;
                case MenuIcon.Chart:
                    return Resource.Drawable.menu_historic;
                case MenuIcon.Settings:
                    return Resource.Drawable.menu_settings;
                case MenuIcon.Buy:
                    return Resource.Drawable.menu_update;
                case MenuIcon.About:
                    return Resource.Drawable.menu_help;
                // The fallback returns a real id rather than 0, so a new MenuIcon value without
                // its own case still shows an icon.
                default:
                    return Resource.Drawable.menu_antenna;
            }
        }
    }
}
