/*
 * MvvmCross target bindings that write a bound value onto an Android view: either an ImageView's
 * alpha, or the fill colour of a layout's shape background.
 */
using System;
using Android.Graphics;
using Android.Widget;
using BearingChecker.Droid.Utils;
using MvvmCross.Binding.Droid.Target;

namespace BearingChecker.Droid.Classes
{
    public class ImageViewAlphaTargetBinding : MvxAndroidTargetBinding
    {
        public ImageViewAlphaTargetBinding(ImageView target) : base(target)
        {
        }

        public override Type TargetType => typeof(float);

        protected override void SetValueImpl(object target, object value)
        {
            var image = (ImageView)target;
            // The value is unboxed straight to float, so the source or its converter must yield a
            // float; a boxed double or int would throw.
            image.Alpha = (float)value;
        }
    }

    public class ViewDrawableShapeColorTargetBinding : MvxAndroidTargetBinding
    {
        public ViewDrawableShapeColorTargetBinding(RelativeLayout target) : base(target)
        {
        }

        public override Type TargetType => typeof(Android.Graphics.Color);

        protected override void SetValueImpl(object target, object value)
        {
            var viewTarget = target as RelativeLayout;
            if (viewTarget != null && value is Android.Graphics.Color)
            {
                // The background must be a GradientDrawable, and any other type makes this cast
                // throw. A non-Color value or a target that is not a RelativeLayout is ignored.
                Android.Graphics.Drawables.GradientDrawable shapeDrawable = (Android.Graphics.Drawables.GradientDrawable)viewTarget.Background;
                shapeDrawable.SetColor((Android.Graphics.Color)value);
            }
        }
    }
}
