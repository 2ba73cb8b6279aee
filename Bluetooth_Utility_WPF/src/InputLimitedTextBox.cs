/*
 * Checks each typed character, each space key press and each paste against a regex applied to the
 * text as it would look after the input replaces the selection. Input that does not match is
 * cancelled and InputRejectedEvent is raised. All three input paths share Accept.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Bluetooth_Utility_WPF
{
    public class InputRejectedEventArgs : EventArgs
    {
    }

    /// <summary>
    /// 入力後の文字列が FilterPattern に一致しない入力(キー入力・貼り付け)を拒否し、
    /// InputRejectedEvent を発生させるテキストボックス。FilterPattern が null なら制限しない。
    /// 文字数の上限は TextBox の MaxLength を使う。
    /// </summary>
    public class InputLimitedTextBox : TextBox
    {
        public event EventHandler<InputRejectedEventArgs> InputRejectedEvent;

        public string FilterPattern { get; set; }

        public InputLimitedTextBox()
        {
            DataObject.AddPastingHandler(this, OnPasting);
        }

        protected override void OnPreviewTextInput(TextCompositionEventArgs e)
        {
            // Enter や Esc などの制御文字は 1 行のテキストに入らないため、判定しない
            if (!e.Text.All(char.IsControl) && !Accept(e.Text))
            {
                e.Handled = true;
            }
            base.OnPreviewTextInput(e);
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            // スペースキーは PreviewTextInput を通らないため、ここで判定する
            if (e.Key == Key.Space && !Accept(" "))
            {
                e.Handled = true;
            }
            base.OnPreviewKeyDown(e);
        }

        private void OnPasting(object sender, DataObjectPastingEventArgs e)
        {
            // A paste with no Unicode text, such as an image, gives null and passes unchecked.
            string text = e.DataObject.GetData(DataFormats.UnicodeText) as string;
            if (text != null && !Accept(text))
            {
                // The whole paste is cancelled; no part of it is kept.
                e.CancelCommand();
            }
        }

        private bool Accept(string input)
        {
            if (FilterPattern == null)
            {
                return true;
            }
            // Example: with Text abc, SelectionStart 1 and SelectionLength 1, the input X gives
            // aXc.
            string newText = Text.Remove(SelectionStart, SelectionLength).Insert(SelectionStart, input);
            // IsMatch finds a match anywhere in the text, so a pattern meant for the whole text
            // needs its own anchors, such as ^[0-9]*$.
            if (Regex.IsMatch(newText, FilterPattern))
            {
                return true;
            }
            if (InputRejectedEvent != null)
            {
                InputRejectedEvent(this, new InputRejectedEventArgs());
            }
            return false;
        }
    }
}
