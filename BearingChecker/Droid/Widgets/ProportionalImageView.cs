/*
 * ImageView that keeps its drawable's aspect ratio by taking the offered width and deriving the
 * height from it.
 */
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace BearingChecker.Droid.Widgets
{
    public class ProportionalImageView : ImageView
    {

        public ProportionalImageView(Context context) : base(context)
        {
        }

        public ProportionalImageView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public ProportionalImageView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
        }

        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            var drawing = Drawable;
            // Without a drawable, or with a non-positive intrinsic width, the ratio cannot be
            // computed, so normal measuring is used instead.
            if (drawing != null && drawing.IntrinsicWidth > 0)
            {
                int originalWidth = MeasureSpec.GetSize(widthMeasureSpec);
                // Integer arithmetic truncates: width 300 with a 200x150 drawable gives 300 * 150
                // / 200 = 225.
                int height = originalWidth * drawing.IntrinsicHeight / drawing.IntrinsicWidth;
                SetMeasuredDimension(originalWidth, height);
                return;
            }

            base.OnMeasure(widthMeasureSpec, heightMeasureSpec);
        }
    }
}
