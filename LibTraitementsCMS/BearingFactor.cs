/*
 * Computes a bearing-fault indicator from vibration samples. Each call splits 25 600 samples into
 * 25 blocks of 1024, scales them by 0.1 and filters them with one biquad (standard type) or a
 * cascade of four (EDF type), then feeds each 32-sample slice to a per-sample tracker.
 * BearingFactor owns the filter states and constants, while TrBearingFactor holds the running mean
 * squares, decaying peak, inhibition timer and averages that persist across calls. Initialize must
 * run before the first process call, because it sets the saturation level and time constants that
 * the constructor leaves at zero.
 */
using System;

namespace LibTraitementsCMS {
	#region Classe TrBearingFactor
	/// <summary>
	/// Running state carried from sample to sample and from call to call; every field starts at
	/// zero or false.
	/// </summary>
	public class TrBearingFactor {
		public float fRms_Ecr_Carre;	// valeur du rms au carre de l'erreur
		public float fRms_Fc_carre;	// valeur du rms au carre des valeurs filtrees

		public float fVcMax;		// valeur de l'ecart en vitesse des valeurs filtrees par rapport a l'erreur de vitesse (pic a pic / 2)

		public float fRms_Ecr;		// valeur du rms de l'erreur
		public float fRms_Fc;		// valeur du rms des valeurs filtrees
		public float fFactCre;		// valeur du facteur cretes

		/// <summary>
		/// Counted down once per sample while the filtered mean square is below the threshold;
		/// bFlagInhib becomes true only once it has reached zero.
		/// </summary>
		public int idefroul_tempo_inhib; //tempo inhibition defaut roulement
		public bool bFlagInhib;
		public int iCptDefRoulMoyenne; // compteur pour la reactualisation du defaut roulement moyen
		public float fDefRoulMoyenne;	// defaut roulement moyen

		public float fBearingFactor;
		/// <summary>
		/// Highest bearing factor seen at the end of a 1024-sample block; nothing here resets it.
		/// </summary>
		public float fMaxBearingFactor;

		public TrBearingFactor ()
		{
			fRms_Ecr_Carre = 0.0f;
			fRms_Fc_carre = 0.0f;
			fVcMax = 0.0f;
			fRms_Ecr = 0.0f;
			fRms_Fc = 0.0f;
			fFactCre = 0.0f;
			idefroul_tempo_inhib = 0;
			bFlagInhib = false;
			iCptDefRoulMoyenne = 0;
			fDefRoulMoyenne = 0.0f;
			fBearingFactor = 0.0f;
			fMaxBearingFactor = 0.0f;
 		}
	}
	#endregion

	#region Classe BearingFactor
	public class BearingFactor
	{
		/// <summary>
		/// Biquad coefficients; a0 is stored, but the filter treats it as 1 and never reads it.
		/// </summary>
		public class FilterCoefficients {
			public float b0;
			public float b1;
			public float b2;
			public float a0;
			public float a1;
			public float a2;

			public FilterCoefficients (float b0, float b1, float b2, float a0, float a1, float a2)
			{
				this.b0 = b0;
				this.b1 = b1;
				this.b2 = b2;
				this.a0 = a0;
				this.a1 = a1;
				this.a2 = a2;
			}
		}

		public enum BearingFactorType {
			BearingFactorStd,
			BearingFactorEDF
		};
	
		/// <summary>
		/// BearingFactorProcess reads 25 blocks of BLOCK_SIZE, which is exactly this many samples.
		/// </summary>
		public const int MAX_SIZE_INPUT_SIGNAL = 25600;	// Number of new samples per process

		private const int BLOCK_SIZE = 1024;		// Number of samples for one block to compute
		public const int INPUT_SAMPLING_FREQUENCY = 51200;

		/// <summary>
		/// Inhibition delay in samples, reloaded each time the filtered mean square reaches the
		/// threshold.
		/// </summary>
		int DEFROUL_TEMPO = 62400;
		private BearingFactorType m_eBearingFactorType;
		private float m_fSensorSensivity;
		private float fDefRoulCstTpsMoy;

		public TrBearingFactor m_rBearingFactor;
		public FilterCoefficients m_filt;
		public FilterCoefficients [] m_filtEDF;
		private float m_fCstTps;
		private float m_fCstTpsVcr;
		private float m_fSeuilRms_Fc_Carre;
		private float m_fVSat;

