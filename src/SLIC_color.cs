using System;



namespace CSSP
{
    public class SLIC_color
    {
        /// <summary>
        /// Lab values from ColorSpace.RGB2Lab, laid flat at index y*wid+x.
        /// </summary>
        public static void DoRGBtoLABConversion(int[,,] RGB, int wid, int hei, out double[] lvec, out double[] avec, out double[] bvec)
        {
            double[,,] Lab;
            ColorSpace.RGB2Lab(RGB, wid, hei, out Lab);
            lvec = new double[wid * hei];
            avec = new double[wid * hei];
            bvec = new double[wid * hei];
            for (int x = 0; x < wid; ++x)
            {
                for (int y = 0; y < hei; ++y)
                {
                    int ind = y * wid + x;
                    lvec[ind] = Lab[0, x, y];
                    avec[ind] = Lab[1, x, y];
                    bvec[ind] = Lab[2, x, y];
                }
            }
        }

        /// <summary>
        /// SLIC superpixels: about m_spcount centres seeded on a grid of step S, then 10 rounds of
        /// local k-means in Lab and position, each centre searching 2S x 2S around itself.
        /// klabels holds each pixel's label (0..numlabels-1) at index y*wid+x.
        /// </summary>
        public static void Segmentation(int[,,] RGB, int wid, int hei, int m_spcount, out int[] klabels, out int numlabels)
        {
            double[] lvec, avec, bvec;
            DoRGBtoLABConversion(RGB, wid, hei, out lvec, out avec, out bvec);
            double step = Math.Sqrt(wid * hei * 1.0 / m_spcount);
            // Compactness: weighs the spatial distance (in units of step) against the Lab distance.
            double compactness = 10;
            int iterations = 10;
            // Grid counts are rounded so that neighbouring seeds lie at most 2*step apart and every
            // pixel falls inside some centre's window in the first round.
            int xstrips = Math.Max(1, (int)Math.Round(wid / step));
            int ystrips = Math.Max(1, (int)Math.Round(hei / step));
            numlabels = xstrips * ystrips;
            double[] kl = new double[numlabels], ka = new double[numlabels], kb = new double[numlabels];
            double[] kx = new double[numlabels], ky = new double[numlabels];
            for (int j = 0; j < ystrips; ++j)
            {
                for (int i = 0; i < xstrips; ++i)
                {
                    int k = j * xstrips + i;
                    kx[k] = (i + 0.5) * wid / xstrips;
                    ky[k] = (j + 0.5) * hei / ystrips;
                    int ind = (int)ky[k] * wid + (int)kx[k];
                    kl[k] = lvec[ind];
                    ka[k] = avec[ind];
                    kb[k] = bvec[ind];
                }
            }
            klabels = new int[wid * hei];
            double[] distvec = new double[wid * hei];
            double spatialWeight = (compactness / step) * (compactness / step);
            for (int iter = 0; iter < iterations; ++iter)
            {
                for (int p = 0; p < wid * hei; ++p)
                {
                    distvec[p] = double.MaxValue;
                }
                for (int k = 0; k < numlabels; ++k)
                {
                    int x1 = Math.Max(0, (int)(kx[k] - step)), x2 = Math.Min(wid - 1, (int)(kx[k] + step));
                    int y1 = Math.Max(0, (int)(ky[k] - step)), y2 = Math.Min(hei - 1, (int)(ky[k] + step));
                    for (int y = y1; y <= y2; ++y)
                    {
                        for (int x = x1; x <= x2; ++x)
                        {
                            int ind = y * wid + x;
                            double dl = lvec[ind] - kl[k], da = avec[ind] - ka[k], db = bvec[ind] - kb[k];
                            double dx = x - kx[k], dy = y - ky[k];
                            double dist = dl * dl + da * da + db * db + (dx * dx + dy * dy) * spatialWeight;
                            if (dist < distvec[ind])
                            {
                                distvec[ind] = dist;
                                klabels[ind] = k;
                            }
                        }
                    }
                }
                // Each centre moves to the mean Lab value and position of its pixels; a centre
                // that claimed no pixel stays where it is.
                double[] sl = new double[numlabels], sa = new double[numlabels], sb = new double[numlabels];
                double[] sx = new double[numlabels], sy = new double[numlabels], count = new double[numlabels];
                for (int y = 0; y < hei; ++y)
                {
                    for (int x = 0; x < wid; ++x)
                    {
                        int ind = y * wid + x;
                        int k = klabels[ind];
                        sl[k] += lvec[ind];
                        sa[k] += avec[ind];
                        sb[k] += bvec[ind];
                        sx[k] += x;
                        sy[k] += y;
                        count[k]++;
                    }
                }
                for (int k = 0; k < numlabels; ++k)
                {
                    if (count[k] <= 0) continue;
                    kl[k] = sl[k] / count[k];
                    ka[k] = sa[k] / count[k];
                    kb[k] = sb[k] / count[k];
                    kx[k] = sx[k] / count[k];
                    ky[k] = sy[k] / count[k];
                }
            }
        }
    }
}
