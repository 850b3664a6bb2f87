/*
 * Picks the reader by file extension: .ism and .ajp go through a multi-layer reader, and anything
 * else is opened as a single layer file. PrintLayer writes each layer's header values and preview
 * size, and the layer is then disposed. Exit code 2 means wrong usage, 1 means a single layer file
 * that does not open, and 0 means otherwise.
 */
using System;
using System.Collections.Generic;
using System.IO;
using VeltaDex.Image;

namespace VelvovoInfo
{
    /// <summary>
    /// Prints what the library reads from a VELVOVO layer file (.velvovo) or a multi-layer file
    /// (.ism, .ajp).
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.Error.WriteLine("usage: VelvovoInfo <file.velvovo|file.ism|file.ajp>");
                return 2;
            }
            // Lower-casing makes the test ignore case, so .AJP also counts as multi-layer.
            string extension = Path.GetExtension(args[0]).ToLower();
            if (extension == ".ism" || extension == ".ajp")
            {
                return PrintMultifile(args[0]);
            }
            VELVOVOFile3 file = new VELVOVOFile3(args[0], FileMode.Open, FileAccess.Read);
            if (!file.Open())
            {
                Console.Error.WriteLine("cannot read " + args[0]);
                return 1;
            }
            PrintLayer(file);
            file.Dispose();
            return 0;
        }

        private static int PrintMultifile(string path)
        {
            InfoMultifile multifile = new InfoMultifile(path);
            multifile.Open();
            // Layers are asked for as VELVOVOFile3, the same type the single file path opens, so
            // both paths share PrintLayer.
            List<VELVOVOFile3> layers = multifile.GetLayers<VELVOVOFile3>();
            Console.WriteLine("Size: {0} x {1} in, offset {2} x {3} in", multifile.Width, multifile.Height, multifile.XOffset, multifile.YOffset);
            Console.WriteLine("Test print: {0}", multifile.TestPrint);
            Console.WriteLine("Preview: {0}", multifile.GlobalPreview == null ? "none" : multifile.GlobalPreview.Width + " x " + multifile.GlobalPreview.Height);
            Console.WriteLine("Extras: {0}", string.Join(", ", multifile.ExtraNames));
            Console.WriteLine("Layers: {0}", layers.Count);
            // Layers are numbered from 0 in the order GetLayers returns them, and each is disposed
            // right after it is printed, before the multi-layer file itself.
            for (int index = 0; index < layers.Count; index++)
            {
                Console.WriteLine();
                Console.WriteLine("Layer {0} at offset {1}", index, layers[index].FileOffset);
                PrintLayer(layers[index]);
                layers[index].Dispose();
            }
            multifile.Dispose();
            return 0;
        }

        private static void PrintLayer(VELVOVOFile3 file)
        {
            Console.WriteLine(file.ToString());
            Console.WriteLine("Bits per pixel: {0}", file.BitsPerPixel);
            Console.WriteLine("Colours: {0}", string.Join(", ", file.ColorMap.Colors));
            Console.WriteLine("Print mode: {0} passes, {1} x {2} dpi, {3}, interleave {4}", file.PrintModePasses,
                file.PrintModeHorizontalDpi, file.PrintModeVerticalDpi, file.PrintModeDirection, file.PrintModeInterleave);
            Console.WriteLine("Preview: {0}", file.Preview == null ? "none" : file.Preview.Width + " x " + file.Preview.Height);
        }

        /// <summary>
        /// Gives the names of the multi-layer file's extras.
        /// </summary>
        private class InfoMultifile : VELVOVOMultifile
        {
            public InfoMultifile(string path)
                : base(path)
            {
            }

            /// <summary>
            /// Gives only the names: the key collection of extrasCollection, read when string.Join
            /// walks it.
            /// </summary>
            public IEnumerable<string> ExtraNames
            {
                get { return extrasCollection.Keys; }
            }
        }
    }
}
