using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;
using Microsoft.Win32;
using SteadyLANSettingUtility.Properties;
using Xunit;

namespace SteadyLANSettingUtility.Tests
{
    public class SteadyLANSettingTests
    {
        /// <summary>
        /// Byte sequences looked for in Printer.Received, to tell whether the dialog got as far as
        /// querying features and reading the setting.
        /// </summary>
        private static readonly byte[] ReadRequest = { 0x1B, 0x1D, 0x29, 0x4E, 0x02, 0x00, 0x49, 0x01 };
        private static readonly byte[] FeaturesRequest = { 0x1B, 0x1D, 0x29, 0x49, 0x03, 0x00, 0x33, 0x00, 0x00 };

        private static bool Contains(byte[] data, byte[] part)
        {
            // Tries every start offset at which part could fit. Math.Max keeps the range empty
            // when part is longer than data: a 5-byte data and an 8-byte part give max(0, -2) = 0
            // offsets, so the result is false.
            return Enumerable.Range(0, Math.Max(0, data.Length - part.Length + 1)).Any(i => data.Skip(i).Take(part.Length).SequenceEqual(part));
        }

        /// <summary>
        /// Matches the "caption: text" form in which Boxes records each box, with the error
        /// caption.
        /// </summary>
        private static string Error(string text) { return Resources.String_MessageBoxCaption_Error + ": " + text; }

        [Fact]
        public void DiscoveryListsTheSupportedFamilyAndGreysTheRest()
        {
            using (Session session = new Session(p => p.SearchModelName = "MCP31 (STR-001)"))
            {
                Func<string[]> rows = () => session.On(() => session.List.Items.Cast<ListViewItem>()
                    .Select(i => i.Text + " | " + i.SubItems[1].Text + (i.BackColor == Color.Gray ? " | gray" : "")).ToArray());
                // The searched name "MCP31 (STR-001)" is listed as "Star MCP31", and the row text
                // carries the port name followed by the MAC address in parentheses.
                Assert.Equal(new[] { "TCP:127.0.0.1 (00:11:62:00:06:41) | Star MCP31" }, rows());

                session.Printer.SearchModelName = "Star MCP30";
                session.On(() => Session.Find<Button>(session.Discovery, "button_Reload").PerformClick());
                // A reload searches again: the MCP30 stays in the list but is grayed.
                Assert.Equal(new[] { "TCP:127.0.0.1 (00:11:62:00:06:41) | Star MCP30 | gray" }, rows());

                session.Printer.SearchModelName = "TSP143IIIW";
                session.On(() => Session.Find<Button>(session.Discovery, "button_Reload").PerformClick());
                // A model outside the family is not listed at all.
                Assert.Empty(rows());
            }
        }

        [Fact]
        public void SettingButtonFollowsTheSelection()
        {
            using (Session session = new Session(p => p.SearchModelName = "Star MCP30"))
            {
                Func<bool> enabled = () => session.On(() => Session.Find<Button>(session.Discovery, "button_SettingSteadyLAN").Enabled);
                session.Select(0);
                // Selecting the grayed row leaves the button disabled and doesn't keep the focus.
                Assert.False(enabled());
                Assert.Null(session.On(() => session.List.FocusedItem));

                session.Printer.SearchModelName = "Star MCP31";
                session.On(() => Session.Find<Button>(session.Discovery, "button_Reload").PerformClick());
                session.Select(0);
                Assert.True(enabled());
            }
        }

        // The model is told by the last feature of the reply.
        [Fact]
        public void LoadingChecksFirmwareIdentifiesTheModelAndShowsTheStoredValue()
        {
            // Values[0x39] = 0x01 comes back as the iOS choice. The other tests pair 0x00 with
            // Disable, 0x02 with Android and 0x03 with Windows.
            using (Session session = new Session(p => { p.Features = "BT-I,USB-A"; p.Values[0x39] = 0x01; }))
            {
                session.OpenDialog();

                Assert.Empty(session.Boxes.Shown);
                Assert.Equal("TCP:127.0.0.1", session.On(() => Session.Find<Label>(session.Dialog, "CurrentConnectionName").Text));
                Assert.True(session.Checked("iOS_Enable_radioButton"));
                Assert.Equal(new[] { true, false, false }, session.On(() => new[] { "iOS_Enable_radioButton", "Android_Enable_radioButton", "Windows_Enable_radioButton" }
                    .Select(r => Session.Find<RadioButton>(session.Dialog, r).Enabled).ToArray()));
                // The features query must come directly before the setting read, with no bytes
                // between them.
                Assert.True(Contains(session.Printer.Received, FeaturesRequest.Concat(ReadRequest).ToArray()));
            }
        }

