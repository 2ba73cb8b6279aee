using System;
using System.Windows.Forms;

namespace BackupUtility
{
    static class Program
    {
        /// <summary>
        /// BackupUtility.exe &lt;mode&gt; &lt;operation&gt; &lt;printer queue&gt; &lt;not read&gt; &lt;backup folder&gt;
        /// mode: /PrinterDriver, /DeviceSettingApply or anything else (normal mode, the only one that reads the folder).
        /// operation: /Restore restores, anything else backs up. The exit code is the ErrorLevel.Error value.
        /// </summary>
        [STAThread]
        static int Main()
        {
            string[] args = Environment.GetCommandLineArgs();
            Manager manager = new Manager(args);

            if (args[2] == "/Restore")
            {
                return manager.Restore();
            }

            //プリンタドライバーからの呼び出しでは、バックアップするかを先に尋ねる
            if (manager.usePrinterDriver && AskBackup(manager.printerName) == DialogResult.No)
            {
                return (int)ErrorLevel.Error.ERROR_SUCCESS;
            }
            return manager.Save();
        }

        //「今後表示しない」が保存されていれば、前回の答えを使う
        private static DialogResult AskBackup(string printerName)
        {
            DontShowMeDialogClass stored = Util.GetDontShowMeDialogAgainJsonFile(printerName);
            if (stored.DontShoeMeBackupDialogAgain)
            {
                return stored.LastButtonYes ? DialogResult.Yes : DialogResult.No;
            }
            using (MessageBoxWithCheckBox dialog = new MessageBoxWithCheckBox())
            {
                return dialog.ShowDialog();
            }
        }
    }
}
