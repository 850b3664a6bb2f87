using System;
using System.Collections.Generic;

namespace VeltaDex.Head
{
    /// <summary>
    /// Base class for all common collection methods
    /// </summary>
    public abstract partial class BasePrintheadCollection<T> where T : BasePrinthead
    {
        #region Methods
        /// <summary>
        /// Adds a new printhead object to the collection
        /// </summary>
        public void AddHead(T head)
        {
            // No check for null or duplicates; every head added takes part in all passes, in the
            // order added.
            heads.Add(head);
        }

        /// <summary> Initializes the head line buffers.</summary>
        public virtual void InitHeadLines(long hBytes)
        {
            for (int head = 0; head < heads.Count; head++)
            {
                T w = heads[head];
                w.InitHeadLines(hBytes);
            }
        }//InitHeadLines

        /// <summary> Sets the resolution and bit depth of every head.</summary>        
        public virtual void SetHeadProperties(double hDPI, double vDPI, int bitsPerPixel)
        {
            // Kept so derived collections can read the resolution last applied to the heads.
            this.hDPI = hDPI;
            this.vDPI = vDPI;
            this.bitsPerPixel = bitsPerPixel;
            foreach (T head in heads)
            {
                BasePrinthead GenericHead = (BasePrinthead)head;
                GenericHead.SetHeadProperties(hDPI, vDPI, bitsPerPixel);
            }
        }//SetHeadProperties

        public virtual void SetHeadProperties(double hDPI, double vDPI)
        {
            // Defaults to one bit per pixel.
            SetHeadProperties(hDPI, vDPI, 1);
        }//SetHeadProperties

        public void UpdateHeadProperties()
        {
            foreach(T head in heads)
            {
                BasePrinthead GenericHead = (BasePrinthead)head;
                GenericHead.UpdateHeadProperties();
            }
        }

        public void ClearHeads()
        {
            foreach (T head in heads)
            {
                BasePrinthead GenericHead = (BasePrinthead)head;
                GenericHead.Clear();
            }
        }//ClearHeads

        public void ActivateAllHeads()
        {
            foreach (T head in heads)
            {
                head.PrintActive = true;
            }
        }//ActivateAllHeads()

        public void DeactivateAllHeads()
        {
            foreach (T head in heads)
            {
                head.PrintActive = false;
            }
        }//DeactivateAllHeads()
        #endregion

        #region Swath Functions
        /// <summary>
        /// Send a head load swath to the printer.  Automatically handles dequeuing
        /// the buffer and re-queuing the buffer when it is done being sent.  Call
        /// this when you are ready to fire the loads just made
        /// </summary>
        public virtual void SendCarriageSwath()
        {
            // Does nothing when no swath is queued.
            if (muxBuffersToSend.Count > 0)
            {
                HeadSwath muxBuffer = muxBuffersToSend.Dequeue();
                byte[] bytes = muxBuffer.ToBytes();
                XferSwathData(bytes, bytes.Length);
                bytes = null;
                //put the swath back in the pool of available buffers
                muxBuffer.Clear();
                muxBuffersAvailable.Enqueue(muxBuffer);
            }
        }//SendCarriageSwath

        /// <summary>
        /// This method will clear all of the swath buffers
        /// </summary>
        public virtual void ClearSwathBuffers()
        {
            // Drops any queued, unsent swaths and rebuilds the pool at bufferCount fresh buffers.
            muxBuffersAvailable.Clear();
            muxBuffersToSend.Clear();

            for (int i = 0; i < bufferCount; i++)
            {
                muxBuffersAvailable.Enqueue(new HeadSwath());
            }
        }//ClearSwathBuffers

        /// <summary>
        /// Ensures that all head loads are the same length for proper muxing.
        /// </summary>
        /// <returns>The amount of load data that each head should create for
        /// this carriage pass.  Use this value to prepare the motion software
        /// by telling it how many fires should be done during this pass. </returns>
        protected virtual int MatchHeadLoadWidths()
        {
            int maxFires = 0;
            int headCount = heads.Count;

            //first, calculate the longest length in pixels
            for (int head = 0; head < headCount; head++)
            {
                // The head with the most loads sets the pass length.
                if (heads[head].Loads.Count > maxFires)
                {
                    maxFires = heads[head].Loads.Count;
                }
            }

            //now we are going to the same length data in each head
            //before we perform the muxing process since all heads
            //are firing in unison
            for (int head = 0; head < headCount; head++)
            {
                // Pads each head up to that length, so fire index i is valid on every head during
                // muxing. For example, loads of 10, 12 and 7 pad to 12 each, adding 2, 0 and 5.
                heads[head].Loads.PadHeadLoads( maxFires- heads[head].Loads.Count, heads[head].BytesPerHeadLoad);
            }
            return maxFires;
        }//MatchHeadLoadWidths

