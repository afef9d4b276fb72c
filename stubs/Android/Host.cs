// Stand-in for the phone itself (the Android system around the app): starts the app's Application and its
// MainLauncher activity, runs the main looper on the calling thread, keeps the activity stack and the open
// dialogs, reads one user command a line and prints the visible screen after each.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using Android.Content;
using Android.Content.PM;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.App;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using Com.Syncfusion.Charts;
using MvvmCross.Binding.Droid.Views;

namespace Android.App
{
    /// <summary>
    /// Commands: tap ID (a view, or a button of the open dialog), item LIST N, text ID VALUE (text dialog VALUE),
    /// chart N, menu ID, home, back, wait S, screen, quit. The data folder is ANDROID_DATA_DIR (default
    /// ./android-data); ANDROID_LOG=1 prints the app's log.
    /// </summary>
    public static class AndroidHost
    {
        private static readonly List<Activity> Activities = new List<Activity>();
        private static readonly List<string> Events = new List<string>();
        private static bool _away;

        internal static readonly List<Dialog> Dialogs = new List<Dialog>();
        internal static string BaseDir { get; private set; }
        internal static string DataDir { get; private set; }
        internal static TextWriter Out { get; private set; } = TextWriter.Synchronized(Console.Out);
        internal static bool LogEnabled { get; private set; }
        internal static Application Application { get; private set; }
        internal static Activity TopActivity
        {
            get { lock (Activities) return Activities.LastOrDefault(); }
        }

        public static void Run(Assembly app, TextReader input, TextWriter output)
        {
            Out = TextWriter.Synchronized(output);
            BaseDir = Path.GetDirectoryName(app.Location);
            DataDir = Path.GetFullPath(System.Environment.GetEnvironmentVariable("ANDROID_DATA_DIR") ?? "android-data");
            string files = Path.Combine(DataDir, "files");
            Directory.CreateDirectory(files);
            // As on Xamarin.Android, the app's personal folder (SpecialFolder.Personal) is its files folder.
            System.Environment.SetEnvironmentVariable("HOME", DataDir);
            System.Environment.SetEnvironmentVariable("XDG_DOCUMENTS_DIR", files);
            LogEnabled = !string.IsNullOrEmpty(System.Environment.GetEnvironmentVariable("ANDROID_LOG"));
            ResTable.Load(app, BaseDir);
            Looper.MainLooper = new Looper(Thread.CurrentThread);
            SynchronizationContext.SetSynchronizationContext(new MainThreadContext());

            var applicationType = app.GetTypes().First(t => t.IsDefined(typeof(ApplicationAttribute)));
            Application = (Application)Activator.CreateInstance(applicationType, IntPtr.Zero, JniHandleOwnership.DoNotTransfer);
            Guard(Application.OnCreate);
            StartActivity(new Intent(Application, app.GetTypes().First(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true)));

            var lines = new BlockingCollection<string>();
            new Thread(() =>
            {
                string line;
                while ((line = input.ReadLine()) != null)
                    lines.Add(line);
                lines.CompleteAdding();
            }) { IsBackground = true, Name = "input" }.Start();

            Settle();
            PrintScreen();
            while (true)
            {
                string line;
                while (!lines.TryTake(out line))
                {
                    if (lines.IsCompleted)
                        return;
                    // Android's main looper keeps running for as long as the app lives. Here Run
                    // pumps it with RunOne only while no command line is waiting, as Settle and
                    // the wait command also do.
                    Looper.MainLooper.RunOne(20);
                }
                int comment = (" " + line).IndexOf(" #");
                line = (comment < 0 ? line : line.Substring(0, comment)).Trim();
                if (line == "")
                    continue;
                Out.WriteLine("> " + line);
                if (line == "quit")
                    return;
                if (_away)
                    Guard(Return);
                try
                {
                    Execute(line);
                }
                catch (CommandException e)
                {
                    Warn(e.Message);
                }
                catch (Exception e)
                {
                    Fatal(e);
                }
                Settle();
                PrintScreen();
            }
        }

        internal static void Guard(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                // Unlike Android, where an uncaught exception on the main thread ends the app's
                // process, the host only prints the exception and carries on with the next looper
                // message or command.
                Fatal(e);
            }
        }

