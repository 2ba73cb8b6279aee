/*
 * Hosts RemoteConfig in a child process under test control. Main swaps in a message-box factory
 * that answers at once, starts a thread that reads stdin into a queue, and starts a 100 ms
 * WinForms timer, then runs the program's own entry point and its message loop. On each tick, Step
 * runs at most one queued command on the UI thread. The queue is the only state shared between
 * threads; busy and shown are touched only on the UI thread.
 */
using MivaDex.Helpers.MsgBox;
using System;
using System.Collections.Concurrent;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Windows.Forms;

namespace RemoteConfig.Tests
{
    /// <summary>
    /// The program the tests start: it runs RemoteConfig's own start (Program.Main) with this
    /// process's command line. Message boxes are answered OK through MsgBox.Factory.I and written
    /// to stdout ("MSG caption|text"); once the window is idle it writes the radio buttons
    /// ("STATE enable disable") and takes the next command from stdin: reload, store-disable, close,
    /// texts (writes "TEXTS group box|Store button").
    /// "END culture" follows when the start returns.
    /// </summary>
    public static class Driver
    {
        /// <summary>
        /// Filled by the stdin reader thread and drained by Step on the UI thread, hence a
        /// concurrent queue.
        /// </summary>
        private static readonly ConcurrentQueue<string> commands = new ConcurrentQueue<string>();
        /// <summary>
        /// Set while a command runs, so a tick raised during a click's work does nothing. It stays
        /// true after "close", so no later tick acts.
        /// </summary>
        private static bool busy;
        /// <summary>
        /// False until the first STATE line; that first line is written without taking a command.
        /// </summary>
        private static bool shown;

        [STAThread]
        public static void Main()
        {
            // This must be set before the entry point runs, so every box the program shows goes
            // through AnsweringFactory.
            MivaDex.Helpers.MsgBox.Factory.I = new AnsweringFactory();
            new Thread(() =>
            {
                // ReadLine returns null once stdin closes, which ends the thread. Being a
                // background thread, it never keeps the process alive.
                for (string line = Console.ReadLine(); line != null; line = Console.ReadLine())
                    commands.Enqueue(line);
            }) { IsBackground = true }.Start();
            // Created on this thread before the entry point runs, so its ticks come from the
            // message loop that Program.Main starts.
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 100 };
            timer.Tick += Step;
            timer.Start();
            typeof(Form1).Assembly.EntryPoint.Invoke(null, null);
            // Reports the UI culture the program left on this thread, which the registry test
            // checks.
            Console.WriteLine("END " + Thread.CurrentThread.CurrentUICulture.Name);
        }

        private static void Step(object sender, EventArgs e)
        {
            Form1 form = Application.OpenForms.OfType<Form1>().FirstOrDefault();
            string command = null;
            // Waits while the form is missing or hidden, or while another form such as a dialog is
            // open. After the first STATE line, a tick acts only when a command is queued.
            if (busy || form == null || !form.Visible || Application.OpenForms.Count > 1 || (shown && !commands.TryDequeue(out command)))
                return;
            busy = true;
            shown = true;
            // Close writes no STATE; closing the window ends the message loop, so Main goes on to
            // write END.
            if (command == "close")
            {
                form.Close();
                return;
            }
            if (command == "store-disable")
            {
                Find<RadioButton>(form, "Disable_radioButton").Checked = true;
                Find<Button>(form, "StoreSettings_btn").PerformClick();
            }
            else if (command == "reload")
            {
                Find<Button>(form, "ReloadSettings_btn").PerformClick();
            }
            else if (command == "texts")
            {
                Console.WriteLine("TEXTS " + Find<GroupBox>(form, "groupBox1").Text + "|" + Find<Button>(form, "StoreSettings_btn").Text);
            }
            // Written after every command other than close, unknown ones too, so the test always
            // has a line to wait for.
            Console.WriteLine("STATE " + Find<RadioButton>(form, "Enable_radioButton").Checked + " " + Find<RadioButton>(form, "Disable_radioButton").Checked);
            busy = false;
        }

        private static T Find<T>(Form form, string name) where T : Control
        {
            // Searches nested controls too; Single throws unless exactly one control has the name.
            return (T)form.Controls.Find(name, true).Single();
        }

        /// <summary>
        /// Factory and provider in one object. Every Show overload ignores its owner, location,
        /// buttons and icon, writes one line with its newlines escaped, and returns OK.
        /// </summary>
        private class AnsweringFactory : IFactory, IMsgBoxProvider
        {
            public IMsgBoxProvider New_MsgBoxProvider()
            {
                return this;
            }

            public DialogResult Show(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
            {
                Console.WriteLine("MSG " + caption + "|" + text.Replace("\n", "\\n"));
                return DialogResult.OK;
            }

            public DialogResult Show(IWin32Window parentWindow, string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
            {
                return Show(text, caption, buttons, icon);
            }

            public DialogResult Show(Point location, string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
            {
                return Show(text, caption, buttons, icon);
            }
        }
    }
}