        [Theory]
        [InlineData("mC-Print3", "2.2", "String_FirmwareDependency_Warning1")]
        [InlineData("mC-Print2", "3.0", "String_Not_Supported_Model")]
        public void LoadingStopsAtOldFirmwareOrAnUnsupportedModel(string model, string firmware, string message)
        {
            using (Session session = new Session(p => { p.ModelName = model; p.FirmwareVersion = firmware; p.Features = "BT"; }))
            {
                // Cancel declines any box that offers a choice, so loading ends after the single
                // error box.
                session.Boxes.Answer = DialogResult.Cancel;
                session.OpenDialog();

                Assert.Null(session.On(() => session.Dialog));
                Assert.Equal(new[] { Error(Resources.ResourceManager.GetString(message)) }, session.Boxes.Shown);
                // Loading stops before the setting is read.
                Assert.False(Contains(session.Printer.Received, ReadRequest));
            }
        }

        // A printer that gives its firmware information but no features reply within the 800 ms
        // is reported as a port error.
        [Fact]
        public void LoadingReportsAPrinterThatDoesNotAnswerTheFeaturesQuery()
        {
            using (Session session = new Session())
            {
                session.Printer.Stop();
                TcpListener silent = new TcpListener(IPAddress.Loopback, session.Printer.Port);
                silent.Start();
                Task.Run(() =>
                {
                    while (true)
                    {
                        using (TcpClient client = silent.AcceptTcpClient())
                        using (StreamReader reader = new StreamReader(client.GetStream()))
                        {
                            // Reads one request line, answers with model and firmware lines ended
                            // by a blank line, and reads to the end without ever answering the
                            // features query.
                            reader.ReadLine();
                            byte[] reply = Encoding.ASCII.GetBytes("ModelName=mC-Print3\nFirmwareVersion=3.0\n\n");
                            client.GetStream().Write(reply, 0, reply.Length);
                            reader.ReadToEnd();
                        }
                    }
                });
                try
                {
                    session.OpenDialog();

                    Assert.Null(session.On(() => session.Dialog));
                    Assert.Equal(new[] { Error(Resources.String_PortException) }, session.Boxes.Shown);
                }
                finally
                {
                    // Stopping the listener ends the accept loop's use of the port before the
                    // session is disposed.
                    silent.Stop();
                }
            }
        }

        [Fact]
        public void ReloadRereadsTheSettingAndReportsAnUnreachablePrinter()
        {
            using (Session session = new Session(p => p.Values[0x39] = 0x00))
            {
                session.OpenDialog();
                Assert.True(session.Checked("Disable_radioButton"));

                // Changing the stored value and reloading must show the new choice without any
                // box.
                session.Printer.Values[0x39] = 0x02;
                session.Click("ReloadSetting_button");
                Assert.True(session.Checked("Android_Enable_radioButton"));
                Assert.Empty(session.Boxes.Shown);

                session.Printer.Stop();
                session.Click("ReloadSetting_button");
                Assert.Equal(new[] { Error(Resources.String_PortException) }, session.Boxes.Shown);
                // An unreachable printer on reload is reported, but the dialog stays open.
                Assert.NotNull(session.On(() => session.Dialog));
            }
        }

        [Fact]
        public void StoreSendsTheChosenValueThenTheRestartAfterTheWindowsNotice()
        {
            using (Session session = new Session(p => p.Values[0x39] = 0x00))
            {
                session.OpenDialog();
                session.On(() => Session.Find<RadioButton>(session.Dialog, "Windows_Enable_radioButton").Checked = true);
                string notice = Resources.Msg_StoreResult_Notice_Title + ": " + Resources.Msg_StoreResult_Notice_Message_Windows + "\n\n";

                // Cancel on the Windows notice must store nothing, so only the notice is recorded.
                session.Boxes.Answer = DialogResult.Cancel;
                session.Click("StoreSetting_button");
                Assert.Equal(new[] { notice }, session.Boxes.Shown);
                // Remembers how much had been received, so the check below covers only the bytes
                // of the confirmed store.
                int sent = session.Printer.Received.Length;

                session.Boxes.Answer = DialogResult.OK;
                session.Click("StoreSetting_button");
                session.WaitFor(() => session.Dialog == null, "the dialog to close");

                byte[] received = session.Printer.Received;
                // Value 03 is written to 0x39, followed by a write of 00 to 0x70.
                Assert.Equal(new byte[] { 0x1B, 0x1D, 0x29, 0x4E, 0x03, 0x00, 0x39, 0x01, 0x03, 0x1B, 0x1D, 0x29, 0x4E, 0x03, 0x00, 0x70, 0x01, 0x00 },
                    received.Skip(sent));
                Assert.Equal(0x03, session.Printer.Values[0x39]);
                // The notice appears once for each click, then the success box appears.
                Assert.Equal(new[] { notice, notice, Resources.Msg_StoreResult_Success_Title + ": " + Resources.Msg_StoreResult_Success_Message }, session.Boxes.Shown);
            }
        }

