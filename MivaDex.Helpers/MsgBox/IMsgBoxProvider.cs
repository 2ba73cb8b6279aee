using System.Drawing;
using System.Windows.Forms;

namespace MivaDex.Helpers.MsgBox
{
    public interface IFactory
    {
        IMsgBoxProvider New_MsgBoxProvider();
    }

    /// <summary>
    /// Shows message boxes; the three overloads differ only in which parent argument, if any, comes
    /// first.
    /// </summary>
    public interface IMsgBoxProvider
    {
        DialogResult Show(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon);
        DialogResult Show(IWin32Window parentWindow, string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon);
        DialogResult Show(Point parentWindow, string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon);
    }
}
