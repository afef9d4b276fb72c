// Stand-in for Android's support libraries (Android.Support.V4, Android.Support.V7): fragments whose lifecycle
// follows their activity (a commit is executed at once), the app-compat action bar and toolbar, and the
// recycler view that asks its adapter for a holder per item.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Util;
using Android.Views;

namespace Android.Support.V4.App
{
    using View = Android.Views.View;

    /// <summary>
    /// Imitates the support-library fragments, action bar and recycler view. The fragment manager
    /// steps each fragment through numbered lifecycle states as its host activity changes state.
    /// The recycler view creates one holder per adapter item and rebinds the holders whenever the
    /// adapter reports a change.
    /// </summary>
    public class Fragment : Java.Lang.Object
    {
        public FragmentActivity Activity { get; internal set; }
        public View View { get; internal set; }
        internal int ContainerId { get; set; }
        /// <summary>0 none, 1 created, 2 view created, 3 started, 4 resumed.</summary>
        internal int State { get; set; }

        public virtual void OnCreate(Bundle savedInstanceState) { }
        public virtual View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) => null;
        public virtual void OnViewCreated(View view, Bundle savedInstanceState) { }
        public virtual void OnStart() { }
        public virtual void OnResume() { }
        public virtual void OnPause() { }
        public virtual void OnStop() { }
        public virtual void OnDestroyView() { }
        public virtual void OnDestroy() { }
    }

    public class FragmentActivity : Activity
    {
        public FragmentActivity() { SupportFragmentManager = new FragmentManager(this); }

        public FragmentManager SupportFragmentManager { get; }

        internal override void DispatchFragments(int state) => SupportFragmentManager.MoveAll(state);
    }

    public class FragmentTransaction : Java.Lang.Object
    {
        private readonly FragmentManager _manager;
        private (int Container, Fragment Fragment) _replace;
        private bool _backStack;

        internal FragmentTransaction(FragmentManager manager) { _manager = manager; }

        /// <summary>
        /// The tag is ignored in this stub, unlike Android, which records it so FindFragmentByTag
        /// can find the fragment.
        /// </summary>
        public FragmentTransaction Replace(int containerViewId, Fragment fragment, string tag)
        {
            _replace = (containerViewId, fragment);
            return this;
        }

        public FragmentTransaction AddToBackStack(string name)
        {
            _backStack = true;
            return this;
        }

        /// <summary>
        /// Performs the replacement at once and always returns 0, unlike Android, where Commit
        /// schedules the transaction on the main thread and returns the back-stack entry's
        /// identifier, or a negative number when the transaction is not added to the back stack.
        /// </summary>
        public int Commit()
        {
            _manager.Replace(_replace.Container, _replace.Fragment, _backStack);
            return 0;
        }
    }

    public class FragmentManager : Java.Lang.Object
    {
        private readonly FragmentActivity _host;
        private readonly List<Fragment> _added = new List<Fragment>();
        private readonly Stack<(List<Fragment> Removed, Fragment Added)> _backStack = new Stack<(List<Fragment>, Fragment)>();
        private int _state = 2;

        internal FragmentManager(FragmentActivity host) { _host = host; }

        /// <summary>True while the activity is stopped.</summary>
        public bool IsStateSaved => _host.Stopped;

        internal IEnumerable<Fragment> Added => _added;

        public FragmentTransaction BeginTransaction() => new FragmentTransaction(this);

        public Fragment FindFragmentById(int id) => _added.LastOrDefault(f => f.ContainerId == id);

        public bool PopBackStackImmediate()
        {
            if (_backStack.Count == 0)
                return false;
            var record = _backStack.Pop();
            Move(record.Added, 0);
            _added.Remove(record.Added);
            foreach (var f in record.Removed)
            {
                _added.Add(f);
                Move(f, _state);
            }
            return true;
        }

        /// <summary>The fragments of the container leave it (kept, without view, when on the back stack).</summary>
        internal void Replace(int container, Fragment fragment, bool backStack)
        {
            var removed = _added.Where(f => f.ContainerId == container).ToList();
            foreach (var f in removed)
            {
                Move(f, backStack ? 1 : 0);
                _added.Remove(f);
            }
            fragment.Activity = _host;
            fragment.ContainerId = container;
            _added.Add(fragment);
            Move(fragment, _state);
            if (backStack)
                _backStack.Push((removed, fragment));
        }

        internal void MoveAll(int state)
        {
            _state = state;
            foreach (var f in _added.ToList())
                Move(f, state);
            if (state == 0)
                foreach (var f in _backStack.SelectMany(r => r.Removed))
                    Move(f, 0);
        }

        private void Move(Fragment f, int target)
        {
            while (f.State < target)
            {
                switch (++f.State)
                {
                    case 1: f.OnCreate(null); break;
                    case 2:
                        var container = _host.FindViewById<ViewGroup>(f.ContainerId);
                        f.View = f.OnCreateView(_host.LayoutInflater, container, null);
                        if (f.View != null)
                        {
                            f.OnViewCreated(f.View, null);
                            container?.AddView(f.View);
                        }
                        break;
                    case 3: f.OnStart(); break;
                    case 4: f.OnResume(); break;
                }
            }
            while (f.State > target)
            {
                switch (f.State--)
                {
                    case 4: f.OnPause(); break;
                    case 3: f.OnStop(); break;
                    case 2:
                        (f.View?.Parent as ViewGroup)?.RemoveView(f.View);
                        f.OnDestroyView();
                        f.View = null;
                        break;
                    case 1: f.OnDestroy(); break;
                }
            }
        }
    }

    public static class ActivityCompat
    {
        /// <summary>Every permission is granted; the answer comes on the next turn of the main looper.</summary>
        public static void RequestPermissions(Activity activity, string[] permissions, int requestCode)
            => Looper.MainLooper.Post(() => activity.OnRequestPermissionsResult(requestCode, permissions, permissions.Select(p => Permission.Granted).ToArray()));
    }
}

