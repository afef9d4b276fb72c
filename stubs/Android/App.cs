// Stand-in for Android's application model (Android.App, Android.Content, Android.Content.PM,
// Android.Content.Res, Android.Net, Android.Provider, Android): the application, activities with their
// lifecycle in Android's order (driven by the host), intents, dialogs kept as the open dialogs, resources
// read from the app's own Resources/ folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using AndroidHost = Android.App.AndroidHost;

namespace Android
{
    public static class Manifest
    {
        public static class Permission
        {
            public const string WriteExternalStorage = "android.permission.WRITE_EXTERNAL_STORAGE";
        }
    }

    /// <summary>The framework's own resources keep their real ids.</summary>
    public static class Resource
    {
        public static class Id
        {
            public const int Home = 16908332;
        }
    }
}

namespace Android.Net
{
    public class Uri : Java.Lang.Object
    {
        private readonly string _text;

        private Uri(string text) { _text = text; }

        /// <summary>
        /// Parse stores the text as given and checks nothing, unlike Android's Uri, which also
        /// splits it into scheme, path and other parts.
        /// </summary>
        public static Uri Parse(string uriString) => new Uri(uriString);

        public override string ToString() => _text;
    }
}

namespace Android.Provider
{
    public static class Settings
    {
        public const string ActionWifiSettings = "android.settings.WIFI_SETTINGS";
    }
}

namespace Android.Content.PM
{
    public enum ScreenOrientation { Unspecified = -1, Landscape = 0, Portrait = 1, Sensor = 4 }

    [Flags]
    public enum ConfigChanges { KeyboardHidden = 32, Orientation = 128, ScreenSize = 1024 }

    public enum Permission { Denied = -1, Granted = 0 }

    public class PackageInfo : Java.Lang.Object
    {
        public string VersionName { get; internal set; }
    }

    public class PackageManager : Java.Lang.Object
    {
        internal static readonly PackageManager Instance = new PackageManager();

        /// <summary>
        /// Both arguments are ignored: any package name gives the app's own versionName from the
        /// manifest, where Android throws NameNotFoundException for a package that is not
        /// installed.
        /// </summary>
        public PackageInfo GetPackageInfo(string packageName, int flags)
            => new PackageInfo { VersionName = (string)ResTable.Manifest?.Root.Attribute(ResTable.Android + "versionName") };
    }
}

namespace Android.Content.Res
{
    public class Configuration : Java.Lang.Object { }

    public class AssetManager : Java.Lang.Object
    {
        internal static readonly AssetManager Instance = new AssetManager();

        public Stream Open(string fileName) => File.OpenRead(Path.Combine(AndroidHost.BaseDir, "Assets", fileName));
    }

    public class Resources : Java.Lang.Object
    {
        internal static readonly Resources Instance = new Resources();

        public DisplayMetrics DisplayMetrics { get; } = new DisplayMetrics();

        /// <summary>The field of the app's Resource class named so, 0 when there is none.</summary>
        public int GetIdentifier(string name, string defType, string defPackage) => ResTable.Find(defType, name);

        public bool GetBoolean(int id) => bool.Parse(ResTable.Value("bool", ResTable.NameOf("bool", id)));

        /// <summary>A PNG gives a BitmapDrawable, a &lt;shape&gt; a GradientDrawable with its solid colour.</summary>
        internal Drawable GetDrawable(int id)
        {
            string name = ResTable.NameOf("drawable", id) ?? ResTable.NameOf("mipmap", id)
                ?? throw new NotFoundException("Resource ID #0x" + id.ToString("x"));
            string file = ResTable.File("drawable", name) ?? ResTable.File("mipmap", name);
            if (file != null && file.EndsWith(".xml"))
            {
                var shape = new GradientDrawable { Name = name };
                string color = ResTable.Attr(XDocument.Load(file).Root.Element("solid"), "color");
                if (color != null)
                    shape.SetColor(ResTable.Color(color));
                return shape;
            }
            Graphics.Png.TryReadSize(file, out int w, out int h);
            return new BitmapDrawable(Graphics.Bitmap.Of(name, w, h));
        }

        public class NotFoundException : Exception
        {
            public NotFoundException(string message) : base(message) { }
        }
    }
}

namespace Android.Content
{
    public abstract class Context : Java.Lang.Object
    {
        public const string SensorService = "sensor";

        protected Context() { }
        protected Context(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public Resources Resources => Resources.Instance;
        public string PackageName => ResTable.PackageName;
        public PackageManager PackageManager => PackageManager.Instance;
        public AssetManager Assets => AssetManager.Instance;
        public Context ApplicationContext => AndroidHost.Application;

        /// <summary>
        /// Only the sensor service exists here; every other name gives null, where Android returns
        /// the matching system service.
        /// </summary>
        public Java.Lang.Object GetSystemService(string name)
            => name == SensorService ? Hardware.SensorManager.Instance : null;

        public virtual void StartActivity(Intent intent) => AndroidHost.StartActivity(intent);
    }

