/*
 * Sorts a printer port name into a port kind by matching the start of its uppercased copy against
 * looked-up prefix strings, then cuts that prefix off and checks what remains against a rule for
 * that kind. ParsePortType runs first, because ExtractPortAddress takes its result and passes the
 * remainder to the private verifier. A null from ExtractPortAddress means either the kind carries
 * no address or the address failed its check. The class also holds small helpers for clamping a
 * value, reporting process bitness and finding the executing assembly's folder.
 */
using System;
using System.Linq;
using System.Printing;
using System.Net;
using System.Text.RegularExpressions;
using System.Net.NetworkInformation;

internal static class PrintPortHelper
{
    public enum PortType
    {
        Unspecified = 0,

        Usb = 1,

        TcpIp = 2,

        Bluetooth = 3,

        Ethernet = 4,

        Serial = 5,

        Other = 6,
    }

    public static string UnspecifiedPrefix
    {
        get
        {
            return ResourceStrings.Lookup(9737);
        }
    }

    public static string UsbPrefix
    {
        get
        {
            return ResourceStrings.Lookup(9729);
        }
    }

    public static string TcpPrefix
    {
        get
        {
            return ResourceStrings.Lookup(9785);
        }
    }

    public static string BluetoothPrefix
    {
        get
        {
            return ResourceStrings.Lookup(9788);
        }
    }

    public static string EthernetPrefix
    {
        get
        {
            return ResourceStrings.Lookup(9776);
        }
    }

    public static string SerialPrefix
    {
        get
        {
            return ResourceStrings.Lookup(9780);
        }
    }


    /// <summary>
    /// Only the port name is uppercased, so the prefixes are compared as they are looked up. The
    /// checks run in order and the first matching prefix wins. A name that matches none of them is
    /// Other.
    /// </summary>
    public static PortType ParsePortType(string portName)
    {
        var copyPortName = portName.ToUpper();

        var type = PortType.Other;

        if (copyPortName.StartsWith(UnspecifiedPrefix))
        {
            type = PortType.Unspecified;
        }
        else if (copyPortName.StartsWith(UsbPrefix))
        {
            type = PortType.Usb;
        }
        else if (copyPortName.StartsWith(TcpPrefix))
        {
            type = PortType.TcpIp;
        }
        else if (copyPortName.StartsWith(BluetoothPrefix))
        {
            type = PortType.Bluetooth;
        }
        else if (copyPortName.StartsWith(EthernetPrefix))
        {
            type = PortType.Ethernet;
        }
        else if (copyPortName.StartsWith(SerialPrefix))
        {
            type = PortType.Serial;
        }

        return type;
    }

    /// <summary>
    /// The prefix is cut from the original name, not the uppercased copy, so the address keeps its
    /// own casing. Ethernet and Serial keep the whole name and check it as a whole. Unspecified and
    /// Other fall through the switch with a null identifier and always return null.
    /// </summary>
    public static string ExtractPortAddress(PortType portType, string portName)
    {
        string portIdentifier = null;

        switch(portType)
        {
            case PortType.Usb:
                portIdentifier = portName.Substring(UsbPrefix.Length, portName.Length - UsbPrefix.Length);
                break;

            case PortType.TcpIp:
                portIdentifier = portName.Substring(TcpPrefix.Length, portName.Length - TcpPrefix.Length);
                break;

            case PortType.Bluetooth:
                portIdentifier = portName.Substring(BluetoothPrefix.Length, portName.Length - BluetoothPrefix.Length);
                break;

            case PortType.Ethernet:
            case PortType.Serial:
                portIdentifier = portName;
                break;
        }

        if (portIdentifier != null 
            && VerifyPortInformation(portType, portIdentifier))
        {
            return portIdentifier;
        }
        
        return null;
    }

    /// <summary>
    /// USB needs only a non-empty remainder, and TCP/IP needs any text IPAddress.TryParse accepts,
    /// IPv4 or IPv6. Bluetooth and Ethernet must match the MAC pattern and Serial the serial
    /// pattern. Any other kind gives false.
    /// </summary>
    private static bool VerifyPortInformation(PortType type, string identifier)
    {
        var result = false;

        switch (type)
        {
            case PortType.Usb:
                result = (identifier.Length > 0 ? true : false);
                break;

            case PortType.TcpIp:
                IPAddress ipAddress;
                result = IPAddress.TryParse(identifier, out ipAddress);
                break;

            case PortType.Bluetooth:
            case PortType.Ethernet:
                result = IsMacAddress(identifier);
                break;

            case PortType.Serial:
                result = IsSerialAddress(identifier);
                break;
        }

        return result;
    }

    public static bool IsMacAddress(string identifier)
    {
        return Regex.IsMatch(identifier, ResourceStrings.Lookup(9768));
    }

    public static bool IsSerialAddress(string identifier)
    {
        return Regex.IsMatch(identifier, ResourceStrings.Lookup(9939));
    }

    /// <summary>
    /// The lower bound is tested first, so Clamp(12, 0, 10) gives 10 and Clamp(-3, 0, 10) gives 0.
    /// If min is greater than max, a value below min still returns min.
    /// </summary>
    public static int Clamp(int value, int min, int max)
    {
        if (value < min)
        {
            return min;
        }
        else if (value > max)
        {
            return max;
        }

        return value;
    }

    public static bool Is64BitProcess()
    {
        // The pointer size is 8 bytes only in a 64-bit process.
        return (IntPtr.Size == 8) ? true : false;
    }

    public static string GetExecutableDirectory()
    {
        // This is the folder of the assembly that contains this code, taken from its load
        // location.
        return System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
    }
}
