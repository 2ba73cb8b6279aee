// Stand-in printer program (no printer here): starts a StandInPrinter on 127.0.0.1 with the
// values given on the command line and runs until it is stopped (Ctrl+C).
using System;
using System.Globalization;
using System.Threading;

namespace PrinterStandIn
{
    public static class Program
    {
        private const string Usage =
            "usage: PrinterStandIn.exe [--port 9100] [--model mC-Print3] [--firmware 3.0] [--features USB-C,BT]\n" +
            "         [--search-model \"Star MCP31\"] [--mac 00:11:62:00:06:40] [--value 39=01]... [--restart-ms 3000]\n" +
            "--value FN=VV stores the hex value VV under the hex function byte FN (38 for 004, 39 for 007).";

        public static int Main(string[] args)
        {
            StandInPrinter printer = new StandInPrinter(9100) { Log = Console.Out };
            try
            {
                for (int i = 0; i < args.Length; i += 2)
                {
                    string value = args[i + 1];
                    switch (args[i])
                    {
                        case "--port": printer.Port = int.Parse(value); break;
                        case "--model": printer.ModelName = value; break;
                        case "--firmware": printer.FirmwareVersion = value; break;
                        case "--features": printer.Features = value; break;
                        case "--search-model": printer.SearchModelName = value; break;
                        case "--mac": printer.MacAddress = value; break;
                        case "--restart-ms": printer.RestartMilliseconds = int.Parse(value); break;
                        case "--value":
                            string[] pair = value.Split('=');
                            printer.Values[byte.Parse(pair[0], NumberStyles.HexNumber)] = byte.Parse(pair[1], NumberStyles.HexNumber);
                            break;
                        default: throw new ArgumentException("unknown option " + args[i]);
                    }
                }
            }
            catch (Exception e) when (e is FormatException || e is OverflowException || e is IndexOutOfRangeException || e is ArgumentException)
            {
                Console.Error.WriteLine(e.Message);
                Console.Error.WriteLine(Usage);
                return 1;
            }
            printer.Start();
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
