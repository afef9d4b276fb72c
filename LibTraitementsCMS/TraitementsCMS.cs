/*
 * Computes running RMS vibration metrics (acceleration, velocity, displacement) from successive
 * sample blocks of one signal. Each public metric method copies the block into a shared scratch
 * buffer and runs it through its own chain of recursive filters, whose delay state lives in fields
 * and carries from one block to the next. For the first four calls after a reset the method
 * reports 0; after that it folds the block's mean square into a per-metric running average and
 * returns its square root, scaled where needed. Initialize clears filters, counters and averages
 * for a new measurement, while InitializeAveraging restarts only the averages. Because each metric
 * keeps separate state, each must receive consecutive blocks of the same signal.
 */
using System;

namespace LibTraitementsCMS
{
    public class TraitementsCMS
    {
        // Size of signal block features (Time, FFT and Spectrum) = 0.5s -> 51200..smaller to avoid "brutal" transition
        public const int SIZE_INPUT_SIGNAL_BLOCK = 25600;
        /// <summary>
        /// Used with SIZE_INPUT_SIGNAL_BLOCK to turn the RMS time constant in seconds into a count
        /// of blocks.
        /// </summary>
        public const int SAMPLING_FREQUENCY = 51200;
        /// <summary>
        /// Equals 2√2, the ratio of peak-to-peak to RMS for a sine; both displacement methods
        /// multiply their final RMS by it.
        /// </summary>
        public const float CONVERSION_PEAK_PEAK = 2.828427f;
        /// <summary>
        /// Scratch copy of the current block that every metric method overwrites before filtering,
        /// so the caller's array stays raw. Because it is shared, two metric calls on one instance
        /// must not run at the same time. An input longer than SIZE_INPUT_SIGNAL_BLOCK makes the
        /// copy loop throw IndexOutOfRangeException.
        /// </summary>
        private float[] m_fSamplesBuffer;

        /// <summary>
        /// Number of blocks a metric processes after a reset before it reports a non-zero value;
        /// the filters still run on those blocks, so their delay state settles from rest.
        /// </summary>
        private const int NB_BLOCKS_STABILIZATION = 4;

        // INTEGRATOR Stages coefficients...
        private double[] Coeff_h05_S10Hz;
        /// <summary>
        /// Shared layout of the high-pass sets: HighPass reads indices 0 and 1, HighInt reads 0, 1
        /// and 2, High2Intdp reads 0, 1, 3 and 4, and HighFirstOrder receives index 5 as its
        /// feedback factor.
        /// </summary>
        private double[] Coeff_h2_20K;
        private double[] Coeff_h10_20K;
        /// <summary>
        /// Indices 0 to 2 feed LowSecondOrder and index 3 is the smoothing factor for
        /// LowFirstOrder. Since 1 - 1.8924593831 + 0.9064904622 = 0.0140310791, which is index 0,
        /// the second-order stage passes a constant input with gain 1.
        /// </summary>
        private double[] Coeff_l1000_20k;
        /// <summary>
        /// Read only by HighSecondOrder, as its input gain and its two feedback weights.
        /// </summary>
        private double[] Coeff_h3000_20k;

        // Global Used Gains
        private double INTEGRATOR_10Hz_GAIN;
        /// <summary>
        /// Applied after the RMS: each velocity result is multiplied once by the matching gain, and
        /// each displacement result by its square.
        /// </summary>
        private double INTEGRATOR_2Hz_GAIN;
        private double INTEGRATOR_INTERNAL_GAIN;

        // Internal Speed - High pass 0.5Hz integrator
        private double delayHighFirstOrderSpInternal;
        /// <summary>
        /// Each delay array holds the state of one filter stage for one metric. Stages read at most
        /// three entries, and the values persist between calls, so consecutive blocks are filtered
        /// as one continuous signal.
        /// </summary>
        private double[] delayHighIntSpInternal;

        // Spectrum 2Hz
        private double delayHighFirstOrder2HzFilter;
        /// <summary>
        /// State for HighPass2HzFilter. Initialize does not clear this pair, so its state carries
        /// over between measurements.
        /// </summary>
        private double[] delayHighPass2HzFilter;

        // Acceleration 2Hz and 10Hz
        private double delayHighFirstOrderAcc2Hz;
        private double delayHighFirstOrderAcc10Hz;
        private double[] delayHighPassAcc2Hz;
        private double[] delayHighPassAcc10Hz;
        // Acceleration 3KHz
        private double[] delayHighSecondAcc3KHz;
        // Speed 2Hz and 10Hz
        private double delayHighFirstOrderSp2Hz;
        private double delayHighFirstOrderSp10Hz;
        private double[] delayHighIntSp2Hz;
        private double[] delayHighIntSp10Hz;
        private double delayLowFirstOrderSp2Hz;
        private double delayLowFirstOrderSp10Hz;
        private double[] delayLowSecondOrderSp2Hz;
        private double[] delayLowSecondOrderSp10Hz;

        // Displacement 2Hz and 10Hz
        private double delayHighFirstOrderDis2Hz;
        private double delayHighFirstOrderDis10Hz;
        private double[] delayHigh2IntDis2Hz;
        private double[] delayHigh2IntDis10Hz;
        private double delayLowFirstOrderDis2Hz;
        private double delayLowFirstOrderDis10Hz;
        private double[] delayLowSecondOrderDis2Hz;
        private double[] delayLowSecondOrderDis10Hz;

        // double delay for Spectrum computation
        // Spectrum 2Hz
        private double[] delayHigh2IntDis2HzD;
        private double[] delayHigh2IntDis10HzD;
        private double[] delayLowSecondOrderDis2HzD;
        private double[] delayLowSecondOrderDis10HzD;

        // Stabilization counters: 4 blocks of 25600 samples (4 x 0.5s) - "smooth" transition at beginning of measurements
        private int m_iStabCptSpInternal;
        // Acceleration 2Hz and 10Hz
        private int m_iStabCptAcc2Hz;
        /// <summary>
        /// Each stabilization counter rises by one per call from 0 up to NB_BLOCKS_STABILIZATION
        /// and then stays there. Fields start at 0 by default, so a fresh instance also begins
        /// unstabilized.
        /// </summary>
        private int m_iStabCptAcc10Hz;
        // Acceleration 3KHz
        private int m_iStabCptAcc3KHz;
        // Speed 2Hz and 10Hz
        private int m_iStabCptSp2Hz;
        private int m_iStabCptSp10Hz;
        // Displacement 2Hz and 10Hz
        private int m_iStabCptDis2Hz;
        private int m_iStabCptDis10Hz;

