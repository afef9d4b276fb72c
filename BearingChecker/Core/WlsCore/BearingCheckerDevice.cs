/*
 * Runs one measurement session. Connect replaces the WlsSensor, attaches its handlers and
 * configures it. StartMeasurement then feeds a shared Measurement from sensor frames or, when the
 * link is not Connected, from phone accelerometer readings grouped five at a time. Every finished
 * block goes through BlockMeasured, which publishes live values; in Record mode it counts blocks
 * until the twentieth stops the stream and stores the recording and its spectrum. Measurement is
 * initialized, fed and read for records under a lock on itself, and state reaches the UI through
 * MvvmCross property notifications and typed events.
 */
using System;
using System.Linq;
using WlsProtocol;
using testLibTraitement;

using BearingChecker.Core.Accelerometer;
using BearingChecker.Core.AudioBuffer;
using BearingChecker.Core.Managers;
using BearingChecker.Core.Models;
using static BearingChecker.Core.WlsCore.Measurement;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform.Platform;
using MvvmCross.Platform;

namespace BearingChecker.Core.WlsCore
{
    /// <summary>
    /// Raised when the sensor refuses the start command; by then ConnectionLost has set Status to
    /// Disconnected, and MeasurementMode is left unchanged.
    /// </summary>
    public delegate void BCDeviceStartMeasurmentError(BearingCheckerDevice sender);

    public delegate void BCDeviceAcquisitionIsReady(BearingCheckerDevice sender, bool pIsReady);

    /// <summary>
    /// The sensor as the app sees it: its link and state, and the measurement it feeds, live or
    /// recorded. When no sensor answers, the phone's accelerometer is measured instead.
    /// </summary>
    public class BearingCheckerDevice : MvxNotifyPropertyChanged
    {
        #region Constants
        private const ushort SENDING_PERIOD_MS = 500;
        private const byte AXIS_NUMBER = 3;
        private const ushort SAMPLING_FREQUENCY = 51200;
        /// <summary>
        /// Blocks per record; RecordProgress rises by 100 / 20 = 5 percent per block.
        /// </summary>
        private const int NB_BLOCK_RECORD = 20;
        private const uint AUDIO_SAMPLE_RATE = 48000;
        #endregion

        #region Members
        private WlsSensor _sensor;
        /// <summary>
        /// Setting changes and both data sources reach this object, so its initialization, new
        /// blocks and record reads take a lock on it.
        /// </summary>
        private readonly Measurement _measurement = new Measurement();
        private SignalResamplingClass _resampling;
        /// <summary>
        /// Gates both data handlers: frames and readings that arrive while it is false are dropped.
        /// </summary>
        private bool _measuring;
        /// <summary>
        /// True while the phone accelerometer stands in for the sensor; StopMeasurement and
        /// ReinitializeMeasurement choose their path by it.
        /// </summary>
        private bool _accelerometerUsed;
        /// <summary>
        /// Three rows, one per axis, by NB_BLOCK_ACCELEROMETER_INTERVAL columns;
        /// _accelerometerCount is the next column to fill.
        /// </summary>
        private float[,] _accelerometerBlock;
        private int _accelerometerCount;
        private int _recordBlockCount;
        #endregion

        /// <summary>
        /// The status reads Connecting until the first connection ends.
        /// </summary>
        public BearingCheckerDevice()
        {
            _measurementMode = BCMeasurementMode.None;
            // Setting must be non-null because GetSettingsInit and UpdateSpectrumValues read it
            // without a check.
            Setting = new BCDeviceSetting();
        }

        /// <summary>
        /// The sensor's address; the WLS_HOST environment variable replaces the fixed one.
        /// </summary>
        public static string HostName => Environment.GetEnvironmentVariable("WLS_HOST") ?? Constantes.BEARING_ADDRESS;

        #region Events
        public event BCDeviceStatusChanged StatusChanged;
        public event BCDeviceModeChanged ModeChanged;
        public event BearingCheckerMeasurementModeDataHandler MeasurementModeChanged;
        public event BearingCheckerRecordEndedDataHandler RecordEnded;
        public event LoadingRecordValues OnLoadingRecordValues;
        public event LoadedRecordValues OnLoadedRecordValues;
        public event BCDeviceStartMeasurmentError StartMeasurementError;
        public event BCDeviceAcquisitionIsReady AcquisitionIsReady;
        #endregion

