/*
 * Drives a settings form for a device on a named port: on startup it parses the port name,
 * settings and timeout from the command line, checks the firmware version, then reads the current
 * on/off setting on a worker thread and shows it in two radio buttons. The Reload and Store
 * buttons each start a worker thread with a marquee progress display, which the worker closes on
 * every path. Workers and the constructor share the port field: each operation opens it through
 * GetPort and releases it in a finally block, so only one operation is expected to hold it at a
 * time. UI changes from workers go through Invoke.
 */
using MivaDex.Helpers.MsgBox;
using MivaDex.Helpers.ProgressDisplay;
using MivaDex.StarIO;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.Threading;
using System.Windows.Forms;
using Factory = MivaDex.StarIO.Factory;

namespace RemoteConfig
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// Shared by the constructor check and the worker threads; set by GetPort and set back to
        /// null after every release.
        /// </summary>
        IPort port = null;
        string portName = String.Empty;
        string portSettings = String.Empty;
        /// <summary>
        /// Default only; the constructor replaces it with the last command-line argument before any
        /// port is opened.
        /// </summary>
        int timeout = 5000;
        IMsgBoxProvider msgBoxProvider;

        /// <summary>
        /// Holds the bytes for the next write; ReloadSettings sends whatever was stored here last,
        /// so each path that starts a reload sets it first.
        /// </summary>
        byte[] commadns;

        public Form1()
        {
            // Runs before InitializeComponent so that ApplyResources in the designer code loads
            // the strings for the chosen UI culture.
            SelectUILanguage();

            InitializeComponent();

            string[] args = System.Environment.GetCommandLineArgs();

            msgBoxProvider = MivaDex.Helpers.MsgBox.Factory.I.New_MsgBoxProvider();

            IntPtr handle = Process.GetCurrentProcess().MainWindowHandle;
            Control owner = Control.FromHandle(handle);
            try
            {
                // GetCommandLineArgs puts the executable path at index 0, so this needs exactly
                // six user arguments; only the values at indices 2, 4 and 6 are read.
                if (args.Length != 7)
                {
                    throw new Exception("Invalid parameter");
                }
                else
                {
                    portName = args[2];
                    portSettings = args[4];
                    // A non-numeric timeout throws a FormatException, which the general catch
                    // below shows as its message.
                    timeout = Int32.Parse(args[6]);
                }

                CurrentConnectionName.Text = portName;

                // Opens and releases its own port, so the port is free again when the worker
                // thread below opens it.
                CheckSupportVersion();

                commadns = new byte[] { 0x1b, 0x1d, 0x29, 0x4e, 0x02, 0x00, 0x48, 0x01 };

                //progress
                IProgressDisplay progress = MivaDex.Helpers.ProgressDisplay.Factory.I.New_ProgressDisplay();
                progress.Title = Properties.Resources.Msg_SendingData_Message;
                progress.Size = new Size(200, 60);
                progress.Style = ProgressBarStyle.Marquee;
                progress.MarqueeAnimationSpeed = 20;
                progress.Maximum = 0;
                // The worker gets the progress display so it can close it when the read ends,
                // successfully or not. Its messages go through Invoke, which needs the window
                // handle before the form is shown.
                CreateHandle();
                MivaDex.Helpers.Threading.Factory.I.New_Thread(ReloadSettings).Start(progress);
                progress.Show();
            }
            catch (PortException)
            {
                msgBoxProvider.Show(owner, Properties.Resources.String_PortException, Properties.Resources.String_MessageBoxCaption_Error, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                this.Close();
            }
            catch (Exception ex)
            {
                msgBoxProvider.Show(owner, ex.Message, Properties.Resources.String_MessageBoxCaption_Error, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                this.Close();
            }
        }

        /// <summary>
        /// Throws when the port cannot be opened or any reported firmware value parses to 2.2 or
        /// less; the caller shows the message and closes the form.
        /// </summary>
        private void CheckSupportVersion()
        {
            bool supportVersion = true;

            try
            {
                if (!GetPort())
                {
                    throw new Exception(Properties.Resources.String_PortException);
                }

                // Every value in the firmware dictionary is checked, whatever its key.
                foreach (string firmware in GetFirmwareVersion().Values)
                {
                    try
                    {
                        // Invariant culture makes "2.3" parse with a dot on any locale; "2.2"
                        // fails the check, "2.3" passes, and a value that does not parse as a
                        // number is skipped by the empty catch.
                        if (Single.Parse(firmware, CultureInfo.InvariantCulture) <= 2.2f)
                        {
                            supportVersion = false;
                        }
                    }
                    catch (Exception)
                    { }

                    if (!supportVersion)
                    {
                        throw new Exception(Properties.Resources.String_FirmwareDependency_Warning);
                    }
                }
            }
            finally
            {
                // Runs on both success and failure, so a port left open by a failed online check
                // in GetPort is still released.
                if (port != null)
                {
                    Factory.I.ReleasePort(port);
                    port = null;
                }
            }
        }

        private void ReloadSettings_btn_Click(object sender, EventArgs e)
        {
            // StoreSettings overwrites commadns with its own commands, so the read request is set
            // again before each reload.
            commadns = new byte[] { 0x1b, 0x1d, 0x29, 0x4e, 0x02, 0x00, 0x48, 0x01 };
            
            //progress
            IProgressDisplay progress = MivaDex.Helpers.ProgressDisplay.Factory.I.New_ProgressDisplay();
            progress.Title = Properties.Resources.Msg_SendingData_Message;
            progress.Size = new Size(200, 60);
            progress.Style = ProgressBarStyle.Marquee;
            progress.MarqueeAnimationSpeed = 20;
            progress.Maximum = 1;
            MivaDex.Helpers.Threading.Factory.I.New_Thread(ReloadSettings).Start(progress);
            progress.Show();
        }

        private void StoreSettings_btn_Click(object sender, EventArgs e)
        {
            //progress
            IProgressDisplay progress = MivaDex.Helpers.ProgressDisplay.Factory.I.New_ProgressDisplay();
            progress.Title = Properties.Resources.Msg_SendingData_Message;
            progress.Size = new Size(200, 60);
            progress.Style = ProgressBarStyle.Marquee;
            progress.MarqueeAnimationSpeed = 20;
            MivaDex.Helpers.Threading.Factory.I.New_Thread(StoreSettings).Start(progress);
            progress.Show();
        }

        /// <summary>
        /// Worker-thread body: sends the request, collects the reply between a fixed header and
        /// footer, and sets a radio button from the first payload byte.
        /// </summary>
        private void ReloadSettings(object parameter)
        {
            int requestRetryCount = 0;
            List<byte> receivedDataList = new List<byte>();
            Stopwatch stopwatch = new Stopwatch();

            // The parameter must be the IProgressDisplay passed to Start by the caller.
            IProgressDisplay progress = (IProgressDisplay)parameter;

            IntPtr handle = Process.GetCurrentProcess().MainWindowHandle;
            Control owner = Control.FromHandle(handle);
            try
            {
                if (!GetPort())
                {
                    throw new Exception(Properties.Resources.String_PortException);
                }

                //手信号送信
                if (WritePort(commadns) != commadns.Length)
                {
                    throw new Exception(Properties.Resources.String_PrinterDataSend_Failed);
                }

                stopwatch.Start();
                while (true)
                {
                    // Gives the device time to answer between reads.
                    Thread.Sleep(200);
                    byte[] readData = ReadPort();
                    if (readData == null)
                    {
                        // The counter is never reset, so three empty reads in total, not only in a
                        // row, end the wait with a timeout.
                        requestRetryCount++;
                        if (requestRetryCount < 3)
                        {
                            continue;
                        }
                        else
                        {
                            throw new TimeoutException();
                        }
                    }

                    // Reads are appended because the reply can arrive split over several 64-byte
                    // reads.
                    receivedDataList.AddRange(readData);

                    //応答待ちヘッダ
                    List<byte> headerPatternList = new List<byte>(new byte[] { 0x1B, 0x1D, 0x29, 0x4E, 0x02, 0x00, 0x48, 0x01 });

                    //応答待ちフッタ
                    List<byte> fotterPatternList = new List<byte>(new byte[] { 0x0a, 0x00 });

                    int startPatternPos = -1;
                    int endPatternPos = -1;
                    if (!doPatternMatch(receivedDataList, headerPatternList, fotterPatternList, out startPatternPos, out endPatternPos))
                    {
                        // This 5000 ms limit is counted from the first read, not taken from the
                        // timeout field.
                        if (stopwatch.ElapsedMilliseconds < 5000)
                        {
                            continue;
                        }
                        else
                        {
                            throw new TimeoutException();
                        }
                    }
                    else
                    {
                        // Keeps only the bytes between header and footer. Example: eight header
                        // bytes, then 0x01, then 0x0a 0x00 gives start 0 and end 9, so GetRange(8,
                        // 1) returns [0x01].
                        receivedDataList = receivedDataList.GetRange(startPatternPos + headerPatternList.Count, endPatternPos - startPatternPos - headerPatternList.Count);
                        break;
                    }
                }

                //UI更新
                if (this.Enable_radioButton.InvokeRequired)
                {
                    // Both branches apply the same rule: a first payload byte of 0x01 checks
                    // Enable, any other value checks Disable.
                    this.Invoke(new MethodInvoker(delegate ()
                    {
                        if (receivedDataList[0].Equals(0x01))
                        {
                            this.Enable_radioButton.Checked = true;
                        }
                        else
                        {
                            this.Disable_radioButton.Checked = true;
                        }
                    }));
                }
                else
                {
                    if (receivedDataList[0].Equals(0x01))
                    {
                        this.Enable_radioButton.Checked = true;
                    }
                    else
                    {
                        this.Disable_radioButton.Checked = true;
                    }
                }

                progress.Close();
            }
            catch (PortException)
            {
                // Message boxes are raised on the UI thread; the progress display is closed only
                // after Invoke returns.
                this.Invoke(new MethodInvoker(delegate()
                {
                    msgBoxProvider.Show(owner, Properties.Resources.String_PortException, Properties.Resources.String_MessageBoxCaption_Error, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                }));
                progress.Close();
            }
            catch (Exception ex)
            {
                this.Invoke(new MethodInvoker(delegate()
                {
                    msgBoxProvider.Show(owner, ex.Message, Properties.Resources.String_MessageBoxCaption_Error, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                }));
                progress.Close();
            }
            finally
            {
                // Releases the port on every path, including after a timeout or a failed write.
                if (port != null)
                {
                    Factory.I.ReleasePort(port);
                    port = null;
                }
            }
        }

        /// <summary>
        /// Worker-thread body: writes the commands chosen by the radio buttons, then polls the
        /// printer status until it reports online or about 30 seconds pass.
        /// </summary>
        private void StoreSettings(object parameter)
        {
            Stopwatch stopwatch = new Stopwatch();

            IProgressDisplay progress = (IProgressDisplay)parameter;

            IntPtr handle = Process.GetCurrentProcess().MainWindowHandle;
            Control owner = Control.FromHandle(handle);
            try
            {
                if (!GetPort())
                {
                    throw new Exception(Properties.Resources.String_PortException);
                }

                // The radio state is read on the UI thread; Invoke blocks until the delegate has
                // run, so commadns is set before the write below.
                this.Invoke(new MethodInvoker(delegate ()
                {
                    if (this.Enable_radioButton.Checked)
                    {
                        // Two commands sent in one write; the two branches differ only in the byte
                        // at index 8, 0x01 when Enable is checked and 0x00 otherwise.
                        commadns = new byte[] { 0x1b, 0x1D, 0x29, 0x4E, 0x03, 0x00, 0x38, 0x01, 0x01, 0x1b, 0x1D, 0x29, 0x4E, 0x03, 0x00, 0x70, 0x01, 0x00 };
                    }
                    else
                    {
                        commadns = new byte[] { 0x1b, 0x1D, 0x29, 0x4E, 0x03, 0x00, 0x38, 0x01, 0x00, 0x1b, 0x1D, 0x29, 0x4E, 0x03, 0x00, 0x70, 0x01, 0x00 };
                    }
                }));

                //手信号送信
                if (WritePort(commadns) != commadns.Length)
                {
                    throw new Exception(Properties.Resources.String_PrinterDataSend_Failed);
                }

                //Close port
                if (port != null)
                {
                    Factory.I.ReleasePort(port);
                    port = null;
                }

                // From here the port is reopened for each poll instead of being kept open.
                stopwatch.Start();
                while (true)
                {
                    // Each poll waits five seconds first, so the first status check comes about
                    // five seconds after the write.
                    Thread.Sleep(5000);
                    StarPrinterStatus status = null;
                    try
                    {
                        // Checked after the sleep, so the wait ends at the first poll after 30
                        // seconds have passed.
                        if (stopwatch.ElapsedMilliseconds > 30000)
                        {
                            throw new TimeoutException();
                        }

                        // The port of an offline or empty poll is let go before the next one.
                        if (port != null)
                        {
                            Factory.I.ReleasePort(port);
                            port = null;
                        }

                        // A failed open throws a plain Exception, which the empty catch below
                        // swallows, so polling goes on until the time limit.
                        if (!GetPort())
                        {
                            throw new Exception(Properties.Resources.String_PortException);
                        }

                        if (port != null)
                        {
                            status = GetPrinterStatus();
                            if (status == null)
                            {
                                continue;
                            }

                            // Only an online status ends the loop; an offline status goes round
                            // again.
                            if (status.Offline == false)
                            {
                                break;
                            }
                        }
                    }
                    catch (TimeoutException)
                    {
                        // The new exception leaves the loop because the sibling catch (Exception)
                        // does not handle exceptions thrown from another catch clause; the outer
                        // handler shows its message.
                        throw new Exception(Properties.Resources.String_PortException);
                    }
                    catch (Exception)
                    { }
                }

                // Closed before the success message so the progress display is gone when the
                // message appears.
                progress.Close();

                this.Invoke(new MethodInvoker(delegate() 
                {
                    msgBoxProvider.Show(owner, Properties.Resources.Msg_StoreResult_Success_Message, Properties.Resources.Msg_StoreResult_Success_Title, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                }));
            }
            catch (PortException)
            {
                this.Invoke(new MethodInvoker(delegate()
                {
                    msgBoxProvider.Show(owner, Properties.Resources.String_PortException, Properties.Resources.String_MessageBoxCaption_Error, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                }));
                progress.Close();
            }
            catch (Exception ex)
            {
                this.Invoke(new MethodInvoker(delegate()
                {
                    msgBoxProvider.Show(owner, ex.Message, Properties.Resources.String_MessageBoxCaption_Error, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                }));
                progress.Close();
            }
            finally
            {
                if (port != null)
                {
                    Factory.I.ReleasePort(port);
                    port = null;
                }
            }
        }

        /// <summary>
        /// Assigns the field even when the port turns out to be offline, so the caller's release
        /// code must still run after a false result.
        /// </summary>
        private bool GetPort()
        {
            port = Factory.I.GetPort(portName, portSettings, timeout);

            if (port == null)
            {
                return false;
            }

            //check connection state
            if (port.GetOnlineStatus() == false)
            {
                return false;
            }
            return true;
        }

        private StarPrinterStatus GetPrinterStatus()
        {
            if (port == null)
            {
                throw new PortException(String.Empty);
            }
            return port.GetParsedStatus();
        }

        /// <summary>
        /// Writes in a loop because one port write may accept only part of the data; on success the
        /// result equals data.Length, which is what callers compare against.
        /// </summary>
        private uint WritePort(byte[] data)
        {
            if (port == null)
            {
                throw new PortException(String.Empty);
            }

            if (port.GetOnlineStatus() == false)
            {
                throw new PortException(String.Empty);
            }

            uint size = 0;
            while (size < data.Length)
            {
                uint tempSize = port.WritePort(data, size, (uint)data.Length - size);
                // A write that accepts nothing throws, so the loop cannot spin forever.
                if (tempSize == 0)
                {
                    throw new PortException(String.Empty);
                }
                size += tempSize;
            }
            return size;
        }

        /// <summary>
        /// Returns up to 64 bytes per call, trimmed to the count actually read, or null when
        /// nothing was read.
        /// </summary>
        private byte[] ReadPort()
        {
            if (port == null)
            {
                throw new PortException("port is null.");
            }

            byte[] buffer = new byte[64];

            uint size = port.ReadPort(ref buffer, 0, (uint)buffer.Length);
            if (size == 0)
            {
                return null;
            }
            // Trimming matters because ReloadSettings appends the whole array to its received
            // data.
            Array.Resize(ref buffer, (int)size);

            return buffer;
        }

        /// <summary>
        /// Returns the port's firmware dictionary; CheckSupportVersion only uses its values.
        /// </summary>
        private Dictionary<string, string> GetFirmwareVersion()
        {
            if (port == null)
            {
                throw new PortException(String.Empty);
            }

            return port.GetFirmwareInformation();
        }

        /// <summary>
        /// Finds the first header, then the first footer starting after the header's end, and
        /// returns their start indexes. Example: header at 0 (eight bytes) in an eleven-byte list
        /// ending 0x01 0x0a 0x00: the footer search checks indexes 8 and 9, matches at 9, and
        /// returns true.
        /// </summary>
        private bool doPatternMatch(List<byte> data, List<Byte> headerPattern, List<Byte> fotterPattern, out int headerPatternPos, out int fotterPatternPos)
        {
            headerPatternPos = -1;
            fotterPatternPos = -1;

            if ((data == null) || (headerPattern == null) || (fotterPattern == null))
            {
                return false;
            }

            if (data.Count == 0 || headerPattern.Count == 0 || fotterPattern.Count == 0)
            {
                return false;
            }

            // A list shorter than either pattern cannot hold a match, and this also keeps GetRange
            // below in range.
            if ((data.Count < headerPattern.Count) || (data.Count < fotterPattern.Count))
            {
                return false;
            }

            for (int i = 0; i < (data.Count - headerPattern.Count + 1); ++i)
            {
                List<byte> list = data.GetRange(i, headerPattern.Count);
                if (compareList(list, headerPattern))
                {
                    headerPatternPos = i;
                    break;
                }
            }
            if (headerPatternPos == -1)
            {
                return false;
            }

            // The footer search starts past the header so header bytes cannot be counted as part
            // of a footer.
            for (int i = (headerPatternPos + headerPattern.Count); i < (data.Count - fotterPattern.Count + 1); ++i)
            {
                List<byte> list = data.GetRange(i, fotterPattern.Count);
                if (compareList(list, fotterPattern))
                {
                    fotterPatternPos = i;
                    break;
                }
            }
            if (fotterPatternPos == -1)
            {
                // Both outputs go back to -1 when only the header was found, so a false result
                // always leaves both at -1.
                headerPatternPos = -1;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Byte-by-byte equality; a null list or a length difference gives false.
        /// </summary>
        private bool compareList(List<byte> obj1, List<byte> obj2)
        {
            if (obj1 == null)
            {
                return false;
            }
            if (obj2 == null)
            {
                return false;
            }

            if (obj1.Count != obj2.Count)
            {
                return false;
            }

            bool result = true;
            for (int i = 0; i < obj1.Count; i++)
            {
                if (obj1[i] != obj2[i])
                {
                    result = false;
                    break;
                }
            }
            return result;
        }

        /// <summary>
        /// Reads a language ID string from the current user's registry and applies it to both the
        /// thread UI culture and the resource culture.
        /// </summary>
        void SelectUILanguage()
        {
            try
            {
                String registryPath = @"SOFTWARE\MivaDex\Star mPOP\PrinterUtility\LocalHandler";
                String key = "PrimaryLanguageId";
                // When the key or value is missing, regKey or the value is null and the calls
                // below throw; the empty catch then leaves the default culture in place, as it
                // does for an unknown culture name.
                Microsoft.Win32.RegistryKey regKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(registryPath);
                string strLanguageId = (String)regKey.GetValue(key);
                regKey.Close();

                Thread.CurrentThread.CurrentUICulture = new CultureInfo(strLanguageId);
                Properties.Resources.Culture = new CultureInfo(strLanguageId);
            }
            catch
            {
            }
        }
    }
}
