namespace SteadyLANSettingUtility {
    partial class PrinterDiscoveryForm {
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Label label_SelectedPrinter;
        private System.Windows.Forms.Button button_Reload;
        private System.Windows.Forms.Button button_SettingSteadyLAN;
        private System.Windows.Forms.ListView listView_DiscoveredPrinters;

        private event PrinterDiscoveryFormShownEventHandler PrinterDiscoveryFormShownEvent;
        private event SteadyLANSettingButtonClickedEventHandler SteadyLANSettingButtonClickedEvent;
        private event ReloadButtonClickedEventHandler ReloadButtonClickedEvent;
        private event SelectedIndexChangedEventHandler SelectedIndexChangedEvent;

        public PrinterDiscoveryForm()
        {
            SelectUILanguage();
            InitializeComponent();

            // ----------Add Items----------

            // listView_DiscoveredPrinters
            this.listView_DiscoveredPrinters.View = System.Windows.Forms.View.Details;
            this.listView_DiscoveredPrinters.Columns.Add(Properties.Resources.Discovery_PortName_Title);
            this.listView_DiscoveredPrinters.Columns.Add(Properties.Resources.Discovery_ModelName_Title);
            this.listView_DiscoveredPrinters.Columns[0].Width = 350;
            this.listView_DiscoveredPrinters.Columns[1].Width = 200;
        }

        void IPrinterDiscoveryForm.SubscribePrinterDiscoveryFormShownEvent(PrinterDiscoveryFormShownEventHandler handler)
        {
            this.PrinterDiscoveryFormShownEvent += handler;
        }

        void IPrinterDiscoveryForm.SubscribeSteadyLANSettingButtonClickedEvent(SteadyLANSettingButtonClickedEventHandler handler)
        {
            this.SteadyLANSettingButtonClickedEvent += handler;
        }

        void IPrinterDiscoveryForm.SubscribeReloadButtonClickedEvent(ReloadButtonClickedEventHandler handler)
        {
            this.ReloadButtonClickedEvent += handler;
        }

        void IPrinterDiscoveryForm.SubscribeSelectedIndexChangedEvent(SelectedIndexChangedEventHandler handler)
        {
            this.SelectedIndexChangedEvent += handler;
        }

        public void AddDiscoverdPrinter(MivaDex.StarIO.PortInfo printer, string modelName)
        {
            string myDisplayItem = "";
            if (!printer.MacAddress.Equals(""))
            {
                myDisplayItem = printer.PortName + " (" + printer.MacAddress + ")";
            }
            else if (!printer.USBSerialNumber.Equals(""))
            {
                myDisplayItem = printer.PortName + " (" + printer.USBSerialNumber + ")";
            }
            else
            {
                myDisplayItem = printer.PortName;
            }
            System.Windows.Forms.ListViewItem item = this.listView_DiscoveredPrinters.Items.Add(myDisplayItem);
            item.SubItems.Add(modelName);

            if (modelName.Equals("Star MCP30") || modelName.Equals("Unknown"))
            {
                item.BackColor = System.Drawing.Color.Gray;
            }
        }

        System.Windows.Forms.ListViewItem IPrinterDiscoveryForm.ListView_FocusedItem
        {
            get { return listView_DiscoveredPrinters.FocusedItem; }
            set { listView_DiscoveredPrinters.FocusedItem = value; }
        }

        int IPrinterDiscoveryForm.ListView_FocusedItem_Index
        {
            get
            {
                if (listView_DiscoveredPrinters.SelectedItems.Count != 0)
                {
                    return listView_DiscoveredPrinters.SelectedItems[0].Index;
                }
                else
                {
                    return -1;
                }
            }
        }

        bool IPrinterDiscoveryForm.SteadyLANSettingButton_Enabled
        {
            get { return button_SettingSteadyLAN.Enabled; }
            set { button_SettingSteadyLAN.Enabled = value; }
        }

        string IPrinterDiscoveryForm.Label_SelectedPrinterModel
        {
            set { label_SelectedPrinter.Text = value; }
        }

        private void button_Reload_Click(object sender, System.EventArgs e)
        {
            this.ReloadButtonClickedEvent.Invoke();
        }

        private void button_SettingSteadyLAN_Click(object sender, System.EventArgs e)
        {
            this.SteadyLANSettingButtonClickedEvent.Invoke();
        }

        private void button_Cancel_Click(object sender, System.EventArgs e)
        {
            this.Close();
        }

        private void listView_DiscoveredPrinters_ItemSelectionChanged(object sender, System.Windows.Forms.ListViewItemSelectionChangedEventArgs e)
        {
            this.SelectedIndexChangedEvent.Invoke();
        }

        void IPrinterDiscoveryForm.ClearListViewItems()
        {
            this.listView_DiscoveredPrinters.Items.Clear();
        }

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

        private void PrinterDiscoveryForm_Shown(object sender, System.EventArgs e)
        {
            this.PrinterDiscoveryFormShownEvent.Invoke();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PrinterDiscoveryForm));
            this.label_SelectedPrinter = new System.Windows.Forms.Label();
            this.button_Reload = new System.Windows.Forms.Button();
            this.button_SettingSteadyLAN = new System.Windows.Forms.Button();
            this.listView_DiscoveredPrinters = new System.Windows.Forms.ListView();
            this.SuspendLayout();
            // 
            // label_SelectedPrinter
            // 
            resources.ApplyResources(this.label_SelectedPrinter, "label_SelectedPrinter");
            this.label_SelectedPrinter.Name = "label_SelectedPrinter";
            // 
            // button_Reload
            // 
            resources.ApplyResources(this.button_Reload, "button_Reload");
            this.button_Reload.Name = "button_Reload";
            this.button_Reload.UseVisualStyleBackColor = true;
            this.button_Reload.Click += new System.EventHandler(this.button_Reload_Click);
            // 
            // button_SettingSteadyLAN
            // 
            resources.ApplyResources(this.button_SettingSteadyLAN, "button_SettingSteadyLAN");
            this.button_SettingSteadyLAN.Name = "button_SettingSteadyLAN";
            this.button_SettingSteadyLAN.UseVisualStyleBackColor = true;
            this.button_SettingSteadyLAN.Click += new System.EventHandler(this.button_SettingSteadyLAN_Click);
            // 
            // listView_DiscoveredPrinters
            // 
            this.listView_DiscoveredPrinters.FullRowSelect = true;
            this.listView_DiscoveredPrinters.HideSelection = false;
            resources.ApplyResources(this.listView_DiscoveredPrinters, "listView_DiscoveredPrinters");
            this.listView_DiscoveredPrinters.Name = "listView_DiscoveredPrinters";
            this.listView_DiscoveredPrinters.UseCompatibleStateImageBehavior = false;
            this.listView_DiscoveredPrinters.ItemSelectionChanged += new System.Windows.Forms.ListViewItemSelectionChangedEventHandler(this.listView_DiscoveredPrinters_ItemSelectionChanged);
            // 
            // PrinterDiscoveryForm
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.listView_DiscoveredPrinters);
            this.Controls.Add(this.button_SettingSteadyLAN);
            this.Controls.Add(this.button_Reload);
            this.Controls.Add(this.label_SelectedPrinter);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Name = "PrinterDiscoveryForm";
            this.Shown += new System.EventHandler(this.PrinterDiscoveryForm_Shown);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
