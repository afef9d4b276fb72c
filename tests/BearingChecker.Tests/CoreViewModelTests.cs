/*
 * Drives Core's view models through CoreTest's platform: each test opens screens by navigation,
 * runs their commands and checks what the doubles kept, such as shown and closed view models,
 * dialog calls, captures, preferences and accelerometer settings. Open waits for navigation and
 * then takes the newest instance of the type from the presenter. Chart tests first make sure the
 * device holds a record, then wait for the chart's loading overlay to be hidden before reading its
 * state.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using BearingChecker.Core;
using BearingChecker.Core.Models;
using BearingChecker.Core.ViewModels;
using MvvmCross.Core.Navigation;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;
using Newtonsoft.Json;
using Xunit;
using static BearingChecker.Core.WlsCore.Measurement;

namespace BearingChecker.Tests;

// The view models, from the app start through the screens, on the test platform.
[Collection("Core")]
public class CoreViewModelTests : CoreTest
{
    /// <summary>
    /// Navigation is waited on, so the presenter has the view model before it is read back; Last
    /// takes the newest instance, so a second Open of a type returns the second screen.
    /// </summary>
    private T Open<T>() where T : class, IMvxViewModel
    {
        Mvx.Resolve<IMvxNavigationService>().Navigate(typeof(T)).Wait();
        return P.Presenter.Last<T>();
    }

    private MenuViewModel OpenMenu()
    {
        Open<MainContainerViewModel>().OpenMenuBurgerActionCommand.Execute();
        return P.Presenter.Last<MenuViewModel>();
    }

    /// <summary>
    /// Single throws when no item, or more than one, carries the icon.
    /// </summary>
    private static void Select(MenuViewModel pMenu, MenuIcon pIcon)
        => pMenu.ItemSelectedCommand.Execute(pMenu.MenuItems.Single(i => i.Icon == pIcon));

    private FFTViewModel OpenChart()
    {
        EnsureRecord();
        // Counting first lets the wait look for a new hide, not one left by an earlier chart in
        // the same test; without it a second OpenChart would return before its own load ends.
        int loaded = P.Dialogs.Count("HideLoadingOverlay");
        var chart = Open<FFTViewModel>();
        chart.ViewAppeared();
        WaitFor(() => P.Dialogs.Count("HideLoadingOverlay") > loaded);
        return chart;
    }

    [Theory]
    [InlineData(false)] // Previous on the first step
    [InlineData(true)] // Next on the last step
    public void StepGuide_ClosesFromItsFirstAndLastSteps(bool pNext)
    {
        var guide = Open<OnboardingViewModel>();
        // Step 7 is the last of the eight steps, where the converters show the eighth picture.
        guide.CurrentStep = pNext ? 7 : 0;
        (pNext ? guide.NextActionCommand : guide.PreviousActionCommand).Execute();
        Assert.Same(guide, Assert.Single(P.Presenter.Closed));
    }

    [Fact]
    public void MainPlayAndRecord_StartAndStopTheMeasurement()
    {
        var main = Open<MainViewModel>();
        main.PlayCommand.Execute();
        Assert.True(main.IsPlayMeasurement);
        P.Accelerometer.Send(25); // no sensor: 5 blocks from the phone
        // The first information row shows the device's live Z velocity, compared to four decimal
        // places.
        Assert.Equal(Device.LiveValues.VelocityValues[2], main.Informations[0].Z, 4);
        Assert.True(main.Informations[0].Z > 7);
        // A second Play ends the measurement and stops the phone's accelerometer.
        main.PlayCommand.Execute();
        Assert.False(main.IsPlayMeasurement);
        Assert.True(P.Accelerometer.Stopped);

        main.RecordCommand.Execute();
        Assert.Equal(BCMeasurementMode.Record, Device.MeasurementMode);
        main.RecordCommand.Execute();
        Assert.True(main.IsPlayMeasurement);
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void Chart_OpensFromMainAndMenuOnceARecordExists(bool pRecorded)
    {
        if (pRecorded)
            EnsureRecord();
        else
            SetRecordAside();
        var main = Open<MainViewModel>();
        // The rating is the highest of the record's velocity alarms by enum order, or None without
        // a record.
        Assert.Equal(pRecorded ? Device.StoredRecordValues.VelocityAlarm.Max() : AlarmState.None, main.Ratings[0].State);
        main.ChartCommand.Execute();
        // Shown keeps every view model of the test, so the menu path brings the count from 1 to 2;
        // without a record neither path shows a chart.
        Assert.Equal(pRecorded ? 1 : 0, P.Presenter.Shown.OfType<FFTViewModel>().Count());

        var menu = OpenMenu();
        Assert.Equal(pRecorded, menu.MenuItems.Single(i => i.Icon == MenuIcon.Chart).IsEnabled);
        Select(menu, MenuIcon.Chart);
        Assert.Equal(pRecorded ? 2 : 0, P.Presenter.Shown.OfType<FFTViewModel>().Count());
        Assert.Equal(pRecorded, P.Presenter.WasClosed(menu));
    }

    [Theory]
    [InlineData(true, 1)]
    [InlineData(false, 0)]
    public void FailedConnection_OffersTheWifiSettings(bool pAnswer, int pOpened)
    {
        Open<MainViewModel>();
        P.Dialogs.Answer = pAnswer;
        // WLS_HOST names NoSensor, where nothing listens, so the connection fails and the yes/no
        // question is asked.
        Assert.False(Device.Connect());
        Assert.True(P.Dialogs.Has("ShowModalYesNo|Sensor not connected"));
        Assert.Equal(pOpened, P.Wifi.Opened);
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void MenuScreenshot_TakesACapture_NamedThroughAPromptWhenPossible(bool pNamePossible)
    {
        P.Capture.NamePossible = pNamePossible;
        var menu = OpenMenu();
        Select(menu, MenuIcon.Screenshot);
        Assert.Same(menu, Assert.Single(P.Presenter.Closed));
        string name = Assert.Single(P.Capture.Taken);
        // The prompt, when shown, offers the generated name as its default, which the dialog
        // double returns as the answer.
        Assert.Matches(@"^BearingChecker_\d{8}_\d{6}$", name);
        Assert.Equal(pNamePossible, P.Dialogs.Has("ShowInputModal|Screenshot|" + name));
    }

    [Fact]
    public async Task BearingCsv_SkipsTheHeaderAndMalformedRows()
    {
        // The header, a row with an empty reference, a row with a non-numeric factor, a row of
        // four fields and a blank line are all dropped, across mixed line endings.
        P.Files.Resources["bearing_references.csv"] = "Reference;BPFI;BPFO;FTF;BSF\r\n6205;5.415;3.585;0.398;2.357\r\n;1;2;3;4\n6206;1;x;3;4\n6207;1;2;3\n\n7000;1;2;3;4";
        var bearings = await BearingRefSearchViewModel.LoadBearingReferenceFromCSV();
        Assert.Equal(new[] { "6205", "7000" }, bearings.Select(b => b.ShowableName));
    }

    [Fact]
    public void DeviceSettings_AreSaved_AndApplied()
    {
        var main = Open<MainViewModel>();
        var settings = Open<DeviceSettingViewModel>();
        settings.Unit = UnitType.Imperial;
        settings.IsHighPower = true;
        settings.Speed = SpeedCategory.High;
        settings.DefaultFactor = DefaultFactorType.EDF;

        // The file is read right after the setters, with no save command run.
        var saved = JsonConvert.DeserializeObject<BCDeviceSetting>(File.ReadAllText(P.Files.PathOf("json", "settings")));
        Assert.Equal((UnitType.Imperial, PowerType.High, SpeedCategory.High, DefaultFactorType.EDF), (saved.Unit, saved.Power, saved.Speed, saved.DefaultFactor));
        Assert.Equal("Velocity (inch/s)", main.Informations[0].Title);
        main.PlayCommand.Execute();
        var init = P.Accelerometer.Init;
        Assert.Equal((PowerType.High, SpeedCategory.High, DefaultFactorType.EDF), (init.Power, init.Speed, init.DefaultFactor));
    }

    [Fact]
    public void UpdateGuide_WithoutAnFtpServer_ShowsTheFailure()
    {
        var update = Open<UpdateViewModel>();
        // From step 3, Next runs the update; with WLS_HOST on NoSensor it fails and the guide
        // stays open.
        update.CurrentStep = 3;
        update.NextActionCommand.Execute();
        WaitFor(() => P.Dialogs.Has("ShowModal|Update failed"));
        Assert.False(P.Presenter.WasClosed(update));
    }

    [Fact]
    public void ChartTaps_PlaceATemporaryCursor_ThatTheNextTapMoves()
    {
        var chart = OpenChart();
        Assert.Equal(Device.SpectrumValues.Length, chart.Points.Count);
        chart.DidSelectSignalPoint.Execute(160); // bins of 0.625 Hz: the 100 Hz tone
        Assert.Equal(100f, Assert.Single(chart.Cursors).Frequency);
        // The value is the bin's, with at most two decimals; the RPM legend stays empty until a
        // speed is set.
        Assert.Equal(string.Format(CultureInfo.InvariantCulture, "100 Hz, {0:0.##} mm/s - Z", (double)Device.SpectrumValues[160]), chart.TempLegendLabel);
        Assert.Equal("", chart.RPMAndHzLegendLabel);

        // Bin 40 × 0.625 Hz = 25 Hz; the tap moves the one temporary cursor instead of adding one.
        chart.DidSelectSignalPoint.Execute(40);
        Assert.Equal(25f, Assert.Single(chart.Cursors).Frequency);
        chart.ShowLegendCommand.Execute();
        Assert.False(chart.HiddenLegend);
    }

    [Fact]
    public void ChartRpm_KeepsTheSpeed_AndAddsTheReferenceFaultFrequencies()
    {
        P.Preferences.SetStringPreference(Constantes.PREF_REFERENCE_NAME_VALUE, "6205");
        var chart = OpenChart();
        chart.DidSelectSignalPoint.Execute(40);
        // RPM takes the 25 Hz cursor as the speed; the fault frequencies arrive later, hence the
        // wait.
        chart.RPMCommand.Execute();
        WaitFor(() => chart.BearingFrequencies.Count == 4);

        // 6205 at 25 Hz: BPFI 5.415, BPFO 3.585, FTF 0.398 and BSF 2.357 times 25 Hz, in that order.
        Assert.Equal(1500, P.Preferences.GetIntPreference(Constantes.PREF_RPM_VALUE));
        // Compared in millihertz after rounding: 5.415 × 25 = 135.375 Hz gives 135375.
        Assert.Equal(new double[] { 135375, 89625, 9950, 58925 }, chart.BearingFrequencies.Select(f => Math.Round(f.Frequency * 1000.0)));
        Assert.Matches(@"^FTF = 9\.95 Hz, 2xBSF = 58\.9\d Hz$", chart.BearingFrequencyLegend1);
        Assert.Matches(@"^BPFO = 89\.6\d Hz, BPFI = 135\.3\d Hz$", chart.BearingFrequencyLegend2);
        // 25 Hz × 60 = 1500 RPM, the value also kept in the preferences.
        Assert.Equal("1500 RPM - 25 Hz", chart.RPMAndHzLegendLabel);
        // With a speed set, a tap adds a temporary cursor after the speed cursor.
        chart.DidSelectSignalPoint.Execute(160);
        Assert.Equal(new[] { 25f, 100f }, chart.Cursors.Select(c => c.Frequency));

        // A later chart restores the speed cursor and its frequencies.
        var next = OpenChart();
        Assert.Equal(25f, Assert.Single(next.Cursors).Frequency);
        Assert.Equal(4, next.BearingFrequencies.Count);
    }

    [Fact]
    public void ChartLoad_ThatFails_ShowsTheFailure_AndHidesTheOverlay()
    {
        P.Preferences.SetIntPreference(Constantes.PREF_RPM_VALUE, 1500);
        P.Preferences.SetStringPreference(Constantes.PREF_REFERENCE_NAME_VALUE, "6205");
        P.Files.Resources["bearing_references.csv"] = null; // the reference list can't be read
        // OpenChart returns only once the overlay has been hidden, so the failure still hides it.
        var chart = OpenChart();
        Assert.True(P.Dialogs.Has("ShowModal|Loading failed|"));
        // 1500 RPM / 60 gives the 25 Hz speed cursor, placed even though the reference list
        // failed.
        Assert.Equal(25f, Assert.Single(chart.Cursors).Frequency);
    }
}
