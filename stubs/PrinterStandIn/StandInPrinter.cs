// Stand-in for a network receipt printer (no printer here). Listens on 127.0.0.1 and answers the
// setting commands that 004 and 007 send through the MivaDex.StarIO stand-in:
//   1B 1D 29 4E 03 00 fn 01 vv  stores vv under fn (0x38, 0x39)
//   1B 1D 29 4E 02 00 fn 01     reads the value stored under fn - 0x10 (0x48 reads 0x38, 0x49 reads 0x39):
//                               replies the 8 request bytes, the value (00 if none), 0A 00
//   1B 1D 29 49 03 00 33 00 00  replies the 9 request bytes, the features comma list, 0A 00
//   1B 1D 29 4E 03 00 70 01 00  restart: drops every connection, refuses new ones for RestartMilliseconds
// and the MivaDex.StarIO stand-in's own queries "FIRMWARE\n", "STATUS\n" and "INFO\n", answered
// with "key=value" lines and an empty line.
// Tests start it in-process: new StandInPrinter(port) { ... }.Start(), read Received and Values, Stop().
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace PrinterStandIn
{
    public class StandInPrinter : IDisposable
    {
        private static readonly byte[] CommandPrefix = { 0x1B, 0x1D, 0x29 };
        private static readonly byte[] Footer = { 0x0A, 0x00 };

        private readonly List<byte> received = new List<byte>();
        private readonly List<TcpClient> connections = new List<TcpClient>();
        private TcpListener listener;
        private bool stopped;

        /// <summary>Port 0 picks a free port; Port tells which after Start.</summary>
        public StandInPrinter(int port)
        {
            Port = port;
            ModelName = "mC-Print3";
            FirmwareVersion = "3.0";
            Features = "USB-C,BT";
            SearchModelName = "Star MCP31";
            MacAddress = "";
            RestartMilliseconds = 3000;
            Values = new ConcurrentDictionary<byte, byte>();
            Log = TextWriter.Null;
        }

        public int Port { get; set; }
        /// <summary>"ModelName" of the firmware information.</summary>
        public string ModelName { get; set; }
        public string FirmwareVersion { get; set; }
        /// <summary>Comma list answered to the features query.</summary>
        public string Features { get; set; }
        /// <summary>Model name that SearchPrinter lists.</summary>
        public string SearchModelName { get; set; }
        public string MacAddress { get; set; }
        public int RestartMilliseconds { get; set; }
        /// <summary>Stored setting values by the function byte that writes them (0x38, 0x39).</summary>
        public ConcurrentDictionary<byte, byte> Values { get; private set; }
        public TextWriter Log { get; set; }

        /// <summary>Every byte received so far, without the stand-in's own queries.</summary>
        public byte[] Received
        {
            get { lock (received) { return received.ToArray(); } }
        }

        public void Start()
        {
            lock (connections)
            {
                stopped = false;
                listener = new TcpListener(IPAddress.Loopback, Port);
                listener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                listener.Start();
                Port = ((IPEndPoint)listener.LocalEndpoint).Port;
                StartThread(() => AcceptLoop(listener));
            }
            Log.WriteLine("listening on 127.0.0.1:" + Port);
        }

        public void Stop()
        {
            lock (connections)
            {
                stopped = true;
                DropAll();
            }
        }

        public void Dispose()
        {
            Stop();
        }

        private static void StartThread(ThreadStart start)
        {
            new Thread(start) { IsBackground = true }.Start();
        }

        private void AcceptLoop(TcpListener acceptor)
        {
            try
            {
                while (true)
                {
                    TcpClient client = acceptor.AcceptTcpClient();
                    lock (connections)
                    {
                        connections.Add(client);
                    }
                    StartThread(() => Serve(client));
                }
            }
            catch (Exception e) when (e is SocketException || e is ObjectDisposedException || e is InvalidOperationException)
            {
                // the listener was stopped
            }
        }

        private void Serve(TcpClient client)
        {
            List<byte> pending = new List<byte>();
            byte[] buffer = new byte[256];
            try
            {
                NetworkStream stream = client.GetStream();
                for (int count = stream.Read(buffer, 0, buffer.Length); count > 0; count = stream.Read(buffer, 0, buffer.Length))
                {
                    pending.AddRange(new ArraySegment<byte>(buffer, 0, count));
                    while (Answer(pending, stream))
                    {
                    }
                }
            }
            catch (Exception e) when (e is IOException || e is SocketException || e is ObjectDisposedException || e is InvalidOperationException)
            {
                // the client or a restart closed the connection
            }
            finally
            {
                lock (connections)
                {
                    connections.Remove(client);
                }
                client.Close();
            }
        }

        /// <summary>Takes one complete command or query off the front of pending; false when none is complete.</summary>
        private bool Answer(List<byte> pending, NetworkStream stream)
        {
            if (pending.Count == 0)
            {
                return false;
            }
            if (pending[0] != 0x1B)
            {
                int end = pending.IndexOf((byte)'\n');
                if (end < 0)
                {
                    return false;
                }
                byte[] line = Take(pending, end + 1);
                string reply = OwnQueryReply(Encoding.ASCII.GetString(line, 0, end));
                if (reply == null)
                {
                    Record(line);
                }
                else
                {
                    Send(stream, Encoding.UTF8.GetBytes(reply + "\n"));
                }
                return true;
            }
            if (pending.Count < 6)
            {
                return false;
            }
            if (pending[1] != CommandPrefix[1] || pending[2] != CommandPrefix[2])
            {
                Record(Take(pending, 1));
                return true;
            }
            int length = 6 + pending[4] + (pending[5] << 8);
            if (pending.Count < length)
            {
                return false;
            }
            byte[] command = Take(pending, length);
            Record(command);
            Execute(command, stream);
            return true;
        }

        private string OwnQueryReply(string query)
        {
            switch (query)
            {
                case "FIRMWARE":
                    return "ModelName=" + ModelName + "\nFirmwareVersion=" + FirmwareVersion + "\n";
                case "STATUS":
                    return "Offline=" + false + "\n";
                case "INFO":
                    return "ModelName=" + SearchModelName + "\nMacAddress=" + MacAddress + "\nUSBSerialNumber=\n";
                default:
                    return null;
            }
        }

        private void Execute(byte[] command, NetworkStream stream)
        {
            byte commandClass = command[3];
            byte function = command.Length > 6 ? command[6] : (byte)0;
            if (commandClass == 0x4E && function == 0x70)
            {
                Restart();
            }
            else if (commandClass == 0x4E && command.Length == 9)
            {
                Values[function] = command[8];
                Log.WriteLine("stored {0:X2} = {1:X2}", function, command[8]);
            }
            else if (commandClass == 0x4E && command.Length == 8)
            {
                byte value;
                Values.TryGetValue((byte)(function - 0x10), out value);
                Log.WriteLine("read {0:X2} -> {1:X2}", function, value);
                Send(stream, command, new[] { value }, Footer);
            }
            else if (commandClass == 0x49 && function == 0x33)
            {
                Log.WriteLine("features -> " + Features);
                Send(stream, command, Encoding.ASCII.GetBytes(Features), Footer);
            }
        }

        private void Restart()
        {
            lock (connections)
            {
                if (stopped)
                {
                    return;
                }
                DropAll();
            }
            Log.WriteLine("restarting: down for " + RestartMilliseconds + " ms");
            StartThread(() =>
            {
                Thread.Sleep(RestartMilliseconds);
                lock (connections)
                {
                    if (!stopped)
                    {
                        Start();
                    }
                }
            });
        }

        /// <summary>Stops listening and closes every connection; the caller holds the connections lock.</summary>
        private void DropAll()
        {
            if (listener != null)
            {
                listener.Stop();
            }
            foreach (TcpClient client in connections)
            {
                client.Close();
            }
            connections.Clear();
        }

        private void Record(byte[] bytes)
        {
            lock (received)
            {
                received.AddRange(bytes);
            }
        }

        private static byte[] Take(List<byte> pending, int count)
        {
            byte[] taken = pending.GetRange(0, count).ToArray();
            pending.RemoveRange(0, count);
            return taken;
        }

        private static void Send(NetworkStream stream, params byte[][] parts)
        {
            List<byte> reply = new List<byte>();
            foreach (byte[] part in parts)
            {
                reply.AddRange(part);
            }
            stream.Write(reply.ToArray(), 0, reply.Count);
        }
    }
}
