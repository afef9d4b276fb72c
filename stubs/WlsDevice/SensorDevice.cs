// Stands in for the wireless vibration sensor (a device): listens on the protocol's three ports,
// answers every command with the library's own message classes and streams samples computed from tones.
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using WlsProtocol;

namespace WlsDevice
{
    /// <summary>
    /// The sensor, serving one client at a time. A tone is an axis (0 X, 1 Y, 2 Z), a frequency in Hz
    /// and an amplitude in g RMS.
    /// </summary>
    public class SensorDevice
    {
        private const float FullScale = 16f;
        private readonly string host;
        private readonly (int Axis, double Frequency, double Amplitude)[] tones;
        private readonly SensorStatus status;
        private readonly SensorLicense license = new SensorLicense { License = "" };
        private readonly ManualResetEvent stopped = new ManualResetEvent(false);
        private readonly object eventLock = new object();
        private TcpListener[] listeners;
        private TcpClient[] clients;
        private Thread streamThread;
        private volatile bool streaming;

        public SensorDevice(string host, (int Axis, double Frequency, double Amplitude)[] tones, byte battery = 4)
        {
            this.host = host;
            this.tones = tones;
            status = new SensorStatus
            {
                BatteryLevel = battery,
                FirmwareVersion = "1.0.0",
                SendingPeriod = 500,
                AxisNumber = 3,
                SamplingFrequency = 51200,
                ChannelNumber = 1,
                InactivityTimeout = 10
            };
        }

