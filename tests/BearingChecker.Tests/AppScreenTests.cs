/*
 * Drives the Android example build as a separate dotnet process. Phone writes every command to its
 * standard input, reads the whole output and cuts it into screens at each echoed "> " line, so
 * screens[0] is the start screen and screens[k] is the one printed after the k-th command. Two
 * environment variables give the app a data folder under the base class's file folder and an
 * accelerometer tone. Some tests first start a sensor or an FTP server through base-class helpers,
 * each on its own loopback address. Two runs in one test share the data folder, so what the first
 * run saves is there in the second.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace BearingChecker.Tests;

// Each test starts the app as its example does, on the stand-in phone, types commands and reads
// the screens printed after them.
[Collection("Core")]
public class AppScreenTests : CoreTest
{
    // The screen printed at start, then the one after each command.
    private string[] Phone(string pAccelerometerTone, params string[] pCommands)
    {
        // The dll is given by a relative path with the test output folder as working directory, so
        // it must sit next to the tests; standard output is redirected so it can be read back and
        // split.
        var start = new ProcessStartInfo("dotnet", "BearingChecker.Droid.Example.dll")
        {
            WorkingDirectory = AppContext.BaseDirectory,
            RedirectStandardInput = true,
            RedirectStandardOutput = true
        };
        start.Environment["ANDROID_DATA_DIR"] = Path.Combine(P.Files.Folder, "phone");
        start.Environment["ACCELEROMETER_TONE"] = pAccelerometerTone;
        using var phone = Process.Start(start);
        foreach (var command in pCommands)
            phone.StandardInput.WriteLine(command);
        // All commands are written before any output is read, and input is then closed, so the app
        // reaches end of input after the last command; ReadToEnd returns only once the app has
        // closed its output.
        phone.StandardInput.Close();
        var output = phone.StandardOutput.ReadToEnd();
        phone.WaitForExit();
        // Fails the test if any line but the first begins with "! ".
        Assert.DoesNotContain("\n! ", output);
        // Each whole line starting with "> " is a separator and is dropped: "A\n> back\nB\n"
        // splits into "A\n" and "B\n", the screens before and after "back".
        return Regex.Split(output, @"^> .*\n", RegexOptions.Multiline);
    }

    /// <summary>
    /// Parses the first group of the first match with the invariant culture; if the pattern does
    /// not match, the group is empty and double.Parse throws, failing the test.
    /// </summary>
    private static double Value(string pScreen, string pPattern)
        => double.Parse(Regex.Match(pScreen, pPattern).Groups[1].Value, CultureInfo.InvariantCulture);

    [Fact]
    public void Start_ShowsTheOnboardingOnAFirstStartOnly()
    {
        // Eight taps on onboarding_next: screens[0] to screens[7] show steps 1 to 8, and the
        // eighth tap leaves for the main view in screens[8].
        var screens = Phone("0:0", Enumerable.Repeat("tap onboarding_next", 8).ToArray());

        Assert.StartsWith("-- OnboardingView", screens[0]);
        Assert.Contains("onboarding_step TextView \"1 / 8\"", screens[0]);
        Assert.Contains("picture=onboarding_step_one", screens[0]);
        // On step 1 the box is already checked but invisible; on step 8 it is visible, as the
        // newline right after "checked" shows.
        Assert.Contains("onboarding_dont_show_again CheckBox \"Don't show again\" checked invisible", screens[0]);
        Assert.Contains("onboarding_step TextView \"8 / 8\"", screens[7]);
        Assert.Contains("onboarding_dont_show_again CheckBox \"Don't show again\" checked\n", screens[7]);
        Assert.StartsWith("-- MainContainerView [MainView]", screens[8]);
        // A second run on the same data folder opens straight on the main view, so finishing the
        // onboarding was stored there.
        Assert.StartsWith("-- MainContainerView [MainView]", Phone("0:0")[0]);
    }

    [Fact]
    public void MainView_ShowsTheSensorAndLiveValues_AndPlaysTheZSignal()
    {
        // Screens here: 1 after back, 2 after the play tap, 3 after waiting 3, 4 after the action
        // bar item, 5 after waiting 2.
        StartSensor("127.0.0.61", (2, 100.0, 1.0));
        var screens = Phone("0:0", "back", "tap playButton", "wait 3", "menu ActionBar_RightItem", "wait 2");

        Assert.Contains("wifi_image ImageView picture=wls_detection\n", screens[3]);
        Assert.Contains("battery_image ImageView picture=device_indicator_3", screens[3]);
        Assert.Contains("playButton SquareImageButton picture=pause", screens[3]);
        Assert.Contains("[0] info_title TextView \"Velocity (mm/s)\"", screens[3]);
        // Z carries 100 Hz at 1 g RMS, so the velocity is 9810 / (2π × 100) ≈ 15.6 mm/s, inside
        // 15.3 to 15.9.
        Assert.InRange(Value(screens[3], @"\[0\] info_z TextView ""([\d.]+)"""), 15.3, 15.9);
        // The action bar item shows ic_play before it is tapped and ic_pause after.
        Assert.Contains("menu: ActionBar_RightItem \"BearingChecker\" icon=ic_play(", screens[3]);
        Assert.Contains("menu: ActionBar_RightItem \"BearingChecker\" icon=ic_pause(", screens[4]);

        // 48 kHz mono floats after a 46-byte header: the resampled Z tone of 1 g RMS
        var wav = Regex.Match(screens[4] + screens[5], @"file written: (\S+\.wav)").Groups[1].Value;
        var bytes = File.ReadAllBytes(wav);
        // Offsets 22 and 24 are the channel count and sample rate of a WAV format chunk, so (1,
        // 48000) means mono at 48 kHz.
        Assert.Equal((1, 48000), (BitConverter.ToInt16(bytes, 22), BitConverter.ToInt32(bytes, 24)));
        var samples = Enumerable.Range(0, (bytes.Length - 46) / 4).Select(i => BitConverter.ToSingle(bytes, 46 + 4 * i)).ToArray();
        // At least 24000 samples, half a second at 48 kHz.
        Assert.True(samples.Length >= 24000);
        // Only the second half is averaged, so the file's start does not count; a sine of 1 g RMS
        // gives an RMS near 1.
        Assert.InRange(Math.Sqrt(samples.Skip(samples.Length / 2).Average(s => s * s)), 0.9, 1.1);
    }

    [Fact]
    public void ReferenceBearingAndRecord_GiveTheSpectrumWithCursorAndFaultLines()
    {
        StartSensor("127.0.0.62", (2, 100.0, 1.0));
        // Screens: 1 back, 2 home, 3 bearing search, 4 after typing 620, 5 details of list item 2,
        // 6 choose, 7 play, 8 wait 3, 9 record, 10 wait 11, 11 chart button, 12 wait 2, 13 cursor
        // at point 160, 14 RPM button, 15 legend button.
        var screens = Phone("0:0", "back", "home", "item menu_list 1", "text bearing_search_text 620", "item bearing_list 2",
            "tap bearing_detail_choose", "tap playButton", "wait 3", "tap record_button", "wait 11",
            "tap Chart_button", "wait 2", "chart 160", "tap rpm_button", "tap legend_button");

        Assert.StartsWith("-- BearingRefSearchView", screens[3]);
        // Typing "620" lists exactly five references of the form 62xx and leaves out 6305.
        Assert.Equal(5, Regex.Matches(screens[4], @"bearing_item_name TextView ""62\d\d""").Count);
        Assert.DoesNotContain("6305", screens[4]);
        Assert.Contains("bearing_detail_name TextView \"6205\"", screens[5]);
        Assert.Contains("bearing_detail_bpfi TextView \"5.41\"", screens[5]);

        // Eleven seconds after the record tap, progress is full and the record button has turned
        // into a back button.
        Assert.Contains("progress=100/100", screens[10]);
        Assert.Contains("record_button SquareImageButton picture=back", screens[10]);
        Assert.Contains("[0] result_cell RelativeLayout background=result_shape #E31837", screens[10]);
        Assert.Contains("[0] result_title TextView \"Velocity\" color=#FFFFFF", screens[10]);
        Assert.Contains("[1] result_cell RelativeLayout background=result_shape #04AD58", screens[10]);

        Assert.StartsWith("-- MainContainerView [FFTView] landscape", screens[12]);
        // 3200 points spaced 0.625 Hz (the bin width CoreDeviceTests uses) span 2000 Hz; with the
        // 100 Hz Z tone the highest point is at 100 Hz, and no lines are drawn yet.
        Assert.Matches(@"SfChart Signal: 3200 points, highest [\d.]+ at 100 Hz; axes ""Hz"", ""mm/s"".*; no lines", screens[12]);
        // Chart point 160 is 160 × 0.625 = 100 Hz, where the dashed cursor line appears.
        Assert.Contains("lines at 100 Hz #000000 dashed", screens[13]);
        // The RPM button adds the green 100 Hz rotation line and the bearing's fault lines, each
        // on the 0.625 Hz grid: 541.25 = 866 × 0.625, 358.75 = 574 × 0.625, 40 = 64 × 0.625,
        // 235.625 = 377 × 0.625.
        Assert.Matches(@"lines at 100 Hz #028C05, 541\.25 Hz #000000, 358\.75 Hz #000000, 40 Hz #000000, 235\.625 Hz #000000", screens[14]);
        // 100 Hz reads as 100 × 60 = 6000 RPM; the legend's fault frequencies, such as BPFI 541.5
        // Hz, are not snapped to the grid the way the lines are.
        Assert.Contains("rpm_legend TextView \"6000 RPM - 100 Hz\"", screens[15]);
        Assert.Contains("bearing_freq_legend_one TextView \"FTF = 39.8 Hz, 2xBSF = 235.7 Hz\"", screens[15]);
        Assert.Contains("bearing_freq_legend_two TextView \"BPFO = 358.5 Hz, BPFI = 541.5 Hz\"", screens[15]);
    }

    [Fact]
    public void Settings_ChangeTheUnitAndThePowerCaptions_AndBackReturnsHome()
    {
        // "tap No" answers the dialog that appears when no sensor runs; screens[4] is settings, 5
        // follows the unit switch, 6 the first back and 7 the second.
        var screens = Phone("0:0", "back", "tap No", "home", "item menu_list 6", "tap unit_2_button", "back", "back");

        Assert.Contains("min_power_button ToggleButton \"< 300 kW\" checked", screens[4]);
        Assert.Contains("max_power_button ToggleButton \"> 300 kW\" unchecked", screens[4]);
        Assert.Contains("unit_caption ViewFlipper child=0", screens[4]);
        // The 300 kW threshold reads 402 hp in the other unit, since 300 / 0.7457 ≈ 402.
        Assert.Contains("min_power_button ToggleButton \"< 402 hp\" checked", screens[5]);
        Assert.Contains("max_power_button ToggleButton \"> 402 hp\" unchecked", screens[5]);
        Assert.Contains("unit_caption ViewFlipper child=1", screens[5]);
        // The first back returns to the main view with imperial titles; the second leaves the app
        // for the home screen.
        Assert.StartsWith("-- MainContainerView [MainView]", screens[6]);
        Assert.Contains("[0] info_title TextView \"Velocity (inch/s)\"", screens[6]);
        Assert.Contains("[2] info_title TextView \"Displacement (mils)\"", screens[6]);
        Assert.Contains("opened: home screen", screens[7]);
    }

    [Fact]
    public void SensorScreen_AndUpdateGuide_UploadTheFirmware()
    {
        // The sensor needs no tones here; "1.0.0" below is the firmware version it reports, and
        // the writable FTP server on the same address receives the update file.
        StartSensor("127.0.0.63");
        var folder = StartFtp("127.0.0.63", true);
        // Screens: 3 sensor screen, 4 to 7 update steps 1 to 4, 8 after the last next, 9 after
        // waiting 2.
        var screens = Phone("0:0", "back", "home", "item menu_list 4", "tap sensor_update_button",
            "tap update_next", "tap update_next", "tap update_next", "tap update_next", "wait 2");

        Assert.Contains("sensor_status TextView \"Connected\"", screens[3]);
        Assert.Contains("sensor_battery_image ImageView picture=device_indicator_3", screens[3]);
        Assert.Contains("sensor_firmware TextView \"1.0.0\"", screens[3]);
        Assert.Contains("update_step TextView \"1 / 4\"", screens[4]);
        Assert.Contains("picture=update_step4_preview", screens[7]);
        Assert.Contains("dialog \"Update sent\"", screens[9]);
        Assert.True(File.Exists(Path.Combine(folder, "WLS_update_1.40.bin")));
    }

    [Fact]
    public void MenuAboutAndBuy_OpenTheirLinks_AndScreenshotWritesAPicture()
    {
        // Screens: 3 menu, 4 About, 5 and 6 the two links, 7 menu again, 8 buy page, 9 after the
        // buy tap, 11 after menu item 3, 12 after OK on the screenshot dialog.
        var screens = Phone("0:0", "back", "tap No", "home", "item menu_list 7", "tap info_privacy", "tap info_video",
            "home", "item menu_list 5", "tap buy_button", "home", "item menu_list 3", "tap OK");

        // A grey background marks the current menu item, index 0 at first and 7 once About has
        // been opened, while item 2 is dimmed to alpha 0.4.
        Assert.Contains("[0] menu_item_cell_container LinearLayout background=#B9BABE", screens[3]);
        Assert.Contains("[2] menu_item_icon ImageView picture=menu_historic alpha=0.4", screens[3]);
        Assert.Contains("info_os TextView \"Android\"", screens[4]);
        Assert.Contains("opened: browser https://www.vendor.example/privacy-policy/", screens[5]);
        Assert.Contains("opened: browser https://youtu.be/cpCul1lq4TU", screens[6]);
        Assert.Contains("[7] menu_item_cell_container LinearLayout background=#B9BABE", screens[7]);
        Assert.Contains("opened: browser http://vendor.example", screens[9]);
        Assert.Contains("dialog \"Screenshot\"", screens[11]);
        Assert.Matches(@"file written: \S+\.png", screens[12]);
    }

    [Fact]
    public void NoSensor_OffersTheWifiSettings_ThenMeasuresThePhoneAccelerometer()
    {
        // With no sensor started, back brings up the "Sensor not connected" dialog and Yes opens
        // the Wi-Fi settings; play then measures the phone accelerometer, fed with the tone passed
        // to the app.
        var screens = Phone("2:0.01", "back", "tap Yes", "tap playButton", "wait 8");

        Assert.Contains("dialog \"Sensor not connected\"", screens[1]);
        Assert.Contains("opened: Wi-Fi settings", screens[2]);
        Assert.Contains("wifi_image ImageView picture=wls_detection_disable", screens[4]);
        Assert.Contains("not_connected_text TextView \"Sensor not connected\"\n", screens[4]);
        Assert.InRange(Value(screens[4], @"\[0\] info_z TextView ""([\d.]+)"""), 7, 8.6);
    }
}
