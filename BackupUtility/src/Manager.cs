/*
 * Backs up and restores a printer's settings using startup arguments. The constructor reads the
 * arguments, picks the backup folder and mode flags, sets the message language, stores the printer
 * name and mode in Util's static fields, and creates the message box provider. It must therefore
 * run before Save or Restore. Save writes two files: printer settings through rundll32 printui
 * /Ss, and the printer's PrinterDriverData registry key through Util.ExportRegistry. It tries each
 * up to three times and succeeds only if both files are newer than before. Restore needs both
 * files, replays them with printui /Sr and Util.ImportRegistry, and shows dialogs only in driver
 * modes.
 */
using System;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using System.IO;
using System.Globalization;
using BackupUtility.Properties;
using MivaDex.Helpers.MsgBox;



namespace BackupUtility

{
    /// <summary>
    /// UtilityFormからのデータを取得、表示します。
    /// </summary>
    public class Manager
    {
        public string zoomDriverRegistryValue = "ScalingFactor";
        /// <summary>
        /// Created at the end of the constructor; every dialog in Save and Restore uses it, except
        /// the exception message in Save.
        /// </summary>
        public IMsgBoxProvider msgBoxProvider;

        public string applicationFullPath { get; set; }
        public string printerName { get; set; }
        public string saveFolderPath { get; set; }
        /// <summary>
        /// True in both /PrinterDriver and /DeviceSettingApply mode; together with
        /// printerDeviceSettings it decides which dialogs Save and Restore show.
        /// </summary>
        public bool usePrinterDriver { get; set; }
        public bool printerDeviceSettings { get; set; }

        /// <summary>
        /// param must have at least four entries, and at least six in normal mode because param[5]
        /// is read; a shorter array throws IndexOutOfRangeException. param[2] and param[4] are not
        /// read here.
        /// </summary>
        public Manager(string[] param)
        {
            //アプリケーションの完全パス
            applicationFullPath = param[0];

            //引数からプリンタ名を取得
            printerName = param[3];

            //起動時引数初期化
            usePrinterDriver = false;
            printerDeviceSettings = false;

            //一時バックアップフォルダのパス
            string extraSaveFolderName = Util.CreateStarFolder();

            //プリンタドライバーからのバックアップ
            if (param[1] == "/PrinterDriver") {
                // Util.CreateStarFolder is called in every mode, but its folder is used only in
                // the two driver modes.
                saveFolderPath = extraSaveFolderName;
                usePrinterDriver = true;
            }
            //Device手動設定からのバックアップ
            else if (param[1] == "/DeviceSettingApply") {
                saveFolderPath = extraSaveFolderName;
                usePrinterDriver = true;
                printerDeviceSettings = true;
            }
            //通常モード
            else {
                // Normal mode uses the folder given as the sixth argument.
                saveFolderPath = param[5];
            }

            //メッセージウィンドウの言語設定
            if (Thread.CurrentThread.CurrentCulture.Name.Contains("ja")) {
                Thread.CurrentThread.CurrentUICulture = new CultureInfo("ja-JP", false);
            }
            else {
                Thread.CurrentThread.CurrentUICulture = new CultureInfo("en-US", false);
            }


            // Stored in Util's static fields before Save or Restore can call Util helpers.
            Util.PrinterQueueName = printerName;
            Util.DeviceSetting = printerDeviceSettings;

            //MsgBox生成
            msgBoxProvider = Factory.I.New_MsgBoxProvider();
        }

        //コマンドラインの引用符を壊さないように、プリンタ名から二重引用符を除く
        private static string RemoveQuotes(string value)
        {
            // For example, My "Office" Printer becomes My Office Printer, so the name can sit
            // inside the quotes added around /n; null stays null.
            return value == null ? null : value.Replace("\"", "");
        }

