/*
 * Turns one long recorded signal into a single averaged, integrated spectrum. SignalFFTSpectrum
 * hands the input to TraitementsCMS for a 2 Hz high-pass, decimates it by 5 and then by 2 with FIR
 * filters, and cuts ten half-overlapping Hanning-windowed frames of 8192 decimated samples. It
 * averages their power over the first 3200 bins, takes the square root and passes the result
 * through IntegrateSpectrum, which divides by 2π times each bin's frequency and scales it. The
 * decimation buffers and the accumulator are instance fields reused by every call, and
 * DebugGetBuffers copies out what the last call left in them.
 */
using System;

namespace LibTraitementsCMS
{
	public class SignalFFT
	{
		// ----------
		public const Int32 SIZE_INPUT_SIGNAL = 563200;
		// ----------
		public const Int32 SIZE_FFT_BUFFER = 8192;
		// ----------
		public const Int32 SIZE_SPECTRUM = 3200;
		// ----------
		public const Int32 NB_SPECTRA_AVERAGE = 10;
		// ----------
		public const Int32 NB_SAMPLES_STABILIZATION = 7680;
		// ----------
		private const Int32 NB_COEFFS_DECIM_2 = 50;
		// ----------
		private const Int32 NB_COEFFS_DECIM_5 = 45;
		// ----------
		private Single[] m_fDecimateBufferBy5  = new Single[SIZE_INPUT_SIGNAL/5];
		// ----------
		private Single[] m_fDecimateBufferBy10 = new Single[SIZE_INPUT_SIGNAL/10];
		// ---------- 
		private Double[] m_dPowerSpectrum 		= new Double[SIZE_SPECTRUM];
		// ---------- 
		private Double[] m_dPowerSpectrumCumul 	= new Double[SIZE_SPECTRUM];
		// ---------- 
		private Double[] m_dWindowHanning		= new Double[SIZE_FFT_BUFFER];
		// ----------
		private TraitementsCMS m_oTraitementsCMS = new TraitementsCMS();
		// ----------
		private Single[] Coeff_decim2 = new Single[NB_COEFFS_DECIM_2]{
			 3.2169290E-05f, 1.8812879E-04f, 3.5581097E-04f, 3.1851607E-05f,-7.4385985E-04f,
			-5.0262070E-04f, 1.3229443E-03f, 1.5887897E-03f,-1.9405779E-03f,-3.6055737E-03f,
			 2.3433391E-03f, 6.9101914E-03f,-2.1138943E-03f,-1.1902394E-02f, 6.1525434E-04f,
			 1.9089827E-02f, 3.1423473E-03f,-2.9349250E-02f,-1.0946390E-02f, 4.4837130E-02f,
			 2.7148540E-02f,-7.3074410E-02f,-6.9212310E-02f, 1.6352546E-01f, 4.3254888E-01f,
			 4.3254888E-01f, 1.6352546E-01f,-6.9212310E-02f,-7.3074410E-02f, 2.7148540E-02f,
			 4.4837130E-02f,-1.0946390E-02f,-2.9349250E-02f, 3.1423473E-03f, 1.9089827E-02f,
			 6.1525434E-04f,-1.1902394E-02f,-2.1138943E-03f, 6.9101914E-03f, 2.3433391E-03f,
			-3.6055737E-03f,-1.9405779E-03f, 1.5887897E-03f, 1.3229443E-03f,-5.0262070E-04f,
			-7.4385985E-04f, 3.1851607E-05f, 3.5581097E-04f, 1.8812879E-04f, 3.2169290E-05f
		};
		// ---------- 
		private Single[] Coeff_decim5 = new Single[NB_COEFFS_DECIM_5]{
			 0.0000000E+00f,-4.1299890E-06f,-8.2964830E-07f, 4.7465088E-05f, 2.2220510E-04f,
			 6.3455430E-04f, 1.3624465E-03f, 2.3361642E-03f, 3.2144554E-03f, 3.3378985E-03f,
			 1.8595484E-03f,-1.8951317E-03f,-7.8990350E-03f,-1.4921000E-02f,-2.0333191E-02f,
			-2.0475727E-02f,-1.1641764E-02f, 8.5356330E-03f, 3.9771542E-02f, 7.8463160E-02f,
			 1.1808648E-01f, 1.5069735E-01f, 1.6912599E-01f, 1.6912599E-01f, 1.5069735E-01f,
			 1.1808648E-01f, 7.8463160E-02f, 3.9771542E-02f, 8.5356330E-03f,-1.1641764E-02f,
			-2.0475727E-02f,-2.0333191E-02f,-1.4921000E-02f,-7.8990350E-03f,-1.8951317E-03f,
			 1.8595484E-03f, 3.3378985E-03f, 3.2144554E-03f, 2.3361642E-03f, 1.3624465E-03f,
			 6.3455430E-04f, 2.2220510E-04f, 4.7465088E-05f,-8.2964830E-07f,-4.1299890E-06f
		};
		
