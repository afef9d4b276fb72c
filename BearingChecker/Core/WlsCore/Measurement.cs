/*
 * Turns blocks of raw accelerometer samples into live vibration values and, once enough history
 * has built up, into a recorded spectrum with alarm states. Initialize must run first: it stores
 * the settings and resets each axis's processors. NewBlock is then called once per acquisition
 * block, and it updates the shared NumericalValues through the per-axis TraitementsCMS and
 * BearingFactor instances. In the WLS path each block is also appended to per-axis sliding
 * buffers. GetRecordingValues returns data only when the Z buffer holds 20 blocks; it then
 * computes the spectra, empties the buffers and grades velocity, acceleration and bearing-defect
 * values against fixed thresholds. With TriaxisMode off, only index 2 (Z) is computed and graded.
 */
using System;
using System.Collections.Generic;

using LibTraitementsCMS;

namespace BearingChecker.Core.WlsCore
{
    /// <summary>
    /// Holds one processing chain per axis, with index 0 = X, 1 = Y and 2 = Z in every array. All
    /// state is instance state, and calls to NewBlock and GetRecordingValues share it with no
    /// locking.
    /// </summary>
    public class Measurement
    {
        #region Constructor
        /// <summary>
        /// Builds two bearing-factor processors per axis, one of each type. NewBlock uses only one
        /// per block, chosen by SettingsInit.DefaultFactor. Every NumericalValues array is sized 3
        /// here, so the index-2 writes in NewBlock never go out of range.
        /// </summary>
        public Measurement()
        {
            BearingFactorVx = new BearingFactor(BearingFactor.BearingFactorType.BearingFactorStd, 0.1f);
            BearingFactorVy = new BearingFactor(BearingFactor.BearingFactorType.BearingFactorStd, 0.1f);
            BearingFactorVz = new BearingFactor(BearingFactor.BearingFactorType.BearingFactorStd, 0.1f);

            BearingFactorEDFVx = new BearingFactor(BearingFactor.BearingFactorType.BearingFactorEDF, 0.1f);
            BearingFactorEDFVy = new BearingFactor(BearingFactor.BearingFactorType.BearingFactorEDF, 0.1f);
            BearingFactorEDFVz = new BearingFactor(BearingFactor.BearingFactorType.BearingFactorEDF, 0.1f);

            TraitementsCMSVx = new TraitementsCMS();
            TraitementsCMSVy = new TraitementsCMS();
            TraitementsCMSVz = new TraitementsCMS();

            // m_NumValues is a struct field, so these assignments change the field in place and
            // not a copy.
            m_NumValues.AccelerationValues = new float[3];
            m_NumValues.AccelerationHFValues = new float[3];
            m_NumValues.BearingDefectValues = new float[3];
            m_NumValues.DisplacementValues = new float[3];
            m_NumValues.VelocityValues = new float[3];

            // The spectrum buffers start empty, so GetRecordingValues returns an empty
            // RecordingValues until NB_BLOCK_SPECTRUM blocks have arrived through the WLS path.
            m_bufferSpectrumVx = new List<float>();
            m_bufferSpectrumVy = new List<float>();
            m_bufferSpectrumVz = new List<float>();
        }
        #endregion

        #region Constants
        /// <summary>
        /// Number of samples read per axis from each WLS block. NewBlock reads samples[axis,
        /// 0..25599], so the array passed in must have at least this many columns.
        /// </summary>
        private const int BLOCK_SIZE = 25600;
        /// <summary>
        /// Length of the spectrum and axis arrays allocated in GetRecordingValues: 200 * 16 = 3200
        /// entries.
        /// </summary>
        private const int SPECTRUM_SIZE = 200 * 16;
        /// <summary>
        /// The buffers hold at most 20 * 25600 = 512000 samples per axis. GetRecordingValues acts
        /// only when the Z buffer is exactly this long.
        /// </summary>
        private const int NB_BLOCK_SPECTRUM = 20;

        /// <summary>
        /// ISO10816-3 ALARM TRESHOLD (in mm/s)
        /// More than 300 kW – Rigid foundation – Bearing cover or Casing Direct Mounted
        /// </summary>
        private const float ISO10816_3_THRESHOLD_MORE_300KW_RIGID_CD_MM_S = 7.1f;

        /// <summary>
        /// ISO10816-3 ALARM TRESHOLD (in mm/s)
        /// More than 300 kW – Flexible foundation – Bearing cover or Casing Direct Mounted
        /// </summary>
        private const float ISO10816_3_THRESHOLD_MORE_300KW_FLEXIBLE_BC_MM_S = 7.1f;

