// Stand-in for Android's widgets (Android.Widget): state is kept, nothing is drawn.
using System;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Text;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
    public enum Orientation { Horizontal = 0, Vertical = 1 }

    public class FrameLayout : ViewGroup
    {
        public FrameLayout(Context context, IAttributeSet attrs = null, int defStyle = 0) : base(context, attrs, defStyle) { }
    }

    public class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context, IAttributeSet attrs = null, int defStyle = 0) : base(context, attrs, defStyle) { }

        public Orientation Orientation { get; set; }
    }

    public class RelativeLayout : ViewGroup
    {
        public RelativeLayout(Context context, IAttributeSet attrs = null, int defStyle = 0) : base(context, attrs, defStyle) { }

        public new class LayoutParams : ViewGroup.LayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height) { }
        }
    }

    public class TextView : View
    {
        private string _text = "";

        public TextView(Context context, IAttributeSet attrs = null, int defStyle = 0) : base(context, attrs, defStyle) { }

        public string Text
        {
            get => _text;
            set
            {
                value ??= "";
                // Android's setText notifies text watchers even when the new text equals the old.
                // This stub skips TextChanged in that case.
                if (_text == value)
                    return;
                _text = value;
                TextChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public string Hint { get; set; }
        public InputTypes InputType { get; set; }
        internal Color? TextColor { get; private set; }

        public event EventHandler TextChanged;

        public void SetTextColor(Color color) => TextColor = color;
    }

    public class EditText : TextView
    {
        public EditText(Context context, IAttributeSet attrs = null, int defStyle = 0) : base(context, attrs, defStyle) { }
    }

    public class Button : TextView
    {
        public Button(Context context, IAttributeSet attrs = null, int defStyle = 0) : base(context, attrs, defStyle) { }
    }

    public abstract class CompoundButton : Button
    {
        private bool _checked;

        protected CompoundButton(Context context, IAttributeSet attrs = null, int defStyle = 0) : base(context, attrs, defStyle) { }

        public virtual bool Checked
        {
            get => _checked;
            set
            {
                if (_checked == value)
                    return;
                _checked = value;
                CheckedChange?.Invoke(this, EventArgs.Empty);
            }
        }

        public event EventHandler CheckedChange;

        public void Toggle() => Checked = !Checked;

        /// <summary>The state flips, and CheckedChange is raised, before the click listeners.</summary>
        public override bool PerformClick()
        {
            if (!Enabled)
                return false;
            Toggle();
            return base.PerformClick();
        }
    }

    public class CheckBox : CompoundButton
    {
        public CheckBox(Context context, IAttributeSet attrs = null, int defStyle = 0) : base(context, attrs, defStyle) { }
    }

    public class ToggleButton : CompoundButton
    {
        public ToggleButton(Context context, IAttributeSet attrs = null, int defStyle = 0) : base(context, attrs, defStyle) { }

        public string TextOn { get; set; }
        public string TextOff { get; set; }

        /// <summary>Setting the state, even to the same value, shows TextOn or TextOff.</summary>
        public override bool Checked
        {
            get => base.Checked;
            set
            {
                base.Checked = value;
                Text = value ? TextOn : TextOff;
            }
        }
    }

    public class ImageView : View
    {
        public ImageView(Context context, IAttributeSet attrs = null, int defStyle = 0) : base(context, attrs, defStyle) { }

        public Drawable Drawable { get; private set; }

        public void SetImageResource(int resId) => Drawable = Context.Resources.GetDrawable(resId);

        public void SetImageBitmap(Bitmap bm) => Drawable = bm == null ? null : new BitmapDrawable(bm);
    }

    public class ImageButton : ImageView
    {
        public ImageButton(Context context, IAttributeSet attrs = null, int defStyle = 0) : base(context, attrs, defStyle) { }
    }

    public class ProgressBar : View
    {
        public ProgressBar(Context context, IAttributeSet attrs = null, int defStyle = 0) : base(context, attrs, defStyle) { }

        public int Max { get; set; } = 100;
        /// <summary>
        /// Android clamps Progress to between 0 and Max, but this stub stores any value as given.
        /// </summary>
        public int Progress { get; set; }
    }

    public class ViewFlipper : FrameLayout
    {
        public ViewFlipper(Context context, IAttributeSet attrs = null, int defStyle = 0) : base(context, attrs, defStyle) { }

        /// <summary>
        /// Android wraps an out-of-range index and shows only the chosen child. This stub just
        /// stores the number and changes no child's visibility.
        /// </summary>
        public int DisplayedChild { get; set; }
    }

    public abstract class BaseAdapter : Java.Lang.Object
    {
        protected BaseAdapter() { }
        protected BaseAdapter(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer) { }

        internal event Action Changed;

        public void NotifyDataSetChanged() => Changed?.Invoke();
    }
}
