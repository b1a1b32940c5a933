/*
 * Converts RGB images stored channel-first as [3, wid, hei] into a modified Lab and into HSV. Both
 * RGB2Lab overloads apply a linear RGB-to-XYZ matrix and the CIE Lab formulas, then fade chroma
 * near black and cap b. RGB2HSV yields hue in degrees and saturation and value in 0..1.
 */
using System;
using System.Linq;


namespace CSSP
{
    public class ColorSpace
    {
        /// <summary>
        /// Lowest L kept after conversion; darker pixels are raised to it.
        /// </summary>
        protected const double BLACK = 20.0;
        /// <summary>
        /// Upper cap on the b channel.
        /// </summary>
        protected const double YELLOW = 70;
        public static void RGB2Lab(double[,,] RGB, int wid, int hei, out double[,,] Lab)
        {
            Lab = new double[3, wid, hei];
            for (int x = 0; x < wid; ++x)
            {
                for (int y = 0; y < hei; ++y)
                {
                    double R = 0.412453 * RGB[0, x, y] + 0.35758 * RGB[1, x, y] + 0.180423 * RGB[2, x, y];
                    double G = 0.212671 * RGB[0, x, y] + 0.71516 * RGB[1, x, y] + 0.072169 * RGB[2, x, y];
                    double B = 0.019334 * RGB[0, x, y] + 0.119193 * RGB[1, x, y] + 0.950227 * RGB[2, x, y];

                    // Dividing each row by its coefficient sum times 255 makes RGB (255, 255, 255)
                    // give 1.0 in all three values, so white ends at L = 100 and a = b = 0.
                    R /= (0.412453 + 0.35758 + 0.180423) * 255;
                    G /= (0.212671 + 0.71516 + 0.072169) * 255;
                    B /= (0.019334 + 0.119193 + 0.950227) * 255;

                    double ftR, ftG, ftB;
                    // At or below 0.008856 the cube root is replaced by the linear segment 7.787 t
                    // + 16/116, and L by 903.3 t, following the CIE Lab low-light branch.
                    if (G > 0.008856)
                    {
                        ftG = Math.Pow(G, 1.0 / 3.0);
                        Lab[0, x, y] = (116.0 * ftG) - 16.0;
                    }
                    else
                    {
                        ftG = 7.787 * (G) + 16.0 / 116.0;
                        Lab[0, x, y] = 903.3 * (G);
                    }
                    if (R > 0.008856)
                    {
                        ftR = Math.Pow((R), 1.0 / 3.0);
                    }
                    else
                    {
                        ftR = 7.787 * (R) + 16.0 / 116.0;
                    }
                    if (B > 0.008856)
                    {
                        ftB = Math.Pow((B), 1.0 / 3.0);
                    }
                    else
                    {
                        ftB = 7.787 * (B) + 16.0 / 116.0;
                    }
                    Lab[1, x, y] = 500.0 * (ftR - ftG);
                    Lab[2, x, y] = 200.0 * (ftG - ftB);

                    // For dark pixels, a and b shrink by exp((L - 20) / 5) and L is raised to 20;
                    // L = 10 scales a and b by exp(-2), about 0.135. Output L therefore never
                    // falls below 20.
                    if (Lab[0, x, y] < BLACK)
                    {
                        Lab[1, x, y] *= Math.Exp((Lab[0, x, y] - BLACK) / 5);
                        Lab[2, x, y] *= Math.Exp((Lab[0, x, y] - BLACK) / 5);
                        Lab[0, x, y] = BLACK;
                    }
                    if (Lab[2, x, y] > YELLOW) Lab[2, x, y] = YELLOW;
                }
            }
        }
        /// <summary>
        /// Same steps as the double overload, for integer channels; a change to one overload has to
        /// be repeated in the other to keep them consistent.
        /// </summary>
        public static void RGB2Lab(int[,,] RGB, int wid, int hei, out double[,,] Lab)
        {
            Lab = new double[3, wid, hei];
            for (int x = 0; x < wid; ++x)
            {
                for (int y = 0; y < hei; ++y)
                {

                    double R = 0.412453 * RGB[0, x, y] + 0.35758 * RGB[1, x, y] + 0.180423 * RGB[2, x, y];
                    double G = 0.212671 * RGB[0, x, y] + 0.71516 * RGB[1, x, y] + 0.072169 * RGB[2, x, y];
                    double B = 0.019334 * RGB[0, x, y] + 0.119193 * RGB[1, x, y] + 0.950227 * RGB[2, x, y];

                    R /= (0.412453 + 0.35758 + 0.180423) * 255;
                    G /= (0.212671 + 0.71516 + 0.072169) * 255;
                    B /= (0.019334 + 0.119193 + 0.950227) * 255;

                    double ftR, ftG, ftB;
                    if (G > 0.008856)
                    {
                        ftG = Math.Pow(G, 1.0 / 3.0);
                        Lab[0, x, y] = (116.0 * ftG) - 16.0;
                    }
                    else
                    {
                        ftG = 7.787 * (G) + 16.0 / 116.0;
                        Lab[0, x, y] = 903.3 * (G);
                    }
                    if (R > 0.008856)
                    {
                        ftR = Math.Pow((R), 1.0 / 3.0);
                    }
                    else
                    {
                        ftR = 7.787 * (R) + 16.0 / 116.0;
                    }
                    if (B > 0.008856)
                    {
                        ftB = Math.Pow((B), 1.0 / 3.0);
                    }
                    else
                    {
                        ftB = 7.787 * (B) + 16.0 / 116.0;
                    }
                    Lab[1, x, y] = 500.0 * (ftR - ftG);
                    Lab[2, x, y] = 200.0 * (ftG - ftB);

                    if (Lab[0, x, y] < BLACK)
                    {
                        Lab[1, x, y] *= Math.Exp((Lab[0, x, y] - BLACK) / 5);
                        Lab[2, x, y] *= Math.Exp((Lab[0, x, y] - BLACK) / 5);
                        Lab[0, x, y] = BLACK;
                    }
                    if (Lab[2, x, y] > YELLOW) Lab[2, x, y] = YELLOW;
                }
            }
        }
        /// <summary>
        /// Hexcone conversion: V = max / 255, S = (max - min) / max, and hue from whichever channel
        /// is largest. For example, (255, 0, 0) gives d = 255, bc = gc = 1, t = 0 and hue 0, while
        /// (0, 255, 0) gives rc = bc = 1, t = 2 and hue 120.
        /// </summary>
        public static void RGB2HSV(double[,,] RGB, int wid, int hei, out double[,,] HSV)
        {
            HSV = new double[3, wid, hei];
            for (int x = 0; x < wid; ++x)
            {
                for (int y = 0; y < hei; ++y)
                {
                    double maxValue = 255.0;
                    // Max and min are taken on the channels rounded to integers.
                    int max = Math.Max(Convert.ToInt32(RGB[0, x, y]), Math.Max(Convert.ToInt32(RGB[1, x, y]), Convert.ToInt32(RGB[2, x, y])));
                    int min = Math.Min(Convert.ToInt32(RGB[0, x, y]), Math.Min(Convert.ToInt32(RGB[1, x, y]), Convert.ToInt32(RGB[2, x, y])));
                    int d = max - min;
                    HSV[2, x, y] = max / maxValue;
                    if (max > 0) HSV[1, x, y] = d * 1.0 / max;
                    else HSV[1, x, y] = 0.0;
                    // Grey pixels (d = 0) leave hue at the array's initial 0, so it stays 0 after
                    // the scaling below.
                    if (d > 0)
                    {
                        double rc = (max - RGB[0, x, y]) / d;
                        double gc = (max - RGB[1, x, y]) / d;
                        double bc = (max - RGB[2, x, y]) / d;
                        double t = 0.0;
                        if (RGB[0, x, y] == max)
                        {
                            t = bc - gc;
                        }
                        else if (RGB[1, x, y] == max)
                        {
                            t = rc - bc + 2;
                        }
                        else
                        {
                            t = gc - rc + 4;
                        }
                        // When red is largest, t can fall in (-1, 0); adding 6 keeps t in [0, 6),
                        // so hue lands in [0, 360).
                        if (t < 0) t += 6;
                        HSV[0, x, y] = t / 6;
                    }
                    HSV[0, x, y] *= 360.0;
                }
            }
        }
    }
}
