/*
 * Computes a per-pixel saliency map for an RGB image by scoring SLIC superpixel regions against
 * each other. color_saliency segments the image and builds a 108-bin colour/orientation histogram
 * per region with CDH. It then ranks all regions against each one by a position-weighted
 * Distance_CDH, sums position, histogram and mean-colour terms into two region scores, and copies
 * those scores onto the pixels. compute normalizes both maps and fuses them through
 * sigmoid.compute, while compute_removing_USS and compute_removing_CSS each fuse only one map.
 * Per-pixel arrays use index y * wid + x, matching the label layout returned by
 * SLIC_color.Segmentation.
 */
using System;
using System.Linq;



namespace CSSP
{
    public class CSSP_model
    {
        /// <summary>
        /// Combines the two normalized maps as 6 * c^6 * u^6 * (c + u)^8 - 1 before the sigmoid, so
        /// a pixel scores high only where both are high: c = u = 1 gives 6 * 256 - 1 = 1535, while
        /// c = 1, u = 0 gives -1.
        /// </summary>
        public static void compute(int[,,] RGB, int wid, int hei, int m_superpixelsCount, out ImageMap saliency)
        {
            ImageMap controlled_saliency = new ImageMap(wid, hei);
            ImageMap uncontrolled_saliency = new ImageMap(wid, hei);
            color_saliency(RGB, wid, hei, m_superpixelsCount, out controlled_saliency, out uncontrolled_saliency);
            ImageMap controlled_saliency_normalize = controlled_saliency.Normalize();
            ImageMap uncontrolled_saliency_normalize = uncontrolled_saliency.Normalize();
            saliency = new ImageMap(wid, hei);
            for (int x = 0; x < wid; ++x)
            {
                for (int y = 0; y < hei; ++y)
                {
                    double tmp1 = Math.Pow(controlled_saliency_normalize[x, y], 6);
                    double tmp2 = Math.Pow(uncontrolled_saliency_normalize[x, y], 6);
                    double tmp3 = Math.Pow(controlled_saliency_normalize[x, y] + uncontrolled_saliency_normalize[x, y], 8);
                    saliency[x, y] = sigmoid.compute(6 * tmp2 * tmp1 * tmp3 - 1);
                }
            }
        }

