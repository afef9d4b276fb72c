// Stand-in for Android's OS layer (Android.OS, Android.Runtime, Android.Util, Java.Lang, Java.IO, Android.Preferences):
// the main looper of the host, the build version, folders under the host's data folder, logging and preferences.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Xml.Linq;
using Android.App;

namespace Java.Lang
{
    /// <summary>
    /// Imitates Android's OS layer in process: a main looper fed by a blocking queue, fixed device
    /// values, files under the host's data folder, logging to the host's output, and preferences
    /// kept in an XML file.
    /// </summary>
    public class Object : IDisposable
    {
        public Object() { }
        public Object(IntPtr handle, Android.Runtime.JniHandleOwnership transfer) { }
        public virtual void Dispose() { }
    }
}

namespace Java.IO
{
    public class File : Java.Lang.Object
    {
        public File(string path) { AbsolutePath = System.IO.Path.GetFullPath(path); }
        public string AbsolutePath { get; }
        public bool Exists() => System.IO.File.Exists(AbsolutePath) || Directory.Exists(AbsolutePath);
    }
}

namespace Android.Runtime
{
    public enum JniHandleOwnership { DoNotTransfer = 0, TransferLocalRef = 1 }

    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public sealed class GeneratedEnumAttribute : Attribute { }
}

namespace Android.OS
{
    public class Bundle : Java.Lang.Object { }

    public enum BuildVersionCodes { OMr1 = 27 }

    public static class Build
    {
        public static class VERSION
        {
            /// <summary>
            /// Always OMr1 in this stub, unlike Android, which reports the API level of the device
            /// it runs on.
            /// </summary>
            public static BuildVersionCodes SdkInt => BuildVersionCodes.OMr1;
        }
    }

    /// <summary>
    /// A message queue run by one thread; Post may be called from any thread.
    /// </summary>
    public sealed class Looper
    {
        private readonly BlockingCollection<Action> _queue = new BlockingCollection<Action>();
        private readonly Thread _thread;

        internal Looper(Thread thread) { _thread = thread; }

        public static Looper MainLooper { get; internal set; }

        internal bool IsCurrentThread => Thread.CurrentThread == _thread;

        internal void Post(Action action) => _queue.Add(action);

        /// <summary>
        /// Runs the next message, waiting for it up to the timeout; false when none came.
        /// </summary>
        internal bool RunOne(int timeoutMs)
        {
            if (!_queue.TryTake(out var action, timeoutMs))
                return false;
            AndroidHost.Guard(action);
            return true;
        }
    }

    public class Handler : Java.Lang.Object
    {
        private readonly Looper _looper;

        public Handler(Looper looper) { _looper = looper; }

        public bool Post(Action action)
        {
            _looper.Post(action);
            return true;
        }
    }

    public static class Environment
    {
        public const string DirectoryPictures = "Pictures";

        public static Java.IO.File GetExternalStoragePublicDirectory(string type)
            => new Java.IO.File(System.IO.Path.Combine(AndroidHost.DataDir, "external", type));
    }
}

namespace Android.Util
{
    public interface IAttributeSet
    {
        string GetAttributeValue(string namespaceUri, string name);
    }

    public static class Log
    {
        public static int Info(string tag, string msg) => Write("I", tag, msg);

        private static int Write(string level, string tag, string msg)
        {
            if (AndroidHost.LogEnabled)
                AndroidHost.Out.WriteLine($"{level}/{tag}: {msg}");
            // Always 0 in this stub, unlike Android's Log, which returns the number of bytes
            // written.
            return 0;
        }
    }

    public enum ComplexUnitType { Px = 0, Dip = 1 }

    public class DisplayMetrics : Java.Lang.Object
    {
        /// <summary>
        /// Fixed values in this stub, unlike Android, which reports the density and size of the
        /// actual display.
        /// </summary>
        public float Density { get; } = 2.625f;
        public int WidthPixels { get; } = 1080;
        public int HeightPixels { get; } = 1920;
    }

    public static class TypedValue
    {
        public static float ApplyDimension(ComplexUnitType unit, float value, DisplayMetrics metrics)
            => unit == ComplexUnitType.Dip ? value * metrics.Density : value;
    }
}

namespace Android.Content
{
    public interface ISharedPreferences
    {
        string GetString(string key, string defValue);
        int GetInt(string key, int defValue);
        bool GetBoolean(string key, bool defValue);
        ISharedPreferencesEditor Edit();
    }

    public interface ISharedPreferencesEditor
    {
        ISharedPreferencesEditor PutString(string key, string value);
        ISharedPreferencesEditor PutInt(string key, int value);
        ISharedPreferencesEditor PutBoolean(string key, bool value);
        void Apply();
    }
}

namespace Android.Preferences
{
    using Android.Content;

    public static class PreferenceManager
    {
        private static SharedPreferences _default;

        public static ISharedPreferences GetDefaultSharedPreferences(Context context)
            => _default ??= new SharedPreferences(System.IO.Path.Combine(AndroidHost.DataDir, "shared_prefs", context.PackageName + "_preferences.xml"));
    }

    /// <summary>
    /// Kept as Android keeps them: an XML map of typed values, written on Apply.
    /// </summary>
    internal sealed class SharedPreferences : ISharedPreferences, ISharedPreferencesEditor
    {
        private readonly string _file;
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        public SharedPreferences(string file)
        {
            _file = file;
            if (!System.IO.File.Exists(file))
                return;
            foreach (var e in XDocument.Load(file).Root.Elements())
            {
                string key = (string)e.Attribute("name");
                _values[key] = e.Name.LocalName switch
                {
                    "int" => (int)e.Attribute("value"),
                    "boolean" => (bool)e.Attribute("value"),
                    _ => (object)e.Value
                };
            }
        }

        private T Get<T>(string key, T defValue)
        {
            lock (_values) return _values.TryGetValue(key, out var v) && v is T t ? t : defValue;
        }

        private ISharedPreferencesEditor Put(string key, object value)
        {
            lock (_values) _values[key] = value;
            return this;
        }

        public string GetString(string key, string defValue) => Get(key, defValue);
        public int GetInt(string key, int defValue) => Get(key, defValue);
        public bool GetBoolean(string key, bool defValue) => Get(key, defValue);
        /// <summary>
        /// Edit returns this same object, so values put through the editor are seen by the getters
        /// before Apply is called, unlike Android, where an editor's changes reach the preferences
        /// only on Apply or Commit.
        /// </summary>
        public ISharedPreferencesEditor Edit() => this;
        public ISharedPreferencesEditor PutString(string key, string value) => Put(key, value);
        public ISharedPreferencesEditor PutInt(string key, int value) => Put(key, value);
        public ISharedPreferencesEditor PutBoolean(string key, bool value) => Put(key, value);

        /// <summary>
        /// Writes the file synchronously on the calling thread, unlike Android's Apply, which
        /// updates memory at once and writes to disk in the background.
        /// </summary>
        public void Apply()
        {
            var map = new XElement("map");
            lock (_values)
            {
                foreach (var pair in _values)
                {
                    var name = new XAttribute("name", pair.Key);
                    map.Add(pair.Value switch
                    {
                        int i => new XElement("int", name, new XAttribute("value", i)),
                        bool b => new XElement("boolean", name, new XAttribute("value", b ? "true" : "false")),
                        _ => new XElement("string", name, pair.Value)
                    });
                }
                Directory.CreateDirectory(System.IO.Path.GetDirectoryName(_file));
                new XDocument(map).Save(_file);
            }
        }
    }
}