        /// <summary>
        /// ISO10816-3 ALARM TRESHOLD (in mm/s)
        /// More than 300 kW – Flexible foundation – Bearing cover or Casing Direct Mounted
        /// </summary>
        private const float ISO10816_3_THRESHOLD_MORE_300KW_FLEXIBLE_CD_MM_S = 11;

        /// <summary>
        /// ISO10816-3 ALARM TRESHOLD (in mm/s)
        /// From 15 to 300 kW – Rigid foundation – Bearing cover or Casing
        /// </summary>
        private const float ISO10816_3_THRESHOLD_LESS_300KW_RIGID_BC_MM_S = 2.8f;

        /// <summary>
        /// ISO10816-3 ALARM TRESHOLD (in mm/s)
        /// From 15 to 300 kW – Rigid foundation – Casing Direct Mounted
        /// </summary>
        private const float ISO10816_3_THRESHOLD_LESS_300KW_RIGID_CD_MM_S = 4.5f;

        /// <summary>
        /// ISO10816-3 ALARM TRESHOLD (in mm/s)
        /// From 15 to 300 kW – Flexible foundation – Bearing cover or Casing
        /// </summary>
        private const float ISO10816_3_THRESHOLD_LESS_300KW_FLEXIBLE_BC_MM_S = 4.5f;

        /// <summary>
        /// ISO10816-3 ALARM TRESHOLD (in mm/s)
        /// From 15 to 300 kW – Flexible foundation – Casing Direct Mounted
        /// </summary>
        private const float ISO10816_3_THRESHOLD_LESS_300KW_FLEXIBLE_CD_MM_S = 7.1f;

        /// <summary>
        /// ACC (in m/s²)
        /// OK value for a speed less than 2000 rpm
        /// </summary>
        private const int ACC_THRESHOLD_LESS_2000RPM_OK = 1;

        /// <summary>
        /// ACC (in m/s²)
        /// Alert value for a speed less than 2000 rpm
        /// </summary>
        private const int ACC_THRESHOLD_LESS_2000RPM_AL = 2;

        /// <summary>
        /// ACC (in m/s²)
        /// Danger value for a speed less than 2000 rpm
        /// </summary>
        private const int ACC_THRESHOLD_LESS_2000RPM_DG = 4;

        /// <summary>
        /// ACC (in m/s²)
        /// OK value for a speed more than 2000 rpm
        /// </summary>
        private const int ACC_THRESHOLD_MORE_2000RPM_OK = 2;

        /// <summary>
        /// ACC (in m/s²)
        /// Alert value for a speed more than 2000 rpm
        /// </summary>
        private const int ACC_THRESHOLD_MORE_2000RPM_AL = 3;

        /// <summary>
        /// ACC (in m/s²)
        /// Danger value for a speed more than 2000 rpm
        /// </summary>
        private const int ACC_THRESHOLD_MORE_2000RPM_DG = 6;

        /// <summary>
        /// BEARING DEFECT THRESHOLD (BDM)
        /// Alert value
        /// </summary>
        private const int BEARING_DEFECT_THRESHOLD_AL = 6;

        /// <summary>
        /// BEARING DEFECT THRESHOLD (BDM)
        /// Danger value
        /// </summary>
        private const int BEARING_DEFECT_THRESHOLD_DG = 9;
        #endregion

        #region Members
        /// <summary>
        /// Set to 1 by Initialize and replaced by InitializeAveraging. It is passed to the
        /// TraitementsCMS instances.
        /// </summary>
        double m_dTimeConstantS;
        /// <summary>
        /// Latest per-axis results. It is overwritten field by field on every NewBlock call and
        /// copied out by GetLiveValues and GetRecordingValues.
        /// </summary>
        private NumericalValues m_NumValues;
        /// <summary>
        /// Standard-type bearing factor processors, one per axis. Used when DefaultFactor is
        /// anything other than EDF, so None also selects these.
        /// </summary>
        private BearingFactor BearingFactorVx;
        private BearingFactor BearingFactorVy;
        private BearingFactor BearingFactorVz;
        private BearingFactor BearingFactorEDFVx;
        private BearingFactor BearingFactorEDFVy;
        private BearingFactor BearingFactorEDFVz;
        /// <summary>
        /// One signal processor per axis. Each keeps its own state across blocks, so one axis's
        /// samples must never be fed to another axis's instance.
        /// </summary>
        private TraitementsCMS TraitementsCMSVx;
        private TraitementsCMS TraitementsCMSVy;
        private TraitementsCMS TraitementsCMSVz;
        /// <summary>
        /// Set by Initialize. Before that it holds default enum values and false flags, which would
        /// send NewBlock down the non-WLS path with TriaxisMode off.
        /// </summary>
        private SettingsInit m_setting;

