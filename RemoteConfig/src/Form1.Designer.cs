namespace RemoteConfig
{
    partial class Form1
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Form1));
            this.ReloadSettings_btn = new System.Windows.Forms.Button();
            this.StoreSettings_btn = new System.Windows.Forms.Button();
            this.Enable_radioButton = new System.Windows.Forms.RadioButton();
            this.Disable_radioButton = new System.Windows.Forms.RadioButton();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.CurrentConnection_title = new System.Windows.Forms.Label();
            this.CurrentConnectionName = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // ReloadSettings_btn
            // 
            resources.ApplyResources(this.ReloadSettings_btn, "ReloadSettings_btn");
            this.ReloadSettings_btn.Name = "ReloadSettings_btn";
            this.ReloadSettings_btn.UseVisualStyleBackColor = true;
            this.ReloadSettings_btn.Click += new System.EventHandler(this.ReloadSettings_btn_Click);
            // 
            // StoreSettings_btn
            // 
            resources.ApplyResources(this.StoreSettings_btn, "StoreSettings_btn");
            this.StoreSettings_btn.Name = "StoreSettings_btn";
            this.StoreSettings_btn.UseVisualStyleBackColor = true;
            this.StoreSettings_btn.Click += new System.EventHandler(this.StoreSettings_btn_Click);
            // 
            // Enable_radioButton
            // 
            resources.ApplyResources(this.Enable_radioButton, "Enable_radioButton");
            this.Enable_radioButton.Name = "Enable_radioButton";
            this.Enable_radioButton.TabStop = true;
            this.Enable_radioButton.UseVisualStyleBackColor = true;
            // 
            // Disable_radioButton
            // 
            resources.ApplyResources(this.Disable_radioButton, "Disable_radioButton");
            this.Disable_radioButton.Name = "Disable_radioButton";
            this.Disable_radioButton.TabStop = true;
            this.Disable_radioButton.UseVisualStyleBackColor = true;
            // 
            // groupBox1
            // 
            resources.ApplyResources(this.groupBox1, "groupBox1");
            this.groupBox1.Controls.Add(this.Disable_radioButton);
            this.groupBox1.Controls.Add(this.Enable_radioButton);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.TabStop = false;
            // 
            // CurrentConnection_title
            // 
            resources.ApplyResources(this.CurrentConnection_title, "CurrentConnection_title");
            this.CurrentConnection_title.Name = "CurrentConnection_title";
            // 
            // CurrentConnectionName
            // 
            resources.ApplyResources(this.CurrentConnectionName, "CurrentConnectionName");
            this.CurrentConnectionName.AutoEllipsis = true;
            this.CurrentConnectionName.Name = "CurrentConnectionName";
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // Form1
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.label1);
            this.Controls.Add(this.CurrentConnectionName);
            this.Controls.Add(this.CurrentConnection_title);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.StoreSettings_btn);
            this.Controls.Add(this.ReloadSettings_btn);
            this.Name = "Form1";
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.Button ReloadSettings_btn;
        private System.Windows.Forms.Button StoreSettings_btn;
        private System.Windows.Forms.RadioButton Enable_radioButton;
        private System.Windows.Forms.RadioButton Disable_radioButton;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.Label CurrentConnection_title;
        private System.Windows.Forms.Label CurrentConnectionName;
        private System.Windows.Forms.Label label1;
    }
}
