/*
 * Buffers a window of ImageLine objects read from an ImageLineSource so callers can fetch lines by
 * position while the cache keeps itself topped up to maxBufferLines. SetDataSource disposes any
 * previous source, empties the buffer and opens the new one. CacheLines fills synchronously, and
 * BeginCacheLines runs the same fill through a delegate, which EndCacheLines waits for. Readers
 * take clones through GetLines or single channels through GetColorLine, and RetireLines drops
 * consumed lines from the front and refills. Only the fill and RetireLines take cacheSyncLock.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace VeltaDex.Image
{
	public class ImageCache
	{
        /// <summary>
        /// Raised at the end of a fill, with null EventArgs and while cacheSyncLock is still held,
        /// whenever the buffer is below maxBufferLines afterwards, whether because the source ran
        /// out, no source is set or caching is disabled.
        /// </summary>
        public event EventHandler DataSourceLineEmptyEvent;

        protected readonly object cacheSyncLock = new object();

        /// <summary>
        /// Bound to CacheLinesAsyncProc in the constructor so BeginCacheLines can run the fill
        /// through the delegate's BeginInvoke.
        /// </summary>
        protected delegate void CacheLineDelegate(int padCacheFront);
        protected CacheLineDelegate cacheDelegate;
        /// <summary>
        /// Holds only the most recent BeginCacheLines call, so each BeginCacheLines must be matched
        /// by one EndCacheLines before the next begins.
        /// </summary>
        private IAsyncResult syncResult = null;

        protected ImageLineSource dataSrc;
        /// <summary>
        /// Target line count for a fill; gap lines added through padCacheFront count toward it, and
        /// GetLines raises it when asked for more.
        /// </summary>
        protected int maxBufferLines;
        protected bool continueFlag = true;
        protected bool cacheEnabled = true;
        protected bool cacheIsFilling;
        protected List<ImageLine> imageLineList;

		public ImageCache(int numberOfImageLinesToCache)
		{
            maxBufferLines = numberOfImageLinesToCache;
            cacheDelegate = new CacheLineDelegate(CacheLinesAsyncProc);
            imageLineList = new List<ImageLine>(numberOfImageLinesToCache);
        }

		public virtual void AddLine(ImageLine lineToAdd)
		{
            imageLineList.Add(lineToAdd);
        }
		public virtual void AddLines(IList<ImageLine> linesToAdd)
		{
			for(int index = 0; index < linesToAdd.Count; index++)
			{
				AddLine(linesToAdd[index]);
			}
		}
		public virtual void ClearCache()
		{
            imageLineList.Clear();
        }
		/// <summary>
		/// Drops the reference without calling Dispose, unlike ClearDataSource.
		/// </summary>
		public virtual void RemoveDataSource()
		{
			if(dataSrc != null)
			{
				dataSrc = null;
			}
		}
		/// <summary>
		/// Drops the oldest numLines lines and tops the cache up again while a data source is set,
		/// under the same lock as a background fill.
		/// </summary>
		public virtual void RetireLines(Int32 numLines)
		{
			if(numLines > 0)
			{
				lock (cacheSyncLock)
				{
                    // Retiring more lines than are held empties the list instead of reaching
                    // RemoveRange; e.g. 3 held and 5 retired leaves 0, while 10 held and 4 retired
                    // removes indices 0 to 3 and the old index 4 becomes index 0.
                    if (imageLineList.Count < numLines)
                    {
                        imageLineList.Clear();
                    }
                    else
                    {
                        imageLineList.RemoveRange(0, numLines);
                    }
					if(dataSrc != null)
					{
						// The refill runs inside the same lock; Monitor locks are reentrant on one
						// thread, so the nested lock in the fill doesn't block.
						CacheLines(0);
					}
				}
			}
		}
		public virtual bool SetDataSource(ImageLineSource imageSource)
		{
            // Disposing the old source and emptying the list first keeps lines from two sources
            // from mixing; the result is whatever the new source's Open returns.
            ClearDataSource();
            ClearCache();
			dataSrc = imageSource;
			return dataSrc.Open();
		}
        public virtual void ClearDataSource()
        {
            if (dataSrc != null)
            {
                dataSrc.Dispose();
                dataSrc = null;
            }
            CacheEnabled = true;
            cacheIsFilling = false;
        }

		public virtual void GetLines(int numLines, ref ImageLine[] lines)
		{
            // A request larger than the limit raises it for good and fills synchronously; e.g.
            // limit 64 and a request for 80 sets it to 80 and reads up to 16 more lines. The
            // caller's array needs numLines slots and the list at least numLines entries, since
            // indexing past Count throws.
            if (numLines > maxBufferLines)
            {
                maxBufferLines = numLines;
                CacheLines(0);
            }

            for (int i = 0; i < numLines; i++)
            {
                if (imageLineList[i] != null)
                {
                    // Each returned line is a Clone, so callers may change it without touching the
                    // cached line; null entries stay null.
                    lines[i] = imageLineList[i].Clone();
                }
                else
                {
                    lines[i] = null;
                }
            }
		}

        public virtual ColorLine GetColorLine(int index, string color)
        {
            if (index < imageLineList.Count && imageLineList[index] != null)
            {
                return imageLineList[index].GetColorLine(color);
            }
            // An index past the end or a null entry yields a blank channel sized to the source's
            // line length, which needs a data source to be set.
            return new ColorLine(color, dataSrc.LineLengthBytes);
        }

        /// <summary>
        /// Returns the cached channel object itself when present, so a caller's changes show up in
        /// the cache.
        /// </summary>
        public virtual ColorLine GetColorLineWithoutCopy(int index, string color)
        {
            if (index < imageLineList.Count && imageLineList[index] != null)
            {
                return imageLineList[index].GetColorLineWithoutCopy(color);
            }
            return new ColorLine(color, dataSrc.LineLengthBytes);
        }

		public virtual void CacheLines(int padCacheFront)
		{
            CacheLinesAsyncProc(padCacheFront);
        }

        public virtual void BeginCacheLines(int padCacheFront)
        {
            syncResult = cacheDelegate.BeginInvoke(padCacheFront, null, null);
        }
        public virtual void EndCacheLines()
        {
            cacheDelegate.EndInvoke(syncResult);
            syncResult.AsyncWaitHandle.Close();
        }

        protected virtual void CacheLinesAsyncProc(int padCacheFront)
        {
            lock (cacheSyncLock)
            {
                // This line only serves as the gap template; ReadNextLine's out parameter replaces
                // the reference before each read line is added.
                ImageLine lineToCache = new ImageLine();
                if ((cacheEnabled == true) && (dataSrc != null) && (imageLineList.Count < maxBufferLines))
                {
                    cacheIsFilling = true;
                    if (padCacheFront > 0)
                    {
                        // Add "empty" gap between beginning of image and image cache to improve cache access performance
                        lineToCache.ConvertToGapLine(dataSrc.GetColorMap());
                        // The same gap ImageLine instance is added padCacheFront times, one byte
                        // per channel; pad entries count toward the limit, so a limit of 100 with
                        // pad 5 on an empty cache leaves room for 95 source lines.
                        for (int index = 0; index < padCacheFront; index++)
                        {
                            AddLine(lineToCache);
                        }
                    }

                    // Reading stops at the first ReadNextLine that returns false, leaving the list
                    // short of the limit.
                    while (imageLineList.Count < maxBufferLines)
                    {
                        if (dataSrc.ReadNextLine(out lineToCache))
                        {
                            AddLine(lineToCache);
                            continue;
                        }
                        break;
                    }
                }
                if (imageLineList.Count < maxBufferLines)
                {
                    FireDataSourceLineEmptyEvent(null);
                }
                cacheIsFilling = false;
            }
        }

        private void FireDataSourceLineEmptyEvent(EventArgs e)
        {
            if (DataSourceLineEmptyEvent != null)
            {
                DataSourceLineEmptyEvent(this, e);
            }
        }

        /// <summary>
        /// Setting the limit doesn't start a fill; it takes effect at the next CacheLines or
        /// RetireLines.
        /// </summary>
        public Int32 MaxBufferLines
        {
            get { return maxBufferLines; }
            set { maxBufferLines = value; }
        }

        public Int32 LinesInCache
        {
            get
            {
                return imageLineList.Count;
            }
        }

        public Boolean Continue
        {
            get { return continueFlag; }
            set { continueFlag = value; }
        }

        public Boolean CacheEnabled
        {
            get { return cacheEnabled; }
            set { cacheEnabled = value; }
        }

        public Boolean CacheIsFilling
        {
            get { return cacheIsFilling; }
        }

        /// <summary>
        /// The Source properties report zero, an empty string or null when no data source is set.
        /// </summary>
        public Int64 SourceHDots
        {
            get
            {
                if(dataSrc != null)
                    return dataSrc.HorizontalDots;
                else
                    return 0;
            }
        }

        public Int64 SourceVDots
        {
            get
            {
                if (dataSrc != null)
                    return dataSrc.VerticalDots;
                else
                    return 0;
            }
        }

        public double SourceHorizontalDPI
        {
            get 
            {
                if(dataSrc != null)
                {
                    return dataSrc.HorizontalDotsPerInch; 
                }
                else
                    return 0;
            }
        }

        public double SourceVerticalDPI
        {
            get 
            {
                if (dataSrc != null)
                {
                    return dataSrc.VerticalDotsPerInch; 
                }
                else
                    return 0;
            }
        }

        public String SourceName
        {
            get
            {
                if (dataSrc != null)
                {
                    return dataSrc.FileName;
                }
                else
                    return "";
            }
        }

        public String SourcePath
        {
            get
            {
                if (dataSrc != null)
                {
                    return dataSrc.FilePath;
                }
                else
                    return "";
            }
        }

        public ColorMap SourceColorMap
        {
            get
            {
                if (dataSrc != null)
                    return dataSrc.GetColorMap();
                else
                    return null;
            }
        }

        public Int64 SourceLineLengthBytes
        {
            get
            {
                if (dataSrc != null)
                    return dataSrc.LineLengthBytes;
                else
                    return 0;
            }
        }

        /// <summary>
        /// Exposes the live list, not a copy, and access through it doesn't take cacheSyncLock.
        /// </summary>
        public List<ImageLine> ImageLineList
        {
            get { return imageLineList; }
        }
    }
}
