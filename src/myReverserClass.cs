using System;
using System.Collections;



namespace CSSP
{
    /// <summary>
    /// Orders keys from largest to smallest by comparing y with x.
    /// </summary>
    public class myReverserClass : IComparer
    {
        public int Compare(object x, object y)
        {
            return Comparer.Default.Compare(y, x);
        }
    }
}