        /// <summary>
        /// Produces two maps from the same region comparisons. The second out map sums only
        /// position and histogram terms, and the first also adds a mean Lab colour-distance term
        /// for every region pair. Every pixel of a region receives its region's value.
        /// </summary>
        public static void color_saliency(int[,,] RGB, int wid, int hei, int m_spcount, out ImageMap controlled_saliency, out ImageMap uncontrolled_saliency)
        {
            double[] lvec = new double[wid * hei];
            double[] avec = new double[wid * hei];
            double[] bvec = new double[wid * hei];
            // Region mean colours use SLIC_color's Lab conversion, while the CDH histograms are
            // built from ColorSpace.RGB2Lab, so the two terms come from different Lab values.
            SLIC_color.DoRGBtoLABConversion(RGB, wid, hei, out lvec, out avec, out bvec);
            int[] klabels = new int[wid * hei];
            int numlabels = 0;
            // Later loops index per-region arrays with these labels, so each label must lie in
            // 0..numlabels-1.
            SLIC_color.Segmentation(RGB, wid, hei, m_spcount, out klabels, out numlabels);
            double[][] feature;
            CDH(RGB,wid, hei, numlabels, klabels, out feature);
            controlled_saliency = new ImageMap(wid, hei);
            uncontrolled_saliency = new ImageMap(wid, hei);
            double[][] color = new double[numlabels][];
            double[] pixelNum = new double[numlabels];
            double[] xpos = new double[numlabels];
            double[] ypos = new double[numlabels];
            for (int i = 0; i < numlabels; ++i)
            {
                color[i] = new double[3];
            }
            for (int x = 0; x < wid; ++x)
            {
                for (int y = 0; y < hei; ++y)
                {
                    int ind = y * wid + x;
                    color[klabels[ind]][0] += lvec[ind];
                    color[klabels[ind]][1] += avec[ind];
                    color[klabels[ind]][2] += bvec[ind];
                    pixelNum[klabels[ind]]++;
                    // Positions are divided by the image size, so each region centroid lies in [0,
                    // 1) on both axes and squared centroid distances stay below 2.
                    xpos[klabels[ind]] += x * 1.0 / wid;
                    ypos[klabels[ind]] += y * 1.0 / hei;
                }
            }
            for (int i = 0; i < numlabels; ++i)
            {
                // A label with no pixels would divide by zero here; with its count forced to 1,
                // its mean colour and position stay 0.
                if (pixelNum[i] <= 0) pixelNum[i] = 1;
                color[i][0] /= pixelNum[i];
                color[i][1] /= pixelNum[i];
                color[i][2] /= pixelNum[i];
                xpos[i] /= pixelNum[i];
                ypos[i] /= pixelNum[i];
            }
            double[] col_sal = new double[numlabels];
            double[] col_uctr_sal = new double[numlabels];
            for (int i = 0; i < numlabels; ++i)
            {
                // Scratch arrays are reallocated for each region i; every pair of regions is
                // scored, so cost grows with numlabels squared.
                double[] dist_CDH = new double[numlabels];
                int[] sorted_ind = new int[numlabels];
                for (int j = 0; j < numlabels; ++j)
                {
                    double tmpPos = Math.Pow(xpos[i] - xpos[j], 2) + Math.Pow(ypos[i] - ypos[j], 2);
                    // Position weight: a squared centroid distance d below 1 becomes 1 - d, so the
                    // region itself (d = 0) weighs 1 and d = 0.25 weighs 0.75, while d of 1 or
                    // more is kept, e.g. 1.5.
                    double tmpDist = (tmpPos >= 1) ? tmpPos : 1 - tmpPos;
                    dist_CDH[j] = tmpDist * Distance_CDH(feature[i], feature[j]);
                    // Array.Sort reorders the indices together with the distance keys.
                    sorted_ind[j] = j;
                }
                myReverserClass rev = new myReverserClass();
                // Sorts the weighted histogram distances in the order defined by myReverserClass,
                // carrying sorted_ind along so each key keeps its region index.
                Array.Sort(dist_CDH, sorted_ind, rev);
                for (int j = 0; j < numlabels; ++j)
                {
                    // Reads the sorted order from its end, so the first 12 iterations take the
                    // last 12 regions of that order.
                    int temp_ind = sorted_ind[numlabels - 1 - j];
                    double tmpPos = Math.Pow(xpos[i] - xpos[temp_ind], 2) + Math.Pow(ypos[i] - ypos[temp_ind], 2);
                    double dist_position = (tmpPos >= 1) ? tmpPos : 1 - tmpPos;
                    double tmpColor = (Math.Pow(color[i][0] - color[temp_ind][0], 2) + Math.Pow(color[i][1] - color[temp_ind][1], 2) + Math.Pow(color[i][2] - color[temp_ind][2], 2));
                    // Log of the Euclidean mean-colour distance, floored at 0: distances below 1
                    // add nothing, and identical colours give log(0) = negative infinity, which
                    // Math.Max also turns into 0.
                    double dist_color = Math.Max(Math.Log(Math.Sqrt(tmpColor)), 0); //dist in color and intensity
                    // Only the 12 regions taken first get the histogram term; the rest add just
                    // their position weight. With 12 or fewer regions, every pair takes this
                    // branch. The region paired with itself adds exactly 1, because its position
                    // weight is 1 and both log terms clamp to 0.
                    if (j < 12)
                    {
                        double dist_CDH_1 = Distance_CDH(feature[i], feature[temp_ind]);//the dist of CDH
                        // The histogram distance is recomputed without the position weight that
                        // was part of the sort key.
                        col_uctr_sal[i] += dist_position * Math.Max(Math.Log(dist_CDH_1), 0);
                        col_sal[i] += dist_position * Math.Max(Math.Log(dist_CDH_1), 0) + dist_color;
                    }
                    else
                    {
                        col_uctr_sal[i] += dist_position;
                        col_sal[i] += dist_position + dist_color;
                    }
                }
            }
            // Spreads each region's two scores back over all of its pixels.
            for (int x = 0; x < wid; ++x)
            {
                for (int y = 0; y < hei; ++y)
                {
                    int ind = y * wid + x;
                    controlled_saliency[x, y] = col_sal[klabels[ind]];
                    uncontrolled_saliency[x, y] = col_uctr_sal[klabels[ind]];
                }
            }
        }
        /// <summary>
        /// Builds one 108-bin histogram per region: bins 0..89 hold the quantized colour index from
        /// ColorQuantization.cLab (10 x 3 x 3 levels), and bins 90..107 hold the 18 orientation
        /// bins from edge. Each interior pixel is compared with its 3 x 3 neighbourhood, and every
        /// addition goes to the centre pixel's region.
        /// </summary>
        public static void CDH(int[,,] RGB, int wid, int hei, int numlabels, int[] klabels, out double[][] feature)
        {
            feature = new double[numlabels][];
            for (int i = 0; i < numlabels; ++i)
            {
                feature[i] = new double[108];
            }
            double[,,] Lab = new double[3, wid, hei];
            ColorSpace.RGB2Lab(RGB, wid, hei, out Lab);
            int[,] color = new int[wid, hei];
            int colnum1 = 10, colnum2 = 3, colnum3 = 3;
            ColorQuantization.cLab(Lab, out color, colnum1, colnum2, colnum3, wid, hei);
            int[,] ori = new int[wid, hei];
            int numofori = 18;
            edge.maxgrad_and_mingrad_ori(Lab, "LAB", out ori, numofori, wid, hei);

            int size = 1;
            // Starts at 1 and stops one short of each edge so the 3 x 3 window stays inside the
            // image; border pixels add nothing to any histogram.
            for (int x = 1; x < wid - 1; ++x)
            {
                for (int y = 1; y < hei - 1; ++y)
                {
                    int ind = y * wid + x;
                    for (int i = -size; i <= size; ++i)
                    {
                        for (int j = -size; j <= size; ++j)
                        {
                            double tmp1 = Lab[0, x + i, y + j] - Lab[0, x, y];
                            double tmp2 = Lab[1, x + i, y + j] - Lab[1, x, y];
                            double tmp3 = Lab[2, x + i, y + j] - Lab[2, x, y];
                            // The centre is also compared with itself, but its distance is 0, so
                            // it adds nothing.
                            double mag = Math.Sqrt(tmp1 * tmp1 + tmp2 * tmp2 + tmp3 * tmp3);
                            // A neighbour with the same orientation bin adds its Lab distance to
                            // the centre's colour bin; a neighbour with the same colour bin adds
                            // it to the centre's orientation bin at 90 + ori.
                            if (ori[x + i, y + j] == ori[x, y])
                            {
                                feature[klabels[ind]][color[x, y]] += mag;
                            }
                            if (color[x + i, y + j] == color[x, y])
                            {
                                feature[klabels[ind]][90 + ori[x, y]] += mag;
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Sums per-bin |A-B| divided by both values plus both histogram means. Arrays must have
        /// equal length; bins that are equal add nothing, so two all-zero histograms are 0 apart.
        /// </summary>
        public static double Distance_CDH(double[] A, double[] B)
        {

            double dis = 0;
            double sum1 = 0, sum2 = 0;
            for (int i = 0; i < A.Length; ++i)
            {
                sum1 += A[i];
                sum2 += B[i];
            }
            // Example with A = {2, 0} and B = {4, 0}: the means are 1 and 2, bin 0 adds 2 / (2 + 1
            // + 4 + 2) = 0.222, and the equal bin 1 adds 0.
            sum1 /= A.Length;
            sum2 /= A.Length;
            for (int i = 0; i < A.Length; ++i)
            {
                dis += (A[i] == B[i]) ? 0 : Math.Abs(A[i] - B[i]) / (A[i] + sum1 + (B[i] + sum2));
            }
            return dis;
        }
        /// <summary>
        /// Uses only the first map: 6 * c^6 * c^8 - 1 = 6 * c^14 - 1, so a normalized 1 reaches the
        /// sigmoid as 5 and 0.5 as about -0.9996.
        /// </summary>
        public static void compute_removing_USS(int[,,] RGB, int wid, int hei, int m_superpixelsCount, out ImageMap saliency)
        {
            ImageMap controlled_saliency = new ImageMap(wid, hei);
            ImageMap uncontrolled_saliency = new ImageMap(wid, hei);
            color_saliency(RGB, wid, hei, m_superpixelsCount, out controlled_saliency, out uncontrolled_saliency);
            ImageMap controlled_saliency_normalize = controlled_saliency.Normalize();
            saliency = new ImageMap(wid, hei);
            for (int x = 0; x < wid; ++x)
            {
                for (int y = 0; y < hei; ++y)
                {
                    double tmp1 = Math.Pow(controlled_saliency_normalize[x, y], 6);
                    double tmp3 = Math.Pow(controlled_saliency_normalize[x, y], 8);
                    saliency[x, y] = sigmoid.compute(6 * tmp1 * tmp3 - 1);
                }
            }
        }
        /// <summary>
        /// Uses only the second map returned by color_saliency, raised to the 14th power before the
        /// sigmoid.
        /// </summary>
        public static void compute_removing_CSS(int[,,] RGB, int wid, int hei, int m_superpixelsCount, out ImageMap saliency)
        {
            ImageMap controlled_saliency = new ImageMap(wid, hei);
            ImageMap uncontrolled_saliency = new ImageMap(wid, hei);
            // color_saliency still computes both maps even though only the second one is used.
            color_saliency(RGB, wid, hei, m_superpixelsCount, out controlled_saliency, out uncontrolled_saliency);
            ImageMap uncontrolled_saliency_normalize = uncontrolled_saliency.Normalize();
            saliency = new ImageMap(wid, hei);
            for (int x = 0; x < wid; ++x)
            {
                for (int y = 0; y < hei; ++y)
                {
                    double tmp1 = Math.Pow(uncontrolled_saliency_normalize[x, y], 6);
                    double tmp3 = Math.Pow(uncontrolled_saliency_normalize[x, y], 8);
                    saliency[x, y] = sigmoid.compute(6 * tmp1 * tmp3 - 1);
                }
            }
        }
    }
}
