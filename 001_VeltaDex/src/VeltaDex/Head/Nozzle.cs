/*
 * Gives each nozzle its number, load position and place in physical units and pixels for forward
 * and reverse passes; NozzleComparer sorts such nozzles either into load order by LoadSequence or
 * by NozzleNumber.
 */
using System.Collections.Generic;

namespace VeltaDex.Head
{
    /// <summary>
    /// One nozzle's place on the head, in physical units and in pixels, for both directions.
    /// </summary>
    public class Nozzle
    {
        public int NozzleNumber;
        public int LoadSequence;
        public double XPhysical;
        public double YPhysical;
        public double XPhysicalReverse;
        public double YPhysicalReverse;
        public int XPixel;
        public int YPixel;
        public int XPixelReverse;
        public int YPixelReverse;
        public int[] FiringShiftPhaseArray = new int[1];
    }

    public class NozzleComparer : IComparer<Nozzle>
    {
        private SortOrder order;

        public NozzleComparer(SortOrder order)
        {
            this.order = order;
        }

        public int Compare(Nozzle x, Nozzle y)
        {
            // Any SortOrder other than LoadOrder falls through to nozzle number order.
            if (order == SortOrder.LoadOrder)
            {
                return x.LoadSequence.CompareTo(y.LoadSequence);
            }
            return x.NozzleNumber.CompareTo(y.NozzleNumber);
        }
    }
}
