// Stand-in for Android's views (Android.Views): a tree of views whose state is kept; nothing is measured or
// drawn. Menus and the window hold what the host prints.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Util;

namespace Android.Views
{
    public enum ViewStates { Visible = 0, Invisible = 4, Gone = 8 }

    [Flags]
    public enum GravityFlags { CenterHorizontal = 1 }

    public interface IViewParent
    {
        void RequestDisallowInterceptTouchEvent(bool disallowIntercept);
    }

    public class View : Java.Lang.Object
    {
        public View(Context context, IAttributeSet attrs = null, int defStyle = 0) { Context = context; }

        public Context Context { get; }
        public int Id { get; set; }
        public ViewStates Visibility { get; set; }
        public bool Enabled { get; set; } = true;
        public float Alpha { get; set; } = 1;
        public float ScaleX { get; set; } = 1;
        public float ScaleY { get; set; } = 1;
        public float TranslationX { get; set; }
        public float TranslationY { get; set; }
        public int Width { get; internal set; }
        public int Height { get; internal set; }
        public ViewGroup.LayoutParams LayoutParameters { get; set; }
        public IViewParent Parent { get; internal set; }
        public View RootView => Parent is View parent ? parent.RootView : this;

        public Drawable Background
        {
            get => _background;
            set { _background = value; BackgroundColor = null; }
        }
        private Drawable _background;
        internal Color? BackgroundColor { get; private set; }

        public void SetBackgroundColor(Color color)
        {
            _background = null;
            BackgroundColor = color;
        }

        public event EventHandler Click;

        /// <summary>A disabled view takes no click.</summary>
        public virtual bool PerformClick()
        {
            // Android's performClick runs the click listener even on a disabled view, and it
            // returns false when no listener is attached. Here a disabled view returns false and
            // any enabled view returns true.
            if (!Enabled)
                return false;
            Click?.Invoke(this, EventArgs.Empty);
            return true;
        }

        public T FindViewById<T>(int id) where T : View => Find(id) as T;

        internal virtual View Find(int id) => Id == id ? this : null;

        internal virtual IEnumerable<View> Children => Enumerable.Empty<View>();

        public virtual void Draw(Canvas canvas) { }

        /// <summary>
        /// Android keeps this listener and calls it for each touch event, but this stub drops it,
        /// so no touch ever reaches it.
        /// </summary>
        public void SetOnTouchListener(IOnTouchListener listener) { }

        protected virtual void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
            => SetMeasuredDimension(MeasureSpec.GetSize(widthMeasureSpec), MeasureSpec.GetSize(heightMeasureSpec));

        /// <summary>
        /// Android records the measured width and height here, but this stub's body is empty, so
        /// nothing is stored.
        /// </summary>
        protected void SetMeasuredDimension(int measuredWidth, int measuredHeight) { }

        public static class MeasureSpec
        {
            public static int GetSize(int measureSpec) => measureSpec & 0x3FFFFFFF;
        }

        public interface IOnTouchListener
        {
            bool OnTouch(View v, MotionEvent e);
        }
    }

    public abstract class ViewGroup : View, IViewParent
    {
        private readonly List<View> _children = new List<View>();

        protected ViewGroup(Context context, IAttributeSet attrs = null, int defStyle = 0) : base(context, attrs, defStyle) { }

        internal override IEnumerable<View> Children => _children;

        public View GetChildAt(int index) => index >= 0 && index < _children.Count ? _children[index] : null;

        public void AddView(View child)
        {
            // Android throws IllegalStateException when the child already has a parent. This stub
            // has no such check and just reparents the child.
            _children.Add(child);
            child.Parent = this;
        }

        public void AddView(View child, LayoutParams @params)
        {
            child.LayoutParameters = @params;
            AddView(child);
        }

        public void RemoveView(View child)
        {
            if (_children.Remove(child))
                child.Parent = null;
        }

        public void RemoveAllViews()
        {
            foreach (var child in _children)
                child.Parent = null;
            _children.Clear();
        }

        internal override View Find(int id) => base.Find(id) ?? _children.Select(c => c.Find(id)).FirstOrDefault(v => v != null);

