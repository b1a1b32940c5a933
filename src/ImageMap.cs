using System;



namespace CSSP
{
    /// <summary>
    /// A wid x hei map of doubles, indexed [x, y]; a new map is all zero.
    /// </summary>
    public class ImageMap
    {
        private double[,] data;

        public ImageMap(int wid, int hei)
        {
            data = new double[wid, hei];
        }

        public double this[int x, int y]
        {
            get { return data[x, y]; }
            set { data[x, y] = value; }
        }

        /// <summary>
        /// Returns a new map scaled linearly so the minimum becomes 0 and the maximum 1; this map
        /// is left unchanged.
        /// </summary>
        public ImageMap Normalize()
        {
            int wid = data.GetLength(0), hei = data.GetLength(1);
            double min = double.MaxValue, max = double.MinValue;
            for (int x = 0; x < wid; ++x)
            {
                for (int y = 0; y < hei; ++y)
                {
                    min = Math.Min(min, data[x, y]);
                    max = Math.Max(max, data[x, y]);
                }
            }
            ImageMap result = new ImageMap(wid, hei);
            for (int x = 0; x < wid; ++x)
            {
                for (int y = 0; y < hei; ++y)
                {
                    result[x, y] = (data[x, y] - min) / (max - min);
                }
            }
            return result;
        }
    }
}
