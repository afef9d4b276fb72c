/*
 * Command-line demo of WlsSensor. It connects to the host given first and prints every event and
 * data frame the sensor sends. It then runs the remaining words in order as commands, printing
 * each command's result after its name. Commands that take values consume the following words.
 * "wait" gives time for frames to arrive before the next command or before the sensor is closed at
 * the end.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Threading;
using WlsProtocol;

// Usage: WlsExample HOST [status | license | config | start N | stop | autotest | channel N |
//                         sensitivity X Y Z | timeout N | setlicense TEXT | poweroff | wait S] ...
var sensor = new WlsSensor();
// Counts data frames across the whole run and is increased in the data handler.
int frames = 0;
sensor.OnEventMessage += (sender, e) => Console.WriteLine($"event: {e.Type} {e.Value}");
sensor.OnDataMessage += (sender, e) =>
{
    float[,] g = e.Data.GetSamplesInG();
    // g is indexed [axis, sample]. For each axis, the first three samples are printed, and the
    // axes are joined with " | ". With 3 axes this gives three groups of three numbers.
    string first = string.Join(" | ", Enumerable.Range(0, g.GetLength(0)).Select(a => $"{g[a, 0]:F4} {g[a, 1]:F4} {g[a, 2]:F4}"));
    Console.WriteLine($"data: frame {++frames}, {g.GetLength(1)} samples per axis, first values in g per axis: {first}");
};
// args[0] is the host. A failed connection ends the program with exit code 1 before any command
// runs.
if (!sensor.Connect(args[0]))
{
    Console.WriteLine($"no sensor at {args[0]}");
    return 1;
}
for (int i = 1; i < args.Length; i++)
{
    // This moves the shared loop index forward, so a command's values are consumed and the loop
    // skips them. A missing value throws IndexOutOfRangeException.
    string Next() => args[++i];
    // The invariant culture makes "0.5" parse the same way in every locale.
    float NextFloat() => float.Parse(Next(), CultureInfo.InvariantCulture);
    Console.Write(args[i] + ": ");
    switch (args[i])
    {
        case "status":
            SensorStatus s = sensor.GetStatus();
            Console.WriteLine($"mode {s.Mode}, battery {s.BatteryLevel}, firmware {s.FirmwareVersion}, {s.BinDataFormat}, "
                + $"{s.SendingPeriod} ms, {s.AxisNumber} axes, {s.SamplingFrequency} Hz, interleaved {s.InterleavedMode}, "
                + $"sensitivity auto {s.SensitivityAuto}, channel {s.ChannelNumber}, sensitivities {s.ChannelSensitivityX} "
                + $"{s.ChannelSensitivityY} {s.ChannelSensitivityZ}, inactivity timeout {s.InactivityTimeout} min");
            break;
        case "license": Console.WriteLine(sensor.GetLicense().License); break;
        // Fixed settings: 24-bit PCM, sending period 500, 3 axes, 51200 Hz, not interleaved,
        // automatic sensitivity.
        case "config": Console.WriteLine(sensor.SetConfiguration(WlsSensor.DataFormat.PCM24BITS, 500, 3, 51200, false, true)); break;
        case "start": Console.WriteLine(sensor.StartMeasurement(ushort.Parse(Next()))); break;
        case "stop": Console.WriteLine(sensor.StopMeasurement()); break;
        case "autotest": Console.WriteLine(sensor.ExecuteAutotest()); break;
        case "channel": Console.WriteLine(sensor.SetWifiChannel(byte.Parse(Next()))); break;
        case "sensitivity": Console.WriteLine(sensor.SetSensitivity(NextFloat(), NextFloat(), NextFloat())); break;
        case "timeout": Console.WriteLine(sensor.SetInactivityTimeout(ushort.Parse(Next()))); break;
        case "setlicense": Console.WriteLine(sensor.SetLicense(Next())); break;
        case "poweroff": Console.WriteLine(sensor.PowerOff()); break;
        // Takes seconds and allows fractions: "wait 1.5" sleeps 1500 ms.
        case "wait": Console.WriteLine(); Thread.Sleep((int)(NextFloat() * 1000)); break;
        default: Console.WriteLine("unknown word"); break;
    }
}
// Reached only after every command has run; an exception thrown by a command skips it.
sensor.Close();
return 0;
