/*
 * Turns coupon messages into printer data and either stores them for later or prints them at once.
 * ApplyCouponMessage parses a JSON message; for the "Store" timing it downloads the coupon URL,
 * encodes the result four ways and rewrites a shared message file, while for "Receive" it
 * downloads, picks a transport from the configured printer's driver and port, and writes the bytes
 * to the printer. The four Get…Data methods read that shared file through GetC2DPrintMessages,
 * which keeps only messages whose date, time and weekday rules match now, and join one encoding of
 * each into a single base64 string. A named mutex guards every read and write of the message file.
 * The native declarations and structs are the spooler, serial-port and printer-library bindings
 * the printing path needs.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.Linq;
using System.Text;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.Threading;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using Microsoft.Win32;
using System.IO;
using System.Net;

using System.Xml;

using FenraLor;

class CouponPrinter
{
    /// <summary>
    /// Fills a CommConfig for a serial port name; lpdwSize goes in as the struct size from
    /// Marshal.SizeOf, so the managed struct layout must match the native one.
    /// </summary>
    [DllImport("kernel32.dll", EntryPoint = "GetDefaultCommConfig")]
    static extern bool GetDefaultCommConfig(string lpszName, [In, Out] ref CommConfig lpCC, ref uint lpdwSize);

    [DllImport("winspool.drv", CharSet = CharSet.Ansi, SetLastError = true)]
    static extern bool OpenPrinter(string szPrinter, out IntPtr hPrinter, IntPtr pd);

    [DllImport("winspool.drv", CharSet = CharSet.Ansi, SetLastError = true)]
    static extern bool ClosePrinter(IntPtr hPrinter);

    [DllImport("winspool.drv", CharSet = CharSet.Ansi, SetLastError = true)]
    static extern bool GetPrinter(IntPtr hPrinter, int dwLevel, IntPtr pPrinter, int dwBuf, out int dwNeeded);

    /// <summary>
    /// These three bindings share one entry point in different libraries; each is called twice,
    /// first with a null buffer and size 0 to learn the needed length, then with a buffer of that
    /// length.
    /// </summary>
    [DllImportAttribute("TSP100LMIF.DLL", CharSet = CharSet.Unicode, SetLastError = true, EntryPoint = "GetPrinterSerialNumberW")]
    private static extern uint GetPrinterSerialNumber(string lpName, Char[] szSerialNumber, UInt32 nSize, out UInt32 lpnNeeded);

    [DllImportAttribute("TSP100ELMIF.DLL", CharSet = CharSet.Unicode, SetLastError = true, EntryPoint = "GetPrinterSerialNumberW")]
    private static extern uint GetPrinterSerialNumberElmif(string lpName, Char[] szSerialNumber, UInt32 nSize, out UInt32 lpnNeeded);

    [DllImportAttribute("TSP100BLMIF.DLL", CharSet = CharSet.Unicode, SetLastError = true, EntryPoint = "GetPrinterSerialNumberW")]
    private static extern uint GetPrinterSerialNumberBlmif(string lpName, Char[] szSerialNumber, UInt32 nSize, out UInt32 lpnNeeded);

    /// <summary>
    /// OpenPort, ClaimPort, ReleasePort and ClosePort are used only on the Lmif path, in that
    /// order, with release and close done in the finally block of ApplyCouponMessage.
    /// </summary>
    [DllImport("TSP100LMIF.DLL", CharSet = CharSet.Unicode, SetLastError = true, EntryPoint = "OpenPort")]
    static extern IntPtr OpenPort(String pPortName, String pPortSettings);

    [DllImport("TSP100LMIF.DLL", CharSet = CharSet.Unicode, SetLastError = true, EntryPoint = "ClosePort")]
    static extern int ClosePort(IntPtr handle);

    [DllImport("TSP100LMIF.DLL", CharSet = CharSet.Unicode, SetLastError = true, EntryPoint = "ClaimPort")]
    static extern int ClaimPort(IntPtr handle, uint nTimeout);

    [DllImport("TSP100LMIF.DLL", CharSet = CharSet.Unicode, SetLastError = true, EntryPoint = "ReleasePort")]
    static extern int ReleasePort(IntPtr handle);


    #region public method

    /// <summary>
    /// Returns false unless the function is "2DBarcode" with a known timing, and true once a known
    /// timing is handled, even when printing failed and was only logged; bad JSON, a bad URL, a
    /// failed download or a failed printer lookup throw to the caller instead.
    /// </summary>
    static public bool ApplyCouponMessage(Function.C2DContent content, string receiveMsgPath)
    {
        {
            bool result = false;
            if (content.Function == "2DBarcode")
            {
                C2DMessage message;
                // The message body is itself JSON; a malformed body throws here, and a missing
                // "id" or "url" throws because those members are marked required.
                using (MemoryStream ms = new MemoryStream(Encoding.UTF8.GetBytes(content.Message)))
                {
                    DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(C2DMessage));
                    message = (C2DMessage)serializer.ReadObject(ms);
                }

                if (message.PrintTiming == "Store")
                {
                    {
                        // The four encodings are reset first so that a message with an empty Url
                        // is stored with empty data rather than whatever the sender put in these
                        // fields.
                        message.Coupon = "";
                        message.CouponRaster = "";
                        message.CouponRasterDouble = "";
                        message.CouponESCPOS = "";

                        // Only absolute http or https URLs pass; anything else throws with a
                        // message the caller sees.
                        if (message.Url != "")
                        {
                            Uri uri;
                            if (Uri.TryCreate(message.Url, UriKind.Absolute, out uri) == false)
                            {
                                throw new System.Exception("URLの書式が不正です");
                            }

                            if ((uri.Scheme != Uri.UriSchemeHttp) && (uri.Scheme != Uri.UriSchemeHttps))
                            {
                                throw new System.Exception("URLのスキームはhttpまたはhttpsである必要があります");
                            }

                            using (WebClient wc = new WebClient())
                            using (Stream st = wc.OpenRead(message.Url))
                            {
                                // The response Content-Type decides the encoding: "image/png" is
                                // rasterized, while any other type is passed through byte for
                                // byte.
                                if (wc.ResponseHeaders["Content-Type"].ToLower().StartsWith("image/"))
                                {
                                    // The bitmap is disposed before the Build calls run, right
                                    // after the rasterizer is constructed from it.
                                    Bitmap image = new Bitmap(st);
                                    BitmapRasterizer escpos = new BitmapRasterizer(image);
                                    image.Dispose();

                                    // Each printer command set is stored separately as base64, so
                                    // a later reader can pick the one its printer needs: the A
                                    // commands, raster at normal or double size (false/true), and
                                    // the B commands.
                                    message.Coupon = Convert.ToBase64String(escpos.BuildRasterCommandsA());
                                    message.CouponRaster = Convert.ToBase64String(escpos.BuildRasterPrintCommands(false));
                                    message.CouponRasterDouble = Convert.ToBase64String(escpos.BuildRasterPrintCommands(true));
                                    message.CouponESCPOS = Convert.ToBase64String(escpos.BuildRasterCommandsB());
                                }
                                else
                                {
                                    // Non-image content is copied unchanged into all four fields,
                                    // so every getter returns the same bytes for this message.
                                    using (MemoryStream ms = new MemoryStream())
                                    {
                                        st.CopyTo(ms);

                                        message.Coupon = Convert.ToBase64String(ms.ToArray());
                                        message.CouponRaster = Convert.ToBase64String(ms.ToArray());
                                        message.CouponRasterDouble = Convert.ToBase64String(ms.ToArray());
                                        message.CouponESCPOS = Convert.ToBase64String(ms.ToArray());
                                    }
                                }
                            }
                        }

                        // The same mutex name is taken in GetC2DPrintMessages, so a read never
                        // sees this file half rewritten and two stores cannot lose each other's
                        // entries.
                        using (NamedMutexLock mutex = new NamedMutexLock("FenraLor_C2D"))
                        {
                            // Here receiveMsgPath is a file path, and the message file sits in its
                            // directory.
                            string msgPath = Path.GetDirectoryName(receiveMsgPath) + "\\C2DMessage.xml";

                            List<C2DMessage> messages = new List<C2DMessage>();
                            // A JSON serializer is driven through XmlReader and XmlWriter, so the
                            // file holds the serializer's XML mapping of JSON rather than JSON
                            // text; readers must use the same pairing.
                            DataContractJsonSerializer ser = new DataContractJsonSerializer(typeof(List<C2DMessage>));
                            // If the file does not exist yet, the FileNotFoundException is
                            // swallowed and the list starts empty; other read errors propagate
                            // after the mutex is released by its using block.
                            try
                            {
                                List<C2DMessage> storedMessages;
                                using (XmlReader reader = XmlReader.Create(msgPath))
                                {
                                    storedMessages = (List<C2DMessage>)ser.ReadObject(reader);
                                    reader.Close();
                                }
                                foreach (C2DMessage m in storedMessages)
                                {
                                    // Dropping stored entries with the same Id gives replace
                                    // semantics: resending an id overwrites its old entry instead
                                    // of adding a duplicate.
                                    if (m.Id != message.Id)
                                    {
                                        messages.Add(m);
                                    }
                                }
                                storedMessages.Clear();
                            }
                            catch (System.IO.FileNotFoundException)
                            {
                            }

                            // A message with no Url is not added back, so sending an id with an
                            // empty Url removes that id from the file.
                            if ((message.Url != null) && (message.Url != ""))
                            {
                                messages.Add(message);
                            }

                            // The whole list is written back each time, replacing the previous
                            // file contents.
                            XmlWriterSettings setting = new XmlWriterSettings();
                            setting.Encoding = Encoding.UTF8;
                            setting.Indent = true;

                            using (XmlWriter writer = XmlWriter.Create(msgPath, setting))
                            {
                                ser.WriteObject(writer, messages);
                                writer.Close();
                            }
                        }

                        return true;
                    }
                }
                else if (message.PrintTiming == "Receive")
                {
                    // On the "Receive" path nothing is stored: the coupon is fetched and printed
                    // once, using only the A command set for images.
                    if (message.Url != "")
                    {
                        Uri uri;
                        if (Uri.TryCreate(message.Url, UriKind.Absolute, out uri) == false)
                        {
                            throw new System.Exception("URLの書式が不正です");
                        }

                        if ((uri.Scheme != Uri.UriSchemeHttp) && (uri.Scheme != Uri.UriSchemeHttps))
                        {
                            throw new System.Exception("URLのスキームはhttpまたはhttpsである必要があります");
                        }

                        using (WebClient wc = new WebClient())
                        using (Stream st = wc.OpenRead(message.Url))
                        {
                            byte[] data;
                            if (wc.ResponseHeaders["Content-Type"].ToLower().StartsWith("image/"))
                            {
                                Bitmap image = new Bitmap(st);
                                BitmapRasterizer escpos = new BitmapRasterizer(image);
                                image.Dispose();
                                data = escpos.BuildRasterCommandsA();
                            }
                            else
                            {
                                using (MemoryStream ms = new MemoryStream())
                                {
                                    st.CopyTo(ms);
                                    data = ms.ToArray();
                                }
                            }

                            string portName = "";
                            using (XmlSettingsFile common = new XmlSettingsFile(receiveMsgPath))
                            {
                                using (common.BeginElement(@"SYSTEM\CurrentControlSet\Control\Print\Printers\FenraLor\Basic"))
                                {
                                    using (common.BeginElement(@"Device Parameters"))
                                    {
                                        // The port name is read from nested elements of the
                                        // settings file at receiveMsgPath; the literal is the
                                        // fallback when the element is absent.
                                        portName = common.GetElementText("PortName", "mPOPES200-001");
                                    }
                                }
                            }

                            // The configured name is opened as a printer; its driver name picks
                            // the family and its port name picks the transport when the family is
                            // Unknown.
                            PrinterInfo2 monitor = ReadPrinterInfo(portName);

                            string driverName = monitor.DriverName;

                            PrinterFamily family = PrinterFamily.Unknown;
                            // Driver names come from StringResources; a driver matching none of
                            // the listed names leaves the family Unknown.
                            if ((driverName == StringResources.ld(8210)) || (driverName == StringResources.ld(8246)) || (driverName == StringResources.ld(8276)) || (driverName == StringResources.ld(8259)))
                            {
                                family = PrinterFamily.Lmif;
                            }
                            else if ((driverName == StringResources.ld(8312)) || (driverName == StringResources.ld(8342)) || (driverName == StringResources.ld(8334)) || (driverName == StringResources.ld(8359)))
                            {
                                family = PrinterFamily.Elmif;
                            }
                            else if (driverName == StringResources.ld(8414))
                            {
                                family = PrinterFamily.Blmif;
                            }

                            // These two flags drive the finally block: a handle is closed whenever
                            // it is non-zero, but released only if the claim succeeded.
                            IntPtr handle = IntPtr.Zero;
                            bool claimed = false;

                            // pName carries a transport prefix such as "TCP:", "BT:" or "COM:" for
                            // PrinterPort; pSettings stays empty on every path except a COM port
                            // whose config could be read.
                            string pName = "";
                            string pSettings = "";

                            try
                            {
                                if (family == PrinterFamily.Lmif)
                                {
                                    char[] lpsz = null;
                                    UInt32 size = 0;

                                    GetPrinterSerialNumber(portName, lpsz, 0, out size);

                                    lpsz = new char[size];
                                    GetPrinterSerialNumber(portName, lpsz, size, out size);

                                    // The serial number buffer is null-padded, so trailing '\0'
                                    // characters are trimmed before it is used as a port name.
                                    handle = OpenPort(new string(lpsz).TrimEnd('\0'), null);
                                    if (handle == IntPtr.Zero)
                                    {
                                        throw new System.Exception("オープンポートに失敗しました");
                                    }
                                    else
                                    {
                                        // Waits up to 10000 ms for the claim; any nonzero result
                                        // throws, and the handle is still closed in finally.
                                        int claimResult = ClaimPort(handle, 10000);
                                        if (claimResult != 0)
                                        {
                                            throw new System.Exception("クレームポートに失敗しました：" + claimResult.ToString());
                                        }
                                        else
                                        {
                                            // claimed is set only after a successful claim, so
                                            // ReleasePort is never called on an unclaimed handle.
                                            pName = "TCP:" + portName;

                                            claimed = true;
                                        }
                                    }
                                }
                                else if (family == PrinterFamily.Elmif)
                                {
                                    char[] lpsz = null;
                                    UInt32 size = 0;

                                    GetPrinterSerialNumberElmif(portName, lpsz, 0, out size);

                                    lpsz = new char[size];
                                    GetPrinterSerialNumberElmif(portName, lpsz, size, out size);

                                    string bdName = new string(lpsz).TrimEnd('\0');

                                    // The serial number is used as a device key under the
                                    // Bluetooth parameters in the registry, and its "Name" value
                                    // becomes the target.
                                    using (RegistryKey regkey = Registry.LocalMachine.OpenSubKey(@"System\CurrentControlSet\Services\BTHPORT\Parameters\Devices\" + bdName))
                                        pName = "BT:" + regkey.GetValue("Name");
                                }
                                else if (family == PrinterFamily.Blmif)
                                {
                                    char[] lpsz = null;
                                    UInt32 size = 0;

                                    GetPrinterSerialNumberBlmif(portName, lpsz, 0, out size);

                                    lpsz = new char[size];
                                    GetPrinterSerialNumberBlmif(portName, lpsz, size, out size);

                                    // The first three characters of the serial number are dropped;
                                    // a shorter string throws and the error is logged.
                                    string bdName = new string(lpsz).TrimEnd('\0').Substring(3);
                                    pName = "COM:" + bdName;
                                }
                                else if (monitor.PortName.StartsWith("USB"))
                                {
                                    // With an Unknown family, the printer's port name prefix
                                    // decides the transport, tried in the order USB, LPT, COM,
                                    // then anything else.
                                    pName = "TCP:" + portName;
                                }
                                else if (monitor.PortName.StartsWith("LPT"))
                                {
                                    // Removes the last character, e.g. "LPT1:" becomes "LPT1".
                                    pName = monitor.PortName.Remove(monitor.PortName.Length - 1);
                                }
                                else if (monitor.PortName.StartsWith("COM"))
                                {
                                    CommConfig commConfig = new CommConfig();
                                    uint size = (uint)Marshal.SizeOf(commConfig);

                                    // The same trimmed name, e.g. "COM3" from "COM3:", is used
                                    // both to query the config and as pName.
                                    if (GetDefaultCommConfig(monitor.PortName.Remove(monitor.PortName.Length - 1), ref commConfig, ref size) == true)
                                    {
                                        pName = monitor.PortName.Remove(monitor.PortName.Length - 1);

                                        // Built from the DCB, e.g. 9600 baud, StopBits 0, ByteSize
                                        // 8, Parity 0 gives "9600 stop=1 8 parity=none " plus the
                                        // resource text appended below.
                                        pSettings = commConfig.DcbSettings.BaudRate.ToString() + " ";
                                        // The DCB codes stop bits as 0 for one, 1 for one and a
                                        // half and 2 for two, which this chain maps to text.
                                        if (commConfig.DcbSettings.StopBits == 2)
                                        {
                                            pSettings = pSettings + "stop=2 ";
                                        }
                                        else if (commConfig.DcbSettings.StopBits == 1)
                                        {
                                            pSettings = pSettings + "stop=1.5 ";
                                        }
                                        else
                                        {
                                            pSettings = pSettings + "stop=1 ";
                                        }
                                        pSettings = pSettings + commConfig.DcbSettings.ByteSize.ToString() + " ";
                                        if (commConfig.DcbSettings.Parity == 0/*NOPARITY*/)
                                        {
                                            pSettings = pSettings + "parity=none ";
                                        }
                                        else
                                        {
                                            // The parity byte indexes the name table, 0 to 4; a
                                            // larger value throws IndexOutOfRangeException, which
                                            // is caught and logged below.
                                            pSettings = pSettings + "parity=" + new[] { "none", "odd", "even", "mark", "space" }[commConfig.DcbSettings.Parity] + " ";
                                        }
                                        pSettings = pSettings + StringResources.ld(8555);
                                    }
                                    else
                                    {
                                        // If the config cannot be read, the port is addressed with
                                        // a "COM:" prefix and no settings.
                                        pName = "COM:" + monitor.PortName.Remove(monitor.PortName.Length - 1);
                                    }

                                }
                                else
                                {
                                    // Any other port name is treated as a Bluetooth target as it
                                    // stands.
                                    pName = "BT:" + monitor.PortName;
                                }

                                using (PrinterPort printObj = new PrinterPort(pName, pSettings, 10000))
                                {
                                    // An offline status before sending aborts the job; the
                                    // exception is logged below.
                                    if (printObj.BeginCheckedBlock().Offline != 0) //printer offline check.
                                    {
                                        throw new System.Exception("プリンタオフライン");
                                    }

                                    uint pos = 0;
                                    uint remaining = (uint)data.Length;
                                    int startTime = System.Environment.TickCount;

                                    // WriteData may accept fewer bytes than offered, so pos and
                                    // remaining advance by what was written until everything is
                                    // sent.
                                    while (remaining > 0)
                                    {
                                        uint written = 0;

                                        written = printObj.WriteData(data, pos, remaining);

                                        pos += written;

                                        remaining -= written;

                                        if (written == 0)
                                        {
                                            // The 10000 ms limit is measured from the start of the
                                            // whole transfer, not from the last progress, and is
                                            // checked only when a write returns 0; unchecked
                                            // subtraction keeps the elapsed time right across a
                                            // TickCount wrap.
                                            if (unchecked(System.Environment.TickCount - startTime) >= 10000)
                                            {
                                                throw new System.TimeoutException();
                                            }
                                            // A zero-byte write waits 100 ms before retrying, so a
                                            // stalled printer is polled about ten times a second
                                            // until the limit.
                                            System.Threading.Thread.Sleep(100);
                                        }
                                    }

                                    // A printer that reports offline after the data was sent is
                                    // also treated as a failure and logged.
                                    if (printObj.EndCheckedBlock().Offline != 0)
                                    {
                                        throw new System.Exception("デバイスクローズに失敗しました");

                                    }
                                }

                            }
                            catch (Exception e)
                            {
                                // Every failure inside the try is written to the daily log under
                                // "2DBarcode" and not rethrown, so the caller still gets true.
                                DailyLogWriter.WriteLogEntry("2DBarcode", e.Message);
                            }
                            finally
                            {
                                // Release comes before close, and each is wrapped in its own catch
                                // so a failing release does not stop the close.
                                if (claimed == true)
                                {
                                    try
                                    {
                                        ReleasePort(handle);
                                    }
                                    catch
                                    {
                                    }

                                    claimed = false;
                                }

                                if (handle != IntPtr.Zero)
                                {
                                    try
                                    {
                                        ClosePort(handle);
                                    }
                                    catch
                                    {
                                    }
                                    handle = IntPtr.Zero;
                                }
                            }
                        }
                    }

                    return true;
                }
                else if (message.PrintTiming == StringResources.ld(8611))
                {
                    // A third timing value, read from StringResources, is accepted and returns
                    // true without storing or printing anything.
                    return true;
                }
            }

            // Reached only for an unknown print timing or a function other than "2DBarcode", both
            // giving false.
            return result;
        }
    }

    /// <summary>
    /// Joins the A command data of all messages due now, in priority order, into one base64 string;
    /// with none due the result is an empty string.
    /// </summary>
    static public string GetCouponData(string receiveMsgPath)
    {
        List<byte> base2d = new List<byte>();
        
        foreach(C2DMessage message in GetC2DPrintMessages(receiveMsgPath))
        {
            base2d.AddRange(Convert.FromBase64String(message.Coupon));
        }

        return Convert.ToBase64String(base2d.ToArray());
    }

    /// <summary>
    /// Same as GetCouponData but with the raster data; each of these getters reruns the selection
    /// in GetC2DPrintMessages, including its upload.
    /// </summary>
    static public string GetCouponRasterData(string receiveMsgPath)
    {
        List<byte> base2dRaster = new List<byte>();

        foreach (C2DMessage message in GetC2DPrintMessages(receiveMsgPath))
        {
            base2dRaster.AddRange(Convert.FromBase64String(message.CouponRaster));
        }

        return Convert.ToBase64String(base2dRaster.ToArray());
    }

    static public string GetCouponRasterDoubleData(string receiveMsgPath)
    {
        List<byte> base2dRasterDouble = new List<byte>();

        foreach (C2DMessage message in GetC2DPrintMessages(receiveMsgPath))
        {
            base2dRasterDouble.AddRange(Convert.FromBase64String(message.CouponRasterDouble));
        }

        return Convert.ToBase64String(base2dRasterDouble.ToArray());
    }

    static public string GetCouponEscposData(string receiveMsgPath)
    {
        List<byte> base2dESCPOS = new List<byte>();

        foreach (C2DMessage message in GetC2DPrintMessages(receiveMsgPath))
        {
            base2dESCPOS.AddRange(Convert.FromBase64String(message.CouponESCPOS));
        }

        return Convert.ToBase64String(base2dESCPOS.ToArray());
    }

    #endregion

    #region private method

    /// <summary>
    /// Returns the messages due now, sorted by priority, and passes their ids to Function; a
    /// missing message file yields an empty list and no upload.
    /// </summary>
    private static List<C2DMessage> GetC2DPrintMessages(string receiveMsgPath)
    {
        List<C2DMessage> c2DMessages = new List<C2DMessage>();

        DataContractJsonSerializer ser = new DataContractJsonSerializer(typeof(List<C2DMessage>));

        try
        {
            using (NamedMutexLock mutex = new NamedMutexLock("FenraLor_C2D"))
            {
                List<C2DMessage> messages;
                // Here receiveMsgPath is used as the directory that holds the message file.
                using (XmlReader reader = XmlReader.Create(receiveMsgPath + "\\C2DMessage.xml"))
                {
                    messages = (List<C2DMessage>)ser.ReadObject(reader);
                    reader.Close();
                }

                // Lower Priority values come first; List.Sort is not stable, so messages with
                // equal priority have no fixed order.
                messages.Sort(delegate (C2DMessage x, C2DMessage y)
                {
                    return x.Priority - y.Priority;
                });

                // One timestamp is taken for all messages so they are judged against the same
                // moment.
                DateTime now = DateTime.Now;

                foreach (C2DMessage message in messages)
                {
                    if (TimingMatching(message, now) == true)
                    {
                        c2DMessages.Add(message);
                    }
                }

                messages.Clear();
            }
        }
        catch (System.IO.FileNotFoundException)
        {
            //ファイルが見つからなくても無視
        }

        // The upload runs after the mutex is released and only when at least one message matched,
        // passing all matched ids in one list.
        if (c2DMessages.Count > 0)
        {
            List<string> ids = new List<string>();

            foreach (C2DMessage message in c2DMessages)
            {
                ids.Add(message.Id);
            }

            Function function = new Function();
            function.UpdateConfiguration001(receiveMsgPath + @"\Configuration.xml");

            function.UploadPrintedPromoNumber001(ids);

        }

        return c2DMessages;
    }

    /// <summary>
    /// Returns true only if the message's date window, time-of-day window and weekday list all
    /// match now; each failed test throws and the catch turns it into false.
    /// </summary>
    private static bool TimingMatching(C2DMessage message, DateTime now)
    {
        {
            bool result = false;

            CultureInfo cultureInfo = Thread.CurrentThread.CurrentCulture;
            // Any exception here, including parse failures or a null DaysOfWeek, ends in the empty
            // catch with result still false.
            try
            {
                // The en-US culture fixes how the date and time strings are parsed and formatted;
                // the caller's culture is restored in finally.
                Thread.CurrentThread.CurrentCulture = CultureInfo.CreateSpecificCulture("en-US");

                // Each date and time pair is joined with a space and parsed as one DateTime.
                DateTime start = DateTime.Parse(message.StartDate + " " + message.StartTime);
                DateTime end = DateTime.Parse(message.EndDate + " " + message.EndTime);

                // A now inside [start, end) passes; with end at or before start, a short grace
                // period is checked instead.
                if ((start <= now) && (now < end))
                {
                }
                else if (end <= start)
                {
                    // For a window whose end is not after its start, a start date later than today
                    // means the window has not begun yet.
                    if ((start.Date == end.Date) && (start.Date > now.Date))
                    {
                        throw new System.Exception(now.ToString() + "が" + start.ToString() + "から" + end.ToString());
                    }
                    
                    // The window is treated as expired two or more days after the start date, or
                    // one day after once the hour reaches the start hour; e.g. start 22:00 on day
                    // D fails from 22:00 on day D+1.
                    if (((now.Date - start.Date).Days >= 2) || (((now.Date - start.Date).Days == 1) && (now.Hour >= start.Hour)))
                    {
                        throw new System.Exception(now.ToString() + "が" + start.ToString() + "から" + end.ToString());
                    }
                }
                else
                {
                    // A normal window (start before end) that does not contain now fails.
                    throw new System.Exception(now.ToString() + "が" + start.ToString() + "から" + end.ToString());
                }

                // Equal start and end times mean no time-of-day limit and skip this block.
                if (message.StartTime != message.EndTime)
                {
                    start = DateTime.Parse("1/1/1 " + message.StartTime);
                    end = DateTime.Parse("1/1/1 " + message.EndTime);
                    // Only the time of day is compared, by putting all three on the same base
                    // date; ToShortTimeString drops seconds, so 13:05:59 compares as 13:05.
                    DateTime time = DateTime.Parse("1/1/1 " + now.ToShortTimeString());
                    if (start < end)
                    {
                        if ((start <= time) && (time < end))
                        {
                            //条件に合致
                        }
                        else
                        {
                            throw new System.Exception(now.ToShortTimeString() + "が" + message.StartTime + "から" + message.EndTime);
                        }
                    }
                    else
                    {
                        // start after end is a window across midnight, e.g. 22:00 to 02:00 passes
                        // at 23:00 or 01:00 but not at 12:00.
                        if ((start <= time) || (time < end))
                        {
                            //条件に合致
                        }
                        else
                        {
                            throw new System.Exception(now.ToShortTimeString() + "が" + message.StartTime + "から" + message.EndTime);
                        }

                        if(time < end)
                        {
                            // After midnight in such a window, the previous day is used for the
                            // weekday test, so 01:00 Saturday counts as Friday.
                            now = now.AddDays(-1);
                        }
                    }
                }

                // DaysOfWeek is a comma list of day names; e.g. "Mon, Tue" becomes "mon" and
                // "tue", matched against the first three letters of the day's English name.
                string[] days = message.DaysOfWeek.ToLower().Replace(" ", "").Split(',');

                for (int i = 0; (i < days.Length); i++)
                {
                    if (days[i] == now.DayOfWeek.ToString().Substring(0, 3).ToLower())
                    {
                        result = true;
                        break;
                    }
                }
            }
            catch
            {
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = cultureInfo;
            }

            return result;
        }
    }

    /// <summary>
    /// Opens the named printer, asks GetPrinter for level 2 data with the usual
    /// size-query-then-fill pattern, and copies the result into a PrinterInfo2; failures throw
    /// Win32Exception or Exception.
    /// </summary>
    public static PrinterInfo2 ReadPrinterInfo(string portName)
    {
        IntPtr handle;
        bool success = OpenPrinter(portName, out handle, IntPtr.Zero);
        if (success == false)
        {
            throw new Win32Exception(Marshal.GetLastWin32Error());
        }

        IntPtr ptr = IntPtr.Zero;
        try
        {
            int needed;
            // The first call passes no buffer only to learn the required size in needed.
            GetPrinter(handle, 2, IntPtr.Zero, 0, out needed);
            if (needed <= 0)
            {
                throw new Exception("ポートモニタ情報の取得に失敗しました1");
            }

            ptr = Marshal.AllocHGlobal(needed);

            int dwNeeded;
            bool success2 = GetPrinter(handle, 2, ptr, needed, out dwNeeded);
            if (success2 == false)
            {
                throw new Win32Exception(Marshal.GetLastWin32Error());
            }

            // The fields are copied into a managed struct before the finally block frees the
            // native buffer.
            return (PrinterInfo2)Marshal.PtrToStructure(ptr, typeof(PrinterInfo2));
        }
        finally
        {
            // The printer handle and buffer are released on both success and failure.
            ClosePrinter(handle);
            Marshal.FreeHGlobal(ptr);
        }
    }

    #endregion

    /// <summary>
    /// Holds one coupon message as received in JSON and as stored in the message file; the
    /// DataMember names are the JSON keys.
    /// </summary>
    [DataContract]
    public class C2DMessage
    {
        /// <summary>
        /// The four coupon fields hold base64 printer data, filled when a message is stored;
        /// GetCoupon…Data decodes them, so a null value there throws.
        /// </summary>
        [DataMember(Name = "coupon")]
        public string Coupon;

        [DataMember(Name = "coupon_raster")]
        public string CouponRaster;

        [DataMember(Name = "coupon_rasterDouble")]
        public string CouponRasterDouble;

        [DataMember(Name = "coupon_escpos")]
        public string CouponESCPOS;

        /// <summary>
        /// Id is the key for replacing or removing stored entries.
        /// </summary>
        [DataMember(Name = "id", IsRequired = true)]
        public string Id { get; set; }

        [DataMember(Name = "print_timing")]
        public string PrintTiming { get; set; }

        [DataMember(Name = "url", IsRequired = true)]
        public string Url { get; set; }

        /// <summary>
        /// Sort key in GetC2DPrintMessages; lower values are printed first.
        /// </summary>
        [DataMember(Name = "priority")]
        public int Priority { get; set; }

        /// <summary>
        /// Date and time strings are parsed under en-US rules in TimingMatching, so they must be in
        /// a form that culture accepts.
        /// </summary>
        [DataMember(Name = "start_date")]
        public string StartDate { get; set; }

        [DataMember(Name = "end_date")]
        public string EndDate { get; set; }

        [DataMember(Name = "start_time")]
        public string StartTime { get; set; }

        [DataMember(Name = "end_time")]
        public string EndTime { get; set; }

        /// <summary>
        /// Comma-separated day names compared by their first three letters, case and spaces
        /// ignored.
        /// </summary>
        [DataMember(Name = "days")]
        public string DaysOfWeek { get; set; }

        [DataMember(Name = "limit_per_day")]
        public int LimitPerDay { get; set; }
    }

    /// <summary>
    /// Chooses how ApplyCouponMessage opens the printer; Unknown hands the choice to the port name
    /// prefix.
    /// </summary>
    private enum PrinterFamily : int
    {
        Lmif = 0,
        Elmif = 1,
        Blmif = 2,
        Unknown = 3,
    }

    /// <summary>
    /// Mirrors the native DCB that GetDefaultCommConfig fills in place, so field order and sizes
    /// must match that layout; Flags packs the native bit fields.
    /// </summary>
    internal struct Dcb
    {
        public int DcbLength;
        public int BaudRate;
        public int Flags;
        public short WReserved;
        public short XonLim;
        public short XoffLim;
        public byte ByteSize;
        public byte Parity;
        public byte StopBits;
        public char XonChar;
        public char XoffChar;
        public char ErrorChar;
        public char EofChar;
        public char EvtChar;
        public int WReserved1;
    }

    /// <summary>
    /// Mirrors the native COMMCONFIG; its marshaled size is passed to GetDefaultCommConfig as the
    /// buffer size.
    /// </summary>
    internal struct CommConfig
    {
        public int Size;
        public short Version;
        public short Reserved;
        public Dcb DcbSettings;
        public int ProviderSubType;
        public int ProviderOffset;
        public int ProviderSize;
        public string ProviderData;
    }

    /// <summary>
    /// Mirrors the native PRINTER_INFO_2 read by Marshal.PtrToStructure, so the fields must stay in
    /// this order; its strings are read through the ANSI GetPrinter binding.
    /// </summary>
    public struct PrinterInfo2
    {
        public string ServerName;
        public string PrinterName;
        public string ShareName;
        public string PortName;
        public string DriverName;
        public string Comment;
        public string Location;
        public IntPtr DevMode;
        public string SepFile;
        public string PrintProcessor;
        public string Datatype;
        public string Parameters;
        public IntPtr SecurityDescriptor;
        public uint Attributes;
        public uint Priority;
        public uint DefaultPriority;
        public uint StartTime;
        public uint UntilTime;
        public uint Status;
        public uint JobCount;
        public uint AveragePagesPerMinute;
    }
}