        /// <summary>
        /// Clicks the manual link and tells which manual ("ja" or "en") was opened. Mono starts a
        /// URL as a program when the working folder holds a file by that path: a small script
        /// there stands in for the browser, so nothing leaves the machine.
        /// </summary>
        private static string OpenManual(Session session)
        {
            // A new GUID-named folder keeps each call's scripts and marker file apart from those
            // of the others.
            string folder = Path.Combine(Path.GetTempPath(), "steadylan-manual-" + Guid.NewGuid().ToString("N"));
            string opened = Path.Combine(folder, "opened");
            foreach (string language in new[] { "ja", "en" })
            {
                // A URL taken as a Unix path collapses "//" to "/", so the script sits at the
                // folder-relative path that the link's URL names.
                string page = Path.Combine(folder, "https:/www.printer-manual.example/manual/" + language + "/settings/SteadyLAN.htm");
                Directory.CreateDirectory(Path.GetDirectoryName(page));
                File.WriteAllText(page, "#!/bin/sh\necho " + language + " > '" + opened + "'\n");
                // The script must be executable for it to be started in place of the browser.
                Process.Start("chmod", "+x '" + page + "'").WaitForExit();
            }
            string previous = Environment.CurrentDirectory;
            // The relative path resolves only from this folder, so the previous directory is
            // restored and the folder deleted in finally.
            Environment.CurrentDirectory = folder;
            try
            {
                // posted: when opening fails, the code shows a modal message box
                session.Discovery.BeginInvoke(new MethodInvoker(() => typeof(Control)
                    .GetMethod("OnClick", BindingFlags.Instance | BindingFlags.NonPublic)
                    .Invoke(Session.Find<LinkLabel>(session.Dialog, "manualLink"), new object[] { EventArgs.Empty })));
                // Waits until the started script has written its language into the marker file.
                session.WaitFor(() => File.Exists(opened) && File.ReadAllText(opened).Length > 0, "a manual to be opened");
                Assert.True(session.On(() => Session.Find<LinkLabel>(session.Dialog, "manualLink").LinkVisited));
                // Trim drops the newline that echo adds, leaving "ja" or "en".
                return File.ReadAllText(opened).Trim();
            }
            finally
            {
                Environment.CurrentDirectory = previous;
                Directory.Delete(folder, true);
            }
        }

        // Without a language in the registry the resource culture is unset: the link follows the
        // UI culture.
        [Fact]
        public void ManualLinkOpensTheEnglishManualWithoutALanguageSetting()
        {
            using (Session session = new Session())
            {
                session.OpenDialog();
                Assert.Equal("en", OpenManual(session));
            }
        }

        [Fact]
        public void UILanguageComesFromTheRegistry()
        {
            // The per-user key in which the utility looks up its UI language. The test writes it
            // before the session starts.
            const string key = @"SOFTWARE\MivaDex\Star mPOP\PrinterUtility\LocalHandler";
            using (RegistryKey handler = Registry.CurrentUser.CreateSubKey(key))
                handler.SetValue("PrimaryLanguageId", "ja");
            try
            {
                using (Session session = new Session())
                {
                    session.OpenDialog();
                    // Opening the dialog has set the resource culture from the registry value.
                    Assert.Equal("ja", Resources.Culture.Name);
                    Assert.Equal("エラー", Resources.String_MessageBoxCaption_Error);
                    Assert.Equal("SteadyLAN 設定ユーティリティ(Windows)|保存", session.On(() => session.Discovery.Text + "|" + Session.Find<Button>(session.Dialog, "StoreSetting_button").Text));
                    Assert.Equal("ja", OpenManual(session));
                }
            }
            finally
            {
                using (RegistryKey handler = Registry.CurrentUser.CreateSubKey(key))
                    handler.DeleteValue("PrimaryLanguageId");
                // Removing the value and resetting Resources.Culture to null lets later tests see
                // an unset culture, which the English manual test relies on.
                Resources.Culture = null;
            }
        }
    }
}
