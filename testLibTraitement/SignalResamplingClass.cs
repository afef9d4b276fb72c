/*
 * Resamples fixed blocks of 25600 samples to 24000 or 22400 output samples, a ratio of 15/16 or
 * 7/8. Each block first goes through one biquad low-pass whose two-value state carries over
 * between calls. The filtered block is then placed in m_fInterpolationBuffer behind a history made
 * of the previous block's last samples. A polyphase loop builds each output from 23 buffered
 * samples and one phase of the selected coefficient table, moving the phase by 16 and the input
 * position by 1 or 2. The history, the biquad state and the phase pattern all line up at block
 * boundaries, so successive calls on one instance act as one continuous stream, and the blocks
 * must be fed in order.
 */
using System;
using System.Collections.Generic;

namespace testLibTraitement
{
	class SignalResamplingClass
	{
        
        
#region private/internal attributes declaration

		// -->uint
		public const int INPUT_BLOCK_SIZE = 25600;
		// -->uint
		public const int OUTPUT_48000Hz_BLOCK_SIZE = 24000;
		// -->uint
		public const int OUTPUT_44800Hz_BLOCK_SIZE = 22400;
		// -->uint
		public int OUTPUT_BLOCK_SIZE;
		
		/// <summary>
		/// History length kept ahead of each block in 48000 mode; Interpolate15 reads coefficient
		/// indices up to 344.
		/// </summary>
		private const int INTERPOLATION15_FILTER_SIZE = 346;
		/// <summary>
		/// History length for the other mode; Interpolate14, as driven by SignalResampling, reads
		/// indices up to 320.
		/// </summary>
		private const int INTERPOLATION14_FILTER_SIZE = 326;
		
		/// <summary>
		/// History length for this instance's mode; it is also the offset at which each new block
		/// is copied into the interpolation buffer.
		/// </summary>
		private int m_iSizeInterpolationFilter;
		// ==================================================================
		public SignalResamplingClass.FilterCoefficients m_filtLowPass;
		/// <summary>
		/// Biquad state, two values carried from one block into the next; it starts at zero, so the
		/// first block is filtered as if preceded by silence.
		/// </summary>
		private Single[] m_fLowPassDelay;
		
		//Int32
		private int m_iSizeInterpolationBuffer;		
		/// <summary>
		/// Layout: [history of m_iSizeInterpolationFilter samples | current block of
		/// INPUT_BLOCK_SIZE samples].
		/// </summary>
		private Single[] m_fInterpolationBuffer;		
		//UINT		
		public SignalResamplingClass.TeOutputSampling m_eOutputSampling;
		