        /// <summary>
        /// Medium threshold for high power on a rigid mounting. Velocities above 4.5 mm/s but not
        /// above 7.1 mm/s grade as Medium in that case.
        /// </summary>
        private float ISO10816_3_THRESHOLD_MORE_300KW_RIGID_BC_MM_S = 4.5f;
        #endregion

        #region Télérelevé
        #region Enumerations

        public enum MountingType
        {
            Rigid = 0,
            Flexible
        }

        public enum SpeedCategory
        {
            Low = 0,
            Medium,
            High
        }

        public enum PowerType
        {
            Low = 0,
            High
        }

        public enum DefaultFactorType
        {
            None = 0,
            Standard,
            EDF
        }

        /// <summary>
        /// The order matters: GetRecordingValues compares states with &gt; and relies on Good &lt;
        /// Medium &lt; Alert.
        /// </summary>
        public enum AlarmState
        {
            Good = 0,
            Medium,
            Alert,
            None
        }
        public enum Axis
        {
            X = 0,
            Y,
            Z
        }
        #endregion

        #region Structures
        /// <summary>
        /// Numerical Value structure
        /// </summary>
        public struct NumericalValues
        {
            /// <summary>
            /// Each array holds three entries indexed by Axis. Because they are arrays, every copy
            /// of this struct shares the same storage.
            /// </summary>
            public float[] VelocityValues;
            public float[] AccelerationValues;
            public float[] DisplacementValues;
            public float[] BearingDefectValues;
            public float[] AccelerationHFValues;
            /// <summary>
            /// Cleared at the start of each NewBlock call and set only when that call's processing
            /// reports data available.
            /// </summary>
            public Boolean IsReady;
        }

        public struct RecordingValues
        {
            /// <summary>
            /// Holds the same array references as the live m_NumValues, so later NewBlock calls
            /// also change what a returned record shows.
            /// </summary>
            public NumericalValues NumValues;
            /// <summary>
            /// Entries outside the graded range (X and Y when TriaxisMode is off) keep the default
            /// value Good.
            /// </summary>
            public AlarmState[] VelocityAlarm;
            /// <summary>
            /// In triaxis mode each bin is the root mean square of the three axes' FFT outputs.
            /// Otherwise it is the Z FFT output array itself.
            /// </summary>
            public float[] SpectrumValues;
            /// <summary>
            /// For each spectrum bin, the axis whose FFT value was largest. Ties stay with the
            /// earlier axis (X before Y before Z).
            /// </summary>
            public Axis[] ValueAxis;
            public AlarmState BearingDefect;
            public AlarmState OtherDefect;
        }

        /// <summary>
        /// Configuration copied by value in Initialize. Speed picks the filter band and the
        /// acceleration thresholds, Power and Mounting pick the velocity thresholds, and WLSUsed
        /// picks which NewBlock path runs.
        /// </summary>
        public struct SettingsInit
        {
            public SpeedCategory Speed;
            public PowerType Power;
            public DefaultFactorType DefaultFactor;
            public bool HFAccelerationActive;
            public Boolean TriaxisMode;
            public MountingType Mounting;
            public Boolean WLSUsed;
        }
        #endregion

        /// <summary>
        /// Initialize CMS Library
        /// </summary>
        public void Initialize(SettingsInit settings)
        {
            // Later changes to the caller's struct have no effect, because the struct is copied
            // here. To change settings, call Initialize again.
            m_setting = settings;
            m_dTimeConstantS = 1; // setted to 1 (1 second measurement)
            // Replaces the high-frequency acceleration array with a fresh zeroed one, so stale HF
            // values do not survive reinitialization. This matters because NewBlock writes HF
            // values only when HFAccelerationActive is set. Any NumericalValues copied out earlier
            // keep the old array.
            m_NumValues.AccelerationHFValues = new float[3];

            // Every axis is reset, even if TriaxisMode is off and X and Y will not be used.
            TraitementsCMSVx.Initialize(m_dTimeConstantS);
            TraitementsCMSVy.Initialize(m_dTimeConstantS);
            TraitementsCMSVz.Initialize(m_dTimeConstantS);
            BearingFactorVx.Initialize();
            BearingFactorVy.Initialize();
            BearingFactorVz.Initialize();
            BearingFactorEDFVx.Initialize();
            BearingFactorEDFVy.Initialize();
            BearingFactorEDFVz.Initialize();
        }

        /// <summary>
        /// Get the last values measured
        /// </summary>
        /// <returns>Latest values</returns>
        public NumericalValues GetLiveValues()
        {
            // Returns a copy of the struct, but the arrays inside it are shared. A caller holding
            // the result sees the values change when the next block is processed.
            return m_NumValues;
        }