        public void Start()
        {
            listeners = new[] { CommandStream.Port, EventStream.Port, DataStream.Port }
                .Select(port => new TcpListener(IPAddress.Parse(host), port)).ToArray();
            foreach (TcpListener listener in listeners)
            {
                listener.Start();
            }
            new Thread(Serve) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Closes the listeners and the current client's connections.
        /// </summary>
        public void Stop()
        {
            streaming = false;
            foreach (TcpListener listener in listeners)
            {
                listener.Stop();
            }
            foreach (TcpClient client in clients ?? new TcpClient[0])
            {
                client.Close();
            }
            stopped.Set();
        }

        /// <summary>
        /// True once Stop or PowerOff has ended the device.
        /// </summary>
        public bool Wait(int millisecondsTimeout)
        {
            return stopped.WaitOne(millisecondsTimeout);
        }

        private void Serve()
        {
            try
            {
                while (true)
                {
                    // The client connects command, event, then data.
                    clients = listeners.Select(listener => listener.AcceptTcpClient()).ToArray();
                    try
                    {
                        SetMode(EnumTypeSensorMode.Ready);
                        SendEvent(EnumTypeEvent.Battery, status.BatteryLevel);
                        Stream commands = clients[0].GetStream();
                        MessageBody command;
                        while ((command = MessageBody.Read(commands)) != null)
                        {
                            Answer(command).Write(commands);
                            if (command is PowerOff)
                            {
                                Stop();
                            }
                        }
                    }
                    catch (Exception e) when (e is IOException || e is ObjectDisposedException)
                    {
                    }
                    StopStreaming();
                    foreach (TcpClient client in clients)
                    {
                        client.Close();
                    }
                }
            }
            catch (Exception e) when (e is SocketException || e is InvalidOperationException)
            {
                // Stop closed the listeners.
            }
        }

        private MessageBody Answer(MessageBody command)
        {
            switch (command)
            {
                case GetStatus _:
                    return status;
                case GetLicense _:
                    return license;
                case SetConfiguration c:
                    if (c.AxisNumber < 1 || c.AxisNumber > 3 || c.SendingPeriod == 0 || c.SamplingFrequency == 0)
                    {
                        return new Acknowledge { Accepted = false };
                    }
                    status.BinDataFormat = c.BinDataFormat;
                    status.SendingPeriod = c.SendingPeriod;
                    status.AxisNumber = c.AxisNumber;
                    status.SamplingFrequency = c.SamplingFrequency;
                    status.InterleavedMode = c.InterleavedMode;
                    status.SensitivityAuto = c.SensitivityAuto;
                    break;
                case SetWifiChannel c:
                    status.ChannelNumber = c.ChannelNumber;
                    break;
                case SetSensitivity c:
                    status.ChannelSensitivityX = c.ChannelSensitivityX;
                    status.ChannelSensitivityY = c.ChannelSensitivityY;
                    status.ChannelSensitivityZ = c.ChannelSensitivityZ;
                    break;
                case SetInactivityTimeout c:
                    status.InactivityTimeout = c.Timeout;
                    break;
                case SetLicense c:
                    license.License = c.License;
                    break;
                case StartMeasurement c:
                    StopStreaming();
                    SetMode(EnumTypeSensorMode.Measurement);
                    streaming = true;
                    streamThread = new Thread(() => Stream(c.Duration)) { IsBackground = true };
                    streamThread.Start();
                    break;
                case StopMeasurement _:
                    StopStreaming();
                    break;
                case ExecuteAutotest _:
                    StopStreaming();
                    SetMode(EnumTypeSensorMode.Autotest);
                    SendEvent(EnumTypeEvent.AutotestResult, 1);
                    SetMode(EnumTypeSensorMode.Ready);
                    break;
            }
            return new Acknowledge { Accepted = true };
        }

        private void StopStreaming()
        {
            streaming = false;
            if (streamThread != null)
            {
                streamThread.Join();
                streamThread = null;
            }
        }

        /// <summary>
        /// Sends a frame at the end of each sending period until stopped or the duration has passed.
        /// </summary>
        private void Stream(ushort duration)
        {
            int period = status.SendingPeriod;
            int axes = status.AxisNumber;
            int count = status.SamplingFrequency * period / 1000;
            Stopwatch clock = Stopwatch.StartNew();
            try
            {
                for (long frame = 0; duration == 0 || frame * period < duration * 1000L; frame++)
                {
                    while (streaming && clock.ElapsedMilliseconds < (frame + 1) * period)
                    {
                        Thread.Sleep(5);
                    }
                    if (!streaming)
                    {
                        break;
                    }
                    MeasurementData data = new MeasurementData
                    {
                        BinDataFormat = status.BinDataFormat,
                        AxisNumber = (byte)axes,
                        SamplingFrequency = status.SamplingFrequency,
                        SendingPeriod = (ushort)period,
                        InterleavedMode = status.InterleavedMode,
                        FullScale = FullScale,
                        Samples = new byte[3 * axes * count]
                    };
                    for (int axis = 0; axis < axes; axis++)
                    {
                        for (int i = 0; i < count; i++)
                        {
                            double t = (double)(frame * count + i) / data.SamplingFrequency;
                            double g = tones.Where(tone => tone.Axis == axis)
                                .Sum(tone => tone.Amplitude * Math.Sqrt(2) * Math.Sin(2 * Math.PI * tone.Frequency * t));
                            int code = (int)Math.Round(Math.Max(-1, Math.Min(1, g / FullScale)) * 8388607);
                            int index = 3 * (data.InterleavedMode ? i * axes + axis : axis * count + i);
                            data.Samples[index] = (byte)code;
                            data.Samples[index + 1] = (byte)(code >> 8);
                            data.Samples[index + 2] = (byte)(code >> 16);
                        }
                    }
                    data.Write(clients[2].GetStream());
                }
                SetMode(EnumTypeSensorMode.Ready);
            }
            catch (Exception e) when (e is IOException || e is ObjectDisposedException)
            {
            }
        }

        private void SetMode(EnumTypeSensorMode mode)
        {
            status.Mode = mode;
            SendEvent(EnumTypeEvent.ModeChanged, (byte)mode);
        }

        private void SendEvent(EnumTypeEvent type, byte value)
        {
            lock (eventLock)
            {
                new EventBody { Type = type, Value = value }.Write(clients[1].GetStream());
            }
        }
    }
}
