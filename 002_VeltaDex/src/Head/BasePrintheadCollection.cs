using System;
using System.Collections.Generic;
namespace VeltaDex.Head
{
    /// <summary>
    /// Base class for all common collection methods
    /// </summary>
    public abstract partial class BasePrintheadCollection<T> where T : BasePrinthead
    {
        #region Variables
        protected readonly List<T> heads; //makes sure head list searches are readonly
        //build up an array of carriage swaths that are queued up to
        //go to the printer.  We can do this since we are comm limited.
        protected readonly Queue<HeadSwath> muxBuffersAvailable;
        protected readonly Queue<HeadSwath> muxBuffersToSend;

        protected int usbBlockSizeBytes;
        protected int bufferCount;
        protected int bitsPerPixel;
        protected double hDPI;
        protected double vDPI;

        /// <summary>
        /// Exposes the heads by index, by name and by enumeration without handing out the list
        /// itself.
        /// </summary>
        public readonly HeadIndexer<T> Heads;
        #endregion //Variables

        #region Constructors
        public BasePrintheadCollection()
        {
            // Default transfer block size; derived collections may change it.
            usbBlockSizeBytes = 512;
            // Number of swath buffers in the pool; the queues together never hold more than this
            // many.
            bufferCount = 3;

            heads = new List<T>();
            muxBuffersAvailable = new Queue<HeadSwath>();
            muxBuffersToSend = new Queue<HeadSwath>();

            // Fill the pool up front, so a swath can be built while earlier ones are still waiting
            // to send.
            for (int i = 0; i < bufferCount; i++)
            {
                muxBuffersAvailable.Enqueue(new HeadSwath());
            }

            Heads = new HeadIndexer<T>(this);
        }
        #endregion //Constructors

        #region Properties
        /// <summary>
        /// Swaths that are built and queued but not yet sent.
        /// </summary>
        public int CarriageSwathsReadyToSend
        {
            get { return muxBuffersToSend.Count; }        
        }

        /// <summary>
        /// Free buffers; when this is zero, MakeCarriageSwath has no buffer to dequeue and throws.
        /// </summary>
        public int CarriageSwathBuffersAvailable
        {
            get { return muxBuffersAvailable.Count; }
        }
        #endregion

        #region Max & Min X pixel shifts
        /// <summary>
        /// Finds the maximum allowable pixel shift in the +X direction.
        /// </summary>
        public int MaximumPixelShiftX
        {
            // Largest MaximumXPixel of all heads, floored at zero; with no heads it returns 0.
            get
            {
                //figure out the left most trigger shift we allow
                int maximum = 0;
                foreach (T head in heads)
                {
                    if (head.MaximumXPixel > maximum)
                    {
                        maximum = head.MaximumXPixel;
                    }
                }
                return maximum;
            }//get
        }//MaximumPixelShiftX

        public int MaximumPixelShiftXReverse
        {
            // Same as MaximumPixelShiftX, but for the reverse-pass limits.
            get
            {
                //figure out the left most trigger shift we allow
                int maximum = 0;
                foreach (T head in heads)
                {
                    if (head.MaximumXPixelReverse > maximum)
                    {
                        maximum = head.MaximumXPixelReverse;
                    }
                }
                return maximum;
            }//get
        }//MaximumPixelShiftXReverse

        /// <summary>
        /// Finds the minimum allowable pixel shift in the +X direction.
        /// </summary>
        public int MinimumPixelShiftX
        {
            // Smallest MinimumXPixel of all heads; with no heads it returns Int32.MaxValue.
            get
            {
                //figure out the left most trigger shift we allow
                int minimum = Int32.MaxValue;
                foreach (T head in heads)
                {
                    if (head.MinimumXPixel < minimum)
                    {
                        minimum = head.MinimumXPixel;
                    }
                }
                return minimum;
            }//get
        }//MinimumPixelShiftX

        public int MinimumPixelShiftXReverse
        {
            // Same as MinimumPixelShiftX, but for the reverse-pass limits; with no heads it
            // returns Int32.MaxValue.
            get
            {
                //figure out the left most trigger shift we allow
                int minimum = Int32.MaxValue;
                foreach (T head in heads)
                {
                    if (head.MinimumXPixelReverse < minimum)
                    {
                        minimum = head.MinimumXPixelReverse;
                    }
                }
                return minimum;
            }//get
        }//MinimumPixelShiftXReverse
        #endregion //Max & Min X pixel shifts

        public List<T> PrintActiveHeads
        {
            get
            {
                // Returns a new list each call, so changes to it do not touch the collection.
                return heads.FindAll(delegate(T head) { return head.PrintActive; });
            }
        }

        public class HeadIndexer<U> : System.Collections.Generic.IEnumerable<U> where U : BasePrinthead
        {
            private BasePrintheadCollection<U> headCollection = null;

            #region Constructor(s)
            /// <summary>
            /// This is the default constructor for the head location indexer class.
            /// </summary>
            /// <param name="parent">A reference to the parent printhead collection.</param>
            internal HeadIndexer(BasePrintheadCollection<U> parent)
            {
                // Jump out if parent is null
                if (null == parent) return;
                // With a null parent, headCollection stays null and every accessor throws.
                headCollection = parent;
            }//HeadIndexer
            #endregion //Constructors

            #region Indexer
            /// <summary>
            /// This is the default get accessor for the index property of this class.  
            /// </summary>
            /// <param name="index">Zero based index of desired printhead within collection</param>
            public virtual U this[int index]
            {
                get
                {                                                                
                    // An index at or past the end returns null instead of throwing; a negative
                    // index still throws.
                    if (headCollection.heads.Count > index)
                    {
                        return headCollection.heads[index];
                    }
                    else
                    {
                        return default(U);
                    }
                }
            }

            /// <summary>
            /// Locates a printhead by head name
            /// </summary>
            /// <param name="name">Name of the head to lookup within the collection</param>
            public virtual U this[string name]
            {
                get
                {                    
                    // Returns the first head with a matching name, or null if none matches.
                    return (U)headCollection.heads.Find(delegate(U head) { return head.HeadName == name; });
                }
            }
            #endregion //Indexer

            #region IEnumerable implementations
            public System.Collections.Generic.IEnumerator<U> GetEnumerator()
            {
                // Enumerates the live list, so adding a head during enumeration throws.
                return (System.Collections.Generic.IEnumerator<U>)headCollection.heads.GetEnumerator();
            }
            #endregion //IEnumerable implementations

            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
            {
                return (System.Collections.IEnumerator)headCollection.heads.GetEnumerator();
            }
        } //class HeadIndexer<U> 
    }
}