        public void RequestDisallowInterceptTouchEvent(bool disallowIntercept) { }

        public class LayoutParams : Java.Lang.Object
        {
            public const int MatchParent = -1;
            public const int WrapContent = -2;

            public LayoutParams(int width, int height)
            {
                Width = width;
                Height = height;
            }

            public int Width { get; set; }
            public int Height { get; set; }
        }
    }

    public class Window : Java.Lang.Object
    {
        internal Window(Context context)
        {
            var metrics = context.Resources.DisplayMetrics;
            DecorView = new Android.Widget.FrameLayout(context) { Width = metrics.WidthPixels, Height = metrics.HeightPixels };
        }

        public View DecorView { get; }
    }

    public interface IMenuItem
    {
        int ItemId { get; }
        IMenuItem SetIcon(Drawable icon);
        IMenuItem SetEnabled(bool enabled);
    }

    public interface IMenu
    {
        IMenuItem FindItem(int id);
        void RemoveItem(int id);
    }

    internal sealed class MenuItem : IMenuItem
    {
        public MenuItem(int id, string title, Drawable icon)
        {
            ItemId = id;
            Title = title;
            Icon = icon;
        }

        public int ItemId { get; }
        public string Title { get; }
        public Drawable Icon { get; private set; }
        public bool Enabled { get; private set; } = true;

        public IMenuItem SetIcon(Drawable icon)
        {
            Icon = icon;
            return this;
        }

        public IMenuItem SetEnabled(bool enabled)
        {
            Enabled = enabled;
            return this;
        }
    }

    internal sealed class Menu : IMenu
    {
        public readonly List<MenuItem> Items = new List<MenuItem>();

        public IMenuItem FindItem(int id) => Items.FirstOrDefault(i => i.ItemId == id);

        public void RemoveItem(int id) => Items.RemoveAll(i => i.ItemId == id);
    }

    public class MenuInflater : Java.Lang.Object
    {
        private readonly Context _context;

        internal MenuInflater(Context context) { _context = context; }

        /// <summary>Reads Resources/menu/NAME.xml: one item per element, with its id, title and icon.</summary>
        public void Inflate(int menuRes, IMenu menu)
        {
            foreach (var item in ResTable.Xml("menu", menuRes).Root.Elements())
            {
                string icon = ResTable.Attr(item, "icon");
                ((Menu)menu).Items.Add(new MenuItem(ResTable.IdOf(ResTable.Attr(item, "id")), ResTable.Text(ResTable.Attr(item, "title")),
                    icon == null ? null : _context.Resources.GetDrawable(ResTable.IdOf(icon))));
            }
        }
    }

    [Flags]
    public enum MotionEventActions { Down = 0, Up = 1, Move = 2, PointerDown = 5, PointerUp = 6, Mask = 255 }

    public class MotionEvent : Java.Lang.Object
    {
        public MotionEventActions Action { get; }
        /// <summary>
        /// Android gives the touch coordinates here, but this stub always gives 0 for both. Action
        /// is never set, so it stays Down.
        /// </summary>
        public float GetX() => 0;
        public float GetY() => 0;
    }

    public class ScaleGestureDetector : Java.Lang.Object
    {
        public ScaleGestureDetector(Context context, IOnScaleGestureListener listener) { }

        public float ScaleFactor => 1;

        /// <summary>
        /// The listener passed to the constructor is never called, and ScaleFactor stays at 1, so
        /// no pinch reaches the app. Android calls OnScaleBegin, OnScale and OnScaleEnd as the
        /// gesture runs.
        /// </summary>
        public bool OnTouchEvent(MotionEvent e) => true;

        public interface IOnScaleGestureListener
        {
            bool OnScale(ScaleGestureDetector detector);
            bool OnScaleBegin(ScaleGestureDetector detector);
            void OnScaleEnd(ScaleGestureDetector detector);
        }
    }
}

// Named by the app's usings; nothing of it is called.
namespace Android.Views.InputMethods
{
    public sealed class InputMethodManager { private InputMethodManager() { } }
}