		/// <summary>
		/// Coefficients read by Interpolate14 with a stride of 14; from SignalResampling only the
		/// start indices 0, 2, …, 12 are reached.
		/// </summary>
		private Single[] m_fInterpolation14Coefficient = { 
			 4.2650436E-07f, -5.0127720E-07f, -9.4564260E-07f, -1.7369356E-06f, -2.9144815E-06f,
			-4.5435772E-06f, -6.6931740E-06f, -9.4255730E-06f, -1.2786323E-05f, -1.6797087E-05f,
			-2.1446090E-05f, -2.6681915E-05f, -3.2405704E-05f, -3.8468060E-05f, -4.4664586E-05f,
			-5.0737464E-05f, -5.6376626E-05f, -6.1229846E-05f, -6.4911610E-05f, -6.7021730E-05f,
			-6.7157750E-05f, -6.4944990E-05f, -6.0059230E-05f, -5.2248677E-05f, -4.1368472E-05f,
			-2.7399480E-05f, -1.0475091E-05f,  9.1040120E-06f,  3.0856714E-05f,  5.4120350E-05f,
			 7.8055746E-05f,  1.0166569E-04f,  1.2382223E-04f,  1.4330732E-04f,  1.5886173E-04f,
			 1.6924490E-04f,  1.7330032E-04f,  1.7002724E-04f,  1.5865175E-04f,  1.3869638E-04f,
			 1.1004154E-04f,  7.2979830E-05f,  2.8249142E-05f, -2.2946711E-05f, -7.8943920E-05f,
			-1.3764697E-04f, -1.9658335E-04f, -2.5298397E-04f, -3.0388858E-04f, -3.4627234E-04f,
			-3.7719068E-04f, -3.9393533E-04f, -3.9419605E-04f, -3.7621896E-04f, -3.3895370E-04f,
			-2.8217970E-04f, -2.0660416E-04f, -1.1392214E-04f, -6.8331730E-06f,  1.1099217E-04f,
			 2.3499694E-04f,  3.5987695E-04f,  4.7977090E-04f,  5.8849604E-04f,  6.7982415E-04f,
			 7.4778456E-04f,  7.8698323E-04f,  7.9292250E-04f,  7.6230520E-04f,  6.9330604E-04f,
			 5.8579433E-04f,  4.4149140E-04f,  2.6405032E-04f,  5.9045502E-05f, -1.6613361E-04f,
			-4.0248845E-04f, -6.3971430E-04f, -8.6659410E-04f, -1.0714700E-03f, -1.2427763E-03f,
			-1.3696108E-03f, -1.4423217E-03f, -1.4530787E-03f, -1.3964013E-03f, -1.2696135E-03f,
			-1.0731971E-03f, -8.1101690E-04f, -4.9039890E-04f, -1.2204473E-04f,  2.8022570E-04f,
			 6.9990294E-04f,  1.1183803E-03f,  1.5156934E-03f,  1.8713799E-03f,  2.1654290E-03f,
			 2.3792775E-03f,  2.4968097E-03f,  2.5053127E-03f,  2.3963358E-03f,  2.1664067E-03f,
			 1.8175610E-03f,  1.3576429E-03f,  8.0035074E-04f,  1.6500428E-04f, -5.2397240E-04f,
			-1.2378475E-03f, -1.9446398E-03f, -2.6104036E-03f, -3.2006972E-03f, -3.6821750E-03f,
			-4.0242390E-03f, -4.2006730E-03f, -4.1911860E-03f, -3.9827770E-03f, -3.5708596E-03f,
			-2.9600686E-03f, -2.1646917E-03f, -1.2086846E-03f, -1.2524368E-04f,  1.0440784E-03f,
			 2.2506954E-03f,  3.4407226E-03f,  4.5570670E-03f,  5.5418033E-03f,  6.3387460E-03f,
			 6.8961186E-03f,  7.1692006E-03f,  7.1228454E-03f,  6.7337440E-03f,  5.9923246E-03f,
			 4.9041873E-03f,  3.4909870E-03f,  1.7906934E-03f, -1.4280928E-04f, -2.2408066E-03f,
			-4.4215084E-03f, -6.5924330E-03f, -8.6533590E-03f, -1.0499737E-02f, -1.2026472E-02f,
			-1.3131896E-02f, -1.3721828E-02f, -1.3713525E-02f, -1.3039381E-02f, -1.1650227E-02f,
			-9.5180520E-03f, -6.6380700E-03f, -3.0299820E-03f,  1.2616069E-03f,  6.1676740E-03f,
			 1.1596172E-02f,  1.7434299E-02f,  2.3551580E-02f,  2.9803673E-02f,  3.6036750E-02f,
			 4.2092316E-02f,  4.7812324E-02f,  5.3044300E-02f,  5.7646440E-02f,  6.1492320E-02f,
			 6.4475216E-02f,  6.6511690E-02f,  6.7544500E-02f,  6.7544500E-02f,  6.6511690E-02f,
			 6.4475216E-02f,  6.1492320E-02f,  5.7646440E-02f,  5.3044300E-02f,  4.7812324E-02f,
			 4.2092316E-02f,  3.6036750E-02f,  2.9803673E-02f,  2.3551580E-02f,  1.7434299E-02f,
			 1.1596172E-02f,  6.1676740E-03f,  1.2616069E-03f, -3.0299820E-03f, -6.6380700E-03f,
			-9.5180520E-03f, -1.1650227E-02f, -1.3039381E-02f, -1.3713525E-02f, -1.3721828E-02f,
			-1.3131896E-02f, -1.2026472E-02f, -1.0499737E-02f, -8.6533590E-03f, -6.5924330E-03f,
			-4.4215084E-03f, -2.2408066E-03f, -1.4280928E-04f,  1.7906934E-03f,  3.4909870E-03f,
			 4.9041873E-03f,  5.9923246E-03f,  6.7337440E-03f,  7.1228454E-03f,  7.1692006E-03f,
			 6.8961186E-03f,  6.3387460E-03f,  5.5418033E-03f,  4.5570670E-03f,  3.4407226E-03f,
			 2.2506954E-03f,  1.0440784E-03f, -1.2524368E-04f, -1.2086846E-03f, -2.1646917E-03f,
			-2.9600686E-03f, -3.5708596E-03f, -3.9827770E-03f, -4.1911860E-03f, -4.2006730E-03f,
			-4.0242390E-03f, -3.6821750E-03f, -3.2006972E-03f, -2.6104036E-03f, -1.9446398E-03f,
			-1.2378475E-03f, -5.2397240E-04f,  1.6500428E-04f,  8.0035074E-04f,  1.3576429E-03f,
			 1.8175610E-03f,  2.1664067E-03f,  2.3963358E-03f,  2.5053127E-03f,  2.4968097E-03f,
			 2.3792775E-03f,  2.1654290E-03f,  1.8713799E-03f,  1.5156934E-03f,  1.1183803E-03f,
			 6.9990294E-04f,  2.8022570E-04f, -1.2204473E-04f, -4.9039890E-04f, -8.1101690E-04f,
			-1.0731971E-03f, -1.2696135E-03f, -1.3964013E-03f, -1.4530787E-03f, -1.4423217E-03f,
			-1.3696108E-03f, -1.2427763E-03f, -1.0714700E-03f, -8.6659410E-04f, -6.3971430E-04f,
			-4.0248845E-04f, -1.6613361E-04f,  5.9045502E-05f,  2.6405032E-04f,  4.4149140E-04f,
			 5.8579433E-04f,  6.9330604E-04f,  7.6230520E-04f,  7.9292250E-04f,  7.8698323E-04f,
			 7.4778456E-04f,  6.7982415E-04f,  5.8849604E-04f,  4.7977090E-04f,  3.5987695E-04f,
			 2.3499694E-04f,  1.1099217E-04f, -6.8331730E-06f, -1.1392214E-04f, -2.0660416E-04f,
			-2.8217970E-04f, -3.3895370E-04f, -3.7621896E-04f, -3.9419605E-04f, -3.9393533E-04f,
			-3.7719068E-04f, -3.4627234E-04f, -3.0388858E-04f, -2.5298397E-04f, -1.9658335E-04f,
			-1.3764697E-04f, -7.8943920E-05f, -2.2946711E-05f,  2.8249142E-05f,  7.2979830E-05f,
			 1.1004154E-04f,  1.3869638E-04f,  1.5865175E-04f,  1.7002724E-04f,  1.7330032E-04f,
			 1.6924490E-04f,  1.5886173E-04f,  1.4330732E-04f,  1.2382223E-04f,  1.0166569E-04f,
			 7.8055746E-05f,  5.4120350E-05f,  3.0856714E-05f,  9.1040120E-06f, -1.0475091E-05f,
			-2.7399480E-05f, -4.1368472E-05f, -5.2248677E-05f, -6.0059230E-05f, -6.4944990E-05f,
			-6.7157750E-05f, -6.7021730E-05f, -6.4911610E-05f, -6.1229846E-05f, -5.6376626E-05f,
			-5.0737464E-05f, -4.4664586E-05f, -3.8468060E-05f, -3.2405704E-05f, -2.6681915E-05f,
			-2.1446090E-05f, -1.6797087E-05f, -1.2786323E-05f, -9.4255730E-06f, -6.6931740E-06f,
			-4.5435772E-06f, -2.9144815E-06f, -1.7369356E-06f, -9.4564260E-07f, -5.0127720E-07f,
			 4.2650436E-07f
		};

