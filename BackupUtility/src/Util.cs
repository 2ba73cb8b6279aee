/*
 * Backs up a printer's driver settings as .reg text, restores them, and keeps each printer's
 * answer to the backup dialog. ExportRegistry walks a key tree recursively through WriteKey, which
 * formats names with Quote and values with FormatValue. ImportRegistry parses that text back with
 * QuotedEnd, Unescape and SetValue, so both sides must keep to one format. Printer facts come from
 * values under the Printers key through ReadPrinterValue. The dialog answer is stored as JSON in a
 * per-printer folder under the Star folder.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Win32;

namespace BackupUtility
{
    /// <summary>
    /// バックアップ・リストアで使うファイル、フォルダ、レジストリの処理
    /// </summary>
    public static class Util
    {
        //バックアップファイル名 (どちらも back で始まる)
        public const string BACKUPFILENAME_PRINTERSETTINGS = "backup.xml";
        public const string BACKUPFILENAME_REGISTRYDATA = "backup.reg";

        private const string DONTSHOWME_FILENAME = "DontShowMeDialogAgain.json";
        /// <summary>
        /// Ends in a backslash so that a printer name, or a path below it, can be appended
        /// directly.
        /// </summary>
        private const string PRINTERS_KEY = @"SYSTEM\CurrentControlSet\Control\Print\Printers\";
        //Zoomドライバーだけが持つPrinterDriverDataの値
        private const string ZOOM_DRIVER_VALUE = "ScalingFactor";

        //ManagerからMessageBoxWithCheckBoxへの受け渡し
        public static string PrinterQueueName { get; set; }
        public static bool DeviceSetting { get; set; }

        /// <summary>
        /// ドライバーからのバックアップ先 %SystemDrive%\Star\BackupUtility を作り、そのパスを返します。
        /// </summary>
        public static string CreateStarFolder()
        {
            // With SystemDrive set to C: this gives C:\Star\BackupUtility; CreateDirectory does
            // nothing when the folder already exists.
            string folder = Environment.GetEnvironmentVariable("SystemDrive") + @"\Star\BackupUtility";
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>
        /// ドライバーからの呼び出しではプリンタごとのフォルダ、通常モードでは指定されたフォルダそのものです。
        /// </summary>
        public static string CreateFolderPath(string folder, string printerName, bool usePrinterDriver)
        {
            // Example: folder C:\Star\BackupUtility, printer P1 and usePrinterDriver true give
            // C:\Star\BackupUtility\P1; with false the printer name is ignored.
            return usePrinterDriver ? folder + "\\" + printerName : folder;
        }

        public static bool IsExsitFile(string path)
        {
            return File.Exists(path);
        }

        public static string CreateQuotedString(string value)
        {
            return "\"" + value + "\"";
        }

        public static bool IsZoomDriverBase(string printerName)
        {
            // Only the presence of ScalingFactor under PrinterDriverData counts, not its value; a
            // missing printer key also gives false.
            return ReadPrinterValue(printerName + @"\PrinterDriverData", ZOOM_DRIVER_VALUE) != null;
        }

        public static bool IsTSP100Driver(string printerName)
        {
            object driver = ReadPrinterValue(printerName, "Printer Driver");
            // A missing key or a missing Printer Driver value gives false; otherwise the driver
            // name is matched as a case-sensitive substring.
            return driver != null && driver.ToString().Contains("TSP100");
        }

        private static object ReadPrinterValue(string subKey, string name)
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(PRINTERS_KEY + subKey))
            {
                // Returns null both when the key is absent and when the value is absent, so
                // callers cannot tell the two apart.
                return key == null ? null : key.GetValue(name);
            }
        }

        /// <summary>
        /// HKLM\keyPath とそのサブキーを .reg ファイル (Windows Registry Editor Version 5.00) に書き出します。
        /// キーがなければファイルは作りません。
        /// </summary>
        public static void ExportRegistry(string filePath, string keyPath)
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(keyPath))
            {
                if (key == null)
                {
                    return;
                }
                StringBuilder text = new StringBuilder("Windows Registry Editor Version 5.00\r\n");
                // Trailing backslashes are trimmed so that the header and every subkey path built
                // by WriteKey have single separators; keyPath ...\P1\ gives the header
                // [HKEY_LOCAL_MACHINE\...\P1].
                WriteKey(text, key, @"HKEY_LOCAL_MACHINE\" + keyPath.TrimEnd('\\'));
                File.WriteAllText(filePath, text.ToString(), Encoding.Unicode);
            }
        }

        private static void WriteKey(StringBuilder text, RegistryKey key, string keyName)
        {
            text.Append("\r\n[" + keyName + "]\r\n");
            foreach (string name in key.GetValueNames())
            {
                // Reading without expansion keeps %VAR% references in ExpandString values, so they
                // are exported as stored and not as this machine's expansion.
                object value = key.GetValue(name, null, RegistryValueOptions.DoNotExpandEnvironmentNames);
                text.Append(Quote(name) + "=" + FormatValue(key.GetValueKind(name), value) + "\r\n");
            }
            // Subkeys follow all of their parent's values, depth first, and each header carries
            // the full path that ImportRegistry later maps by prefix.
            foreach (string subKeyName in key.GetSubKeyNames())
            {
                using (RegistryKey subKey = key.OpenSubKey(subKeyName))
                {
                    WriteKey(text, subKey, keyName + "\\" + subKeyName);
                }
            }
        }

        /// <summary>
        /// ExportRegistryの .reg ファイルをこのプリンタの PrinterDriverData キーへ読み込みます
        /// (ファイルの最初のキーがそのキーにあたる)。Zoomドライバーでなければ ScalingFactor は戻しません。
        /// </summary>
        public static void ImportRegistry(string filePath, string printerName, bool zoomDriverBase)
        {
            // Every section of the file lands below this key, whichever key the export came from.
            string target = PRINTERS_KEY + printerName + @"\PrinterDriverData";
            string root = null;
            RegistryKey key = null;
            try
            {
                foreach (string line in File.ReadAllLines(filePath))
                {
                    // Lines that are neither a section header nor a quoted value, such as the
                    // version line and blank lines, are skipped.
                    if (line.StartsWith("[") && line.EndsWith("]"))
                    {
                        string section = line.Substring(1, line.Length - 2);
                        // The first section becomes the root, and later sections keep only the
                        // part after it: with root X, the section X\Sub maps to target\Sub.
                        root = root ?? section;
                        // The previous key is flushed and closed before the next one is created,
                        // so only one key is open at a time.
                        SaveAndClose(key);
                        key = Registry.LocalMachine.CreateSubKey(target + section.Substring(root.Length));
                    }
                    else if (key != null && line.StartsWith("\""))
                    {
                        // The name ends at the first unescaped quote, and the data starts two
                        // characters later, past the quote and the equals sign. For the line
                        // "a\"b"=dword:00000001, end is 5, the name is a"b and the data is
                        // dword:00000001.
                        int end = QuotedEnd(line);
                        string name = Unescape(line.Substring(1, end - 1));
                        // ScalingFactor is written back only for a Zoom-based driver; every other
                        // value is written regardless.
                        if (zoomDriverBase || name != ZOOM_DRIVER_VALUE)
                        {
                            SetValue(key, name, line.Substring(end + 2));
                        }
                    }
                }
            }
            finally
            {
                SaveAndClose(key);
            }
        }

        //Monoのレジストリは Close だけでは保存しない (すぐ終わるプロセスでは書き込みが失われる)
        private static void SaveAndClose(RegistryKey key)
        {
            if (key != null)
            {
                key.Flush();
                key.Close();
            }
        }

        // .reg の値の書式: "文字列", dword:0000000a, hex:01,02 (Binary), hex(n):.. (その他の種類)
        private static string FormatValue(RegistryValueKind kind, object value)
        {
            byte[] bytes;
            switch (kind)
            {
                case RegistryValueKind.String:
                    return Quote((string)value);
                case RegistryValueKind.DWord:
                    // Example: 10 becomes dword:0000000a, and -1 prints as its 32-bit two's
                    // complement ffffffff.
                    return "dword:" + ((int)value).ToString("x8");
                case RegistryValueKind.QWord:
                    bytes = BitConverter.GetBytes((long)value);
                    break;
                case RegistryValueKind.ExpandString:
                    // The string is written as UTF-16 bytes that include its terminating null.
                    bytes = Encoding.Unicode.GetBytes((string)value + "\0");
                    break;
                case RegistryValueKind.MultiString:
                    // Strings are joined by nulls and end with two, so the list a, b becomes the
                    // UTF-16 bytes of a\0b\0\0.
                    bytes = Encoding.Unicode.GetBytes(string.Join("\0", (string[])value) + "\0\0");
                    break;
                default:
                    bytes = (byte[])value;
                    break;
            }
            // Binary gets plain hex:, and every other kind gets its numeric kind in hex: QWord
            // (11) gives hex(b):, ExpandString hex(2): and MultiString hex(7):.
            string hexKind = kind == RegistryValueKind.Binary ? "" : "(" + ((int)kind).ToString("x") + ")";
            return "hex" + hexKind + ":" + string.Join(",", bytes.Select(b => b.ToString("x2")));
        }

        private static void SetValue(RegistryKey key, string name, string data)
        {
            if (data.StartsWith("\""))
            {
                // Strips the surrounding quotes and undoes Quote's escaping.
                key.SetValue(name, Unescape(data.Substring(1, data.Length - 2)), RegistryValueKind.String);
                return;
            }
            if (data.StartsWith("dword:"))
            {
                // Parsing as unsigned and casting unchecked lets ffffffff come back as -1 instead
                // of overflowing Int32.
                key.SetValue(name, unchecked((int)Convert.ToUInt32(data.Substring(6), 16)), RegistryValueKind.DWord);
                return;
            }
            int colon = data.IndexOf(':');
            // In hex:01,02 the colon is at index 3, which means Binary. Otherwise the kind sits
            // between hex( and ): so hex(b): has its colon at 6, and Substring(4, 1) gives b,
            // which is 11, QWord.
            RegistryValueKind kind = colon == 3 ? RegistryValueKind.Binary : (RegistryValueKind)Convert.ToInt32(data.Substring(4, colon - 5), 16);
            byte[] bytes = data.Substring(colon + 1).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(b => Convert.ToByte(b, 16)).ToArray();
            switch (kind)
            {
                case RegistryValueKind.QWord:
                    key.SetValue(name, BitConverter.ToInt64(bytes, 0), kind);
                    break;
                case RegistryValueKind.ExpandString:
                    key.SetValue(name, Encoding.Unicode.GetString(bytes).TrimEnd('\0'), kind);
                    break;
                case RegistryValueKind.MultiString:
                    // Trimming every trailing null and then splitting on the remaining nulls turns
                    // a\0b\0\0 back into a and b.
                    key.SetValue(name, Encoding.Unicode.GetString(bytes).TrimEnd('\0').Split('\0'), kind);
                    break;
                default:
                    // Any other kind, Binary included, is stored as Binary.
                    key.SetValue(name, bytes, RegistryValueKind.Binary);
                    break;
            }
        }

        private static string Quote(string value)
        {
            // Backslashes are doubled before quotes are escaped, so the backslashes added before
            // quotes are not doubled again; a"b\c becomes "a\"b\\c".
            return "\"" + value.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";
        }

        private static string Unescape(string value)
        {
            // Drops each escaping backslash and keeps the character after it, turning \\ into \
            // and \" into ".
            return Regex.Replace(value, @"\\(.)", "$1");
        }

        //先頭の " に対応する閉じ " の位置
        private static int QuotedEnd(string line)
        {
            int i = 1;
            while (line[i] != '"')
            {
                // A backslash skips the character after it, so an escaped quote never ends the
                // name; the scan starts at 1, past the opening quote.
                i += line[i] == '\\' ? 2 : 1;
            }
            return i;
        }

        //答えのファイルはドライバー用のプリンタフォルダに置く
        private static string DontShowMeDialogAgainFilePath(string printerName)
        {
            // The folder is created here so that the answer file can be written even the first
            // time.
            string folder = CreateFolderPath(CreateStarFolder(), printerName, true);
            Directory.CreateDirectory(folder);
            return folder + "\\" + DONTSHOWME_FILENAME;
        }

        /// <summary>
        /// このプリンタの「今後表示しない」の答えを読みます。ファイルがなければ、前回Yes、DontShoeMeBackupDialogAgain=falseです。
        /// </summary>
        public static DontShowMeDialogClass GetDontShowMeDialogAgainJsonFile(string printerName)
        {
            string path = DontShowMeDialogAgainFilePath(printerName);
            // No file means no saved answer, so Program's AskBackup shows the dialog.
            if (!File.Exists(path))
            {
                return new DontShowMeDialogClass();
            }
            using (FileStream stream = File.OpenRead(path))
            {
                return (DontShowMeDialogClass)new DataContractJsonSerializer(typeof(DontShowMeDialogClass)).ReadObject(stream);
            }
        }

        /// <summary>
        /// このプリンタの答えを保存します。lastButtonYes: 最後に押したボタンがYesか。showDialogAgain: falseなら次回からダイアログを出さない。
        /// </summary>
        public static void CreateDontShowMeDialogAgainFile(string printerName, bool lastButtonYes, bool showDialogAgain)
        {
            // The stored flag is the opposite of showDialogAgain, and File.Create replaces any
            // earlier answer for this printer.
            DontShowMeDialogClass answer = new DontShowMeDialogClass { LastButtonYes = lastButtonYes, DontShoeMeBackupDialogAgain = !showDialogAgain };
            using (FileStream stream = File.Create(DontShowMeDialogAgainFilePath(printerName)))
            {
                new DataContractJsonSerializer(typeof(DontShowMeDialogClass)).WriteObject(stream, answer);
            }
        }
    }
}