    public class DialogClickEventArgs : EventArgs
    {
        internal DialogClickEventArgs(int which) { Which = which; }
        public int Which { get; }
    }

    public class Intent : Java.Lang.Object
    {
        public const string ActionMain = "android.intent.action.MAIN";
        public const string ActionView = "android.intent.action.VIEW";
        public const string ActionSend = "android.intent.action.SEND";
        public const string CategoryHome = "android.intent.category.HOME";
        public const string ExtraText = "android.intent.extra.TEXT";
        internal const string ActionChooser = "android.intent.action.CHOOSER";

        public Intent(string action) { Action = action; }
        public Intent(string action, Android.Net.Uri uri) : this(action) { Data = uri; }
        public Intent(Context packageContext, Type type) { Component = type; }

        public string Action { get; }
        public Android.Net.Uri Data { get; }
        internal Type Component { get; }
        internal readonly List<string> Categories = new List<string>();
        internal readonly Dictionary<string, string> Extras = new Dictionary<string, string>();
        /// <summary>What MvvmCross passes to the activity it starts.</summary>
        internal object ViewModelRequest { get; set; }

        public Intent AddCategory(string category)
        {
            Categories.Add(category);
            return this;
        }

        /// <summary>
        /// The MIME type is dropped in this stub, while Android's Intent keeps it.
        /// </summary>
        public Intent SetType(string type) => this;

        public Intent PutExtra(string name, string value)
        {
            Extras[name] = value;
            return this;
        }

