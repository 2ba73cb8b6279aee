using System;
using System.Windows.Forms;

namespace RemoteConfig
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            // On a start-up error Form1's constructor shows the message and closes (disposes) itself.
            Form1 form = new Form1();
            if (!form.IsDisposed)
            {
                Application.Run(form);
            }
        }
    }
}