        private static void Fatal(Exception e) => Out.WriteLine("! FATAL EXCEPTION (main thread): " + e);

        internal static void Warn(string message) => Out.WriteLine("! " + message);

        internal static void Opened(string what)
        {
            lock (Events)
                Events.Add(what);
        }

        /// <summary>Runs the looper until nothing has come for 300 ms, 3 s at most.</summary>
        private static void Settle()
        {
            var clock = Stopwatch.StartNew();
            long last = 0;
            while (clock.ElapsedMilliseconds < 3000)
            {
                if (Looper.MainLooper.RunOne(50))
                    last = clock.ElapsedMilliseconds;
                else if (clock.ElapsedMilliseconds - last >= 300)
                    return;
            }
        }

        #region Activities
        internal static void StartActivity(Intent intent) => Looper.MainLooper.Post(() => Launch(intent));

        /// <summary>Android's order: the old top pauses, the new one is created, started and resumed, the old one stops.</summary>
        private static void Launch(Intent intent)
        {
            if (intent.Component == null)
            {
                // An intent with no component starts no other app here: the host only records what
                // would have opened and marks the app as left, and the next command brings it back
                // through Return, while on Android the other app stays in front until the user
                // returns.
                Opened("opened: " + Describe(intent));
                Leave();
                return;
            }
            var activity = (Activity)Activator.CreateInstance(intent.Component);
            activity.Intent = intent;
            var previous = TopActivity;
            if (previous?.State == 3)
                previous.PerformPause();
            lock (Activities)
                Activities.Add(activity);
            _away = false;
            activity.PerformCreate();
            activity.PerformStart();
            activity.PerformResume();
            if (previous?.State == 2)
                previous.PerformStop();
        }

        private static string Describe(Intent intent)
        {
            if (intent.Action == Intent.ActionView)
                return "browser " + intent.Data;
            if (intent.Action == Provider.Settings.ActionWifiSettings)
                return "Wi-Fi settings";
            if (intent.Action == Intent.ActionMain && intent.Categories.Contains(Intent.CategoryHome))
                return "home screen";
            if (intent.Action == Intent.ActionChooser)
                return "share \"" + intent.Extras[Intent.ExtraText] + "\"";
            return intent.Action;
        }

        /// <summary>Another app comes to the front: the top activity pauses and stops.</summary>
        private static void Leave()
        {
            var top = TopActivity;
            if (top?.State == 3)
                top.PerformPause();
            if (top?.State == 2)
                top.PerformStop();
            _away = true;
        }

        /// <summary>The user comes back to the app.</summary>
        private static void Return()
        {
            _away = false;
            var top = TopActivity;
            if (top == null || top.State == 3)
                return;
            if (top.State == 1)
            {
                top.PerformRestart();
                top.PerformStart();
            }
            top.PerformResume();
        }

        /// <summary>A finished activity: the one under it comes back before it stops; its dialogs go with it.</summary>
        internal static void Remove(Activity activity)
        {
            if (!Activities.Contains(activity))
                return;
            bool wasTop = activity == TopActivity;
            if (activity.State == 3)
                activity.PerformPause();
            lock (Activities)
                Activities.Remove(activity);
            if (wasTop && !_away && TopActivity != null)
                Return();
            if (activity.State == 2)
                activity.PerformStop();
            activity.PerformDestroy();
            foreach (var dialog in Dialogs.Where(d => d.Context == activity).ToList())
            {
                Dialogs.Remove(dialog);
                Warn($"{activity.GetType().Name} has leaked window \"{dialog.Title}\" (dismissed)");
            }
            if (Activities.Count == 0)
            {
                Opened("opened: home screen (no activity left)");
                _away = true;
            }
        }
        #endregion

