/*
 * Checks the model's building blocks one at a time on tiny hand-built images: the CDH histograms
 * and their distance, the Lab and HSV conversions, Lab bin quantization, the coordinate transforms
 * and edge orientations. Most cases use a 1x1 image so each expected value can be worked out by
 * hand.
 */
using System;
using CSSP;
using Xunit;

namespace CSSP.Tests
{
    public class PartsTests
    {
        /// <summary>
        /// Builds a 1x1 image holding the three channel values at [c, 0, 0], the channel-first
        /// layout that the conversions take.
        /// </summary>
        static double[,,] Pixel(double c0, double c1, double c2)
        {
            double[,,] image = new double[3, 1, 1];
            image[0, 0, 0] = c0;
            image[1, 0, 0] = c1;
            image[2, 0, 0] = c2;
            return image;
        }

        [Fact]
        public void CDH_HasBinsPerSuperpixel_DistanceIsZeroToItselfSymmetricAndPositive()
        {
            const int wid = 12, hei = 8;
            // The fixed seed makes the noise, and so the histograms, the same on every run.
            Random random = new Random(3);
            int[,,] RGB = new int[3, wid, hei];
            int[] klabels = new int[wid * hei];
            for (int x = 0; x < wid; ++x)
                for (int y = 0; y < hei; ++y)
                {
                    // Left half greenish, right half reddish, both noisy; one label per half.
                    klabels[y * wid + x] = x < wid / 2 ? 0 : 1;
                    // Next(-30, 31) adds noise from -30 to 30, so the channels stay within 30..230
                    // and never leave 0..255.
                    int[] pixel = x < wid / 2 ? new[] { 60, 150, 60 } : new[] { 200, 50, 50 };
                    for (int c = 0; c < 3; ++c)
                        RGB[c, x, y] = pixel[c] + random.Next(-30, 31);
                }
            // Passes 2 as the superpixel count to match labels 0 and 1, and expects one histogram
            // per label.
            CSSP_model.CDH(RGB, wid, hei, 2, klabels, out double[][] feature);
            Assert.Equal(2, feature.Length);
            Assert.All(feature, histogram => Assert.Equal(108, histogram.Length));
            Assert.Equal(0, CSSP_model.Distance_CDH(feature[0], feature[0]));
            double distance = CSSP_model.Distance_CDH(feature[0], feature[1]);
            Assert.True(distance > 0);
            // Twelve decimal places allow for rounding differences when the sum runs in the other
            // order.
            Assert.Equal(distance, CSSP_model.Distance_CDH(feature[1], feature[0]), 12);
            // Flat superpixels have all-zero histograms; two of them are 0 apart, not 0/0.
            Assert.Equal(0, CSSP_model.Distance_CDH(new double[108], new double[108]));
        }

        [Fact]
        public void RGB2Lab_WhiteDarkAndYellow_OverloadsAgree()
        {
            ColorSpace.RGB2Lab(Pixel(255, 255, 255), 1, 1, out double[,,] white);
            Assert.Equal(100, white[0, 0, 0], 6);
            Assert.Equal(0, white[1, 0, 0], 6);
            Assert.Equal(0, white[2, 0, 0], 6);

            // Dark red: L is about 7.5, so it is raised to 20 and a, about 27, shrinks by
            // e^((7.5-20)/5) to about 2.2.
            ColorSpace.RGB2Lab(Pixel(10, 0, 0), 1, 1, out double[,,] dark);
            Assert.Equal(20, dark[0, 0, 0]);
            Assert.InRange(dark[1, 0, 0], 2, 2.5);

            ColorSpace.RGB2Lab(Pixel(255, 255, 0), 1, 1, out double[,,] yellow);
            Assert.Equal(70, yellow[2, 0, 0]);

            // Both arrays hold the same two pixels, (12, 34, 250) and (200, 90, 5), laid out as
            // [c, x, y] with width 2 and height 1, so the int and double overloads must give the
            // same Lab values.
            int[,,] RGB = { { { 12 }, { 200 } }, { { 34 }, { 90 } }, { { 250 }, { 5 } } };
            double[,,] RGBd = { { { 12 }, { 200 } }, { { 34 }, { 90 } }, { { 250 }, { 5 } } };
            ColorSpace.RGB2Lab(RGB, 2, 1, out double[,,] fromInt);
            ColorSpace.RGB2Lab(RGBd, 2, 1, out double[,,] fromDouble);
            Assert.Equal(fromDouble, fromInt);
        }

        [Fact]
        public void RGB2HSV_BlueGreyAndBlack()
        {
            ColorSpace.RGB2HSV(Pixel(0, 0, 255), 1, 1, out double[,,] blue);
            // Pure blue comes out as hue 240 with saturation and value both 1, so value is on a
            // 0..1 scale even though the input channels are 0..255.
            Assert.Equal(new double[] { 240, 1, 1 }, new[] { blue[0, 0, 0], blue[1, 0, 0], blue[2, 0, 0] });
            ColorSpace.RGB2HSV(Pixel(128, 128, 128), 1, 1, out double[,,] grey);
            Assert.Equal(0, grey[1, 0, 0]);
            // Black has every channel at zero, and its saturation is expected to be 0.
            ColorSpace.RGB2HSV(Pixel(0, 0, 0), 1, 1, out double[,,] black);
            Assert.Equal(0, black[1, 0, 0]);
        }

