/*
 * Maps each Lab pixel to a single bin index. L is quantized over 0..100 into colnum1 levels, and a
 * and b are shifted by 127 and quantized over 254 into colnum2 and colnum3 levels; with 10, 3, 3
 * the index runs 0..89.
 */
using System;


namespace CSSP
{
    public class ColorQuantization
    {
        public static void cLab(double[,,] Lab, out int[,] img, int colnum1, int colnum2, int colnum3, int wid, int hei)
        {
            img = new int[wid, hei];
            int one = 0, two = 0, three = 0;
            for (int x = 0; x < wid; ++x)
            {
                for (int y = 0; y < hei; ++y)
                {
                    // Convert.ToInt32 rounds to nearest, with halves to even: L = 55 gives 5.5 ->
                    // 6, a = 0 gives 1.5 -> 2 and b = -127 gives 0, so the index is 9 * 6 + 3 * 2
                    // + 0 = 60.
                    one = Convert.ToInt32(Lab[0, x, y] * colnum1 / 100);
                    if (one >= colnum1 - 1)
                        one = colnum1 - 1;
                    if (one < 0)
                        one = 0;
                    two = Convert.ToInt32((Lab[1, x, y] + 127) * colnum2 / 254);
                    if (two >= colnum2 - 1)
                        two = colnum2 - 1;
                    if (two < 0)
                        two = 0;
                    three = Convert.ToInt32((Lab[2, x, y] + 127) * colnum3 / 254);
                    if (three >= colnum3 - 1)
                        three = colnum3 - 1;
                    if (three < 0)
                        three = 0;

                    img[x, y] = colnum3 * colnum2 * one + colnum3 * two + three;
                }
            }
        }
    }
}
