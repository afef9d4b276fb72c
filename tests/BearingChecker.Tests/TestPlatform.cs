using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using BearingChecker.Core;
using BearingChecker.Core.Accelerometer;
using BearingChecker.Core.AudioBuffer;
using BearingChecker.Core.FileManagment;
using BearingChecker.Core.Managers;
using BearingChecker.Core.Models;
using BearingChecker.Core.Profile;
using BearingChecker.Core.Services;
using BearingChecker.Core.WlsCore;
using MvvmCross.Core.Platform;
using MvvmCross.Core.ViewModels;
using MvvmCross.Core.Views;
using MvvmCross.Platform;
using WlsDevice;
using Xunit;
using static BearingChecker.Core.WlsCore.Measurement;

namespace BearingChecker.Tests;

// Mvx and DeviceManager.Instance are process-wide: the Core tests run one after the other.
[CollectionDefinition("Core")]
public class CoreCollection
{
}

// Each test starts Core afresh on a TestSetup; the DeviceManager's device lives for the whole run.
public abstract class CoreTest : IDisposable
{
    protected const string NoSensor = "127.0.0.40";
    protected static BearingCheckerDevice Device => DeviceManager.Instance.Device;
    protected readonly TestSetup P = new();
    /// <summary>
    /// Static, so a record of a given amplitude is made once per run and reused by later tests.
    /// </summary>
    private static readonly Dictionary<double, RecordingValues> Records = new();
    private readonly List<Action> _cleanups = new();

    protected CoreTest()
    {
        // WLS_HOST is set before Initialize, so Core starts pointing at NoSensor; the shared
        // device then gets default settings and a fresh measurement.
        Environment.SetEnvironmentVariable("WLS_HOST", NoSensor);
        P.Initialize();
        Device.Setting = new BCDeviceSetting();
        Device.ReinitializeMeasurement();
    }

    public void Dispose()
    {
        // View models get ViewDisappearing and the measurement stops before the link is closed and
        // the cleanups run.
        foreach (var viewModel in P.Presenter.Shown)
            viewModel.ViewDisappearing();
        Device.StopMeasurement(true);
        Environment.SetEnvironmentVariable("WLS_HOST", NoSensor);
        if (Device.Status == BCDeviceStatus.Connected)
            Device.Connect(); // nothing answers there: the old link is closed
        _cleanups.ForEach(c => c());
        Directory.Delete(P.Files.Folder, true);
    }

    public static void WaitFor(Func<bool> pCondition, int pSeconds = 10)
    {
        var clock = Stopwatch.StartNew();
        // Polls every 20 ms until the condition holds or pSeconds pass; the last check makes a
        // timeout fail as an assertion and lets a condition met at the deadline pass.
        while (!pCondition() && clock.Elapsed.TotalSeconds < pSeconds)
            Thread.Sleep(20);
        Assert.True(pCondition());
    }

    // A sensor stand-in (battery 3) at pHost, which WLS_HOST then names.
    protected void StartSensor(string pHost, params (int, double, double)[] pTones)
    {
        // Each tone is an axis index, a frequency in Hz and an amplitude in g RMS.
        var sensor = new SensorDevice(pHost, pTones, 3);
        sensor.Start();
        _cleanups.Add(sensor.Stop);
        Environment.SetEnvironmentVariable("WLS_HOST", pHost);
    }

    // Debian's pyftpdlib on port 21 of pHost, which WLS_HOST then names; returns the folder served.
    protected string StartFtp(string pHost, bool pWritable)
    {
        var folder = Directory.CreateDirectory(Path.Combine(P.Files.Folder, "ftp")).FullName;
        // -w is passed only when pWritable, so otherwise clients can't write to the folder.
        var arguments = $"-m pyftpdlib -i {pHost} -p 21 {(pWritable ? "-w " : "")}-d {folder}";
        var server = Process.Start(new ProcessStartInfo("/usr/bin/python3", arguments) { RedirectStandardError = true });
        server.BeginErrorReadLine(); // its log
        _cleanups.Add(() => { server.Kill(); server.WaitForExit(); });
        // The server is ready once a TCP connection to port 21 succeeds; a refused connection
        // throws SocketException and the poll goes on for up to 10 s.
        WaitFor(() =>
        {
            try { new TcpClient(pHost, 21).Dispose(); return true; }
            catch (SocketException) { return false; }
        });
        Environment.SetEnvironmentVariable("WLS_HOST", pHost);
        return folder;
    }

