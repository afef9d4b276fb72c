/*
 * Wraps a sensor reached over three streams: a command stream for request and response commands,
 * and an event stream and a data stream, each read by its own background thread that raises
 * OnEventMessage or OnDataMessage on that thread. Connect opens the streams and starts the
 * threads. Close clears the run flags, closes the streams and joins each thread. Each command
 * method uses commandStream, which is created only by Connect and set to null by Close. Dispose
 * calls Close once, while the finalizer only marks the object disposed.
 */
using System;
using System.Threading;

namespace WlsProtocol
{
    public delegate void WlsSensorEventHandler(Object sender, WlsSensorEventArgs args);
    public delegate void WlsSensorDatatHandler(Object sender, WlsSensorDataArgs args);

    public class WlsSensor : IDisposable
    {
        public enum DataFormat
        {
            PCM24BITS
        };

        protected string antennaHostName;
        /// <summary>
        /// The two run flags are volatile because the receive threads read them while Close writes
        /// them from another thread.
        /// </summary>
        private volatile bool eventReceiveThreadRun = true;
        private volatile bool dataReceiveThreadRun = true;
        private CommandStream commandStream = null;
        private EventStream eventStream = null;
        private DataStream dataStream = null;
        private Thread eventReceiveThread = null;
        private Thread dataReceiveThread = null;
        private bool connected = false;
        private bool disposed = false;

        public WlsSensor()
        {
        }

        ~WlsSensor()
        {
            Dispose(false);
        }

        public virtual bool Connect(string hostName)
        {
            if (!connected)
            {
                // Resetting both flags lets threads started by a Connect after an earlier Close
                // keep looping, since Close leaves the flags false.
                eventReceiveThreadRun = true;
                dataReceiveThreadRun = true;

                // connect stream
                commandStream = new CommandStream();
                eventStream = new EventStream();
                dataStream = new DataStream();

                // Streams connect in order: command, then event, then data. Any failure closes the
                // three again and leaves connected false.
                bool result = commandStream.Connect(hostName);
                if (result)
                {
                    antennaHostName = hostName;
                    result = eventStream.Connect(antennaHostName);
                    if (result)
                    {
                        result = dataStream.Connect(antennaHostName);
                        if (result)
                        {
                            // Threads start only after all three streams connect. A thread is only
                            // created when its field is null, and Close nulls it after joining, so
                            // a reconnect after Close starts fresh threads.
                            if (dataReceiveThread == null)
                            {
                                dataReceiveThread = new Thread(DataReceiveThreadFunction);
                                dataReceiveThread.IsBackground = true;
                                dataReceiveThread.Start();
                            }
                            if (eventReceiveThread == null)
                            {
                                eventReceiveThread = new Thread(EventReceiveThreadFunction);
                                eventReceiveThread.IsBackground = true;
                                eventReceiveThread.Start();
                            }
                        }
                    }
                }
                if (!result)
                {
                    commandStream.Close();
                    eventStream.Close();
                    dataStream.Close();
                }
                connected = result;
            }
            // When already connected, this returns true at once and ignores hostName, so moving to
            // another host needs Close first.
            return connected;
        }

        public virtual void Close()
        {
            // The flags are cleared before any stream is closed, so each receive loop exits when
            // its current read returns instead of reading again.
            connected = false;
            dataReceiveThreadRun = false;
            eventReceiveThreadRun = false;

            if (commandStream != null)
            {
                commandStream.Close();
                commandStream = null;
            }

            if (dataReceiveThread != null)
            {
                if (dataStream != null)
                {
                    dataStream.Close();
                }
                // Join blocks the caller until the data loop sees the cleared flag, which includes
                // waiting for any ReadData call in progress to return.
                dataReceiveThread.Join();
                dataReceiveThread = null;
                // dataStream is nulled only inside this branch, so after a Connect that failed
                // before the threads started, the closed stream object stays assigned.
                dataStream = null;
            }

            if (eventReceiveThread != null)
            {
                if (eventStream != null)
                {
                    eventStream.Close();
                }
                // Same pattern as the data thread: close, wait for the loop to end, then drop both
                // references.
                eventReceiveThread.Join();
                eventReceiveThread = null;
                eventStream = null;
            }
        }

        public bool Connected
        {
            get
            {
                return connected;
            }
            private set
            {
                connected = value;
            }
        }

        public event WlsSensorEventHandler OnEventMessage = null;
        public event WlsSensorDatatHandler OnDataMessage = null;