        public virtual void MakeHeadSwaths()
        {
            MakeHeadSwaths(false);
        }//MakeHeadSwaths

        public virtual void MakeHeadSwaths(bool reversePass)
        {
            int headCount = heads.Count;
            List<IAsyncResult> asyncResults = new List<IAsyncResult>();

            Action<T> PerformSwaths = delegate(T head)
            {
                head.MakeHeadLoads(reversePass);
            };

            for(int i = 0; i < headCount; i++)
            { 
                // Each head builds its loads on a thread pool thread, so MakeHeadLoads must not
                // touch state shared between heads.
                asyncResults.Add(PerformSwaths.BeginInvoke(heads[i],null,PerformSwaths)); 
            }

            for (int i = 0; i < asyncResults.Count; i++)
            {
                IAsyncResult result = asyncResults[i];
                Action<T> action = (Action<T>)result.AsyncState;
                // Waits for every head and rethrows any exception a head threw; the pass is not
                // ready until all heads finish.
                action.EndInvoke(result);
                
            }
        }//MakeHeadSwaths

        public virtual void MakeHeadSwaths(bool reversePass, int horizontalInterlace, int horizontalInterlacePhase )
        {
            int headCount = heads.Count;
            List<IAsyncResult> asyncResults = new List<IAsyncResult>();

            Action<T> PerformSwaths = delegate(T head)
            {
                head.MakeHeadLoads(reversePass,horizontalInterlace,horizontalInterlacePhase);
            };

            for (int i = 0; i < headCount; i++)
            {
                // Same parallel build as above, passing the interlace settings on to each head.
                asyncResults.Add(PerformSwaths.BeginInvoke(heads[i], null, PerformSwaths));
            }

            for (int i = 0; i < asyncResults.Count; i++)
            {
                IAsyncResult result = asyncResults[i];
                Action<T> action = (Action<T>)result.AsyncState;
                action.EndInvoke(result);

            }
        }//MakeHeadSwaths


        /// <summary>
        /// Prepares a head swath buffer to be sent to the UJ-2 printer at
        /// the next possible chance.  Does not send the buffer.  Also does
        /// not actually fire the head loads.
        /// </summary> 
        public virtual int MakeCarriageSwath()
        {
            return MakeCarriageSwath(false);
        }

        public virtual int MakeCarriageSwath(bool reversePass)
        {
            int numFires = 0;

            //mux the swaths together
            HeadSwath muxOutBuffer = muxBuffersAvailable.Dequeue();
            // Also cleared here, because the pool can be refilled with buffers that were never
            // sent.
            muxOutBuffer.Clear();

            // Must run before muxing, so every head has exactly numFires loads. The return value
            // is the fire count the motion side needs.
            numFires = MatchHeadLoadWidths();
            MuxHeadLoads(muxOutBuffer, reversePass, numFires);
            muxBuffersToSend.Enqueue(muxOutBuffer);
            return numFires;
        }//MakeCarriageSwath

        protected virtual void MuxHeadLoads(HeadSwath muxOutBuffer, bool reverse, int fires)
        {
            if (reverse)
            {
                for (int head = 0; head < heads.Count; head++)
                {
                    // Reverses each head's load list in place, so a reverse pass fires last-built
                    // loads first. This changes the heads' data, so it must run only once per
                    // pass.
                    heads[head].Loads.Reverse();
                }
            }

            // The header goes into the buffer ahead of all load data.
            ConstructCarriageSwathHeader(muxOutBuffer, reverse, fires);

            for (int fire = 0; fire < fires; fire++)
            {
                for (int head = 0; head < heads.Count; head++)
                {
                    // Fire-major order: all heads' loads for one fire are adjacent, matching heads
                    // firing in unison.
                    muxOutBuffer.Add(heads[head].Loads[fire]);
                }
            }
        }//MuxHeadLoads
        #endregion //Functions
    }
}
