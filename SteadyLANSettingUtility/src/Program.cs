/*
 * Starts the discovery window unless another copy is running. A named mutex held for the life of
 * the message loop marks the running copy; a second launch instead looks for an earlier process
 * with the same executable path and brings its main window forward, restoring it if minimized.
 * Exceptions that reach Main are shown in an error message box.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;

using MivaDex.Helpers.MsgBox;

namespace SteadyLANSettingUtility
{
    static class Program
    {
        /// <summary>
        /// Created in IsAppAlreadyRunning and released or closed in Main, so Main must call
        /// IsAppAlreadyRunning first.
        /// </summary>
        private static Mutex mutex;
        /// <summary>
        /// The Win32 ShowWindow command that restores a minimized window.
        /// </summary>
        private const int SW_RESTORE = 9;

        [DllImport("user32.dll")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);
        [DllImport("user32.dll")]
        private static extern bool ShowWindowAsync(IntPtr hWnd, int nCmdShow);
        [DllImport("user32.dll")]
        private static extern bool IsIconic(IntPtr hWnd);

        [STAThread]
        static void Main()
        {
            try
            {
                if (!IsAppAlreadyRunning())
                {
                    Application.EnableVisualStyles();
                    Application.SetCompatibleTextRenderingDefault(false);

                    PrinterDiscoveryForm PrinterDiscoveryForm = new PrinterDiscoveryForm();
                    PrinterDiscoveryPresenter PrinterDiscoveryPresenter = new PrinterDiscoveryPresenter(PrinterDiscoveryForm);

                    Application.Run(PrinterDiscoveryForm);
                    // Released only on this branch, where WaitOne took ownership; the mutex is
                    // then closed on both branches.
                    mutex.ReleaseMutex();
                }
                mutex.Close();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, Properties.Resources.String_MessageBoxCaption_Error,
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        public static void WakeupWindow(IntPtr hWnd)
        {
            if (IsIconic(hWnd))
            {
                ShowWindowAsync(hWnd, SW_RESTORE);
            }
            SetForegroundWindow(hWnd);
        }

        public static Process GetPreviousProcess()
        {
            Process curProcess =
                Process.GetCurrentProcess();
            Process[] allProcesses =
                Process.GetProcessesByName(curProcess.ProcessName);

            foreach (var proc in allProcesses)
            {
                // Same process name plus a case-insensitive match on the executable path,
                // excluding this process, so a copy run from another folder is not chosen.
                if ((proc.Id != curProcess.Id) &&
                    (0 == string.Compare(proc.MainModule.FileName, curProcess.MainModule.FileName, true)))
                {
                    return proc;
                }
            }
            return null;
        }

        public static bool IsAppAlreadyRunning()
        {
            IMsgBoxProvider msgBox = Factory.I.New_MsgBoxProvider();
            // The Global\ prefix makes the mutex one object across all sessions on the machine, so
            // a copy in another session also counts as running.
            string mutexName = "Global\\MivaDex.RemoteConfigSetting.Star mPOP.Program.IsAppAlreadyRunning.NamedMutex";
            string caption = Properties.Resources.String_Form_Title_SingleModelRelease;

            try
            {
                mutex = new Mutex(false, mutexName);
            }
            catch
            {
                // Failing to create the mutex is treated like an existing instance, so Main skips
                // startup.
                MessageBox.Show(Properties.Resources.String_AlreadyRunningUseExisting, Properties.Resources.String_MessageBoxCaption_Error,
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                return true;
            }

            // A zero timeout tests ownership without waiting; false means another process holds
            // the mutex.
            if (!mutex.WaitOne(0, false))
            {
                var process = GetPreviousProcess();

                // A window can only be woken through a nonzero main window handle; otherwise the
                // user is told to use the existing copy.
                if (process != null && process.MainWindowHandle != IntPtr.Zero)
                {
                    WakeupWindow(process.MainWindowHandle);
                }
                else
                {
                    MessageBox.Show(Properties.Resources.String_AlreadyRunningUseExisting, Properties.Resources.String_MessageBoxCaption_Error,
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                return true;
            }

            return false;
        }
    }
}
