/*
 * Runs the whole saliency model and its variants on a seeded synthetic image, a noisy red square
 * on a checkered grey ground, and checks that the square scores above its surroundings. It also
 * checks that SLIC_color.Segmentation follows the square's outline, that color_saliency gives each
 * superpixel a single score, and recomputes one uncontrolled score by hand from CDH and
 * Distance_CDH.
 */
using System;
using System.Linq;
using CSSP;
using Xunit;

namespace CSSP.Tests
{
    public class SaliencyTests
    {
        /// <summary>
        /// 1728 pixels over 40 superpixels gives a step of about 6.57, so the grid is round(7.3) =
        /// 7 by round(5.48) = 5, which makes 35 labels.
        /// </summary>
        const int Wid = 48, Hei = 36, Superpixels = 40;

        // A noisy red rectangle on a noisy, checkered grey background.
        static bool Inside(int x, int y) => x >= 24 && x < 38 && y >= 10 && y < 24;

        static int[,,] Image()
        {
            Random random = new Random(7);
            int[,,] RGB = new int[3, Wid, Hei];
            for (int x = 0; x < Wid; ++x)
                for (int y = 0; y < Hei; ++y)
                {
                    // 4x4 squares alternate between grey 100 and 130, each with green raised by
                    // 20.
                    int grey = 100 + ((x / 4 + y / 4) % 2) * 30;
                    int[] pixel = Inside(x, y) ? new[] { 200, 40, 40 } : new[] { grey, grey + 20, grey };
                    // Noise of -20 to 20 is clamped into 0..255; the square covers x 24..37 and y
                    // 10..23, which is 196 pixels.
                    for (int c = 0; c < 3; ++c)
                        RGB[c, x, y] = Math.Clamp(pixel[c] + random.Next(-20, 21), 0, 255);
                }
            return RGB;
        }

        // The object's mean score exceeds the background's by more than margin.
        static void AssertObjectAbove(ImageMap map, double margin)
        {
            // Slot 0 accumulates the square and slot 1 the background.
            double[] sum = new double[2], count = new double[2];
            for (int x = 0; x < Wid; ++x)
                for (int y = 0; y < Hei; ++y)
                {
                    int k = Inside(x, y) ? 0 : 1;
                    sum[k] += map[x, y];
                    count[k]++;
                }
            double inside = sum[0] / count[0], outside = sum[1] / count[1];
            Assert.True(inside > outside + margin, $"object {inside}, background {outside}");
        }

        [Fact]
        public void Compute_ObjectScoresAboveBackground_ValuesInUnitInterval()
        {
            CSSP_model.compute(Image(), Wid, Hei, Superpixels, out ImageMap saliency);
            AssertObjectAbove(saliency, 0.3);
            for (int x = 0; x < Wid; ++x)
                for (int y = 0; y < Hei; ++y)
                    // The logistic of the largest scores rounds to exactly 1 in double precision.
                    Assert.InRange(saliency[x, y], double.Epsilon, 1);

            // A blank image is all flat superpixels; their scores stay numbers.
            CSSP_model.compute(new int[3, Wid, Hei], Wid, Hei, Superpixels, out ImageMap blank);
            Assert.InRange(blank[Wid / 2, Hei / 2], 0, 1);
        }

        [Fact]
        public void ComputeRemovingUSS_FindsObject()
        {
            CSSP_model.compute_removing_USS(Image(), Wid, Hei, Superpixels, out ImageMap saliency);
            AssertObjectAbove(saliency, 0.3);
        }

        [Fact]
        public void ComputeRemovingCSS_FindsObject()
        {
            CSSP_model.compute_removing_CSS(Image(), Wid, Hei, Superpixels, out ImageMap saliency);
            AssertObjectAbove(saliency, 0.1);
        }

        [Fact]
        public void ColorSaliency_ScoresWholeSuperpixels_ObjectAboveBackground()
        {
            int[,,] RGB = Image();
            SLIC_color.Segmentation(RGB, Wid, Hei, Superpixels, out int[] klabels, out int numlabels);
            // 35 labels fall inside the allowed 30..50 range.
            Assert.InRange(numlabels, Superpixels * 3 / 4, Superpixels * 5 / 4);
            Assert.All(klabels, label => Assert.InRange(label, 0, numlabels - 1));
            // Superpixels follow the object's outline: few hold pixels of both sides.
            int mixed = Enumerable.Range(0, numlabels).Count(label =>
            {
                // Maps each pixel of the label to inside or outside; two distinct values mean the
                // superpixel straddles the outline.
                var sides = Enumerable.Range(0, Wid * Hei).Where(i => klabels[i] == label).Select(i => Inside(i % Wid, i / Wid));
                return sides.Distinct().Count() > 1;
            });
            // With 35 labels, at most 3 superpixels may straddle the outline.
            Assert.True(mixed <= numlabels / 10, $"{mixed} of {numlabels} superpixels straddle the outline");

            CSSP_model.color_saliency(RGB, Wid, Hei, Superpixels, out ImageMap controlled, out ImageMap uncontrolled);
            foreach (ImageMap map in new[] { controlled, uncontrolled })
            {
                double[] score = new double[numlabels];
                for (int i = 0; i < Wid * Hei; ++i)
                    score[klabels[i]] = map[i % Wid, i / Wid];
                for (int i = 0; i < Wid * Hei; ++i)
                    Assert.Equal(score[klabels[i]], map[i % Wid, i / Wid]);
                AssertObjectAbove(map, 0);
            }

            // The uncontrolled score of the superpixel at the object's centre: the twelve with the
            // smallest position-weighted CDH distance (itself first) add weight * max(log distance, 0),
            // the others their weight alone. The centre lies less than 1 from every centroid, so the
            // weight is 1 - d².
            CSSP_model.CDH(RGB, Wid, Hei, numlabels, klabels, out double[][] feature);
            double[] xpos = new double[numlabels], ypos = new double[numlabels], count = new double[numlabels];
            for (int i = 0; i < Wid * Hei; ++i)
            {
                // Centroids are summed in coordinates divided by Wid and Hei, so they lie within
                // [0, 1).
                xpos[klabels[i]] += (i % Wid) * 1.0 / Wid;
                ypos[klabels[i]] += (i / Wid) * 1.0 / Hei;
                count[klabels[i]]++;
            }
            // Pixel (30, 17), at index 17*48 + 30 = 846, is near the square's centre.
            int s = klabels[17 * Wid + 30];
            // Math.Max(count, 1) lets a label with no pixels take the centroid (0, 0) instead of
            // dividing by zero.
            double Weight(int j) => 1 - Math.Pow(xpos[s] / count[s] - xpos[j] / Math.Max(count[j], 1), 2)
                - Math.Pow(ypos[s] / count[s] - ypos[j] / Math.Max(count[j], 1), 2);
            double Distance(int j) => CSSP_model.Distance_CDH(feature[s], feature[j]);
            // Select's rank gives each superpixel its place in the ascending order of weighted
            // distance.
            double expected = Enumerable.Range(0, numlabels).OrderBy(j => Weight(j) * Distance(j))
                .Select((j, rank) => rank < 12 ? Weight(j) * Math.Max(Math.Log(Distance(j)), 0) : Weight(j)).Sum();
            Assert.Equal(expected, uncontrolled[30, 17], 1e-9);
        }
    }
}