        #region Properties
        private BCDeviceStatus _status;
        public BCDeviceStatus Status
        {
            get { return _status; }
            private set
            {
                // Read before SetProperty overwrites the field, so the event carries the old and
                // new status; an unchanged value raises nothing.
                var oldStatus = _status;
                if (SetProperty(ref _status, value))
                    StatusChanged?.Invoke(this, new BCDeviceStatusEventArgs(oldStatus, value));
            }
        }

        private BCDeviceMode _mode;
        public BCDeviceMode Mode
        {
            get { return _mode; }
            private set
            {
                if (SetProperty(ref _mode, value))
                    ModeChanged?.Invoke(this, new BCDeviceModeEventArgs(value));
            }
        }

        private BCMeasurementMode _measurementMode;
        public BCMeasurementMode MeasurementMode
        {
            get { return _measurementMode; }
            private set
            {
                if (SetProperty(ref _measurementMode, value))
                    MeasurementModeChanged?.Invoke(this, new BearingCheckerMeasurementModeArgs(value));
            }
        }

        private byte _batteryLevel;
        public byte BatteryLevel
        {
            get { return _batteryLevel; }
            private set { SetProperty(ref _batteryLevel, value); }
        }

        private string _firmwareVersion;
        public string FirmwareVersion
        {
            get { return _firmwareVersion; }
            private set { SetProperty(ref _firmwareVersion, value); }
        }

        private int _recordProgress;
        /// <summary>
        /// Share of the record's blocks received, in percent.
        /// </summary>
        public int RecordProgress
        {
            get { return _recordProgress; }
            private set { SetProperty(ref _recordProgress, value); }
        }

        public BCDeviceSetting Setting { get; set; }

        public NumericalValues LiveValues { get; private set; }

        public RecordingValues StoredRecordValues { get; private set; }

        /// <summary>
        /// The last record's spectrum in the unit of the settings, null before a record.
        /// </summary>
        public float[] SpectrumValues { get; private set; }
        #endregion

        #region Link
        /// <summary>
        /// Connects to the sensor and configures three axes, PCM 24-bit, 51200 Hz, 500 ms frames.
        /// </summary>
        public bool Connect()
        {
            Status = BCDeviceStatus.Connecting;
            // An earlier sensor is closed before a fresh one replaces it; this is where a lost
            // link's streams end.
            _sensor?.Close();
            _sensor = new WlsSensor();
            _sensor.OnEventMessage += Sensor_OnEventMessage;
            _sensor.OnDataMessage += Sensor_OnDataMessage;
            // The chain stops at the first failing step. If RefreshStatus fails here, its
            // ConnectionLost call does nothing because Status still reads Connecting, so the
            // Disconnected state comes from the lines below.
            bool connected = _sensor.Connect(HostName)
                && _sensor.SetConfiguration(WlsSensor.DataFormat.PCM24BITS, SENDING_PERIOD_MS, AXIS_NUMBER, SAMPLING_FREQUENCY, false, true)
                && RefreshStatus();
            if (!connected)
                _sensor.Close();
            Status = connected ? BCDeviceStatus.Connected : BCDeviceStatus.Disconnected;
            return connected;
        }

        /// <summary>
        /// Reads the sensor's mode, battery and firmware; false when it no longer answers.
        /// </summary>
        public bool RefreshStatus()
        {
            // A null _sensor, before any Connect, also counts as a lost link; ConnectionLost only
            // changes a Connected device.
            var status = _sensor?.GetStatus();
            if (status == null)
            {
                ConnectionLost();
                return false;
            }
            // The sensor's numeric mode is cast straight to BCDeviceMode, so the enum's values
            // must follow the sensor's numbering.
            Mode = (BCDeviceMode)status.Mode;
            BatteryLevel = status.BatteryLevel;
            FirmwareVersion = status.FirmwareVersion;
            return true;
        }

