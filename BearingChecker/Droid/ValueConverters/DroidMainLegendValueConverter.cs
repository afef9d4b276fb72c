/*
 * Styles a legend string: the text before its first space becomes bold at 1.6 times size, and the
 * rest stays at normal size.
 */
using System;
using System.Globalization;
using Android.Graphics;
using Android.Text;
using Android.Text.Style;
using MvvmCross.Platform.Converters;

namespace BearingChecker.Droid.ValueConverters
{
    public class DroidMainLegendValueConverter : MvxValueConverter<string, SpannableString>
    {
        protected override SpannableString Convert(string value, Type targetType, object parameter, CultureInfo culture)
        {
            if(String.IsNullOrEmpty(value))
            {
                return new SpannableString("");
            }

            int index = value.IndexOf(" ");
            if (index == -1)
            {
                // With no space, the bold and enlarged spans get the empty range 0..0, which
                // leaves the whole text unstyled.
                index = 0;
            }

            SpannableString result = new SpannableString(value);
            // Example: in "42 items" the space is at index 2, so "42" is bold and enlarged while "
            // items" keeps size 1.0.
            result.SetSpan(new StyleSpan(TypefaceStyle.Bold), 0, index, SpanTypes.ExclusiveExclusive);
            result.SetSpan(new RelativeSizeSpan(1.6f), 0, index, SpanTypes.ExclusiveExclusive);
            result.SetSpan(new RelativeSizeSpan(1.0f), index, value.Length, SpanTypes.ExclusiveExclusive);

            return result;
        }
    }
}