		/// <summary>
		/// Two-element biquad states, one per filter, kept between calls so that filtering stays
		/// continuous across blocks.
		/// </summary>
		private float [] m_fDelay;
		private float [] m_fDelayEDF1;
		private float [] m_fDelayEDF2;
		private float [] m_fDelayEDF3;
		private float [] m_fDelayEDF4;

		public BearingFactor(BearingFactorType BearingFactorType, float fSensorSensivity)
		{
			m_rBearingFactor = new TrBearingFactor();
			m_eBearingFactorType = BearingFactorType;
			m_fSensorSensivity = fSensorSensivity;
			m_filt = new FilterCoefficients(0.7731356f, -1.5462712f, 0.7731356f, 1.0f, -1.4938765f, 0.598666f);
			m_fDelay = new float[2];

			m_filtEDF = new FilterCoefficients[] 
			{ 
				new FilterCoefficients(0.89840496f, -1.7968099f, 0.89840496f, 1.0f, -1.788855f, 0.804765f),
				new FilterCoefficients(0.9776026f, -1.9552052f, 0.9776026f, 1.0f, -1.9510671f, 0.9593432f),
				new FilterCoefficients(0.035774242f, 0.071548484f, 0.03577424f, 1.0f, -1.3457949f, 0.48889187f),
				new FilterCoefficients(0.08566729f, 0.17133458f, 0.08566729f, 1.0f, -1.4183089f, 0.760978f)
			};

			m_fDelayEDF1 = new float[2];
			m_fDelayEDF2 = new float[2];
			m_fDelayEDF3 = new float[2];
			m_fDelayEDF4 = new float[2];
		}

		/// <summary>
		/// Clears the filter states and sets the constants; m_rBearingFactor is not reset, so its
		/// averages, peak and maximum carry over.
		/// </summary>
		public void Initialize()
		{
			for (int index = 0; index < m_fDelay.Length; index++) {
				m_fDelay[index] = 0.0f;
				m_fDelayEDF1[index] = 0.0f;
				m_fDelayEDF2[index] = 0.0f;
				m_fDelayEDF3[index] = 0.0f;
				m_fDelayEDF4[index] = 0.0f;
			}

			m_fVSat = 0.395928f;

			float temps_seuil_erreur_filtree = 0.0022842f;
			float T_arret_max = 0.5f;
			float gain_TempsDouxAlti = 25.0f / 1000.0f;
			float facteur_echantillonnage_max = 100.0f * 1024.0f;

			fDefRoulCstTpsMoy = 4800;
			// 1 / (102400 × 0.025) = 1/2560 ≈ 0.00039, the weight each new square gets in the
			// running mean squares.
			m_fCstTps = (float)(1.0 / (facteur_echantillonnage_max * gain_TempsDouxAlti));
			// 1 − 1/51200 ≈ 0.99998, the per-sample decay applied to the held peak fVcMax.
			m_fCstTpsVcr = (float)(1.0 - 1.0 / (facteur_echantillonnage_max * T_arret_max));
			// 0.0022842² ≈ 5.22e-6; it is compared with the filtered mean square, not with its
			// root.
			m_fSeuilRms_Fc_Carre = (float)(temps_seuil_erreur_filtree * temps_seuil_erreur_filtree);
		}

		/// <summary>
		/// Needs at least 25 600 samples, or indexing throws; extra samples are ignored. Only the
		/// last block's bearing factor is returned, but every block updates the shared state.
		/// </summary>
		public float BearingFactorProcess(float[] fSamples)
		{
			float[] fSamples1024 = new float[BLOCK_SIZE];
			float fResult = 0.0f;

			for (int i = 0; i < 25; i++) {
				for (int j = 0; j < BLOCK_SIZE; j++) {
					fSamples1024[j] = fSamples[(i * BLOCK_SIZE) + j];
				}
				fResult = BearingFactorProcess1024Samples(fSamples1024);
			}

			return fResult;
		}

		public float GetRms()
		{
			return m_rBearingFactor.fRms_Fc;
		}