		/// <summary>
		/// Precomputes the window once per instance as w[i] = 1 − cos(2π(i + 0.5)/8192); the
		/// half-sample offset keeps the end values just above 0, and the middle (around i = 4096)
		/// reaches 2.
		/// </summary>
		public SignalFFT() 
		{
		    // building hanning windows
			Double Coeff = ( Math.PI * 2.0 ) / SIZE_FFT_BUFFER;
			for ( Int32 i = 0; i < SIZE_FFT_BUFFER; i++ )
			{
				m_dWindowHanning[i] = (1.0 - Math.Cos(Coeff * ( 0.5 + i )));
			}			
		}
		
		/// <summary>
		/// Expects about SIZE_INPUT_SIGNAL samples, because the decimation buffers have fixed sizes
		/// and the averaging loop reads decimated samples up to index 52735; with a much shorter
		/// input, the entries this call does not write still hold zeros or an earlier call's
		/// values.
		/// </summary>
		public Single [] SignalFFTSpectrum(Single [] fInputSignal)
		{
			Int32 nb = SIZE_FFT_BUFFER; 
			// FFT order: 2^13 = 8192 = nb, so it has to change together with SIZE_FFT_BUFFER.
			Int32 m  = 13;
			// Only the first 3200 of the 8192 bins are kept.
			Int32 nsp= SIZE_SPECTRUM;
			
			// buffers declaration for FFT
			Double[] dSamples   = new Double[nb];
			Double[] dSamplesIm = new Double[nb];

			// The filter object is re-initialised on every call, and the input goes through
			// HighPass2HzFilter before any decimation reads it.
			m_oTraitementsCMS.Initialize(1.0);
			m_oTraitementsCMS.HighPass2HzFilter(fInputSignal);
			
			//decimate by 5 and 10
			DSPF_sp_fird_gen_cn(fInputSignal, Coeff_decim5, m_fDecimateBufferBy5,  NB_COEFFS_DECIM_5, 5, fInputSignal.Length-NB_COEFFS_DECIM_5);
			// With 563200 input samples, the by-5 stage above takes outputs at j = 0, 5, …, 563150
			// and fills 112631 of its 112640 slots; this by-2 stage runs j = 0, 2, …, 112588 and
			// fills 56295 of 56320. Each stage stops nh samples short of its input's end, so x[i +
			// j] stays inside the array.
			DSPF_sp_fird_gen_cn(m_fDecimateBufferBy5, Coeff_decim2, m_fDecimateBufferBy10, NB_COEFFS_DECIM_2, 2, m_fDecimateBufferBy5.Length-NB_COEFFS_DECIM_2);
				
			// The first 7680 decimated samples are skipped before the first frame starts.
			Int32 indice = NB_SAMPLES_STABILIZATION;			
			// The accumulator is a field, so it must be cleared at the start of each call or
			// spectra from earlier calls would add in.
			for ( Int32 j = 0; j < SIZE_SPECTRUM; j++ ) 
			{
				m_dPowerSpectrumCumul[j] = 0.0;
			}
			// Ten frames, each starting nb/2 = 4096 samples after the previous one: the starts are
			// 7680, 11776, …, 44544, so the last frame ends at index 52735.
			for ( Int32 i = 0; i < NB_SPECTRA_AVERAGE; i++ ) 
			{
				for ( Int32 j = 0; j < nb; j++ ) 
				{
					dSamples[j]   = m_fDecimateBufferBy10[j + indice];
					// The imaginary part is reset for every frame because the transform result is
					// read back from these same two arrays.
					dSamplesIm[j] = 0;
				}
               // ---
				for ( Int32 j = 0; j < nb; j++ ) 
				{
					// Windowing is done on the copy, so the decimated buffer itself stays
					// unwindowed.
					dSamples[j] *= m_dWindowHanning[j];
				}
                // ---
				m_dPowerSpectrum = FFTPowerSpectrum(dSamples, dSamplesIm, m, nsp);
                // ---
				for ( Int32 j = 0; j < nsp; j++ ) 
                {
					m_dPowerSpectrumCumul[j] += m_dPowerSpectrum[j];
                }
	        
				indice += nb/2;
			}
			for ( Int32 j = 0; j < nsp; j++ ) 
			{
				// Dividing by NB_SPECTRA_AVERAGE turns the sum into the mean power per bin.
				m_dPowerSpectrumCumul[j] /=NB_SPECTRA_AVERAGE;
			}
            // --
			Single [] fSpectrum = AmplitudeSpectrum(m_dPowerSpectrumCumul, nsp);
            // --
			fSpectrum = IntegrateSpectrum(fSpectrum, nsp);
			
			// Bin 0 of the result is always 0 because IntegrateSpectrum starts at index 1.
			return fSpectrum;
		}
		
