/*
 * Starts cmd.exe with the given arguments, without shell execute and without a window, and blocks
 * until it exits only when waitForExit is true. Disposing the Process object at the end of the
 * using block releases the handle but does not stop the child.
 */
using System.Diagnostics;

namespace BackupUtility
{
    /// <summary>
    /// cmd.exe を引数付きで実行します。
    /// </summary>
    public class CmdProcess
    {
        /// <param name="arguments">cmd.exe の引数 (/c から始まる)</param>
        /// <param name="waitForExit">true なら終了まで待つ</param>
        public void RunProcess(string arguments, bool waitForExit)
        {
            ProcessStartInfo info = new ProcessStartInfo("cmd.exe", arguments);
            info.UseShellExecute = false;
            info.CreateNoWindow = true;

            using (Process process = Process.Start(info))
            {
                if (waitForExit)
                {
                    process.WaitForExit();
                }
            }
        }
    }
}