        // Internal variables used for RMS measurements
        private double dRms2MeanSpInternal;
        // Acceleration 2Hz and 10Hz
        private double dRms2MeanAcc2Hz;
        /// <summary>
        /// Each holds the running mean of block mean-squares for one metric, as updated by RmsMean;
        /// the metric's output is derived from its square root.
        /// </summary>
        private double dRms2MeanAcc10Hz;
        // Acceleration 3KHz
        private double dRms2MeanAcc3KHz;
        // Speed 2Hz and 10Hz
        private double dRms2MeanSp2Hz;
        private double dRms2MeanSp10Hz;
        // Displacement 2Hz and 10Hz
        private double dRms2MeanDis2Hz;
        private double dRms2MeanDis10Hz;

        // Counters used for averaging...
        private int m_iRms2Mean2CptSpInternal;
        // Acceleration 2Hz and 10Hz
        private int m_iRms2Mean2CptAcc2Hz;
        /// <summary>
        /// Each counts the blocks folded into its average and is the divisor of RmsMean's update.
        /// It stops growing at m_iNAverages, or at 1 when m_iNAverages is 0.
        /// </summary>
        private int m_iRms2Mean2CptAcc10Hz;
        // Acceleration 3KHz
        private int m_iRms2Mean2CptAcc3KHz;
        // Speed 2Hz and 10Hz
        private int m_iRms2Mean2CptSp2Hz;
        private int m_iRms2Mean2CptSp10Hz;
        // Displacement 2Hz and 10Hz
        private int m_iRms2Mean2CptDis2Hz;
        private int m_iRms2Mean2CptDis10Hz;

        /// <summary>
        /// Kept from the last Initialize or InitializeAveraging call; the code here uses it only to
        /// derive m_iNAverages.
        /// </summary>
        private double m_dTimeConstantS;
        /// <summary>
        /// Length of the averaging window in blocks. Until an initialize call sets it, it is 0, and
        /// RmsMean then returns the current block's RMS alone.
        /// </summary>
        private int m_iNAverages;

        /// <summary>
        /// Allocates the scratch buffer and state arrays and fixes the coefficients and gains. The
        /// stabilization counters and m_iNAverages keep their default 0.
        /// </summary>
        public TraitementsCMS()
        {
            m_fSamplesBuffer = new float[SIZE_INPUT_SIGNAL_BLOCK];

            // Internal Speed Coefficients
            Coeff_h05_S10Hz = new double[]
                {
                    0.31415926, 1, 0.14, 0.28, 0.0196,
                    0.73040269496286
                };

            // 2Hz Acc, Speed and Displacement Coefficients
            Coeff_h2_20K = new double[]
                {
                    0.0002454369, 0.9, 0.15, 0.3, 0.0225,
                    0.9997545932
                };

            // 10Hz Acc, Speed and Displacement Coefficients
            Coeff_h10_20K = new double[]
                {
                    0.0012271846, 0.85, 0.14, 0.28, 0.0196,
                    0.9987735681
                };

            // LowPass 1000Hz Common Coefficients for Speed and Displacement
            Coeff_l1000_20k = new double[]
                {
                    0.0140310791, -1.8924593831, 0.9064904622,
                    0.1154873495
                };

            // Acceleration 3KHz Coefficients
            Coeff_h3000_20k =
                new double[] { 0.7726957, -1.493026512, 0.59775645 };

            INTEGRATOR_10Hz_GAIN = 0.013958;
            INTEGRATOR_2Hz_GAIN = 0.06923386;
            INTEGRATOR_INTERNAL_GAIN = 0.199526;

            // Twenty entries per array, more than the three that any filter stage reads.
            delayHighIntSpInternal = new double[20];
            delayHighPass2HzFilter = new double[20];
            delayHighPassAcc2Hz = new double[20];
            delayHighPassAcc10Hz = new double[20];
            delayHighSecondAcc3KHz = new double[3];
            delayHighIntSp2Hz = new double[20];
            delayHighIntSp10Hz = new double[20];
            delayLowSecondOrderSp2Hz = new double[20];
            delayLowSecondOrderSp10Hz = new double[20];
            delayHigh2IntDis2Hz = new double[20];
            delayHigh2IntDis10Hz = new double[20];
            delayLowSecondOrderDis2Hz = new double[20];
            delayLowSecondOrderDis10Hz = new double[20];

            delayHigh2IntDis2HzD = new double[20];
            delayHigh2IntDis10HzD = new double[20];
            delayLowSecondOrderDis2HzD = new double[20];
            delayLowSecondOrderDis10HzD = new double[20];

            dRms2MeanSpInternal = 0.0;
            dRms2MeanAcc2Hz = 0.0;
            dRms2MeanAcc10Hz = 0.0;
            dRms2MeanAcc3KHz = 0.0;
            dRms2MeanSp2Hz = 0.0;
            dRms2MeanSp10Hz = 0.0;
            dRms2MeanDis2Hz = 0.0;
            dRms2MeanDis10Hz = 0.0;

            m_iRms2Mean2CptSpInternal = 0;
            m_iRms2Mean2CptAcc2Hz = 0;
            m_iRms2Mean2CptAcc10Hz = 0;
            m_iRms2Mean2CptAcc3KHz = 0;
            m_iRms2Mean2CptSp2Hz = 0;
            m_iRms2Mean2CptSp10Hz = 0;
            m_iRms2Mean2CptDis2Hz = 0;
            m_iRms2Mean2CptDis10Hz = 0;
        }