        public bool SetConfiguration(DataFormat dataFormat, ushort sendingPeriodMs, byte axisNumber, ushort samplingFrequency, bool interleavedMode, bool sensitivityAuto)
        {
            SetConfiguration cmd = new SetConfiguration();

            // DataFormat has PCM24BITS as its only member, so the wire format is PCM24BITS for any
            // argument. The check below only matters if more members are added.
            cmd.BinDataFormat = EnumTypeBinDataFormat.PCM24BITS;
            if (dataFormat == DataFormat.PCM24BITS)
            {
                cmd.BinDataFormat = EnumTypeBinDataFormat.PCM24BITS;
            }
            // The other values are copied unchanged, with no range check here. For example,
            // sendingPeriodMs of 1000 is sent as 1000.
            cmd.SendingPeriod = sendingPeriodMs;
            cmd.AxisNumber = axisNumber;
            cmd.SamplingFrequency = samplingFrequency;
            cmd.InterleavedMode = interleavedMode;
            cmd.SensitivityAuto = sensitivityAuto;

            return commandStream.SendCommand(cmd);
        }

        public bool SetWifiChannel(byte channelNumber)
        {
            SetWifiChannel cmd = new SetWifiChannel();

            cmd.ChannelNumber = channelNumber;

            return commandStream.SendCommand(cmd);
        }

        public bool SetSensitivity(float channelSensitivityX, float channelSensitivityY, float channelSensitivityZ)
        {
            SetSensitivity cmd = new SetSensitivity();

            cmd.ChannelSensitivityX = channelSensitivityX;
            cmd.ChannelSensitivityY = channelSensitivityY;
            cmd.ChannelSensitivityZ = channelSensitivityZ;

            return commandStream.SendCommand(cmd);
        }

        /// <summary>
        /// The duration goes to the sensor as given, with no check here.
        /// </summary>
        public bool StartMeasurement(ushort durationSeconds)
        {
            StartMeasurement cmd = new StartMeasurement();

            cmd.Duration = durationSeconds;

            return commandStream.SendCommand(cmd);
        }


        public bool StopMeasurement()
        {
            // Commands without fields are sent through the generic Send with only their type,
            // while commands carrying values use SendCommand with a filled instance.
            return commandStream.Send<StopMeasurement>();
        }

        public bool ExecuteAutotest()
        {
            return commandStream.Send<ExecuteAutotest>();
        }

        public bool PowerOff()
        {
            return commandStream.Send<PowerOff>();
        }

        public bool SetInactivityTimeout(UInt16 timeoutMinutes)
        {
            SetInactivityTimeout cmd = new SetInactivityTimeout();

            cmd.Timeout = timeoutMinutes;

            return commandStream.SendCommand(cmd);
        }

        public bool SetLicense(string license)
        {
            SetLicense cmd = new SetLicense();

            cmd.License = license;

            return commandStream.SendCommand(cmd);
        }

        public SensorStatus GetStatus()
        {
            GetStatus cmd = new GetStatus();

            // The as cast returns null when the response is null or of another type, so callers
            // must check for null.
            return commandStream.GetCommandResponse(cmd) as SensorStatus;
        }

        public SensorLicense GetLicense()
        {
            GetLicense cmd = new GetLicense();

            return commandStream.GetCommandResponse(cmd) as SensorLicense;
        }

        /// <summary>
        /// Loops until Close clears the flag. Nulls and non-event messages both cause a 500 ms
        /// pause before the next read, while events go straight to subscribers. An event is dropped
        /// when no handler is attached.
        /// </summary>
        private void EventReceiveThreadFunction()
        {
            while (eventReceiveThreadRun)
            {
                MessageBody message = eventStream.ReceiveMessage();
                if (message != null)
                {
                    EventBody statusEvent = message as EventBody;
                    if (statusEvent != null)
                    {
                        if(OnEventMessage != null)
                        {
                            OnEventMessage(this, new WlsSensorEventArgs(statusEvent));
                        }
                    }
                    else
                    {
                        Thread.Sleep(500);
                    }
                }
                else
                {
                    Thread.Sleep(500);
                }
            }
        }

        /// <summary>
        /// Delivers each measurement to OnDataMessage on this background thread, and sleeps 500 ms
        /// when ReadData returns null.
        /// </summary>
        private void DataReceiveThreadFunction()
        {
            while (dataReceiveThreadRun)
            {
                MeasurementData measurementData = dataStream.ReadData();
                if (measurementData != null)
                {
                    // The flag is checked again so that data returned by a read that finishes
                    // after Close starts is not delivered to handlers.
                    if (OnDataMessage != null && dataReceiveThreadRun)
                    {
                        OnDataMessage(this, new WlsSensorDataArgs(measurementData));
                    }
                }
                else
                {
                    Thread.Sleep(500);
                }
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// When called from the finalizer, disposing is false and Close is skipped, so the streams
        /// and threads are not shut down that way. The disposed flag makes repeated Dispose calls
        /// do nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    this.Close();
                }
                disposed = true;
            }
        }
    }
}