        /// <summary>
        /// BackupUtilityから受け取ったパラメータでプリンタのバックアップを読み込んで保存します。
        /// </summary>
        /// <returns>result</returns>
        public int Save()
        {
            try
            {
                //バックアップフォルダーのパス作成
                string saveFolderPathWithPstName = Util.CreateFolderPath(saveFolderPath, printerName, usePrinterDriver);

                //フォルダの作成

                Directory.CreateDirectory(saveFolderPathWithPstName);

                // Save and Restore build the same two paths, so Restore reads what Save wrote for
                // the same folder, printer and mode.
                string psFileNamePath = saveFolderPathWithPstName + "\\" + Util.BACKUPFILENAME_PRINTERSETTINGS;
                string regFileNamePath = saveFolderPathWithPstName + "\\" + Util.BACKUPFILENAME_REGISTRYDATA;

                //バックアップ時のファイルの更新日
                DateTime psBeforeBackupDate = new DateTime(0);
                // With a baseline of tick 0, any file written by this run has a later write time
                // and counts as new.
                DateTime regBeforeBackupDate = new DateTime(0);


                //すでにファイルが存在した場合
                //警告を出す。
                if (Util.IsExsitFile(psFileNamePath) && Util.IsExsitFile(regFileNamePath))
                {
                    //前回の履歴を取る
                    psBeforeBackupDate = File.GetLastWriteTime(psFileNamePath);
                    // The previous write times become the baseline; only a strictly later write
                    // time counts as a fresh backup.
                    regBeforeBackupDate = File.GetLastWriteTime(regFileNamePath);
                    
                    //上書きしてバックアップ
                    if (!printerDeviceSettings && usePrinterDriver)
                    {

                        // The overwrite question is asked only in /PrinterDriver mode; the other
                        // modes overwrite without asking. Answering No returns before anything is
                        // written.
                        if (msgBoxProvider.Show(Resources.Already_Exists_String,
                            Resources.Confirmation_String, MessageBoxButtons.YesNo,
                            MessageBoxIcon.Warning) == DialogResult.No)
                        {
                            return (int)ErrorLevel.Error.ERROR_REPLACE_CANCEL;
                        }
                    }
                }

                //バックアップ処理
                //プリンタ設定のバックアップ


                for (int i_try = 0; i_try < 3; i_try++)
                {   //500ms待つ
                    // Each of the three attempts waits 500 ms first, so at least 1.5 s passes when
                    // all attempts fail.
                    Thread.Sleep(500);
                    //ファイルの保存場所です
                    string newFileNameFullpath = Util.CreateQuotedString(psFileNamePath);


                    // For printer P1 the arguments read: /c rundll32 printui.dll,PrintUIEntry /Ss
                    // /n "P1" /a followed by the quoted settings file path.
                    string cmdLine = "/c rundll32 printui.dll,PrintUIEntry /Ss"
                                        + " /n \"" + RemoveQuotes(printerName) + "\"" + " /a " + newFileNameFullpath;
                    new CmdProcess().RunProcess(cmdLine, true);

                    //バックアップファイルが生成できたら抜ける
                    if (Util.IsExsitFile(psFileNamePath))
                    {
                        //バックアップファイルの更新日を取る。
                        DateTime psAfterBackupDate = File.GetLastWriteTime(psFileNamePath);
                                      
                         //or>0で新しいfileが生成されていたら
                        try
                        {
                            // The loop breaks only on a newer write time; an unchanged file, a
                            // missing file or an ArgumentException leads to the next attempt.
                            if (psAfterBackupDate.CompareTo(psBeforeBackupDate) > 0)
                            {
                                break;
                            }
                        }
                        catch (ArgumentException)
                        {
                        }//try
                    }//if
                }//for




                //レジストリ設定のバックアップ

                for (int i_try = 0; i_try < 3; i_try++)
                {
                    //500ms待つ
                    Thread.Sleep(500);

                    // Unlike the printui call, the printer name goes in unchanged; for P1 the key
                    // is SYSTEM\CurrentControlSet\Control\Print\Printers\P1\PrinterDriverData\.
                    string regPath = @"SYSTEM\CurrentControlSet\Control\Print\Printers\" + printerName + @"\PrinterDriverData\";
                    Util.ExportRegistry(regFileNamePath, regPath);



                    if (Util.IsExsitFile(regFileNamePath))
                    {
                        //バックアップファイルの作成日を取得
                        DateTime regAfterBackupDate = File.GetLastWriteTime(regFileNamePath);                       

                        //or>0で新しいfileが生成されていたら
                        try
                        {
                            // Same rule as for the settings file: only a write time later than the
                            // baseline ends the retries.
                            if (regAfterBackupDate.CompareTo(regBeforeBackupDate) > 0)
                            {
                                break;
                            }
                        }
                        catch (ArgumentException)
                        {
                        }//try
                    }//if
                }//for




                //バックアップされたデータが有効か確認する
                //雑な処理ですが(途中でエラーが出ていないかの確認はできない。)
                if (Util.IsExsitFile(psFileNamePath) && Util.IsExsitFile(regFileNamePath)
                    && File.GetLastWriteTime(psFileNamePath).CompareTo(psBeforeBackupDate) > 0
                    && File.GetLastWriteTime(regFileNamePath).CompareTo(regBeforeBackupDate) > 0)
                {
                    //Driver->リストア->からの呼び出し以外は、バックアップ完了後に以下のメッセージBOXを出す。
                    if (usePrinterDriver && !printerDeviceSettings)
                    {
                        msgBoxProvider.Show(Resources.Success,
                            Resources.MessageBox_Title, MessageBoxButtons.OK,
                            MessageBoxIcon.None);

                    }

                    // Reached only when both files exist and both are newer than their baselines.
                    // Ending a loop after three attempts does not mean success; this check
                    // decides.
                    return (int)ErrorLevel.Error.ERROR_SUCCESS;

                }
                else
                {
                    //Driver->リストア->からの呼び出し以外は、バックアップ失敗後に以下のメッセージBOXを出す。
                    if (usePrinterDriver && !printerDeviceSettings) 
                    {

                        // As with the success message, only /PrinterDriver mode shows this; normal
                        // and device-setting modes get only the return code.
                        msgBoxProvider.Show(Resources.Failed_Save_file_String, Resources.MessageBox_Title,
                            MessageBoxButtons.OK, MessageBoxIcon.None);

                        
                    }
                    
                    return (int)ErrorLevel.Error.ERROR_FILE_CANNOT_BE_CREATED;
                }
            }
            catch (Exception exc)
            {
                // Any exception is shown in a plain MessageBox rather than through msgBoxProvider,
                // and the method then returns 5: no backup was made.
                MessageBox.Show(exc.Message, "Result");
            }

            // Reached only through the catch block, because both branches of the check return.
            return (int)ErrorLevel.Error.ERROR_FILE_CANNOT_BE_CREATED;
        }
        /// <summary>
        /// BackupUtilityから受け取ったパラメータでプリンタのバックアップを読み込んで復元します。
        /// </summary>
        /// <returns>result</returns>
        public int Restore()
        {
            try
            {
                //バックアップフォルダーのパス作成
                string saveFolderPathWithPstName = Util.CreateFolderPath(saveFolderPath, printerName, usePrinterDriver);


                string psFileNamePath = saveFolderPathWithPstName + "\\" + Util.BACKUPFILENAME_PRINTERSETTINGS;
                string regFileNamePath = saveFolderPathWithPstName + "\\" + Util.BACKUPFILENAME_REGISTRYDATA;

                //バックアップフォルダーにbackで始まるxmlとregファイルが存在するか
                if (!(Util.IsExsitFile(psFileNamePath) && Util.IsExsitFile(regFileNamePath)))
                {
                    // Unlike Save, this message also appears in /DeviceSettingApply mode, since
                    // only usePrinterDriver is tested.
                    if(usePrinterDriver){
                        msgBoxProvider.Show(Resources.File_Does_Not_Exist, Resources.MessageBox_Title,
                        MessageBoxButtons.OK, MessageBoxIcon.None);                        
                    }
                    // Returns before printui or the registry are touched, so a missing file leaves
                    // the printer unchanged.
                    return (int)ErrorLevel.Error.ERROR_FILE_NOT_FOUND;
                }

                //プリンタ設定の復元
                //ファイルの保存場所です
                string newFileNamePath = Util.CreateQuotedString(psFileNamePath);
                // The trailing letters u g d r are passed to PrintUIEntry unchanged, after the
                // quoted settings file path.
                string cmdLinePs = "/c rundll32 printui.dll,PrintUIEntry /Sr"
                                    + " /n \"" + RemoveQuotes(printerName) + "\"" + " /a " + newFileNamePath + " u g d r";
                // The outcome of this process is not checked; the registry import runs next in any
                // case.
                new CmdProcess().RunProcess(cmdLinePs, true);




                //レジストリ設定の復元

                Util.ImportRegistry(regFileNamePath, printerName, Util.IsZoomDriverBase(printerName));

                //プリンタードライバからの呼び出しでなければ、リストア完了後に以下のメッセージBOXを出す。
                if (usePrinterDriver)
                {
                    // Shown in both driver modes, including /DeviceSettingApply, unlike Save's
                    // success message.
                    msgBoxProvider.Show(Resources.Success,
                        Resources.MessageBox_Title, MessageBoxButtons.OK,
                        MessageBoxIcon.None);
                    
                }

            }
            catch
            {
                // The restore did not finish: the backup could not be restored.
                return 1;
            }
            // Returned when the import throws no exception; whether printui restored the settings
            // is not checked.
            return (int)ErrorLevel.Error.ERROR_SUCCESS;
        }
    }
}
