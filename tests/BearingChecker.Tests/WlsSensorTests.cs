using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using WlsDevice;
using WlsProtocol;
using Xunit;

namespace BearingChecker.Tests
{
    // Each test runs WlsSensor against an in-process sensor stand-in (X 25 Hz at 0.3 g RMS,
    // Z 100 Hz at 1.2 g RMS, battery 3); each test class has its own loopback address.
    public abstract class WlsSensorTestBase : IDisposable
    {
        protected readonly string Host;
        protected readonly SensorDevice Device;
        protected readonly WlsSensor Sensor = new WlsSensor();
        protected readonly List<MeasurementData> Frames = new List<MeasurementData>();
        protected readonly List<WlsSensorEventArgs> Events = new List<WlsSensorEventArgs>();

        protected WlsSensorTestBase(string pHost)
        {
            Host = pHost;
            Device = new SensorDevice(pHost, new[] { (0, 25.0, 0.3), (2, 100.0, 1.2) }, 3);
            Device.Start();
            // Handlers are attached before Connect, so messages sent right after connecting are
            // kept.
            Sensor.OnDataMessage += (s, e) => { lock (Frames) Frames.Add(e.Data); };
            Sensor.OnEventMessage += (s, e) => { lock (Events) Events.Add(e); };
            Assert.True(Sensor.Connect(pHost));
        }

        protected int FrameCount
        {
            get { lock (Frames) return Frames.Count; }
        }

        protected static void WaitFor(Func<bool> pCondition)
        {
            // Up to 100 polls 50 ms apart, about 5 s, before the final check.
            for (int i = 0; i < 100 && !pCondition(); i++)
            {
                Thread.Sleep(50);
            }
            Assert.True(pCondition());
        }

        public void Dispose()
        {
            Sensor.Close();
            Device.Stop();
        }
    }

    public class WlsSensorMeasurementTests : WlsSensorTestBase
    {
        public WlsSensorMeasurementTests() : base("127.0.0.21")
        {
        }

        [Fact]
        public void ConfigureThenStart_GivesFramesThatFollowTheTones()
        {
            // Arguments follow GetStatus's order: a 500 ms sending period, 3 axes and 51200 Hz, so
            // each frame holds 51200 × 0.5 = 25600 samples per axis.
            Assert.True(Sensor.SetConfiguration(WlsSensor.DataFormat.PCM24BITS, 500, 3, 51200, false, true));
            Assert.True(Sensor.StartMeasurement(0));
            WaitFor(() => FrameCount >= 2);

            // Two frames make one second, so half the zero crossings give the frequency.
            float[,] first = Frames[0].GetSamplesInG(), second = Frames[1].GetSamplesInG();
            Assert.Equal(25600, first.GetLength(1));
            // Y carries no tone, so it expects zero RMS and no crossings.
            var tones = new[] { (25.0, 0.3), (0.0, 0.0), (100.0, 1.2) };
            for (int axis = 0; axis < 3; axis++)
            {
                float[] x = Enumerable.Range(0, 51200).Select(i => i < 25600 ? first[axis, i] : second[axis, i - 25600]).ToArray();
                double rms = Math.Sqrt(x.Average(v => v * v));
                // A sine of f Hz crosses zero 2f times a second, so 100 Hz gives about 200; the
                // frequency may be off by 1 Hz and the RMS by 0.002 g.
                int crossings = Enumerable.Range(1, x.Length - 1).Count(i => (x[i - 1] < 0) != (x[i] < 0));
                Assert.InRange(rms, tones[axis].Item2 - 0.002, tones[axis].Item2 + 0.002);
                Assert.InRange(crossings / 2.0, tones[axis].Item1 - 1, tones[axis].Item1 + 1);
            }
        }

        [Fact]
        public void Stop_EndsTheFrames()
        {
            Assert.True(Sensor.StartMeasurement(0));
            WaitFor(() => FrameCount >= 1);
            Assert.True(Sensor.StopMeasurement());
            // The first sleep lets frames already sent arrive; the count must then hold for 1.5 s.
            Thread.Sleep(1000);
            int count = FrameCount;
            Thread.Sleep(1500);
            Assert.Equal(count, FrameCount);
        }
    }

    public class WlsSensorCommandTests : WlsSensorTestBase
    {
        public WlsSensorCommandTests() : base("127.0.0.22")
        {
        }

        [Fact]
        public void Events_ReachOnEventMessage()
        {
            Assert.True(Sensor.ExecuteAutotest());
            // Waits for five events, then checks their types and values in arrival order.
            WaitFor(() => { lock (Events) return Events.Count >= 5; });
            Assert.Equal("ModeChanged 1, Battery 3, ModeChanged 3, AutotestResult 1, ModeChanged 1",
                string.Join(", ", Events.Select(e => e.Type + " " + e.Value)));
        }

        [Fact]
        public void GetStatus_ReflectsTheSetCommands()
        {
            Assert.True(Sensor.SetConfiguration(WlsSensor.DataFormat.PCM24BITS, 1000, 1, 25600, true, false));
            Assert.True(Sensor.SetWifiChannel(11));
            Assert.True(Sensor.SetSensitivity(1.5f, 2.5f, -3.25f));
            Assert.True(Sensor.SetInactivityTimeout(30));
            SensorStatus s = Sensor.GetStatus();
            Assert.Equal("Ready 3 PCM24BITS 1000 1 25600 True False 11 1.5 2.5 -3.25 30", FormattableString.Invariant(
                $"{s.Mode} {s.BatteryLevel} {s.BinDataFormat} {s.SendingPeriod} {s.AxisNumber} {s.SamplingFrequency} {s.InterleavedMode} {s.SensitivityAuto} {s.ChannelNumber} {s.ChannelSensitivityX} {s.ChannelSensitivityY} {s.ChannelSensitivityZ} {s.InactivityTimeout}"));
        }

        [Fact]
        public void GetLicense_ReturnsWhatSetLicenseSet()
        {
            Assert.True(Sensor.SetLicense("any text"));
            Assert.Equal("any text", Sensor.GetLicense().License);
        }
    }

    public class WlsSensorConnectionTests : WlsSensorTestBase
    {
        public WlsSensorConnectionTests() : base("127.0.0.23")
        {
        }

        [Fact]
        public void CloseThenConnectAgain_FramesFlow()
        {
            Sensor.Close();
            Assert.True(Sensor.Connect(Host));
            Assert.True(Sensor.StartMeasurement(0));
            WaitFor(() => FrameCount >= 1);
        }

        [Fact]
        public void Connect_WhereNothingListens_ReturnsFalse()
        {
            Assert.False(new WlsSensor().Connect("127.0.0.29"));
        }

        [Fact]
        public void PowerOff_EndsTheStandIn()
        {
            Assert.True(Sensor.PowerOff());
            Assert.True(Device.Wait(5000));
            Assert.False(new WlsSensor().Connect(Host));
        }
    }
}