        #region Commands
        private static void Execute(string line)
        {
            var words = line.Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
            string first = words.Length > 1 ? words[1] : null;
            string rest = words.Length > 2 ? words[2] : "";
            var top = TopActivity ?? throw new CommandException("no activity");
            var dialog = Dialogs.LastOrDefault(d => d.Context == top);
            switch (words[0])
            {
                case "tap":
                    if (dialog != null)
                    {
                        var button = dialog.Buttons.FirstOrDefault(b => string.Equals(b.Text, first, StringComparison.OrdinalIgnoreCase));
                        if (button.Text == null)
                            throw new CommandException($"a dialog is open; its buttons: {string.Join(", ", dialog.Buttons.Select(b => b.Text))}");
                        button.Handler?.Invoke(dialog, new DialogClickEventArgs(button.Which));
                        Dialogs.Remove(dialog);
                    }
                    else if (!Find(top, first).PerformClick())
                        throw new CommandException(first + " is disabled");
                    break;
                case "item":
                    NoDialog(dialog);
                    var list = Find(top, first);
                    int n = (int)Number(rest);
                    var row = (list as ViewGroup)?.GetChildAt(n) ?? throw new CommandException($"{first} has no item {n}");
                    if (list is MvxListView listView)
                        listView.ClickItem(n);
                    else
                        row.PerformClick();
                    break;
                case "text":
                    var field = first == "dialog" ? dialog?.Field as EditText : (NoDialog(dialog) ?? Find(top, first)) as EditText;
                    (field ?? throw new CommandException(first + " is no text field")).Text = rest;
                    break;
                case "chart":
                    NoDialog(dialog);
                    var chart = Views(top.Window.DecorView).OfType<SfChart>().FirstOrDefault() ?? throw new CommandException("no chart on the screen");
                    chart.SelectPoint((int)Number(first));
                    break;
                case "menu":
                    NoDialog(dialog);
                    var item = top.OptionsMenu?.Items.FirstOrDefault(i => i.ItemId == ResTable.Find("id", first)) ?? throw new CommandException("no menu item " + first);
                    if (!item.Enabled)
                        throw new CommandException(first + " is disabled");
                    top.OnOptionsItemSelected(item);
                    break;
                case "home":
                    NoDialog(dialog);
                    top.OnOptionsItemSelected(new Views.MenuItem(Resource.Id.Home, null, null));
                    break;
                case "back":
                    if (dialog == null)
                        top.OnBackPressed();
                    else if (dialog.Cancelable)
                        Dialogs.Remove(dialog);
                    break;
                case "wait":
                    var clock = Stopwatch.StartNew();
                    double seconds = Number(first);
                    while (clock.Elapsed.TotalSeconds < seconds)
                        Looper.MainLooper.RunOne(20);
                    break;
                case "screen":
                    break;
                default:
                    throw new CommandException("commands: tap ID, item LIST N, text ID VALUE, chart N, menu ID, home, back, wait S, screen, quit");
            }
        }

