// Stand-in for Android's styled text (Android.Text, Android.Text.Style): the text is kept, the spans only checked.
using System;

namespace Android.Text
{
    public enum SpanTypes { ExclusiveExclusive = 33 }

    [Flags]
    public enum InputTypes { ClassText = 1, ClassNumber = 2, TextVariationPassword = 128 }

    public class SpannableString : Java.Lang.Object
    {
        private readonly string _text;

        public SpannableString(string source) { _text = source ?? ""; }

        public void SetSpan(Java.Lang.Object what, int start, int end, SpanTypes flags)
        {
            // Unlike Android, the span is not stored, and bad bounds throw
            // IndexOutOfRangeException instead of IndexOutOfBoundsException.
            if (start < 0 || end < start || end > _text.Length)
                throw new IndexOutOfRangeException($"setSpan ({start} ... {end}) ends beyond length {_text.Length}");
        }

        public override string ToString() => _text;
    }
}

namespace Android.Text.Style
{
    using Android.Graphics;

    public class StyleSpan : Java.Lang.Object
    {
        public StyleSpan(TypefaceStyle style) { }
    }

    public class RelativeSizeSpan : Java.Lang.Object
    {
        public RelativeSizeSpan(float proportion) { }
    }
}
