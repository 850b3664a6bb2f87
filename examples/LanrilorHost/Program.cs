/*
 * Runs SwathGenerator on a job file, printing progress values to the console and writing each data
 * block it hands over to the output file. The exit code is 0 when SendData succeeds and 2 when it
 * fails. Bad usage or any exception gives 1.
 */
using System;
using System.Globalization;
using System.IO;
using Lanrilor;

namespace LanrilorHost
{
    /// <summary>
    /// Does the printer program's part for SwathGenerator: prints each progress value and writes
    /// every transferred block to the output file instead of sending it to the printer.
    /// </summary>
    public class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.WriteLine("Usage: LanrilorHost <job.ajp> <out.bin> [firstLayer: true|false]");
                return 1;
            }

            // firstLayer defaults to true. A third argument other than true or false makes
            // bool.Parse throw, which the catch below turns into exit code 1.
            bool firstLayer = args.Length < 3 || bool.Parse(args[2]);

            try
            {
                using (FileStream output = new FileStream(args[1], FileMode.Create, FileAccess.Write))
                {
                    SwathGenerator generator = new SwathGenerator();
                    generator.Progress += (double percent) =>
                    {
                        Console.WriteLine("Progress " + percent.ToString("0.##", CultureInfo.InvariantCulture));
                    };
                    generator.TransferData += (byte[] data, int dataLength) =>
                    {
                        output.Write(data, 0, dataLength);
                        // Every block is reported as taken; a failing Write throws rather than
                        // returning false.
                        return true;
                    };

                    generator.StartData(args[0], firstLayer);
                    bool result = generator.SendData();
                    Console.WriteLine("SendData " + result);
                    return result ? 0 : 2;
                }
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
                return 1;
            }
        }
    }
}
