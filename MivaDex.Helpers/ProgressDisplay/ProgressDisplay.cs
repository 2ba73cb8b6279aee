using System;
using System.Drawing;
using System.Windows.Forms;

namespace MivaDex.Helpers.ProgressDisplay
{
    public interface IFactory
    {
        IProgressDisplay New_ProgressDisplay();
    }

    /// <summary>
    /// A small window with a progress bar, shown while a worker thread runs. Show is modal and
    /// returns when Close is called. Close may come from the worker thread, and may come before
    /// Show, which then returns at once.
    /// </summary>
    public interface IProgressDisplay
    {
        string Title { set; }
        Size Size { set; }
        ProgressBarStyle Style { set; }
        int MarqueeAnimationSpeed { set; }
        int Maximum { set; }
        void Show();
        void Close();
    }

    public class Factory : IFactory
    {
        private Factory() { }
        IProgressDisplay IFactory.New_ProgressDisplay()
        {
            return new ProgressDisplay();
        }

        public static IFactory I = new Factory();

    }

    class ProgressDisplay : Form, IProgressDisplay
    {
        private ProgressBar progressBar = new ProgressBar();
        private object sync = new object();
        private bool closeRequested = false;

        public ProgressDisplay()
        {
            this.progressBar.Dock = DockStyle.Fill;
            this.Controls.Add(this.progressBar);
            this.Padding = new Padding(8);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.ControlBox = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
        }

        string IProgressDisplay.Title { set { this.Text = value; } }
        Size IProgressDisplay.Size { set { this.Size = value; } }
        ProgressBarStyle IProgressDisplay.Style { set { this.progressBar.Style = value; } }
        int IProgressDisplay.MarqueeAnimationSpeed { set { this.progressBar.MarqueeAnimationSpeed = value; } }
        int IProgressDisplay.Maximum { set { this.progressBar.Maximum = value; } }

        void IProgressDisplay.Show()
        {
            lock (sync)
            {
                if (closeRequested)
                    return;
            }
            this.ShowDialog();
        }

        void IProgressDisplay.Close()
        {
            // The window is closed on its own thread. Before its handle exists, OnLoad sees the
            // flag instead.
            lock (sync)
            {
                closeRequested = true;
                if (this.IsHandleCreated)
                    this.BeginInvoke(new MethodInvoker(CloseIfShown));
            }
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            lock (sync)
            {
                if (closeRequested)
                    this.BeginInvoke(new MethodInvoker(CloseIfShown));
            }
        }

        private void CloseIfShown()
        {
            if (this.Visible)
                this.Close();
        }
    }
}
