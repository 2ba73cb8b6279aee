/*
 * Drives BackupUtility in two ways: as a separate mono process through Run, judged by its exit
 * code and the files it leaves, and in-process through Manager, with boxes answered by Answer or
 * closed by a timer. MakeQueue writes queues straight into the registry and Value reads them back.
 * The static constructor points the registry, the system drive and PATH into one temporary folder,
 * and the started processes inherit those variables. The exit codes checked are 0 on success, 1
 * for a restore that fails or has no backup, 5 for a backup that fails and 7 for a declined
 * overwrite.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using MivaDex.Helpers.MsgBox;
using Xunit;

namespace BackupUtility.Tests
{
    public class BackupTests
    {
        private const string PrintersKey = @"SYSTEM\CurrentControlSet\Control\Print\Printers\";
        /// <summary>
        /// A fresh folder name each time the class is loaded, so registry data, drive folders and
        /// backups from earlier runs are not seen; nothing here deletes it.
        /// </summary>
        private static readonly string root = Path.Combine(Path.GetTempPath(), "backuputility-" + Guid.NewGuid().ToString("N"));

        // Mono's machine registry, the driver-mode folder (%SystemDrive%\Star) and the print UI
        // stand-in (stubs/cmd.exe first on PATH) for this process and the programs it starts.
        static BackupTests()
        {
            // Five levels up from the test output folder, where the stubs folder with cmd.exe is
            // expected; if the file is missing, the assertion reports the path it searched.
            string stubs = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "..", "..", "stubs"));
            Assert.True(File.Exists(Path.Combine(stubs, "cmd.exe")), stubs);
            Environment.SetEnvironmentVariable("PATH", stubs + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH"));
            // The static constructor runs before any test, so MakeQueue, Value and the in-process
            // Manager use the same registry folder as the child processes.
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(root, "registry"));
            Environment.SetEnvironmentVariable("SystemDrive", Path.Combine(root, "drive"));
        }

        /// <summary>
        /// Each argument is wrapped in quotes, so a printer name with spaces such as "Backup
        /// Printer" reaches the program as one argument.
        /// </summary>
        private static int Run(params string[] args)
        {
            // The test output folder (xunit runs a shadow copy of the assemblies, without MivaDex.Helpers)
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "BackupUtility.exe");
            var info = new ProcessStartInfo("mono", "\"" + exe + "\" " + string.Join(" ", args.Select(a => "\"" + a + "\"")))
            {
                UseShellExecute = false
            };
            // Only the child gets MONO_IOMAP, which has Mono map Windows-style paths (backslashes,
            // letter case); the test process itself runs without it.
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            using (var process = Process.Start(info))
            {
                Assert.True(process.WaitForExit(60000));
                return process.ExitCode;
            }
        }

        // A queue with a setting of its own (what the print UI saves) and driver data of each kind.
        private static void MakeQueue(string printer, string port, string paper, int scaling, byte[] options)
        {
            // CreateSubKey opens the key if it already exists, so a second call for the same
            // printer overwrites its values in place, as the restore test relies on.
            using (RegistryKey queue = Registry.LocalMachine.CreateSubKey(PrintersKey + printer))
            using (RegistryKey data = queue.CreateSubKey("PrinterDriverData"))
            {
                queue.SetValue("Port", port);
                data.SetValue("PaperWidth", paper);
                data.SetValue("ScalingFactor", scaling, RegistryValueKind.DWord);
                data.SetValue("Options", options);
                // Flushed so the values reach the registry folder before a separately started
                // BackupUtility process reads them.
                data.Flush();
                queue.Flush();
            }
        }

        /// <summary>
        /// GetValue gives null when the key has no value of that name; subKey may name a nested
        /// key, as in "Restore Printer\PrinterDriverData".
        /// </summary>
        private static object Value(string subKey, string name)
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(PrintersKey + subKey))
            {
                return key.GetValue(name);
            }
        }

        [Fact]
        public void BackupWritesBothFilesAndFailsWith5WhenThePrintUIWritesNothing()
        {
            MakeQueue("Backup Printer", "USB001", "80mm", 100, new byte[] { 1, 2 });
            string folder = Path.Combine(root, "backup");

            // For an existing queue the backup exits 0, the port appears in backup.xml and the
            // driver string appears in backup.reg in .reg syntax.
            Assert.Equal(0, Run("/Normal", "/Backup", "Backup Printer", "-", folder));
            Assert.Contains("USB001", File.ReadAllText(Path.Combine(folder, "backup.xml")));
            Assert.Contains("\"PaperWidth\"=\"80mm\"", File.ReadAllText(Path.Combine(folder, "backup.reg")));

            string none = Path.Combine(root, "none");
            // Directory.GetFiles throws when the folder does not exist, so this also shows that
            // the folder is made but left without files.
            Assert.Equal(5, Run("/Normal", "/Backup", "No Such Printer", "-", none));
            Assert.Empty(Directory.GetFiles(none));
        }

        [Fact]
        public void RestoreNeedsABackupAndBringsTheValuesBack()
        {
            string folder = Path.Combine(root, "restore");
            Assert.Equal(1, Run("/Normal", "/Restore", "Restore Printer", "-", folder));

            MakeQueue("Restore Printer", "USB001", "80mm", 100, new byte[] { 1, 2 });
            Assert.Equal(0, Run("/Normal", "/Backup", "Restore Printer", "-", folder));
            // Every backed-up value (port, string, DWORD and binary) is changed, so each assertion
            // below passes only if the restore wrote that value back.
            MakeQueue("Restore Printer", "USB002", "58mm", 150, new byte[] { 9 });

            Assert.Equal(0, Run("/Normal", "/Restore", "Restore Printer", "-", folder));
            Assert.Equal("USB001", Value("Restore Printer", "Port"));
            Assert.Equal("80mm", Value(@"Restore Printer\PrinterDriverData", "PaperWidth"));
            // The DWORD comes back as an int, so it compares equal to 100.
            Assert.Equal(100, Value(@"Restore Printer\PrinterDriverData", "ScalingFactor"));
            Assert.Equal(new byte[] { 1, 2 }, Value(@"Restore Printer\PrinterDriverData", "Options"));
        }

        [Fact]
        public void BackupThatFailsGives5AndRestoreThatFailsGives1()
        {
            // The backup folder cannot be made where a file stands; the plain box of the error is closed when it shows.
            Directory.CreateDirectory(root);
            string file = Path.Combine(root, "a-file");
            File.WriteAllText(file, "");
            // Runs in-process so that the error box opens in this process, where the timer can
            // close it.
            var manager = new Manager(new[] { "BackupUtility.exe", "/Normal", "/Backup", "Failing Printer", "-", file });
            using (var timer = new System.Windows.Forms.Timer { Interval = 200 })
            {
                // A Windows Forms timer ticks through the message loop that the open box runs; the
                // list is copied first because closing a form changes OpenForms.
                timer.Tick += (s, e) => { foreach (Form form in Application.OpenForms.Cast<Form>().ToList()) form.Close(); };
                timer.Start();
                Assert.Equal(5, manager.Save());
            }

            MakeQueue("Broken Printer", "USB001", "80mm", 100, new byte[] { 1, 2 });
            string folder = Path.Combine(root, "broken");
            Assert.Equal(0, Run("/Normal", "/Backup", "Broken Printer", "-", folder));
            // Appends, in UTF-16 (Encoding.Unicode), a value line whose dword data is not hex, so
            // reading the backup fails and the restore gives 1.
            File.AppendAllText(Path.Combine(folder, "backup.reg"), "\"Count\"=dword:zz\r\n", System.Text.Encoding.Unicode);
            Assert.Equal(1, Run("/Normal", "/Restore", "Broken Printer", "-", folder));
        }

        [Fact]
        public void DriverModeOverwriteAnsweredNoGives7AndLeavesTheFiles()
        {
            var manager = new Manager(new[] { "BackupUtility.exe", "/PrinterDriver", "/Backup", "Guard Printer" });
            var answer = new Answer(DialogResult.No);
            manager.msgBoxProvider = answer;
            // Driver mode is given no folder, so the test builds the one it uses with
            // Util.CreateFolderPath, from saveFolderPath and the printer name.
            string folder = Util.CreateFolderPath(manager.saveFolderPath, "Guard Printer", true);
            Directory.CreateDirectory(folder);
            File.WriteAllText(folder + "\\" + Util.BACKUPFILENAME_PRINTERSETTINGS, "old");
            File.WriteAllText(folder + "\\" + Util.BACKUPFILENAME_REGISTRYDATA, "old");

            // Declining gives 7 after exactly one box, and both files keep their old text.
            Assert.Equal(7, manager.Save());
            Assert.Equal(1, answer.Shown);
            Assert.Equal("old", File.ReadAllText(folder + "\\" + Util.BACKUPFILENAME_PRINTERSETTINGS));
            Assert.Equal("old", File.ReadAllText(folder + "\\" + Util.BACKUPFILENAME_REGISTRYDATA));
        }

        [Fact]
        public void ReminderWithItsBoxTickedStoresTheAnswerForThatPrinter()
        {
            // Factory.I is static and shared, so it is swapped for an Answer and restored in
            // finally, even when an assertion fails.
            IFactory factory = Factory.I;
            var info = new Answer(DialogResult.OK);
            Factory.I = info;
            try
            {
                // Constructed only for its side effects: the dialog takes no printer name, yet its
                // answer ends up stored under this printer.
                new Manager(new[] { "BackupUtility.exe", "/PrinterDriver", "/Backup", "Reminder Printer" });
                using (var dialog = new MessageBoxWithCheckBox())
                {
                    dialog.Shown += (s, e) =>
                    {
                        ((CheckBox)dialog.Controls["checkBox_text"]).Checked = true;
                        ((Button)dialog.Controls["button_No"]).PerformClick();
                    };
                    Assert.Equal(DialogResult.No, dialog.ShowDialog());
                }
            }
            finally
            {
                Factory.I = factory;
            }

            // The answer is stored per printer: this one reads back ticked with No as its last
            // button, while a printer never asked reads back unticked.
            DontShowMeDialogClass stored = Util.GetDontShowMeDialogAgainJsonFile("Reminder Printer");
            Assert.True(stored.DontShoeMeBackupDialogAgain);
            Assert.False(stored.LastButtonYes);
            // Exactly one box made through the factory was shown during this, and the Answer
            // answered it OK.
            Assert.Equal(1, info.Shown);
            Assert.False(Util.GetDontShowMeDialogAgainJsonFile("Other Printer").DontShoeMeBackupDialogAgain);
        }

        [Fact]
        public void DriverModeBoxUnderAJapaneseCultureIsJapanese()
        {
            // Both cultures are saved and put back, so nothing set on this thread during the test
            // outlasts it.
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            CultureInfo uiCulture = Thread.CurrentThread.CurrentUICulture;
            Thread.CurrentThread.CurrentCulture = new CultureInfo("ja-JP");
            try
            {
                new Manager(new[] { "BackupUtility.exe", "/PrinterDriver", "/Backup", "Japanese Printer" });
                using (var dialog = new MessageBoxWithCheckBox())
                {
                    // Only CurrentCulture was set to ja-JP, and the caption, label and both
                    // buttons are still expected in Japanese.
                    Assert.Equal("バックアップユーティリティ", dialog.Text);
                    Assert.Equal("このプリンターの設定をいまバックアップしますか?", dialog.Controls["label_text"].Text);
                    Assert.Equal("はい|いいえ", dialog.Controls["button_Yes"].Text + "|" + dialog.Controls["button_No"].Text);
                }
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
                Thread.CurrentThread.CurrentUICulture = uiCulture;
            }
        }

        // Answers every box with one result and counts them (through Factory.I or Manager.msgBoxProvider).
        private class Answer : IFactory, IMsgBoxProvider
        {
            private readonly DialogResult result;
            public int Shown;

            public Answer(DialogResult result)
            {
                this.result = result;
            }

            /// <summary>
            /// Returns itself, so every box made through Factory.I is counted on this one object.
            /// </summary>
            public IMsgBoxProvider New_MsgBoxProvider()
            {
                return this;
            }

            /// <summary>
            /// The two overloads below call this one, so each box is counted once, whatever its
            /// owner window or position.
            /// </summary>
            public DialogResult Show(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
            {
                Shown++;
                return result;
            }

            public DialogResult Show(IWin32Window parentWindow, string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
            {
                return Show(text, caption, buttons, icon);
            }

            public DialogResult Show(Point location, string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
            {
                return Show(text, caption, buttons, icon);
            }
        }
    }
}
