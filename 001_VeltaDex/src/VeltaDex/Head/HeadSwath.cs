/*
 * Holds an ordered list of load buffers plus an optional header byte list and a reversed flag, and
 * flattens them into one byte array. Callers build the list with Add/AddRange and shape it with
 * the pad and remove methods, which add blank loads sized like the first existing load or trim
 * from either end. They may also reverse the list. ToBytes then writes the header bytes first,
 * followed by each load's LoadData in list order, zero-filled up to an alignment multiple.
 * CountDrops sums a per-byte-value table over all load bytes, using the 256-entry table built once
 * by the static constructor unless a caller passes its own.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;
namespace VeltaDex.Head
{
    public class HeadSwath
    {
        /// <summary>
        /// Header bytes written ahead of the load data by ToBytes; null means no header. It is set
        /// and read through Header, which hands out this same list rather than a copy.
        /// </summary>
        private List<byte> cs;
        /// <summary>
        /// Loads in output order; ToBytes, CountDrops and the indexer all walk this list front to
        /// back, so Reverse and the front and back pad and remove methods directly change what is
        /// emitted.
        /// </summary>
        private List<HeadLoad> headLoads;
        /// <summary>
        /// Only a flag: Reverse and SetReversed set it, and Clear and the constructors reset it;
        /// nothing in this class reads it to change the output.
        /// </summary>
        private bool reversedSwath;
        /// <summary>
        /// One entry per possible byte value, filled once in the static constructor; CountDrops()
        /// adds the entry for each load byte.
        /// </summary>
        private static int[] dropCountLookupTable;
        /// <summary>
        /// Copies the list of references, so both swaths share the same HeadLoad objects and
        /// BlankLoads on one blanks the other's loads too. The header is not copied and stays null,
        /// and the reversed flag starts false whatever the source had.
        /// </summary>
        public HeadSwath(HeadSwath copy)
        {
            headLoads = new List<HeadLoad>(copy.headLoads);
            reversedSwath = false;
        }

        public HeadSwath()
        {
            headLoads = new List<HeadLoad>();
            reversedSwath = false;
        }

        public void Add(HeadLoad load)
        {
            headLoads.Add(load);
        }

        public void AddRange(HeadLoad[] loadArray)
        {
            headLoads.AddRange(loadArray);
        }

        public void AddRange(List<HeadLoad> loadList)
        {
            headLoads.AddRange(loadList);
        }

        /// <summary>
        /// Empties the load list and resets the reversed flag but leaves the header list in place,
        /// so a following ToBytes still writes the header.
        /// </summary>
        public void Clear()
        {
            headLoads.Clear();
            reversedSwath = false;
        }

        /// <summary>
        /// Keeps the number of loads and the same objects, calling Clear on each one, unlike Clear
        /// above, which drops them from the list.
        /// </summary>
        public void BlankLoads()
        {
            int count = headLoads.Count;
            for (int i = 0; i < count; i++)
            {
                headLoads[i].Clear();
            }
        }

        /// <summary>
        /// Flips the load order in place and marks the swath reversed; SetReversed changes only the
        /// flag without touching the order.
        /// </summary>
        public void Reverse()
        {
            headLoads.Reverse();
            reversedSwath = true;
        }

        /// <summary>
        /// MarshalAs U1 makes interop callers pass the flag as a single byte; managed callers are
        /// unaffected.
        /// </summary>
        public void SetReversed([MarshalAs(UnmanagedType.U1)]bool reversed)
        {
            reversedSwath = reversed;
        }

        /// <summary>
        /// The loadSize argument is used only when the list is empty; otherwise every new load
        /// takes the length of the first load's LoadData. Example: with 64-byte loads,
        /// PadHeadLoads(2, 32) appends two 64-byte loads. A zero or negative count adds nothing.
        /// </summary>
        public void PadHeadLoads(int loadsToAdd, int loadSize)
        {
            if (headLoads.Count > 0)
            {
                loadSize = headLoads[0].LoadData.Length;
            }
            for (int i = loadsToAdd; i > 0; i--)
            {
                headLoads.Add(new HeadLoad(loadSize));
            }
        }

        /// <summary>
        /// Same as the overload above, with 32 as the size for an empty swath.
        /// </summary>
        public void PadHeadLoads(int loadsToAdd)
        {
            int loadSize = 32;
            if (headLoads.Count > 0)
            {
                loadSize = headLoads[0].LoadData.Length;
            }
            for (int i = loadsToAdd; i > 0; i--)
            {
                headLoads.Add(new HeadLoad(loadSize));
            }
        }
        /// <summary>
        /// Each pass inserts a new load at index 0, so the blank loads end up ahead of all existing
        /// ones. They are all the same size, so their order among themselves makes no difference.
        /// Each Insert shifts the whole list.
        /// </summary>
        public void PadHeadLoadsFront(int loadsToAdd, int loadSize)
        {
            if (headLoads.Count > 0)
            {
                loadSize = headLoads[0].LoadData.Length;
            }
            for (int i = loadsToAdd; i > 0; i--)
            {
                headLoads.Insert(0, new HeadLoad(loadSize));
            }
        }

        /// <summary>
        /// Front counterpart of PadHeadLoads(int), with 32 as the size for an empty swath.
        /// </summary>
        public void PadHeadLoadsFront(int loadsToAdd)
        {
            int loadSize = 32;
            if (headLoads.Count > 0)
            {
                loadSize = headLoads[0].LoadData.Length;
            }
            for (int i = loadsToAdd; i > 0; i--)
            {
                headLoads.Insert(0, new HeadLoad(loadSize));
            }
        }


        /// <summary>
        /// Trims from the end. Example: with 5 loads, RemoveHeadLoads(2) calls RemoveRange(3, 2)
        /// and keeps indices 0 to 2. A count at or above Count empties the list instead of
        /// throwing, while a negative count reaches RemoveRange, which throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public void RemoveHeadLoads(int loadsToRemove)
        {
            if (loadsToRemove < headLoads.Count)
                headLoads.RemoveRange(headLoads.Count - loadsToRemove, loadsToRemove);
            else
                headLoads.Clear();
        }

        /// <summary>
        /// Trims from the front with the same limits as RemoveHeadLoads: RemoveRange(0, n) keeps
        /// the last Count - n loads, and n at or above Count empties the list.
        /// </summary>
        public void RemoveHeadLoadsFront(int loadsToRemove)
        {
            if (loadsToRemove < headLoads.Count)
                headLoads.RemoveRange(0, loadsToRemove);
            else
                headLoads.Clear();
        }

        /// <summary>
        /// Adds lookupTable[b] for every byte b of every load; header bytes are not counted and an
        /// empty swath returns 0. The table needs at least 256 entries, or a high byte value throws
        /// IndexOutOfRangeException. The sum is kept in a double, so it does not wrap the way an
        /// int total could. Example with the built-in table: a single load {3, 255} gives 2 + 8 =
        /// 10.
        /// </summary>
        public double CountDrops(int[] lookupTable)
        {
            int i;
            double sum = 0;
            int count = headLoads.Count;
            for (i = 0; i < count; i++)
            {
                byte[] array = headLoads[i].LoadData;
                int arrayLength = array.Length;
                for (int j = 0; j < arrayLength; j++)
                {
                    sum += lookupTable[array[j]];
                }
            }
            return sum;
        }

        /// <summary>
        /// Uses the table from the static constructor.
        /// </summary>
        public double CountDrops()
        {
            return CountDrops(dropCountLookupTable);
        }

        /// <summary>
        /// The total size is load bytes plus header bytes, rounded up to a multiple of alignSize;
        /// bytes past the copied data stay zero from array creation. An empty swath with no header
        /// gives a zero-length array, and alignSize 0 throws DivideByZeroException.
        /// </summary>
        public byte[] ToBytes(int alignSize)
        {
            int i, j, loadCount, headerCount = 0, dataSize = 0;
            byte[] loadData, returnData;
            loadCount = headLoads.Count;
            for (i = 0; i < loadCount; i++)
            {
                dataSize += headLoads[i].LoadData.Length;
            }
            if (cs != null)
            {
                headerCount = cs.Count;
                dataSize += headerCount;
            }
            // Example: a 10-byte header and three 100-byte loads give 310, and with alignSize 512,
            // ((310 + 511) / 512) * 512 = 512, so the last 202 bytes stay zero.
            dataSize = ((dataSize + alignSize - 1) / alignSize) * alignSize;
            returnData = new byte[dataSize];
            //copy header first
            for (i = 0; i < headerCount; i++)
            {
                returnData[i] = cs[i];
            }
            // i is not reset: it ends the header loop equal to headerCount, so the first load
            // lands right after the header, and each copy advances it by that load's length.
            for (j = 0; j < loadCount; j++)
            {
                loadData = headLoads[j].LoadData;
                Buffer.BlockCopy(loadData, 0, returnData, i, loadData.Length);
                i += loadData.Length;
            }
            return returnData;
        }

        /// <summary>
        /// Aligns to 512 bytes.
        /// </summary>
        public byte[] ToBytes()
        {
            return ToBytes(512);
        }

        /// <summary>
        /// Returns null rather than throwing when index is at or past Count; a negative index still
        /// reaches the list indexer, which throws ArgumentOutOfRangeException.
        /// </summary>
        public HeadLoad this[int index]
        {
            get
            {
                if (headLoads.Count > index)
                    return headLoads[index];
                return null;
            }
        }

        public int Count { get { return headLoads.Count; } }

        public bool Reversed
        {
            // MarshalAs U1 returns the flag as one byte to interop callers.
            [return: MarshalAs(UnmanagedType.U1)]
            get { return reversedSwath; }
        }

        /// <summary>
        /// Get and set share the caller's list, so later changes to it show up in the next ToBytes;
        /// assigning null drops the header.
        /// </summary>
        public List<byte> Header
        {
            get { return cs; }
            set { cs = value; }
        }

        /// <summary>
        /// Runs once before the type is first used, so CountDrops() sees a filled table.
        /// </summary>
        static HeadSwath()
        {
            #region compute drop count lookup table
            // Every index from 0 to 255 is assigned below, so each byte value has an entry.
            dropCountLookupTable = new int[256];
            dropCountLookupTable[0] = 0;
            dropCountLookupTable[1] = 1;
            dropCountLookupTable[2] = 1;
            dropCountLookupTable[3] = 2;
            dropCountLookupTable[4] = 1;
            dropCountLookupTable[5] = 2;
            dropCountLookupTable[6] = 2;
            dropCountLookupTable[7] = 3;
            dropCountLookupTable[8] = 1;
            dropCountLookupTable[9] = 2;
            dropCountLookupTable[10] = 2;
            dropCountLookupTable[11] = 3;
            dropCountLookupTable[12] = 2;
            dropCountLookupTable[13] = 3;
            dropCountLookupTable[14] = 3;
            dropCountLookupTable[15] = 4;
            dropCountLookupTable[16] = 1;
            dropCountLookupTable[17] = 2;
            dropCountLookupTable[18] = 2;
            dropCountLookupTable[19] = 3;
            dropCountLookupTable[20] = 2;
            dropCountLookupTable[21] = 3;
            dropCountLookupTable[22] = 3;
            dropCountLookupTable[23] = 4;
            dropCountLookupTable[24] = 2;
            dropCountLookupTable[25] = 3;
            dropCountLookupTable[26] = 3;
            dropCountLookupTable[27] = 4;
            dropCountLookupTable[28] = 3;
            dropCountLookupTable[29] = 4;
            dropCountLookupTable[30] = 4;
            dropCountLookupTable[31] = 5;
            dropCountLookupTable[32] = 1;
            dropCountLookupTable[33] = 2;
            dropCountLookupTable[34] = 2;
            dropCountLookupTable[35] = 3;
            dropCountLookupTable[36] = 2;
            dropCountLookupTable[37] = 3;
            dropCountLookupTable[38] = 3;
            dropCountLookupTable[39] = 4;
            dropCountLookupTable[40] = 2;
            dropCountLookupTable[41] = 3;
            dropCountLookupTable[42] = 3;
            dropCountLookupTable[43] = 4;
            dropCountLookupTable[44] = 3;
            dropCountLookupTable[45] = 4;
            dropCountLookupTable[46] = 4;
            dropCountLookupTable[47] = 5;
            dropCountLookupTable[48] = 2;
            dropCountLookupTable[49] = 3;
            dropCountLookupTable[50] = 3;
            dropCountLookupTable[51] = 4;
            dropCountLookupTable[52] = 3;
            dropCountLookupTable[53] = 4;
            dropCountLookupTable[54] = 4;
            dropCountLookupTable[55] = 5;
            dropCountLookupTable[56] = 3;
            dropCountLookupTable[57] = 4;
            dropCountLookupTable[58] = 4;
            dropCountLookupTable[59] = 5;
            dropCountLookupTable[60] = 4;
            dropCountLookupTable[61] = 5;
            dropCountLookupTable[62] = 5;
            dropCountLookupTable[63] = 6;
            dropCountLookupTable[64] = 1;
            dropCountLookupTable[65] = 2;
            dropCountLookupTable[66] = 2;
            dropCountLookupTable[67] = 3;
            dropCountLookupTable[68] = 2;
            dropCountLookupTable[69] = 3;
            dropCountLookupTable[70] = 3;
            dropCountLookupTable[71] = 4;
            dropCountLookupTable[72] = 2;
            dropCountLookupTable[73] = 3;
            dropCountLookupTable[74] = 3;
            dropCountLookupTable[75] = 4;
            dropCountLookupTable[76] = 3;
            dropCountLookupTable[77] = 4;
            dropCountLookupTable[78] = 4;
            dropCountLookupTable[79] = 5;
            dropCountLookupTable[80] = 2;
            dropCountLookupTable[81] = 3;
            dropCountLookupTable[82] = 3;
            dropCountLookupTable[83] = 4;
            dropCountLookupTable[84] = 3;
            dropCountLookupTable[85] = 4;
            dropCountLookupTable[86] = 4;
            dropCountLookupTable[87] = 5;
            dropCountLookupTable[88] = 3;
            dropCountLookupTable[89] = 4;
            dropCountLookupTable[90] = 4;
            dropCountLookupTable[91] = 5;
            dropCountLookupTable[92] = 4;
            dropCountLookupTable[93] = 5;
            dropCountLookupTable[94] = 5;
            dropCountLookupTable[95] = 6;
            dropCountLookupTable[96] = 2;
            dropCountLookupTable[97] = 3;
            dropCountLookupTable[98] = 3;
            dropCountLookupTable[99] = 4;
            dropCountLookupTable[100] = 3;
            dropCountLookupTable[101] = 4;
            dropCountLookupTable[102] = 4;
            dropCountLookupTable[103] = 5;
            dropCountLookupTable[104] = 3;
            dropCountLookupTable[105] = 4;
            dropCountLookupTable[106] = 4;
            dropCountLookupTable[107] = 5;
            dropCountLookupTable[108] = 4;
            dropCountLookupTable[109] = 5;
            dropCountLookupTable[110] = 5;
            dropCountLookupTable[111] = 6;
            dropCountLookupTable[112] = 3;
            dropCountLookupTable[113] = 4;
            dropCountLookupTable[114] = 4;
            dropCountLookupTable[115] = 5;
            dropCountLookupTable[116] = 4;
            dropCountLookupTable[117] = 5;
            dropCountLookupTable[118] = 5;
            dropCountLookupTable[119] = 6;
            dropCountLookupTable[120] = 4;
            dropCountLookupTable[121] = 5;
            dropCountLookupTable[122] = 5;
            dropCountLookupTable[123] = 6;
            dropCountLookupTable[124] = 5;
            dropCountLookupTable[125] = 6;
            dropCountLookupTable[126] = 6;
            dropCountLookupTable[127] = 7;
            dropCountLookupTable[128] = 1;
            dropCountLookupTable[129] = 2;
            dropCountLookupTable[130] = 2;
            dropCountLookupTable[131] = 3;
            dropCountLookupTable[132] = 2;
            dropCountLookupTable[133] = 3;
            dropCountLookupTable[134] = 3;
            dropCountLookupTable[135] = 4;
            dropCountLookupTable[136] = 2;
            dropCountLookupTable[137] = 3;
            dropCountLookupTable[138] = 3;
            dropCountLookupTable[139] = 4;
            dropCountLookupTable[140] = 3;
            dropCountLookupTable[141] = 4;
            dropCountLookupTable[142] = 4;
            dropCountLookupTable[143] = 5;
            dropCountLookupTable[144] = 2;
            dropCountLookupTable[145] = 3;
            dropCountLookupTable[146] = 3;
            dropCountLookupTable[147] = 4;
            dropCountLookupTable[148] = 3;
            dropCountLookupTable[149] = 4;
            dropCountLookupTable[150] = 4;
            dropCountLookupTable[151] = 5;
            dropCountLookupTable[152] = 3;
            dropCountLookupTable[153] = 4;
            dropCountLookupTable[154] = 4;
            dropCountLookupTable[155] = 5;
            dropCountLookupTable[156] = 4;
            dropCountLookupTable[157] = 5;
            dropCountLookupTable[158] = 5;
            dropCountLookupTable[159] = 6;
            dropCountLookupTable[160] = 2;
            dropCountLookupTable[161] = 3;
            dropCountLookupTable[162] = 3;
            dropCountLookupTable[163] = 4;
            dropCountLookupTable[164] = 3;
            dropCountLookupTable[165] = 4;
            dropCountLookupTable[166] = 4;
            dropCountLookupTable[167] = 5;
            dropCountLookupTable[168] = 3;
            dropCountLookupTable[169] = 4;
            dropCountLookupTable[170] = 4;
            dropCountLookupTable[171] = 5;
            dropCountLookupTable[172] = 4;
            dropCountLookupTable[173] = 5;
            dropCountLookupTable[174] = 5;
            dropCountLookupTable[175] = 6;
            dropCountLookupTable[176] = 3;
            dropCountLookupTable[177] = 4;
            dropCountLookupTable[178] = 4;
            dropCountLookupTable[179] = 5;
            dropCountLookupTable[180] = 4;
            dropCountLookupTable[181] = 5;
            dropCountLookupTable[182] = 5;
            dropCountLookupTable[183] = 6;
            dropCountLookupTable[184] = 4;
            dropCountLookupTable[185] = 5;
            dropCountLookupTable[186] = 5;
            dropCountLookupTable[187] = 6;
            dropCountLookupTable[188] = 5;
            dropCountLookupTable[189] = 6;
            dropCountLookupTable[190] = 6;
            dropCountLookupTable[191] = 7;
            dropCountLookupTable[192] = 2;
            dropCountLookupTable[193] = 3;
            dropCountLookupTable[194] = 3;
            dropCountLookupTable[195] = 4;
            dropCountLookupTable[196] = 3;
            dropCountLookupTable[197] = 4;
            dropCountLookupTable[198] = 4;
            dropCountLookupTable[199] = 5;
            dropCountLookupTable[200] = 3;
            dropCountLookupTable[201] = 4;
            dropCountLookupTable[202] = 4;
            dropCountLookupTable[203] = 5;
            dropCountLookupTable[204] = 4;
            dropCountLookupTable[205] = 5;
            dropCountLookupTable[206] = 5;
            dropCountLookupTable[207] = 6;
            dropCountLookupTable[208] = 3;
            dropCountLookupTable[209] = 4;
            dropCountLookupTable[210] = 4;
            dropCountLookupTable[211] = 5;
            dropCountLookupTable[212] = 4;
            dropCountLookupTable[213] = 5;
            dropCountLookupTable[214] = 5;
            dropCountLookupTable[215] = 6;
            dropCountLookupTable[216] = 4;
            dropCountLookupTable[217] = 5;
            dropCountLookupTable[218] = 5;
            dropCountLookupTable[219] = 6;
            dropCountLookupTable[220] = 5;
            dropCountLookupTable[221] = 6;
            dropCountLookupTable[222] = 6;
            dropCountLookupTable[223] = 7;
            dropCountLookupTable[224] = 3;
            dropCountLookupTable[225] = 4;
            dropCountLookupTable[226] = 4;
            dropCountLookupTable[227] = 5;
            dropCountLookupTable[228] = 4;
            dropCountLookupTable[229] = 5;
            dropCountLookupTable[230] = 5;
            dropCountLookupTable[231] = 6;
            dropCountLookupTable[232] = 4;
            dropCountLookupTable[233] = 5;
            dropCountLookupTable[234] = 5;
            dropCountLookupTable[235] = 6;
            dropCountLookupTable[236] = 5;
            dropCountLookupTable[237] = 6;
            dropCountLookupTable[238] = 6;
            dropCountLookupTable[239] = 7;
            dropCountLookupTable[240] = 4;
            dropCountLookupTable[241] = 5;
            dropCountLookupTable[242] = 5;
            dropCountLookupTable[243] = 6;
            dropCountLookupTable[244] = 5;
            dropCountLookupTable[245] = 6;
            dropCountLookupTable[246] = 6;
            dropCountLookupTable[247] = 7;
            dropCountLookupTable[248] = 5;
            dropCountLookupTable[249] = 6;
            dropCountLookupTable[250] = 6;
            dropCountLookupTable[251] = 7;
            dropCountLookupTable[252] = 6;
            dropCountLookupTable[253] = 7;
            dropCountLookupTable[254] = 7;
            dropCountLookupTable[255] = 8;
            #endregion
        }








    }
}
