/*
 * Turns a measurement alarm state into an Android colour for a bound indicator, reading the shared
 * DroidConstantes colours through ColorUtils so its palette matches the other alarm converters.
 */
using System;
using System.Globalization;
using BearingChecker.Core.Models;
using static BearingChecker.Core.WlsCore.Measurement;
using BearingChecker.Droid.Utils;
using MvvmCross.Platform.Converters;

namespace BearingChecker.Droid.ValueConverters
{

    //https://www.htmlcsscolor.com/hex/238018

    public class DroidIndicatorColorValueConverter : MvxValueConverter<AlarmState, Android.Graphics.Color>
    {

        private readonly Colors disableColorIndicator = new Colors(131, 135, 142);
        private readonly Colors redColorIndicator = new Colors(250, 0, 0);
        private readonly Colors greenColorIndicator = new Colors(36, 252, 36);
        private readonly Colors yellowColorIndicator = new Colors(255, 211, 0);

        /// <summary>
        /// Same mapping as the alarm state colour converter, except an unknown state is fully
        /// transparent, which hides the indicator.
        /// </summary>
        protected override Android.Graphics.Color Convert(AlarmState value, Type targetType, object parameter, CultureInfo culture)
        {
            // Good, Medium and Alert each map to one shared constant, so changing a
            // DroidConstantes colour changes both alarm converters that read it.
            switch (value)
            {
                case AlarmState.Good:
                    return ColorUtils.BCColorToDroidColor(DroidConstantes.GREEN_COLOR);
                case AlarmState.Medium:
                    return ColorUtils.BCColorToDroidColor(DroidConstantes.YELLOW_COLOR);
                case AlarmState.Alert:
                    return ColorUtils.BCColorToDroidColor(DroidConstantes.RED_COLOR);
                default:
                    // Only this branch passes the extra byte argument; with 0 the grey is not
                    // drawn, so an unset state leaves no visible indicator.
                    return ColorUtils.BCColorToDroidColor(DroidConstantes.DISABLE_COLOR, (byte)0);
            }
        }
    }
}
