/*
 * Value converter that maps a measurement's AlarmState to the Android colour of its indicator. The
 * palette comes from DroidConstantes through ColorUtils, so each result is fully opaque.
 */
using System;
using System.Globalization;
using BearingChecker.Core.Models;
using static BearingChecker.Core.WlsCore.Measurement;
using BearingChecker.Droid.Utils;
using MvvmCross.Platform.Converters;
using Android.Graphics;


namespace BearingChecker.Droid.ValueConverters
{
    public class DroidAlarmStateColorValueConverter : MvxValueConverter<AlarmState, Android.Graphics.Color>
    {

        //https://www.htmlcsscolor.com/hex/238018

        private readonly Colors disableColorIndicator = new Colors(131, 135, 142);
        private readonly Colors redColorIndicator = new Colors(250, 0, 0);
        private readonly Colors greenColorIndicator = new Colors(36, 252, 36);
        private readonly Colors yellowColorIndicator = new Colors(255, 211, 0);

        /// <summary>
        /// Good, Medium and Alert map to green, yellow and red; these three states are the same
        /// ones DroidResultTextColorValueConverter shows in white text.
        /// </summary>
        protected override Android.Graphics.Color Convert(AlarmState value, Type targetType, object parameter, CultureInfo culture)
        {
            switch (value)
            {
                case AlarmState.Good:
                    return ColorUtils.BCColorToDroidColor(DroidConstantes.GREEN_COLOR);
                case AlarmState.Medium:
                    return ColorUtils.BCColorToDroidColor(DroidConstantes.YELLOW_COLOR);
                case AlarmState.Alert:
                    return ColorUtils.BCColorToDroidColor(DroidConstantes.RED_COLOR);
                // Any other state, including values outside the enum, falls back to DISABLE_COLOR.
                default:
                    return ColorUtils.BCColorToDroidColor(DroidConstantes.DISABLE_COLOR);
            }
        }
    }
}
