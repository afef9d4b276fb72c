/*
 * Renders any Drawable into a Bitmap so that converters can hand images to bindings that expect
 * bitmaps.
 */
using System;
using Android.Graphics;
using Android.Graphics.Drawables;
using Bitmap = Android.Graphics.Bitmap;

namespace BearingChecker.Droid.Extensions
{
    public static class DrawableExtensions
    {
        public static Bitmap ToBitmap(this Drawable pSelf)
        {
            Bitmap result = null;
            // A BitmapDrawable that already holds a bitmap is returned as is, without drawing.
            if (pSelf is Android.Graphics.Drawables.BitmapDrawable)
            {
                BitmapDrawable b = (BitmapDrawable)pSelf;
                if (b.Bitmap != null)
                {
                    return b.Bitmap;
                }
            }

            // Drawables with no intrinsic size, such as a ColorDrawable reporting -1, get a 1x1
            // bitmap that their colour fills.
            if (pSelf.IntrinsicWidth <= 0 || pSelf.IntrinsicHeight <= 0)
            {
                result = Bitmap.CreateBitmap(1, 1, Bitmap.Config.Argb8888); // Single color bitmap will be created of 1x1 pixel
            }
            else
            {
                result = Bitmap.CreateBitmap(pSelf.IntrinsicWidth, pSelf.IntrinsicHeight, Bitmap.Config.Argb8888);
            }

            Canvas canvas = new Canvas(result);
            // Drawing covers only the drawable's bounds, so they are set to the whole canvas; the
            // drawable keeps these bounds afterwards.
            pSelf.Bounds = new Rect(0, 0, canvas.Width, canvas.Height);
            pSelf.Draw(canvas);

            return result;
        }
    }
}
