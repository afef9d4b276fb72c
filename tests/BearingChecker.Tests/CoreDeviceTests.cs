/*
 * Tests the core device layer in-process rather than through the app: a recorded spectrum and its
 * alarm, settings saved and loaded back, the live audio path, the resampler and the firmware
 * upload over FTP. The tests share Device, DeviceManager.Instance, the Mvx container and the base
 * class's helpers. They sit in the same xUnit collection as AppScreenTests, so xUnit runs none of
 * them in parallel with one another. Each test that needs a sensor or an FTP server starts one on
 * its own loopback address.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using BearingChecker.Core;
using BearingChecker.Core.Managers;
using BearingChecker.Core.Models;
using BearingChecker.Core.Services;
using BearingChecker.Core.Utils;
using BearingChecker.Core.ViewModels;
using BearingChecker.Core.WlsCore;
using MvvmCross.Core.Navigation;
using MvvmCross.Platform;
using testLibTraitement;
using Xunit;
using static BearingChecker.Core.WlsCore.Measurement;

namespace BearingChecker.Tests;

// The device layer on the sensor stand-in, the phone accelerometer and an FTP server.
[Collection("Core")]
public class CoreDeviceTests : CoreTest
{
    [Theory]
    [InlineData(0.1, AlarmState.Good)] // 1.6 mm/s, under 2.8 (15 to 300 kW, rigid)
    [InlineData(0.5, AlarmState.Alert)] // 7.8 mm/s, over 4.5
    public void Record_PeaksAtTheToneBin_AndRatesTheVelocity(double pZRms, AlarmState pExpected)
    {
        var record = Record(pZRms);

        // 0.625 Hz bins: 100 Hz is bin 160. In triaxis mode a bin is the RMS of the three axes.
        Assert.Equal(160, Array.IndexOf(record.SpectrumValues, record.SpectrumValues.Max()));
        // The acceleration is pZRms × 9810 mm/s², and v = a / (2π × 100): 0.1 g gives 1.56 mm/s
        // and 0.5 g gives 7.81 mm/s.
        double velocity = pZRms * 9810 / (2 * Math.PI * 100);
        // Only Z carries the tone, so the three-axis RMS is √((v² + 0 + 0) / 3) = v / √3, or 0.90
        // mm/s for 0.1 g; the range allows 5 % below and 2 % above.
        Assert.InRange(record.SpectrumValues[160], velocity / Math.Sqrt(3) * 0.95, velocity / Math.Sqrt(3) * 1.02);
        Assert.Equal(Axis.Z, record.ValueAxis[160]);
        Assert.Equal(pExpected, record.VelocityAlarm.Max());
    }

    [Fact]
    public async Task Settings_SavedAndReadBack_ChangeTheUnitsAndTheSpectrum()
    {
        // Bin 160 of the recorded spectrum is read in metric so it can be compared after the unit
        // switch.
        EnsureRecord();
        float metric = Device.SpectrumValues[160];
        await Mvx.Resolve<IMvxNavigationService>().Navigate<MainViewModel>();
        var main = P.Presenter.Last<MainViewModel>();
        Assert.Equal("Velocity (mm/s)", main.Informations[0].Title);

        DeviceManager.Instance.Settings.Unit = UnitType.Imperial;
        await DeviceManager.Instance.SaveSettings();
        // Replacing the setting object before loading proves the imperial unit comes back from
        // storage and not from memory.
        Device.Setting = new BCDeviceSetting();
        await DeviceManager.Instance.LoadSettings();

        Assert.Equal(UnitType.Imperial, DeviceManager.Instance.Settings.Unit);
        // The main view model, opened before the change, has new titles after the load without
        // being opened again.
        Assert.Equal(new[] { "Velocity (inch/s)", "Acceleration (g)", "Displacement (mils)", "Bearing defect (DEF)" }, main.Informations.Select(i => i.Title));
        Assert.Equal("inch/s", UnitUtils.GetUnit(UnitsType.FTTDisplay, DeviceManager.Instance.Settings));
        // The same bin is scaled by MM_TO_INCH, checked to five decimal places.
        Assert.Equal(metric * Constantes.MM_TO_INCH, Device.SpectrumValues[160], 5);
    }

    [Fact]
    public void Audio_EachSensorBlockGivesTheZAxisAt48kHz()
    {
        // Z carries 100 Hz at 1 g RMS and X 25 Hz at 0.5 g RMS; the RMS check below shows only Z
        // reaches the audio.
        StartSensor("127.0.0.42", (2, 100.0, 1.0), (0, 25.0, 0.5));
        Assert.True(Device.Connect());
        var buffersAtBlock = new List<int>();
        // The handler runs off the test thread, hence the lock; it records how many audio buffers
        // exist as each block becomes ready.
        BCDeviceAcquisitionIsReady handler = (d, isReady) => { lock (buffersAtBlock) buffersAtBlock.Add(P.Audio.Buffers.Count); };
        Device.AcquisitionIsReady += handler;
        Device.StartMeasurement(BCMeasurementMode.Live);
        WaitFor(() => { lock (buffersAtBlock) return buffersAtBlock.Count >= 3; });
        Device.AcquisitionIsReady -= handler;

        Assert.Equal("48000 0.5", P.Audio.Configured);
        // Counts of 1, 2, 3 show one buffer is queued per block, each before that block's event is
        // raised.
        Assert.Equal(new[] { 1, 2, 3 }, buffersAtBlock.Take(3));
        float[] last;
        lock (P.Audio.Buffers) last = P.Audio.Buffers[2];
        // 24000 samples at 48 kHz is half a second, matching the sensor's 500 ms sending period.
        Assert.Equal(24000, last.Length);
        Assert.InRange(Math.Sqrt(last.Average(v => v * v)), 0.97, 1.03); // Z alone, 1 g RMS
    }

    [Fact]
    public void Resampling_EachInstanceKeepsItsOwnOutputRate()
    {
        var at44800 = new SignalResamplingClass(SignalResamplingClass.TeOutputSampling.OutputSampling_44800Hz);
        var at48000 = new SignalResamplingClass(SignalResamplingClass.TeOutputSampling.OutputSampling_48000Hz);
        // 25600 samples become 22400 and 24000, the ratios 44800 / 51200 and 48000 / 51200. Both
        // instances are created before either runs, so a rate shared between them would make one
        // of the two lengths wrong.
        Assert.Equal(22400, at44800.SignalResampling(LibTraitementsCMSTests.Sine(100, 1.0, 25600)).Length);
        Assert.Equal(24000, at48000.SignalResampling(LibTraitementsCMSTests.Sine(100, 1.0, 25600)).Length);
    }

    [Theory]
    [InlineData(true, FTPTransferResponse.Done)]
    [InlineData(false, FTPTransferResponse.Error)]
    public async Task FirmwareUpload_ReachesTheSensorsFtpServer(bool pWritable, FTPTransferResponse pExpected)
    {
        // Each case gets its own address, and only the writable server accepts the upload.
        string folder = StartFtp(pWritable ? "127.0.0.45" : "127.0.0.46", pWritable);
        WebException error = null;
        FTPTransferResponse? response = null;
        await Mvx.Resolve<IFTPService>().UploadFileTo(Constantes.UPDATE_FILENAME, "bin", (e, r) => { error = e; response = r; });

        Assert.Equal(pExpected, response);
        Assert.Equal(pWritable, error == null);
        string uploaded = Path.Combine(folder, Constantes.UPDATE_FILENAME + ".bin");
        // The uploaded file must match the asset byte for byte, and must not exist at all when the
        // server is not writable.
        Assert.Equal(pWritable ? File.ReadAllBytes(Path.Combine(Files.Assets, "WLS_update_1.40.bin")) : null, File.Exists(uploaded) ? File.ReadAllBytes(uploaded) : null);
    }
}