    // A 10 s record of a 100 Hz Z tone of pZRms g RMS, made once per amplitude in the run.
    protected RecordingValues Record(double pZRms)
    {
        if (!Records.TryGetValue(pZRms, out var record))
        {
            StartSensor("127.0.0." + (50 + Records.Count), (2, 100.0, pZRms));
            Assert.True(Device.Connect());
            var ended = new ManualResetEventSlim();
            // Attached before the record starts so its end can't be missed, and removed afterwards
            // because the device outlives the test.
            BearingCheckerRecordEndedDataHandler handler = (s, e) => ended.Set();
            Device.RecordEnded += handler;
            Device.StartMeasurement(BCMeasurementMode.Record);
            // The record lasts 10 s; 20 s leaves a margin before the test fails.
            Assert.True(ended.Wait(TimeSpan.FromSeconds(20)));
            Device.RecordEnded -= handler;
            Records[pZRms] = record = Device.StoredRecordValues;
        }
        return record;
    }

    // The device keeps its last record: one is made only when none was made yet.
    protected void EnsureRecord()
    {
        // A null spectrum means no record yet; otherwise the existing one, of whatever amplitude,
        // is kept.
        if (Device.SpectrumValues == null)
            Record(0.1);
    }

    // Sets the device's last record aside for this test.
    protected void SetRecordAside()
    {
        // Both properties are set through reflection, and a cleanup puts the old values back for
        // later tests.
        var spectrum = typeof(BearingCheckerDevice).GetProperty(nameof(Device.SpectrumValues));
        var stored = typeof(BearingCheckerDevice).GetProperty(nameof(Device.StoredRecordValues));
        object oldSpectrum = spectrum.GetValue(Device), oldStored = stored.GetValue(Device);
        spectrum.SetValue(Device, null);
        stored.SetValue(Device, default(RecordingValues));
        _cleanups.Add(() => { spectrum.SetValue(Device, oldSpectrum); stored.SetValue(Device, oldStored); });
    }
}

// Core's App with doubles for the platform interfaces the Android side provides.
public class TestSetup : MvxSetup
{
    public readonly Files Files = new();
    public readonly Preferences Preferences = new();
    public readonly Dialogs Dialogs = new();
    public readonly Audio Audio = new();
    public readonly Accelerometer Accelerometer = new();
    public readonly Wifi Wifi = new();
    public readonly Capture Capture = new();
    public readonly Presenter Presenter = new();

    protected override void InitializePlatformServices()
    {
        Mvx.RegisterSingleton<IFileManagment>(Files);
        Mvx.RegisterSingleton<IPreferencesService>(Preferences);
        Mvx.RegisterSingleton<IDialogService>(Dialogs);
        Mvx.RegisterSingleton<IAudioBuffer>(Audio);
        Mvx.RegisterSingleton<IAccelerometer>(Accelerometer);
        Mvx.RegisterSingleton<IWifiService>(Wifi);
        Mvx.RegisterSingleton<ICaptureService>(Capture);
        Mvx.RegisterSingleton<IInfoService>(new Info());
        Mvx.RegisterSingleton<IUserInfo>(new UserInfo());
    }

    protected override IMvxApplication CreateApp() => new App();

    protected override IMvxViewPresenter CreateViewPresenter() => Presenter;
}

public class Presenter : IMvxViewPresenter
{
    public readonly List<IMvxViewModel> Shown = new(), Closed = new();

