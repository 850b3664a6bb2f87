/*
 * Holds forward and reverse datum coordinates, and names the orders NozzleComparer sorts nozzles
 * by.
 */
namespace VeltaDex.Head
{
    public struct DatumLocation
    {
        public double XForward;
        public double XReverse;
        public double YForward;
        public double YReverse;
    }

    public enum SortOrder
    {
        NozzleOrder = 0,
        LoadOrder
    }
}
