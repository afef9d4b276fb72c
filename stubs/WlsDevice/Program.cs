// Stands in for the wireless vibration sensor: runs SensorDevice on the protocol's three ports until PowerOff.
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using WlsDevice;

// Usage: WlsDevice [--host ADDRESS] [--battery N] [--x HZ:G_RMS] [--y HZ:G_RMS] [--z HZ:G_RMS] ...
string host = "127.0.0.1";
byte battery = 4;
var tones = new List<(int Axis, double Frequency, double Amplitude)>();
for (int i = 0; i + 1 < args.Length; i += 2)
{
    string value = args[i + 1];
    switch (args[i])
    {
        case "--host":
            host = value;
            break;
        case "--battery":
            battery = byte.Parse(value);
            break;
        default:
            string[] parts = value.Split(':');
            tones.Add(("xyz".IndexOf(args[i][2]), double.Parse(parts[0], CultureInfo.InvariantCulture), double.Parse(parts[1], CultureInfo.InvariantCulture)));
            break;
    }
}

var device = new SensorDevice(host, tones.ToArray(), battery);
device.Start();
System.Console.WriteLine($"Sensor stand-in on {host}, ports {WlsProtocol.CommandStream.Port}-{WlsProtocol.DataStream.Port}");
device.Wait(Timeout.Infinite);
