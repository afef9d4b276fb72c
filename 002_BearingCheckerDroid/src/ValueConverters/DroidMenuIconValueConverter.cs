using MvvmCross.Platform.Converters;
using System;
using System.Globalization;
using BearingChecker.Core.Models;
using BearingChecker.Core.ViewModels;

namespace BearingChecker.Droid.ValueConverters
{
    /// <summary>
    /// Maps each menu entry to its drawable. Unknown values fall back to the antenna icon, the same
    /// one as MENU_BLE.
    /// </summary>
    public class DroidMenuIconValueConverter : MvxValueConverter<MenuIcon, int>
    {
        protected override int Convert(MenuIcon value, Type targetType, object parameter, CultureInfo culture)
        {
            switch (value)
            {
                case MenuIcon.MENU_BLE:
                    return Resource.Drawable.menu_antenna;
                case MenuIcon.MENU_ROAD:
                    return Resource.Drawable.menu_bearing;
                case MenuIcon.MENU_INSTALLATION:
                    return Resource.Drawable.menu_installation;
                case MenuIcon.MENU_FILE_EXPLORER:
                    return Resource.Drawable.menu_file_explorer;
                case MenuIcon.MENU_HISTORIC:
                    return Resource.Drawable.menu_historic;
                case MenuIcon.MENU_SETTINGS:
                    return Resource.Drawable.menu_settings;
                case MenuIcon.MENU_UPDATE:
                    return Resource.Drawable.menu_update;
                case MenuIcon.MENU_HELP:
                    return Resource.Drawable.menu_help;
                default:
                    return Resource.Drawable.menu_antenna;
            }
        }
    }
}