    /// <summary>
    /// Navigation passes instance requests, and the view model is taken from the request; every
    /// access takes the list's lock, so adds and reads from different threads don't interleave.
    /// </summary>
    public void Show(MvxViewModelRequest request) { lock (Shown) Shown.Add(((MvxViewModelInstanceRequest)request).ViewModelInstance); }
    public void Close(IMvxViewModel viewModel) { lock (Closed) Closed.Add(viewModel); }
    public bool WasClosed(IMvxViewModel viewModel) { lock (Closed) return Closed.Contains(viewModel); }
    /// <summary>
    /// Null when no view model of type T was shown.
    /// </summary>
    public T Last<T>() where T : class { lock (Shown) return Shown.OfType<T>().LastOrDefault(); }
}

// Resources from the Android assets, unless a test sets one in Resources; files in a temp folder.
public class Files : IFileManagment
{
    /// <summary>
    /// Climbs from the test binaries' folder to the first ancestor holding
    /// BearingChecker/Droid/Assets; at the root GetDirectoryName gives null and Path.Combine
    /// throws.
    /// </summary>
    public static readonly string Assets = FindAssets(AppContext.BaseDirectory);
    /// <summary>
    /// A fresh GUID-named folder per instance, deleted by CoreTest.Dispose.
    /// </summary>
    public readonly string Folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "bc-tests-" + Guid.NewGuid().ToString("N"))).FullName;
    public readonly Dictionary<string, string> Resources = new();

    private static string FindAssets(string pDir)
    {
        var assets = Path.Combine(pDir, "BearingChecker", "Droid", "Assets");
        return Directory.Exists(assets) ? assets : FindAssets(Path.GetDirectoryName(pDir));
    }

    public Task<string> GetContentOfResource(string pExtension, string pPath)
        => Task.FromResult(Resources.TryGetValue($"{pPath}.{pExtension}", out var text) ? text : File.ReadAllText(Path.Combine(Assets, $"{pPath}.{pExtension}")));

    /// <summary>
    /// Byte reads always come from the assets, without overrides.
    /// </summary>
    public Task<byte[]> GetBytesOfResource(string pExtension, string pPath) => Task.FromResult(File.ReadAllBytes(Path.Combine(Assets, $"{pPath}.{pExtension}")));
    public Task<string> GetContentOfFile(string pExtension, string pPath) => Task.FromResult(File.ReadAllText(PathOf(pExtension, pPath)));
    public Task<bool> FileExists(string pExtension, string pPath) => Task.FromResult(File.Exists(PathOf(pExtension, pPath)));
    public string PathOf(string pExtension, string pPath) => Path.Combine(Folder, $"{pPath}.{pExtension}");

    public Task WriteFile(string pExtension, string pPath, string pContent)
    {
        File.WriteAllText(PathOf(pExtension, pPath), pContent);
        return Task.CompletedTask;
    }
}

public class Preferences : IPreferencesService
{
    private readonly Dictionary<string, object> _values = new();

    /// <summary>
    /// Kept in memory per test; a missing key gives the default (null, 0 or the bool passed), and a
    /// value stored under another type makes the cast throw.
    /// </summary>
    private T Get<T>(string pKey, T pDefault) => _values.TryGetValue(pKey, out var v) ? (T)v : pDefault;
    public string GetStringPreference(string pKey) => Get<string>(pKey, null);
    public void SetStringPreference(string pKey, string pValue) => _values[pKey] = pValue;
    public int GetIntPreference(string pKey) => Get(pKey, 0);
    public void SetIntPreference(string pKey, int pValue) => _values[pKey] = pValue;
    public bool GetBooleanPreference(string pKey, bool defaultValue = false) => Get(pKey, defaultValue);
    public void SetBooleanPreference(string pKey, bool pValue) => _values[pKey] = pValue;
}

// Records each call as "Method|title|text"; a yes/no question gets Answer, an input its default.
public class Dialogs : IDialogService
{
    public readonly List<string> Calls = new();
    public bool Answer;

    /// <summary>
    /// CallerMemberName puts the calling method first, so a hide is stored as "HideLoadingOverlay|"
    /// and prefix counts match it.
    /// </summary>
    private void Add(string pText = "", [CallerMemberName] string pMethod = null) { lock (Calls) Calls.Add(pMethod + "|" + pText); }
    public int Count(string pPrefix) { lock (Calls) return Calls.Count(c => c.StartsWith(pPrefix)); }
    public bool Has(string pPrefix) => Count(pPrefix) > 0;

