// Stand-in for Android's sensors (Android.Hardware): the accelerometer reports gravity on Z, plus the tone
// ACCELEROMETER_TONE=HZ:G (G in g RMS) on Z, in m/s², at the requested period on a thread of its own.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Threading;

namespace Android.Hardware
{
    public enum SensorType { Accelerometer = 1 }

    public enum SensorStatus { AccuracyHigh = 3 }

    public enum SensorDelay { Fastest = 0, Game = 1, Ui = 2, Normal = 3 }

    public class Sensor : Java.Lang.Object
    {
        internal Sensor(SensorType type) { }
    }

    public class SensorEvent : Java.Lang.Object
    {
        internal SensorEvent(IList<float> values) { Values = values; }

        public IList<float> Values { get; }
    }

    public interface ISensorEventListener
    {
        void OnAccuracyChanged(Sensor sensor, SensorStatus accuracy);
        void OnSensorChanged(SensorEvent e);
    }

    public class SensorManager : Java.Lang.Object
    {
        private const double Gravity = 9.80665;
        internal static readonly SensorManager Instance = new SensorManager();
        private readonly Dictionary<ISensorEventListener, CancellationTokenSource> _listeners = new Dictionary<ISensorEventListener, CancellationTokenSource>();

        /// <summary>
        /// Always gives a sensor, whereas Android returns null when the device has no sensor of
        /// that type.
        /// </summary>
        public Sensor GetDefaultSensor(SensorType type) => new Sensor(type);

        public bool RegisterListener(ISensorEventListener listener, Sensor sensor, SensorDelay samplingPeriodUs)
        {
            UnregisterListener(listener);
            var stop = new CancellationTokenSource();
            lock (_listeners)
                _listeners[listener] = stop;
            var tone = (Environment.GetEnvironmentVariable("ACCELEROMETER_TONE") ?? "0:0").Split(':');
            double frequency = double.Parse(tone[0], CultureInfo.InvariantCulture);
            double amplitude = double.Parse(tone[1], CultureInfo.InvariantCulture) * Math.Sqrt(2) * Gravity;
            // The enum's value is taken as microseconds, so every delay clamps to a 1 ms period
            // (Normal, 3, gives 1000 µs); Android samples Normal about every 200 ms.
            double period = Math.Max((int)samplingPeriodUs, 1000) / 1e6;
            new Thread(() =>
            {
                var clock = Stopwatch.StartNew();
                for (long n = 1; !stop.Token.WaitHandle.WaitOne(TimeSpan.FromSeconds(Math.Max(0, n * period - clock.Elapsed.TotalSeconds))); n++)
                {
                    double z = Gravity + amplitude * Math.Sin(2 * Math.PI * frequency * n * period);
                    listener.OnSensorChanged(new SensorEvent(new[] { 0f, 0f, (float)z }));
                }
            }) { IsBackground = true, Name = "accelerometer" }.Start();
            return true;
        }

        public void UnregisterListener(ISensorEventListener listener)
        {
            lock (_listeners)
            {
                if (_listeners.Remove(listener, out var stop))
                    stop.Cancel();
            }
        }
    }
}
