/*
 * ImageButton measured as a square whose side follows the height constraint.
 */
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace BearingChecker.Droid.Widgets
{
    public class SquareImageButton : ImageButton
    {
        public SquareImageButton(Context context) : base(context)
        {
        }

        public SquareImageButton(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public SquareImageButton(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
		{
		}

        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            // The height spec is passed for both dimensions, so the width spec is ignored and the
            // measured width equals the height.
            base.OnMeasure(heightMeasureSpec, heightMeasureSpec);
        }
	}
}