        // Call when switching to a new measurement
        public void Initialize(double dRmsTimeConstantS)
        {
            // Restarts every metric pipeline by clearing filter delays, averages and stabilization
            // counters. After this call each metric reports 0 for its next NB_BLOCKS_STABILIZATION
            // blocks while its filters settle from rest.
            m_dTimeConstantS = dRmsTimeConstantS;
            // The cast truncates the number of blocks that fit in the time constant. For example,
            // 10 s gives 10 × 51200 / 25600 = 20 averages, while 0.3 s gives 0.6, which truncates
            // to 0.
            m_iNAverages = (int)
                ((m_dTimeConstantS * SAMPLING_FREQUENCY) /
                 SIZE_INPUT_SIGNAL_BLOCK);
            // Delays (Internal Sp)
            delayHighFirstOrderSpInternal = 0.0;
            for (int i = 0; i < delayHighIntSpInternal.Length; i++)
            {
                delayHighIntSpInternal[i] = 0.0;
            }

            // Delays (Acc2Hz etc.)
            delayHighFirstOrderAcc2Hz = 0.0;
            delayHighFirstOrderAcc10Hz = 0.0;
            for (int i = 0; i < delayHighPassAcc2Hz.Length; i++)
            {
                delayHighPassAcc2Hz[i] = 0.0;
            }
            for (int i = 0; i < delayHighPassAcc10Hz.Length; i++)
            {
                delayHighPassAcc10Hz[i] = 0.0;
            }
            for (int i = 0; i < delayHighSecondAcc3KHz.Length; i++)
            {
                delayHighSecondAcc3KHz[i] = 0.0;
            }

            // Delays (Sp2Hz etc.)
            delayHighFirstOrderSp2Hz = 0.0;
            delayHighFirstOrderSp10Hz = 0.0;
            delayLowFirstOrderSp2Hz = 0.0;
            delayLowFirstOrderSp10Hz = 0.0;
            for (int i = 0; i < delayHighIntSp2Hz.Length; i++)
            {
                delayHighIntSp2Hz[i] = 0.0;
            }
            for (int i = 0; i < delayHighIntSp10Hz.Length; i++)
            {
                delayHighIntSp10Hz[i] = 0.0;
            }
            for (int i = 0; i < delayLowSecondOrderSp2Hz.Length; i++)
            {
                delayLowSecondOrderSp2Hz[i] = 0.0;
            }
            for (int i = 0; i < delayLowSecondOrderSp10Hz.Length; i++)
            {
                delayLowSecondOrderSp10Hz[i] = 0.0;
            }

            // Delays (Dis2Hz etc.)
            delayHighFirstOrderDis2Hz = 0.0;
            delayHighFirstOrderDis10Hz = 0.0;
            delayLowFirstOrderDis2Hz = 0.0;
            delayLowFirstOrderDis10Hz = 0.0;
            for (int i = 0; i < delayHigh2IntDis2Hz.Length; i++)
            {
                delayHigh2IntDis2Hz[i] = 0.0;
            }
            for (int i = 0; i < delayHigh2IntDis10Hz.Length; i++)
            {
                delayHigh2IntDis10Hz[i] = 0.0;
            }
            for (int i = 0; i < delayLowSecondOrderDis2Hz.Length; i++)
            {
                delayLowSecondOrderDis2Hz[i] = 0.0;
            }
            for (int i = 0; i < delayLowSecondOrderDis10Hz.Length; i++)
            {
                delayLowSecondOrderDis10Hz[i] = 0.0;
            }

            for (int i = 0; i < delayHigh2IntDis2HzD.Length; i++)
            {
                delayHigh2IntDis2HzD[i] = 0.0;
            }
            for (int i = 0; i < delayHigh2IntDis10HzD.Length; i++)
            {
                delayHigh2IntDis10HzD[i] = 0.0;
            }
            for (int i = 0; i < delayLowSecondOrderDis2HzD.Length; i++)
            {
                delayLowSecondOrderDis2HzD[i] = 0.0;
            }
            for (int i = 0; i < delayLowSecondOrderDis10HzD.Length; i++)
            {
                delayLowSecondOrderDis10HzD[i] = 0.0;
            }

            // RMS
            dRms2MeanSpInternal = 0.0;
            dRms2MeanAcc2Hz = 0.0;
            dRms2MeanAcc10Hz = 0.0;
            dRms2MeanAcc3KHz = 0.0;
            dRms2MeanSp2Hz = 0.0;
            dRms2MeanSp10Hz = 0.0;
            dRms2MeanDis2Hz = 0.0;
            dRms2MeanDis10Hz = 0.0;

            m_iRms2Mean2CptSpInternal = 0;
            m_iRms2Mean2CptAcc2Hz = 0;
            m_iRms2Mean2CptAcc10Hz = 0;
            m_iRms2Mean2CptAcc3KHz = 0;
            m_iRms2Mean2CptSp2Hz = 0;
            m_iRms2Mean2CptSp10Hz = 0;
            m_iRms2Mean2CptDis2Hz = 0;
            m_iRms2Mean2CptDis10Hz = 0;

            // Stabilization counters
            m_iStabCptSpInternal = 0;
            // Zeroing these makes the next four calls of each metric return 0 with bStabilized
            // false.
            m_iStabCptAcc2Hz = 0;
            m_iStabCptAcc10Hz = 0;
            m_iStabCptAcc3KHz = 0;
            m_iStabCptSp2Hz = 0;
            m_iStabCptSp10Hz = 0;
            m_iStabCptDis2Hz = 0;
            m_iStabCptDis10Hz = 0;
        }

        // Call when switching to a new measurement
        public void InitializeAveraging(double dRmsTimeConstantS)
        {
            // Changes the averaging window and restarts the averages without touching filter
            // delays or stabilization counters. Metrics that have already settled report from the
            // very next block, and that block's mean square becomes the whole average.
            m_dTimeConstantS = dRmsTimeConstantS;
            m_iNAverages = (int)
                ((m_dTimeConstantS * SAMPLING_FREQUENCY) /
                 SIZE_INPUT_SIGNAL_BLOCK);

            // RMS
            dRms2MeanSpInternal = 0.0;
            dRms2MeanAcc2Hz = 0.0;
            dRms2MeanAcc10Hz = 0.0;
            dRms2MeanAcc3KHz = 0.0;
            dRms2MeanSp2Hz = 0.0;
            dRms2MeanSp10Hz = 0.0;
            dRms2MeanDis2Hz = 0.0;
            dRms2MeanDis10Hz = 0.0;

            m_iRms2Mean2CptSpInternal = 0;
            m_iRms2Mean2CptAcc2Hz = 0;
            m_iRms2Mean2CptAcc10Hz = 0;
            m_iRms2Mean2CptAcc3KHz = 0;
            m_iRms2Mean2CptSp2Hz = 0;
            m_iRms2Mean2CptSp10Hz = 0;
            m_iRms2Mean2CptDis2Hz = 0;
            m_iRms2Mean2CptDis10Hz = 0;
        }

