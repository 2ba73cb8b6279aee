// Stand-in for the printer-port SDK (the maker's library cannot be had here): the plain
// types its callers use. Only the members 001, 004 and 007 call are written.
using System;

namespace MivaDex.StarIO
{
    public class PortException : Exception
    {
        public PortException(string message) : base(message)
        {
        }
    }

    public class StarPrinterStatus
    {
        public StarPrinterStatus(bool offline)
        {
            Offline = offline;
        }

        public bool Offline { get; private set; }
    }

    /// <summary>A port SearchPrinter found. Every string is non-null.</summary>
    public class PortInfo
    {
        public PortInfo(string portName, string macAddress, string usbSerialNumber, string modelName)
        {
            PortName = portName ?? "";
            MacAddress = macAddress ?? "";
            USBSerialNumber = usbSerialNumber ?? "";
            ModelName = modelName ?? "";
        }

        public string PortName { get; private set; }
        public string MacAddress { get; private set; }
        public string USBSerialNumber { get; private set; }
        public string ModelName { get; private set; }
    }
}