        private static double Number(string text)
            => double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out double n) ? n : throw new CommandException($"\"{text}\" is no number");

        private static View NoDialog(Dialog dialog) => dialog == null ? null : throw new CommandException("a dialog is open");

        /// <summary>The view with that id whose whole branch is visible.</summary>
        private static View Find(Activity top, string name)
        {
            int id = ResTable.Find("id", name);
            if (id == 0)
                throw new CommandException("no id named " + name);
            return Views(top.Window.DecorView).FirstOrDefault(v => v.Id == id)
                ?? throw new CommandException(name + (top.FindViewById<View>(id) == null ? " is not on the screen" : " is not visible"));
        }

        private static IEnumerable<View> Views(View view)
        {
            if (view.Visibility != ViewStates.Visible)
                yield break;
            yield return view;
            var children = view is ViewFlipper flipper ? view.Children.Skip(flipper.DisplayedChild).Take(1) : view.Children;
            foreach (var descendant in children.SelectMany(Views))
                yield return descendant;
        }

        private sealed class CommandException : Exception
        {
            public CommandException(string message) : base(message) { }
        }
        #endregion

        #region Screen
        private static void PrintScreen()
        {
            var screen = new StringBuilder();
            var top = TopActivity;
            if (top == null)
                screen.AppendLine("-- no activity");
            else
            {
                screen.Append("-- ").Append(top.GetType().Name);
                if (top is FragmentActivity host && host.SupportFragmentManager.Added.Any())
                    screen.Append(" [").Append(string.Join(", ", host.SupportFragmentManager.Added.Select(f => f.GetType().Name))).Append(']');
                if (top.RequestedOrientation == ScreenOrientation.Landscape)
                    screen.Append(" landscape");
                screen.AppendLine(_away ? " (in the background)" : "");
                Print(screen, top.Window.DecorView, "");
                var items = top.OptionsMenu?.Items ?? new List<Views.MenuItem>();
                if (items.Count > 0)
                    screen.AppendLine("menu: " + string.Join("; ", items.Select(i => $"{ResTable.NameOf("id", i.ItemId)} \"{i.Title}\" icon={Picture(i.Icon)}{(i.Enabled ? "" : " disabled")}")));
                foreach (var dialog in Dialogs.Where(d => d.Context == top))
                {
                    screen.Append(dialog is ProgressDialog ? "progress" : "dialog").Append($" \"{dialog.Title}\" \"{dialog.Message}\"");
                    foreach (var button in dialog.Buttons)
                        screen.Append($" [{button.Text}]");
                    if (dialog.Field is EditText field)
                        screen.Append($" field \"{field.Text}\"");
                    screen.AppendLine();
                }
            }
            lock (Events)
            {
                foreach (var e in Events)
                    screen.AppendLine(e);
                Events.Clear();
            }
            Out.Write(screen.ToString());
            Out.Flush();
        }

        /// <summary>Each view with an id, one line; a hidden view hides its children; list rows under their list.</summary>
        private static void Print(StringBuilder screen, View view, string pad)
        {
            if (view.Id != 0 || view is SfChart)
                screen.Append(pad).AppendLine(Describe(view));
            if (view.Visibility != ViewStates.Visible)
                return;
            if (view is MvxListView || view is MvxLinearLayout || view is RecyclerView)
            {
                int i = 0;
                foreach (var row in view.Children)
                    Print(screen, row, $"{pad}  [{i++}] ");
                return;
            }
            var children = view is ViewFlipper flipper ? view.Children.Skip(flipper.DisplayedChild).Take(1) : view.Children;
            foreach (var child in children)
                Print(screen, child, pad);
        }

        private static string Describe(View view)
        {
            var line = new StringBuilder((ResTable.NameOf("id", view.Id) ?? "-") + " " + view.GetType().Name);
            switch (view)
            {
                case TextView text:
                    line.Append(text.Text != "" ? $" \"{text.Text.Replace("\n", "\\n")}\"" : text.Hint != null ? $" hint \"{text.Hint}\"" : " \"\"");
                    if (text is CompoundButton button)
                        line.Append(button.Checked ? " checked" : " unchecked");
                    if (text.TextColor != null)
                        line.Append(" color=" + text.TextColor);
                    break;
                case ImageView image:
                    line.Append(" picture=" + Picture(image.Drawable));
                    break;
                case ProgressBar progress:
                    line.Append($" progress={progress.Progress}/{progress.Max}");
                    break;
                case ViewFlipper flipper:
                    line.Append($" child={flipper.DisplayedChild}");
                    if (flipper.GetChildAt(flipper.DisplayedChild) is TextView shown)
                        line.Append($" \"{shown.Text}\"");
                    break;
                case SfChart chart:
                    line.Append(chart.Describe());
                    break;
                case Toolbar toolbar when toolbar.Bar?.HomeAsUp == true:
                    line.Append(" home=" + Picture(toolbar.Bar.HomeIndicator));
                    break;
            }
            if (view.BackgroundColor != null)
                line.Append(" background=" + view.BackgroundColor);
            else if (view.Background is GradientDrawable shape)
                line.Append($" background={shape.Name} {shape.Color}");
            if (!view.Enabled)
                line.Append(" disabled");
            if (view.Alpha != 1)
                line.Append(FormattableString.Invariant($" alpha={view.Alpha:0.##}"));
            if (view.Visibility != ViewStates.Visible)
                line.Append(' ').Append(view.Visibility.ToString().ToLowerInvariant());
            return line.ToString();
        }

        /// <summary>The drawable's resource name, or the picture a bitmap came from; "none" without one.</summary>
        private static string Picture(Drawable drawable)
        {
            if (drawable == null)
                return "none";
            string name = (drawable as BitmapDrawable)?.Bitmap?.Source ?? drawable.Name ?? "bitmap";
            return drawable.Tint == null ? name : $"{name}(tint {drawable.Tint})";
        }
        #endregion

        /// <summary>Continuations of the main thread's awaits come back to the main looper, as on Android.</summary>
        private sealed class MainThreadContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) => Looper.MainLooper.Post(() => d(state));

            public override SynchronizationContext CreateCopy() => this;
        }
    }
}
