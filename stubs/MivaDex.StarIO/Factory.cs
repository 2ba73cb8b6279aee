// Stand-in for the printer-port SDK (the maker's library cannot be had here): the port factory
// and the port. "TCP:<host>" port names connect to <host> on the TCP port that the environment
// variable STARIO_TCP_PORT names (default 9100). A Bluetooth virtual COM port "BT:<COM port>"
// stands for the printer on the host STARIO_BT_HOST (default 127.0.0.1). SearchPrinter asks each
// host of the comma list STARIO_SEARCH_HOSTS (default 127.0.0.1).
// Firmware information, status and search answers come from this stand-in's own text queries
// ("FIRMWARE\n", "STATUS\n", "INFO\n"), which stubs/PrinterStandIn answers with "key=value"
// lines ended by an empty line.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text;

namespace MivaDex.StarIO
{
    public interface IFactory
    {
        List<PortInfo> SearchPrinter();
        IPort GetPort(string portName, string portSettings, int timeoutMillis);
        void ReleasePort(IPort port);
    }

    public static class Factory
    {
        public static IFactory I = new TcpPortFactory();
    }

    public interface IPort
    {
        bool GetOnlineStatus();
        StarPrinterStatus GetParsedStatus();
        uint WritePort(byte[] writeBuffer, uint offset, uint size);
        uint ReadPort(ref byte[] readBuffer, uint offset, uint size);
        Dictionary<string, string> GetFirmwareInformation();
    }

    internal class TcpPortFactory : IFactory
    {
        private const string TcpPrefix = "TCP:";
        private const string BluetoothPrefix = "BT:";
        private const int SearchTimeoutMillis = 1000;

        /// <summary>
        /// The portSettings argument is not read in this stub, while the SDK takes port options
        /// there; any name that starts with neither TCP: nor BT: throws PortException here, where
        /// the SDK also opens its other port kinds, such as USB.
        /// </summary>
        public IPort GetPort(string portName, string portSettings, int timeoutMillis)
        {
            if (portName != null && portName.StartsWith(BluetoothPrefix, StringComparison.OrdinalIgnoreCase))
            {
                string btHost = Environment.GetEnvironmentVariable("STARIO_BT_HOST");
                portName = TcpPrefix + (string.IsNullOrEmpty(btHost) ? "127.0.0.1" : btHost);
            }
            if (portName == null || !portName.StartsWith(TcpPrefix, StringComparison.OrdinalIgnoreCase))
            {
                throw new PortException("Port not found: " + portName);
            }
            string tcpPort = Environment.GetEnvironmentVariable("STARIO_TCP_PORT");
            return new TcpPort(portName.Substring(TcpPrefix.Length), string.IsNullOrEmpty(tcpPort) ? 9100 : int.Parse(tcpPort), timeoutMillis);
        }

        public void ReleasePort(IPort port)
        {
            ((TcpPort)port).Close();
        }

        public List<PortInfo> SearchPrinter()
        {
            List<PortInfo> found = new List<PortInfo>();
            string hosts = Environment.GetEnvironmentVariable("STARIO_SEARCH_HOSTS");
            foreach (string host in (string.IsNullOrEmpty(hosts) ? "127.0.0.1" : hosts).Split(','))
            {
                string portName = TcpPrefix + host.Trim();
                TcpPort port = null;
                try
                {
                    port = (TcpPort)GetPort(portName, "", SearchTimeoutMillis);
                    Dictionary<string, string> info = port.Query("INFO");
                    found.Add(new PortInfo(portName, info["MacAddress"], info["USBSerialNumber"], info["ModelName"]));
                }
                catch (PortException)
                {
                    // no printer answers on this host
                }
                finally
                {
                    if (port != null)
                    {
                        port.Close();
                    }
                }
            }
            return found;
        }
    }

    internal class TcpPort : IPort
    {
        private readonly TcpClient client = new TcpClient();
        private readonly int timeoutMillis;

        public TcpPort(string host, int tcpPort, int timeoutMillis)
        {
            this.timeoutMillis = timeoutMillis;
            try
            {
                if (!client.ConnectAsync(host, tcpPort).Wait(timeoutMillis))
                {
                    throw new TimeoutException("No answer from " + host + ":" + tcpPort);
                }
                client.NoDelay = true;
            }
            catch (Exception e)
            {
                client.Close();
                throw new PortException(e.GetBaseException().Message);
            }
        }

        /// <summary>
        /// Only the state of the local socket decides the answer here and nothing is sent to the
        /// printer, while the SDK asks the printer for its status.
        /// </summary>
        public bool GetOnlineStatus()
        {
            try
            {
                // a socket the printer closed polls readable with nothing to read
                Socket socket = client.Client;
                return socket != null && socket.Connected && !(socket.Poll(0, SelectMode.SelectRead) && socket.Available == 0);
            }
            catch (Exception e) when (e is SocketException || e is ObjectDisposedException)
            {
                return false;
            }
        }

        /// <summary>
        /// Only the Offline value of the STATUS reply is used here, whereas the SDK builds the
        /// status from the status bytes the printer itself reports.
        /// </summary>
        public StarPrinterStatus GetParsedStatus()
        {
            return new StarPrinterStatus(bool.Parse(Query("STATUS")["Offline"]));
        }

        public Dictionary<string, string> GetFirmwareInformation()
        {
            return Query("FIRMWARE");
        }

        public uint WritePort(byte[] writeBuffer, uint offset, uint size)
        {
            try
            {
                client.GetStream().Write(writeBuffer, (int)offset, (int)size);
                return size;
            }
            catch (Exception e) when (e is IOException || e is InvalidOperationException || e is ObjectDisposedException)
            {
                throw new PortException(e.Message);
            }
        }

        /// <summary>Returns only bytes already waiting: 0 at once when there are none.</summary>
        public uint ReadPort(ref byte[] readBuffer, uint offset, uint size)
        {
            try
            {
                int waiting = client.Available;
                if (waiting == 0)
                {
                    return 0;
                }
                return (uint)client.GetStream().Read(readBuffer, (int)offset, Math.Min(waiting, (int)size));
            }
            catch (Exception e) when (e is IOException || e is InvalidOperationException || e is ObjectDisposedException || e is SocketException)
            {
                throw new PortException(e.Message);
            }
        }

        internal Dictionary<string, string> Query(string name)
        {
            byte[] request = Encoding.ASCII.GetBytes(name + "\n");
            WritePort(request, 0, (uint)request.Length);
            Dictionary<string, string> reply = new Dictionary<string, string>();
            string line;
            while ((line = ReadLine()) != "")
            {
                int separator = line.IndexOf('=');
                if (separator > 0)
                {
                    reply[line.Substring(0, separator)] = line.Substring(separator + 1);
                }
            }
            return reply;
        }

        private string ReadLine()
        {
            List<byte> line = new List<byte>();
            try
            {
                NetworkStream stream = client.GetStream();
                stream.ReadTimeout = timeoutMillis;
                for (int b = stream.ReadByte(); b != '\n'; b = stream.ReadByte())
                {
                    if (b < 0)
                    {
                        throw new IOException("The printer closed the connection.");
                    }
                    line.Add((byte)b);
                }
            }
            catch (Exception e) when (e is IOException || e is InvalidOperationException || e is ObjectDisposedException)
            {
                throw new PortException(e.Message);
            }
            return Encoding.UTF8.GetString(line.ToArray());
        }

        internal void Close()
        {
            client.Close();
        }
    }
}
