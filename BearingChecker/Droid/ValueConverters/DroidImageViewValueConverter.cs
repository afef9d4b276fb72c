/*
 * Value converter that turns a string into a Bitmap: the string is tried first as a file path,
 * then as a drawable name, with the "roulement" drawable as the fallback. Failures yield a 1x1
 * blank bitmap rather than null.
 */
using System;
using System.Globalization;
using Android.Content.Res;
using Android.Graphics;
using Android.Support.V4.Content;
using BearingChecker.Droid.Extensions;
using Java.IO;
using MvvmCross.Platform.Converters;

namespace BearingChecker.Droid.ValueConverters
{
    public class DroidImageViewValueConverter : MvxValueConverter<string, Bitmap>
    {
        protected override Bitmap Convert(string value, Type targetType, object parameter, CultureInfo culture)
        {
            // The parameter is cast directly, so it must be null or a string; "BEARING_MAIN_IMG"
            // makes an empty value show the default picture.
            var param = (string)parameter;
            if (String.IsNullOrEmpty(value) && param == "BEARING_MAIN_IMG")
            {
                return GetBitmapFromResources("roulement");
            }

            // Only when no file exists at the value's path is the value taken as a drawable name;
            // an unknown name ends as the blank bitmap.
            if (value != null)
            {
                var bitmap = GetBitmapFromFile(value);
                if (bitmap != null)
                {
                    return bitmap;
                }

                return GetBitmapFromResources(value);
            }

            // Reached only for a null value without the BEARING_MAIN_IMG parameter.
            return GetBitmapFromResources("roulement");
        }

        private Bitmap GetBitmapFromFile(string pPath)
        {
            File file = new File(pPath);
            if (file.Exists())
            {
                var options = GetBitmapOptionsOfImage(pPath);

                // A file that exists but cannot be decoded gives the blank bitmap, not null, so
                // Convert does not go on to look in resources.
                Bitmap bitmap = BitmapFactory.DecodeFile(pPath);
                if (bitmap == null)
                {
                    return GetEmptyBitmap();
                }

                return bitmap;
            }

            return null;
        }

        private Bitmap GetBitmapFromResources(string pRessName)
        {
            Resources resources = Android.App.Application.Context.Resources;

            int resourceId = resources.GetIdentifier(pRessName, "drawable", Android.App.Application.Context.PackageName);
            if (resourceId != 0)
            {
                Android.Graphics.Drawables.Drawable drawable = ContextCompat.GetDrawable(Android.App.Application.Context, resourceId);
                if (drawable != null)
                {
                    return drawable.ToBitmap();
                }
            }

            return GetEmptyBitmap();
        }

        private BitmapFactory.Options GetBitmapOptionsOfImage(string pPath)
        {
            BitmapFactory.Options options = new BitmapFactory.Options();
            // With InJustDecodeBounds set, decoding fills only the size fields of the options and
            // returns no pixels.
            options.InJustDecodeBounds = true;
            BitmapFactory.DecodeFile(pPath, options);

            return options;
        }

        private Bitmap GetEmptyBitmap()
        {
            return Bitmap.CreateBitmap(1, 1, Bitmap.Config.Argb8888);
        }
    }
}