        /// <summary>
        /// The streams are left to the next Connect, which may not run on the data thread that
        /// noticed the loss.
        /// </summary>
        private void ConnectionLost()
        {
            // Only a Connected device changes, so repeated reports of one loss raise StatusChanged
            // once.
            if (Status == BCDeviceStatus.Connected)
            {
                // Cleared before the status changes, so the data handlers drop any frame still
                // arriving while listeners react.
                _measuring = false;
                Status = BCDeviceStatus.Disconnected;
            }
        }

        private void Sensor_OnEventMessage(object sender, WlsSensorEventArgs args)
        {
            switch (args.Type)
            {
                case EnumTypeEvent.ModeChanged:
                    Mode = (BCDeviceMode)args.Value;
                    break;
                case EnumTypeEvent.Battery:
                    BatteryLevel = args.Value;
                    break;
                case EnumTypeEvent.InactivityTimeout:
                    ConnectionLost();
                    break;
            }
        }
        #endregion

        #region Measurement
        /// <summary>
        /// Starts streaming when nothing streams yet, then sets the mode; a record counts its
        /// blocks from here.
        /// </summary>
        public void StartMeasurement(BCMeasurementMode pMode)
        {
            // Reset even when already streaming, so switching from Live to Record keeps the stream
            // and counts 20 fresh blocks.
            _recordBlockCount = 0;
            RecordProgress = 0;
            // When already streaming, only MeasurementMode changes; the source and its settings
            // stay as they are.
            if (!_measuring)
            {
                if (Status == BCDeviceStatus.Connected)
                {
                    lock (_measurement) _measurement.Initialize(GetSettingsInit(true));
                    _resampling = new SignalResamplingClass(SignalResamplingClass.TeOutputSampling.OutputSampling_48000Hz);
                    var audio = Mvx.Resolve<IAudioBuffer>();
                    // The audio buffer is configured once and reused for as long as it reports
                    // ready.
                    if (!audio.IsReady)
                        audio.Configure(AUDIO_SAMPLE_RATE, 0.5);
                    _measuring = true;
                    // The early return skips setting MeasurementMode, and ConnectionLost has
                    // already cleared _measuring.
                    if (!_sensor.StartMeasurement(0))
                    {
                        ConnectionLost();
                        StartMeasurementError?.Invoke(this);
                        return;
                    }
                    // The sensor measures once it accepts the command; its event follows later.
                    Mode = BCDeviceMode.Measurement;
                }
                else
                {
                    var settings = GetSettingsInit(false);
                    lock (_measurement) _measurement.Initialize(settings);
                    _accelerometerBlock = new float[3, Constantes.NB_BLOCK_ACCELEROMETER_INTERVAL];
                    _accelerometerCount = 0;
                    var accelerometer = Mvx.Resolve<IAccelerometer>();
                    accelerometer.Initialize(Constantes.ACCELEROMETER_INTERVAL, settings);
                    _accelerometerUsed = true;
                    _measuring = true;
                    accelerometer.StartAccelerometer(Accelerometer_OnReceive);
                }
            }
            // Set last for both sources; in Record, blocks are counted only once this reads
            // Record.
            MeasurementMode = pMode;
        }

        /// <summary>
        /// Stops the sensor's stream and the accelerometer; pResetMode also leaves the measurement
        /// mode, otherwise a finished record stays on show.
        /// </summary>
        public void StopMeasurement(bool pResetMode)
        {
            bool wasMeasuring = _measuring;
            _measuring = false;
            if (_accelerometerUsed)
            {
                _accelerometerUsed = false;
                Mvx.Resolve<IAccelerometer>().StopAccelerometer();
            }
            else if (wasMeasuring)
            {
                // A refused stop counts as a lost link; an accepted one sets Ready without waiting
                // for the sensor's mode event.
                if (_sensor.StopMeasurement())
                    Mode = BCDeviceMode.Ready;
                else
                    ConnectionLost();
            }
            if (pResetMode)
                MeasurementMode = BCMeasurementMode.None;
        }

        /// <summary>
        /// Applies changed settings: the measurement starts again from them and the spectrum
        /// follows the unit.
        /// </summary>
        public void ReinitializeMeasurement()
        {
            // WLSUsed is true unless the accelerometer is in use, including when nothing streams.
            lock (_measurement) _measurement.Initialize(GetSettingsInit(!_accelerometerUsed));
            UpdateSpectrumValues();
        }