        /// <summary>
        /// The chooser here copies only the target's EXTRA_TEXT, while Android's chooser carries
        /// the whole target intent and the title as extras.
        /// </summary>
        public static Intent CreateChooser(Intent target, string title)
        {
            var chooser = new Intent(ActionChooser);
            chooser.Extras[ExtraText] = target.Extras.TryGetValue(ExtraText, out var text) ? text : "";
            return chooser;
        }
    }
}

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ApplicationAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Theme { get; set; }
        public string Icon { get; set; }
        public bool MainLauncher { get; set; }
        public ScreenOrientation ScreenOrientation { get; set; }
        public ConfigChanges ConfigurationChanges { get; set; }
    }

    public class Application : Android.Content.Context
    {
        internal readonly List<IActivityLifecycleCallbacks> Callbacks = new List<IActivityLifecycleCallbacks>();

        public Application(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public static Android.Content.Context Context => AndroidHost.Application;

        public virtual void OnCreate() { }

        public void RegisterActivityLifecycleCallbacks(IActivityLifecycleCallbacks callback) => Callbacks.Add(callback);

        public interface IActivityLifecycleCallbacks
        {
            void OnActivityCreated(Activity activity, Bundle savedInstanceState);
            void OnActivityStarted(Activity activity);
            void OnActivityResumed(Activity activity);
            void OnActivityPaused(Activity activity);
            void OnActivitySaveInstanceState(Activity activity, Bundle outState);
            void OnActivityStopped(Activity activity);
            void OnActivityDestroyed(Activity activity);
        }
    }

    public class Activity : Android.Content.Context
    {
        private bool _menuPending;

        public Activity()
        {
            Window = new Window(this);
            LayoutInflater = new LayoutInflater(this);
            MenuInflater = new MenuInflater(this);
        }

        public Intent Intent { get; internal set; }
        public string Title { get; set; }
        public ScreenOrientation RequestedOrientation { get; set; } = ScreenOrientation.Unspecified;
        public Application Application => AndroidHost.Application;
        public Window Window { get; }
        public LayoutInflater LayoutInflater { get; }
        public MenuInflater MenuInflater { get; }

        /// <summary>0 destroyed or not created, 1 created, 2 started, 3 resumed.</summary>
        internal int State { get; private set; }
        internal bool Stopped { get; private set; }
        internal bool Finishing { get; private set; }
        public bool IsFinishing => Finishing;
        internal Menu OptionsMenu { get; private set; }

        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnStart() { }
        protected virtual void OnRestart() { }
        protected virtual void OnResume() { }
        protected virtual void OnPause() { }
        protected virtual void OnStop() { }
        protected virtual void OnDestroy() { }
        public virtual void OnConfigurationChanged(Configuration newConfig) { }
        public virtual bool OnCreateOptionsMenu(IMenu menu) => true;
        public virtual bool OnOptionsItemSelected(IMenuItem item) => false;
        public virtual void OnBackPressed() => Finish();
        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults) { }

        public virtual void SetContentView(int layoutResID) => SetContentView(LayoutInflater.Inflate(layoutResID, null));

        public void SetContentView(View view)
        {
            var decor = (ViewGroup)Window.DecorView;
            decor.RemoveAllViews();
            decor.AddView(view);
        }

        public T FindViewById<T>(int id) where T : View => Window.DecorView.FindViewById<T>(id);

        public void RunOnUiThread(Action action)
        {
            if (Looper.MainLooper.IsCurrentThread)
                action();
            else
                Looper.MainLooper.Post(action);
        }

        /// <summary>The activity goes on the next turn of the main looper.</summary>
        public void Finish()
        {
            if (Finishing)
                return;
            Finishing = true;
            Looper.MainLooper.Post(() => AndroidHost.Remove(this));
        }

        /// <summary>The menu is built again on the next turn of the main looper.</summary>
        public void InvalidateOptionsMenu()
        {
            if (_menuPending)
                return;
            _menuPending = true;
            Looper.MainLooper.Post(() =>
            {
                _menuPending = false;
                if (State == 0)
                    return;
                var menu = new Menu();
                OptionsMenu = OnCreateOptionsMenu(menu) ? menu : new Menu();
            });
        }

        internal virtual void DispatchFragments(int state) { }

        private void Notify(Action<Application.IActivityLifecycleCallbacks> call) => Application.Callbacks.ForEach(call);

        internal void PerformCreate()
        {
            State = 1;
            // OnCreate always gets a null bundle here, while Android passes the saved state when
            // it recreates an activity.
            OnCreate(null);
            Notify(c => c.OnActivityCreated(this, null));
        }

        internal void PerformRestart()
        {
            Stopped = false;
            OnRestart();
        }

        internal void PerformStart()
        {
            Stopped = false;
            State = 2;
            OnStart();
            Notify(c => c.OnActivityStarted(this));
            DispatchFragments(3);
        }

        internal void PerformResume()
        {
            State = 3;
            OnResume();
            Notify(c => c.OnActivityResumed(this));
            DispatchFragments(4);
            if (OptionsMenu == null)
                InvalidateOptionsMenu();
        }

        internal void PerformPause()
        {
            DispatchFragments(3);
            State = 2;
            OnPause();
            Notify(c => c.OnActivityPaused(this));
        }

        internal void PerformStop()
        {
            DispatchFragments(2);
            State = 1;
            Stopped = true;
            OnStop();
            Notify(c => c.OnActivityStopped(this));
        }

        internal void PerformDestroy()
        {
            DispatchFragments(0);
            State = 0;
            OnDestroy();
            Notify(c => c.OnActivityDestroyed(this));
        }
    }

    public class Dialog : Java.Lang.Object
    {
        internal Dialog(Android.Content.Context context) { Context = context; }

        internal Android.Content.Context Context { get; }
        internal string Title { get; set; }
        internal string Message { get; set; }
        internal View Field { get; set; }
        internal bool Cancelable { get; set; } = true;
        internal readonly List<(string Text, EventHandler<DialogClickEventArgs> Handler, int Which)> Buttons = new List<(string, EventHandler<DialogClickEventArgs>, int)>();

        public void Show() => AndroidHost.Dialogs.Add(this);

        public void Dismiss() => AndroidHost.Dialogs.Remove(this);
    }

    public class AlertDialog : Dialog
    {
        internal AlertDialog(Android.Content.Context context) : base(context) { }

        public class Builder : Java.Lang.Object
        {
            private readonly AlertDialog _dialog;

            public Builder(Android.Content.Context context) { _dialog = new AlertDialog(context); }

            public Builder SetTitle(string title)
            {
                _dialog.Title = title;
                return this;
            }

            public Builder SetMessage(string message)
            {
                _dialog.Message = message;
                return this;
            }

            public Builder SetView(View view)
            {
                _dialog.Field = view;
                return this;
            }

            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler)
            {
                _dialog.Buttons.Add((text, handler, -1));
                return this;
            }

            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler)
            {
                _dialog.Buttons.Add((text, handler, -2));
                return this;
            }

            public AlertDialog Show()
            {
                _dialog.Show();
                return _dialog;
            }
        }
    }

    public class ProgressDialog : AlertDialog
    {
        private ProgressDialog(Android.Content.Context context) : base(context) { }

        /// <summary>
        /// indeterminate is ignored in this stub, unlike Android's ProgressDialog, which uses it to
        /// choose the progress style.
        /// </summary>
        public static ProgressDialog Show(Android.Content.Context context, string title, string message, bool indeterminate)
        {
            var dialog = new ProgressDialog(context) { Title = title, Message = message, Cancelable = false };
            dialog.Show();
            return dialog;
        }
    }
}
