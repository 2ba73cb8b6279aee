/*
 * Drives a form that reads and writes a printer's SteadyLAN mode over a MivaDex.StarIO port,
 * reacting to the view's load, store, reload and manual-link events. On load it creates the
 * message box provider, checks firmware versions and identifies the model from firmware and
 * feature replies. It rejects some models, then reads the current mode on a worker thread. Store
 * and reload each show a marquee progress display and run StoreSettings or ReloadSettings on a
 * separate thread, which reach the view through Invoke. Every printer exchange opens the shared
 * port field with GetPort and releases it in a finally block, and replies are located by
 * doPatternMatch between an echoed request header and a 0x0A 0x00 terminator.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Windows.Forms;
using MivaDex.Helpers.MsgBox;
using MivaDex.Helpers.ProgressDisplay;
using MivaDex.StarIO;
using SteadyLANSettingUtility.Properties;
using MivaDex.Helpers.Threading;

namespace SteadyLANSettingUtility
{
    /// <summary>
    /// The presenter has no UI of its own and acts only through the ISteadyLANSettingForm passed
    /// in. msgBoxProvider stays null until the form's load event runs, so the store and reload
    /// handlers depend on load having happened first.
    /// </summary>
    internal class SteadyLANSettingPresenter
    {
        #region variable 

        // View(Interface)を変数に格納する
        private ISteadyLANSettingForm view;
        // ポート操作用
        private IPort port;
        // メッセージボックス
        private IMsgBoxProvider msgBoxProvider;
        // ポート名
        private string portName = string.Empty;
        // ポートの詳細
        private string portSettings = string.Empty;
        // 通信のタイムアウト時間
        private int timeout = 5000;
        // byte配列のコマンド
        private byte[] commands;

        /// <summary>
        /// These are the categories returned by identifyModelName. Unknown comes back for any
        /// firmware model name other than mC-Print2, mC-Print3 or POP10, and it is not in the set
        /// rejected at load.
        /// </summary>
        private enum ModelName { MCP20,MCP20B,MCP21LB,MCP30,MCP31L,MCP31LB,MCP31C,MCP31CB,POP10,Unknown };

        /// <summary>
        /// Set once in WhenSteadyLANSettingFormLoaded before the first ReloadSettings thread
        /// starts; ReloadSettings reads it to choose which mode radio buttons are enabled.
        /// </summary>
        private ModelName modelName;

        private String printerModel = String.Empty;

        #endregion


        #region constructor

        /// <summary>
        /// コンストラクタ
        /// SteadyLAN設定用を追加
        /// </summary>
        public SteadyLANSettingPresenter(ISteadyLANSettingForm _view)
        {
            // 現在のウィンドウインスタンスを格納
            this.view = _view;

            // SteadyLAN設定保存ボタンクリックイベントを購読
            this.view.SubscribeStoreSettingButtonClickedEvent(new StoreSettingButtonClickedEventHandler(this.WhenStoreSettingButtonClicked));
            // 現在の設定を読み直すボタンクリックイベントを購読
            this.view.SubscribeReloadSettingButtonClickedEvent(new ReloadSettingButtonClickedEventHandler(this.WhenReloadSettingButtonClicked));
            // SteadyLAN設定画面がロードされた時のイベントを購読
            this.view.SubscribeSteadyLANSettingFormLoadedEvent(new SteadyLANSettingFormLoadedEventHandler(this.WhenSteadyLANSettingFormLoaded));
            // Only event subscriptions happen here: no port is opened and msgBoxProvider is not
            // created until the load event.
            this.view.SubscribeManualLinkClickedEvent(new ManualLinkClickedEventHandler(this.WhenManualLinkClicked));

        }

        #endregion


        #region event

        /// <summary>
        /// SteadyLAN設定保存ボタンをクリックした時のイベント
        /// </summary>
        private void WhenStoreSettingButtonClicked()
        {
            // show becomes true when at least one notice is added. If both notices apply, they are
            // joined in one OKCancel box, the Windows notice first, followed by a blank line.
            bool show = false;
            string message = "";

            // Windows版のSteadyLANの設定が選択されている場合
            if (view.WindowsSteadyLANChecked)
            {
                show = true;
                // 確認メッセージを表示
                message = message + Resources.Msg_StoreResult_Notice_Message_Windows + "\n\n";
            }

            // USBで接続しているプリンターの場合
            if (portName.StartsWith("USBPRN"))
            {
                // Port names beginning with USBPRN are treated as USB connections and get the USB
                // notice; StartsWith here is case-sensitive.
                show = true;
                message += Resources.Msg_StoreResult_Notice_Message_USB;
            }

            // 確認メッセージの表示
            if (show)
            {
                // アクティブなWindowsの最上部のインスタンスを取得
                IntPtr mainWindowHandle = Process.GetCurrentProcess().MainWindowHandle;
                // Control.FromHandle maps the process main window handle to its WinForms control,
                // used as the dialog owner. It yields null when the handle belongs to no control.
                Control owner = Control.FromHandle(mainWindowHandle);

                // 確認メッセージ表示
                DialogResult cancelResult 
                    = this.msgBoxProvider.Show(
                        owner,
                        message,
                        Resources.Msg_StoreResult_Notice_Title,
                        MessageBoxButtons.OKCancel, 
                        MessageBoxIcon.Asterisk);

                // キャンセルなら処理を中断する
                if (cancelResult == DialogResult.Cancel)
                {
                    // Cancel stops here, before any progress display, thread or port access, so
                    // the printer is left untouched.
                    return;
                }
            }

            // プログレスバーを作成
            IProgressDisplay progressDisplay = MivaDex.Helpers.ProgressDisplay.Factory.I.New_ProgressDisplay();
            // The marquee style with speed 20 shows indefinite activity. No progress value is set
            // during the store, and StoreSettings closes the display from its worker thread.
            progressDisplay.Title = Resources.Msg_SendingData_Message;
            progressDisplay.Size = new System.Drawing.Size(200, 60);
            progressDisplay.Style = ProgressBarStyle.Marquee;
            progressDisplay.MarqueeAnimationSpeed = 20; // スクロールしてくるバーの速度

            // スレッドを分けてSteadyLAN設定を書き込む処理
            MivaDex.Helpers.Threading.Factory.I.New_Thread(StoreSettings).Start(progressDisplay);

            //進行状況を表示するプログレスバーが表示
            progressDisplay.Show();

        }

        /// <summary>
        /// SteadyLAN設定を書き込む処理
        /// </summary>
        /// <param name="parameter"></param>
        private void StoreSettings(object parameter)
        {
            // プログレスバーのインスタンスを保存
            IProgressDisplay progressDisplay = (IProgressDisplay)parameter;

            // 現在のWindows最前面のアプリケーションのウインドウハンドルを取得
            IntPtr mainWindowHandle = Process.GetCurrentProcess().MainWindowHandle;
            Control owner = Control.FromHandle(mainWindowHandle);

            // Every failure path shows an error box through view.Invoke and closes the progress
            // display. The finally block releases the port whatever happened.
            try
            {
                // プリンターへ接続
                if (!this.GetPort())
                {
                    // GetPort returns false when the port is null or offline, and itself throws a
                    // plain Exception when opening fails. Both cases land in the general catch
                    // below, not in the PortException catch.
                    throw new Exception(Resources.String_PortException);
                }

                // 設定内容に応じたコマンドを宣言
                view.Invoke(new MethodInvoker(()=>{
                // The radio states are read inside view.Invoke, and the chosen array is stored in
                // the shared commands field used after Invoke returns. The four arrays differ only
                // in the ninth byte: 0x01 iOS, 0x02 Android, 0x03 Windows, 0x00 when none is
                // checked. ReloadSettings maps these same values back to radio buttons.
                if (view.iOSSteadyLANChecked)
                    {
                        commands = new byte[]{ 
                            0x1b, 0x1d, 0x29, 0x4e, 0x03, 0x00, 0x39, 0x01, 0x01, 
                            0x1b, 0x1d, 0x29, 0x4e, 0x03, 0x00, 0x70, 0x01, 0x00
                        };
                    }
                    else if (view.AndroidSteadyLANChecked)
                    {
                        commands = new byte[]{ 
                            0x1b, 0x1d, 0x29, 0x4e, 0x03, 0x00, 0x39, 0x01, 0x02, 
                            0x1b, 0x1d, 0x29, 0x4e, 0x03, 0x00, 0x70, 0x01, 0x00
                        };
                    }
                    else if (view.WindowsSteadyLANChecked)
                    {
                        commands = new byte[]{ 
                            0x1b, 0x1d, 0x29, 0x4e, 0x03, 0x00, 0x39, 0x01, 0x03, 
                            0x1b, 0x1d, 0x29, 0x4e, 0x03, 0x00, 0x70, 0x01, 0x00
                        };
                    }
                    else
                    {
                        commands = new byte[]{ 
                            0x1b, 0x1d, 0x29, 0x4e, 0x03, 0x00, 0x39, 0x01, 0x00, 
                            0x1b, 0x1d, 0x29, 0x4e, 0x03, 0x00, 0x70, 0x01, 0x00
                        };
                    }
                }));


                // プリンターへ送信
                if (this.WritePort(commands) != commands.Length)
                {
                    // WritePort returns the total written, which equals commands.Length unless it
                    // throws first. Its PortException for a null, offline or zero-byte port goes
                    // to the PortException catch.
                    throw new Exception(Resources.String_PrinterDataSend_Failed);
                }

                // 接続中のポートを解放
                if (this.port != null)
                {
                    // The port is released before the five-second wait, and port is set to null so
                    // the finally block does not release it a second time.
                    MivaDex.StarIO.Factory.I.ReleasePort(port);
                    port = null;
                }

                // プリンターの再起動で切断されるまで待つ
                System.Threading.Thread.Sleep(5000);


                // プログレスバーを消す
                progressDisplay.Close();

                // 終了メッセージ
                view.Invoke(new MethodInvoker(()=>{
                    // The success message and view.Close are issued in the same Invoke call, after
                    // the progress display has already been closed.
                    msgBoxProvider.Show(
                        owner,
                        Resources.Msg_StoreResult_Success_Message,
                        Resources.Msg_StoreResult_Success_Title,
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Asterisk);
                     // アプリケーションを終了する
                     view.Close();
                }));
            }
            catch (PortException)
            {
                // ポート接続エラー処理
                view.Invoke(new MethodInvoker(()=>{
                    // Only a PortException reaches this branch, for example from WritePort. The
                    // fixed String_PortException text is shown instead of the exception's own
                    // message.
                    this.msgBoxProvider.Show(
                        owner,
                        Resources.String_PortException,
                        Resources.String_MessageBoxCaption_Error,
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Exclamation
                    );
                }));
                // Here the progress display is closed after the error box call, whereas the
                // success path closes it before showing its message.
                progressDisplay.Close();
                return;
            }
            catch (Exception ex)
            {
                // その他のエラー処理
                view.Invoke(new MethodInvoker(()=>{
                    // This covers the Exceptions thrown by GetPort and by the send check above.
                    // Their Message is a resource string, which is what gets displayed.
                    this.msgBoxProvider.Show(
                        owner,
                        ex.Message,
                        Resources.String_MessageBoxCaption_Error,
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Exclamation
                    );
                }));
                progressDisplay.Close();
                return;
            }
            finally
            {
                // 接続中のポートを解放
                if (this.port != null)
                {
                    // This runs on every path, including the early returns in the catch blocks. On
                    // success port is already null, so nothing is released twice.
                    MivaDex.StarIO.Factory.I.ReleasePort(port);
                    port = null;
                }
            }
        }

        /// <summary>
        /// 現在の設定を読み直すボタンをクリックした時のイベント
        /// </summary>
        private void WhenReloadSettingButtonClicked()
        {
            // プログレスバーを作成
            IProgressDisplay progressDisplay = MivaDex.Helpers.ProgressDisplay.Factory.I.New_ProgressDisplay();
            progressDisplay.Title = Resources.Msg_SendingData_Message;
            progressDisplay.Size = new System.Drawing.Size(200, 60);
            progressDisplay.Style = ProgressBarStyle.Marquee;
            progressDisplay.MarqueeAnimationSpeed = 20; // スクロールしてくるバーの速度
            // This is the same marquee setup as the store handler, with Maximum set to 1. The load
            // handler starts ReloadSettings the same way with Maximum 0.
            progressDisplay.Maximum = 1;

            // スレッドを分けてSteadyLAN設定を読み込む処理
            MivaDex.Helpers.Threading.Factory.I.New_Thread(ReloadSettings).Start(progressDisplay);

            //進行状況を表示するプログレスバーが表示
            progressDisplay.Show();
        }

        /// <summary>
        /// SteadyLAN設定を読み込む処理
        /// </summary>
        /// <param name="parameter"></param>
        private void ReloadSettings(object parameter)
        {
            // Counts the empty reads; it is never reset once data starts arriving.
            int emptyReadCount = 0;
            // Collects bytes across reads, since a reply may arrive split over several 64-byte
            // ReadPort calls. After a match it is replaced by only the bytes between header and
            // terminator.
            List<byte> receivedDataList = new List<byte>();
            // Started only after the request is sent, so the 5000 ms limit counts from the send,
            // not from thread start.
            Stopwatch stopWatch = new Stopwatch();

            // プログレスバーのインスタンスを保存
            IProgressDisplay progressDisplay = (IProgressDisplay)parameter;

            // 現在のWindows最前面のアプリケーションのウインドウハンドルを取得
            IntPtr mainWindowHandle = Process.GetCurrentProcess().MainWindowHandle;
            Control owner = Control.FromHandle(mainWindowHandle);
            // Before touching the port, the enabled radio buttons are set from modelName. MCP21LB,
            // MCP31L and MCP31LB allow only iOS; MCP31C and MCP31CB allow Android and Windows; any
            // other model leaves the enabled states as they are. When
            // InvokeRequired_iOSEnableRadioButton is true the same rules run inside view.Invoke,
            // otherwise directly.
            if (this.view.InvokeRequired_iOSEnableRadioButton)
            {
                this.view.Invoke(new MethodInvoker(delegate()
                {
                    if ((modelName == ModelName.MCP21LB) || (modelName == ModelName.MCP31L) || (modelName == ModelName.MCP31LB))
                    {
                        view.iOSSteadyLANEnabled = true;
                        view.AndroidSteadyLANEnabled = false;
                        view.WindowsSteadyLANEnabled = false;
                    }
                    else if ((modelName == ModelName.MCP31C) || (modelName == ModelName.MCP31CB))
                    {
                        view.iOSSteadyLANEnabled = false;
                        view.AndroidSteadyLANEnabled = true;
                        view.WindowsSteadyLANEnabled = true;
                    }
                }));

            }
            else if ((modelName == ModelName.MCP21LB)
                || (modelName == ModelName.MCP31L)
                || (modelName == ModelName.MCP31LB))
            {
                view.iOSSteadyLANEnabled = true;
                view.AndroidSteadyLANEnabled = false;
                view.WindowsSteadyLANEnabled = false;
            }
            else if ((modelName == ModelName.MCP31C)
                || (modelName == ModelName.MCP31CB))
            {
                view.iOSSteadyLANEnabled = false;
                view.AndroidSteadyLANEnabled = true;
                view.WindowsSteadyLANEnabled = true;
            }

            // On success the progress display is closed after the radio button is checked, and
            // each catch closes it after its error box. The finally block only releases the port.
            try
            {
                // プリンターへ接続
                if (!this.GetPort())
                {
                    // As in StoreSettings, this Exception and any thrown inside GetPort go to the
                    // general catch, which shows the resource text as the message.
                    throw new Exception(Resources.String_PortException);
                }

                // プリンターに送信するコマンド
                commands = new byte[] {
                    0x1b, 0x1d, 0x29, 0x4e, 0x02, 0x00, 0x49, 0x01 
                };

                // プリンターへ送信
                if (this.WritePort(commands) != commands.Length)
                {
                    throw new Exception(Resources.String_PrinterDataSend_Failed);
                }
                // TimeOutチェック用タイマースタート
                stopWatch.Start();

                // Each pass sleeps 200 ms and reads once. A null read counts toward the limit of
                // three and skips the pattern check, so if nothing ever arrives the loop ends
                // after about 600 ms of sleeps plus read time. Once bytes exist, a pass without
                // header and terminator repeats until the stopwatch passes 5000 ms, then a
                // TimeoutException goes to the general catch.
                while(true){
                    // プリンターからの返信データを待つ前に待機
                    System.Threading.Thread.Sleep(200);

                    // プリンターから返信データ
                    byte[] receivedData = ReadPort();

                    // 返信データがなかったら、リトライ回数のインクリメントして、リトライチェック
                    if (receivedData == null){
                        emptyReadCount++;

                        // リトライ回数のチェック
                        if (emptyReadCount >= 3)
                            throw new TimeoutException();
                        else
                            continue;
                    }

                    // 返信データがあったら、前回保持したデータとマージ
                    receivedDataList.AddRange(receivedData);

                    // PatternMatchでデータ取得
                    List<byte> headerPattern = new List<byte>(new byte[]{0x1B, 0x1d, 0x29, 0x4E, 0x02, 0x00, 0x49, 0x01});     // ヘッダー（コマンドのエコー）
                    // The header is the same eight bytes as the request in commands, so the match
                    // finds the printer's echo of that request.
                    List<byte> fotterPattern = new List<byte>(new byte[]{0x0A ,0x00});                                          // 終端（0x0A, 0x00）
                    // Only fotterPatternPos gets the -1 initializer; doPatternMatch assigns both
                    // through out, so neither starting value is used.
                    int headerPatternPos, fotterPatternPos = -1;
                    // doPatternMatch gives the first header position and the first terminator
                    // after it. For the sample reply in the comment below, the header is at 0 and
                    // the terminator at 9, so GetRange(0 + 8, 9 - 0 - 8) keeps the single byte
                    // 0x01. The later 0x0A 0x00 pair is ignored.
                    bool patternExist
                        = doPatternMatch(receivedDataList, headerPattern, fotterPattern, out headerPatternPos, out fotterPatternPos);

                    // データが取得できなかった場合
                    if(patternExist == false){

                        // 5秒未満ならスキップ
                        if (stopWatch.ElapsedMilliseconds < 5000)
                            continue; 
                        
                        // TimeOutとしたうえで、finallyブロック経由で終了する。
                        throw new TimeoutException();
                    }
                    // ヘッダーと終端記号が見つかったら、
                    // ヘッダーと終端記号を除いた部分を切り出す。(0x1b, 0x1d, 0x29, 0x4E, 0x02, 0x00, 0x49, 0x01, 0x01)
                    // (0x1b, 0x1d, 0x29, 0x4E, 0x02, 0x00, 0x49, 0x01, 0x01, 0x0A, 0x00, 0x0A, 0x00, 0x0D)
                    receivedDataList = receivedDataList.GetRange(headerPatternPos+headerPattern.Count, fotterPatternPos-headerPatternPos-headerPattern.Count);
                    // Leaves the loop with receivedDataList holding only the payload bytes.
                    break;   // ループを脱出
                }

                // 設定内容に応じてラジオボタンのチェックを行う
                if (this.view.InvokeRequired_iOSEnableRadioButton)
                {
                    // The first payload byte selects the checked radio button: 0x01 iOS, 0x02
                    // Android, 0x03 Windows, anything else disabled. If header and terminator are
                    // adjacent the payload is empty. Indexing [0] then throws
                    // ArgumentOutOfRangeException, which the general catch reports.
                    this.view.Invoke(new MethodInvoker(delegate()
                    {
                        if (receivedDataList[0].Equals(0x01))
                        {
                            view.iOSSteadyLANChecked = true;
                        }
                        else if (receivedDataList[0].Equals(0x02))
                        {
                            view.AndroidSteadyLANChecked = true;
                        }
                        else if (receivedDataList[0].Equals(0x03))
                        {
                            view.WindowsSteadyLANChecked = true;
                        }
                        else
                        {
                            view.SteadyLANDisableChecked = true;
                        }
                    }));
                }
                else if (receivedDataList[0].Equals(0x01))
                {
                    view.iOSSteadyLANChecked = true;
                }
                else if (receivedDataList[0].Equals(0x02))
                {
                    view.AndroidSteadyLANChecked = true;
                }
                else if (receivedDataList[0].Equals(0x03))
                {
                    view.WindowsSteadyLANChecked = true;
                }
                else
                {
                    view.SteadyLANDisableChecked = true;
                }
                
                // プログレスバーのインスタンスを閉じる
                progressDisplay.Close();

            }
            catch (PortException)
            {
                // Only a PortException, such as one from WritePort or ReadPort, arrives here; the
                // fixed resource text is shown.
                view.Invoke(new MethodInvoker(delegate()
                {
                    this.msgBoxProvider.Show(
                        owner,
                        Resources.String_PortException,
                        Resources.String_MessageBoxCaption_Error,
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Exclamation
                        );
                }));
                progressDisplay.Close();
                return;
            }
            catch (Exception ex)
            {
                // その他の例外が発生した場合は、メッセージを表示する
                view.Invoke(new MethodInvoker(delegate()
                {
                    // Shows the exception's own message, so a TimeoutException from the read loop
                    // displays its default message text.
                    this.msgBoxProvider.Show(
                        owner,
                        ex.Message,
                        Resources.String_MessageBoxCaption_Error,
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Exclamation
                    );
                }));
                progressDisplay.Close();
                return;
            }
            finally
            {
            // 接続中のポートを解放
                if (this.port != null)
                {
                    // Releases the port on every exit, including the returns in both catch blocks.
                    MivaDex.StarIO.Factory.I.ReleasePort(port);
                    port = null;
                }
            }
        }

        /// <summary>
        /// SteadyLAN設定画面がロードされた時のイベント
        /// </summary>
        private void WhenSteadyLANSettingFormLoaded()
        {
            // メッセージボックスを生成
            msgBoxProvider = MivaDex.Helpers.MsgBox.Factory.I.New_MsgBoxProvider();

            // 現在のWindows最前面のアプリケーションのウインドウハンドルを取得
            IntPtr mainWindowHandle = Process.GetCurrentProcess().MainWindowHandle;
            Control owner = Control.FromHandle(mainWindowHandle);

            // Order matters. The support check and model identification each open and release the
            // port themselves, and both finish before ReloadSettings is started, because that
            // thread reads modelName.
            try
            {
                // portName is the field GetPort opens, so it is set before any port call; the
                // view's connection name is set to the same value.
                portName = view.CurrentPortInfo.PortName; 
                printerModel = view.CurrentModelName;
                view.CurrentConnectionName = portName;

                // CheckSupportVersion returns false only after showing its own warning, so the
                // form closes here without another message.
                if (!this.CheckSupportVersion(owner))
                {
                    view.Close();
                    return;
                }

                this.modelName = identifyModelName();
                // identifyModelName may throw a PortException when no feature reply is matched,
                // which is handled below with the port error text. Rejected here are mC-Print2
                // without USB-A, mC-Print3 with neither USB-A nor USB-C, and POP10; Unknown
                // passes.
                if ((this.modelName == ModelName.MCP20) || (this.modelName == ModelName.MCP20B) || (this.modelName == ModelName.MCP30) || (this.modelName == ModelName.POP10))
                {
                    throw new Exception(Resources.String_Not_Supported_Model);
                }
                // プログレスバーを作成
                IProgressDisplay progressDisplay = MivaDex.Helpers.ProgressDisplay.Factory.I.New_ProgressDisplay();
                progressDisplay.Title = Resources.Msg_SendingData_Message;
                progressDisplay.Size = new System.Drawing.Size(200, 60);
                progressDisplay.Style = ProgressBarStyle.Marquee;
                progressDisplay.MarqueeAnimationSpeed = 20; // スクロールしてくるバーの速度
                // Maximum is 0 here while the reload button uses 1. With the marquee style no
                // value is advanced by the worker.
                progressDisplay.Maximum = 0;

                // スレッドを分けてSteadyLAN設定情報を読み込む処理
                MivaDex.Helpers.Threading.Factory.I.New_Thread(ReloadSettings).Start(progressDisplay);

                //進行状況を表示するプログレスバーが表示
                progressDisplay.Show();


            }
            catch (PortException)
            {
                // ポート通信エラー
                msgBoxProvider.Show(
                    owner,
                    Resources.String_PortException,
                    Resources.String_MessageBoxCaption_Error,
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Exclamation
                );
                // After a port error the form is closed, since no model or mode could be read.
                view.Close();
            }
            catch (Exception ex)
            {
                // その他の例外の場合
                msgBoxProvider.Show(
                    owner,
                    ex.Message,
                    Resources.String_MessageBoxCaption_Error,
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Exclamation
                );
                // Any other failure, including a rejected model, also shows its message and closes
                // the form.
                view.Close();
            }

        }

        /// <summary>
        /// プリンターのモデル名を取得
        /// </summary>
        /// <returns>プリンターのモデル</returns>
        private ModelName identifyModelName()
        {
            List<byte> receivedDataList = new List<byte>();

            // There is no catch, so exceptions propagate to WhenSteadyLANSettingFormLoaded, while
            // the finally block still releases the port.
            try
            {
                // プリンターへ接続
                if (!this.GetPort())
                {
                    throw new Exception(Resources.String_PortException);
                }

                // ファームウェア情報の取得
                string modelName = GetFirmwareInformation()["ModelName"];

                // 対応しているプリンター名かチェック
                if (modelName.Equals("mC-Print2") || modelName.Equals("mC-Print3"))
                {
                    // This local array shadows the commands field, so model identification leaves
                    // the shared field unchanged.
                    byte[] commands = new byte[] {
                    0x1b, 0x1d, 0x29, 0x49, 0x03, 0x00, 0x33, 0x00, 0x00
                    };

                    // プリンターへ送信
                    WritePort(commands);
                    // A single fixed 800 ms wait is followed by a single read of up to 64 bytes.
                    // The WritePort result is not compared here, though WritePort itself throws
                    // PortException for an offline or zero-byte write.
                    System.Threading.Thread.Sleep(800);

                    // プリンターからの返信データを読み込む
                    byte[] receivedData = ReadPort();
                    // Nothing read (null) leaves the list empty, and the missing header below
                    // reports it as a port error.
                    if (receivedData != null)
                    {
                        receivedDataList.AddRange(receivedData);
                    }

                    // ヘッダー（コマンドのエコー）
                    List<byte> headerPattern 
                        = new List<byte>(new byte[]{0x1B, 0x1d, 0x29, 0x49, 0x03, 0x00, 0x33});

                    // 終端（0x0A, 0x00）
                    List<byte> fotterPattern = new List<byte>(new byte[]{0x0A ,0x00});
                    int headerPatternPos, fotterPatternPos = -1;

                    // プリンターからの返信データから、ヘッダー、終端記号を除く部分を切り出し
                    bool patternExist
                        = doPatternMatch(receivedDataList, headerPattern, fotterPattern, out headerPatternPos, out fotterPatternPos);
                    // A reply without a header/terminator pair becomes a PortException, which the
                    // load handler reports with the port error text before closing the form.
                    if (patternExist == false)
                    {
                        throw new PortException(string.Empty);
                    }

                    // Skips the 7-byte header plus the next 2 bytes and stops before the
                    // terminator. Example: header at 0 and terminator at 20 give GetRange(9, 11),
                    // bytes 9 through 19. With fewer than 2 bytes between header and terminator
                    // the count is negative and GetRange throws ArgumentOutOfRangeException.
                    receivedDataList = receivedDataList.GetRange(headerPatternPos + 2 + headerPattern.Count, fotterPatternPos - headerPatternPos - headerPattern.Count - 2);

                    // カンマ区切りでの機能文字列を配列に格納
                    List<string> features = new List<string>(System.Text.Encoding.ASCII.GetString(receivedDataList.ToArray()).Split(','));

                    // Contains compares whole comma-separated entries, so USB-A must appear as its
                    // own item. For mC-Print3, features USB-A,BT-I give MCP31LB, USB-C,BT give
                    // MCP31CB, and a list with neither USB entry gives MCP30.
                    if (modelName.Equals("mC-Print2"))
                    {
                        if(features.Contains("USB-A"))
                        {
                            return ModelName.MCP21LB;
                        }
                        else if(features.Contains("BT-I"))
                        {
                            return ModelName.MCP20B;
                        }
                        else
                        {
                            return ModelName.MCP20;
                        }

                    }
                    else if (modelName.Equals("mC-Print3"))
                    {
                        if (features.Contains("USB-C"))
                        {
                            if(features.Contains("BT"))
                            {
                                return ModelName.MCP31CB;
                            }
                            return ModelName.MCP31C;
                        }
                        else if (features.Contains("USB-A"))
                        {
                            if (features.Contains("BT-I"))
                            {
                                return ModelName.MCP31LB;
                            }
                            return ModelName.MCP31L;
                        }
                        return ModelName.MCP30;
                    }
                }
                else if (modelName.Equals("POP10"))
                {
                    // POP10 is returned without a feature query; the load handler then rejects it
                    // as unsupported.
                    return ModelName.POP10;
                }



            }
            finally
            {
                // 接続中のポートを解放
                if (this.port != null)
                {
                    MivaDex.StarIO.Factory.I.ReleasePort(port);
                    port = null;
                }
            }
            
            // Reached for any other model name. Unknown is not a rejected model, so loading
            // continues and ReloadSettings applies no enabling rule.
            return ModelName.Unknown;
        }


        /// <summary>
        /// Marks the link as visited, then opens the Japanese manual page when the resource culture
        /// (or the current UI culture if Resources.Culture is null) has the English name Japanese,
        /// and the English page otherwise. Any failure to start it is reported with a plain
        /// MessageBox.
        /// </summary>
        private void WhenManualLinkClicked()
        {
            try
            {
                this.view.ManualLinkVisited = true;
                if ((Resources.Culture ?? System.Globalization.CultureInfo.CurrentUICulture).EnglishName == "Japanese")
                {
                    System.Diagnostics.Process.Start("https://www.printer-manual.example/manual/ja/settings/SteadyLAN.htm");
                }
                else
                {
                    System.Diagnostics.Process.Start("https://www.printer-manual.example/manual/en/settings/SteadyLAN.htm");
                }
            }
            catch (Exception)
            {
                System.Windows.Forms.MessageBox.Show("Unable to open link that was clicked.");
            }
        }
        #endregion


        #region method

        /// <summary>
        /// プリンターとの接続を開始する
        /// </summary>
        /// <returns>接続中かどうか</returns>
        private bool GetPort()
        {
            // Any exception from the factory is replaced by a plain Exception carrying
            // String_PortException, so callers never see a PortException from opening.
            try
            {
                port = MivaDex.StarIO.Factory.I.GetPort(portName, portSettings, timeout);
            }
            catch (Exception)
            {
                throw new Exception(Resources.String_PortException);
            }

            // Null and offline are reported as false rather than thrown; every caller turns false
            // into an Exception with the same resource text.
            if (port == null)
            {
                return false;
            }

            // When the port is offline it stays assigned to the field, and the caller's finally
            // block releases it.
            if (!port.GetOnlineStatus())
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// プリンタのステータスを取得する
        /// </summary>
        /// <returns>プリンタのステータス</returns>
        private StarPrinterStatus GetPrinterStatus()
        {
            // Needs a port already opened by GetPort; without one it throws PortException.
            if (port == null)
            {
                throw new PortException(string.Empty);
            }

            return port.GetParsedStatus();
        }

        /// <summary> 
        /// データをポートに書き込む 
        /// </summary> 
        /// <param name="data">データ</param> 
        /// <returns>書込数</returns> 
        private uint WritePort(byte[] data)
        {
            if (port == null)
            {
                throw new PortException(string.Empty);
            }

            if (!port.GetOnlineStatus())
            {
                throw new PortException(string.Empty);
            }

            uint returnValue = 0;

            // Keeps writing the remainder until all bytes are sent. Example: for 18 bytes, if the
            // first call writes 10, the second starts at offset 10 with count 8, and 18 is
            // returned. A zero-byte write throws rather than repeating the same call.
            while (returnValue < (uint)data.Length)
            {
                uint writeBytes = port.WritePort(data, returnValue, (uint)data.Length - returnValue);

                if (writeBytes == 0)
                {
                    throw new PortException(string.Empty);
                }

                returnValue += writeBytes;
            }
            return returnValue;
        }

        /// <summary> 
        ///  ポートからデータを読み込む 
        /// </summary> 
        /// <returns>受信データ。ただし、プリンターが接続されていない場合はNull</returns> 
        private byte[] ReadPort()
        {
            if (port == null)
            {
                throw new PortException("port is null.");
            }

            // Makes one read of at most 64 bytes. Longer replies need further calls, which
            // ReloadSettings makes by appending to its list.
            byte[] receivedData = new byte[64];

            uint readBytes = port.ReadPort(ref receivedData, 0, (uint)receivedData.Length);

            // Zero bytes read is reported as null, not an empty array, and the callers test for
            // null.
            if (readBytes == 0)
            {
                return null;
            }

            // Trims the buffer to the bytes read, so readBytes 12 leaves a 12-element array.
            Array.Resize(ref receivedData, (int)readBytes);

            return receivedData;
        }

        /// <summary>
        /// SteadyLAN対応プリンターかチェックを行う
        /// </summary>
        /// <param name="owner">警告メッセージ表示用ウインドウハンドル</param>
        /// <returns>対応済みならtrue;/// 未対応ならfalse</returns>

        private bool CheckSupportVersion(Control owner)
        {
            bool result = true;

            try
            {
                // プリンターの接続を開始
                if (!this.GetPort())
                {
                    throw new Exception(Resources.String_PortException);
                }

                // ファームウェア情報の取得
                Dictionary<string, string> firmwareInformation = GetFirmwareInformation();

                // ファームウェアのバージョン番号チェック
                int index = 0;
                // Every value in the firmware dictionary is parsed as a float with invariant
                // culture, not just one version entry. Example: 2.2 or 1.9 sets result false and
                // 3.1 passes. A value that fails to parse is skipped unless it is the last one
                // enumerated, which shows Warning2 without changing result.
                foreach(string value in firmwareInformation.Values){
                    index++;

                    try{
                        if (Single.Parse(value, System.Globalization.CultureInfo.InvariantCulture) <= 2.2f)
                        {
                            result = false;
                        }
                    }catch(Exception){
                        if(index == firmwareInformation.Values.Count)
                        {
                            this.msgBoxProvider.Show(
                                owner,
                                Resources.String_FirmwareDependency_Warning2,
                                Resources.String_MessageBoxCaption_Error,
                                MessageBoxButtons.OK,
                                MessageBoxIcon.Exclamation
                            );
                        }
                    }
                    // At the first value at or below 2.2 the OKCancel warning is shown, and OK
                    // also starts the named executable. Either answer returns false, so the load
                    // handler closes the form.
                    if (!result)
                    {
                        // メッセージの表示
                        IntPtr mainWindowHandle = Process.GetCurrentProcess().MainWindowHandle;
                        owner = Control.FromHandle(mainWindowHandle);
                        DialogResult answer = this.msgBoxProvider.Show(
                            owner,
                            Resources.String_FirmwareDependency_Warning1,
                            Resources.String_MessageBoxCaption_Error,
                            MessageBoxButtons.OKCancel,
                            MessageBoxIcon.Exclamation
                        );

                        // OKが押下されたら、PrinterUtilityを起動
                        if (answer == DialogResult.OK)
                        {
                            Process.Start("PrinterUtility.exe");
                        }
                        // The warning is shown once; the remaining values are not checked.
                        break;
                    }
                }
                return result;
            }
            catch (Exception ex)
            {
                // Any exception is rethrown as a plain Exception with the same message. A
                // PortException from GetFirmwareInformation therefore reaches the load handler's
                // general catch, not its PortException catch.
                throw new Exception(ex.Message);
            }
            finally
            {
                // 接続中のポートを開放
                if (this.port != null)
                {
                    MivaDex.StarIO.Factory.I.ReleasePort(port);
                    this.port = null;
                }
            }

        }

        /// <summary>
        /// プリンタのファームウェア情報を取得する
        /// </summary>
        /// <returns>ファームウェア情報</returns>
        private Dictionary<string, string> GetFirmwareInformation()
        {
            // Needs an open port; callers open it with GetPort first.
            if (port == null)
            {
                throw new PortException(string.Empty);
            }

            return port.GetFirmwareInformation();
        }

        /// <summary>
        /// Header-Fotterのパターンマッチを行う。
        /// </summary>
        /// <param name="data"></param>
        /// <param name="headerPattern"></param>
        /// <param name="fotterPattern"></param>
        /// <param name="headerPatternPos"></param>
        /// <param name="fotterPatternPos"></param>
        /// <returns></returns>
        private bool doPatternMatch(List<byte> data, List<byte> headerPattern, List<byte> fotterPattern, out int headerPatternPos, out int fotterPatternPos)
        {
            // Both outputs start at -1, so every false return leaves them at -1.
            headerPatternPos = -1;
            fotterPatternPos = -1;

            // 入力チェック
            if (data == null || headerPattern == null || fotterPattern == null)
            {
                return false;
            }
            if (data.Count == 0 || headerPattern.Count == 0 || fotterPattern.Count == 0)
            {
                return false;
            }
            if (data.Count < headerPattern.Count || data.Count < fotterPattern.Count)
            {
                return false;
            }

            // ヘッダーのパターンマッチを行う
            for (int i = 0; i < data.Count - headerPattern.Count + 1; i++)
            {
                // Tries every start position from 0 to data length minus header length and keeps
                // the first match. Example: 10 data bytes and an 8-byte header try positions 0, 1
                // and 2.
                List<byte> sliceByteData = data.GetRange(i, headerPattern.Count);
                if (compareList(sliceByteData, headerPattern))
                {
                    headerPatternPos = i;
                    break;
                }
            }
            // ヘッダーのパタンが見つからなかったら、終了
            if (headerPatternPos == -1)
            {
                return false;
            }

            // フッターのパターンマッチを行う
            for (int i = headerPatternPos + headerPattern.Count; i < data.Count - fotterPattern.Count + 1; i++)
            {
                // The terminator search starts right after the header, so header bytes are never
                // taken as the terminator; the first match wins.
                List<byte> sliceByteData = data.GetRange(i, fotterPattern.Count);
                if (compareList(sliceByteData, fotterPattern))
                {
                    fotterPatternPos = i;
                    break;
                }
            }
            // フッターのパタンが見つからなかったら、終了
            if (fotterPatternPos == -1)
            {
                // The header position is reset so a false result never reports a header without
                // its terminator.
                headerPatternPos = -1;
                return false;
            }
            return true;
        }

        /// <summary>
        /// List<byte>の比較を行う。
        /// </summary>
        /// <param name="obj1"></param>
        /// <param name="obj2"></param>
        /// <returns></returns>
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

            // Compares element by element after the null and length checks, stopping at the first
            // differing byte.
            bool bRet = true;
            for (int i = 0; i < obj1.Count; i++)
            {
                if (obj1[i] != obj2[i])
                {
                    bRet = false;
                    break;
                }
            }
            return bRet;
        }

        #endregion
    }
}
