/*
 * Holds an inclusive range of long values. The constructor rejects an end below the begin. It
 * offers membership tests, ordering and overlap checks against another range, and merging of
 * overlapping ranges. DoesOverlap is built from IsAbove and IsBelow, Combine relies on
 * DoesOverlap, and equality compares both bounds.
 */
namespace VeltaDex.Global
{
    public struct LongRange
    {
        private long begin;
        private long end;

        public LongRange(long begin, long end)
        {
            // An equal begin and end is allowed and gives a one-value range, e.g. (5, 5) holds
            // only 5.
            if (end < begin)
            {
                throw new System.ArgumentOutOfRangeException("Begin must be less than or equal to End.");
            }
            this.begin = begin;
            this.end = end;
        }

        public bool IsInRange(long val)
        {
            if (val >= begin && val <= end)
            {
                return true;
            }
            return false;
        }

        public bool IsInRange(int val)
        {
            if (val >= begin && val <= end)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// True when this range ends before cmp starts, e.g. [1,3] against [4,8].
        /// </summary>
        public bool IsAbove(LongRange cmp)
        {
            if (begin < cmp.begin && end < cmp.begin)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// True when this range starts after cmp ends, e.g. [9,12] against [4,8].
        /// </summary>
        public bool IsBelow(LongRange cmp)
        {
            if (begin > cmp.end && end > cmp.end)
            {
                return true;
            }
            return false;
        }

        public bool IsInside(LongRange cmp)
        {
            if (begin < cmp.begin || end > cmp.end)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Ranges sharing only an endpoint, such as [1,3] and [3,5], count as overlapping because
        /// both bounds are inclusive.
        /// </summary>
        public bool DoesOverlap(LongRange cmp)
        {
            if (cmp.IsAbove(this) || cmp.IsBelow(this))
            {
                return false;
            }
            return true;
        }        

    	public LongRange Combine(LongRange combine)
    	{
			if (!this.DoesOverlap(combine))
			{
				throw new System.ArgumentException("Ranges do not overlap.");
			}
			// The result spans from the lower begin to the higher end, e.g. [1,5] with [4,9] gives
			// [1,9].
			LongRange c = new LongRange(System.Math.Min(begin, combine.begin), System.Math.Max(end, combine.end));
			return(c);
    	}

        public override bool Equals(object obj)
        {
            try
            {
                // A null or non-LongRange argument makes the unboxing cast throw, and the catch
                // turns that into false.
                return (this == (LongRange)obj);
            }
            catch
            {
                return false;
            }
        }

        public bool Equals(LongRange cmp)
        {
            return (this == cmp);
        }

        public override int GetHashCode()
        {
            // Folds the upper 32 bits into the lower ones. Any range with equal bounds hashes to
            // 0.
            long tmp = begin ^ end;
            return (int)tmp ^ (int)(tmp >> 32);
        }

        public static bool operator ==(LongRange first, LongRange second)
        {
            return first.begin == second.begin && first.end == second.end;
        }

        public static bool operator !=(LongRange first, LongRange second)
        {
            return !(first == second);
        }

        #region Properties

        /// <summary>
        /// Get the smaller value of the range.
        /// </summary>
        public long Begin
        {
            get
            {
                return begin;
            }
        }

        /// <summary>
        /// Get the larger value of the range.
        /// </summary>
        public long End
        {
            get
            {
                return end;
            }
        }

        /// <summary>
        /// Get the difference between those values (End - Begin).
        /// </summary>
        public long Height
        {
            get
            {
                // Counts steps, not values: [2,2] has Height 0 though it holds one value.
                return end - begin;
            }
        }

        #endregion
    }
}