		/// <summary>
		/// Returns 0 without touching any state when the block is not 1024 samples long.
		/// </summary>
		private float BearingFactorProcess1024Samples(float[] fSamples)
		{
			if (fSamples.Length != BLOCK_SIZE) 
				return 0.0f;

			float facteur_cretes = 0.93f;
			float fBearingFactorTimeConstant;
			float[] fInputSamples1024 = new float[BLOCK_SIZE];
			for (int i = 0; i < fSamples.Length; i++) {
				fInputSamples1024[i] = (float)(0.1 * fSamples[i]);
			}

			float[] fTempSamples = new float[BLOCK_SIZE];
			// The filter needs separate input and output arrays because it reads x[0] after
			// writing y[0]; this copy lets the result land back in fInputSamples1024.
			System.Array.Copy(fInputSamples1024, fTempSamples, fInputSamples1024.Length);

			if (m_eBearingFactorType == BearingFactorType.BearingFactorStd) {
				DSPF_sp_biquad(fTempSamples, m_filt, m_fDelay, fInputSamples1024, fSamples.Length);
			} else {
				// The four stages alternate between two buffers, each with its own delay state,
				// and the last stage writes into fInputSamples1024.
				float[] fSamplesTemp2 = new float[BLOCK_SIZE];
				DSPF_sp_biquad(fTempSamples, m_filtEDF[0], m_fDelayEDF1, fSamplesTemp2, fSamples.Length);
				DSPF_sp_biquad (fSamplesTemp2, m_filtEDF [1], m_fDelayEDF2, fTempSamples, fSamples.Length);
				DSPF_sp_biquad (fTempSamples, m_filtEDF [2], m_fDelayEDF3, fSamplesTemp2, fSamples.Length);
				DSPF_sp_biquad (fSamplesTemp2, m_filtEDF [3], m_fDelayEDF4, fInputSamples1024, fSamples.Length);
			}

			// Each block is handled as 32 slices of 32 samples, and the values below are
			// recomputed after every slice.
			float[] fSamples32 = new float[32];
			for (int j = 0; j < 32; j++) {
				for (int k = 0; k < 32; k++) {
					fSamples32[k] = fInputSamples1024[(j * 32) + k];
				}

				BearingFactorBlock(fSamples32, 32, ref m_rBearingFactor);

				m_rBearingFactor.fRms_Ecr = (float)Math.Sqrt(m_rBearingFactor.fRms_Ecr_Carre);
				m_rBearingFactor.fRms_Fc = (float)Math.Sqrt(m_rBearingFactor.fRms_Fc_carre);
				// Crest factor is the peak over the filtered RMS, or zero while inhibited.
				// Example: 0.3 / 0.01 = 30, which is clamped to 14 below.
				if (m_rBearingFactor.bFlagInhib)
					m_rBearingFactor.fFactCre = 0.0f;
				else
					m_rBearingFactor.fFactCre = m_rBearingFactor.fVcMax / m_rBearingFactor.fRms_Fc;

				if (m_rBearingFactor.fFactCre > 14.0f) 
					m_rBearingFactor.fFactCre = 14.0f;

				// Example: fRms_Ecr 0.1 and crest 4 give (2/3)(3.2 + 4) = 4.8, then × 0.93 =
				// 4.464; results above 12.5 are capped.
				m_rBearingFactor.fBearingFactor = (0.6666667f) * (32.0f * m_rBearingFactor.fRms_Ecr + m_rBearingFactor.fFactCre);
				m_rBearingFactor.fBearingFactor *= facteur_cretes;
				if (m_rBearingFactor.fBearingFactor > 12.5) 
					m_rBearingFactor.fBearingFactor = 12.5f;

				// Reactualisation du defaut roulement moyen
				if (m_rBearingFactor.iCptDefRoulMoyenne < fDefRoulCstTpsMoy)
					m_rBearingFactor.iCptDefRoulMoyenne++;

				// The counter counts slices up to 4800. The first value seeds the mean, and later
				// ones form a plain average (count 2 gives the mean of two). After 4800 slices it
				// becomes an exponential mean with weight 1/4800.
				fBearingFactorTimeConstant = 1.0f / m_rBearingFactor.iCptDefRoulMoyenne;
				if (m_rBearingFactor.iCptDefRoulMoyenne == 1) {
					m_rBearingFactor.fDefRoulMoyenne = m_rBearingFactor.fBearingFactor;
				} else {
					m_rBearingFactor.fDefRoulMoyenne += fBearingFactorTimeConstant * (m_rBearingFactor.fBearingFactor - m_rBearingFactor.fDefRoulMoyenne);
				}
			}

			// Checked once per block, against the last slice's value only.
			if (m_rBearingFactor.fBearingFactor > m_rBearingFactor.fMaxBearingFactor)
				m_rBearingFactor.fMaxBearingFactor = m_rBearingFactor.fBearingFactor;

			return m_rBearingFactor.fBearingFactor;
		}