        /// <summary>
        /// Returns the running RMS of the block after the 2 Hz high-pass chain: a first-order DC
        /// stage followed by HighPass with Coeff_h2_20K. The result is 0, with bStabilized false,
        /// for the first NB_BLOCKS_STABILIZATION calls after a reset.
        /// </summary>
        public float Acceleration2Hz(float[] fSamples, ref bool bStabilized)
        {
            float fAcceleration2HzRms;

            // Stabilization
            if (m_iStabCptAcc2Hz >= NB_BLOCKS_STABILIZATION)
            {
                // Counter values 0 to 3 take the else branch, so the fifth call after a reset is
                // the first to reach this line.
                bStabilized = true;
            }
            else
            {
                bStabilized = false;
                m_iStabCptAcc2Hz++;
            }

            // Copying first leaves the caller's array unfiltered, so the same block can be passed
            // to each metric method in turn. Only the first fSamples.Length entries of the buffer
            // are refreshed.
            for (int i = 0; i < fSamples.Length; i++)
            {
                m_fSamplesBuffer[i] = fSamples[i];
            }

            // High Pass 2Hz
            HighFirstOrder(
                ref m_fSamplesBuffer, fSamples.Length,
                ref delayHighFirstOrderAcc2Hz, Coeff_h2_20K[5]);
            // The first-order stage with pole Coeff_h2_20K[5] removes any constant offset before
            // the second-order stage runs.
            HighPass(
                ref m_fSamplesBuffer, fSamples.Length, ref delayHighPassAcc2Hz,
                Coeff_h2_20K);

            if (bStabilized)
            {
                // The average is updated only in this branch, so settling blocks never enter it.
                // This RmsMean overload squares every entry of m_fSamplesBuffer, so the mean spans
                // SIZE_INPUT_SIGNAL_BLOCK entries.
                fAcceleration2HzRms =
                    (float)RmsMean(
                        m_fSamplesBuffer, ref dRms2MeanAcc2Hz,
                        ref m_iRms2Mean2CptAcc2Hz);
            }
            else
            {
                fAcceleration2HzRms = 0;
            }

            return fAcceleration2HzRms;
        }

        /// <summary>
        /// Filters the caller's array in place with the same 2 Hz chain as Acceleration2Hz, but
        /// with its own delays, no stabilization and no RMS. The writes go straight into the
        /// caller's array because the filters write through the array reference.
        /// </summary>
        public void HighPass2HzFilter(float[] fSamples)
        {
            // High Pass 2Hz
            HighFirstOrder(
                ref fSamples, fSamples.Length,
                ref delayHighFirstOrder2HzFilter, Coeff_h2_20K[5]);
            HighPass(
                ref fSamples, fSamples.Length, ref delayHighPass2HzFilter,
                Coeff_h2_20K);
        }

        /// <summary>
        /// Same flow as Acceleration2Hz, using the 10 Hz coefficient set and its own delays,
        /// counter and average.
        /// </summary>
        public float Acceleration10Hz(float[] fSamples, ref bool bStabilized)
        {
            float fAcceleration10HzRms;

            // Stabilization
            if (m_iStabCptAcc10Hz >= NB_BLOCKS_STABILIZATION)
            {
                bStabilized = true;
            }
            else
            {
                bStabilized = false;
                m_iStabCptAcc10Hz++;
            }

            for (int i = 0; i < fSamples.Length; i++)
            {
                m_fSamplesBuffer[i] = fSamples[i];
            }

            // High Pass 10Hz
            HighFirstOrder(
                ref m_fSamplesBuffer, fSamples.Length,
                ref delayHighFirstOrderAcc10Hz, Coeff_h10_20K[5]);
            HighPass(
                ref m_fSamplesBuffer, fSamples.Length,
                ref delayHighPassAcc10Hz, Coeff_h10_20K);

            if (bStabilized)
            {
                fAcceleration10HzRms =
                    (float)RmsMean(
                        m_fSamplesBuffer, ref dRms2MeanAcc10Hz,
                        ref m_iRms2Mean2CptAcc10Hz);
            }
            else
            {
                fAcceleration10HzRms = 0;
            }

            return fAcceleration10HzRms;
        }

        /// <summary>
        /// Runs only HighSecondOrder with Coeff_h3000_20k, with no first-order stage ahead of it.
        /// Its second difference already gives zero response to a constant input once the feedback
        /// has settled.
        /// </summary>
        public float Acceleration3KHz(float[] fSamples, ref bool bStabilized)
        {
            float fAcceleration3KHzRms;

            // Stabilization
            if (m_iStabCptAcc3KHz >= NB_BLOCKS_STABILIZATION)
            {
                bStabilized = true;
            }
            else
            {
                bStabilized = false;
                m_iStabCptAcc3KHz++;
            }

            for (int i = 0; i < fSamples.Length; i++)
            {
                m_fSamplesBuffer[i] = fSamples[i];
            }

            // High Pass 3KHz
            HighSecondOrder(
                ref m_fSamplesBuffer, fSamples.Length,
                ref delayHighSecondAcc3KHz, Coeff_h3000_20k);

            if (bStabilized)
            {
                fAcceleration3KHzRms =
                    (float)RmsMean(
                        m_fSamplesBuffer, ref dRms2MeanAcc3KHz,
                        ref m_iRms2Mean2CptAcc3KHz);
            }
            else
            {
                fAcceleration3KHzRms = 0;
            }

            return fAcceleration3KHzRms;
        }

