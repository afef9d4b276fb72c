// Stand-in for the outside FFT library that SignalFFT calls (FFTLibrary.Complex.FFT).
// In-place radix-2 complex FFT of n = 2^m points; dir = +1 is the forward transform, divided by n.
using System;

namespace FFTLibrary
{
    public static class Complex
    {
        public static void FFT(int dir, int m, double[] x, double[] y)
        {
            int n = 1 << m;

            // Bit-reversal permutation
            for (int i = 1, j = 0; i < n; i++)
            {
                int bit = n >> 1;
                for (; (j & bit) != 0; bit >>= 1)
                {
                    j ^= bit;
                }
                j ^= bit;
                if (i < j)
                {
                    double t = x[i]; x[i] = x[j]; x[j] = t;
                    t = y[i]; y[i] = y[j]; y[j] = t;
                }
            }

            // Butterflies: the forward transform uses exp(-2 pi i k / len)
            for (int len = 2; len <= n; len <<= 1)
            {
                double angle = -dir * 2.0 * Math.PI / len;
                double wr = Math.Cos(angle), wi = Math.Sin(angle);
                for (int start = 0; start < n; start += len)
                {
                    double cr = 1.0, ci = 0.0;
                    for (int k = 0; k < len / 2; k++)
                    {
                        int a = start + k, b = a + len / 2;
                        double tr = x[b] * cr - y[b] * ci;
                        double ti = x[b] * ci + y[b] * cr;
                        x[b] = x[a] - tr; y[b] = y[a] - ti;
                        x[a] += tr; y[a] += ti;
                        double nr = cr * wr - ci * wi;
                        ci = cr * wi + ci * wr;
                        cr = nr;
                    }
                }
            }

            if (dir == 1)
            {
                for (int i = 0; i < n; i++)
                {
                    x[i] /= n;
                    y[i] /= n;
                }
            }
        }
    }
}