        #region records values
        /// <summary>
        /// Internal signal buffer (X axis)
        /// </summary>
        private List<float> m_bufferSpectrumVx;

        /// <summary>
        /// Internal signal buffer (Y axis)
        /// </summary>
        private List<float> m_bufferSpectrumVy;

        /// <summary>
        /// Internal signal buffer (Z axis)
        /// </summary>
        private List<float> m_bufferSpectrumVz;

        /// <summary>
        /// Get the record values
        /// </summary>
        /// <returns>Recorded values</returns>
        public RecordingValues GetRecordingValues()
        {
            // If the buffer is not yet full, this default record is returned as is: its arrays are
            // null and its alarm fields are Good.
            var recValues = new RecordingValues();
            // Only Z is checked, because Z is the one buffer filled in both triaxis and
            // single-axis modes.
            if (m_bufferSpectrumVz.Count == NB_BLOCK_SPECTRUM * BLOCK_SIZE)
            {
                var fft1 = new SignalFFT();
                var fft2 = new SignalFFT();
                var fft3 = new SignalFFT();

                recValues.VelocityAlarm = new AlarmState[3];
                recValues.SpectrumValues = new float[SPECTRUM_SIZE];
                recValues.ValueAxis = new Axis[SPECTRUM_SIZE];

                // Each axis gets its own SignalFFT instance. The full 512000-sample history of
                // that axis is passed in.
                var tempBufferX = fft1.SignalFFTSpectrum(m_bufferSpectrumVx.ToArray());
                var tempBufferY = fft2.SignalFFTSpectrum(m_bufferSpectrumVy.ToArray());
                var tempBufferZ = fft3.SignalFFTSpectrum(m_bufferSpectrumVz.ToArray());
                // Clearing the buffers means the next record needs another 20 full blocks. Records
                // therefore cannot overlap: 20 blocks per record.
                m_bufferSpectrumVx.RemoveRange(0, m_bufferSpectrumVx.Count);
                m_bufferSpectrumVy.RemoveRange(0, m_bufferSpectrumVy.Count);
                m_bufferSpectrumVz.RemoveRange(0, m_bufferSpectrumVz.Count);

                // The loop length comes from the Z FFT output, and in triaxis mode it writes into
                // arrays of SPECTRUM_SIZE entries.
                for (int i = 0; i < tempBufferZ.GetLength(0); i++)
                {
                    if (m_setting.TriaxisMode)
                    {
                        // Example: with bin values X = 3, Y = 4 and Z = 0, the result is sqrt((9 +
                        // 16 + 0) / 3) = sqrt(8.33), about 2.89.
                        recValues.SpectrumValues[i] = (float)Math.Sqrt(((Math.Pow(tempBufferX[i], 2) + Math.Pow(tempBufferY[i], 2) + Math.Pow(tempBufferZ[i], 2)) / 3));
                        // Axis selection starts at X. Y takes over only if it is strictly greater,
                        // and Z only if it is strictly greater than the running maximum.
                        recValues.ValueAxis[i] = Axis.X;
                        float max = tempBufferX[i];
                        if (tempBufferY[i] > max)
                        {
                            max = tempBufferY[i];
                            recValues.ValueAxis[i] = Axis.Y;
                        }
                        if (tempBufferZ[i] > max)
                        {
                            recValues.ValueAxis[i] = Axis.Z;
                        }
                    }
                    else
                    {
                        // Puts the Z spectrum array in place of the one allocated above, so in
                        // single-axis mode the spectrum length is the FFT output length.
                        recValues.SpectrumValues = tempBufferZ;
                        recValues.ValueAxis[i] = Axis.Z;
                    }
                }

                // Grades the values measured by the latest NewBlock call, not an average over the
                // buffered history.
                recValues.NumValues = m_NumValues;

                // In single-axis mode the loops start at index 2 (Z), so X and Y are never graded.
                int start = 0;
                if (!m_setting.TriaxisMode)
                {
                    start = 2;
                }

                // Each branch grades a velocity against two limits. Above the first limit it is
                // Alert, above the second it is Medium, and otherwise Good. The comparisons are
                // strict, so a value exactly on a limit takes the lower state.
                switch (m_setting.Power)
                {
                    case PowerType.Low:
                        switch (m_setting.Mounting)
                        {
                            // Low power, rigid: above 4.5 mm/s is Alert and above 2.8 mm/s is
                            // Medium. For example, 3.0 mm/s grades as Medium.
                            case MountingType.Rigid:
                                for (int i = start; i < 3; i++)
                                {
                                    if (recValues.NumValues.VelocityValues[i].CompareTo(ISO10816_3_THRESHOLD_LESS_300KW_RIGID_CD_MM_S) > 0)
                                    {
                                        recValues.VelocityAlarm[i] = AlarmState.Alert;
                                    }
                                    else if (recValues.NumValues.VelocityValues[i].CompareTo(ISO10816_3_THRESHOLD_LESS_300KW_RIGID_BC_MM_S) > 0)
                                    {
                                        recValues.VelocityAlarm[i] = AlarmState.Medium;
                                    }
                                    else
                                    {
                                        recValues.VelocityAlarm[i] = AlarmState.Good;
                                    }
                                }
                            break;
                            // Low power, flexible: above 7.1 mm/s is Alert and above 4.5 mm/s is
                            // Medium.
                            case MountingType.Flexible:
                                for (int i = start; i < 3; i++)
                                {
                                    if (recValues.NumValues.VelocityValues[i].CompareTo(ISO10816_3_THRESHOLD_MORE_300KW_FLEXIBLE_BC_MM_S) > 0)
                                    {
                                        recValues.VelocityAlarm[i] = AlarmState.Alert;
                                    }
                                    else if (recValues.NumValues.VelocityValues[i].CompareTo(ISO10816_3_THRESHOLD_LESS_300KW_FLEXIBLE_BC_MM_S) > 0)
                                    {
                                        recValues.VelocityAlarm[i] = AlarmState.Medium;
                                    }
                                    else
                                    {
                                        recValues.VelocityAlarm[i] = AlarmState.Good;
                                    }
                                }
                            break;
                            default:
                                throw new ArgumentOutOfRangeException();
                        }
                        break;
                    case PowerType.High:
                        switch (m_setting.Mounting)
                        {
                            // High power, rigid: above 7.1 mm/s is Alert and above 4.5 mm/s is
                            // Medium.
                            case MountingType.Rigid:
                                for (int i = start; i < 3; i++)
                                {
                                    if (recValues.NumValues.VelocityValues[i].CompareTo(ISO10816_3_THRESHOLD_MORE_300KW_RIGID_CD_MM_S) > 0)
                                    {
                                        recValues.VelocityAlarm[i] = AlarmState.Alert;
                                    }
                                    else if (recValues.NumValues.VelocityValues[i].CompareTo(ISO10816_3_THRESHOLD_MORE_300KW_RIGID_BC_MM_S) > 0)
                                    {
                                        recValues.VelocityAlarm[i] = AlarmState.Medium;
                                    }
                                    else
                                    {
                                        recValues.VelocityAlarm[i] = AlarmState.Good;
                                    }
                                }
                                break;
                            // High power, flexible: above 11 mm/s is Alert and above 7.1 mm/s is
                            // Medium.
                            case MountingType.Flexible:
                                for (int i = start; i < 3; i++)
                                {
                                    if (recValues.NumValues.VelocityValues[i].CompareTo(ISO10816_3_THRESHOLD_MORE_300KW_FLEXIBLE_CD_MM_S) > 0)
                                    {
                                        recValues.VelocityAlarm[i] = AlarmState.Alert;
                                    }
                                    else if (recValues.NumValues.VelocityValues[i].CompareTo(ISO10816_3_THRESHOLD_MORE_300KW_FLEXIBLE_BC_MM_S) > 0)
                                    {
                                        recValues.VelocityAlarm[i] = AlarmState.Medium;
                                    }
                                    else
                                    {
                                        recValues.VelocityAlarm[i] = AlarmState.Good;
                                    }
                                }
                                break;
                            default:
                                throw new ArgumentOutOfRangeException();
                        }
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }

                // One acceleration state for all graded axes combined. Once any axis reaches
                // Alert, the guard on the Medium step keeps it at Alert.
                AlarmState tempAlarm = AlarmState.Good;
                for (int i = start; i < 3; i++)
                {
                    switch (m_setting.Speed)
                    {
                        case SpeedCategory.Low:
                        case SpeedCategory.Medium:
                            // Low and Medium speed use 2 and 4 m/s². High speed uses 3 and 6.
                            // These comparisons are inclusive. Example at Low speed with X = 2.5,
                            // Y = 4.2, Z = 1.0: X gives Medium, Y gives Alert, and Z leaves Alert
                            // unchanged.
                            if (recValues.NumValues.AccelerationValues[i] >= ACC_THRESHOLD_LESS_2000RPM_AL && tempAlarm != AlarmState.Alert)
                            {
                                tempAlarm = AlarmState.Medium;
                            }
                            if (recValues.NumValues.AccelerationValues[i] >= ACC_THRESHOLD_LESS_2000RPM_DG)
                            {
                                tempAlarm = AlarmState.Alert;
                            }
                            break;
                        case SpeedCategory.High:
                            if (recValues.NumValues.AccelerationValues[i] >= ACC_THRESHOLD_MORE_2000RPM_AL && tempAlarm != AlarmState.Alert)
                            {
                                tempAlarm = AlarmState.Medium;
                            }
                            if (recValues.NumValues.AccelerationValues[i] >= ACC_THRESHOLD_MORE_2000RPM_DG)
                            {
                                tempAlarm = AlarmState.Alert;
                            }
                            break;
                        default:
                            throw new ArgumentOutOfRangeException();
                    }
                }

                // Combines the per-axis velocity states into one. That result is used only in the
                // OtherDefect rule below. In single-axis mode only Z is used.
                AlarmState tempAlarmVelocity;
                if (m_setting.TriaxisMode)
                {
                    tempAlarmVelocity = recValues.VelocityAlarm[0];
                    if (recValues.VelocityAlarm[1] > recValues.VelocityAlarm[0])
                    {
                        tempAlarmVelocity = recValues.VelocityAlarm[1];
                    }
                    else if (recValues.VelocityAlarm[2] > recValues.VelocityAlarm[1])
                    {
                        tempAlarmVelocity = recValues.VelocityAlarm[2];
                    }
                }
                else
                {
                    tempAlarmVelocity = recValues.VelocityAlarm[2];
                }

                // Bearing defect values of 6 or more give Medium, and 9 or more give Alert. Alert
                // is sticky across axes, as with the acceleration state.
                recValues.BearingDefect = AlarmState.Good;
                for (int i = start; i < 3; i++)
                {
                    if (recValues.NumValues.BearingDefectValues[i] >= BEARING_DEFECT_THRESHOLD_AL && recValues.BearingDefect != AlarmState.Alert)
                    {
                        recValues.BearingDefect = AlarmState.Medium;
                    }
                    if (recValues.NumValues.BearingDefectValues[i] >= BEARING_DEFECT_THRESHOLD_DG)
                    {
                        recValues.BearingDefect = AlarmState.Alert;
                    }
                }

                // OtherDefect takes the acceleration state only when acceleration is not Good
                // while both the bearing-defect and velocity states are Good. Example:
                // acceleration Medium, bearing Good, velocity Good gives OtherDefect = Medium. If
                // velocity is Medium as well, OtherDefect stays Good.
                recValues.OtherDefect = AlarmState.Good;
                if (tempAlarm != AlarmState.Good && recValues.BearingDefect == AlarmState.Good && tempAlarmVelocity == AlarmState.Good)
                {
                    recValues.OtherDefect = tempAlarm;
                }
            }
            return recValues;
        }