		/// <summary>
		/// Second-order IIR filter over n samples (n ≥ 2). The delay array carries b1·x[-1] +
		/// b2·x[-2] − a1·y[-1] − a2·y[-2] and b2·x[-1] − a2·y[-1] from the previous call into y[0]
		/// and y[1], and the loop uses the plain difference equation.
		/// </summary>
		private void DSPF_sp_biquad(float[] x, FilterCoefficients rFilterCoefficients, float[] delay, float[] y, int n)
		{
			int i;

			y[0] = rFilterCoefficients.b0 * x[0] + delay[0];
			y[1] = rFilterCoefficients.b0 * x[1] + delay[1] + rFilterCoefficients.b1 * x[0] - rFilterCoefficients.a1 * y[0];

			float x0 = x[0], x1 = x[1], y0 = y[0], y1 = y[1];
			for (i = 2; i < n; i++) {
				float y2 = rFilterCoefficients.a1 * y1;
				float y3 = rFilterCoefficients.a2 * y0;
				float a = rFilterCoefficients.b0 * x[i];
				float b = rFilterCoefficients.b1 * x1;
				float c = rFilterCoefficients.b2 * x0;
				x0 = x1;
				x1 = x[i];
				y0 = y1;
				y1 = c + b + a - y3 - y2;
				y[i] = y1;
			}

			// Stores the state from the last two inputs and outputs so the next call continues the
			// same signal.
			delay[0] = rFilterCoefficients.b1 * x1 + rFilterCoefficients.b2 * x0 - rFilterCoefficients.a1 * y1 - rFilterCoefficients.a2 * y0;
			delay[1] = rFilterCoefficients.b2 * x1 - rFilterCoefficients.a2 * y1;

		}

		private void BearingFactorBlock(float[] fInputSamples, int n, ref TrBearingFactor rBearingFactor)
		{
			int i;
			float fSquare;
			float fInput;
			float fInputSat;
			int inputIdx;

			inputIdx = 0;
			for (i = 0; i < n; i++) 
			{
				fInput = fInputSamples[inputIdx];
				inputIdx++;

				fSquare = fInput * fInput;
				// When clipped, the value becomes +m_fVSat and feeds the error RMS and the peak,
				// while fSquare keeps the unclipped square for the filtered RMS.
				if (Math.Abs(fInput) > m_fVSat) fInput = m_fVSat;
				fInputSat = fInput * fInput;

				rBearingFactor.fRms_Ecr_Carre += (fInputSat - rBearingFactor.fRms_Ecr_Carre) * m_fCstTps;
				rBearingFactor.fRms_Fc_carre += (fSquare - rBearingFactor.fRms_Fc_carre) * m_fCstTps;
				
				// At or above the threshold, the timer reloads and inhibition ends; below it the
				// timer counts down, and inhibition is set only when the timer is at zero.
				if (rBearingFactor.fRms_Fc_carre >= m_fSeuilRms_Fc_Carre)
				{
					rBearingFactor.idefroul_tempo_inhib = DEFROUL_TEMPO;
					rBearingFactor.bFlagInhib = false;
				}
				else if (rBearingFactor.idefroul_tempo_inhib > 0)
				{
					rBearingFactor.idefroul_tempo_inhib--;											
				}
				else
				{
					rBearingFactor.bFlagInhib = true;										
				}
				
				// Peak hold: a larger magnitude replaces the peak at once; otherwise the peak
				// decays by m_fCstTpsVcr per sample.
				if (Math.Abs(fInput) > rBearingFactor.fVcMax)
					rBearingFactor.fVcMax = Math.Abs(fInput);
				else
					rBearingFactor.fVcMax *= m_fCstTpsVcr;						
			}
		}
	}
	#endregion
}
