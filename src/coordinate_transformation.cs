/*
 * Two per-pixel channel transforms on [3, wid, hei] arrays, used before gradients are taken: a
 * polar-to-Cartesian mapping, and a shift of Lab a and b into a non-negative range.
 */
using System;



namespace CSSP
{
    public class coordinate_transformation
    {
        public static void cylinder2Cartesian(double[,,] arr, int wid, int hei, out double[,,] newdata)
        {
            newdata = new double[3, wid, hei];
            for (int x = 0; x < wid; ++x)
            {
                for (int y = 0; y < hei; ++y)
                {
                    // Channel 0 is the angle, which Math.Cos and Math.Sin treat as radians, and
                    // channel 1 is the radius; channel 2 is copied.
                    newdata[0, x, y] = arr[1, x, y] * Math.Cos(arr[0, x, y]);
                    newdata[1, x, y] = arr[1, x, y] * Math.Sin(arr[0, x, y]);
                    newdata[2, x, y] = arr[2, x, y];
                }
            }
        }
        public static void LAB2Lab(double[,,] arr, out double[,,] Lab, int wid, int hei)
        {
            Lab = new double[3, wid, hei];
            for (int i = 0; i < wid; i++)
                for (int j = 0; j < hei; j++)
                {
                    Lab[0, i, j] = arr[0, i, j];
                    // a and b move up by 127 and are clamped to 0..253, e.g. -130 becomes 0 and
                    // 130 becomes 253; L is copied unchanged.
                    Lab[1, i, j] = arr[1, i, j] + 127;
                    if (Lab[1, i, j] >= 254) Lab[1, i, j] = 253;
                    if (Lab[1, i, j] < 0) Lab[1, i, j] = 0;
                    Lab[2, i, j] = arr[2, i, j] + 127;
                    if (Lab[2, i, j] >= 254) Lab[2, i, j] = 253;
                    if (Lab[2, i, j] < 0) Lab[2, i, j] = 0;
                }
        }
    }
}
