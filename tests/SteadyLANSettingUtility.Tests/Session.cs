using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using MivaDex.Helpers.MsgBox;
using IProgressDisplay = MivaDex.Helpers.ProgressDisplay.IProgressDisplay;
using PrinterStandIn;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SteadyLANSettingUtility.Tests
{
    /// <summary>
    /// Answers the message boxes through MivaDex.Helpers.MsgBox.Factory.I and keeps
    /// "caption: text" of each. OK boxes get OK, the others Answer.
    /// </summary>
    class Boxes : IFactory, IMsgBoxProvider
    {
        public readonly List<string> Shown = new List<string>();
        public DialogResult Answer = DialogResult.OK;

        public IMsgBoxProvider New_MsgBoxProvider() { return this; }

        public DialogResult Show(IWin32Window owner, string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            lock (Shown)
                Shown.Add(caption + ": " + text);
            return buttons == MessageBoxButtons.OK ? DialogResult.OK : Answer;
        }

        public DialogResult Show(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon) { return Show((IWin32Window)null, text, caption, buttons, icon); }
        public DialogResult Show(System.Drawing.Point at, string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon) { return Show((IWin32Window)null, text, caption, buttons, icon); }
    }

    /// <summary>
    /// A printer stand-in and the discovery window run the way Program.Main joins them, on a UI
    /// thread of their own. The constructor returns once the first search has filled the list.
    /// </summary>
    sealed class Session : IDisposable
    {
        public readonly StandInPrinter Printer = new StandInPrinter(0) { MacAddress = "00:11:62:00:06:41", RestartMilliseconds = 200 };
        public readonly Boxes Boxes = new Boxes();
        public PrinterDiscoveryForm Discovery;
        private readonly IFactory realBoxes = MivaDex.Helpers.MsgBox.Factory.I;
        private readonly Thread ui;

        public Session(Action<StandInPrinter> setUp = null)
        {
            setUp?.Invoke(Printer);
            Printer.Start();
            Environment.SetEnvironmentVariable("STARIO_TCP_PORT", Printer.Port.ToString());
            MivaDex.Helpers.MsgBox.Factory.I = Boxes;
            ManualResetEventSlim searched = new ManualResetEventSlim();
            ui = new Thread(() =>
            {
                Discovery = new PrinterDiscoveryForm();
                new PrinterDiscoveryPresenter(Discovery);
                // after the form's own Shown handler, which runs the first search
                Discovery.Shown += (s, e) => searched.Set();
                Application.Run(Discovery);
            });
            ui.SetApartmentState(ApartmentState.STA);
            ui.IsBackground = true;
            ui.Start();
            Assert.True(searched.Wait(20000), "the discovery window did not finish its first search");
        }

        public ListView List { get { return Find<ListView>(Discovery, "listView_DiscoveredPrinters"); } }

        /// <summary>The SteadyLAN dialog on screen, or null.</summary>
        public SteadyLANSettingForm Dialog { get { return Application.OpenForms.OfType<SteadyLANSettingForm>().FirstOrDefault(f => f.Visible); } }

        public static T Find<T>(Control parent, string name) where T : Control
        {
            return (T)parent.Controls.Find(name, true).Single();
        }

        /// <summary>Runs f on the UI thread.</summary>
        public T On<T>(Func<T> f) { return (T)Discovery.Invoke(f); }
        public void On(Action a) { Discovery.Invoke(a); }

        public void WaitFor(Func<bool> condition, string what)
        {
            for (int i = 0; i < 400; i++)
            {
                if (On(condition))
                    return;
                Thread.Sleep(50);
            }
            Assert.Fail("timed out waiting for " + what);
        }

        /// <summary>Selects a row as a click does: focus and selection.</summary>
        public void Select(int row)
        {
            On(() => { List.Items[row].Focused = true; List.Items[row].Selected = true; });
        }

        /// <summary>
        /// Clicks the first row's SteadyLAN button and returns once the dialog has loaded (or closed
        /// again). The dialog is modal, so the click is posted.
        /// </summary>
        public void OpenDialog()
        {
            Select(0);
            Discovery.BeginInvoke(new MethodInvoker(() => Find<Button>(Discovery, "button_SettingSteadyLAN").PerformClick()));
            // Loaded: a box was shown and the dialog closed, or the setting read checked a radio
            // button and the progress display is gone.
            WaitFor(() => Dialog == null ? Boxes.Shown.Count > 0
                : Dialog.Controls.Find("groupBox1", false)[0].Controls.OfType<RadioButton>().Any(r => r.Checked)
                    && !Application.OpenForms.OfType<IProgressDisplay>().Any(p => ((Form)p).Visible), "the dialog to load");
        }

        /// <summary>Clicks a button of the dialog and returns when its handler has.</summary>
        public void Click(string button)
        {
            On(() => Find<Button>(Dialog, button).PerformClick());
        }

        public bool Checked(string radio) { return On(() => Find<RadioButton>(Dialog, radio).Checked); }

        public void Dispose()
        {
            Discovery.BeginInvoke(new MethodInvoker(() =>
            {
                foreach (Form form in Application.OpenForms.Cast<Form>().Reverse().ToArray())
                    form.Close();
            }));
            ui.Join(5000);
            Printer.Stop();
            MivaDex.Helpers.MsgBox.Factory.I = realBoxes;
        }
    }
}
