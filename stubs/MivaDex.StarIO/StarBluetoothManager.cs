// Stand-in for the printer-port SDK's Bluetooth settings manager (the maker's library cannot be
// had here). A plain stand-in for the printer's Bluetooth module: Open opens the port through
// Factory.I (so it fails with PortException when no printer answers), and the module's settings
// are kept in this process, one set per port name. Every capability is Available.
using System.Collections.Generic;

namespace MivaDex.StarIO
{
    public class StarBluetoothManager
    {
        public enum StarBluetoothSettingCapability { NotAvailable, Available }
        public enum StarBluetoothSecurity { Disable, PinCode, Ssp }
        public enum StarDeviceType { Unknown, mcPrint }

        private static readonly Dictionary<string, StarBluetoothManager> modules = new Dictionary<string, StarBluetoothManager>();

        private readonly string portName;
        private readonly string portSettings;
        private readonly int timeoutMilliseconds;
        private IPort port;

        public StarBluetoothManager(string portName, string portSettings, int timeoutMilliseconds, StarDeviceType deviceType)
        {
            this.portName = portName;
            this.portSettings = portSettings;
            this.timeoutMilliseconds = timeoutMilliseconds;
            BluetoothDeviceName = "Printer";
            iOSPortName = "Printer";
            SecurityType = StarBluetoothSecurity.Ssp;
            PinCode = "1234";
            PairingPermission = true;
            DiscoveryPermission = true;
        }

        public StarBluetoothSettingCapability BluetoothDeviceNameCapability { get { return StarBluetoothSettingCapability.Available; } }
        public StarBluetoothSettingCapability iOSPortNameCapability { get { return StarBluetoothSettingCapability.Available; } }
        public StarBluetoothSettingCapability SecurityTypeCapability { get { return StarBluetoothSettingCapability.Available; } }
        public StarBluetoothSettingCapability AutoConnectCapability { get { return StarBluetoothSettingCapability.Available; } }
        public StarBluetoothSettingCapability PinCodeCapability { get { return StarBluetoothSettingCapability.Available; } }
        public StarBluetoothSettingCapability PairingPermissionCapability { get { return StarBluetoothSettingCapability.Available; } }
        public StarBluetoothSettingCapability DiscoveryPermissionCapability { get { return StarBluetoothSettingCapability.Available; } }

        public string BluetoothDeviceName { get; set; }
        public string iOSPortName { get; set; }
        public StarBluetoothSecurity SecurityType { get; set; }
        public bool AutoConnect { get; set; }
        public string PinCode { get; set; }
        public bool PairingPermission { get; set; }
        public bool DiscoveryPermission { get; set; }

        public bool IsOpened { get { return port != null; } }

        public void Open()
        {
            port = Factory.I.GetPort(portName, portSettings, timeoutMilliseconds);
        }

        /// <summary>Module settings to properties.</summary>
        public void LoadSetting()
        {
            lock (modules)
            {
                StarBluetoothManager module;
                // When Apply has not yet run for this port name in this process, the properties
                // keep their current values, while the SDK reads the settings from the printer's
                // Bluetooth module.
                if (modules.TryGetValue(PortNameWhenOpened(), out module))
                {
                    CopySettings(module, this);
                }
            }
        }

        /// <summary>Properties to the module's settings.</summary>
        public void Apply()
        {
            lock (modules)
            {
                string name = PortNameWhenOpened();
                if (!modules.ContainsKey(name))
                {
                    modules[name] = new StarBluetoothManager(name, "", 0, StarDeviceType.Unknown);
                }
                CopySettings(this, modules[name]);
            }
        }

        public void Close()
        {
            Factory.I.ReleasePort(port);
            port = null;
        }

        private string PortNameWhenOpened()
        {
            if (port == null)
            {
                throw new PortException("Port is not open.");
            }
            return portName;
        }

        private static void CopySettings(StarBluetoothManager from, StarBluetoothManager to)
        {
            to.BluetoothDeviceName = from.BluetoothDeviceName ?? "";
            to.iOSPortName = from.iOSPortName ?? "";
            to.SecurityType = from.SecurityType;
            to.AutoConnect = from.AutoConnect;
            to.PinCode = from.PinCode ?? "";
            to.PairingPermission = from.PairingPermission;
            to.DiscoveryPermission = from.DiscoveryPermission;
        }
    }
}
