using System;
using System.IO;
using System.Windows.Forms;

namespace ZalmeRix
{
    static class Program
    {
        private static string title = "";
        private static string message = "";
        private static string finishMessage = "";

        [STAThread]
        static void Main(string[] args)
        {
            if (IsScilentExecution(args))
            {
                DeleteFiles();
            }
            else
            {
                // Must run before the dialog because it fills message and finishMessage, which
                // start out empty.
                SelectUILanguage();

                // Files are deleted only when the user presses OK; Cancel or closing the dialog
                // exits without changes.
                if (MessageBox.Show(message, title, MessageBoxButtons.OKCancel, MessageBoxIcon.Warning) == DialogResult.OK)
                {
                    DeleteFiles();
                    MessageBox.Show(finishMessage, title, MessageBoxButtons.OK, MessageBoxIcon.None);
                }
            }
        }

        private static void DeleteFiles()
        {
            string systemDrive = System.Environment.GetEnvironmentVariable("SystemDrive");
            // With SystemDrive set to "C:", this gives "C:\Star\".
            string storageFolder = systemDrive + @"\Star\";

            try
            {
                // Searches every subfolder for files with exactly this name.
                string[] files = Directory.GetFiles(storageFolder, "ALLReceipts_mPOP.xml", SearchOption.AllDirectories);

                foreach (string file in files)
                {
                    File.Delete(file);
                    // Also removes PromoPRNT.xml from the same folder; File.Delete does not throw
                    // when that file is absent.
                    File.Delete(Path.GetDirectoryName(file) + @"\PromoPRNT.xml");
                }
            }
            catch
            {
            }
        }
       
        private static void SelectUILanguage()
        {
            // Only the exact name "ja-JP" selects Japanese; every other culture gets English.
            if (System.Globalization.CultureInfo.CurrentCulture.Name == "ja-JP")
            {
                message = "スター精密クラウドサービスの登録情報を削除します。よろしいですか？";
                finishMessage = "登録情報の削除が完了しました。";
            }
            else
            {
                message = "Delete the registration information of Star Norberia Cloud Service. Is it OK?";
                finishMessage = "Complete.";
            }
        }

        /// <summary>
        /// /q が指定されていなければ、サイレント実行とはしない（見つからなければ無視する）
        /// </summary>
        private static bool IsScilentExecution(string[] args)
        {
            bool retValue = false;

            foreach (string arg in args)
            {
                // The match is case-sensitive, so "/Q" does not trigger silent mode.
                if (arg.Equals("/q"))
                {
                    retValue = true;
                    break;
                }
            }

            return retValue;
        }
    }
}
