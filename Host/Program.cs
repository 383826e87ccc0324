/*
 * Loads the gauge add-in named by the first argument, creates its AddIn.MeasurementResult by
 * reflection and copies each byte read from standard input into one character queue that Main
 * owns. After each block the chosen read method is called repeatedly, printing one output line per
 * measurement, until a call neither reports a value nor removes characters; an unfinished frame
 * then stays queued for the next block.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;

namespace AddIn
{
    /// <summary>
    /// Start program: loads one gauge add-in and feeds it the gauge's serial stream from standard input.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            // With only the assembly path the mode defaults to value; exit code 1 marks a missing
            // path or an unknown mode.
            string strMode = args.Length > 1 ? args[1] : "value";
            if (args.Length == 0 || (strMode != "value" && strMode != "mem" && strMode != "dist"))
            {
                Console.Error.WriteLine("usage: Host <add-in assembly> [value|mem|dist]");
                return 1;
            }

            // GetType with true throws when the assembly has no AddIn.MeasurementResult, and the
            // cast throws if that type does not implement IMeasurementResult.
            Type type = Assembly.LoadFrom(args[0]).GetType("AddIn.MeasurementResult", true);
            IMeasurementResult result = (IMeasurementResult)Activator.CreateInstance(type);

            var data = new Queue<char>();
            Stream input = Console.OpenStandardInput();
            byte[] buffer = new byte[4096];
            int iRead;
            while ((iRead = input.Read(buffer, 0, buffer.Length)) > 0)
            {
                for (int i = 0; i < iRead; i++)
                {
                    // Each byte becomes the char with the same code, with no text decoding.
                    data.Enqueue((char)buffer[i]);
                }

                // a frame that does not match is taken off too: go on while the call reads anything
                int iCount;
                do
                {
                    iCount = data.Count;
                } while (Read(result, strMode, ref data) || data.Count != iCount);
            }
            return 0;
        }

        private static bool Read(IMeasurementResult result, string strMode, ref Queue<char> data)
        {
            double dValue;
            string strUnit;
            bool bNew;
            switch (strMode)
            {
                case "mem":
                    bNew = result.NewMeasurementMem(ref data, out dValue, out strUnit, out int nValue);
                    if (bNew)
                        Print(nValue, dValue, strUnit);
                    break;
                case "dist":
                    bNew = result.NewMeasurementDist(ref data, out dValue, out strUnit, out double dDisplacement, out string strUnitDist);
                    if (bNew)
                        Print(dValue, strUnit, dDisplacement, strUnitDist);
                    break;
                default:
                    bNew = result.NewMeasurement(ref data, out dValue, out strUnit);
                    if (bNew)
                        Print(dValue, strUnit);
                    break;
            }
            return bNew;
        }

        private static void Print(params object[] values)
        {
            // Invariant culture keeps '.' as the decimal separator, so 2, -2.5 and kN print as "2
            // -2.5 kN".
            Console.WriteLine(string.Join(" ", Array.ConvertAll(values, v => Convert.ToString(v, CultureInfo.InvariantCulture))));
        }
    }
}
