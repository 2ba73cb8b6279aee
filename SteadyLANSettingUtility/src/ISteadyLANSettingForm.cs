/*
 * Declares the contract a SteadyLAN setting form offers its controller: the controller registers
 * parameterless handlers for store, reload, form-loaded and manual-link actions. It then reads and
 * writes checked and enabled flags per platform and a disable flag, and reads the selected port
 * and model.
 */
using System;
using System.Net.Sockets;
using System.Net.NetworkInformation;
using MivaDex.StarIO;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;
using MivaDex.Helpers;
using System.Windows.Forms;

namespace SteadyLANSettingUtility
{
    interface ISteadyLANSettingForm
    {
        // Interface Event
        void SubscribeStoreSettingButtonClickedEvent(StoreSettingButtonClickedEventHandler handler);
        void SubscribeReloadSettingButtonClickedEvent(ReloadSettingButtonClickedEventHandler handler);
        void SubscribeSteadyLANSettingFormLoadedEvent(SteadyLANSettingFormLoadedEventHandler handler);
        void SubscribeManualLinkClickedEvent(ManualLinkClickedEventHandler handler);

        void Close();

        // Interface Property
        bool iOSSteadyLANChecked
        {
            get;
            set;
        }

        bool AndroidSteadyLANChecked
        {
            get;
            set;
        }

        bool WindowsSteadyLANChecked
        {
            get;
            set;
        }


        bool iOSSteadyLANEnabled
        {
            get;
            set;
        }

        bool AndroidSteadyLANEnabled
        {
            get;
            set;
        }

        bool WindowsSteadyLANEnabled
        {
            get;
            set;
        }


        bool SteadyLANDisableChecked
        {
            get;
            set;
        }

        /// <summary>
        /// Write-only, so callers can push this state into the view but cannot read it back through
        /// the contract.
        /// </summary>
        bool ManualLinkVisited
        {
            set;
        }


        /// <summary>
        /// Paired with Invoke, this lets a caller on another thread see whether property updates
        /// must be marshalled through Invoke first, as with Windows Forms Control.Invoke.
        /// </summary>
        bool InvokeRequired_iOSEnableRadioButton
        {
            get;
        }

        string CurrentConnectionName
        {
            set;
        }

        /// <summary>
        /// Read-only, so the view alone decides which port is current.
        /// </summary>
        PortInfo CurrentPortInfo
        {
            get;
        }

        string CurrentModelName
        {
            get;
        }

        void Invoke(Delegate method);
    }
}
