/*
 * Asks a Yes/No question about backing up and, when its check box is ticked, saves the answer for
 * the current printer. The constructor copies the printer queue name and the device-setting flag
 * from Util's statics, so those must be set before the form is built. Each button click runs in
 * the same order. useSaveDialog writes the answer file if the box is checked, then DialogResult is
 * set. Last, ShowInfoDialog reads the stored flag back through
 * Util.GetDontShowMeDialogAgainJsonFile to decide whether a follow-up information box appears. All
 * visible text comes from Resources, and the layout comes from the form's resource file.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using BackupUtility.Properties;
using MivaDex.Helpers.MsgBox;


namespace BackupUtility
{
    /// <summary>
    /// Yes/No backup reminder whose check box, when ticked, stores the answer for this printer
    /// through Util.CreateDontShowMeDialogAgainFile.
    /// </summary>
    public class MessageBoxWithCheckBox : Form
    {
        /// <summary>
        /// Key for the saved answer file and for the TSP100 check. It is fixed at construction, so
        /// later changes to Util.PrinterQueueName do not reach an open dialog.
        /// </summary>
        private string printerName;       //PrinterQueueNameを入れる
        /// <summary>
        /// When true, ShowInfoDialog starts from the device-setting message text.
        /// </summary>
        private bool deviceSetting;       //DeviceSettingを入れる

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.PictureBox pictureBox_Icon;
        private System.Windows.Forms.Label label_text;
        private System.Windows.Forms.CheckBox checkBox_text;
        private System.Windows.Forms.Button button_Yes;
        private System.Windows.Forms.Button button_No;


        public MessageBoxWithCheckBox()
        {
            // Must run before the lines below, which set text and images on the controls it
            // creates.
            InitializeComponent();

            //iconを変更する
            pictureBox_Icon.Image = SystemIcons.Information.ToBitmap();
            // Inverts whatever ControlBox value the resource file applied.
            this.ControlBox = !this.ControlBox;
            //ボタンカスタマイズ
            button_Yes.Text = Resources.String_Button_Yes;
            button_No.Text = Resources.String_Button_No;

            checkBox_text.Text = Resources.String_CheckBox;
            label_text.Text = Resources.Backup_Message_String;

            //ダイアログボックスが閉じられた後
            //もう一回このダイアログを出すか出さないかを指定するために
            //その情報をとっておく
            //Form記述でOK-NOの情報は取れるが、そこからでは、情報の受け渡しが面倒くさいので、下記のようにした。
            printerName = Util.PrinterQueueName;
            deviceSetting = Util.DeviceSetting;

        }// function

        //Onlyのボタンをくりした時、ダイアログボックスが消えた後に出すダイアログ
        private void ShowInfoDialog(DialogResult dialogResult)
        {
            //前回最後に押したボタンがYESで、DontShowMeDialogAgain=FalseのJsonファイルを返す
            //falseなら、出さない。
            if (Util.GetDontShowMeDialogAgainJsonFile(printerName).DontShoeMeBackupDialogAgain == false)
            {
                return;
            }
            else
            { //インフォメーションメッセージボックスの擬似化
                IMsgBoxProvider infoMsgBox = Factory.I.New_MsgBoxProvider();

                // Stays empty when deviceSetting is false and the printer is not a TSP100 driver,
                // and the information box then shows no message text.
                string infomessage2 = "";
                if (deviceSetting)
                {
                    if (dialogResult == DialogResult.Yes)
                    {
                        infomessage2 = Resources.Backup_Info_Message2_Yes;
                    }
                    else
                    {
                        infomessage2 = Resources.Backup_Info_Message2_No;
                    }

                }
                // Checked after deviceSetting, so for a TSP100 driver its text replaces the
                // device-setting text.
                if (Util.IsTSP100Driver(printerName))
                {
                    if (dialogResult == DialogResult.Yes)
                    {
                        infomessage2 = Resources.Backup_Info_Message_TSP100_Yes;
                    }
                    else
                    {
                        infomessage2 = Resources.Backup_Info_Message_TSP100_No;
                    }
                }

                infoMsgBox.Show(infomessage2, Resources.Information_String,
                    MessageBoxButtons.OK, MessageBoxIcon.Information);
            }

        }

        //StandardButton 推された時(Yes)

        private void button_Yes_Click(object sender, EventArgs e)
        {
            //ダイアログ情報を生成
            useSaveDialog(DialogResult.Yes);
            // Setting DialogResult closes the modal form only after this handler returns, so the
            // information box opens while this dialog is still on screen.
            this.DialogResult = DialogResult.Yes;
            ShowInfoDialog(DialogResult);
        }

        //StandardButtonが推された時(No)
        private void button_No_Click(object sender, EventArgs e)
        {   //ダイアログ情報を生成
            // Same order as the Yes handler: the answer is stored before ShowInfoDialog reads it
            // back.
            useSaveDialog(DialogResult.No);
            this.DialogResult = DialogResult.No;
            ShowInfoDialog(DialogResult);

        }// private

        //printerの情報フォルダを作る
        private void useSaveDialog(DialogResult result)
        {
            //チェックボックスにチェクが入っていたらダイアログボックスの情報を作る
            if (checkBox_text.CheckState == CheckState.Checked)
            {
                //前回ダイアログで何を選択したかの情報を入れる
                if (result == DialogResult.Yes)
                {
                    // The second argument records the button: true for Yes here, false for No
                    // below.
                    Util.CreateDontShowMeDialogAgainFile(printerName, true, false);

                }
                else if (result == DialogResult.No)
                {
                    Util.CreateDontShowMeDialogAgainFile(printerName, false, false);
                }
            }

        }// private

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Positions, sizes and texts are applied from the form's resource file through
        /// ApplyResources; only names, colors and the two click handlers are set in code.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MessageBoxWithCheckBox));
            this.pictureBox_Icon = new System.Windows.Forms.PictureBox();
            this.label_text = new System.Windows.Forms.Label();
            this.checkBox_text = new System.Windows.Forms.CheckBox();
            this.button_Yes = new System.Windows.Forms.Button();
            this.button_No = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox_Icon)).BeginInit();
            this.SuspendLayout();
            // 
            // pictureBox_Icon
            // 
            resources.ApplyResources(this.pictureBox_Icon, "pictureBox_Icon");
            this.pictureBox_Icon.Name = "pictureBox_Icon";
            this.pictureBox_Icon.TabStop = false;
            // 
            // label_text
            // 
            resources.ApplyResources(this.label_text, "label_text");
            this.label_text.Name = "label_text";
            // 
            // checkBox_text
            // 
            resources.ApplyResources(this.checkBox_text, "checkBox_text");
            this.checkBox_text.Name = "checkBox_text";
            this.checkBox_text.UseVisualStyleBackColor = true;
            // 
            // button_Yes
            // 
            resources.ApplyResources(this.button_Yes, "button_Yes");
            this.button_Yes.Name = "button_Yes";
            this.button_Yes.UseVisualStyleBackColor = true;
            this.button_Yes.Click += new System.EventHandler(this.button_Yes_Click);
            // 
            // button_No
            // 
            resources.ApplyResources(this.button_No, "button_No");
            this.button_No.Name = "button_No";
            this.button_No.UseVisualStyleBackColor = true;
            this.button_No.Click += new System.EventHandler(this.button_No_Click);
            // 
            // MessageBoxWithCheckBox
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.button_No);
            this.Controls.Add(this.button_Yes);
            this.Controls.Add(this.checkBox_text);
            this.Controls.Add(this.label_text);
            this.Controls.Add(this.pictureBox_Icon);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "MessageBoxWithCheckBox";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox_Icon)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
