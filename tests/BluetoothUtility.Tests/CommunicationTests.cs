using System;
using System.Collections.Generic;
using Bluetooth_Utility_WPF;
using PrinterStandIn;
using Xunit;

namespace BluetoothUtility.Tests
{
    // The window needs WPF, which does not run here: only the first step of loading the settings
    // (the firmware check the window runs on its progress thread) is tested.
    public class CommunicationTests
    {
        [Fact]
        public void FirmwareCheckOverTheBluetoothPortTellsSupportedUnsupportedAndUnreachable()
        {
            using (StandInPrinter printer = new StandInPrinter(0) { ModelName = "SM_L200", FirmwareVersion = "1.2" })
            {
                printer.Start();
                Environment.SetEnvironmentVariable("STARIO_TCP_PORT", printer.Port.ToString());
                Dictionary<string, string> information;

                Assert.Equal(CheckFirmwareInformationResult.OK, Communication.CheckFirmwareInformation("BT:COM5", "", 3000, out information));
                Assert.Equal("SM_L200", information["ModelName"]);
                Assert.Equal("1.2", information["FirmwareVersion"]);

                printer.ModelName = "TSP100";
                Assert.Equal(CheckFirmwareInformationResult.NotSupport, Communication.CheckFirmwareInformation("BT:COM5", "", 3000, out information));

                printer.Stop();
                Assert.Equal(CheckFirmwareInformationResult.CommunicationError, Communication.CheckFirmwareInformation("BT:COM5", "", 3000, out information));
            }
        }
    }
}