		/// <summary>
		/// Runs FFTLibrary.Complex.FFT with direction flag +1 and order m on the frame, then reads
		/// the first nsp bins back from the same arrays as power; both input arrays hold the
		/// transform afterwards.
		/// </summary>
		private Double[] FFTPowerSpectrum(Double[] dSamples, Double[] dImaginarySamples, 
		                                  int m, int nsp) 
		{
			FFTLibrary.Complex.FFT(+1,m, dSamples, dImaginarySamples );
			return PowerSpectrum(dSamples, dImaginarySamples, nsp);
		}
		
		/// <summary>
		/// Copies what the most recent SignalFFTSpectrum call left behind. m_dPowerSpectrum holds
		/// the last frame's power, not the average. Each destination must be at least as long as
		/// its source (112640, 56320 and 3200 entries), or CopyTo throws.
		/// </summary>
		public void DebugGetBuffers(Single [] fDecimateBufferBy5, Single [] fDecimateBufferBy10, Double [] dPowerSpectrum)
        {
        	m_fDecimateBufferBy5.CopyTo(fDecimateBufferBy5, 0);
        	m_fDecimateBufferBy10.CopyTo(fDecimateBufferBy10, 0);
        	m_dPowerSpectrum.CopyTo(dPowerSpectrum, 0);
        }	
        
		/// <summary>
		/// Decimating FIR filter: for j = 0, nd, 2nd, … below nx it writes y[j/nd] = Σ x[i +
		/// j]·h[i] over i &lt; nh, so the filter is evaluated only at the output positions that are
		/// kept. Example: nd = 5, nh = 45, j = 10 gives y[2] = x[10]h[0] + … + x[54]h[44]. Callers
		/// pass nx = input length − nh to keep reads in range.
		/// </summary>
		private void DSPF_sp_fird_gen_cn(Single[] x, Single[] h, Single[] y,
	                                        Int32 nh,   Int32 nd, Int32 nx)
	        {
				Int32 j, i;
				for (j = 0; j < nx; j += nd)
					{
						Single  sum = 0.0f;     /* sum is defined as single precision real*/                  
							for (i = 0; i < nh; i++)
								sum += x[i + j] * h[i];
							y[j / nd] = sum;
					}
			}
			
	    /// <summary>
	    /// Runs the same transform directly on the caller's arrays and leaves the result in them;
	    /// they must be sized to match m, as in SignalFFTSpectrum (8192 for m = 13).
	    /// </summary>
	    public void SignalFFTTest(Double[] dSamples, Double[] dSamplesIm, int m) 
		{
			FFTLibrary.Complex.FFT(+1,m, dSamples, dSamplesIm );
		}   

		
	    /// <summary>
	    /// Static counterpart of FFTPowerSpectrum that needs no instance; it overwrites the input
	    /// arrays the same way.
	    /// </summary>
	    public static Double[] PowerSpectrumTest(double[] dSamples, Double[] dImaginarySamples, 
		                      int m, int nsp) 
		{
			FFTLibrary.Complex.FFT(+1,m, dSamples, dImaginarySamples );
			return PowerSpectrum(dSamples, dImaginarySamples, nsp);
		}
		/// <summary>
		/// Power of bin i is 2·(re² + im²), computed for i &lt; n only, so x and y need at least n
		/// entries. Example: re = 3, im = 4 gives 2·25 = 50.
		/// </summary>
		public static Double[] PowerSpectrum(Double[] x, Double[] y, int n) 
		{
			Double[] ps = new Double[n];
			for(int i= 0; i < n; i++ ) 
            {
				ps[i] = 2.0 * (x[i] * x[i] + y[i] * y[i]);
            }
			return ps;
		}
		/// <summary>
		/// Square root per bin, done in double and narrowed to Single, so a power of 50 becomes
		/// about 7.07.
		/// </summary>
		public Single [] AmplitudeSpectrum(Double[] sp, int n)  
		{
			Single[] amplitude = new Single[n];
			for (int i = 0; i < n; i++) 
            {
				amplitude[i] = (Single) Math.Sqrt(sp[i]);
            }
			return amplitude;
		}	
		/// <summary>
		/// Divides each amplitude by 2π·f with f = i·0.625, then multiplies it by 9810. Index 0 (f
		/// = 0) is skipped, which avoids a division by zero, and it stays 0. Example: bin 16 has f
		/// = 10, so an amplitude of 1 becomes 9810 / (2π·10) ≈ 156.1.
		/// </summary>
		public Single[] IntegrateSpectrum(Single[] sp, int n) 
		{
			Single[] resultArray = new Single[n];
			Double deltaFrequency = 625.0 / 1000;

			for(int i = 1; i < n; i++ ) 
			{
				Double frequency = i * deltaFrequency;
				resultArray[i] = sp[i] / (Single) ( 2.0 * Math.PI * frequency);
			}	

			for(int i=1; i < n; i++ ) 
			{
				resultArray[i] *= 9810 ;
			}	
			return resultArray;
		}
	}
}