        /// <summary>
        /// Chain: a DC-removing first-order stage, then HighInt (second-order high-pass with
        /// integration), then the two low-pass stages that share Coeff_l1000_20k. The RMS of the
        /// result is then scaled.
        /// </summary>
        public float Velocity2_1000Hz(float[] fSamples, ref bool bStabilized)
        {
            double fVelocity2_1000HzRms;

            // Stabilization
            if (m_iStabCptSp2Hz >= NB_BLOCKS_STABILIZATION)
            {
                bStabilized = true;
            }
            else
            {
                bStabilized = false;
                m_iStabCptSp2Hz++;
            }

            for (int i = 0; i < fSamples.Length; i++)
            {
                m_fSamplesBuffer[i] = fSamples[i];
            }

            // High Pass 2Hz + integration (into m/s^2)
            HighFirstOrder(
                ref m_fSamplesBuffer, fSamples.Length,
                ref delayHighFirstOrderSp2Hz, Coeff_h2_20K[5]);
            HighInt(
                ref m_fSamplesBuffer, fSamples.Length, ref delayHighIntSp2Hz,
                Coeff_h2_20K);
            // Low Pass 1000Hz (into m/s)
            LowFirstOrder(
                ref m_fSamplesBuffer, fSamples.Length,
                ref delayLowFirstOrderSp2Hz, Coeff_l1000_20k[3]);
            LowSecondOrder(
                ref m_fSamplesBuffer, fSamples.Length,
                ref delayLowSecondOrderSp2Hz, Coeff_l1000_20k);

            if (bStabilized)
            {
                fVelocity2_1000HzRms =
                    RmsMean(
                        m_fSamplesBuffer, ref dRms2MeanSp2Hz,
                        ref m_iRms2Mean2CptSp2Hz);
            }
            else
            {
                fVelocity2_1000HzRms = 0;
            }

            // Scaling comes after the stabilization branch, so an unstabilized result stays 0. For
            // example, an RMS of 0.01 becomes 0.01 × 0.06923386 × 9.81 × 1000 ≈ 6.79.
            fVelocity2_1000HzRms *= INTEGRATOR_2Hz_GAIN * 9.81 * 1000.0;

            return (float)fVelocity2_1000HzRms;
        }

        /// <summary>
        /// Same as Velocity2_1000Hz with the 10 Hz set, so the scale becomes 0.013958 × 9.81 × 1000
        /// ≈ 136.93 per unit of RMS.
        /// </summary>
        public float Velocity10_1000Hz(float[] fSamples, ref bool bStabilized)
        {
            double fVelocity10_1000HzRms;

            // Stabilization
            if (m_iStabCptSp10Hz >= NB_BLOCKS_STABILIZATION)
            {
                bStabilized = true;
            }
            else
            {
                bStabilized = false;
                m_iStabCptSp10Hz++;
            }

            for (int i = 0; i < fSamples.Length; i++)
            {
                m_fSamplesBuffer[i] = fSamples[i];
            }

            // High Pass 10Hz + integration (into m/s^2)
            HighFirstOrder(
                ref m_fSamplesBuffer, fSamples.Length,
                ref delayHighFirstOrderSp10Hz, Coeff_h10_20K[5]);
            HighInt(
                ref m_fSamplesBuffer, fSamples.Length, ref delayHighIntSp10Hz,
                Coeff_h10_20K);
            // Low Pass 1000Hz (into m/s)
            LowFirstOrder(
                ref m_fSamplesBuffer, fSamples.Length,
                ref delayLowFirstOrderSp10Hz, Coeff_l1000_20k[3]);
            LowSecondOrder(
                ref m_fSamplesBuffer, fSamples.Length,
                ref delayLowSecondOrderSp10Hz, Coeff_l1000_20k);

            if (bStabilized)
            {
                fVelocity10_1000HzRms =
                    RmsMean(
                        m_fSamplesBuffer, ref dRms2MeanSp10Hz,
                        ref m_iRms2Mean2CptSp10Hz);
            }
            else
            {
                fVelocity10_1000HzRms = 0;
            }

            fVelocity10_1000HzRms *= INTEGRATOR_10Hz_GAIN * 9.81 * 1000.0;

            return (float)fVelocity10_1000HzRms;
        }

        /// <summary>
        /// Unlike the other velocity methods, this one has no low-pass stages and uses
        /// Coeff_h05_S10Hz for both the first-order stage and HighInt.
        /// </summary>
        public float VelocityInternalAccelerometer(
            float[] fSamples, ref bool bStabilized)
        {
            double fVelocityInternalAccelerometerRms;

            // Stabilization
            if (m_iStabCptSpInternal >= NB_BLOCKS_STABILIZATION)
            {
                bStabilized = true;
            }
            else
            {
                bStabilized = false;
                m_iStabCptSpInternal++;
            }

            for (int i = 0; i < fSamples.Length; i++)
            {
                m_fSamplesBuffer[i] = fSamples[i];
            }

            // High Pass 0.5Hz + integration (into m/s^2)
            HighFirstOrder(
                ref m_fSamplesBuffer, fSamples.Length,
                ref delayHighFirstOrderSpInternal,
                Coeff_h05_S10Hz[5]);
            HighInt(
                ref m_fSamplesBuffer, fSamples.Length, ref delayHighIntSpInternal,
                Coeff_h05_S10Hz);

            if (bStabilized)
            {
                // This call passes fSamples.Length, so only the entries just filtered enter the
                // mean square.
                fVelocityInternalAccelerometerRms =
                    RmsMean(
                        m_fSamplesBuffer, fSamples.Length,
                        ref dRms2MeanSpInternal,
                        ref m_iRms2Mean2CptSpInternal);
            }
            else
            {
                fVelocityInternalAccelerometerRms = 0;
            }

            // 0.199526 × 9.81 × 1000 ≈ 1957.35 per unit of RMS; a result of 0 stays 0 while
            // unstabilized.
            fVelocityInternalAccelerometerRms *=
                INTEGRATOR_INTERNAL_GAIN * 9.81 * 1000.0;

            return (float)fVelocityInternalAccelerometerRms;
        }

