using System;
using LibTraitementsCMS;
using Xunit;

namespace BearingChecker.Tests
{
    public class LibTraitementsCMSTests
    {
        // A sine of peak amplitude pAmplitude (g) at pFrequency, sample pStart onwards, at 51200 Hz.
        internal static float[] Sine(double pFrequency, double pAmplitude, int pLength, int pStart = 0)
        {
            var samples = new float[pLength];
            for (int i = 0; i < pLength; i++)
            {
                samples[i] = (float)(pAmplitude * Math.Sin(2 * Math.PI * pFrequency * (pStart + i) / 51200.0));
            }
            return samples;
        }

        [Fact]
        public void SignalFFT_PeaksAtTheToneBinWithItsRmsVelocity()
        {
            // 100 Hz sits exactly on bin 160 (0.625 Hz bins); the Hann window keeps the mean
            // amplitude, so the bin holds the RMS acceleration A / sqrt(2), divided by 2 pi f and
            // turned into mm/s. The last averaged frame runs past the 512000 samples that
            // Measurement hands over and is partly zero, which lowers the average a little.
            var spectrum = new SignalFFT().SignalFFTSpectrum(Sine(100, 1.0, 512000));

            int peak = 0;
            for (int i = 0; i < spectrum.Length; i++)
            {
                if (spectrum[i] > spectrum[peak]) peak = i;
            }
            Assert.Equal(SignalFFT.SIZE_SPECTRUM, spectrum.Length);
            Assert.Equal(160, peak);
            double expected = 1.0 / Math.Sqrt(2) * 9810 / (2 * Math.PI * 100);
            Assert.InRange(spectrum[peak], expected * 0.97, expected * 1.01);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void TraitementsCMS_ReportsThePhysicsOfASineOnceStabilized(bool pTwoHertzBand)
        {
            const double amplitude = 0.5, frequency = 80;
            var cms = new TraitementsCMS();
            cms.Initialize(1.0);

            for (int block = 0; block < 6; block++)
            {
                var samples = Sine(frequency, amplitude, TraitementsCMS.SIZE_INPUT_SIGNAL_BLOCK, block * TraitementsCMS.SIZE_INPUT_SIGNAL_BLOCK);
                bool accReady = false, velReady = false, disReady = false;
                float acc = pTwoHertzBand ? cms.Acceleration2Hz(samples, ref accReady) : cms.Acceleration10Hz(samples, ref accReady);
                float vel = pTwoHertzBand ? cms.Velocity2_1000Hz(samples, ref velReady) : cms.Velocity10_1000Hz(samples, ref velReady);
                float dis = pTwoHertzBand ? cms.Displacement2_1000Hz(samples, ref disReady) : cms.Displacement10_1000Hz(samples, ref disReady);

                if (block < 4)
                {
                    Assert.False(accReady || velReady || disReady);
                    Assert.Equal(0f, acc + vel + dis);
                    continue;
                }
                Assert.True(accReady && velReady && disReady);
                double omega = 2 * Math.PI * frequency;
                // RMS acceleration in g, RMS velocity in mm/s, peak-to-peak displacement in microns
                Assert.InRange(acc, amplitude / Math.Sqrt(2) * 0.98, amplitude / Math.Sqrt(2) * 1.02);
                double velocity = amplitude / Math.Sqrt(2) * 9810 / omega;
                Assert.InRange(vel, velocity * 0.98, velocity * 1.02);
                double displacement = 2 * amplitude * 9.81e6 / (omega * omega);
                Assert.InRange(dis, displacement * 0.98, displacement * 1.02);
            }
        }

        [Theory]
        [InlineData(BearingFactor.BearingFactorType.BearingFactorStd)]
        [InlineData(BearingFactor.BearingFactorType.BearingFactorEDF)]
        public void BearingFactor_ScoresImpactsAboveASineOfTheSameRms(BearingFactor.BearingFactorType pType)
        {
            // Impacts: 4 samples of 4 g every 512 samples (100 per second), RMS 4 * sqrt(4 / 512)
            double rms = 4 * Math.Sqrt(4.0 / 512);
            var sineFactor = new BearingFactor(pType, 0.1f);
            var impactFactor = new BearingFactor(pType, 0.1f);
            sineFactor.Initialize();
            impactFactor.Initialize();

            float sineScore = 0, impactScore = 0;
            for (int block = 0; block < 4; block++)
            {
                var impacts = new float[BearingFactor.MAX_SIZE_INPUT_SIGNAL];
                for (int i = 0; i < impacts.Length; i++)
                {
                    impacts[i] = (i % 512) < 4 ? 4f : 0f;
                }
                sineScore = sineFactor.BearingFactorProcess(Sine(100, rms * Math.Sqrt(2), impacts.Length, block * impacts.Length));
                impactScore = impactFactor.BearingFactorProcess(impacts);
            }
            Assert.True(impactScore > 1f);
            Assert.True(impactScore > 10 * sineScore);
        }
    }
}