        [Fact]
        public void CLab_MixedRadixIndex_ClampsOutOfRange()
        {
            // L 40, a -10, b 127 give one=4, two=1, three=2: 9*4+3*1+2 = 41.
            ColorQuantization.cLab(Pixel(40, -10, 127), out int[,] bin, 10, 3, 3, 1, 1);
            Assert.Equal(41, bin[0, 0]);
            ColorQuantization.cLab(Pixel(150, -300, -300), out int[,] high, 10, 3, 3, 1, 1);
            // 81 = 9*9 + 3*0 + 0: L 150 is above range and lands in the top bin 9, while a and b
            // at -300 land in bin 0.
            Assert.Equal(81, high[0, 0]);
            ColorQuantization.cLab(Pixel(-20, 300, 300), out int[,] low, 10, 3, 3, 1, 1);
            // 8 = 9*0 + 3*2 + 2: L -20 lands in bin 0, while a and b at 300 land in the top bin 2.
            Assert.Equal(8, low[0, 0]);
        }

        [Fact]
        public void CoordinateTransformation_CylinderAndLabShift()
        {
            // An angle of pi/2 and a radius of 2 give (2cos, 2sin) = (0, 2), with the third
            // channel passed through; cos(pi/2) is not exactly 0 in double precision, hence the
            // tolerance.
            coordinate_transformation.cylinder2Cartesian(Pixel(Math.PI / 2, 2, 7), 1, 1, out double[,,] cartesian);
            Assert.Equal(0, cartesian[0, 0, 0], 12);
            Assert.Equal(2, cartesian[1, 0, 0], 12);
            Assert.Equal(7, cartesian[2, 0, 0]);

            coordinate_transformation.LAB2Lab(Pixel(50, -130, 200), out double[,,] shifted, 1, 1);
            // L is kept while a and b are shifted by 127 (-27 to 100, 10 to 137); the out-of-range
            // sums -3 and 327 come out as 0 and 253.
            Assert.Equal(new double[] { 50, 0, 253 }, new[] { shifted[0, 0, 0], shifted[1, 0, 0], shifted[2, 0, 0] });
            coordinate_transformation.LAB2Lab(Pixel(50, -27, 10), out double[,,] inRange, 1, 1);
            Assert.Equal(new double[] { 100, 137 }, new[] { inRange[1, 0, 0], inRange[2, 0, 0] });
        }

        [Fact]
        public void Edge_StepGivesOneOrientation_BordersZero_UnknownColorspaceIsFlat()
        {
            const int wid = 8, hei = 6;
            double[,,] Lab = new double[3, wid, hei];
            for (int x = 0; x < wid; ++x)
                for (int y = 0; y < hei; ++y)
                    Lab[0, x, y] = x < wid / 2 ? 20 : 80;
            // L jumps from 20 to 80 between columns 3 and 4, giving one vertical step edge.
            edge.maxgrad_and_mingrad_ori(Lab, "LAB", out int[,] ori, 18, wid, hei);
            int along = ori[wid / 2, 1];
            Assert.NotEqual(0, along);
            for (int x = 0; x < wid; ++x)
                for (int y = 0; y < hei; ++y)
                {
                    // The one-pixel border must stay 0, while both columns beside the step share
                    // the orientation read at (4, 1).
                    bool border = x == 0 || y == 0 || x == wid - 1 || y == hei - 1;
                    if (border) Assert.Equal(0, ori[x, y]);
                    else if (x == wid / 2 - 1 || x == wid / 2) Assert.Equal(along, ori[x, y]);
                }

            // An unrecognised colour-space name gives the same orientations as an image with no
            // gradient at all.
            edge.maxgrad_and_mingrad_ori(Lab, "XYZ", out int[,] unknown, 18, wid, hei);
            edge.maxgrad_and_mingrad_ori(new double[3, wid, hei], "LAB", out int[,] flat, 18, wid, hei);
            Assert.Equal(flat, unknown);

            // Perpendicular steps lie 90 of the 360 degrees apart, num/4 bins, whichever of the
            // two gradients is the stronger one.
            double[,,] across = new double[3, wid, hei];
            for (int x = 0; x < wid; ++x)
                for (int y = 0; y < hei; ++y)
                    across[0, x, y] = y < hei / 2 ? 20 : 80;
            edge.maxgrad_and_mingrad_ori(Lab, "LAB", out int[,] stepInX, 36, wid, hei);
            edge.maxgrad_and_mingrad_ori(across, "LAB", out int[,] stepInY, 36, wid, hei);
            // Both readings are taken just past each step, at (4, 1) and (1, 3).
            Assert.Equal(9, Math.Abs(stepInX[wid / 2, 1] - stepInY[1, hei / 2]));
        }
    }
}