        /// <summary>
        /// Follows the velocity chain but swaps HighInt for High2Intdp. The gain is applied
        /// squared, matching its two integration stages.
        /// </summary>
        public float Displacement10_1000Hz(float[] fSamples, ref bool bStabilized)
        {
            double fDisplacement10_1000HzRms;

            // Stabilization
            if (m_iStabCptDis10Hz >= NB_BLOCKS_STABILIZATION)
            {
                bStabilized = true;
            }
            else
            {
                bStabilized = false;
                m_iStabCptDis10Hz++;
            }

            for (int i = 0; i < fSamples.Length; i++)
            {
                m_fSamplesBuffer[i] = fSamples[i];
            }

            // High Pass 10Hz + 2 integrations (into m/s^2, checked OK )
            HighFirstOrder(
                ref m_fSamplesBuffer, fSamples.Length,
                ref delayHighFirstOrderDis10Hz, Coeff_h10_20K[5]);
            High2Intdp(
                ref m_fSamplesBuffer, fSamples.Length,
                ref delayHigh2IntDis10Hz, Coeff_h10_20K);
            // Low Pass 1000Hz (into m/s, checked OK)
            LowFirstOrder(
                ref m_fSamplesBuffer, fSamples.Length,
                ref delayLowFirstOrderDis10Hz, Coeff_l1000_20k[3]);
            LowSecondOrder(
                ref m_fSamplesBuffer, fSamples.Length,
                ref delayLowSecondOrderDis10Hz, Coeff_l1000_20k);

            if (bStabilized)
            {
                fDisplacement10_1000HzRms =
                    RmsMean(
                        m_fSamplesBuffer, ref dRms2MeanDis10Hz,
                        ref m_iRms2Mean2CptDis10Hz);
            }
            else
            {
                fDisplacement10_1000HzRms = 0;
            }

            // Example: an RMS of 0.001 gives 0.001 × 0.013958² × 9.81 × 1e6 ≈ 1.911, and the
            // return line turns this into about 5.41.
            fDisplacement10_1000HzRms *=
                INTEGRATOR_10Hz_GAIN * INTEGRATOR_10Hz_GAIN * 9.81 * 1e6; // microns

            // 0 stays 0 while unstabilized.
            return CONVERSION_PEAK_PEAK * (float)fDisplacement10_1000HzRms; // Conversion from RmsTrue to Pp 2.828427
        }

        /// <summary>
        /// Same as Displacement10_1000Hz but with Coeff_h2_20K. The scale is 0.06923386² × 9.81 ×
        /// 1e6 ≈ 47022.6 per unit of RMS, before the peak-to-peak factor.
        /// </summary>
        public float Displacement2_1000Hz(float[] fSamples, ref bool bStabilized)
        {
            double fDisplacement2_1000HzRms;

            // Stabilization
            if (m_iStabCptDis2Hz >= NB_BLOCKS_STABILIZATION)
            {
                bStabilized = true;
            }
            else
            {
                bStabilized = false;
                m_iStabCptDis2Hz++;
            }

            for (int i = 0; i < fSamples.Length; i++)
            {
                m_fSamplesBuffer[i] = fSamples[i];
            }

            // High Pass 2Hz + 2 integrations (into m/s^2, checked OK )
            HighFirstOrder(
                ref m_fSamplesBuffer, fSamples.Length,
                ref delayHighFirstOrderDis2Hz, Coeff_h2_20K[5]);
            High2Intdp(
                ref m_fSamplesBuffer, fSamples.Length,
                ref delayHigh2IntDis2Hz, Coeff_h2_20K);
            // Low Pass 1000Hz (into m/s, checked OK)
            LowFirstOrder(
                ref m_fSamplesBuffer, fSamples.Length,
                ref delayLowFirstOrderDis2Hz, Coeff_l1000_20k[3]);
            LowSecondOrder(
                ref m_fSamplesBuffer, fSamples.Length,
                ref delayLowSecondOrderDis2Hz, Coeff_l1000_20k);

            if (bStabilized)
            {
                fDisplacement2_1000HzRms =
                    RmsMean(
                        m_fSamplesBuffer, ref dRms2MeanDis2Hz,
                        ref m_iRms2Mean2CptDis2Hz);
            }
            else
            {
                fDisplacement2_1000HzRms = 0;
            }

            fDisplacement2_1000HzRms *= INTEGRATOR_2Hz_GAIN * INTEGRATOR_2Hz_GAIN * 9.81 * 1e6; // microns

            return CONVERSION_PEAK_PEAK * (float)fDisplacement2_1000HzRms; // Conversion from RmsTrue to Pp 2.828427
        }


        #region Internal Functions

        // Used for all 'averaged' metrics
        private double RmsMean(
            double[] dSamples, ref double dRms2Mean, ref int iRms2MeanCpt)
        {
            // Takes the block's mean square, then updates the running average. The divisor grows
            // by one per call up to m_iNAverages, so the first N blocks give their plain mean and
            // later blocks an exponential average with weight 1/N. With m_iNAverages 2 and mean
            // squares 4, 16, 1, the average goes 4, then 4 + (16-4)/2 = 10, then 10 + (1-10)/2 =
            // 5.5, and the return is √5.5 ≈ 2.35.
            double dMean = 0.0;

            for (int i = 0; i < dSamples.Length; i++)
            {
                dMean += (dSamples[i] * dSamples[i]);
            }
            // An empty array divides 0 by 0 and gives NaN, which then stays in dRms2Mean until the
            // next reset.
            dMean /= dSamples.Length;

            // To compute average (some kind of windowed average equ. to cms)
            if (iRms2MeanCpt < m_iNAverages || iRms2MeanCpt == 0)
            {
                // The == 0 test lets the counter reach 1 even when m_iNAverages is 0, which keeps
                // the division below from dividing by zero. The counter then stays at 1, and each
                // call returns only the current block's RMS.
                iRms2MeanCpt++;
            }

            // While the counter k is still growing, this equals ((k-1) × old + new) / k, the exact
            // mean of the k blocks seen so far.
            dRms2Mean = dRms2Mean + ((dMean - dRms2Mean) / iRms2MeanCpt);

            return Math.Sqrt(dRms2Mean);
        }


        /// <summary>
        /// Same as the previous overload, but reads only the first n entries; n must not exceed the
        /// array length, and n of 0 gives NaN.
        /// </summary>
        private double RmsMean(
            double[] dSamples, int n, ref double dRms2Mean, ref int iRms2MeanCpt)
        {
            double dMean = 0.0;

            for (int i = 0; i < n; i++)
            {
                dMean += (dSamples[i] * dSamples[i]);
            }
            dMean /= n;

            // To compute average (some kind of windowed average equ. to cms)
            if (iRms2MeanCpt < m_iNAverages || iRms2MeanCpt == 0)
            {
                iRms2MeanCpt++;
            }

            dRms2Mean = dRms2Mean + ((dMean - dRms2Mean) / iRms2MeanCpt);

            return Math.Sqrt(dRms2Mean);
        }

