using System.Windows;

namespace Bluetooth_Utility_WPF
{
    /// <summary>
    /// 起動: BluetoothUtility.exe BT:COM5
    /// 引数の "BT:" ポートの Bluetooth 設定を読み込んで表示する。
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            BluetoothSettingWindow window = new BluetoothSettingWindow();
            if (e.Args.Length > 0)
            {
                window.TargetPortInfo = new MivaDex.StarIO.PortInfo(e.Args[0], "", "", "");
            }
            window.ExitEvent += (sender, args) => Shutdown();
            window.BackEvent += (sender, args) => Shutdown();

            // 進捗ウィンドウは表示済みのウィンドウしか Owner にできないため、表示してから読み込む
            window.Show();
            window.StartLoadingBluetoothSettings();
        }
    }
}
