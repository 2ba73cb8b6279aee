namespace SteadyLANSettingUtility {
    partial class SteadyLANSettingForm {
        System.ComponentModel.IContainer components = null;
        System.Windows.Forms.Label label1;
        private System.Windows.Forms.LinkLabel manualLink;
        private System.Windows.Forms.Label CurrentConnection_title;
        private System.Windows.Forms.Label CurrentConnectionName;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.RadioButton Windows_Enable_radioButton;
        private System.Windows.Forms.RadioButton Android_Enable_radioButton;
        private System.Windows.Forms.RadioButton iOS_Enable_radioButton;
        private System.Windows.Forms.RadioButton Disable_radioButton;
        private System.Windows.Forms.Button ReloadSetting_button;
        private System.Windows.Forms.Button StoreSetting_button;

        private event StoreSettingButtonClickedEventHandler StoreSettingButtonEvent;
        private event ReloadSettingButtonClickedEventHandler ReloadSettingButtonEvent;
        private event SteadyLANSettingFormLoadedEventHandler SteadyLANSettingFormLoadedEvent;
        private event ManualLinkClickedEventHandler ManualLinkClickedEvent;

        private MivaDex.StarIO.PortInfo portInfo;
        private string modelName;

        public SteadyLANSettingForm(MivaDex.StarIO.PortInfo _portInfo, string _modelName) {

            SelectUILanguage();

            InitializeComponent();

            this.portInfo = _portInfo;
            this.modelName = _modelName;
        }

        #region ISteadyLANSettingForm
        void ISteadyLANSettingForm.SubscribeStoreSettingButtonClickedEvent(StoreSettingButtonClickedEventHandler handler) {
            this.StoreSettingButtonEvent += handler;
        }

        private void StoreSetting_button_Click(object sender, System.EventArgs e) {
            this.StoreSettingButtonEvent.Invoke();
        }

        void ISteadyLANSettingForm.SubscribeReloadSettingButtonClickedEvent(ReloadSettingButtonClickedEventHandler handler) {
            this.ReloadSettingButtonEvent += handler;
        }

        private void ReloadSetting_button_Click(object sender, System.EventArgs e) {
            this.ReloadSettingButtonEvent.Invoke();
        }

        bool ISteadyLANSettingForm.iOSSteadyLANChecked {
            get { return this.iOS_Enable_radioButton.Checked; }
            set { this.iOS_Enable_radioButton.Checked = value; }
        }

        bool ISteadyLANSettingForm.AndroidSteadyLANChecked {
            get { return this.Android_Enable_radioButton.Checked; }
            set { this.Android_Enable_radioButton.Checked = value; }
        }

        bool ISteadyLANSettingForm.WindowsSteadyLANChecked {
            get { return this.Windows_Enable_radioButton.Checked; }
            set { this.Windows_Enable_radioButton.Checked = value; }
        }

        bool ISteadyLANSettingForm.iOSSteadyLANEnabled {
            get { return this.iOS_Enable_radioButton.Enabled; }
            set { this.iOS_Enable_radioButton.Enabled = value; }
        }

        bool ISteadyLANSettingForm.AndroidSteadyLANEnabled {
            get { return this.Android_Enable_radioButton.Enabled; }
            set { this.Android_Enable_radioButton.Enabled = value; }
        }

        bool ISteadyLANSettingForm.WindowsSteadyLANEnabled {
            get { return this.Windows_Enable_radioButton.Enabled; }
            set { this.Windows_Enable_radioButton.Enabled = value; }
        }

        bool ISteadyLANSettingForm.SteadyLANDisableChecked {
            get { return this.Disable_radioButton.Checked; }
            set { this.Disable_radioButton.Checked = value; }
        }

        bool ISteadyLANSettingForm.ManualLinkVisited {
            set { this.manualLink.LinkVisited = value; }
        }

        bool ISteadyLANSettingForm.InvokeRequired_iOSEnableRadioButton {
            get { return this.iOS_Enable_radioButton.InvokeRequired; }
        }

        void ISteadyLANSettingForm.SubscribeSteadyLANSettingFormLoadedEvent(SteadyLANSettingFormLoadedEventHandler handler) {
            this.SteadyLANSettingFormLoadedEvent += handler;
        }

        void ISteadyLANSettingForm.SubscribeManualLinkClickedEvent(ManualLinkClickedEventHandler handler) {
            this.ManualLinkClickedEvent += handler;
        }

        void ISteadyLANSettingForm.Close() {
            this.Close();
        }

        void ISteadyLANSettingForm.Invoke(System.Delegate method) {
            this.Invoke(method);
        }

        string ISteadyLANSettingForm.CurrentConnectionName {
            set { this.CurrentConnectionName.Text = value; }
        }

        MivaDex.StarIO.PortInfo ISteadyLANSettingForm.CurrentPortInfo {
            get { return this.portInfo; }
        }

        string ISteadyLANSettingForm.CurrentModelName {
            get { return this.modelName; }
        }
        #endregion

        private void SelectUILanguage()
        {
            try
            {
                string UIKey = @"SOFTWARE\MivaDex\Star mPOP\PrinterUtility\LocalHandler";
                string Key = "PrimaryLanguageId";

                Microsoft.Win32.RegistryKey rsk = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(UIKey);
                string LanguageId = (string)rsk.GetValue(Key);
                rsk.Close();

                System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo(LanguageId, true);
                Properties.Resources.Culture = new System.Globalization.CultureInfo(LanguageId, true);
            }
            catch
            {
                // Use current culture.
            }
        }

        private void SteadyLANSettingForm_Load(object sender, System.EventArgs e)
        {
            this.SteadyLANSettingFormLoadedEvent.Invoke();
        }

        private void manualLink_LinkClicked(object sender, System.EventArgs e)
        {
            this.ManualLinkClickedEvent.Invoke();
        }

        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        void InitializeComponent() {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SteadyLANSettingForm));
            this.label1 = new System.Windows.Forms.Label();
            this.manualLink = new System.Windows.Forms.LinkLabel();
            this.CurrentConnection_title = new System.Windows.Forms.Label();
            this.CurrentConnectionName = new System.Windows.Forms.Label();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.Windows_Enable_radioButton = new System.Windows.Forms.RadioButton();
            this.Android_Enable_radioButton = new System.Windows.Forms.RadioButton();
            this.iOS_Enable_radioButton = new System.Windows.Forms.RadioButton();
            this.Disable_radioButton = new System.Windows.Forms.RadioButton();
            this.ReloadSetting_button = new System.Windows.Forms.Button();
            this.StoreSetting_button = new System.Windows.Forms.Button();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // manualLink
            // 
            resources.ApplyResources(this.manualLink, "manualLink");
            this.manualLink.Name = "manualLink";
            this.manualLink.TabStop = true;
            this.manualLink.Click += new System.EventHandler(this.manualLink_LinkClicked);
            // 
            // CurrentConnection_title
            // 
            resources.ApplyResources(this.CurrentConnection_title, "CurrentConnection_title");
            this.CurrentConnection_title.Name = "CurrentConnection_title";
            // 
            // CurrentConnectionName
            // 
            resources.ApplyResources(this.CurrentConnectionName, "CurrentConnectionName");
            this.CurrentConnectionName.Name = "CurrentConnectionName";
            // 
            // groupBox1
            // 
            resources.ApplyResources(this.groupBox1, "groupBox1");
            this.groupBox1.Controls.Add(this.Windows_Enable_radioButton);
            this.groupBox1.Controls.Add(this.Android_Enable_radioButton);
            this.groupBox1.Controls.Add(this.iOS_Enable_radioButton);
            this.groupBox1.Controls.Add(this.Disable_radioButton);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.TabStop = false;
            // 
            // Windows_Enable_radioButton
            // 
            resources.ApplyResources(this.Windows_Enable_radioButton, "Windows_Enable_radioButton");
            this.Windows_Enable_radioButton.Name = "Windows_Enable_radioButton";
            this.Windows_Enable_radioButton.TabStop = true;
            this.Windows_Enable_radioButton.UseVisualStyleBackColor = true;
            // 
            // Android_Enable_radioButton
            // 
            resources.ApplyResources(this.Android_Enable_radioButton, "Android_Enable_radioButton");
            this.Android_Enable_radioButton.Name = "Android_Enable_radioButton";
            this.Android_Enable_radioButton.TabStop = true;
            this.Android_Enable_radioButton.UseVisualStyleBackColor = true;
            // 
            // iOS_Enable_radioButton
            // 
            resources.ApplyResources(this.iOS_Enable_radioButton, "iOS_Enable_radioButton");
            this.iOS_Enable_radioButton.Name = "iOS_Enable_radioButton";
            this.iOS_Enable_radioButton.TabStop = true;
            this.iOS_Enable_radioButton.UseVisualStyleBackColor = true;
            // 
            // Disable_radioButton
            // 
            resources.ApplyResources(this.Disable_radioButton, "Disable_radioButton");
            this.Disable_radioButton.Name = "Disable_radioButton";
            this.Disable_radioButton.TabStop = true;
            this.Disable_radioButton.UseVisualStyleBackColor = true;
            // 
            // ReloadSetting_button
            // 
            resources.ApplyResources(this.ReloadSetting_button, "ReloadSetting_button");
            this.ReloadSetting_button.Name = "ReloadSetting_button";
            this.ReloadSetting_button.UseVisualStyleBackColor = true;
            this.ReloadSetting_button.Click += new System.EventHandler(this.ReloadSetting_button_Click);
            // 
            // StoreSetting_button
            // 
            resources.ApplyResources(this.StoreSetting_button, "StoreSetting_button");
            this.StoreSetting_button.Name = "StoreSetting_button";
            this.StoreSetting_button.UseVisualStyleBackColor = true;
            this.StoreSetting_button.Click += new System.EventHandler(this.StoreSetting_button_Click);
            // 
            // SteadyLANSettingForm
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.StoreSetting_button);
            this.Controls.Add(this.ReloadSetting_button);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.CurrentConnectionName);
            this.Controls.Add(this.CurrentConnection_title);
            this.Controls.Add(this.manualLink);
            this.Controls.Add(this.label1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Name = "SteadyLANSettingForm";
            this.Load += new System.EventHandler(this.SteadyLANSettingForm_Load);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
    }
}