        /// <summary>
        /// Delegates with the array's full length, not with the count of samples most recently
        /// copied into it.
        /// </summary>
        private double RmsMean(
            float[] fSamples, ref double dRms2Mean, ref int iRms2MeanCpt)
        {
            return RmsMean(
                fSamples, fSamples.Length, ref dRms2Mean, ref iRms2MeanCpt);
        }

        /// <summary>
        /// Each sample is widened to double before squaring, so the sum is accumulated in double
        /// precision.
        /// </summary>
        private double RmsMean(
            float[] fSamples, int n, ref double dRms2Mean, ref int iRms2MeanCpt)
        {
            double dMean = 0.0;

            for (int i = 0; i < n; i++)
            {
                dMean += ((double)fSamples[i] * (double)fSamples[i]);
            }
            dMean /= n;

            // To compute average (some kind of windowed average equ. to cms)
            if (iRms2MeanCpt < m_iNAverages || iRms2MeanCpt == 0)
            {
                iRms2MeanCpt++;
            }

            dRms2Mean = dRms2Mean + ((dMean - dRms2Mean) / iRms2MeanCpt);

            return Math.Sqrt(dRms2Mean);
        }

        private void HighFirstOrder(
            ref double[] p, int n, ref double delay, double coeff)
        {
            // Same recurrence as the float overload below, without narrowing the output.
            double dl = delay;
            double c = coeff;
            double dper;
            int i = 0;
            for (int k = n; k > 0; k--)
            {
                dper = p[i] + (c * dl);
                p[i] = dper - dl;
                i++;
                dl = dper;
            }
            delay = dl;
        }

        // High pass 1er ordre
        private void HighFirstOrder(
            ref float[] p, int n, ref double delay, double coeff)
        {
            // Computes w[k] = x[k] + c·w[k-1] and y[k] = w[k] - w[k-1], a difference that blocks
            // DC, and carries w across calls in delay. For a constant input of 1 from rest with c
            // = 0.5, the output is 1, then 0.5, then 0.25, decaying toward 0.
            double dl = delay;
            double c = coeff;
            double dper;
            int i = 0;
            for (int k = n; k > 0; k--)
            {
                dper = p[i] + (c * dl);
                p[i] = (float)(dper - dl);
                i++;
                dl = dper;
            }
            delay = dl;
        }

        // Partial highpass order 2 (crossfilter(max 2dB between filters)) 
        private void HighPass(
            ref double[] p, int n, ref double[] delay, double[] coeff)
        {
            // Same as the float overload below, keeping double output.
            double per, dl0 = delay[0], dl1 = delay[1], c0 = coeff[0];
            int i = 0;
            for (int k = n; k > 0; k--)
            {
                per = p[i] - (coeff[1] * dl0) - dl1;
                p[i] = per;
                i++;
                dl0 = (c0 * per) + dl0;
                dl1 = (c0 * dl0) + dl1;
            }
            delay[0] = dl0;
            delay[1] = dl1;
        }

        // Partial highpass order 2 (crossfilter(max 2dB between filters)) 
        private void HighPass(
            ref float[] p, int n, ref double[] delay, double[] coeff)
        {
            // Two cascaded accumulators: dl0 sums c0 times the output, and dl1 sums c0 times dl0.
            // The output is the input minus coeff[1]·dl0 minus dl1, so slow components build up in
            // the accumulators and are subtracted out. Only coeff[0] and coeff[1] are read.
            double per, dl0 = delay[0], dl1 = delay[1], c0 = coeff[0];
            int i = 0;
            for (int k = n; k > 0; k--)
            {
                // Example from rest with c0 = 0.1, coeff[1] = 0.9 and a constant input of 1: the
                // first output is 1, leaving dl0 = 0.1 and dl1 = 0.01; the next output is 1 - 0.09
                // - 0.01 = 0.9.
                per = p[i] - (coeff[1] * dl0) - dl1;
                p[i] = (float)per;
                i++;
                dl0 = (c0 * per) + dl0;
                // dl1 uses the dl0 just updated on the line above, so these two lines must stay in
                // this order.
                dl1 = (c0 * dl0) + dl1;
            }
            delay[0] = dl0;
            delay[1] = dl1;
        }

        // Lowpass 1er ordre
        private void LowFirstOrder(
            ref double[] p, int n, ref double delay, double coeff)
        {
            // Same as the float overload below, keeping double output.
            double dl = delay;
            double c = coeff;
            int i = 0;
            for (int k = n; k > 0; k--)
            {
                dl = dl + (c * (p[i] - dl));
                p[i] = dl;
                i++;
            }
            delay = dl;
        }

        // Lowpass 1er ordre
        private void LowFirstOrder(
            ref float[] p, int n, ref double delay, double coeff)
        {
            // One-pole smoothing dl += c·(x - dl), with the output equal to the new dl. With c =
            // 0.1154873495, a step of 1 from rest gives about 0.1155, then 0.2176.
            double dl = delay;
            double c = coeff;
            int i = 0;
            for (int k = n; k > 0; k--)
            {
                dl = dl + (c * (p[i] - dl));
                p[i] = (float)dl;
                i++;
            }
            delay = dl;
        }

        // Highpass order 2 + integration
        private void HighInt(
            ref double[] p, int n, ref double[] delay, double[] coeff)
        {
            // Same as the float overload below, keeping double output.
            double iout, dl0 = delay[0], dl1 = delay[1], c0 = coeff[0],
                c2 = coeff[2];
            int i = 0;
            for (int k = n; k > 0; k--)
            {
                iout = (((p[i] - (coeff[1] * dl0) - dl1) * c0) + dl0);
                p[i] = (iout * c2) + dl0;
                i++;
                dl0 = iout;
                dl1 = (c0 * iout) + dl1;
            }
            delay[0] = dl0;
            delay[1] = dl1;
        }

