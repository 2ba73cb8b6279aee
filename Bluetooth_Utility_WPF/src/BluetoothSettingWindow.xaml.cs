/*
 * Reads the Bluetooth settings of the printer on TargetPortInfo, shows them in editable controls
 * and writes edits back. A caller sets TargetPortInfo and calls StartLoadingBluetoothSettings. A
 * firmware query and a StarBluetoothManager load then run inside a modal progress dialog, and the
 * resulting manager is kept in CurrentResult as the one holder of loaded and edited values. Each
 * control is filled or disabled by the capability the manager reports, and SetResult keeps the
 * change handlers idle until then. Edits recompute Apply, which snapshots the manager, copies the
 * inputs in, reopens the port and restores the snapshot on failure.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace Bluetooth_Utility_WPF
{
    /// <summary>
    /// BluetoothSettingWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class BluetoothSettingWindow : Window
    {
        /// <summary>
        /// Raised with a null sender and null args from the menu handlers, OnExit and OnBack. The
        /// window never calls Close or Hide itself, so what follows is left to subscribers.
        /// </summary>
        public event EventHandler ExitEvent;
        /// <summary>
        /// Raised when a load ends without usable settings: either the model is not supported, or
        /// the user declines to retry after a failed load.
        /// </summary>
        public event EventHandler BackEvent;
        /// <summary>
        /// Raised by the port-setting menu item with no data attached; the loaded settings are not
        /// touched.
        /// </summary>
        public event EventHandler SelectPortSettingEvent;
        /// <summary>
        /// Raised by the version menu item, whose header text is built by
        /// CreateMenuItemVersionDescription.
        /// </summary>
        public event EventHandler SelectVersionEvent;

        /// <summary>
        /// Must be set before StartLoadingBluetoothSettings, which does nothing while it is null.
        /// Its PortName is used unchanged for communication and with the Bluetooth prefix cut off
        /// for display. A null or empty MacAddress just blanks the MAC line.
        /// </summary>
        public MivaDex.StarIO.PortInfo TargetPortInfo { get; set; }

        /// <summary>
        /// Chooses which pair of manager properties backs the single New Pairing Permission radio
        /// pair. GetNewPairingPermissionType picks it from the model name, and both
        /// ShowBlueoothSettings and IsSettingChanged switch on it.
        /// </summary>
        private enum NewPairingPermissionType
        {
            PairingPermission = 0,
            DiscoveryPermission,
        }

        /// <summary>
        /// Outcome of one load. A null BluetoothManager marks failure, and FirmwareInformation is
        /// read only when a manager is present.
        /// </summary>
        private struct LoadBluetoothSettingResult
        {
            public Dictionary<string, string> FirmwareInformation { get; private set; }
            public MivaDex.StarIO.StarBluetoothManager BluetoothManager { get; private set; }
            public CheckFirmwareInformationResult CheckFirmwareInformationResult { get; private set; }

            /// <summary>
            /// Chaining to this() zero-initializes the struct, so the auto-properties can be
            /// assigned here under the struct definite-assignment rules.
            /// </summary>
            public LoadBluetoothSettingResult(Dictionary<string, string> firmwareInformation,
                MivaDex.StarIO.StarBluetoothManager bluetoothManager,
                CheckFirmwareInformationResult checkFirmwareInformationResult) : this()
            {
                FirmwareInformation = firmwareInformation;
                BluetoothManager = bluetoothManager;
                CheckFirmwareInformationResult = checkFirmwareInformationResult;
            }
        }

        /// <summary>
        /// Snapshot of the manager taken just before Apply copies the inputs in. After a failed
        /// apply, SetSettingsToBluetoothManager writes its values back so the manager again holds
        /// what the printer reported. The capability members are copied but only the value members
        /// are restored.
        /// </summary>
        private struct BluetoothSettings
        {
            public MivaDex.StarIO.StarBluetoothManager.StarBluetoothSettingCapability BluetoothDeviceNameCapability { get; private set; }         // Bluetooth デバイス名 対応状況
            public MivaDex.StarIO.StarBluetoothManager.StarBluetoothSettingCapability iOSPortNameCapability { get; private set; }               // iOS ポート名称 対応状況
            public MivaDex.StarIO.StarBluetoothManager.StarBluetoothSettingCapability SecurityTypeCapability { get; private set; }               // Security Mode 対応状況
            public MivaDex.StarIO.StarBluetoothManager.StarBluetoothSettingCapability AutoConnectCapability { get; private set; }                // Auto Connection 対応状況
            public MivaDex.StarIO.StarBluetoothManager.StarBluetoothSettingCapability PairingPermissionCapability { get; private set; }         // New Pairing Permission 対応状況
            public MivaDex.StarIO.StarBluetoothManager.StarBluetoothSettingCapability DiscoveryPermissionCapability { get; private set; }       // New Discovery Permission 対応状況
            public string BluetoothDeviceName { get; private set; }                                                                                   // Bluetooth デバイス名 現在の設定値
            public string iOSPortName { get; private set; }                                                                                           // iOS ポート名称 現在の設定値
            public MivaDex.StarIO.StarBluetoothManager.StarBluetoothSecurity SecurityType { get; private set; }                                 // Security Mode 現在の設定値
            public bool AutoConnect { get; private set; }                                                                                             // Auto Connection 現在の設定値
            public string PinCode { get; private set; }                                                                                               // PIN code 現在の設定値
            public bool PairingPermission { get; private set; }                                                                                       // New Pairing Permission 現在の設定値
            public bool DiscoveryPermission { get; private set; }                                                                                     // New Discovery Permission 現在の設定値

            /// <summary>
            /// Copies at the moment of the call. The restored members are strings, bools and the
            /// security value, so later assignments to the manager do not alter the copy.
            /// </summary>
            public BluetoothSettings(MivaDex.StarIO.StarBluetoothManager source) : this()
            {
                BluetoothDeviceNameCapability = source.BluetoothDeviceNameCapability;
                iOSPortNameCapability = source.iOSPortNameCapability;
                SecurityTypeCapability = source.SecurityTypeCapability;
                AutoConnectCapability = source.AutoConnectCapability;
                PairingPermissionCapability = source.PairingPermissionCapability;
                DiscoveryPermissionCapability = source.DiscoveryPermissionCapability;
                BluetoothDeviceName = source.BluetoothDeviceName;
                iOSPortName = source.iOSPortName;
                SecurityType = source.SecurityType;
                AutoConnect = source.AutoConnect;
                PinCode = source.PinCode;
                PairingPermission = source.PairingPermission;
                DiscoveryPermission = source.DiscoveryPermission;
            }
        }

        /// <summary>
        /// Last load result. After a successful load, its manager is the object the controls are
        /// compared with, edited through and applied from. It starts as a placeholder with no
        /// manager.
        /// </summary>
        private LoadBluetoothSettingResult CurrentResult { get; set; }

        /// <summary>
        /// Gate for every change handler and for Apply. It is false during construction and while a
        /// load refreshes the controls. It becomes true only after ShowBlueoothSettings has filled
        /// them from a manager that loaded, so handlers that pass the gate find
        /// CurrentResult.BluetoothManager set.
        /// </summary>
        private bool SetResult { get; set; }

        #region 初期化

        public BluetoothSettingWindow()
        {
            // InitializeComponent creates the named controls, so it has to run before any of the
            // calls below touch them.
            InitializeComponent();

            this.Title = Util.GetApplicationTitle();
            CreateMenu();
            // The device and iOS name filters are the same for every model, unlike the PIN filter,
            // which waits for the model name from the load.
            SetDeviceNameAndiOSPortNameFilter();
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            TargetPortInfo = null;
            // Placeholder with no manager and an Unknown firmware result until the first load
            // replaces it.
            CurrentResult = new LoadBluetoothSettingResult(null, null, CheckFirmwareInformationResult.Unknown);
            SetResult = false;
            // The rejection handlers are attached once per window instance, here in the
            // constructor.
            SetInputRegectedEvent();
        }

        /// <summary>
        /// Wires the InputRejectedEvent of the three text boxes in code. Each handler only shows an
        /// error dialog.
        /// </summary>
        private void SetInputRegectedEvent()
        {
            DeviceNameTextBlock.InputRejectedEvent += new EventHandler<InputRejectedEventArgs>(DeviceNameTextBlock_InputRejectedEvent);
            iOSPortNameTextBlock.InputRejectedEvent += new EventHandler<InputRejectedEventArgs>(iOSPortNameTextBlock_InputRejectedEvent);
            PinCodeTextBlock.InputRejectedEvent += new EventHandler<InputRejectedEventArgs>(PinCodeTextBlock_InputRejectedEvent);
        }

        #endregion

        #region 機能

        #region 終了

        /// <summary>
        /// Shared by the Exit menu item and Window_Closing, so both paths reach the same
        /// subscribers.
        /// </summary>
        private void OnExit()
        {
            if (ExitEvent != null)
            {
                ExitEvent(null, null);
            }
        }

        #endregion

        #region 戻る

        /// <summary>
        /// Called only from the load failure paths in OnLoadBluetoothSettings.
        /// </summary>
        private void OnBack()
        {
            if (BackEvent != null)
            {
                BackEvent(null, null);
            }
        }

        #endregion

        #region メニュー作成

        private void CreateMenu()
        {
            VersionMenuItem.Header = CreateMenuItemVersionDescription();
        }

        /// <summary>
        /// Only the exact culture name ja-JP gets the Japanese text. Any other UI culture gets the
        /// English form, "About " plus the application title plus " (A)".
        /// </summary>
        private string CreateMenuItemVersionDescription()
        {
            string title;
            if (CultureInfo.CurrentUICulture.Name.Equals("ja-JP"))
            {
                title = "バージョン情報(A)";
            }
            else
            {
                title = "About " + Util.GetApplicationTitle() + " (A)";
            }

            return title;
        }

        #endregion

        #region Bluetooth設定取得開始

        /// <summary>
        /// Public entry point once TargetPortInfo is set. It shows the port and MAC, then loads
        /// synchronously behind the progress dialog. Each call resets the controls first, so
        /// calling it again reloads.
        /// </summary>
        public void StartLoadingBluetoothSettings()
        {
            if (TargetPortInfo == null)
            {
                return;
            }
            ShowTargetPortInfo();
            LoadBluetoothSettingsWithProgressBar();
        }

        private void ShowTargetPortInfo()
        {
            // TargetPortInfo.PortName is assumed to begin with the "BT:" prefix; the prefix length
            // is cut blindly, so "BT:COM5" shows "COM5", and a shorter name would throw.
            string portName = TargetPortInfo.PortName.Substring(Constants.BLUETOOTH_PORT_NAME_PREFIX.Length);
            // Labels come from application resources looked up by key at run time, so their text
            // follows the resource dictionary the application loaded.
            TargetComPortTextBlock.Text = (string)Application.Current.FindResource("ConnectedMessage") + " : " + portName;
            // Both null and empty MAC addresses blank the line, so text from an earlier target
            // does not remain.
            if (TargetPortInfo.MacAddress != null && !TargetPortInfo.MacAddress.Equals(""))
            {
                TargetMacAddressTextBlock.Text = (string)Application.Current.FindResource("MacAddressMessage") + " : " + TargetPortInfo.MacAddress;
            }
            else
            {
                TargetMacAddressTextBlock.Text = "";
            }
        }

        #endregion

        #region Bluetooth設定取得

        /// <summary>
        /// Resets only what the load does not overwrite: the two opt-in checkboxes, their text
        /// boxes, the PIN text and the Apply button. Device name, radio buttons and security mode
        /// are refilled by ShowBlueoothSettings when their capability is Available.
        /// </summary>
        private void InitializeComponentsState()
        {
            ChangeiOSPortNameCheckBox.IsChecked = false;
            iOSPortNameTextBlock.IsEnabled = false;

            ChangePinCodeCheckBox.IsChecked = false;
            PinCodeTextBlock.Text = "";
            PinCodeTextBlock.IsEnabled = false;

            ApplyButton.IsEnabled = false;
            SetResult = false;
        }

        private void LoadBluetoothSettingsWithProgressBar()
        {
            // Resetting first clears SetResult, so the control changes made while showing the
            // loaded values do not fire change checks or warning dialogs.
            InitializeComponentsState();
            // The local needs a value up front because the compiler does not treat the assignment
            // inside the lambda as definite.
            LoadBluetoothSettingResult result = new LoadBluetoothSettingResult(null, null, CheckFirmwareInformationResult.Unknown);
            // The load runs inside the modal progress dialog, so ShowDialog returns only after the
            // work lambda has assigned result; CurrentResult is set afterwards so handlers never
            // see a half-loaded state.
            ProgressBarWindow communicationProgress = new ProgressBarWindow(this, (string)Application.Current.FindResource("CommunicatingMessage"), () => {
                result = LoadBluetoothSettings();
            });
            communicationProgress.ShowDialog();
            // CurrentResult must be stored before OnLoadBluetoothSettings, because the change
            // checks and the apply path read the manager from it.
            CurrentResult = result;
            OnLoadBluetoothSettings(result);
        }

        /// <summary>
        /// Runs in the progress dialog's work delegate and touches no controls. It returns the
        /// firmware result as received, and a manager only when the firmware check and the settings
        /// load both succeed.
        /// </summary>
        private LoadBluetoothSettingResult LoadBluetoothSettings()
        {
            // (1) ファームウェア情報取得
            string portName = TargetPortInfo.PortName;
            // The same settings string and a 30 × 1000 = 30,000 ms (30 s) timeout are passed to
            // both the firmware query and the manager.
            string portSettings = "";
            const int timeOutMilliseconds = 30 * 1000;
            Dictionary<string, string> firmwareInformation = null;
            // firmwareInformation is carried into the result even on failure, but later code reads
            // it only when a manager is present.
            CheckFirmwareInformationResult ret = Communication.CheckFirmwareInformation(portName, portSettings, timeOutMilliseconds, out firmwareInformation);
            if (ret != CheckFirmwareInformationResult.OK)
            {
                // Early return with no manager. OnLoadBluetoothSettings turns NotSupport into a
                // back navigation and every other non-OK result into the retry prompt.
                return new LoadBluetoothSettingResult(firmwareInformation, null, ret);
            }

            // (2) Bluetooth設定取得
            MivaDex.StarIO.StarBluetoothManager.StarDeviceType deviceType = GetStarDeviceType(firmwareInformation);
            MivaDex.StarIO.StarBluetoothManager bluetoothManager = null;
            // Read by the finally block to decide whether the manager is kept or dropped.
            bool opened = false;
            try
            {
                // The device type comes from GetStarDeviceType: mcPrint for that model family,
                // Unknown for every other model.
                bluetoothManager = new MivaDex.StarIO.StarBluetoothManager(portName, portSettings, timeOutMilliseconds, deviceType);
                bluetoothManager.Open();
                // LoadSetting fills the capability and value properties that ShowBlueoothSettings,
                // IsSettingChanged and BluetoothSettings read later.
                bluetoothManager.LoadSetting();
                // opened is set only after LoadSetting succeeds; an Open that works but a
                // LoadSetting that throws still leaves opened false and discards the manager.
                opened = true;
            }
            catch (MivaDex.StarIO.PortException)
            {
            }
            finally
            {
                // The manager is null here only when its construction did not complete.
                if (bluetoothManager != null)
                {
                    // The port is closed again even on success; the manager is kept only as a
                    // holder of the loaded values, and apply reopens it.
                    if (bluetoothManager.IsOpened)
                    {
                        bluetoothManager.Close();
                    }
                    if (opened == false)
                    {
                        // A null manager is the failure signal OnLoadBluetoothSettings tests for,
                        // alongside the firmware result.
                        bluetoothManager = null;
                    }
                }
            }

            // ret is OK at this point, so a null manager here means the settings load itself
            // failed.
            return new LoadBluetoothSettingResult(firmwareInformation, bluetoothManager, ret);
        }

        /// <summary>
        /// Runs on the UI thread after the dialog closes. NotSupport is tested before the
        /// null-manager check because that case also arrives without a manager and must go back
        /// rather than offer a retry.
        /// </summary>
        private void OnLoadBluetoothSettings(LoadBluetoothSettingResult result)
        {
            // ファームウェア情報取得の失敗/成功のチェック
            if (result.CheckFirmwareInformationResult == CheckFirmwareInformationResult.NotSupport)
            {
                MessageBox.Show((string)Application.Current.FindResource("NotSupportModelMessage"), (string)Application.Current.FindResource("ErrorTitle"), MessageBoxButton.OK, MessageBoxImage.Error);
                OnBack();
                return;
            }
            // Covers CommunicationError and any other non-OK firmware result, all of which arrive
            // without a manager. It also covers an OK firmware check followed by a failed settings
            // load.
            if ((result.CheckFirmwareInformationResult == CheckFirmwareInformationResult.CommunicationError) ||
                (result.BluetoothManager == null))
            {
                // Yes reloads recursively through a new progress dialog; each refusal to stop adds
                // one call level.
                if (MessageBox.Show((string)Application.Current.FindResource("CommunicationFailedMessage") + "\n" + (string)Application.Current.FindResource("RetryMessage"),
                                    (string)Application.Current.FindResource("ErrorTitle"),
                                    MessageBoxButton.YesNo,
                                    MessageBoxImage.Error) == MessageBoxResult.Yes)
                {
                    LoadBluetoothSettingsWithProgressBar();
                    return;
                }
                OnBack();
                return;
            }

            // 機種名とファームウェアのバージョン情報を画面に表示
            string modelName = result.FirmwareInformation[Constants.FIRMWARE_INFORMATION_MODEL_NAME_KEY];
            // Both keys are read only after the checks above have passed, which means the firmware
            // query returned OK.
            string firmware = result.FirmwareInformation[Constants.FIRMWARE_INFORMATION_FIRMWARE_VERSION_KEY];
            // No separator is inserted, so model "X" and firmware "1.0" show as "XVer1.0".
            ModuleInformationTextBlock.Text = modelName + "Ver" + firmware;

            // PIN コードの入力制限は機種で決まる
            SetPinCodeFilter(result.FirmwareInformation);

            // New Pairing Permission ／ New Discovery Permission の取得
            NewPairingPermissionType newPairingPermissionType = GetNewPairingPermissionType(result.FirmwareInformation);

            // Bluetooth設定情報の表示
            ShowBlueoothSettings(result.BluetoothManager, newPairingPermissionType, modelName);
        }

        /// <summary>
        /// Fills each control from the loaded manager, or disables it when the manager reports the
        /// setting as not Available. A disabled control keeps whatever value it already had.
        /// modelName is passed in only for the POP10 test.
        /// </summary>
        private void ShowBlueoothSettings(MivaDex.StarIO.StarBluetoothManager bluetoothManager, NewPairingPermissionType newPairingPermissionType, string modelName)
        {
            // On POP10 models security mode and PIN code stay disabled even when the manager
            // reports them Available.
            bool disableDeviceTypePop10 = false;
            if (modelName.StartsWith(Constants.MODEL_NAME_PREFIX_POP10))
            {
                disableDeviceTypePop10 = true;
            }

            // Bluetooth デバイス名
            if (bluetoothManager.BluetoothDeviceNameCapability == MivaDex.StarIO.StarBluetoothManager.StarBluetoothSettingCapability.Available)
            {
                // Setting Text fires DeviceNameTextBlock_TextChanged, which returns at once
                // because SetResult is still false.
                DeviceNameTextBlock.Text = bluetoothManager.BluetoothDeviceName;
            }
            else
            {
                DeviceNameTextBlock.IsEnabled = false;
            }

            // iOS ポート名称
            if (bluetoothManager.iOSPortNameCapability == MivaDex.StarIO.StarBluetoothManager.StarBluetoothSettingCapability.Available)
            {
                iOSPortNameTextBlock.Text = bluetoothManager.iOSPortName;
            }
            else
            {
                iOSPortNameTextBlock.IsEnabled = false;
            }

            // Auto Connection
            if (bluetoothManager.AutoConnectCapability == MivaDex.StarIO.StarBluetoothManager.StarBluetoothSettingCapability.Available)
            {
                // Both buttons are set explicitly so that exactly one is checked, matching the
                // loaded value.
                AutoConnectionRagioButtonOn.IsChecked = bluetoothManager.AutoConnect;
                AutoConnectionRagioButtonOff.IsChecked = !bluetoothManager.AutoConnect;
            }
            else
            {
                AutoConnectionRagioButtonOn.IsEnabled = false;
                AutoConnectionRagioButtonOff.IsEnabled = false;
            }

            // Security Mode
            if ((bluetoothManager.SecurityTypeCapability == MivaDex.StarIO.StarBluetoothManager.StarBluetoothSettingCapability.Available)
                && !disableDeviceTypePop10)
            {
                // Maps the loaded security to the ComboBox order: Disable, PIN code, SSP. Any
                // other value falls back to index 0 and shows as Disable.
                switch (bluetoothManager.SecurityType)
                {
                    case MivaDex.StarIO.StarBluetoothManager.StarBluetoothSecurity.Disable:
                        SecurityModeComboBox.SelectedIndex = 0;
                        break;
                    case MivaDex.StarIO.StarBluetoothManager.StarBluetoothSecurity.PinCode:
                        SecurityModeComboBox.SelectedIndex = 1;
                        break;
                    case MivaDex.StarIO.StarBluetoothManager.StarBluetoothSecurity.Ssp:
                        SecurityModeComboBox.SelectedIndex = 2;
                        break;
                    default:
                        SecurityModeComboBox.SelectedIndex = 0;
                        break;
                }
            }
            else
            {
                SecurityModeComboBox.IsEnabled = false;
            }

            // PIN code
            if ((bluetoothManager.PinCodeCapability == MivaDex.StarIO.StarBluetoothManager.StarBluetoothSettingCapability.Available)
                && !disableDeviceTypePop10)
            {
                // Only the checkbox is enabled here. The PIN text box stays disabled from
                // InitializeComponentsState until the user checks the box.
                ChangePinCodeCheckBox.IsEnabled = true;
            }
            else
            {
                ChangePinCodeCheckBox.IsEnabled = false;
            }

            // New Pairing Permission ／ New Discovery Permission
            MivaDex.StarIO.StarBluetoothManager.StarBluetoothSettingCapability newPairingPermissionCapability = MivaDex.StarIO.StarBluetoothManager.StarBluetoothSettingCapability.NotAvailable;
            bool newPairingPermission = false;
            // IsSettingChanged repeats this same switch, so the Apply comparison uses the pair
            // shown here.
            switch (newPairingPermissionType)
            {
                case NewPairingPermissionType.DiscoveryPermission:
                    newPairingPermissionCapability = bluetoothManager.DiscoveryPermissionCapability;
                    newPairingPermission = bluetoothManager.DiscoveryPermission;
                    break;
                default:
                    newPairingPermissionCapability = bluetoothManager.PairingPermissionCapability;
                    newPairingPermission = bluetoothManager.PairingPermission;
                    break;
            }
            // When the chosen property is not Available, both radios are disabled and their
            // checked state is left as it was.
            if (newPairingPermissionCapability == MivaDex.StarIO.StarBluetoothManager.StarBluetoothSettingCapability.Available)
            {
                NewParingPermissionRagioButtonOn.IsChecked = newPairingPermission;
                NewParingPermissionRagioButtonOff.IsChecked = !newPairingPermission;
            }
            else
            {
                NewParingPermissionRagioButtonOn.IsEnabled = false;
                NewParingPermissionRagioButtonOff.IsEnabled = false;
            }

            // SetResult turns on the event handlers only after every control has its loaded value,
            // so the setup itself never triggers warnings.
            SetResult = true;
        }

        /// <summary>
        /// Checks run in order, so a name matching both prefixes ends as Unknown from the later
        /// POP10 check; any other model is also Unknown.
        /// </summary>
        private MivaDex.StarIO.StarBluetoothManager.StarDeviceType GetStarDeviceType(Dictionary<string, string> firmwareInformation)
        {
            MivaDex.StarIO.StarBluetoothManager.StarDeviceType deviceType = MivaDex.StarIO.StarBluetoothManager.StarDeviceType.Unknown;

            string modelName = firmwareInformation[Constants.FIRMWARE_INFORMATION_MODEL_NAME_KEY];

            if (modelName.StartsWith(Constants.MODEL_NAME_PREFIX_MCPRINT))
            {
                deviceType = MivaDex.StarIO.StarBluetoothManager.StarDeviceType.mcPrint;
            }
            if (modelName.StartsWith(Constants.MODEL_NAME_PREFIX_POP10))
            {
                deviceType = MivaDex.StarIO.StarBluetoothManager.StarDeviceType.Unknown;
            }

            return deviceType;
        }

        /// <summary>
        /// Same ordering as GetStarDeviceType: the POP10 check runs last and wins.
        /// </summary>
        private NewPairingPermissionType GetNewPairingPermissionType(Dictionary<string, string> firmwareInformation)
        {
            NewPairingPermissionType newPairingPermissionType = NewPairingPermissionType.PairingPermission;

            string modelName = firmwareInformation[Constants.FIRMWARE_INFORMATION_MODEL_NAME_KEY];
            if (modelName.StartsWith(Constants.MODEL_NAME_PREFIX_MCPRINT))
            {
                // 「New Discovery Permission」を使用する
                // ただし、見た目上の表示は「New Pairing Permission」のままとする
                newPairingPermissionType = NewPairingPermissionType.DiscoveryPermission;
            }
            if (modelName.StartsWith(Constants.MODEL_NAME_PREFIX_POP10))
            {
                // 「New Pairing Permission」を使用する
                newPairingPermissionType = NewPairingPermissionType.PairingPermission;
            }

            return newPairingPermissionType;
        }

        /// <summary>
        /// The indexes mirror the order of the three ComboBox items in the XAML; reordering the
        /// items needs this switch and the one in ShowBlueoothSettings changed too.
        /// </summary>
        private MivaDex.StarIO.StarBluetoothManager.StarBluetoothSecurity GetSelectedSecurityMode()
        {
            MivaDex.StarIO.StarBluetoothManager.StarBluetoothSecurity securityMode = MivaDex.StarIO.StarBluetoothManager.StarBluetoothSecurity.Disable;

            // SelectedIndex is -1 when nothing is selected, which the default case turns into
            // Disable.
            switch (SecurityModeComboBox.SelectedIndex)
            {
                case 0:
                    securityMode = MivaDex.StarIO.StarBluetoothManager.StarBluetoothSecurity.Disable;
                    break;
                case 1:
                    securityMode = MivaDex.StarIO.StarBluetoothManager.StarBluetoothSecurity.PinCode;
                    break;
                case 2:
                    securityMode = MivaDex.StarIO.StarBluetoothManager.StarBluetoothSecurity.Ssp;
                    break;
                default:
                    securityMode = MivaDex.StarIO.StarBluetoothManager.StarBluetoothSecurity.Disable;
                    break;
            }

            return securityMode;
        }

        /// <summary>
        /// Only the On button is read; the Off button is never consulted.
        /// </summary>
        private bool GetSelectedAutoConnection()
        {
            bool autoConnection = false;

            // IsChecked is nullable; .Value throws if a radio button was never set, which happens
            // when the capability was NotAvailable and the button was left unset.
            if (AutoConnectionRagioButtonOn.IsChecked.Value)
            {
                autoConnection = true;
            }

            return autoConnection;
        }

        /// <summary>
        /// The result feeds both PairingPermission and DiscoveryPermission in
        /// SetInputSettingsToBluetoothManager, whichever is Available.
        /// </summary>
        private bool GetSelectedNewPairingPermission()
        {
            bool newPairingPermission = false;

            if (NewParingPermissionRagioButtonOn.IsChecked.Value)
            {
                newPairingPermission = true;
            }

            return newPairingPermission;
        }

        #endregion

        #region 入力チェック

        /// <summary>
        /// Called once from the constructor, so the same character rule and length apply to every
        /// model.
        /// </summary>
        private void SetDeviceNameAndiOSPortNameFilter()
        {
            // Bluetoothデバイス名、iOSポート名称の入力文字チェックは同じ条件
            string filter = "^[0-9a-zA-Z;:!?#$%&,.@_\\-= \\\\/\\*\\+~\\^\\[\\{\\(\\]\\}\\)\\|]+$";
            // The pattern accepts one or more ASCII letters, digits, spaces or the listed
            // punctuation. For example, "Printer-01" matches, while a tab or an accented letter
            // does not. Together with the limit, names are 1 to 16 characters.
            int maxLength = 16;

            // Bluetoothデバイス名
            DeviceNameTextBlock.MaxLength = maxLength;
            DeviceNameTextBlock.FilterPattern = filter;

            // iOSポート名称
            iOSPortNameTextBlock.MaxLength = maxLength;
            iOSPortNameTextBlock.FilterPattern = filter;
        }

        /// <summary>
        /// SM-L models take a 4-digit numeric PIN, others up to 16 alphanumerics.
        /// PinCodeTextBlock_InputRejectedEvent tells the two apart by comparing this exact pattern
        /// string.
        /// </summary>
        private void SetPinCodeFilter(Dictionary<string, string> firmwareInformation)
        {
            if (firmwareInformation[Constants.FIRMWARE_INFORMATION_MODEL_NAME_KEY].StartsWith(Constants.MODEL_NAME_PREFIX_SML))
            {
                PinCodeTextBlock.FilterPattern = "^[0-9]+$";
                PinCodeTextBlock.MaxLength = 4;
            }
            else
            {
                PinCodeTextBlock.FilterPattern = "^[0-9a-zA-Z]+$";
                PinCodeTextBlock.MaxLength = 16;
            }
        }

        /// <summary>
        /// Short-circuits at the first failing check. All three must pass before IsSettingChanged
        /// is consulted.
        /// </summary>
        private bool IsValidSettings()
        {
            return (IsValidDeviceName() && IsValidiOSPortName() && IsValidNewPinCode());
        }

        /// <summary>
        /// Requires a non-empty name whether or not the device name is editable. Which characters
        /// are allowed is left to the filter pattern.
        /// </summary>
        private bool IsValidDeviceName()
        {
            if (DeviceNameTextBlock.Text == null || DeviceNameTextBlock.Text.Length == 0)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Checked regardless of the opt-in checkbox and of the reported capability.
        /// </summary>
        private bool IsValidiOSPortName()
        {
            if (iOSPortNameTextBlock.Text == null || iOSPortNameTextBlock.Text.Length == 0)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// A cleared PIN checkbox means no new PIN, which always counts as valid.
        /// </summary>
        public bool IsValidNewPinCode()
        {
            if (ChangePinCodeCheckBox.IsChecked.Value)
            {
                // At least 4 characters are needed whatever the model; with the SM-L limit of 4
                // this means exactly 4 digits.
                if (PinCodeTextBlock.Text == null || PinCodeTextBlock.Text.Length < 4)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Apply is enabled only when every field is valid and at least one editable value differs
        /// from what was loaded.
        /// </summary>
        private void CheckApplyButtonIsEnabled()
        {
            if (IsValidSettings())
            {
                ApplyButton.IsEnabled = IsSettingChanged();
            }
            else
            {
                ApplyButton.IsEnabled = false;
            }
        }

        /// <summary>
        /// Compares each editable control with the value held by CurrentResult's manager and
        /// returns true at the first difference. Settings whose capability is not Available are
        /// never compared, so their controls cannot enable Apply.
        /// </summary>
        private bool IsSettingChanged()
        {
            MivaDex.StarIO.StarBluetoothManager bluetoothManager = CurrentResult.BluetoothManager;

            // Bluetooth デバイス名の変更を許可しているか、入力する項目の状態が変更されているかを判断する
            if ((bluetoothManager.BluetoothDeviceNameCapability == MivaDex.StarIO.StarBluetoothManager.StarBluetoothSettingCapability.Available)
                && !bluetoothManager.BluetoothDeviceName.Equals(DeviceNameTextBlock.Text))
            {
                // The Equals above is an ordinal, case-sensitive comparison, so changing "Printer"
                // to "printer" counts as a change.
                return true;
            }

            // iOS ポート名称の変更を許可しているか、入力する項目の状態が変更されているかを判断する
            if (ChangeiOSPortNameCheckBox.IsChecked.Value &&
                (bluetoothManager.iOSPortNameCapability == MivaDex.StarIO.StarBluetoothManager.StarBluetoothSettingCapability.Available)
                && !bluetoothManager.iOSPortName.Equals(iOSPortNameTextBlock.Text))
            {
                // The iOS name counts only while its checkbox is checked. With the box cleared,
                // different text is ignored here and is also not sent.
                return true;
            }

            // Auto Connection の変更を許可しているか、入力する項目の状態が変更されているかを判断する
            if (bluetoothManager.AutoConnectCapability == MivaDex.StarIO.StarBluetoothManager.StarBluetoothSettingCapability.Available)
            {
                // No change means the checked radio agrees with the loaded value, such as loaded
                // true with On checked. Anything else counts as a change, including both radios
                // unchecked.
                if ((bluetoothManager.AutoConnect && AutoConnectionRagioButtonOn.IsChecked.Value) ||
                    (!bluetoothManager.AutoConnect && AutoConnectionRagioButtonOff.IsChecked.Value))
                {
                    // No Change
                }
                else
                {
                    return true;
                }
            }

            // Security Mode の変更を許可しているか、入力する項目の状態が変更されているかを判断する
            if ((bluetoothManager.SecurityTypeCapability == MivaDex.StarIO.StarBluetoothManager.StarBluetoothSettingCapability.Available)
                && bluetoothManager.SecurityType != GetSelectedSecurityMode())
            {
                return true;
            }

            // PIN code の変更を許可しているか、入力する項目の状態が変更されているかを判断する
            if (ChangePinCodeCheckBox.IsChecked.Value &&
                (bluetoothManager.PinCodeCapability == MivaDex.StarIO.StarBluetoothManager.StarBluetoothSettingCapability.Available)
                && !bluetoothManager.PinCode.Equals(PinCodeTextBlock.Text))
            {
                // A PIN counts as changed only when the checkbox is checked and the text differs
                // from the loaded PIN. The four-character minimum is enforced separately by
                // IsValidNewPinCode.
                return true;
            }

            // New Pairing Permission ／ New Discovery Permission の変更を許可しているか、入力する項目の状態が変更されているかを判断する
            NewPairingPermissionType newPairingPermissionType = GetNewPairingPermissionType(CurrentResult.FirmwareInformation);
            MivaDex.StarIO.StarBluetoothManager.StarBluetoothSettingCapability newPairingPermissionCapability = MivaDex.StarIO.StarBluetoothManager.StarBluetoothSettingCapability.NotAvailable;
            bool newPairingPermission = false;
            switch (newPairingPermissionType)
            {
                case NewPairingPermissionType.DiscoveryPermission:
                    newPairingPermissionCapability = bluetoothManager.DiscoveryPermissionCapability;
                    newPairingPermission = bluetoothManager.DiscoveryPermission;
                    break;
                default:
                    newPairingPermissionCapability = bluetoothManager.PairingPermissionCapability;
                    newPairingPermission = bluetoothManager.PairingPermission;
                    break;
            }
            if (newPairingPermissionCapability == MivaDex.StarIO.StarBluetoothManager.StarBluetoothSettingCapability.Available)
            {
                if ((newPairingPermission && NewParingPermissionRagioButtonOn.IsChecked.Value) ||
                    (!newPairingPermission && NewParingPermissionRagioButtonOff.IsChecked.Value))
                {
                    // No Change
                }
                else
                {
                    return true;
                }
            }

            // False means every compared control still matches the manager, which keeps Apply
            // disabled.
            return false;
        }

        /// <summary>
        /// Auto connection ON is allowed only with SSP security; the user either switches security
        /// to SSP (index 2) or auto connection is forced back to OFF. Either change re-enters the
        /// checked handlers.
        /// </summary>
        private void CheckCanChecngeAutoConnection()
        {
            // The radios are disabled when the manager reported auto connection as not Available,
            // which skips this rule for such printers.
            if (AutoConnectionRagioButtonOn.IsEnabled && AutoConnectionRagioButtonOff.IsEnabled)
            {
                if (AutoConnectionRagioButtonOn.IsChecked.Value &&
                    SecurityModeComboBox.IsEnabled &&
                    GetSelectedSecurityMode() != MivaDex.StarIO.StarBluetoothManager.StarBluetoothSecurity.Ssp)
                {
                    if (System.Windows.MessageBox.Show((string)Application.Current.FindResource("WarningAutoConnectionMessage"),
                                                       (string)Application.Current.FindResource("WarningTitle"),
                                                       System.Windows.MessageBoxButton.YesNo,
                                                       MessageBoxImage.Warning) == System.Windows.MessageBoxResult.Yes)
                    {
                        // Selecting SSP fires SecurityModeComboBox_SelectionChanged. Its own check
                        // then finds SSP and shows no dialog.
                        SecurityModeComboBox.SelectedIndex = 2;
                    }
                    else
                    {
                        // Setting the radios fires AutoConnectionRagioButton_CheckedChanged again.
                        // With On now unchecked the condition above fails, so no second dialog
                        // appears.
                        AutoConnectionRagioButtonOn.IsChecked = false;
                        AutoConnectionRagioButtonOff.IsChecked = true;
                    }
                }
            }
        }

        /// <summary>
        /// The reverse rule: when auto connection is ON, any non-SSP selection is forced back to
        /// SSP after a warning. Setting the index fires SelectionChanged again, which then finds
        /// SSP and stops.
        /// </summary>
        private void CheckCanChecngeSecurityMode()
        {
            if (AutoConnectionRagioButtonOn.IsEnabled && AutoConnectionRagioButtonOff.IsEnabled)
            {
                if (AutoConnectionRagioButtonOn.IsChecked.Value &&
                    SecurityModeComboBox.IsEnabled &&
                    GetSelectedSecurityMode() != MivaDex.StarIO.StarBluetoothManager.StarBluetoothSecurity.Ssp)
                {
                    MessageBox.Show((string)Application.Current.FindResource("WarningSecurityModeMessage"),
                                    (string)Application.Current.FindResource("WarningTitle"),
                                    System.Windows.MessageBoxButton.OK,
                                    MessageBoxImage.Warning);
                    SecurityModeComboBox.SelectedIndex = 2;
                }
            }
        }

        #endregion

        #region 反映

        /// <summary>
        /// Runs the apply synchronously behind the progress dialog. The SetResult guard stops it
        /// when no manager has been loaded.
        /// </summary>
        private void ApplyBluetoothSettingsWithProgressBar()
        {
            if (!SetResult)
            {
                return;
            }

            bool applyResult = false;

            // 現在設定されている値を退避しておく
            BluetoothSettings currentBluetoothSettings = new BluetoothSettings(CurrentResult.BluetoothManager);

            // 画面に入力した項目をStarBluetoothManagerクラスにセットする
            SetInputSettingsToBluetoothManager();

            // ProgressBarウィンドウを表示し、反映処理を行う
            ProgressBarWindow applyProgress = new ProgressBarWindow(this, (string)Application.Current.FindResource("CommunicatingMessage"), () => {
                applyResult = ApplyBluetoothSettings();
            });
            applyProgress.ShowDialog();

            // 反映処理の終了時点の処理
            OnApplyBluetoothSettings(applyResult, currentBluetoothSettings);
        }

        /// <summary>
        /// Writes only settings the manager reported Available. The iOS name and the PIN are
        /// written only when their checkboxes opt in, so cleared boxes leave the loaded values in
        /// place for Apply.
        /// </summary>
        private void SetInputSettingsToBluetoothManager()
        {
            // Bluetooth デバイス名
            if (CurrentResult.BluetoothManager.BluetoothDeviceNameCapability == MivaDex.StarIO.StarBluetoothManager.StarBluetoothSettingCapability.Available)
            {
                CurrentResult.BluetoothManager.BluetoothDeviceName = DeviceNameTextBlock.Text;
            }

            // iOS ポート名称
            if (CurrentResult.BluetoothManager.iOSPortNameCapability == MivaDex.StarIO.StarBluetoothManager.StarBluetoothSettingCapability.Available)
            {
                if (ChangeiOSPortNameCheckBox.IsChecked.Value)
                {
                    CurrentResult.BluetoothManager.iOSPortName = iOSPortNameTextBlock.Text;
                }
            }

            // Security Mode
            if (CurrentResult.BluetoothManager.SecurityTypeCapability == MivaDex.StarIO.StarBluetoothManager.StarBluetoothSettingCapability.Available)
            {
                CurrentResult.BluetoothManager.SecurityType = GetSelectedSecurityMode();
            }

            // Auto Connection
            if (CurrentResult.BluetoothManager.AutoConnectCapability == MivaDex.StarIO.StarBluetoothManager.StarBluetoothSettingCapability.Available)
            {
                CurrentResult.BluetoothManager.AutoConnect = GetSelectedAutoConnection();
            }

            // PIN コードは、Security Mode が PIN code のときのみ設定
            if (CurrentResult.BluetoothManager.SecurityTypeCapability == MivaDex.StarIO.StarBluetoothManager.StarBluetoothSettingCapability.Available)
            {
                // SecurityType was assigned from the selection just above, so this tests the newly
                // chosen mode. For example, choosing PIN code, checking the box and typing 1234
                // writes 1234, while a PIN typed with SSP selected is not written.
                if (CurrentResult.BluetoothManager.SecurityType == MivaDex.StarIO.StarBluetoothManager.StarBluetoothSecurity.PinCode)
                {
                    if (ChangePinCodeCheckBox.IsChecked.Value)
                    {
                        CurrentResult.BluetoothManager.PinCode = PinCodeTextBlock.Text;
                    }
                }
            }

            // New Pairing Permission ／ New Discovery Permission
            if (CurrentResult.BluetoothManager.PairingPermissionCapability == MivaDex.StarIO.StarBluetoothManager.StarBluetoothSettingCapability.Available)
            {
                // Both permission properties take the same radio value. On a model that reports
                // both as Available, each receives it, whichever one the screen was showing.
                CurrentResult.BluetoothManager.PairingPermission = GetSelectedNewPairingPermission();
            }
            if (CurrentResult.BluetoothManager.DiscoveryPermissionCapability == MivaDex.StarIO.StarBluetoothManager.StarBluetoothSettingCapability.Available)
            {
                CurrentResult.BluetoothManager.DiscoveryPermission = GetSelectedNewPairingPermission();
            }
        }

        /// <summary>
        /// Puts back every value, including those the printer reported as not available, exactly as
        /// they were loaded.
        /// </summary>
        private void SetSettingsToBluetoothManager(BluetoothSettings bluetoothSettings)
        {
            CurrentResult.BluetoothManager.BluetoothDeviceName = bluetoothSettings.BluetoothDeviceName;
            CurrentResult.BluetoothManager.iOSPortName = bluetoothSettings.iOSPortName;
            CurrentResult.BluetoothManager.SecurityType = bluetoothSettings.SecurityType;
            CurrentResult.BluetoothManager.AutoConnect = bluetoothSettings.AutoConnect;
            CurrentResult.BluetoothManager.PinCode = bluetoothSettings.PinCode;
            CurrentResult.BluetoothManager.PairingPermission = bluetoothSettings.PairingPermission;
            CurrentResult.BluetoothManager.DiscoveryPermission = bluetoothSettings.DiscoveryPermission;
        }

        /// <summary>
        /// Runs in the progress dialog's work delegate. It applies the manager that already holds
        /// the edited values, so SetInputSettingsToBluetoothManager must run before it.
        /// </summary>
        private bool ApplyBluetoothSettings()
        {
            // 画面の設定をプリンタに反映させる
            MivaDex.StarIO.StarBluetoothManager bluetoothManager = null;
            bool applySuccess = false;
            try
            {
                bluetoothManager = CurrentResult.BluetoothManager;
                // The port closed after loading is reopened here; PortException is swallowed and
                // reported as a false result.
                bluetoothManager.Open();
                bluetoothManager.Apply();
                applySuccess = true;
            }
            catch (MivaDex.StarIO.PortException)
            {
            }
            finally
            {
                // The port is closed after both success and failure, leaving the manager closed
                // just as it was after loading.
                if (bluetoothManager != null && bluetoothManager.IsOpened)
                {
                    bluetoothManager.Close();
                }
            }
            return applySuccess;
        }

        /// <summary>
        /// On success the manager keeps the applied values. On failure it is first rolled back to
        /// previousSettings, so IsSettingChanged and any retry both start from what the printer
        /// last reported.
        /// </summary>
        private void OnApplyBluetoothSettings(bool result, BluetoothSettings previousSettings)
        {
            if (result)
            {
                System.Windows.MessageBox.Show((string)Application.Current.FindResource("ApplySuccessMessage"),
                                               (string)Application.Current.FindResource("SuccessTitle"),
                                               MessageBoxButton.OK,
                                               MessageBoxImage.Information);
            }
            else
            {
                // StarBluetoothManagerクラスの現在値をBluetoothプリンタの値に戻す
                SetSettingsToBluetoothManager(previousSettings);

                // 画面入力値をBluetoothプリンタの値に戻して入力リトライさせる
                if (System.Windows.MessageBox.Show((string)Application.Current.FindResource("ApplyFailureMessage") + "\n" + (string)Application.Current.FindResource("RetryMessage"),
                                                   (string)Application.Current.FindResource("ErrorTitle"),
                                                   MessageBoxButton.YesNo,
                                                   MessageBoxImage.Error) == MessageBoxResult.Yes)
                {
                    // A retry repeats the whole apply: it takes a new snapshot of the restored
                    // values, copies the controls in again and opens another progress dialog. Each
                    // retry adds one call level.
                    ApplyBluetoothSettingsWithProgressBar();
                    return;
                }
            }

            // Recomputed after success too; the manager now holds the applied values, so Apply
            // turns off until something is edited again.
            CheckApplyButtonIsEnabled();
        }

        #endregion

        #endregion

        #region イベントハンドラ

        /// <summary>
        /// Only forwards to subscribers; nothing loaded or edited is touched.
        /// </summary>
        private void PortSettingMenuItem_Click(object sender, RoutedEventArgs e)
        {
            if (SelectPortSettingEvent != null)
            {
                SelectPortSettingEvent(null, null);
            }
        }

        private void ExitMenuItem_Click(object sender, RoutedEventArgs e)
        {
            OnExit();
        }
        
        private void VersionMenuItem_Click(object sender, RoutedEventArgs e)
        {
            if (SelectVersionEvent != null)
            {
                SelectVersionEvent(null, null);
            }
        }

        /// <summary>
        /// Apply can be clicked only after CheckApplyButtonIsEnabled enabled it, which needs valid
        /// input that differs from the loaded values.
        /// </summary>
        private void ApplyButton_Click(object sender, RoutedEventArgs e)
        {
            ApplyBluetoothSettingsWithProgressBar();
        }

        /// <summary>
        /// Mirroring comes first so the iOS name already matches when the Apply state is computed.
        /// The mirrored text also fires iOSPortNameTextBlock_TextChanged, which computes the state
        /// as well.
        /// </summary>
        private void DeviceNameTextBlock_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (!SetResult)
            {
                return;
            }

            SynchronizeiOSPortNameWithDeviceNameIfNeed();
            CheckApplyButtonIsEnabled();
        }
        
        private void ChangeiOSPortNameCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            if (!SetResult)
            {
                return;
            }

            // The box is enabled and the device name copied into it together, so checking the
            // option starts from the device name rather than the loaded iOS name.
            iOSPortNameTextBlock.IsEnabled = true;
            SynchronizeiOSPortNameWithDeviceNameIfNeed();
            CheckApplyButtonIsEnabled();
        }
        
        private void ChangeiOSPortNameCheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            if (!SetResult)
            {
                return;
            }

            // The text box keeps its text when disabled, but with the box cleared IsSettingChanged
            // and SetInputSettingsToBluetoothManager ignore it.
            iOSPortNameTextBlock.IsEnabled = false;
            CheckApplyButtonIsEnabled();
        }
        
        private void iOSPortNameTextBlock_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (!SetResult)
            {
                return;
            }
            CheckApplyButtonIsEnabled();
        }

        private void AutoConnectionRagioButton_CheckedChanged(object sender, RoutedEventArgs e)
        {
            if (!SetResult)
            {
                return;
            }

            // The SSP rule runs before the Apply check, so the check sees any correction the
            // dialog made to the radios or the ComboBox.
            CheckCanChecngeAutoConnection();
            CheckApplyButtonIsEnabled();
        }
        
        private void SecurityModeComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!SetResult)
            {
                return;
            }

            // The Apply state is computed before the SSP correction; the correction's own
            // SelectionChanged recomputes it.
            CheckApplyButtonIsEnabled();
            CheckCanChecngeSecurityMode();
        }

        private void ChangePinCodeCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            if (!SetResult)
            {
                return;
            }

            // The text box is enabled but not cleared, so text left from an earlier check comes
            // back.
            PinCodeTextBlock.IsEnabled = true;

            CheckApplyButtonIsEnabled();
        }

        private void ChangePinCodeCheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            if (!SetResult)
            {
                return;
            }

            // The text stays, but with the box cleared it is neither compared nor sent.
            PinCodeTextBlock.IsEnabled = false;

            CheckApplyButtonIsEnabled();
        }

        private void PinCodeTextBlock_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (!SetResult)
            {
                return;
            }

            CheckApplyButtonIsEnabled();
        }

        private void NewParingPermissionRagioButton_CheckedChanged(object sender, RoutedEventArgs e)
        {
            if (!SetResult)
            {
                return;
            }

            // Both permission radios share this handler, and only the Apply state depends on them.
            CheckApplyButtonIsEnabled();
        }

        /// <summary>
        /// While the iOS port name box is checked it mirrors the device name, overwriting any text
        /// typed into it.
        /// </summary>
        private void SynchronizeiOSPortNameWithDeviceNameIfNeed()
        {
            if (ChangeiOSPortNameCheckBox.IsChecked.Value)
            {
                iOSPortNameTextBlock.Text = DeviceNameTextBlock.Text;
            }
        }

        /// <summary>
        /// Closing the window is reported as Exit, the same as the File menu item.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Only notifies subscribers. e.Cancel is not set, so the close goes ahead unless a
            // subscriber stops it.
            OnExit();
        }

        /// <summary>
        /// Only shows the error dialog; the text box contents are not changed here.
        /// </summary>
        private void DeviceNameTextBlock_InputRejectedEvent(object sender, InputRejectedEventArgs e)
        {
            MessageBox.Show((string)Application.Current.FindResource("NotSupportedCharacterMessage"),
                            (string)Application.Current.FindResource("ErrorTitle"), MessageBoxButton.OK,
                            MessageBoxImage.Error);
        }

        /// <summary>
        /// The argument is declared as object, and parameter contravariance still lets
        /// SetInputRegectedEvent subscribe it as EventHandler&lt;InputRejectedEventArgs&gt;.
        /// </summary>
        private void iOSPortNameTextBlock_InputRejectedEvent(object sender, object e)
        {
            MessageBox.Show((string)Application.Current.FindResource("NotSupportedCharacterMessage"),
                            (string)Application.Current.FindResource("ErrorTitle"), MessageBoxButton.OK,
                            MessageBoxImage.Error);

        }

        private void PinCodeTextBlock_InputRejectedEvent(object sender, InputRejectedEventArgs e)
        {
            string message = (string)Application.Current.FindResource("NotSupportedCharacterOnlyAlphanumericMessage");
            // Only the numeric pattern set by SetPinCodeFilter for SM-L models matches here. Every
            // other model's pattern gets the alphanumeric message.
            if (PinCodeTextBlock.FilterPattern == "^[0-9]+$")
            {
                message = (string)Application.Current.FindResource("NotSupportedCharacterOnlyNumberMessage");
            }
            MessageBox.Show(message,
                            (string)Application.Current.FindResource("ErrorTitle"), MessageBoxButton.OK,
                            MessageBoxImage.Error);
        }
        #endregion
    }
}
