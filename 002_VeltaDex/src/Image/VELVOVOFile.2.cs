/*
 * Reads and writes a bitmap print file made of bit-packed colour planes, and keeps a small preview
 * image in a fixed block ahead of the line data. Header reads and writes set the preview block's
 * offset and size for version 6 files, and a successful header read then loads the preview.
 * ReadLine finds a row's plane by its byte offset and can widen it by the horizontal scale factor.
 * WriteLineCompress narrows planes before WriteLine appends them. CreateImagePreview samples four
 * planes through ReadLine, shrinks and converts each sampled row to RGB, and paints it into the
 * preview bitmap.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Windows.Forms;
using CppTypes;

namespace VeltaDex.Image
{
    public class VELVOVOFile2 : VELVOVOFile, IDisposable
    {
        /// <summary>
        /// Preview image; null until a read succeeds or CreateImagePreview builds one, and handed
        /// out as is by Preview.
        /// </summary>
        protected Bitmap imagePreview;

        protected VELVOVOFile2()
            : base()
        { }

        public VELVOVOFile2(string path, FileMode mode, FileAccess access)
            : base(path, mode, access)
        { }

        public VELVOVOFile2(string path, FileMode mode, FileAccess access, ColorMap map)
            : this(path, mode, access)
        {
            // colorMap is replaced only after the chained constructors have run, so work done in
            // them sees the earlier map.
            colorMap = new ColorMap(map);
        }

        public VELVOVOFile2(string path, FileMode mode, FileAccess access, string[] colors)
            : this(path, mode, access)
        {
            colorMap = new ColorMap(colors);
        }

        public VELVOVOFile2(string path, FileMode mode, FileAccess access, List<string> colors)
            : this(path, mode, access)
        {
            colorMap = new ColorMap(colors);
        }

        public override void Dispose()
        {
            // Closes only the file stream.
            if (velvovoStream != null)
                velvovoStream.Close();
        }

        protected override bool ReadHeaderFromFile()
        {
            bool res = base.ReadHeaderFromFile();
            // From version 6 the preview block spans 524288 bytes from offset 1024, and row data
            // starts after the header plus that block.
            if (version >= 6d)
            {
                previewOffset = 1024L;
                previewBlockSize = 524288L;
            }
            if (version >= 6d)
            {
                // The preview is read only when the base header read succeeded, so a bad header
                // never causes a preview read.
                if (res)
                    ReadImagePreview();
            }
            return res;
        }

        public override bool WriteHeaderToFile()
        {
            // Writing moves any older file up to version 6 with the larger header size, so the
            // header always describes a preview block.
            if (version < 6d)
            {
                version = 6d;
                headerSize = VELVOVOFile.Version2HeaderSize;
            }

            // Set before the base write so the written header and later line offsets use the same
            // preview geometry.
            previewOffset = 1024L;
            previewBlockSize = 524288L;

            return base.WriteHeaderToFile();
        }

        protected virtual bool ReadImagePreview()
        {
            velvovoStream.Seek(previewOffset, SeekOrigin.Begin);
            velvovoStream.Seek(previewOffset, SeekOrigin.Begin);
            try
            {
                byte[] previewBuffer = new byte[previewBlockSize];
                velvovoStream.Read(previewBuffer, 0, (int)previewBlockSize);
                MemoryStream mstream = new MemoryStream(previewBuffer);
                // A block starting with the BMP signature, as WriteImagePreview writes it, is
                // decoded directly; anything else goes to the restricted deserializer.
                if (previewBuffer[0] == 'B' && previewBuffer[1] == 'M')	// Bitmap preview
                    imagePreview = new Bitmap(mstream);
                else // Serialized preview
                {
                    BinaryFormatter bf = new BinaryFormatter();
                    // The binder limits deserialization to Bitmap; any other type throws, and the
                    // catch below turns that into a null preview.
                    bf.Binder = new PreviewBinder();
                    imagePreview = (Bitmap)bf.Deserialize(mstream);
                }

                // Reading Flags throws when the cast gave null, so the catch handles that case
                // too.
                int flag = imagePreview.Flags;
            }
            catch
            {
                imagePreview = null;
                // On failure the stream is left where row data starts, headerSize plus the preview
                // block size.
                velvovoStream.Seek(headerSize + previewBlockSize, SeekOrigin.Begin);
            }
            if (imagePreview != null)
                return true;
            return false;
        }

        public virtual bool WriteImagePreview()
        {
            if (imagePreview == null)
                CreateImagePreview();

            // Fill with zeros first
            velvovoStream.Seek(previewOffset, SeekOrigin.Begin);
            // Zeroing the whole block first means bytes past the end of the saved BMP read back as
            // zeros.
            for (long i = 0; i < previewBlockSize; i++)
            {
                velvovoStream.WriteByte(0);
            }

            velvovoStream.Seek(previewOffset, SeekOrigin.Begin);
            imagePreview.Save(velvovoStream, ImageFormat.Bmp);

            return true;
        }

        protected virtual void CreateImagePreview()
        {
            int horizontalByteWidth, verticalByteHeight, workingBufferHeight, workingBufferWidth, bulkSkip, lineSkip;
            int lineNum = 0;
            int bmpCurrentLine = 0;
            // The preview's longer side is 64 bytes, which is 512 pixels.
            int MAX_WIDTH = 64;
            int i;

            //buffers to read line solids
            byte[] tBlack = null;
            byte[] tMageneta = null;
            byte[] tYellow = null;
            byte[] tCyan = null;

            // compressed versions
            byte[] compBlack = new byte[MAX_WIDTH];
            byte[] compMageneta = new byte[MAX_WIDTH];
            byte[] compYellow = new byte[MAX_WIDTH];
            byte[] compCyan = new byte[MAX_WIDTH];

            double hAspect, vAspect;

            //clean out buffer if needed.
            if (imagePreview != null)
            {
                // Any earlier preview is disposed so rebuilding does not keep two bitmaps.
                imagePreview.Dispose();
                imagePreview = null;
            }

            // Widths round up to whole bytes; 4000 dots give 500 bytes, and 4001 give 501.
            horizontalByteWidth = (int)HorizontalDots / 8;
            if ((HorizontalDots % 8) != 0)
                horizontalByteWidth++;
            verticalByteHeight = (int)VerticalDots / 8;
            if ((VerticalDots % 8) != 0)
                verticalByteHeight++;

            tBlack = new byte[horizontalByteWidth];
            tMageneta = new byte[horizontalByteWidth];
            tYellow = new byte[horizontalByteWidth];
            tCyan = new byte[horizontalByteWidth];

            //make the temporary buffer smaller

            if (HorizontalDots >= VerticalDots)
            {
                hAspect = (double)HorizontalDots / (double)VerticalDots;
                workingBufferWidth = MAX_WIDTH;
                workingBufferHeight = (int)Math.Floor(workingBufferWidth / hAspect);
            }
            else
            {
                vAspect = (double)VerticalDots / (double)HorizontalDots;
                workingBufferHeight = MAX_WIDTH;
                workingBufferWidth = (int)Math.Floor(workingBufferHeight / vAspect);
            }
            // With 500 by 250 bytes, bulkSkip is floor(500/64) = 7 and lineSkip is floor(250/32) =
            // 7, so every seventh byte and line is sampled.
            bulkSkip = (int)Math.Floor((double)horizontalByteWidth / workingBufferWidth);
            lineSkip = (int)Math.Floor((double)verticalByteHeight / workingBufferHeight);

            imagePreview = new System.Drawing.Bitmap((int)(workingBufferWidth) * 8, (int)workingBufferHeight * 8, PixelFormat.Format16bppRgb555);

            int totalLines = (int)(VerticalDots);
            int row = 0;

            while (row < totalLines && lineNum < totalLines && bmpCurrentLine < imagePreview.Height)
            {
                // Clearing first makes a short read, which returns before the buffer is filled,
                // draw as a blank row instead of the previous one.
                for (int zeroIt = 0; zeroIt < horizontalByteWidth; zeroIt++)
                {
                    tBlack[zeroIt] = 0;
                    tMageneta[zeroIt] = 0;
                    tYellow[zeroIt] = 0;
                    tCyan[zeroIt] = 0;
                }

                ReadLine(lineNum, 0, ref tBlack, horizontalByteWidth);
                ReadLine(lineNum, 1, ref tMageneta, horizontalByteWidth);
                ReadLine(lineNum, 2, ref tYellow, horizontalByteWidth);
                ReadLine(lineNum, 3, ref tCyan, horizontalByteWidth);

                //truncate lines
                CompressLine(tBlack, compBlack, bulkSkip);
                CompressLine(tMageneta, compMageneta, bulkSkip);
                CompressLine(tYellow, compYellow, bulkSkip);
                CompressLine(tCyan, compCyan, bulkSkip);

                //then convert
                UpdateBMP(ConvertImageLine(compBlack, compMageneta, compYellow, compCyan, MAX_WIDTH), bmpCurrentLine);
                bmpCurrentLine++;
                lineNum = (int)(lineNum + lineSkip);
                row++;
            }
        }

        /// <summary>
        /// Copies every skip-th byte, since the body adds skip minus one and the loop adds one;
        /// with skip 7 it takes bytes 0, 7, 14 and so on, up to compress.Length entries.
        /// </summary>
        private void CompressLine(byte[] line, byte[] compress, int skip)
        {
            int j = 0;
            for (int i = 0; (i < line.Length && j < compress.Length); i++, j++)
            {
                // The compressed arrays are reused across rows, so entries this call does not
                // reach keep their earlier values.
                compress[j] = line[i];
                i += (skip - 1);
            }
        }

        private RGBVector[] ConvertImageLine(byte[] cLine, byte[] mLine, byte[] yLine, byte[] kLine, long bytesPerLine)
        {
            RGBVector[] tRGB = null;
            CMYKVector tCMYK = new CMYKVector();

            tRGB = new RGBVector[bytesPerLine * 8];

            for (int cnt = 0; cnt < bytesPerLine; cnt++)
            {
                for (int j = 0; j < 8; j++)
                {
                    tCMYK.Clear();
                    // Bits are read from most significant first, so bit 7 of byte cnt becomes
                    // pixel cnt*8.
                    if ((cLine[cnt] & (128 >> j)) != 0)
                        tCMYK.C = 1;
                    if ((mLine[cnt] & (128 >> j)) != 0)
                        tCMYK.M = 1;
                    if ((yLine[cnt] & (128 >> j)) != 0)
                        tCMYK.Y = 1;
                    if ((kLine[cnt] & (128 >> j)) != 0)
                        tCMYK.K = 1;

                    // With one-bit channels, K alone gives black, C alone gives (0,255,255), and
                    // no bits give white.
                    tRGB[cnt * 8 + j] = tCMYK.ConvertToRGB();
                }
            }

            return tRGB;
        }

        private void UpdateBMP(RGBVector[] line, int lineNumber)
        {
            // Clamped to the bitmap width, which is below 512 when the height is the longer side.
            for (int i = 0; i < line.Length && i < imagePreview.Width; i++)
            {
                imagePreview.SetPixel(i, lineNumber, Color.FromArgb(line[i].R, line[i].G, line[i].B));
            }
        }

        public override int ReadLine(long lineNum, int color, ref byte[] readBuff, long max_wcount)
        {
            long bytesPerLine;
            long lineOffset = 0;
            long totalBytesPerLine = 0, replicationOffset = 0, linePos = 0;
            byte[] tempBuf;
            int fileBytesRead = 0;


            if (fileAccess == FileAccess.Read || fileAccess == FileAccess.ReadWrite)
            {
                // In low-resolution mode the stored row width comes from OrigHDots rather than
                // hDots.
                if (lowResFlag == true)
                {
                    bytesPerLine = OrigHDots / 8;
                    if ((OrigHDots % 8) != 0)
                        bytesPerLine++;
                }
                else
                {
                    bytesPerLine = hDots / 8;
                    if ((hDots % 8) != 0)
                        bytesPerLine++;
                }


                lineOffset = lineNum / yScaleFactor;

                // Each stored row holds every colour plane in turn; with 13-byte planes and 4
                // colours, row 5 colour 2 starts at 5*52 + 2*13 = 286 bytes into the data.
                totalBytesPerLine = bytesPerLine * colorMap.NumberOfColors;
                replicationOffset = totalBytesPerLine * lineOffset;
                linePos = replicationOffset + bytesPerLine * color;

                if (version >= 6d)
                    lineOffset = headerSize + previewBlockSize + linePos;
                else
                    lineOffset = headerSize + linePos;
                // tempBuf keeps the full stored width even when max_wcount caps how many bytes are
                // read into it.
                tempBuf = new byte[bytesPerLine];
                velvovoStream.Seek(lineOffset, SeekOrigin.Begin);
                if (bytesPerLine > max_wcount)
                {
                    bytesPerLine = max_wcount;
                }

                // The read goes through fileIn after seeking velvovoStream, so it relies on fileIn
                // reading at that stream's position.
                fileBytesRead = fileIn.Read(tempBuf, 0, (int)bytesPerLine);
                if (fileBytesRead != bytesPerLine)
                {
                    // On a short read the count is returned and readBuff is left as it was.
                    return fileBytesRead; //Hey, we need the little bit read.
                }

                switch (xScaleFactor)
                {
                    case 2:
                        // The returned count is scaled to the expanded size the expander writes
                        // into readBuff.
                        fileBytesRead = (fileBytesRead * 2);
                        this.ByteExpanderx2(tempBuf, readBuff);
                        break;
                    case 3:
                        // For this factor and the default case the caller's reference is replaced
                        // by tempBuf, so readBuff gets the stored width.
                        readBuff = tempBuf;
                        break;
                    case 4:
                        fileBytesRead = (fileBytesRead * 4);
                        this.ByteExpanderx4(tempBuf, readBuff);
                        break;
                    case 8:
                        fileBytesRead = (fileBytesRead * 8);
                        this.ByteExpanderx8(tempBuf, readBuff);
                        break;
                    case 16:
                        fileBytesRead = (fileBytesRead * 16);
                        this.ByteExpanderx16(tempBuf, readBuff);
                        break;
                    case 32:
                        fileBytesRead = (fileBytesRead * 32);
                        this.ByteExpanderx32(tempBuf, readBuff);
                        break;
                    default:
                        readBuff = tempBuf;
                        break;
                }
            }
            return fileBytesRead;
        }

        public override void ReadNativeLine(int lineNum, int color, ref byte[] readBuff, long max_wcount)
        {
            long bytesPerLine;
            long lineOffset = 0;
            long totalBytesPerLine = 0, replicationOffset = 0, linePos = 0;


            if (fileAccess == FileAccess.Read || fileAccess == FileAccess.ReadWrite)
            {
                // Native reads always use the stored width from OrigHDots and do no expansion.
                bytesPerLine = OrigHDots / 8;
                if ((OrigHDots % 8) != 0)
                    bytesPerLine++;

                lineOffset = lineNum / yScaleFactor;

                totalBytesPerLine = bytesPerLine * colorMap.NumberOfColors;
                replicationOffset = totalBytesPerLine * lineOffset;
                linePos = replicationOffset + bytesPerLine * color;

                if (version >= 6d)
                    lineOffset = headerSize + previewBlockSize + linePos;
                else
                    lineOffset = headerSize + linePos;
                velvovoStream.Seek(lineOffset, SeekOrigin.Begin);
                if (bytesPerLine > max_wcount)
                {
                    bytesPerLine = max_wcount;
                }

                // readBuff is replaced with a new array of the bytes read.
                readBuff = fileIn.ReadBytes((int)bytesPerLine);
            }
        }

        public override void WriteLine(int lineNum, List<byte[]> lineBufs)
        {
            if (fileAccess == FileAccess.ReadWrite || fileAccess == FileAccess.Write)
            {
                // lineNum is not used; every write appends at the end of the file.
                velvovoStream.Seek(0, SeekOrigin.End);
                // Padding up to previewOffset plus previewBlockSize makes the first row land after
                // the preview block; ReadLine looks for rows at headerSize plus that block, and
                // the two match only when headerSize equals previewOffset.
                while (velvovoStream.Position < (previewBlockSize + previewOffset))
                    velvovoStream.WriteByte(0);
                foreach (byte[] lbuf in lineBufs)
                {
                    fileOut.Write(lbuf);
                }

                velvovoStream.Flush();
            }
        }

        public override void WriteLineCompress(int lineNum, List<byte[]> lineBufs)
        {
            List<byte[]> outBufs;
            // Output buffers use the stored width from OrigHDots, because the compressors shrink
            // each expanded line by xScaleFactor.
            long readBytesPerLine = (OrigHDots / 8);
            long writeBytesPerLine = (hDots / 8);

            if ((OrigHDots % 8) != 0)
                readBytesPerLine++;
            if ((hDots % 8) != 0)
                writeBytesPerLine++;

            if ((fileAccess == FileAccess.Write) || (fileAccess == FileAccess.ReadWrite))
            {
                outBufs = new List<byte[]>();
                for (int cnt = 0; cnt < lineBufs.Count; cnt++)
                    outBufs.Add(new byte[readBytesPerLine]);
                switch (xScaleFactor)
                {
                    case 2:
                        for (int cnt = 0; cnt < lineBufs.Count; cnt++)
                            this.ByteCompressorx2(lineBufs[cnt], outBufs[cnt]);
                        break;
                    case 4:
                        for (int cnt = 0; cnt < lineBufs.Count; cnt++)
                            this.ByteCompressorx4(lineBufs[cnt], outBufs[cnt]);
                        break;
                    case 8:
                        for (int cnt = 0; cnt < lineBufs.Count; cnt++)
                            this.ByteCompressorx8(lineBufs[cnt], outBufs[cnt]);
                        break;
                    case 16:
                        for (int cnt = 0; cnt < lineBufs.Count; cnt++)
                            this.ByteCompressorx16(lineBufs[cnt], outBufs[cnt]);
                        break;
                    case 32:
                        for (int cnt = 0; cnt < lineBufs.Count; cnt++)
                            this.ByteCompressorx32(lineBufs[cnt], outBufs[cnt]);
                        break;
                    default:
                        // With no matching factor the input buffers are written unchanged.
                        outBufs = lineBufs;
                        break;
                }
                // Lines are written in list order, one buffer per colour plane, which matches the
                // per-row plane layout ReadLine expects.
                this.WriteLine(lineNum, outBufs);
            }
        }

        public override void WriteNextLine(byte[] lineBuff)
        {
            if (fileAccess == FileAccess.ReadWrite || fileAccess == FileAccess.Write)
            {
                velvovoStream.Seek(0, SeekOrigin.End);

                // The same padding as WriteLine, so a first row written here also starts after the
                // preview block.
                while (velvovoStream.Position < (previewBlockSize + previewOffset))
                    velvovoStream.WriteByte(0);

                fileOut.Write(lineBuff);
                // This path flushes the writer, while WriteLine flushes the stream.
                fileOut.Flush();
            }
        }

        public virtual Bitmap Preview
        {
            get
            {
                return imagePreview;
            }
        }

        private sealed class PreviewBinder : SerializationBinder
        {
            public override Type BindToType(string assemblyName, string typeName)
            {
                // The match is on the full type name only; the assembly name is ignored.
                if (typeName == typeof(Bitmap).FullName)
                    return typeof(Bitmap);
                throw new SerializationException("Unexpected type in preview: " + typeName);
            }
        }
    }

    /// <summary>
    /// Holds one pixel's CMYK channels, each 0 or 1 as ConvertImageLine sets them.
    /// </summary>
    class CMYKVector
    {
        int c, m, y, k;
        int tempc, tempm, tempy;

        public CMYKVector()
        {
        }

        public int C
        {
            get { return c; }
            set { c = value; }
        }

        public int M
        {
            get { return m; }
            set { m = value; }
        }

        public int Y
        {
            get { return y; }
            set { y = value; }
        }

        public int K
        {
            get { return k; }
            set { k = value; }
        }

        public RGBVector ConvertToRGB()
        {
            RGBVector convert = new RGBVector();

            // Folds K into each channel with integer arithmetic: k = 1 makes each temp value 1,
            // and k = 0 leaves the channel value.
            tempc = (int)((c * (1 - k)) + k);
            tempm = (int)((m * (1 - k)) + k);
            tempy = (int)((y * (1 - k)) + k);

            // A temp value of 1 gives 0 and a temp value of 0 gives 255, so each RGB component is
            // either 0 or 255.
            convert.R = (1 - tempc) * 255;
            convert.G = (1 - tempm) * 255;
            convert.B = (1 - tempy) * 255;
            return convert;
        }

        public void Clear()
        {
            // Called before every pixel because ConvertImageLine reuses one instance and sets only
            // the channels whose bits are on.
            c = 0;
            m = 0;
            y = 0;
            k = 0;
        }
    }

    /// <summary>
    /// Plain RGB holder; UpdateBMP passes the three values to Color.FromArgb, which needs each in
    /// the range 0 to 255.
    /// </summary>
    class RGBVector
    {
        int r, g, b;

        public int R
        {
            get { return r; }
            set { r = value; }
        }

        public int G
        {
            get { return g; }
            set { g = value; }
        }

        public int B
        {
            get { return b; }
            set { b = value; }
        }

        public RGBVector()
        {
        }
    }
}
