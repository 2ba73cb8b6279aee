/*
 * Supplies the application name from Constants for window titles and the version message box.
 */
namespace Bluetooth_Utility_WPF
{
    public static class Util
    {
        /// <summary>
        /// ウィンドウのタイトルと About メニューに使うアプリケーション名
        /// </summary>
        public static string GetApplicationTitle()
        {
            return Constants.APPLICATION_NAME;
        }
    }
}
