using System;



namespace CSSP
{
    public class sigmoid
    {
        /// <summary>
        /// The logistic function 1 / (1 + e^-x).
        /// </summary>
        public static double compute(double x)
        {
            return 1.0 / (1.0 + Math.Exp(-x));
        }
    }
}
