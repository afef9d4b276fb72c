/*
 * Value converter that turns a battery level byte into the matching indicator bitmap, loaded from
 * app drawables through the application context and rendered by ToBitmap.
 */
using System;
using System.Globalization;
using Android.Graphics;
using Android.Support.V4.Content;
using BearingChecker.Droid.Extensions;
using MvvmCross.Platform.Converters;

namespace BearingChecker.Droid.ValueConverters
{
    public class DroidBatteryLevelValueConverter : MvxValueConverter<byte, Bitmap>
    {
        protected override Bitmap Convert(byte value, Type targetType, object parameter, CultureInfo culture)
        {
            int rRessId = 0;
            // Levels 1 to 4 select indicators 1 to 4; 0 and any value above 4 fall to the default,
            // which shows indicator 1.
            switch (value)
            {
                case 1:
                    rRessId = Resource.Drawable.device_indicator_1;
                    break;
                case 2:
                    rRessId = Resource.Drawable.device_indicator_2;
                    break;
                case 3:
                    rRessId = Resource.Drawable.device_indicator_3;
                    break;
                case 4:
                    rRessId = Resource.Drawable.device_indicator_4;
                    break;
                default:
                    rRessId = Resource.Drawable.device_indicator_1;
                    break;
            }

            // The drawable is looked up on every conversion; no bitmap is cached.
            return ContextCompat.GetDrawable(Android.App.Application.Context, rRessId).ToBitmap();
        }
    }
}
