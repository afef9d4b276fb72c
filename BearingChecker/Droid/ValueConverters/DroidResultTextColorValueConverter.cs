/*
 * Chooses the result text colour from the AlarmState: white for Good, Medium and Alert, the three
 * states DroidAlarmStateColorValueConverter colours, and gray for every other state, which gets
 * DISABLE_COLOR there.
 */
using System;
using Android.Graphics;
using static BearingChecker.Core.WlsCore.Measurement;
using MvvmCross.Platform.Converters;

namespace BearingChecker.Droid.ValueConverters
{
    public class DroidResultTextColorValueConverter : MvxValueConverter<AlarmState, Color>
    {
        protected override Color Convert(AlarmState value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == AlarmState.Good || value == AlarmState.Medium || value == AlarmState.Alert)
            {
                return Color.White;
            }

            return Color.Gray;
        }
    }
}