    public void ShowModal(string pTitle, string pMessage = "") => Add(pTitle + "|" + pMessage);
    public void ShowModalYesNo(Action<bool> pCallBack, string pTitle, string pMessage = "")
    {
        Add(pTitle + "|" + pMessage);
        // The callback runs before ShowModalYesNo returns.
        pCallBack(Answer);
    }

    public void ShowInputModal(string pTitle, string pMessage, string pPlaceholder, string pDefaultFieldValue, Action<string> pCallBack, CoreKeyboardType pType)
    {
        Add(pTitle + "|" + pDefaultFieldValue);
        pCallBack(pDefaultFieldValue);
    }

    public void ShowLoadingMessage(string pTitle, string pMessage = "") => Add(pTitle);
    public void HideLoadingMessage() => Add();
    public void ShowLoadingOverlay(string pText) => Add(pText);
    public void HideLoadingOverlay() => Add();
    public void ShowPasswordModal(Action<string> pCallBack, CoreKeyboardType pType) => Add();
    public void ShowShare(List<object> pObjs) => Add();
    public void ShowWebBrowser(string pUrl) => Add(pUrl);
}

public class Audio : IAudioBuffer
{
    public readonly List<float[]> Buffers = new();
    public string Configured;

    public string ErrorDescription => "";
    public bool IsStarted => false;
    /// <summary>
    /// Ready only once Configure has run; rate and duration are kept as text.
    /// </summary>
    public bool IsReady => Configured != null;
    public bool IsPlaying => false;
    public uint ChannelCount => 1;
    public double SampleRate => 48000;
    public event AudioBufferDatatHandler OnAudioStateChanged { add { } remove { } }

    public void AddAudioBuffer(float[] audio) { lock (Buffers) Buffers.Add(audio); }
    public void Configure(uint rate, double duration) => Configured = $"{rate} {duration}";
    public Task Play() => Task.CompletedTask;
    public void Pause() { }
    public void Stop() { }
    public void RaiseCurrentAudioStateChanged() { }
}

public class Accelerometer : IAccelerometer
{
    public double Interval;
    public SettingsInit Init;
    public bool Stopped;
    private OnReceiveLocalAccelerometer _callback;

    public void Initialize(double interval, SettingsInit init) => (Interval, Init) = (interval, init);
    /// <summary>
    /// Send uses this callback, so it must follow StartAccelerometer.
    /// </summary>
    public void StartAccelerometer(OnReceiveLocalAccelerometer callback) => _callback = callback;
    public void StopAccelerometer() => Stopped = true;

    // pCount readings, one each Interval, of a 2 Hz sine of 0.01 g RMS on Z.
    public void Send(int pCount)
    {
        // Readings go straight to the callback with X and Y at zero; a peak of 0.01 × √2 gives
        // 0.01 g RMS, and time advances by Interval per reading.
        for (int i = 0; i < pCount; i++)
            _callback(0, 0, 0.01 * Math.Sqrt(2) * Math.Sin(2 * Math.PI * 2 * i * Interval));
    }
}

public class Wifi : IWifiService
{
    public int Opened;
    /// <summary>
    /// Counts openings, so a test can tell whether the settings were opened.
    /// </summary>
    public void OpenWiFiSettings() => Opened++;
}

public class Capture : ICaptureService
{
    public readonly List<string> Taken = new();
    public bool NamePossible;
    public void TakeScreenshot(string name) => Taken.Add(name);
    public bool IsSetNamePossibleOnPhoto() => NamePossible;
}

public class Info : IInfoService
{
    public string GetCurrentVersion() => "1.2.3";
    public OSType GetCurrentOS() => OSType.Android;
}

public class UserInfo : IUserInfo
{
    public string Picture;
    public string GetPathBearingCheckerPicture() => Picture;
    public void SetPathBearingCheckerPicture(string path) => Picture = path;
}