        // Highpass order 2 + integration
        private void HighInt(
            ref float[] p, int n, ref double[] delay, double[] coeff)
        {
            // Same accumulator loop as HighPass, except that the scaled input difference is first
            // added to dl0 to form iout, and the output mixes c2·iout with the previous dl0. Reads
            // coeff[0], coeff[1] and coeff[2].
            double iout, dl0 = delay[0], dl1 = delay[1], c0 = coeff[0],
                c2 = coeff[2];
            int i = 0;
            for (int k = n; k > 0; k--)
            {
                iout = (((p[i] - (coeff[1] * dl0) - dl1) * c0) + dl0);
                // dl0 here still holds the previous sample's iout, because it is overwritten only
                // on the next line.
                p[i] = (float)((iout * c2) + dl0);
                i++;
                dl0 = iout;
                dl1 = (c0 * iout) + dl1;
            }
            delay[0] = dl0;
            delay[1] = dl1;
        }

        // Highpass order 2 + 2 integrations 
        private void High2Intdp(
            ref double[] p, int n, ref double[] delay, double[] coeff)
        {
            // Same as the float overload below, keeping double output.
            double yHp, dl0 = delay[0], dl1 = delay[1], dl2 = delay[2],
                c0 = coeff[0], c3 = coeff[3], c4 = coeff[4];
            int i = 0;
            for (int k = n; k > 0; k--)
            {
                dl0 = (((p[i] - (coeff[1] * dl0) - dl1) * c0) + dl0);
                yHp = c0 * dl0 + dl1;
                p[i] = yHp + (c3 * dl1) + (c4 * dl2);
                i++;
                dl2 = dl1;
                dl1 = yHp;
            }
            delay[0] = dl0;
            delay[1] = dl1;
            delay[2] = dl2;
        }

        // Highpass order 2 + 2 integrations 
        private void High2Intdp(
            ref float[] p, int n, ref double[] delay, double[] coeff)
        {
            // dl0 accumulates the scaled difference as in HighInt, and yHp = c0·dl0 + dl1 is the
            // second accumulator's new value. The output weights yHp and its two previous values
            // by 1, coeff[3] and coeff[4]. All three delay entries are read and written back.
            double yHp, dl0 = delay[0], dl1 = delay[1], dl2 = delay[2],
                c0 = coeff[0], c3 = coeff[3], c4 = coeff[4];
            int i = 0;
            for (int k = n; k > 0; k--)
            {
                dl0 = (((p[i] - (coeff[1] * dl0) - dl1) * c0) + dl0);
                yHp = c0 * dl0 + dl1;
                p[i] = (float)(yHp + (c3 * dl1) + (c4 * dl2));
                i++;
                // dl1 moves into dl2 before yHp is stored, so the next output sees the last two
                // values in the right order.
                dl2 = dl1;
                dl1 = yHp;
            }
            delay[0] = dl0;
            delay[1] = dl1;
            delay[2] = dl2;
        }

        // Low pass 2eme ordre-> Displacement 2 integrations
        private void LowSecondOrder(
            ref double[] p, int n, ref double[] delay, double[] coeff)
        {
            // Same as the float overload below, keeping double output.
            double yOut, dl0 = delay[0], dl1 = delay[1], c0 = coeff[0],
                c1 = coeff[1], c2 = coeff[2];
            int i = 0;
            for (int k = n; k > 0; k--)
            {
                yOut = (c0 * p[i]) - (c1 * dl0) - (c2 * dl1);
                p[i] = yOut;
                i++;
                dl1 = dl0;
                dl0 = yOut;
            }
            delay[0] = dl0;
            delay[1] = dl1;
        }

        // Low pass 2eme ordre-> Displacement 2 integrations
        private void LowSecondOrder(
            ref float[] p, int n, ref double[] delay, double[] coeff)
        {
            // All-pole recurrence y[k] = c0·x[k] - c1·y[k-1] - c2·y[k-2], where delay[0] holds the
            // last output and delay[1] the one before it.
            double yOut, dl0 = delay[0], dl1 = delay[1], c0 = coeff[0],
                c1 = coeff[1], c2 = coeff[2];
            int i = 0;
            for (int k = n; k > 0; k--)
            {
                yOut = (c0 * p[i]) - (c1 * dl0) - (c2 * dl1);
                p[i] = (float)yOut;
                i++;
                // This shift must come before dl0 is replaced; otherwise dl1 would receive the new
                // output instead of the old dl0.
                dl1 = dl0;
                dl0 = yOut;
            }
            delay[0] = dl0;
            delay[1] = dl1;
        }

        // High pass 2eme ordre-> Acceleration 3KHz
        private void HighSecondOrder(
            ref double[] p, int n, ref double[] delay, double[] coeff)
        {
            // Same as the float overload below, keeping double output.
            double precIn, dl0 = delay[0], dl1 = delay[1], c0 = coeff[0],
                c1 = coeff[1], c2 = coeff[2];
            int i = 0;
            for (int k = n; k > 0; k--)
            {
                precIn = (c0 * p[i]) - (c1 * dl0) - (c2 * dl1);
                p[i] = precIn - 2 * dl0 + dl1;
                i++;
                dl1 = dl0;
                dl0 = precIn;
            }
            delay[0] = dl0;
            delay[1] = dl1;
        }


        // High pass 2eme ordre-> Acceleration 3KHz
        private void HighSecondOrder(
            ref float[] p, int n, ref double[] delay, double[] coeff)
        {
            // Runs w[k] = c0·x[k] - c1·w[k-1] - c2·w[k-2], then outputs w[k] - 2w[k-1] + w[k-2], a
            // second difference that is 0 when w is constant. From rest, a first input of 1 gives
            // 0.7726957. Only the first two delay entries are read and written.
            double precIn, dl0 = delay[0], dl1 = delay[1], c0 = coeff[0],
                c1 = coeff[1], c2 = coeff[2];
            int i = 0;
            for (int k = n; k > 0; k--)
            {
                precIn = (c0 * p[i]) - (c1 * dl0) - (c2 * dl1);
                p[i] = (float)((precIn) - 2 * dl0 + dl1);
                i++;
                dl1 = dl0;
                dl0 = precIn;
            }
            delay[0] = dl0;
            delay[1] = dl1;
        }
        #endregion
    }
}
