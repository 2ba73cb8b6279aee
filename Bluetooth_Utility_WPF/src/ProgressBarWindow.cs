/*
 * Builds a modal progress window in code and starts the work on a background thread once the
 * window has rendered. Closing is blocked until the work finishes, and the close is then sent back
 * to the UI thread.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;

namespace Bluetooth_Utility_WPF
{
    /// <summary>
    /// 通信中に表示するモーダルウィンドウ。表示されると work をバックグラウンドスレッドで実行し、
    /// 終わると自分で閉じるので、ShowDialog は work の終了後に戻る。
    /// </summary>
    public class ProgressBarWindow : Window
    {
        private readonly Action work;
        private bool finished;

        public ProgressBarWindow(Window owner, string message, Action work)
        {
            this.work = work;
            Owner = owner;
            Title = Util.GetApplicationTitle();
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            ResizeMode = ResizeMode.NoResize;
            ShowInTaskbar = false;
            SizeToContent = SizeToContent.WidthAndHeight;

            StackPanel panel = new StackPanel { Margin = new Thickness(20) };
            panel.Children.Add(new TextBlock { Text = message, Margin = new Thickness(0, 0, 0, 10) });
            panel.Children.Add(new ProgressBar { IsIndeterminate = true, Width = 300, Height = 16 });
            Content = panel;

            // Starting only after the first render makes sure the window is shown before the work
            // can finish and close it.
            ContentRendered += (sender, e) => new Thread(Run) { IsBackground = true }.Start();
            // 処理中はユーザーが閉じられない
            Closing += (sender, e) => e.Cancel = !finished;
        }

        private void Run()
        {
            try
            {
                // This runs off the UI thread, so work must not touch WPF objects directly.
                work();
            }
            catch (Exception)
            {
                // 処理の例外でプロセスを終わらせない。結果は呼び出し側の初期値(失敗)のまま
            }
            finally
            {
                // Close must run on the dispatcher thread, and finished is set first so that the
                // Closing handler lets this close through.
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    finished = true;
                    Close();
                }));
            }
        }
    }
}
