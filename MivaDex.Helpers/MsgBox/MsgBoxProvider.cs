/*
 * Supplies a message box with localized button text behind IMsgBoxProvider. Factory.I returns a
 * new MsgBoxProvider on each request, and every Show overload builds a MsgBox, shows it modally,
 * returns its DialogResult and disposes it. MsgBox stores the MessageBoxButtons layout and fills
 * its three buttons from Resources. Its click and key handlers turn that layout plus the button or
 * key into a DialogResult, which ends the modal loop. Keys pressed while a button has focus are
 * forwarded to the form handler, and the FormClosing handler works with the key handler to refuse
 * Alt+F4 in layouts that have no cancel answer.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace MivaDex.Helpers.MsgBox
{
    public class Factory : IFactory
    {
        private Factory() { }
        /// <summary>
        /// Explicit interface member, so it is reached through IFactory, as in
        /// Factory.I.New_MsgBoxProvider(); each call returns a new provider.
        /// </summary>
        IMsgBoxProvider IFactory.New_MsgBoxProvider()
        {
            return new MsgBoxProvider();
        }

        /// <summary>
        /// Declared as IFactory, so callers only see the interface method.
        /// </summary>
        public static IFactory I = new Factory();

    }


    /// <summary>
    /// Replacement for MessageBox with localized button text. Buttons fill from the right:
    /// one-button layouts use only the right button, two-button layouts the middle and right, and
    /// three-button layouts all three.
    /// </summary>
    public class MsgBox : Form
    {
        /// <summary>
        /// Set once in the constructor and read by every click and key handler, so the same
        /// physical button answers differently per layout: the middle button means Yes in YesNo but
        /// No in YesNoCancel.
        /// </summary>
        private MessageBoxButtons buttons;       //MessageBoxButtons引数の内容を把握しておく
        /// <summary>
        /// Cleared by Alt+F4 in the YesNo and AbortRetryIgnore layouts to refuse closing, since
        /// those layouts have no cancel answer.
        /// </summary>
        private bool okToClose = true;

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Button button_Left;
        private System.Windows.Forms.Button button_Middle;
        private System.Windows.Forms.Button button_Right;
        private System.Windows.Forms.Label label_Text;
        private System.Windows.Forms.PictureBox pictureBox_Icon;
        
        private void MsgBox_FormClosing(object sender, FormClosingEventArgs e)
            {
                // KeyDown runs before the close that Alt+F4 starts, so the flag is already false
                // here. It is reset at once, so only that one close is refused and a later button
                // result can still close the form.
                if (!okToClose)
                    e.Cancel = true;
                okToClose = true;
            }// function


        /// <summary>
        /// Builds the box but does not show it; the caller shows it modally and reads DialogResult
        /// afterwards.
        /// </summary>
        public MsgBox(string text, string caption, MessageBoxButtons _buttons, MessageBoxIcon icon)
        {
            //MessageBoxButtonsを保存しておく
            this.buttons = _buttons;
            InitializeComponent();

            //アイコンを変更する
            switch (icon)
            {
                // Warning shares its value with Exclamation, Error and Stop with Hand, and
                // Information with Asterisk, so those names land on these cases too. None and any
                // other value leave the picture box empty.
                case MessageBoxIcon.None:
                    // No image is set, so the 32 by 32 picture box stays blank beside the text.
                    break;
                case MessageBoxIcon.Hand:
                    pictureBox_Icon.Image = SystemIcons.Hand.ToBitmap();
                    break;
                case MessageBoxIcon.Question:
                    pictureBox_Icon.Image = SystemIcons.Question.ToBitmap();
                    break;
                case MessageBoxIcon.Exclamation:
                    pictureBox_Icon.Image = SystemIcons.Warning.ToBitmap();
                    break;
                case MessageBoxIcon.Asterisk:
                    pictureBox_Icon.Image = SystemIcons.Information.ToBitmap();
                    break;
            }
            //テキスト設定
            label_Text.Text = text;

            //キャプション設定
            this.Text = caption;


            //ボタンにテキストを入れる。
            switch (this.buttons)
            {
                // Hidden buttons keep their placeholder text, which never shows.
                case MessageBoxButtons.OK:
                    this.button_Left.Visible = false;
                    this.button_Middle.Visible = false;
                    this.button_Right.Text = Properties.Resources.String_Button_OK;
                    break;
                case MessageBoxButtons.OKCancel:
                    this.button_Left.Visible = false;
                    this.button_Middle.Text = Properties.Resources.String_Button_OK;
                    this.button_Right.Text = Properties.Resources.String_Button_Cancel;
                    break;
                case MessageBoxButtons.YesNo:
                    this.button_Left.Visible = false;
                    this.button_Middle.Text = Properties.Resources.String_Button_Yes;
                    this.button_Right.Text = Properties.Resources.String_Button_No;
                    break;
                case MessageBoxButtons.RetryCancel:
                    this.button_Left.Visible = false;
                    this.button_Middle.Text = Properties.Resources.String_Button_Retry;
                    this.button_Right.Text = Properties.Resources.String_Button_Cancel;
                    break;
                // Only this layout and YesNoCancel show all three buttons, in the same
                // left-to-right order as the layout name.
                case MessageBoxButtons.AbortRetryIgnore:
                    this.button_Left.Text = Properties.Resources.String_Button_Abort;
                    this.button_Middle.Text = Properties.Resources.String_Button_Retry;
                    this.button_Right.Text = Properties.Resources.String_Button_Ignore;
                    break;
                case MessageBoxButtons.YesNoCancel:
                    this.button_Left.Text = Properties.Resources.String_Button_Yes;
                    this.button_Middle.Text = Properties.Resources.String_Button_No;
                    this.button_Right.Text = Properties.Resources.String_Button_Cancel;
                    break;
            }


        }// function

        /////////////////////////////////////////////////////////////
        //ボタンのクリックイベント
        private void button_Left_Click(object sender, EventArgs e)
        {
            // Layouts with no case here leave DialogResult unchanged, so the click does not close
            // the form.
            switch (this.buttons)
            {
                // The left button is visible only in these two layouts, so only they need a case.
                case MessageBoxButtons.AbortRetryIgnore:
                    this.DialogResult = DialogResult.Abort;
                    break;
                case MessageBoxButtons.YesNoCancel:
                    this.DialogResult = DialogResult.Yes;
                    break;
            }
        }
        /// <summary>
        /// The OK layout hides this button, so it has no case here.
        /// </summary>
        private void button_Middle_Click(object sender, EventArgs e)
        {
            switch (this.buttons)
            {
                case MessageBoxButtons.AbortRetryIgnore:
                    this.DialogResult = DialogResult.Retry;
                    break;
                case MessageBoxButtons.OKCancel:
                    this.DialogResult = DialogResult.OK;
                    break;
                case MessageBoxButtons.RetryCancel:
                    this.DialogResult = DialogResult.Retry;
                    break;
                case MessageBoxButtons.YesNo:
                    this.DialogResult = DialogResult.Yes;
                    break;
                case MessageBoxButtons.YesNoCancel:
                    this.DialogResult = DialogResult.No;
                    break;
            }
        }
        /// <summary>
        /// The right button always carries the last answer of the layout name, for example No in
        /// YesNo and Cancel in YesNoCancel.
        /// </summary>
        private void button_Right_Click(object sender, EventArgs e)
        {
            switch (this.buttons)
            {
                case MessageBoxButtons.AbortRetryIgnore:
                    this.DialogResult = DialogResult.Ignore;
                    break;
                case MessageBoxButtons.OK:
                    this.DialogResult = DialogResult.OK;
                    break;
                case MessageBoxButtons.OKCancel:
                    this.DialogResult = DialogResult.Cancel;
                    break;
                case MessageBoxButtons.RetryCancel:
                    this.DialogResult = DialogResult.Cancel;
                    break;
                case MessageBoxButtons.YesNo:
                    this.DialogResult = DialogResult.No;
                    break;
                case MessageBoxButtons.YesNoCancel:
                    this.DialogResult = DialogResult.Cancel;
                    break;
            }
        }
        //キーボードを押された時
        private void MsgBox_KeyDown(object sender, KeyEventArgs e)
        {

            //コントロールキーが同時押しされている場合は除外
            if (e.Control) return;


            // Shortcut letters follow the first letter of each answer: A, R and I; Y and N; R for
            // Retry. OKCancel has no letter keys, only Escape.
            switch (this.buttons)
            {
                // Alt+F4 is handled the same way as in YesNo below: the close is refused.
                case MessageBoxButtons.AbortRetryIgnore:
                    if (e.KeyCode == Keys.A)
                        this.DialogResult = DialogResult.Abort;
                    else if (e.KeyCode == Keys.R)
                        this.DialogResult = DialogResult.Retry;
                    else if (e.KeyCode == Keys.I)
                        this.DialogResult = DialogResult.Ignore;
                    else if ((e.KeyCode == Keys.F4) && e.Alt)
                        this.okToClose = false;
                    break;
                case MessageBoxButtons.OK:
                    // In the OK layout, Escape and Alt+F4 both answer OK.
                    if (e.KeyCode == Keys.Escape)
                        this.DialogResult = DialogResult.OK;
                    else if ((e.KeyCode == Keys.F4) && e.Alt)
                        this.DialogResult = DialogResult.OK;
                    break;
                case MessageBoxButtons.OKCancel:
                    // OKCancel, RetryCancel and YesNoCancel map Escape to Cancel. YesNo and
                    // AbortRetryIgnore give Escape no answer.
                    if (e.KeyCode == Keys.Escape)
                        this.DialogResult = DialogResult.Cancel;
                    break;
                // Here R answers Retry and Escape answers Cancel, mirroring the middle and right
                // buttons.
                case MessageBoxButtons.RetryCancel:
                    if (e.KeyCode == Keys.R)
                        this.DialogResult = DialogResult.Retry;
                    else if (e.KeyCode == Keys.Escape)
                        this.DialogResult = DialogResult.Cancel;
                    break;
                // Alt+F4 here only clears okToClose, and MsgBox_FormClosing then cancels the close
                // that follows, leaving Y, N or the two buttons to close the box.
                case MessageBoxButtons.YesNo:
                    if (e.KeyCode == Keys.Y)
                        this.DialogResult = DialogResult.Yes;
                    else if (e.KeyCode == Keys.N)
                        this.DialogResult = DialogResult.No;
                    else if ((e.KeyCode == Keys.F4) && e.Alt)
                        this.okToClose = false;
                    break;
                // Alt+F4 is not caught in this layout, so the form closes and ShowDialog reports
                // Cancel, the same answer Escape gives.
                case MessageBoxButtons.YesNoCancel:
                    if (e.KeyCode == Keys.Y)
                        this.DialogResult = DialogResult.Yes;
                    else if (e.KeyCode == Keys.N)
                        this.DialogResult = DialogResult.No;
                    else if (e.KeyCode == Keys.Escape)
                        this.DialogResult = DialogResult.Cancel;
                    break;
            }
        }
        private void button_Left_KeyDown(object sender, KeyEventArgs e)
        {
            // The focused button receives the keystrokes, not the form, so they are passed on to
            // the form's KeyDown handler.
            OnKeyDown(e);
        }
        private void button_Middle_KeyDown(object sender, KeyEventArgs e)
        {
            OnKeyDown(e);
        }
        private void button_Right_KeyDown(object sender, KeyEventArgs e)
        {
            OnKeyDown(e);
        }

        /// <summary>
        /// Disposes the designer container when there is one, then lets Form release the window and
        /// its controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The form size is locked by setting MaximumSize and MinimumSize to it, the buttons are
        /// anchored bottom right and the label stretches, so long text is cut with an ellipsis
        /// rather than growing the box. KeyPreview stays off, which is why the buttons forward
        /// their keys.
        /// </summary>
        private void InitializeComponent()
        {
            this.button_Left = new System.Windows.Forms.Button();
            this.button_Middle = new System.Windows.Forms.Button();
            this.button_Right = new System.Windows.Forms.Button();
            this.label_Text = new System.Windows.Forms.Label();
            this.pictureBox_Icon = new System.Windows.Forms.PictureBox();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox_Icon)).BeginInit();
            this.SuspendLayout();
            // 
            // button_Left
            // 
            this.button_Left.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.button_Left.AutoEllipsis = true;
            this.button_Left.Location = new System.Drawing.Point(142, 149);
            this.button_Left.Name = "button_Left";
            this.button_Left.Size = new System.Drawing.Size(100, 28);
            this.button_Left.TabIndex = 2;
            this.button_Left.Text = "left - dynamic";
            this.button_Left.UseVisualStyleBackColor = true;
            this.button_Left.Click += new System.EventHandler(this.button_Left_Click);
            this.button_Left.KeyDown += new System.Windows.Forms.KeyEventHandler(this.button_Left_KeyDown);
            // 
            // button_Middle
            // 
            this.button_Middle.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.button_Middle.AutoEllipsis = true;
            this.button_Middle.Location = new System.Drawing.Point(248, 149);
            this.button_Middle.Name = "button_Middle";
            this.button_Middle.Size = new System.Drawing.Size(100, 28);
            this.button_Middle.TabIndex = 3;
            this.button_Middle.Text = "mid - dynamic";
            this.button_Middle.UseVisualStyleBackColor = true;
            this.button_Middle.Click += new System.EventHandler(this.button_Middle_Click);
            this.button_Middle.KeyDown += new System.Windows.Forms.KeyEventHandler(this.button_Middle_KeyDown);
            // 
            // button_Right
            // 
            this.button_Right.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.button_Right.AutoEllipsis = true;
            this.button_Right.Location = new System.Drawing.Point(354, 149);
            this.button_Right.Name = "button_Right";
            this.button_Right.Size = new System.Drawing.Size(100, 28);
            this.button_Right.TabIndex = 4;
            this.button_Right.Text = "right - dynamic";
            this.button_Right.UseVisualStyleBackColor = true;
            this.button_Right.Click += new System.EventHandler(this.button_Right_Click);
            this.button_Right.KeyDown += new System.Windows.Forms.KeyEventHandler(this.button_Right_KeyDown);
            // 
            // label_Text
            // 
            this.label_Text.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.label_Text.AutoEllipsis = true;
            this.label_Text.Location = new System.Drawing.Point(52, 9);
            this.label_Text.Name = "label_Text";
            this.label_Text.Size = new System.Drawing.Size(402, 137);
            this.label_Text.TabIndex = 0;
            this.label_Text.Text = "text - dynamic";
            // 
            // pictureBox_Icon
            // 
            this.pictureBox_Icon.Location = new System.Drawing.Point(12, 9);
            this.pictureBox_Icon.Name = "pictureBox_Icon";
            this.pictureBox_Icon.Size = new System.Drawing.Size(32, 32);
            this.pictureBox_Icon.TabIndex = 5;
            this.pictureBox_Icon.TabStop = false;
            // 
            // MsgBox
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.ClientSize = new System.Drawing.Size(464, 189);
            this.ControlBox = false;
            this.Controls.Add(this.pictureBox_Icon);
            this.Controls.Add(this.label_Text);
            this.Controls.Add(this.button_Middle);
            this.Controls.Add(this.button_Right);
            this.Controls.Add(this.button_Left);
            this.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Margin = new System.Windows.Forms.Padding(4);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.MaximumSize = this.Size;
            this.MinimumSize = this.Size;
            this.Name = "MsgBox";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "caption - dynamic";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.MsgBox_FormClosing);
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.MsgBox_KeyDown);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox_Icon)).EndInit();
            this.ResumeLayout(false);
        }



    }// MsgBox

    //外から呼び出す為に
    class MsgBoxProvider : IMsgBoxProvider
    {
        //親を指定しない呼び出し
        DialogResult IMsgBoxProvider.Show(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            // The using block disposes the form once the answer has been read.
            using (MsgBox msgBox = new MsgBox(text, caption, buttons, icon))
            {
                // Without an owner, ShowDialog uses the currently active window as owner.
                msgBox.ShowDialog();
                // ShowDialog hides the form without disposing it, so DialogResult still holds the
                // answer here.
                return msgBox.DialogResult;
            }
        }

        //親の指定もできるように
        System.Windows.Forms.DialogResult IMsgBoxProvider.Show(IWin32Window parentWindow, string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            // Same as the ownerless overload except for the owner passed to ShowDialog.
            using (MsgBox msgBox = new MsgBox(text, caption, buttons, icon))
            {
                // With an owner, StartPosition CenterParent centres the box on that window.
                msgBox.ShowDialog(parentWindow);
                return msgBox.DialogResult;
            }
        }

        //着地地点を確定
        System.Windows.Forms.DialogResult IMsgBoxProvider.Show(System.Drawing.Point location, string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            // Places the box at a given point instead of centring it.
            using (MsgBox msgBox = new MsgBox(text, caption, buttons, icon))
            {
                // The box is placed at the location before it is shown, then waits for the answer.
                msgBox.StartPosition = FormStartPosition.Manual;
                // For this top-level form the point is in screen coordinates and sets the top-left
                // corner of the box.
                msgBox.Location = location;
                msgBox.ShowDialog();
                return msgBox.DialogResult;
            }

        }//function
    }// MsgBoxProvider
}
