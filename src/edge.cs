/*
 * Assigns each pixel an edge-orientation bin from a colour gradient. The three channels are first
 * remapped by coordinate_transformation according to colorspace, then get 3 x 3 Sobel derivatives
 * along both array axes. Their products form a 2 x 2 structure matrix whose dominant direction is
 * quantized into num bins.
 */
using System;
using System.Linq;



namespace CSSP
{
    public class edge
    {
        public static void maxgrad_and_mingrad_ori(double[,,] HSV, string colorspace, out int[,] ori, int num, int wid, int hei)
        {
            double[,,] HSV_changed = new double[3, wid, hei];
            // Any colorspace other than "HSV" or "LAB" leaves HSV_changed all zeros, so every
            // interior pixel gets the flat-region bin.
            if (colorspace == "HSV") coordinate_transformation.cylinder2Cartesian(HSV, wid, hei, out HSV_changed);
            if (colorspace == "LAB") coordinate_transformation.LAB2Lab(HSV, out HSV_changed, wid, hei);
            ori = new int[wid, hei];
            double huex, huey, val;
            huex = huey = val = 0;
            double Hx, Hy, SMx, SMy, Vx, Vy;
            Hx = Hy = SMx = SMy = Vx = Vy = 0;
            double maxangle;
            // Border pixels are skipped and keep bin 0.
            for (int x = 1; x <= wid - 2; ++x)
            {
                for (int y = 1; y <= hei - 2; ++y)
                {
                    // Hx, SMx and Vx differentiate along the second array index (row y + 1 minus
                    // row y - 1 with 1-2-1 weights); Hy, SMy and Vy differentiate along the first
                    // index.
                    Hx = HSV_changed[0, x - 1, y + 1] + 2 * HSV_changed[0, x, y + 1] + HSV_changed[0, x + 1, y + 1] -
                                (HSV_changed[0, x - 1, y - 1] + 2 * HSV_changed[0, x, y - 1] + HSV_changed[0, x + 1, y - 1]);
                    SMx = HSV_changed[1, x - 1, y + 1] + 2 * HSV_changed[1, x, y + 1] + HSV_changed[1, x + 1, y + 1] -
                                (HSV_changed[1, x - 1, y - 1] + 2 * HSV_changed[1, x, y - 1] + HSV_changed[1, x + 1, y - 1]);
                    Vx = HSV_changed[2, x - 1, y + 1] + 2 * HSV_changed[2, x, y + 1] + HSV_changed[2, x + 1, y + 1] -
                                (HSV_changed[2, x - 1, y - 1] + 2 * HSV_changed[2, x, y - 1] + HSV_changed[2, x + 1, y - 1]);
                    Hy = HSV_changed[0, x + 1, y - 1] + 2 * HSV_changed[0, x + 1, y] + HSV_changed[0, x + 1, y + 1] -
                                (HSV_changed[0, x - 1, y - 1] + 2 * HSV_changed[0, x - 1, y] + HSV_changed[0, x - 1, y + 1]);
                    SMy = HSV_changed[1, x + 1, y - 1] + 2 * HSV_changed[1, x + 1, y] + HSV_changed[1, x + 1, y + 1] -
                                (HSV_changed[1, x - 1, y - 1] + 2 * HSV_changed[1, x - 1, y] + HSV_changed[1, x - 1, y + 1]);
                    Vy = HSV_changed[2, x + 1, y - 1] + 2 * HSV_changed[2, x + 1, y] + HSV_changed[2, x + 1, y + 1] -
                                (HSV_changed[2, x - 1, y - 1] + 2 * HSV_changed[2, x - 1, y] + HSV_changed[2, x - 1, y + 1]);

                    huex = Hx * Hx + SMx * SMx + Vx * Vx;
                    huey = Hy * Hy + SMy * SMy + Vy * Vy;
                    val = Hx * Hy + SMx * SMy + Vx * Vy;
                    // Half the angle of the structure matrix, lying in [-pi/4, pi/4]; the 0.00001
                    // keeps the denominator non-zero when huex equals huey.
                    maxangle = Math.Round(Math.Atan(2 * val / (huex - huey + 0.00001)) / 2, 4);
                    double maxgrad = 0, mingrad = 0;
                    maxgrad = Math.Sqrt(0.5 * (huex + huey + (huex - huey) * Math.Cos(2 * maxangle) + 2 * val * Math.Sin(2 * maxangle)));
                    mingrad = Math.Sqrt(0.5 * (huex + huey + (huex - huey) * Math.Cos(2 * (maxangle + Math.PI / 2)) + 2 * val * Math.Sin(2 * (maxangle + Math.PI / 2))));
                    double orient = 0;
                    // Picks whichever of the angle and its perpendicular has the larger gradient,
                    // with ties going to maxangle. A flat patch gives 0 and 0, angle 0 and orient
                    // 90, which with num = 18 is 4.5, rounded to even as 4.
                    if (Math.Max(maxgrad, mingrad) == maxgrad)
                    {
                        orient = 90 + maxangle * 180 / Math.PI;
                        // orient spans 45..135 here and 135..225 in the other branch, so with num
                        // = 18 the bin falls between 2 and 11.
                        ori[x, y] = Convert.ToInt32(orient * num / 360);
                    }
                    else
                    {
                        orient = 90 + (maxangle + Math.PI / 2) * 180 / Math.PI;
                        ori[x, y] = Convert.ToInt32(orient * num / 360);
                    }
                    if (ori[x, y] >= num - 1) ori[x, y] = num - 1;
                }
            }
        }
    }
}