        /// <summary>
        /// Copies the current Setting into a new SettingsInit; pWlsUsed becomes WLSUsed, true for
        /// the sensor and false for the accelerometer, as the callers pass it.
        /// </summary>
        private SettingsInit GetSettingsInit(bool pWlsUsed)
        {
            return new SettingsInit
            {
                Speed = Setting.Speed,
                Power = Setting.Power,
                DefaultFactor = Setting.DefaultFactor,
                HFAccelerationActive = Setting.HFAccelerationActive,
                TriaxisMode = Setting.TriaxisMode,
                Mounting = Setting.Mounting,
                WLSUsed = pWlsUsed
            };
        }

        private void Sensor_OnDataMessage(object sender, WlsSensorDataArgs args)
        {
            if (!_measuring)
                return;
            // samples is indexed [axis, sample]; row 2 is taken as the Z axis below.
            var samples = args.Data.GetSamplesInG();
            lock (_measurement) _measurement.NewBlock(samples);

            // The Z axis, resampled to 48 kHz, feeds the sound output.
            var z = new float[SignalResamplingClass.INPUT_BLOCK_SIZE];
            for (int i = 0; i < z.Length; i++)
                z[i] = samples[2, i];
            Mvx.Resolve<IAudioBuffer>().AddAudioBuffer(_resampling.SignalResampling(z));

            BlockMeasured();
        }

        private void Accelerometer_OnReceive(double x, double y, double z)
        {
            if (!_measuring)
                return;
            _accelerometerBlock[0, _accelerometerCount] = (float)x;
            _accelerometerBlock[1, _accelerometerCount] = (float)y;
            _accelerometerBlock[2, _accelerometerCount] = (float)z;
            // The fifth reading completes a block: the count goes from 4 to 5, resets to 0, and
            // the block goes to Measurement; later readings then overwrite the same array.
            if (++_accelerometerCount == Constantes.NB_BLOCK_ACCELEROMETER_INTERVAL)
            {
                _accelerometerCount = 0;
                lock (_measurement) _measurement.NewBlock(_accelerometerBlock);
                BlockMeasured();
            }
        }

        /// <summary>
        /// Publishes the live values, and ends a record once it holds its 20 blocks.
        /// </summary>
        private void BlockMeasured()
        {
            LiveValues = _measurement.GetLiveValues();
            AcquisitionIsReady?.Invoke(this, LiveValues.IsReady);

            // The cap makes the end-of-record steps run once per record; a block that still gets
            // through afterwards only refreshes LiveValues.
            if (MeasurementMode == BCMeasurementMode.Record && _recordBlockCount < NB_BLOCK_RECORD)
            {
                _recordBlockCount++;
                // Integer percent: the seventh block gives 7 * 100 / 20 = 35.
                RecordProgress = _recordBlockCount * 100 / NB_BLOCK_RECORD;
                if (_recordBlockCount == NB_BLOCK_RECORD)
                {
                    StopMeasurement(false);
                    // Listeners see loading, then the stored values and converted spectrum, then
                    // loaded, then RecordEnded carrying the same values.
                    OnLoadingRecordValues?.Invoke(this, EventArgs.Empty);
                    lock (_measurement) StoredRecordValues = _measurement.GetRecordingValues();
                    UpdateSpectrumValues();
                    OnLoadedRecordValues?.Invoke(this, EventArgs.Empty);
                    RecordEnded?.Invoke(this, new BearingCheckerRecordEndedArgs(StoredRecordValues));
                }
            }
        }

        private void UpdateSpectrumValues()
        {
            var spectrum = StoredRecordValues.SpectrumValues;
            // Metric keeps the stored array itself; otherwise each value is multiplied by
            // MM_TO_INCH into a new array, so 25.4 becomes about 1.0. A null spectrum stays null.
            SpectrumValues = spectrum == null || Setting.Unit == UnitType.Metric ? spectrum : spectrum.Select(v => v * Constantes.MM_TO_INCH).ToArray();
        }
        #endregion
    }
}