namespace Android.Support.V4.Content
{
    public static class ContextCompat
    {
        public static global::Android.Graphics.Drawables.Drawable GetDrawable(Context context, int id) => context.Resources.GetDrawable(id);

        /// <summary>
        /// Always Granted in this stub, unlike Android, which checks whether the app actually holds
        /// the permission.
        /// </summary>
        public static Permission CheckSelfPermission(Context context, string permission) => Permission.Granted;
    }
}

namespace Android.Support.V4.Graphics.Drawable
{
    using Drawable = global::Android.Graphics.Drawables.Drawable;

    public static class DrawableCompat
    {
        public static Drawable Wrap(Drawable drawable) => drawable;

        public static void SetTint(Drawable drawable, global::Android.Graphics.Color tint) => drawable.Tint = tint;
    }
}

// Named by the app's usings; nothing of it is called.
namespace Android.Support.V4.View
{
    public static class ViewCompat { }
}

namespace Android.Support.V7.App
{
    using Android.Support.V4.App;
    using Toolbar = Android.Support.V7.Widget.Toolbar;

    public class AppCompatActivity : FragmentActivity
    {
        public ActionBar SupportActionBar { get; private set; }

        public void SetSupportActionBar(Toolbar toolbar) => SupportActionBar = toolbar == null ? null : (toolbar.Bar = new ActionBar(toolbar));
    }

    public class ActionBar : Java.Lang.Object
    {
        private View _custom;

        internal ActionBar(Toolbar toolbar) { Toolbar = toolbar; }

        internal Toolbar Toolbar { get; }
        internal bool HomeAsUp { get; private set; }
        internal global::Android.Graphics.Drawables.Drawable HomeIndicator { get; private set; }

        /// <summary>
        /// Both do nothing in this stub. In Android they enable the home button and control whether
        /// the custom view is displayed, whereas here a view given to SetCustomView is always
        /// shown.
        /// </summary>
        public void SetHomeButtonEnabled(bool enabled) { }
        public void SetDisplayShowCustomEnabled(bool showCustom) { }
        public void SetDisplayHomeAsUpEnabled(bool showHomeAsUp) => HomeAsUp = showHomeAsUp;
        public void SetHomeAsUpIndicator(global::Android.Graphics.Drawables.Drawable indicator) => HomeIndicator = indicator;

        public void SetCustomView(View view, LayoutParams layoutParams)
        {
            if (_custom != null)
                Toolbar.RemoveView(_custom);
            _custom = view;
            if (view != null)
                Toolbar.AddView(view, layoutParams);
        }

        public class LayoutParams : ViewGroup.LayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height) { }

            public int Gravity { get; set; }
        }
    }
}

namespace Android.Support.V7.Widget
{
    public class Toolbar : ViewGroup
    {
        public Toolbar(Context context, IAttributeSet attrs = null, int defStyle = 0) : base(context, attrs, defStyle) { }

        internal Android.Support.V7.App.ActionBar Bar { get; set; }

        public new class LayoutParams : Android.Support.V7.App.ActionBar.LayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height) { }
        }
    }

    public class RecyclerView : ViewGroup
    {
        private Adapter _adapter;
        private readonly List<ViewHolder> _holders = new List<ViewHolder>();

        public RecyclerView(Context context, IAttributeSet attrs = null, int defStyle = 0) : base(context, attrs, defStyle) { }

        /// <summary>
        /// The animator and decorations are ignored in this stub, so no item animations or dividers
        /// apply, unlike Android.
        /// </summary>
        public void SetItemAnimator(ItemAnimator animator) { }

        public void AddItemDecoration(ItemDecoration decor) { }

        internal void SetAdapter(Adapter adapter)
        {
            if (_adapter != null)
                _adapter.Changed -= Refresh;
            _adapter = adapter;
            adapter.Changed += Refresh;
            Refresh();
        }

        /// <summary>A holder per item, kept and bound again when the data change.</summary>
        private void Refresh()
        {
            int count = _adapter.ItemCount;
            for (int i = 0; i < count; i++)
            {
                if (i == _holders.Count)
                {
                    // Creates a holder for every item, always with view type 0, unlike Android,
                    // which creates holders only for the items on screen and asks the adapter's
                    // GetItemViewType for each item's type.
                    _holders.Add(_adapter.OnCreateViewHolder(this, 0));
                    AddView(_holders[i].ItemView);
                }
                _adapter.OnBindViewHolder(_holders[i], i);
            }
            while (_holders.Count > count)
            {
                RemoveView(_holders[count].ItemView);
                _holders.RemoveAt(count);
            }
        }

        public abstract class ViewHolder : Java.Lang.Object
        {
            protected ViewHolder(View itemView) { ItemView = itemView; }

            public View ItemView { get; }
        }

        public abstract class Adapter : Java.Lang.Object
        {
            internal event Action Changed;

            public abstract int ItemCount { get; }
            public abstract ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType);
            public abstract void OnBindViewHolder(ViewHolder holder, int position);

            public void NotifyDataSetChanged() => Changed?.Invoke();
        }

        public class ItemAnimator : Java.Lang.Object { }

        public abstract class ItemDecoration : Java.Lang.Object { }
    }

    public class DividerItemDecoration : RecyclerView.ItemDecoration
    {
        public const int Horizontal = 0;
        public const int Vertical = 1;

        public DividerItemDecoration(Context context, int orientation) { }
    }
}
