/*
 * Opens the Bluetooth settings window for a port taken from the first command-line argument, or
 * asks for one and shuts down if that is cancelled. Exit and back shut the application down, the
 * version item shows a message box, and port setting asks again and reloads only when a port was
 * entered. Loading starts only after Show.
 */
using System.Windows;

namespace Bluetooth_Utility_WPF
{
    /// <summary>
    /// 起動: BluetoothUtility.exe BT:COM5
    /// 引数の "BT:" ポートの Bluetooth 設定を読み込んで表示する。引数がなければポートを尋ねる。
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            BluetoothSettingWindow window = new BluetoothSettingWindow();
            if (e.Args.Length > 0)
            {
                // The argument is used as given, with its own BT: prefix, while AskPortName adds
                // the prefix itself.
                window.TargetPortInfo = new MivaDex.StarIO.PortInfo(e.Args[0], "", "", "");
            }
            else if (!AskPortName(window))
            {
                Shutdown();
                return;
            }
            window.ExitEvent += (sender, args) => Shutdown();
            window.BackEvent += (sender, args) => Shutdown();
            window.SelectVersionEvent += (sender, args) => MessageBox.Show(window, Util.GetApplicationTitle() + " " + Constants.APP_VERSION, Util.GetApplicationTitle());
            window.SelectPortSettingEvent += (sender, args) =>
            {
                if (AskPortName(window))
                {
                    window.StartLoadingBluetoothSettings();
                }
            };

            // 進捗ウィンドウは表示済みのウィンドウしか Owner にできないため、表示してから読み込む
            window.Show();
            window.StartLoadingBluetoothSettings();
        }

        /// <summary>
        /// プリンターの Bluetooth ポート ("BT:" + COM ポート) を尋ねて TargetPortInfo に設定する。キャンセルなら false。
        /// </summary>
        private bool AskPortName(BluetoothSettingWindow window)
        {
            // The prefix is removed so the box shows only the COM part: BT:COM5 is shown as COM5.
            // With no port yet, the box starts empty.
            string comPort = window.TargetPortInfo == null ? "" : window.TargetPortInfo.PortName.Substring(Constants.BLUETOOTH_PORT_NAME_PREFIX.Length);
            comPort = Microsoft.VisualBasic.Interaction.InputBox((string)FindResource("PortSettingMessage"), Util.GetApplicationTitle(), comPort);
            // InputBox returns an empty string both on Cancel and when the field is cleared, and
            // both count as a cancel.
            if (comPort == "")
            {
                return false;
            }
            window.TargetPortInfo = new MivaDex.StarIO.PortInfo(Constants.BLUETOOTH_PORT_NAME_PREFIX + comPort, "", "", "");
            return true;
        }
    }
}
