/*
 * Drives the printer discovery window. It subscribes to the view's shown, reload, selection and
 * setting-button events, searches for printers on a worker thread while a marquee progress display
 * is up, and keeps only ports that pass its model-name or Bluetooth-address filters. Each kept
 * port and its normalized model name go into two lists in the same order as the rows added to the
 * view, so one selected row index picks both. Choosing a row enables the setting button unless the
 * model is one the form grays out, and the button opens a modal setting dialog for that port.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Diagnostics;

using System.Windows.Forms;
using System.Drawing;

using MivaDex.StarIO;

using MivaDex.Helpers.ProgressDisplay;
using MivaDex.Helpers.Threading;


namespace SteadyLANSettingUtility
{
    internal class PrinterDiscoveryPresenter
    {
        /// <summary>
        /// The view is reached only through its interface, so the presenter never touches controls
        /// directly.
        /// </summary>
        private IPrinterDiscoveryForm view;

        /// <summary>
        /// Filled by DiscoverPrinters on the worker thread and read by UpdatePrinterList
        /// afterwards; it stays null until the first search has assigned it.
        /// </summary>
        private List<PortInfo> portInfoList;
        /// <summary>
        /// Parallel to discoveredModelNameList and to the list view rows: index i in each refers to
        /// the same printer, which is why both are appended together and both are replaced on
        /// reload.
        /// </summary>
        private List<PortInfo> discoveredPrinterList = new List<PortInfo>();
        private List<string> discoveredModelNameList = new List<string>();

        /// <summary>
        /// Each subscription wires one view event to a handler here; nothing runs until the form
        /// raises them, the first being Shown, which starts the initial search.
        /// </summary>
        public PrinterDiscoveryPresenter(IPrinterDiscoveryForm _view)
        {
            this.view = _view;

            // Subscribe events.
            this.view.SubscribePrinterDiscoveryFormShownEvent(new PrinterDiscoveryFormShownEventHandler(WhenPrinterDiscoveryFormShown));
            this.view.SubscribeSteadyLANSettingButtonClickedEvent(new SteadyLANSettingButtonClickedEventHandler(WhenSteadyLANSettingButtonClicked));
            this.view.SubscribeReloadButtonClickedEvent(new ReloadButtonClickedEventHandler(WhenReloadButtonClicked));
            this.view.SubscribeSelectedIndexChangedEvent(new SelectedIndexChangedEventHandler(WhenSelectedIndexChanged));
        }

        private void WhenPrinterDiscoveryFormShown()
        {
            UpdatePrinterList();
        }

        private void UpdatePrinterList()
        {
            // The display is handed to the worker thread, which closes it when the search returns.
            IProgressDisplay progress = MivaDex.Helpers.ProgressDisplay.Factory.I.New_ProgressDisplay();
            progress.Title = SteadyLANSettingUtility.Properties.Resources.Msg_SearchingPrinter_Message;
            progress.Size = new Size(200, 60);
            progress.Style = ProgressBarStyle.Marquee;
            progress.MarqueeAnimationSpeed = 20;

            IThread discoverPrinters = MivaDex.Helpers.Threading.Factory.I.New_Thread(new ParameterizedThreadStart(DiscoverPrinters));
            discoverPrinters.Start(progress);
            // The loop below reads portInfoList as filled by DiscoverPrinters, so it depends on
            // the search having finished by the time Show returns.
            progress.Show();

            foreach (PortInfo portInfo in portInfoList)
            {
                // Null entries in the search result are skipped.
                if (null != portInfo)
                {
                    if (ismCollectionPrinter(portInfo))
                    {
                        // The normalized name, not PortInfo.ModelName, is what the view shows and
                        // what the selection check later compares against.
                        string modelName = ArrangeModelName(portInfo);

                        view.AddDiscoverdPrinter(portInfo, modelName);
                        discoveredPrinterList.Add(portInfo);
                        discoveredModelNameList.Add(modelName);
                    }
                }
            }
        }

        /// <summary>
        /// Runs on the thread started in UpdatePrinterList; its parameter must be the
        /// IProgressDisplay created there.
        /// </summary>
        private void DiscoverPrinters(object parameter)
        {
            Stopwatch searchSw = new Stopwatch();

            IProgressDisplay progress = (IProgressDisplay)parameter;

            Control.FromHandle(System.Diagnostics.Process.GetCurrentProcess().MainWindowHandle);
            portInfoList = MivaDex.StarIO.Factory.I.SearchPrinter();

            progress.Close();
        }

        private void WhenSteadyLANSettingButtonClicked()
        {
            // Both checks are needed: WhenSelectedIndexChanged clears focus for disabled models,
            // and the index is -1 when no row is selected.
            if (view.ListView_FocusedItem != null && view.ListView_FocusedItem_Index != -1)
            {
                PortInfo portInfo = discoveredPrinterList[view.ListView_FocusedItem_Index];
                string modelName = discoveredModelNameList[view.ListView_FocusedItem_Index];

                SteadyLANSettingForm SteadyLANSettingForm = new SteadyLANSettingForm(portInfo, modelName);
                SteadyLANSettingPresenter SteadyLANSettingPresenter = new SteadyLANSettingPresenter(SteadyLANSettingForm);

                SteadyLANSettingForm.ShowDialog();
                // A form shown modally is not disposed when it closes.
                SteadyLANSettingForm.Dispose();
            }
        }

        private void WhenReloadButtonClicked()
        {
            // New lists and an emptied view mean row indices restart at zero in all three before
            // the new search appends, keeping them aligned.
            discoveredPrinterList = new List<PortInfo>();
            discoveredModelNameList = new List<string>();

            view.ClearListViewItems();
            this.UpdatePrinterList();
        }

        private void WhenSelectedIndexChanged()
        {
            // -1 means no row is selected, and then the button state is left as it was.
            if (view.ListView_FocusedItem_Index != -1)
            {
                string modelName = discoveredModelNameList[view.ListView_FocusedItem_Index];

                // These two names are the ones AddDiscoverdPrinter paints gray; for them the row
                // loses focus and the button is disabled, so WhenSteadyLANSettingButtonClicked
                // finds no focused item.
                if (modelName.Equals("Star MCP30") || modelName.Equals("Unknown"))
                {
                    view.ListView_FocusedItem.Focused = false;
                    view.SteadyLANSettingButton_Enabled = false;
                }
                else
                {
                    view.SteadyLANSettingButton_Enabled = true;
                }
            }
        }

        /// <summary>
        /// Ports whose names start with "BT:" are judged by MAC address; all others must report one
        /// of the seven listed model names, the same ones ArrangeModelName groups.
        /// </summary>
        private bool ismCollectionPrinter(PortInfo printer)
        {
            if (printer.PortName.StartsWith("BT:"))
            {
                return FilteredBluetoothDevice(printer.MacAddress);
            }
            else if (printer.ModelName.Equals("Star MCP21/20") ||
                printer.ModelName.Equals("MCP21 (STR-001)") ||
                printer.ModelName.Equals("MCP20 (STR-001)") ||
                printer.ModelName.Equals("Star MCP30") ||
                printer.ModelName.Equals("MCP30 (STR-001)") ||
                printer.ModelName.Equals("Star MCP31") ||
                printer.ModelName.Equals("MCP31 (STR-001)"))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        private bool FilteredBluetoothDevice(string macAddress)
        {
            // Only the first three bytes; each range below appends the last three, e.g. "00:11:62"
            // + "00:06:40" gives "00:11:6200:06:40", which MacAddressToLong reads as
            // 0x001162000640 once the colons are dropped.
            const string MCM_FORMAT = "00:11:62";

            // An address that fails to parse becomes 0, which lies in no range and matches no
            // whitelist entry, so that device is filtered out.
            long mac = MacAddressToLong(macAddress);
            List<long> whiteMacList = GetWhiteList();

            bool found = true;
            // Each test is an inclusive range on the 48-bit value and a match returns true at
            // once, so the order of the ranges does not change the result.
            if ((MacAddressToLong(MCM_FORMAT + "00:06:40") <= mac) && (mac <= MacAddressToLong(MCM_FORMAT + "00:06:FF")))
                return found;
            if ((MacAddressToLong(MCM_FORMAT + "00:08:00") <= mac) && (mac <= MacAddressToLong(MCM_FORMAT + "00:08:FF")))
                return found;
            if ((MacAddressToLong(MCM_FORMAT + "19:71:00") <= mac) && (mac <= MacAddressToLong(MCM_FORMAT + "1B:E1:FF")))
                return found;
            if ((MacAddressToLong(MCM_FORMAT + "1B:E2:00") <= mac) && (mac <= MacAddressToLong(MCM_FORMAT + "1D:21:FF")))
                return found;
            if ((MacAddressToLong(MCM_FORMAT + "1D:22:00") <= mac) && (mac <= MacAddressToLong(MCM_FORMAT + "1F:A1:FF")))
                return found;
            if ((MacAddressToLong(MCM_FORMAT + "1F:A2:00") <= mac) && (mac <= MacAddressToLong(MCM_FORMAT + "20:E1:FF")))
                return found;
            if ((MacAddressToLong(MCM_FORMAT + "22:22:00") <= mac) && (mac <= MacAddressToLong(MCM_FORMAT + "23:61:FF")))
                return found;
            if ((MacAddressToLong(MCM_FORMAT + "28:62:00") <= mac) && (mac <= MacAddressToLong(MCM_FORMAT + "2A:E1:FF")))
                return found;
            if ((MacAddressToLong(MCM_FORMAT + "00:0D:40") <= mac) && (mac <= MacAddressToLong(MCM_FORMAT + "00:0E:3F")))
                return found;
            if ((MacAddressToLong(MCM_FORMAT + "17:9D:B0") <= mac) && (mac <= MacAddressToLong(MCM_FORMAT + "17:9E:27")))
                return found;
            if ((MacAddressToLong(MCM_FORMAT + "17:9E:30") <= mac) && (mac <= MacAddressToLong(MCM_FORMAT + "17:9E:31")))
                return found;
            if ((MacAddressToLong(MCM_FORMAT + "17:9E:39") <= mac) && (mac <= MacAddressToLong(MCM_FORMAT + "17:9E:3B")))
                return found;
            if ((MacAddressToLong(MCM_FORMAT + "17:9E:43") <= mac) && (mac <= MacAddressToLong(MCM_FORMAT + "17:9E:45")))
                return found;
            if ((MacAddressToLong(MCM_FORMAT + "17:9E:4C") <= mac) && (mac <= MacAddressToLong(MCM_FORMAT + "17:9E:4F")))
                return found;
            if ((MacAddressToLong(MCM_FORMAT + "17:9E:56") <= mac) && (mac <= MacAddressToLong(MCM_FORMAT + "17:9E:59")))
                return found;
            if ((MacAddressToLong(MCM_FORMAT + "17:9E:60") <= mac) && (mac <= MacAddressToLong(MCM_FORMAT + "17:9E:63")))
                return found;
            if ((MacAddressToLong(MCM_FORMAT + "17:9E:A0") <= mac) && (mac <= MacAddressToLong(MCM_FORMAT + "17:9E:DB")))
                return found;
            // Addresses outside every range are kept only if they equal one of the single
            // addresses from GetWhiteList.
            if (!whiteMacList.Contains(mac))
            {
                found = false;
            }
            return found;

        }

        /// <summary>
        /// Parses the address as one hex number after removing every colon, so "00:11:62:17:3A:1C"
        /// gives 0x001162173A1C; a parse failure, including empty input or more than 16 hex digits,
        /// returns 0.
        /// </summary>
        private long MacAddressToLong(string macAddress)
        {
            string validStr = macAddress.Replace(":", "");
            long ret = 0;
            try
            {
                ret = Int64.Parse(validStr, System.Globalization.NumberStyles.HexNumber);
            }
            catch { return 0; }

            return ret;
        }

        /// <summary>
        /// A new list is built on every call, so FilteredBluetoothDevice parses these addresses
        /// again for each device it checks.
        /// </summary>
        private List<long> GetWhiteList()
        {
            return new List<long>
            {
                MacAddressToLong("00:11:62:17:3A:1C"), MacAddressToLong("00:11:62:17:3A:1F"), MacAddressToLong("00:11:62:17:3A:26"), MacAddressToLong("00:11:62:17:3A:28"),
                MacAddressToLong("00:11:62:17:3A:29"), MacAddressToLong("00:11:62:17:3A:2B"), MacAddressToLong("00:11:62:17:3A:2C"), MacAddressToLong("00:11:62:17:3A:2F"),
                MacAddressToLong("00:11:62:17:3A:32"), MacAddressToLong("00:11:62:17:3A:34"), MacAddressToLong("00:11:62:17:3A:37"), MacAddressToLong("00:11:62:17:3A:3A"),
                MacAddressToLong("00:11:62:17:3A:3C"), MacAddressToLong("00:11:62:17:3A:3D"), MacAddressToLong("00:11:62:17:3A:3E"), MacAddressToLong("00:11:62:17:3A:3F"),
                MacAddressToLong("00:11:62:17:3A:40"), MacAddressToLong("00:11:62:17:3A:47"), MacAddressToLong("00:11:62:17:3A:48"), MacAddressToLong("00:11:62:17:3A:4B"),
                MacAddressToLong("00:11:62:17:3A:4C"), MacAddressToLong("00:11:62:17:3A:4E"), MacAddressToLong("00:11:62:17:3A:58"), MacAddressToLong("00:11:62:17:3A:68"),
                MacAddressToLong("00:11:62:17:3A:DB"), MacAddressToLong("00:11:62:17:3A:E5")
            };
        }

        private string ArrangeModelName(PortInfo printer)
        {
            // Bluetooth names pass through unchanged and so are never turned into "Unknown" here.
            if (printer.PortName.StartsWith("BT:"))
            {
                return printer.ModelName;
            }

            string oriStr = printer.ModelName;

            // Each alias group collapses to one display name; the groups match the names accepted
            // by ismCollectionPrinter.
            if (oriStr.Equals("Star MCP21/20") ||
                oriStr.Equals("MCP21 (STR-001)") ||
                oriStr.Equals("MCP20 (STR-001)"))
            {
                return "Star MCP21/20";
            }
            else if (oriStr.Equals("Star MCP30") ||
                oriStr.Equals("MCP30 (STR-001)"))
            {
                return "Star MCP30";
            }
            else if (oriStr.Equals("Star MCP31") ||
                oriStr.Equals("MCP31 (STR-001)"))
            {
                return "Star MCP31";
            }
            else
            {
                // Reached only by non-Bluetooth ports whose name is outside the groups above;
                // ismCollectionPrinter already rejects those, so on the UpdatePrinterList path
                // this branch is not taken.
                return "Unknown";
            }
        }
    }
}
