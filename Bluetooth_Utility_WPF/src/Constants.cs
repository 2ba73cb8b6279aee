/*
 * Holds fixed values for the program as static read-only fields: prefixes for port names and model
 * names, the application's name and version, timing and range values for an image button
 * animation, and key strings for firmware information entries. Being readonly, they are set once
 * when the class is initialized.
 */
using System;

namespace Bluetooth_Utility_WPF
{
    public class Constants
    {
        public static readonly String TCPIP_PORT_NAME_PREFIX = "TCP:";
        public static readonly String BLUETOOTH_PORT_NAME_PREFIX = "BT:";

        public static readonly String PROGRAM_DIRECTORY_NAME = "BluetoothUtility";
        public static readonly String APPLICATION_NAME = "BluetoothUtility"; 
        public static readonly String APP_VERSION = "2.0.0";

        public static readonly int IMAGE_BUTTON_ANIMATION_MIN_VALUE = 160;
        public static readonly int IMAGE_BUTTON_ANIMATION_MAX_VALUE = 30;
        /// <summary>
        /// Both the deceleration ratio and the duration are 0.5.
        /// </summary>
        public static readonly double IMAGE_BUTTON_ANIMATION_DECELERATION_RATIO = 0.5;
        public static readonly double IMAGE_BUTTON_ANIMATION_DURATION = 0.5;

        public static readonly String MODEL_NAME_PREFIX_SML = "SM_L";
        public static readonly String MODEL_NAME_PREFIX_MCPRINT = "mC-Print";
        public static readonly String MODEL_NAME_PREFIX_POP10 = "POP10";

        public static readonly string FIRMWARE_INFORMATION_MODEL_NAME_KEY = "ModelName";
        public static readonly string FIRMWARE_INFORMATION_FIRMWARE_VERSION_KEY = "FirmwareVersion";
        /// <summary>
        /// The specification version's key string is LoaderVersion, which does not match the
        /// field's name.
        /// </summary>
        public static readonly string FIRMWARE_INFORMATION_SPECIFICATION_VERSION_KEY = "LoaderVersion";
    }
}
