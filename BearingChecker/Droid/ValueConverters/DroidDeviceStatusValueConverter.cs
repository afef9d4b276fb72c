/*
 * Value converter that picks the device-detection picture for a BCDeviceStatus, looks it up by
 * drawable name at runtime and renders it to a Bitmap with ToBitmap.
 */
using System;
using System.Globalization;
using Android.Content.Res;
using Android.Graphics;
using Android.Support.V4.Content;
using BearingChecker.Core.Models;
using BearingChecker.Droid.Extensions;
using MvvmCross.Platform.Converters;

namespace BearingChecker.Droid.ValueConverters
{
    public class DroidDeviceStatusValueConverter : MvxValueConverter<BCDeviceStatus, Bitmap>
    {
        /// <summary>
        /// Only a connected device shows the active picture; every other status shows the disabled
        /// one.
        /// </summary>
        protected override Bitmap Convert(BCDeviceStatus value, Type targetType, object parameter, CultureInfo culture)
        {
            Resources resources = Android.App.Application.Context.Resources;
            // The name is resolved with GetIdentifier rather than a Resource.Drawable id, so both
            // names must exist as drawables in the app package; for an unknown name GetIdentifier
            // returns 0.
            string ressName = "";
            switch (value)
            {
                case BCDeviceStatus.Connected:
                    ressName = "wls_detection";
                    break;
                case BCDeviceStatus.Connecting:
                case BCDeviceStatus.Disconnecting:
                case BCDeviceStatus.Disconnected:
                    ressName = "wls_detection_disable";
                    break;
                default:
                    ressName = "wls_detection_disable";
                    break;
            }

            int resourceId = resources.GetIdentifier(ressName, "drawable", Android.App.Application.Context.PackageName);
            // Each call loads and renders the drawable anew; nothing is cached between
            // conversions.
            return ContextCompat.GetDrawable(Android.App.Application.Context, resourceId).ToBitmap();
        }
    }
}
