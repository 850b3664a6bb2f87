/*
 * Declares the hooks each concrete collection supplies: SendCarriageSwath hands the muxed swath's
 * bytes and their length to the byte-array XferSwathData.
 */
using System.Collections.Generic;

namespace VeltaDex.Head
{
    /// <summary>
    /// Base class for all common collection methods
    /// </summary>
    public abstract partial class BasePrintheadCollection<T> where T : BasePrinthead
    {
        #region abstracts
        protected abstract void XferSwathData(List<byte> swathData, long dataLength);
        protected abstract void XferSwathData(byte[] swathData, long dataLength);
        /// <summary>
        /// MuxHeadLoads calls this before adding any head loads, so the header comes first in the
        /// swath buffer.
        /// </summary>
        protected abstract void ConstructCarriageSwathHeader(HeadSwath muxOutBuffer, bool reversePass, int fires);
        #endregion //abstracts

    }
}