        /// <summary>
        /// Buffer managment for new block aquisition
        /// </summary>
        public void NewBlock(float[,] samples)
        {
            // Passed by ref through every processing call below. Its value after the last call
            // decides IsReady.
            bool bDataAvailable = false;
            m_NumValues.IsReady = false;

            // Without WLS, only velocity is computed, from NB_BLOCK_ACCELEROMETER_INTERVAL samples
            // per axis. Nothing is added to the spectrum buffers, so GetRecordingValues keeps
            // returning an empty record.
            if (!m_setting.WLSUsed)
            {
                m_NumValues.IsReady = false;
                // A single scratch buffer is reused for each axis, which is why each copy loop
                // fully overwrites it before the next call.
                var tempBuffer = new float[Constantes.NB_BLOCK_ACCELEROMETER_INTERVAL];

                if (m_setting.TriaxisMode)
                {
                    for (var i = 0; i < Constantes.NB_BLOCK_ACCELEROMETER_INTERVAL; i++)
                    {
                        tempBuffer[i] = samples[0, i];
                    }
                    // The VelocityInternalAccelerometer results are stored per axis. X and Y are
                    // computed only in triaxis mode.
                    m_NumValues.VelocityValues[0] = TraitementsCMSVx.VelocityInternalAccelerometer(tempBuffer, ref bDataAvailable);
                    for (var i = 0; i < Constantes.NB_BLOCK_ACCELEROMETER_INTERVAL; i++)
                    {
                        tempBuffer[i] = samples[1, i];
                    }
                    m_NumValues.VelocityValues[1] = TraitementsCMSVy.VelocityInternalAccelerometer(tempBuffer, ref bDataAvailable);
                }
                else
                {
                    m_NumValues.VelocityValues[0] = 0;
                    m_NumValues.VelocityValues[1] = 0;
                }

                for (var i = 0; i < Constantes.NB_BLOCK_ACCELEROMETER_INTERVAL; i++)
                {
                    tempBuffer[i] = samples[2, i];
                }
                m_NumValues.VelocityValues[2] = TraitementsCMSVz.VelocityInternalAccelerometer(tempBuffer, ref bDataAvailable);

                // IsReady stays false unless the processing calls leave the shared flag true.
                if (bDataAvailable)
                {
                    m_NumValues.IsReady = true;
                }
            }
            else
            {
                // Scratch buffer for one axis of a WLS block. It is refilled from the samples row
                // of each axis in turn and also handed to AddRange, which copies its contents into
                // the history buffer.
                var tempBuffer = new float[BLOCK_SIZE];

                #region X Accelero
                if (m_setting.TriaxisMode)
                {
                    for (var i = 0; i < BLOCK_SIZE; i++)
                    {
                        tempBuffer[i] = samples[0, i];
                    }
                    // Keeps a sliding window: once the buffer holds 20 blocks, the oldest 25600
                    // samples are dropped before appending. The count therefore stays at 512000
                    // until GetRecordingValues clears it.
                    if (m_bufferSpectrumVx.Count == NB_BLOCK_SPECTRUM * BLOCK_SIZE)
                    {
                        m_bufferSpectrumVx.RemoveRange(0, BLOCK_SIZE);
                    }
                    m_bufferSpectrumVx.AddRange(tempBuffer);
                    // Low speed uses the 2 Hz filter variants. Medium and High share the 10 Hz
                    // variants; High differs only in the acceleration thresholds used later.
                    switch (m_setting.Speed)
                    {
                        case SpeedCategory.Low:
                            m_NumValues.AccelerationValues[0] = TraitementsCMSVx.Acceleration2Hz(tempBuffer, ref bDataAvailable);
                            m_NumValues.VelocityValues[0] = TraitementsCMSVx.Velocity2_1000Hz(tempBuffer, ref bDataAvailable);
                            m_NumValues.DisplacementValues[0] = TraitementsCMSVx.Displacement2_1000Hz(tempBuffer, ref bDataAvailable);
                            break;
                        case SpeedCategory.Medium:
                        case SpeedCategory.High:
                            m_NumValues.AccelerationValues[0] = TraitementsCMSVx.Acceleration10Hz(tempBuffer, ref bDataAvailable);
                            m_NumValues.VelocityValues[0] = TraitementsCMSVx.Velocity10_1000Hz(tempBuffer, ref bDataAvailable);
                            m_NumValues.DisplacementValues[0] = TraitementsCMSVx.Displacement10_1000Hz(tempBuffer, ref bDataAvailable);
                            break;
                        default:
                            throw new ArgumentOutOfRangeException();
                    }
                    // Only the bearing factor processor selected here sees this block, so the
                    // other processor's state does not advance.
                    if (m_setting.DefaultFactor == DefaultFactorType.EDF)
                    {
                        m_NumValues.BearingDefectValues[0] = BearingFactorEDFVx.BearingFactorProcess(tempBuffer);
                    }
                    else
                    {
                        m_NumValues.BearingDefectValues[0] = BearingFactorVx.BearingFactorProcess(tempBuffer);
                    }
                    // When HF acceleration is off, the HF entry keeps its last value, or zero
                    // after Initialize.
                    if (m_setting.HFAccelerationActive)
                    {
                        m_NumValues.AccelerationHFValues[0] = TraitementsCMSVx.Acceleration3KHz(tempBuffer, ref bDataAvailable);
                    }
                }
                else
                {
                    // With TriaxisMode off, every X result is zeroed so that readers of the live
                    // values never see stale X data.
                    m_NumValues.AccelerationHFValues[0] = 0;
                    m_NumValues.AccelerationValues[0] = 0;
                    m_NumValues.BearingDefectValues[0] = 0;
                    m_NumValues.DisplacementValues[0] = 0;
                    m_NumValues.VelocityValues[0] = 0;
                }
                #endregion
                #region Y Accelero
                if (m_setting.TriaxisMode)
                {
                    for (var i = 0; i < BLOCK_SIZE; i++)
                    {
                        tempBuffer[i] = samples[1, i];
                    }
                    if (m_bufferSpectrumVy.Count == NB_BLOCK_SPECTRUM * BLOCK_SIZE)
                    {
                        m_bufferSpectrumVy.RemoveRange(0, BLOCK_SIZE);
                    }
                    m_bufferSpectrumVy.AddRange(tempBuffer);
                    switch (m_setting.Speed)
                    {
                        case SpeedCategory.Low:
                            m_NumValues.AccelerationValues[1] = TraitementsCMSVy.Acceleration2Hz(tempBuffer, ref bDataAvailable);
                            m_NumValues.VelocityValues[1] = TraitementsCMSVy.Velocity2_1000Hz(tempBuffer, ref bDataAvailable);
                            m_NumValues.DisplacementValues[1] = TraitementsCMSVy.Displacement2_1000Hz(tempBuffer, ref bDataAvailable);
                            break;
                        case SpeedCategory.Medium:
                        case SpeedCategory.High:
                            m_NumValues.AccelerationValues[1] = TraitementsCMSVy.Acceleration10Hz(tempBuffer, ref bDataAvailable);
                            m_NumValues.VelocityValues[1] = TraitementsCMSVy.Velocity10_1000Hz(tempBuffer, ref bDataAvailable);
                            m_NumValues.DisplacementValues[1] = TraitementsCMSVy.Displacement10_1000Hz(tempBuffer, ref bDataAvailable);
                            break;
                        default:
                            throw new ArgumentOutOfRangeException();
                    }
                    if (m_setting.DefaultFactor == DefaultFactorType.EDF)
                    {
                        m_NumValues.BearingDefectValues[1] = BearingFactorEDFVy.BearingFactorProcess(tempBuffer);
                    }
                    else
                    {
                        m_NumValues.BearingDefectValues[1] = BearingFactorVy.BearingFactorProcess(tempBuffer);
                    }
                    if (m_setting.HFAccelerationActive)
                    {
                        m_NumValues.AccelerationHFValues[1] = TraitementsCMSVy.Acceleration3KHz(tempBuffer, ref bDataAvailable);
                    }
                }
                else
                {
                    m_NumValues.AccelerationHFValues[1] = 0;
                    m_NumValues.AccelerationValues[1] = 0;
                    m_NumValues.BearingDefectValues[1] = 0;
                    m_NumValues.DisplacementValues[1] = 0;
                    m_NumValues.VelocityValues[1] = 0;
                }
                #endregion
                #region Z Accelero

                // Z is processed in both modes, which is why its spectrum buffer alone decides
                // when GetRecordingValues has a full record.
                for (var i = 0; i < BLOCK_SIZE; i++)
                {
                    tempBuffer[i] = samples[2, i];
                }
                if (m_bufferSpectrumVz.Count == NB_BLOCK_SPECTRUM * BLOCK_SIZE)
                {
                    m_bufferSpectrumVz.RemoveRange(0, BLOCK_SIZE);
                }
                m_bufferSpectrumVz.AddRange(tempBuffer);
                switch (m_setting.Speed)
                {
                    case SpeedCategory.Low:
                        m_NumValues.AccelerationValues[2] = TraitementsCMSVz.Acceleration2Hz(tempBuffer, ref bDataAvailable);
                        m_NumValues.VelocityValues[2] = TraitementsCMSVz.Velocity2_1000Hz(tempBuffer, ref bDataAvailable);
                        m_NumValues.DisplacementValues[2] = TraitementsCMSVz.Displacement2_1000Hz(tempBuffer, ref bDataAvailable);
                        break;
                    case SpeedCategory.Medium:
                    case SpeedCategory.High:
                        m_NumValues.AccelerationValues[2] = TraitementsCMSVz.Acceleration10Hz(tempBuffer, ref bDataAvailable);
                        m_NumValues.VelocityValues[2] = TraitementsCMSVz.Velocity10_1000Hz(tempBuffer, ref bDataAvailable);
                        m_NumValues.DisplacementValues[2] = TraitementsCMSVz.Displacement10_1000Hz(tempBuffer, ref bDataAvailable);
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
                if (m_setting.DefaultFactor == DefaultFactorType.EDF)
                {
                    m_NumValues.BearingDefectValues[2] = BearingFactorEDFVz.BearingFactorProcess(tempBuffer);
                }
                else
                {
                    m_NumValues.BearingDefectValues[2] = BearingFactorVz.BearingFactorProcess(tempBuffer);
                }
                if (m_setting.HFAccelerationActive)
                {
                    m_NumValues.AccelerationHFValues[2] = TraitementsCMSVz.Acceleration3KHz(tempBuffer, ref bDataAvailable);
                }
                #endregion
                // After every axis has been processed, IsReady reflects the shared flag as the
                // last call left it.
                if (bDataAvailable)
                {
                    m_NumValues.IsReady = true;
                }
            }
        }

        public void InitializeAveraging(double dRmsTimeConstantS)
        {
            // Replaces the time constant set by Initialize and passes it to each axis's averaging.
            // Calling Initialize afterwards sets it back to 1.
            m_dTimeConstantS = dRmsTimeConstantS;

            TraitementsCMSVx.InitializeAveraging(m_dTimeConstantS);
            TraitementsCMSVy.InitializeAveraging(m_dTimeConstantS);
            TraitementsCMSVz.InitializeAveraging(m_dTimeConstantS);
        }
        #endregion
        #endregion
    }
}