		/// <summary>
		/// Coefficients read by Interpolate15: phase d uses entries 15 − d, 30 − d, … (23 of them),
		/// so d = 1 reads 14, 29, …, 344.
		/// </summary>
		private Single[] m_fInterpolation15Coefficient = {
			-7.0362450E-07f, -1.5972571E-06f, -1.9989190E-06f, -3.4822415E-06f, -4.8492907E-06f,
			-6.9489247E-06f, -9.3106820E-06f, -1.2287352E-05f, -1.5679607E-05f, -1.9605923E-05f,
			-2.3937910E-05f, -2.8655282E-05f, -3.3614364E-05f, -3.8692340E-05f, -4.3691987E-05f,
			-4.8405830E-05f, -5.2580846E-05f, -5.5949662E-05f, -5.8222635E-05f, -5.9111440E-05f,
			-5.8333090E-05f, -5.5630520E-05f, -5.0786104E-05f, -4.3641034E-05f, -3.4108438E-05f,
			-2.2193317E-05f, -8.0033240E-06f,  8.2393670E-06f,  2.6191416E-05f,  4.5384262E-05f,
			 6.5231320E-05f,  8.5033345E-05f,  1.0399711E-04f,  1.2125778E-04f,  1.3590763E-04f,
			 1.4703008E-04f,  1.5374226E-04f,  1.5523465E-04f,  1.5081983E-04f,  1.3997608E-04f,
			 1.2239147E-04f,  9.8002840E-05f,  6.7028600E-05f,  2.9990555E-05f, -1.2270833E-05f,
			-5.8600854E-05f, -1.0754202E-04f, -1.5736613E-04f, -2.0612002E-04f, -2.5168544E-04f,
			-2.9185400E-04f, -3.2441528E-04f, -3.4724947E-04f, -3.5843274E-04f, -3.5633714E-04f,
			-3.3973387E-04f, -3.0788468E-04f, -2.6062306E-04f, -1.9841745E-04f, -1.2241208E-04f,
			-3.4442208E-05f,  6.2978100E-05f,  1.6670363E-04f,  2.7303040E-04f,  3.7780814E-04f,
			 4.7657390E-04f,  5.6471830E-04f,  6.3766840E-04f,  6.9108770E-04f,  7.2108190E-04f,
			 7.2440493E-04f,  6.9865160E-04f,  6.4243475E-04f,  5.5552720E-04f,  4.3897223E-04f,
			 2.9514087E-04f,  1.2774422E-04f, -5.8218760E-05f, -2.5656604E-04f, -4.6010222E-04f,
			-6.6084234E-04f, -8.5028770E-04f, -1.0197461E-03f, -1.1606850E-03f, -1.2651035E-03f,
			-1.3259134E-03f, -1.3373058E-03f, -1.2950947E-03f, -1.1970141E-03f, -1.0429578E-03f,
			-8.3514216E-04f, -5.7818580E-04f, -2.7908914E-04f,  5.2885000E-05f,  4.0643773E-04f,
			 7.6856127E-04f,  1.1249614E-03f,  1.4605654E-03f,  1.7600956E-03f,  2.0086945E-03f,
			 2.1925734E-03f,  2.2996606E-03f,  2.3202244E-03f,  2.2474367E-03f,  2.0778582E-03f,
			 1.8118083E-03f,  1.4536119E-03f,  1.0116866E-03f,  4.9847420E-04f, -6.9806490E-05f,
			-6.7357277E-04f, -1.2904633E-03f, -1.8960707E-03f, -2.4648106E-03f, -2.9708930E-03f,
			-3.3893632E-03f, -3.6971810E-03f, -3.8742844E-03f, -3.9046060E-03f, -3.7769870E-03f,
			-3.4859560E-03f, -3.0323213E-03f, -2.4235535E-03f, -1.6739221E-03f, -8.0436650E-04f,
			 1.5790183E-04f,  1.1800781E-03f,  2.2247015E-03f,  3.2508394E-03f,  4.2154794E-03f,
			 5.0750920E-03f,  5.7873097E-03f,  6.3126665E-03f,  6.6163350E-03f,  6.6697937E-03f,
			 6.4523570E-03f,  5.9525070E-03f,  5.1689623E-03f,  4.1114334E-03f,  2.8010183E-03f,
			 1.2702105E-03f, -4.3750633E-04f, -2.2684764E-03f, -4.1600955E-03f, -6.0424150E-03f,
			-7.8400850E-03f, -9.4745810E-03f, -1.0866655E-02f, -1.1938923E-02f, -1.2618513E-02f,
			-1.2839682E-02f, -1.2546307E-02f, -1.1694172E-02f, -1.0252935E-02f, -8.2077520E-03f,
			-5.5604307E-03f, -2.3301010E-03f,  1.4466428E-03f,  5.7161560E-03f,  1.0408708E-02f,
			 1.5439978E-02f,  2.0713050E-02f,  2.6120847E-02f,  3.1548947E-02f,  3.6878660E-02f,
			 4.1990340E-02f,  4.6766736E-02f,  5.1096357E-02f,  5.4876715E-02f,  5.8017287E-02f,
			 6.0442217E-02f,  6.2092535E-02f,  6.2927930E-02f,  6.2927930E-02f,  6.2092535E-02f,
			 6.0442217E-02f,  5.8017287E-02f,  5.4876715E-02f,  5.1096357E-02f,  4.6766736E-02f,
			 4.1990340E-02f,  3.6878660E-02f,  3.1548947E-02f,  2.6120847E-02f,  2.0713050E-02f,
			 1.5439978E-02f,  1.0408708E-02f,  5.7161560E-03f,  1.4466428E-03f, -2.3301010E-03f,
			-5.5604307E-03f, -8.2077520E-03f, -1.0252935E-02f, -1.1694172E-02f, -1.2546307E-02f,
			-1.2839682E-02f, -1.2618513E-02f, -1.1938923E-02f, -1.0866655E-02f, -9.4745810E-03f,
			-7.8400850E-03f, -6.0424150E-03f, -4.1600955E-03f, -2.2684764E-03f, -4.3750633E-04f,
			 1.2702105E-03f,  2.8010183E-03f,  4.1114334E-03f,  5.1689623E-03f,  5.9525070E-03f,
			 6.4523570E-03f,  6.6697937E-03f,  6.6163350E-03f,  6.3126665E-03f,  5.7873097E-03f,
			 5.0750920E-03f,  4.2154794E-03f,  3.2508394E-03f,  2.2247015E-03f,  1.1800781E-03f,
			 1.5790183E-04f, -8.0436650E-04f, -1.6739221E-03f, -2.4235535E-03f, -3.0323213E-03f,
			-3.4859560E-03f, -3.7769870E-03f, -3.9046060E-03f, -3.8742844E-03f, -3.6971810E-03f,
			-3.3893632E-03f, -2.9708930E-03f, -2.4648106E-03f, -1.8960707E-03f, -1.2904633E-03f,
			-6.7357277E-04f, -6.9806490E-05f,  4.9847420E-04f,  1.0116866E-03f,  1.4536119E-03f,
			 1.8118083E-03f,  2.0778582E-03f,  2.2474367E-03f,  2.3202244E-03f,  2.2996606E-03f,
			 2.1925734E-03f,  2.0086945E-03f,  1.7600956E-03f,  1.4605654E-03f,  1.1249614E-03f,
			 7.6856127E-04f,  4.0643773E-04f,  5.2885000E-05f, -2.7908914E-04f, -5.7818580E-04f,
			-8.3514216E-04f, -1.0429578E-03f, -1.1970141E-03f, -1.2950947E-03f, -1.3373058E-03f,
			-1.3259134E-03f, -1.2651035E-03f, -1.1606850E-03f, -1.0197461E-03f, -8.5028770E-04f,
			-6.6084234E-04f, -4.6010222E-04f, -2.5656604E-04f, -5.8218760E-05f,  1.2774422E-04f,
			 2.9514087E-04f,  4.3897223E-04f,  5.5552720E-04f,  6.4243475E-04f,  6.9865160E-04f,
			 7.2440493E-04f,  7.2108190E-04f,  6.9108770E-04f,  6.3766840E-04f,  5.6471830E-04f,
			 4.7657390E-04f,  3.7780814E-04f,  2.7303040E-04f,  1.6670363E-04f,  6.2978100E-05f,
			-3.4442208E-05f, -1.2241208E-04f, -1.9841745E-04f, -2.6062306E-04f, -3.0788468E-04f,
			-3.3973387E-04f, -3.5633714E-04f, -3.5843274E-04f, -3.4724947E-04f, -3.2441528E-04f,
			-2.9185400E-04f, -2.5168544E-04f, -2.0612002E-04f, -1.5736613E-04f, -1.0754202E-04f,
			-5.8600854E-05f, -1.2270833E-05f,  2.9990555E-05f,  6.7028600E-05f,  9.8002840E-05f,
			 1.2239147E-04f,  1.3997608E-04f,  1.5081983E-04f,  1.5523465E-04f,  1.5374226E-04f,
			 1.4703008E-04f,  1.3590763E-04f,  1.2125778E-04f,  1.0399711E-04f,  8.5033345E-05f,
			 6.5231320E-05f,  4.5384262E-05f,  2.6191416E-05f,  8.2393670E-06f, -8.0033240E-06f,
			-2.2193317E-05f, -3.4108438E-05f, -4.3641034E-05f, -5.0786104E-05f, -5.5630520E-05f,
			-5.8333090E-05f, -5.9111440E-05f, -5.8222635E-05f, -5.5949662E-05f, -5.2580846E-05f,
			-4.8405830E-05f, -4.3691987E-05f, -3.8692340E-05f, -3.3614364E-05f, -2.8655282E-05f,
			-2.3937910E-05f, -1.9605923E-05f, -1.5679607E-05f, -1.2287352E-05f, -9.3106820E-06f,
			-6.9489247E-06f, -4.8492907E-06f, -3.4822415E-06f, -1.9989190E-06f, -1.5972571E-06f,
			-7.0362450E-07f
		};
		
		
// ------------------------------------------------------------------------------------
        // FUNCTION
        // VERSION     1.1
        // DESCRIBE    
        //
        // Constructor
        // IN       eOutputSampling : The output sampling frequency
        // OUT      NA
        // 
        // ------------------------------------------------------------------------------------
		public SignalResamplingClass(SignalResamplingClass.TeOutputSampling eOutputSampling)
		{
			// The mode fixes the output block size and the history length for the life of the
			// instance; any value other than OutputSampling_48000Hz takes the 22400-sample path.
			m_eOutputSampling = eOutputSampling;
			if(m_eOutputSampling == SignalResamplingClass.TeOutputSampling.OutputSampling_48000Hz)
			{
				OUTPUT_BLOCK_SIZE = OUTPUT_48000Hz_BLOCK_SIZE;
				m_iSizeInterpolationFilter = INTERPOLATION15_FILTER_SIZE;
			}
			else
			{
				OUTPUT_BLOCK_SIZE = OUTPUT_44800Hz_BLOCK_SIZE;
				m_iSizeInterpolationFilter = INTERPOLATION14_FILTER_SIZE;
			}
		
			// Sized so the whole new block fits right after the history: 346 + 25600 = 25946 or
			// 326 + 25600 = 25926 entries.
			m_iSizeInterpolationBuffer = m_iSizeInterpolationFilter + INPUT_BLOCK_SIZE;
			// Starts zeroed, so the interpolation of the first block reads a silent history.
			m_fInterpolationBuffer = new Single[m_iSizeInterpolationBuffer];
// ==================================================================
// Coefs calculés avec :
// FreqEchNormalisée = 2*24000/48000 = 1
// attfs = 60 dB
// attdb = 0.3 dB
// ==> [num,den] = ellip(1,attdb,attfs,FreqEchNormalisée/2);
			m_filtLowPass = new FilterCoefficients(3.2255715E-01f, 6.4511430E-01f, 3.2255715E-01f, 1.0000000E+00f, 1.1626512E-01f, 1.7396347E-01f);			
// ==================================================================
			m_fLowPassDelay = new Single[2];

		}
		
// ------------------------------------------------------------------------------------
        // FUNCTION      SignalResampling
        // DATE          
        // AUTHOR        
        // VERSION       
        // DESCRIBE      Resample the signal
        //
        // ASSUMPTIONS   
        // IN            InputBlock[INPUT_BLOCK_SIZE]                   : 
        // OUT           OutputBlock[OUTPUT_BLOCK_SIZE]                 :
        // ------------------------------------------------------------------------------------		
		public Single[] SignalResampling(Single[] InputBlock)
		{
			// InputBlock must hold exactly INPUT_BLOCK_SIZE samples. With fewer, the biquad reads
			// past the end of the array; with more, the copy into m_fInterpolationBuffer overflows
			// its tail.
			Single[] OutputBlock = new Single[OUTPUT_BLOCK_SIZE];
				
			// Scratch target for the biquad; its contents are copied back over InputBlock, so the
			// caller's array ends up holding the low-passed samples.
			Single[] fInputBlock = new Single[INPUT_BLOCK_SIZE];

			// The low-pass runs on the raw block before any interpolation, and m_fLowPassDelay
			// carries its state into the next call.
			DSPF_sp_biquad(InputBlock, m_filtLowPass, m_fLowPassDelay, fInputBlock, INPUT_BLOCK_SIZE);

			fInputBlock.CopyTo(InputBlock, 0);
			// The new block goes behind the saved history, so reading from buffer index 0 starts
			// inside the previous block's tail.
			InputBlock.CopyTo(m_fInterpolationBuffer, m_iSizeInterpolationFilter);
			if (m_eOutputSampling == SignalResamplingClass.TeOutputSampling.OutputSampling_48000Hz)
			{
				// Position restarts at 0 and phase at 1 on every call. This continues the stream
				// exactly: 24000 outputs are 1600 cycles of 15, which advance the position by
				// 25600 to where the saved history begins and bring the phase back to 1.
				int iInputBlockIndex = 0;
				int iInterpolationBlockIndex = 1;
				
				// Each pass makes one output from buffer position iInputBlockIndex and phase
				// iInterpolationBlockIndex (1..15).
				for (int howFarWeCanGo = 0; howFarWeCanGo < OUTPUT_BLOCK_SIZE; howFarWeCanGo++)
				{
					//first interpolation
					OutputBlock[howFarWeCanGo] = Interpolate15(m_fInterpolationBuffer, 
					                                           INPUT_BLOCK_SIZE + INTERPOLATION15_FILTER_SIZE,
					                                           iInputBlockIndex,
					                                           iInterpolationBlockIndex);
					//second and third interpolation
					iInterpolationBlockIndex += 16;
					// Adding 16 and removing 15 up to twice moves 16/15 of an input per output.
					// Trace: phase 1 → 17 → 2 with position +1; phase 15 → 31 → 16 → 1 with
					// position +2. Every 15 outputs therefore advance 16 inputs.
					if (iInterpolationBlockIndex > 15)
					{
						iInputBlockIndex++;
						iInterpolationBlockIndex -= 15;
					}
					// Reached only from phase 15; without it the phase would become 16, and
					// Interpolate15 would compute a start index of −1.
					if (iInterpolationBlockIndex > 15)
					{
						iInputBlockIndex++;
						iInterpolationBlockIndex -= 15;
					}
				}
				//we have to save the rest of the input buffer for the next input block
				for(int iIndex = 0; iIndex < INTERPOLATION15_FILTER_SIZE; iIndex++)
				{
					// Saves the block's last 346 filtered samples as the next history. They were
					// at buffer positions 25600..25945, which is exactly where the next call's
					// position 0 continues.
					m_fInterpolationBuffer[iIndex] = InputBlock[(INPUT_BLOCK_SIZE - INTERPOLATION15_FILTER_SIZE)+iIndex];
				}
			}
			else
			{
				// Same scheme for 7/8: the phase still steps by 16, but it wraps at 14.
				int iInputBlockIndex = 0;
				int iInterpolationBlockIndex = 1;
				
				for (int howFarWeCanGo = 0; howFarWeCanGo < OUTPUT_BLOCK_SIZE; howFarWeCanGo++)
				{
					//first interpolation
					OutputBlock[howFarWeCanGo] = Interpolate14(m_fInterpolationBuffer, 
					                                           INPUT_BLOCK_SIZE + INTERPOLATION14_FILTER_SIZE, 
					                                           iInputBlockIndex,
					                                           iInterpolationBlockIndex);
					//second and third interpolation
					iInterpolationBlockIndex += 16;
					// Starting from phase 1, adding 16 and removing 14 gives 3, 5, …, 13, then 13
					// → 29 → 15 → 1 with position +2. So only odd phases occur, every 7 outputs
					// advance 8 inputs, and 22400 outputs advance 25600 and end back at phase 1.
					if (iInterpolationBlockIndex > 14)
					{
						iInputBlockIndex++;
						iInterpolationBlockIndex -= 14;
					}
					// Reached only from phase 13; it keeps the phase within 1..14, so
					// Interpolate14's start index stays between 0 and 12.
					if (iInterpolationBlockIndex > 14)
					{
						iInputBlockIndex++;
						iInterpolationBlockIndex -= 14;
					}
				}
				//we have to save the rest of the input buffer for the next input block
				for(int iIndex = 0; iIndex < INTERPOLATION14_FILTER_SIZE; iIndex++)
				{
					// The last 326 filtered samples become the next history, matching buffer
					// positions 25600..25925 where the next call's position 0 starts.
					m_fInterpolationBuffer[iIndex] = InputBlock[(INPUT_BLOCK_SIZE - INTERPOLATION14_FILTER_SIZE)+iIndex];
				}			
				
			}			
			
			// A new array on each call; between calls the instance keeps only the history and the
			// biquad state.
			return OutputBlock;
		}
            
