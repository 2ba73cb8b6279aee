// Stand-in cloud service program (no service here): starts a CloudService on 127.0.0.1 with the
// files and cloud-to-device messages given on the command line and runs until it is stopped (Ctrl+C).
using System;
using System.IO;
using System.Threading;

namespace CloudStandIn
{
    public static class Program
    {
        private const string Usage =
            "usage: CloudStandIn.exe [--port 18006] [--file /coupon.png=coupon.png]... [--message device-1=message.json]...\n" +
            "--file serves the file's bytes on GET at the path; --message queues the file's text for the device id\n" +
            "(devices get the ids device-1, device-2, ... in the order they register).";

        public static int Main(string[] args)
        {
            CloudService cloud = new CloudService(18006) { Log = Console.Out };
            try
            {
                for (int i = 0; i < args.Length; i += 2)
                {
                    string value = args[i + 1];
                    int equals = value.IndexOf('=');
                    switch (args[i])
                    {
                        case "--port": cloud.Port = int.Parse(value); break;
                        case "--file": cloud.Files[value.Substring(0, equals)] = File.ReadAllBytes(value.Substring(equals + 1)); break;
                        case "--message": cloud.Queue(value.Substring(0, equals), File.ReadAllText(value.Substring(equals + 1))); break;
                        default: throw new ArgumentException("unknown option " + args[i]);
                    }
                }
            }
            catch (Exception e) when (e is FormatException || e is OverflowException || e is IndexOutOfRangeException || e is ArgumentException || e is IOException)
            {
                Console.Error.WriteLine(e.Message);
                Console.Error.WriteLine(Usage);
                return 1;
            }
            cloud.Start();
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
