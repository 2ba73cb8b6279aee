using System.Drawing;
using System.Windows.Forms;

namespace MivaDex.Helpers.MsgBox
{
    public interface IFactory
    {
        IMsgBoxProvider New_MsgBoxProvider();
    }

    /// <summary>
    /// Shows message boxes; the three overloads differ only in which owner or location, if any, comes
    /// first.
    /// </summary>
    public interface IMsgBoxProvider
    {
        DialogResult Show(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon);
        DialogResult Show(IWin32Window parentWindow, string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon);
        DialogResult Show(Point location, string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon);
    }
}