        // ------------------------------------------------------------------------------------
        // FUNCTION      Interpolate15
        // DATE          
        // AUTHOR        
        // VERSION       
        // DESCRIBE      Interpolation method wich multiply by 15
        //
        // ------------------------------------------------------------------------------------          
		public Single Interpolate15(Single[] signal, int size, 
		                  int i, int d)
		{
			// Polyphase dot product: sums coefficient[15 − d + 15k]·signal[i + k] for k = 0..22,
			// then multiplies by 15. Example: i = 100, d = 2 reads signal[100..122] against
			// indices 13, 28, …, 343.
			Single result = 0.0f;
			// Phase d selects start index 15 − d, so phases 1..15 use start indices 14..0; a d
			// outside 1..15 moves the index outside the table.
			int idx = 16 - d - 1;
			int max = signal.Length;
			for (int k = 0; k < 23; k++)
			{
				if ((i+k) > max) break;
				result += m_fInterpolation15Coefficient[idx]*signal[i + k];
				idx+=15;
			}
			// Scales the sum by the interpolation factor, since each output uses only one of the
			// 15 coefficient phases.
			result*=15;
			return result;

		}	
		
        // ------------------------------------------------------------------------------------
        // FUNCTION      Interpolate14
        // DATE          
        // AUTHOR        
        // VERSION       
        // DESCRIBE      Interpolation method wich multiply by 14
        //
        // ------------------------------------------------------------------------------------          
		public Single Interpolate14(Single[] signal, int size, 
		                  int i, int d)
		{
			// Same scheme with 14 phases: start index 13 − d, stride 14, 23 products and a gain of
			// 14. SignalResampling passes only odd d from 1 to 13, so the start indices are 12,
			// 10, …, 0 and the highest index read is 12 + 22·14 = 320.
			Single result = 0.0f;
			int idx = 15 - d - 1;
			int max = signal.Length;
			for (int k = 0; k < 23; k++)
			{
				if ((i+k) > max) break;
				result += m_fInterpolation14Coefficient[idx]*signal[i + k];
				idx+=14;
			}
			result*=14;
			return result;

		}
        // ------------------------------------------------------------------------------------
        // FUNCTION      DSPF_sp_biquad
        // DATE          
        // AUTHOR        
        // VERSION       
        // DESCRIBE      Biquad filter
        //
        // ASSUMPTIONS   
        // IN            x           : array of input samples
        //               rFilterCoefficients : Filter coefficients for this stage
        //               delay		 : Should always contain 2 memory locations
        //               n           : No of smaple points
        // OUT           y           : array of output values of size n
        //
        // ------------------------------------------------------------------------------------			
		private void DSPF_sp_biquad(Single[] x, SignalResamplingClass.FilterCoefficients rFilterCoefficients, Single[] delay, Single[] y, int n)
		 {
			// The first two outputs come from the carried state: y[0] = b0·x[0] + delay[0], and
			// y[1] adds b0·x[1] + b1·x[0] − a1·y[0] to delay[1]. Requires n ≥ 2, with x and y
			// holding at least n values.
			y[0] = rFilterCoefficients.b0 * x[0] + delay[0];
			y[1] = rFilterCoefficients.b0 * x[1] + delay[1] + rFilterCoefficients.b1 * x[0] - rFilterCoefficients.a1 * y[0];
			// Seeds the last two inputs and outputs so the loop can switch to the direct
			// recurrence from i = 2.
			float x2 = x[0];
			float x1 = x[1];
			float y2 = y[0];
			float y1 = y[1];
			float x0, t0, t1, t2, t3, t4;

			// y[i] = b0·x[i] + b1·x[i−1] + b2·x[i−2] − a1·y[i−1] − a2·y[i−2], with x1/x2 and y1/y2
			// shifted after each use.
			for (int i = 2; i < n; i++)
			{
	            x0  = x[i];
	 			t0 = rFilterCoefficients.b0 * x0;
	 			t1 = rFilterCoefficients.b1 * x1;
	 			t2 = rFilterCoefficients.b2 * x2;
				x2= x1;
				x1 =x0;

	 			t3 = rFilterCoefficients.a1 * y1;
	 			t4 = rFilterCoefficients.a2 * y2;
				y2 = y1;
	 		    y1 = t2 + t1 + t0 - t4 - t3;
				y[i] = y1;
			}
			
			// Folds the last two inputs and outputs into two state values, so the next block's
			// first outputs match a continuous stream. delay[0] supplies every term of the next
			// y[0] except b0·x[0], and delay[1] holds the b2·x[n−1] − a2·y[n−1] part that the next
			// y[1] still needs.
			delay[0] = rFilterCoefficients.b1 * x1 + rFilterCoefficients.b2 * x2 - rFilterCoefficients.a1 * y1 - rFilterCoefficients.a2 * y2;
			delay[1] = rFilterCoefficients.b2 * x1  - rFilterCoefficients.a2 * y1;

        }	
#endregion

		
#region	public		
        // ------------------------------------------------------------------------------------
        // ENUM         TeOutputSampling
        // DESCRIBE		Values for the output sampling
        //
        // ------------------------------------------------------------------------------------               
		public enum TeOutputSampling
		{
			/// <summary>
			/// Selects the 15/16 path with 24000-sample output blocks.
			/// </summary>
			OutputSampling_48000Hz,
			/// <summary>
			/// Selects the 7/8 path with 22400-sample output blocks.
			/// </summary>
			OutputSampling_44800Hz
		};
       
        // ------------------------------------------------------------------------------------
        // NESTED CLASS FilterCoefficients
        // DESCRIBE     Filter coefficients for this stage
        //
        // ------------------------------------------------------------------------------------         
		public class FilterCoefficients
		{
				/// <summary>
				/// Numerator coefficients applied to the current input and the two previous inputs.
				/// </summary>
				public float b0, b1, b2;
				/// <summary>
				/// a1 and a2 weight the previous two outputs and are subtracted in DSPF_sp_biquad.
				/// </summary>
				public float a0, a1, a2;

				public FilterCoefficients(float b0, float b1, float b2, float a0, float a1, float a2)
				{
					this.b0 = b0;
					this.b1 = b1;
					this.b2 = b2;
					this.a0 = a0;
					this.a1 = a1;
					this.a2 = a2;
				}
		};
#endregion
	}
}
