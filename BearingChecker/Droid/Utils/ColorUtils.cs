/*
 * Converts the core Colors model to an Android Color, opaque by default or with a given alpha byte
 * (0 transparent, 255 opaque).
 */
using Android.Graphics;
using BearingChecker.Core.Models;

namespace BearingChecker.Droid.Utils
{
    public class ColorUtils
    {
        public static Color BCColorToDroidColor(Colors color)
        {
            return new Color(color.Red, color.Green, color.Blue);
        }

        public static Color BCColorToDroidColor(Colors color, byte alpha)
        {
            return new Color(color.Red, color.Green, color.Blue, alpha);
        }
    }
}
