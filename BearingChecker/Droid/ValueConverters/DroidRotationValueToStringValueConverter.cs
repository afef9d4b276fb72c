/*
 * Formats a rotation frequency as a label made of an optional prefix from the parameter, a line
 * break, the value with up to two decimals, then " Hz".
 */
using System;
using System.Globalization;
using Android.Graphics;
using Android.Text;
using Android.Text.Style;
using MvvmCross.Platform.Converters;

namespace BearingChecker.Droid.ValueConverters
{
    public class DroidRotationValueToStringValueConverter : MvxValueConverter<float, SpannableString>
    {
        protected override SpannableString Convert(float value, Type targetType, object parameter, CultureInfo culture)
        {
            string prefixText = "";
            if (parameter is string)
            {
                prefixText = (string)parameter;
            }

            // The value -1 shows only the prefix, with no number or unit.
            if (Equals(value, -1f))
            {
                SpannableString spannableString = new SpannableString(prefixText);
                return spannableString;
            }

            string formattedString = prefixText + "\n" + string.Format(CultureInfo.InvariantCulture, "{0:0.##}", value) + " Hz";

            SpannableString result = new SpannableString(formattedString);
            // Span offsets refer to the final string: prefixText.Length is the line break and
            // Length - 2 is where "Hz" starts. Example: prefix "Out" with 25 gives "Out\n25 Hz";
            // range 3..7 ("\n25 ") is bold at 1.6 times size, while "Out" and "Hz" stay at 1.0.
            result.SetSpan(new StyleSpan(TypefaceStyle.Bold), prefixText.Length, formattedString.Length - 2, SpanTypes.ExclusiveExclusive);
            result.SetSpan(new RelativeSizeSpan(1.0f), 0, prefixText.Length, SpanTypes.ExclusiveExclusive);
            result.SetSpan(new RelativeSizeSpan(1.0f), formattedString.Length - 2, formattedString.Length, SpanTypes.ExclusiveExclusive);
            result.SetSpan(new RelativeSizeSpan(1.6f), prefixText.Length, formattedString.Length - 2, SpanTypes.ExclusiveExclusive);

            return result;
        }
    }
}
