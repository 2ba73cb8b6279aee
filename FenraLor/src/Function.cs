/*
 * Registers a device with a cloud service, uploads receipts and coupon data, and builds printer
 * image commands, all from one object that holds its own state. UpdateConfiguration001 (or
 * LoadConfiguration001) runs first. It reads the edition, logo data and keep-alive from the app
 * config, and the account values from the XML settings file at the given path, into the GLOBAL_*
 * fields that the other methods read. The cloud methods post to the URL picked by GLOBAL_EDITION,
 * parse JSON replies through the private data-contract classes, and write the returned sessions
 * and ids back into those fields. CreateDeviceClient001 starts a background thread that receives
 * cloud-to-device messages until CloseDeviceClient001 clears client. The Generate*ImageData
 * methods render text, a logo or a QR code as StarGraphic raster commands and return them as
 * Base64, or null on failure.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Runtime.Serialization.Json;
using System.Drawing;
using System.Drawing.Imaging;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Microsoft.Azure.Devices.Client;
using System.Globalization;
using MivaDex.StarIOExtension;
using System.Configuration;
using System.Xml;
using System.Runtime.Serialization;

namespace FenraLor
{
    /// <summary>
    /// All configuration and session state lives in instance fields, so values loaded or fetched by
    /// one instance are not seen by another. ClassInterfaceType.None stops COM from generating a
    /// class interface for this type.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    public class Function
    {
        /// <summary>
        /// Background thread that runs ReceiveThread. CreateDeviceClient001 creates it, and
        /// CloseDeviceClient001 aborts and joins it.
        /// </summary>
        private Thread thread;
        /// <summary>
        /// Cloud device connection. While it is non-null, a second CreateDeviceClient001 is
        /// refused, and ReceiveThread keeps looping only while this field still refers to the
        /// client it started with.
        /// </summary>
        private DeviceClient client;

        #region Enum

        //通信先のサーバを切り替える
        //※通信先のサーバを切り替える場合は、このEditionとconfigファイルの「Edition」を書き換えて、プログラムの横にあるconfigファイルも同様に書き換えて更新を実行する
        public enum Edition
        {
            /// <summary>
            /// Each value is a key in the per-method URL dictionaries. UpdateConfiguration001
            /// parses the config "Edition" setting into this enum, ignoring case.
            /// </summary>
            Production,
            Test,
            PreProduction
        }

        //レシートの種類を指定する
        private enum RecieptType
        {
            /// <summary>
            /// Compared with GLOBAL_MICRORECEIPT_TYPE. EAPS (2) is the only value that changes
            /// output: it adds a feed before the QR code.
            /// </summary>
            EABS = 1,
            EAPS = 2,
        }

        //プリンターの機種を指定する
        public enum Emulation
        {
            /// <summary>
            /// Sent to the server inside UploadBinParameter. DataContractJsonSerializer writes enum
            /// members as their numbers, so these values are part of the request body.
            /// </summary>
            None = 0,
            StarPrnt = 1,
            StarLine = 2,
            StarGraphic = 3,
            EscPos = 4,
            EscPosMobile = 5
        }

        //プリンターの文字コードを指定する
        public enum CharacterCode
        {
            /// <summary>
            /// The settings file stores this as a number and the code casts it, so a stored 2
            /// becomes Japanese, and a number outside this list is still kept without error.
            /// </summary>
            None = 0,
            Standard = 1,
            Japanese = 2,
            SimplifiedChinese = 3,
            TraditionalChinese = 4
        }

        //メソッドの戻り値
        public enum MethodResult
        {
            /// <summary>
            /// CreateServiceAccount001 and LoginService001 return these as int. Failure (0) means
            /// an exception was caught, including the network check. The negative values mean the
            /// server answered but refused or gave an unrecognised reply.
            /// </summary>
            InvalidUnknown = -99,
            InvalidAlreadyExists = -2,
            InvalidAuthentication = -1,
            Failure = 0,
            Success = 1
        }

        #endregion Enum

        #region DefinitionClass

        //Connect（応答用）
        [DataContract()]
        private class ConnectResponse
        {
            /// <summary>
            /// Holds the parsed connect reply. Both levels mark their members IsRequired, so a
            /// reply missing "result", "name" or "session" makes ReadObject throw, and
            /// ConnectDevice001 then logs the error and returns false.
            /// </summary>
            private ResultBody _result;

            [DataMember(Name = "result", IsRequired = true)]
            public ResultBody Result
            {
                get
                {
                    return _result;
                }
                set
                {
                    _result = value;
                }
            }

            [DataContract()]
            public class ResultBody
            {
                private string _deviceName;
                private string _deviceSession;

                [DataMember(Name = "name", IsRequired = true)]
                public string DeviceName
                {
                    get
                    {
                        return _deviceName;
                    }
                    set
                    {
                        _deviceName = value;
                    }
                }

                [DataMember(Name = "session", IsRequired = true)]
                public string DeviceSession
                {
                    get
                    {
                        return _deviceSession;
                    }
                    set
                    {
                        _deviceSession = value;
                    }
                }
            }
        }

        //Create（応答用）
        [DataContract()]
        private class CreateResponse
        {
            /// <summary>
            /// Holds the parsed create reply. Unlike ConnectResponse it also requires "device_id",
            /// which CreateDevice001 stores as the device id.
            /// </summary>
            private ResultBody _result;

            [DataMember(Name = "result", IsRequired = true)]
            public ResultBody Result
            {
                get
                {
                    return _result;
                }
                set
                {
                    _result = value;
                }
            }

            [DataContract()]
            public class ResultBody
            {
                private string _deviceName;
                private string _deviceId;
                private string _deviceSession;

                [DataMember(Name = "name", IsRequired = true)]
                public string DeviceName
                {
                    get
                    {
                        return _deviceName;
                    }
                    set
                    {
                        _deviceName = value;
                    }
                }

                [DataMember(Name = "device_id", IsRequired = true)]
                public string DeviceId
                {
                    get
                    {
                        return _deviceId;
                    }
                    set
                    {
                        _deviceId = value;
                    }
                }

                [DataMember(Name = "session", IsRequired = true)]
                public string DeviceSession
                {
                    get
                    {
                        return _deviceSession;
                    }
                    set
                    {
                        _deviceSession = value;
                    }
                }
            }
        }

        //DeviceClient（要求用）
        [DataContract()]
        private class DeviceClientRequest
        {
            /// <summary>
            /// CreateDeviceClient001 serializes this to JSON under these snake_case names. The
            /// values come from the GLOBAL_* fields, filled from the settings file or from earlier
            /// calls.
            /// </summary>
            [DataMember(Name = "retailer_id")]
            public string RetailerId;

            [DataMember(Name = "user_name")]
            public string UserName;

            /// <summary>
            /// Holds the decoded password, not the hex text stored in the settings file.
            /// </summary>
            [DataMember(Name = "password")]
            public string Password;

            [DataMember(Name = "device_id")]
            public string DeviceId;
        }

        //DeviceClient（応答用）
        [DataContract()]
        private class DeviceClientResponse
        {
            /// <summary>
            /// Members here are optional, so a reply without "result" still deserializes, but with
            /// Result null. CreateDeviceClient001 then throws when it reads Result.Id, logs the
            /// error and returns false.
            /// </summary>
            private ResultBody _result;

            [DataMember(Name = "result")]
            public ResultBody Result
            {
                get
                {
                    return _result;
                }
                set
                {
                    _result = value;
                }
            }

            [DataContract()]
            public class ResultBody
            {
                //HostName
                private string _uri;

                //DeviceName
                private string _id;

                private string _key;

                /// <summary>
                /// Host name handed to DeviceClient.Create.
                /// </summary>
                [DataMember(Name = "uri")]
                public string Uri
                {
                    get
                    {
                        return _uri;
                    }
                    set
                    {
                        _uri = value;
                    }
                }

                /// <summary>
                /// Device identity used together with Key for symmetric-key authentication.
                /// </summary>
                [DataMember(Name = "id")]
                public string Id
                {
                    get
                    {
                        return _id;
                    }
                    set
                    {
                        _id = value;
                    }
                }

                [DataMember(Name = "key")]
                public string Key
                {
                    get
                    {
                        return _key;
                    }
                    set
                    {
                        _key = value;
                    }
                }
            }
        }

        //C2D（通知用）
        [DataContract()]
        public class C2DContent
        {
            /// <summary>
            /// Public because ReceiveThread passes the parsed message to
            /// CouponPrinter.ApplyCouponMessage. "function" and "message" are the JSON keys of the
            /// message body.
            /// </summary>
            private string _function;
            private string _message;

            [DataMember(Name = "function")]
            public string Function
            {
                get
                {
                    return _function;
                }
                set
                {
                    _function = value;
                }
            }

            [DataMember(Name = "message")]
            public string Message
            {
                get
                {
                    return _message;
                }
                set
                {
                    _message = value;
                }
            }
        }

        //Login（応答用）
        [DataContract()]
        private class LoginResponse
        {
            /// <summary>
            /// Both members are optional. A successful login fills Result and a refused one fills
            /// Error; LoginService001 decides the outcome by checking whether Result is null.
            /// </summary>
            private ResultBody _result;
            private ErrorBody _error;

            [DataMember(Name = "result", IsRequired = false)]
            public ResultBody Result
            {
                get
                {
                    return _result;
                }
                set
                {
                    _result = value;
                }
            }

            [DataMember(Name = "error", IsRequired = false)]
            public ErrorBody Error
            {
                get
                {
                    return _error;
                }
                set
                {
                    _error = value;
                }
            }

            [DataContract()]
            public class ResultBody
            {
                private string _retailerSession;
                private string _key;
                private string _retailerName;
                private string _retailerId;

                /// <summary>
                /// On success, LoginService001 copies all four values into GLOBAL_* fields.
                /// </summary>
                [DataMember(Name = "session", IsRequired = true)]
                public string RetailerSession
                {
                    get
                    {
                        return _retailerSession;
                    }
                    set
                    {
                        _retailerSession = value;
                    }
                }

                [DataMember(Name = "key", IsRequired = true)]
                public string Key
                {
                    get
                    {
                        return _key;
                    }
                    set
                    {
                        _key = value;
                    }
                }

                [DataMember(Name = "name", IsRequired = true)]
                public string RetailerName
                {
                    get
                    {
                        return _retailerName;
                    }
                    set
                    {
                        _retailerName = value;
                    }
                }

                [DataMember(Name = "retailer_id", IsRequired = true)]
                public string RetailerId
                {
                    get
                    {
                        return _retailerId;
                    }
                    set
                    {
                        _retailerId = value;
                    }
                }
            }

            [DataContract()]
            public class ErrorBody
            {
                private string _message;
                private string _code;

                [DataMember(Name = "message", IsRequired = true)]
                public string Message
                {
                    get
                    {
                        return _message;
                    }
                    set
                    {
                        _message = value;
                    }
                }

                /// <summary>
                /// Compared as a string with Resource.ResultPasswordAuthFailed to choose
                /// InvalidAuthentication instead of InvalidUnknown.
                /// </summary>
                [DataMember(Name = "code", IsRequired = true)]
                public string Code
                {
                    get
                    {
                        return _code;
                    }
                    set
                    {
                        _code = value;
                    }
                }
            }
        }

        /// <summary>
        /// Request body for the receipt store call. DataMember has no Name here, so the JSON keys
        /// are the property names, such as PrinterConfiguration and Base64String.
        /// </summary>
        [DataContract()]
        private class UploadBinParameter
        {
            private PrinterConfigurationClass _printerConfiguration;
            private SourceConfigurationClass _sourceConfiguration;
            private AllReceiptsConfigurationClass _allReceiptsConfiguration;

            [DataMember()]
            public PrinterConfigurationClass PrinterConfiguration
            {
                get
                {
                    return _printerConfiguration;
                }
                set
                {
                    _printerConfiguration = value;
                }
            }

            [DataMember()]
            public SourceConfigurationClass SourceConfiguration
            {
                get
                {
                    return _sourceConfiguration;
                }
                set
                {
                    _sourceConfiguration = value;
                }
            }

            [DataMember()]
            public AllReceiptsConfigurationClass AllReceiptsConfiguration
            {
                get
                {
                    return _allReceiptsConfiguration;
                }
                set
                {
                    _allReceiptsConfiguration = value;
                }
            }

            /// <summary>
            /// Creates all three sections up front so UploadBinFile001 can set nested properties
            /// directly, without null checks.
            /// </summary>
            public UploadBinParameter()
            {
                PrinterConfiguration = new PrinterConfigurationClass();
                SourceConfiguration = new SourceConfigurationClass();
                AllReceiptsConfiguration = new AllReceiptsConfigurationClass();
            }

            [DataContract()]
            public class PrinterConfigurationClass
            {
                private Emulation _emulation;

                private CharacterCode _characterCode;

                private int _width;

                [DataMember()]
                public Emulation Emulation
                {
                    get
                    {
                        return _emulation;
                    }
                    set
                    {
                        _emulation = value;
                    }
                }

                [DataMember()]
                public CharacterCode CharacterCode
                {
                    get
                    {
                        return _characterCode;
                    }
                    set
                    {
                        _characterCode = value;
                    }
                }

                [DataMember()]
                public int Width
                {
                    get
                    {
                        return _width;
                    }
                    set
                    {
                        _width = value;
                    }
                }
            }

            [DataContract()]
            public class SourceConfigurationClass
            {
                private string _fileName;

                /// <summary>
                /// Holds the whole file content as Base64, so the JSON body grows to about four
                /// thirds of the file size.
                /// </summary>
                private string _base64String;

                [DataMember()]
                public string FileName
                {
                    get
                    {
                        return _fileName;
                    }
                    set
                    {
                        _fileName = value;
                    }
                }

                [DataMember()]
                public string Base64String
                {
                    get
                    {
                        return _base64String;
                    }
                    set
                    {
                        _base64String = value;
                    }
                }
            }

            [DataContract()]
            public class AllReceiptsConfigurationClass
            {
                /// <summary>
                /// UploadBinFile001 fills these with the key, the device session (not the retailer
                /// session), the retailer id and the device id.
                /// </summary>
                private string _key;

                private string _session;

                private string _retailerId;

                private string _deviceId;

                [DataMember()]
                public string Key
                {
                    get
                    {
                        return _key;
                    }
                    set
                    {
                        _key = value;
                    }
                }

                [DataMember()]
                public string Session
                {
                    get
                    {
                        return _session;
                    }
                    set
                    {
                        _session = value;
                    }
                }

                [DataMember()]
                public string RetailerId
                {
                    get
                    {
                        return _retailerId;
                    }
                    set
                    {
                        _retailerId = value;
                    }
                }

                [DataMember()]
                public string DeviceId
                {
                    get
                    {
                        return _deviceId;
                    }
                    set
                    {
                        _deviceId = value;
                    }
                }
            }
        }

        #endregion DefinitionClass

        #region DefinisionVariable

        /// <summary>
        /// Path of the XML settings file, set by UpdateConfiguration001. Its directory is also
        /// where the coupon getters look, and SetIsALLReceiptsAvailable writes back to this file.
        /// </summary>
        private string GLOBAL_PARH = "";

        /// <summary>
        /// The logo values come from the app config, not the settings file. GLOBAL_LOGO_BYTE must
        /// hold Base64 image bytes for GenerateInfoImageData to succeed.
        /// </summary>
        private string GLOBAL_LOGO = "";

        private string GLOBAL_LOGO_INVERSED = "";

        private string GLOBAL_LOGO_ESCPOS = "";

        private string GLOBAL_LOGO_BYTE = "";

        /// <summary>
        /// This default applies only until UpdateConfiguration001 reads KeepAlive from the config.
        /// GetKeepAlive returns it.
        /// </summary>
        private int GLOBAL_KEEPALIVE = 300;

        /// <summary>
        /// Sent as "key" in most requests. It is upper-cased when loaded from file, but stored
        /// exactly as the server returns it after LoginService001.
        /// </summary>
        private string GLOBAL_KEY = "";

        /// <summary>
        /// The retailer session comes from login and is sent by the connect and create calls. The
        /// device session comes from those two calls and is sent by the status, upload and promo
        /// calls.
        /// </summary>
        private string GLOBAL_RETAILER_SESSION = "";

        private string GLOBAL_DEVICE_SESSION = "";

        private string GLOBAL_RETAILER_NAME = "";

        private string GLOBAL_DEVICE_NAME = "";

        private string GLOBAL_RETAILER_ID = "";

        /// <summary>
        /// Empty until loaded or created. It becomes part of upload file names and part of the QR
        /// hash input.
        /// </summary>
        private string GLOBAL_DEVICE_ID = "";

        private string GLOBAL_RETAILER_NAME_FOR_DRIVER = "";

        private string GLOBAL_USER_NAME = "";

        /// <summary>
        /// Stored hex-encoded in the settings file and kept decoded here.
        /// </summary>
        private string GLOBAL_PASSWORD = "";

        /// <summary>
        /// The default 1 gives QR module size 4. Once the settings file is read, a missing element
        /// gives 0, which maps to module size 3 with level M.
        /// </summary>
        private int GLOBAL_QRCODE_SIZE = 1;

        /// <summary>
        /// Has no initializer, so it is 0 until read. Compared with RecieptType.EAPS.
        /// </summary>
        private int GLOBAL_MICRORECEIPT_TYPE;

        /// <summary>
        /// Returned by GetPrintWidth. The image methods do not read it; they take their width as a
        /// parameter.
        /// </summary>
        private int GLOBAL_PRINT_WIDTH = 576;

        private CharacterCode GLOBAL_CHARACTERCODE = CharacterCode.Standard;

        /// <summary>
        /// At runtime only SetIsALLReceiptsAvailable changes this, and only after the new value has
        /// been written to the settings file.
        /// </summary>
        private bool GLOBAL_ALLRECIPTS_AVAIABLE = false;

        //Edition
        private Edition GLOBAL_EDITION = Edition.Production;

        #endregion DefinisionValue

        /// <summary>
        /// Does no work. Fields keep their initial values until a configuration method runs.
        /// </summary>
        public Function()
        {

        }

        /// <summary>
        /// Runs exactly the same load as UpdateConfiguration001.
        /// </summary>
        public void LoadConfiguration001(string path)
        {
            UpdateConfiguration001(path);
        }

        public void UpdateConfiguration001(string path)
        {
            // The path is stored before anything can fail, so coupon lookups and later writes use
            // it even when reading the file fails.
            GLOBAL_PARH = path;

            // Any failure in this block is swallowed. Fields assigned before the failing step keep
            // their new values, and the rest keep their previous ones.
            try
            {
                //1.ローカル端末からコンフィグファイルから値を引き抜いてくる
                System.Configuration.Configuration LocalConfig = AppHelpers.OpenConfiguration(GetType());

                //Edition
                try
                {
                    // Parsed ignoring case. A missing or unrecognised value leaves the previous
                    // edition (Production by default), because the inner catch ignores the error.
                    GLOBAL_EDITION = (Edition)Enum.Parse(typeof(Edition), LocalConfig.AppSettings.Settings["Edition"].Value, true);
                }
                catch
                {

                }

                //ファイルパス
                GLOBAL_LOGO = LocalConfig.AppSettings.Settings["Logo"].Value;
                GLOBAL_LOGO_INVERSED = LocalConfig.AppSettings.Settings["LogoInversed"].Value;
                GLOBAL_LOGO_ESCPOS = LocalConfig.AppSettings.Settings["LogoESCPOS"].Value;
                GLOBAL_LOGO_BYTE = LocalConfig.AppSettings.Settings["LogoByte"].Value;
                // A missing app setting makes .Value throw, which ends the whole load before the
                // settings file is opened, so no account value is read.
                GLOBAL_KEEPALIVE = Convert.ToInt32(LocalConfig.AppSettings.Settings["KeepAlive"].Value);

                // アカウント設定情報
                using (XmlSettingsFile file = new XmlSettingsFile(GLOBAL_PARH))
                {
                    // The reads below happen inside the account and manager scopes opened by these
                    // using blocks.
                    using (file.BeginElement("account"))
                    {
                        using (file.BeginElement("manager"))
                        {
                            // Upper-cased so the key is sent in one case, whatever case was
                            // stored.
                            GLOBAL_KEY = file.GetElementText("key", "").ToUpper();
                            GLOBAL_RETAILER_SESSION = file.GetElementText("retailerSession", "");
                            GLOBAL_DEVICE_SESSION = file.GetElementText("deviceSession", "");
                            GLOBAL_RETAILER_NAME = file.GetElementText("retailerName", "");
                            GLOBAL_DEVICE_NAME = file.GetElementText("deviceName", "");
                            GLOBAL_RETAILER_ID = file.GetElementText("retailerId", "");
                            GLOBAL_DEVICE_ID = file.GetElementText("deviceId", "");
                            GLOBAL_RETAILER_NAME_FOR_DRIVER = file.GetElementText("retailerNameForDriver", "");
                            GLOBAL_USER_NAME = file.GetElementText("userName", "");
                            GLOBAL_PASSWORD = file.GetElementText("password", "");
                            // The stored password is hex text: each pair of characters becomes one
                            // byte, and the bytes are decoded as UTF-8. For example, "4142" gives
                            // bytes 0x41 and 0x42, which decode to "AB". An odd length or a
                            // non-hex pair throws and ends the load, leaving GLOBAL_PASSWORD as
                            // the raw hex text and the later fields unchanged.
                            List<byte> bytes = new List<byte>();
                            for (int index = 0; index < GLOBAL_PASSWORD.Length; index += 2)
                            {
                                bytes.Add(Convert.ToByte(GLOBAL_PASSWORD.Substring(index, 2), 16));
                            }
                            GLOBAL_PASSWORD = Encoding.UTF8.GetString(bytes.ToArray());

                            // Parsed as unsigned and cast to int, so a negative or non-numeric
                            // value throws and ends the load. A missing element reads as 0, not as
                            // the field's initial value.
                            GLOBAL_QRCODE_SIZE = (int)Convert.ToUInt32(file.GetElementText("qrCodeSize", "0"));
                            GLOBAL_MICRORECEIPT_TYPE = (int)Convert.ToUInt32(file.GetElementText("microreceiptType", "0"));
                            GLOBAL_PRINT_WIDTH = (int)Convert.ToUInt32(file.GetElementText("printWidth", "0"));
                            // Cast without a range check, so a number outside CharacterCode is
                            // kept as a bare value.
                            GLOBAL_CHARACTERCODE = (CharacterCode)Convert.ToUInt32(file.GetElementText("characterCode", "0"));

                            // Convert.ToBoolean accepts only "True" or "False", in any case; any
                            // other text throws and is swallowed by the outer catch.
                            GLOBAL_ALLRECIPTS_AVAIABLE = Convert.ToBoolean(file.GetElementText("allReceiptsAvailable", "False"));
                        }
                    }
                }
            }
            catch
            {
            }

        }

        public bool GetIsNetworkAvailable()
        {
            return NetworkInterface.GetIsNetworkAvailable();
        }

        /// <summary>
        /// These getters return whatever the configuration load or the later cloud calls last
        /// stored; before any load they return the field initial values.
        /// </summary>
        public string GetLogo()
        {
            return GLOBAL_LOGO;
        }
        public string GetLogoInversed()
        {
            return GLOBAL_LOGO_INVERSED;
        }

        public string GetLogoESCPOS()
        {
            return GLOBAL_LOGO_ESCPOS;
        }

        public string GetLogoByte()
        {
            return GLOBAL_LOGO_BYTE;
        }

        public int GetKeepAlive()
        {
            return GLOBAL_KEEPALIVE;
        }

        public string GetKey()
        {
            return GLOBAL_KEY;
        }

        public string GetRetailerSession()
        {
            return GLOBAL_RETAILER_SESSION;
        }

        public string GetDeviceSession()
        {
            return GLOBAL_DEVICE_SESSION;
        }

        public string GetRetailerName()
        {
            return GLOBAL_RETAILER_NAME;
        }

        public string GetRetailerNameForDriver()
        {
            return GLOBAL_RETAILER_NAME_FOR_DRIVER;
        }
        public string GetDeviceName()
        {
            return GLOBAL_DEVICE_NAME;
        }

        public string GetRetailerId()
        {
            return GLOBAL_RETAILER_ID;
        }

        public string GetDeviceId()
        {
            return GLOBAL_DEVICE_ID;
        }

        public int GetQrCodeSize()
        {
            return GLOBAL_QRCODE_SIZE;
        }

        public int GetMicroReceiptType()
        {
            return GLOBAL_MICRORECEIPT_TYPE;
        }

        public int GetPrintWidth()
        {
            return GLOBAL_PRINT_WIDTH;
        }

        public CharacterCode GetCharacterCode()
        {
            return GLOBAL_CHARACTERCODE;
        }

        public bool GetIsALLReceiptsAvailable()
        {
            return GLOBAL_ALLRECIPTS_AVAIABLE;
        }

        /// <summary>
        /// Writes the account values currently in memory, plus the new flag, to the settings file.
        /// It is the only method here that saves sessions and ids obtained from ConnectDevice001,
        /// CreateDevice001 or LoginService001.
        /// </summary>
        public bool SetIsALLReceiptsAvailable(string value)
        {
            bool bReturn = false;
            // This conversion sits outside the try, so an invalid string throws to the caller
            // instead of returning false.
            bool blnAllReceiptsAvailable = Convert.ToBoolean(value);

            try
            {                  
                // アカウント設定情報
                using (XmlSettingsFile file = new XmlSettingsFile(GLOBAL_PARH))
                {
                    using (file.BeginElement("account"))
                    {
                        using (file.BeginElement("manager"))
                        {
                            // Only these eight elements are written; the user name, password, QR
                            // size, receipt type, print width and character code stay as they are
                            // in the file.
                            file.SetElementValue("key", "", GLOBAL_KEY);
                            file.SetElementValue("retailerSession", "", GLOBAL_RETAILER_SESSION);
                            file.SetElementValue("deviceSession", "", GLOBAL_DEVICE_SESSION);
                            file.SetElementValue("retailerName", "", GLOBAL_RETAILER_NAME);
                            file.SetElementValue("deviceName", "", GLOBAL_DEVICE_NAME);
                            file.SetElementValue("retailerId", "", GLOBAL_RETAILER_ID);
                            file.SetElementValue("deviceId", "", GLOBAL_DEVICE_ID);
                            file.SetElementValue("allReceiptsAvailable", "False", blnAllReceiptsAvailable.ToString());
                        }
                    }
                }
                // Memory changes only after the file write succeeds, so a failed write leaves the
                // flag unchanged and returns false.
                GLOBAL_ALLRECIPTS_AVAIABLE = blnAllReceiptsAvailable;
                bReturn = true;
            }
            catch
            {
            }
            return bReturn;
        }

        /// <summary>
        /// Coupon data is looked up in the directory that holds the settings file. The four getters
        /// differ only in which CouponPrinter call they make.
        /// </summary>
        public string GetCoupon()
        {
            return CouponPrinter.GetCouponData(Path.GetDirectoryName(GLOBAL_PARH));
        }
        public string GetCouponRaster()
        {
            return CouponPrinter.GetCouponRasterData(Path.GetDirectoryName(GLOBAL_PARH));
        }
        public string GetCouponRasterDouble()
        {
            return CouponPrinter.GetCouponRasterDoubleData(Path.GetDirectoryName(GLOBAL_PARH));
        }
        public string GetCouponESCPOS()
        {
            return CouponPrinter.GetCouponEscposData(Path.GetDirectoryName(GLOBAL_PARH));
        }

        /// <summary>
        /// Builds "retailerId,deviceId," followed by the uppercase hex SHA-1 of retailerId +
        /// deviceId + srcString (40 characters for the 20-byte hash). It encrypts that with
        /// Rijndael in CBC mode with PKCS7 padding and returns the ciphertext as Base64.
        /// </summary>
        public string GenerateQrCode(string srcString)
        {
            // Key and IV are ASCII-encoded, so their byte lengths equal their character counts.
            // Those lengths must be sizes Rijndael accepts, or setting Key or IV throws.
            string aesKey = "REPLACE_WITH_KEY";
            string aesIV = "REPLACE_WITH_IV_";
            byte[] input = SHA1.Create().ComputeHash(Encoding.UTF8.GetBytes(GLOBAL_RETAILER_ID + GLOBAL_DEVICE_ID + srcString));
            string srcStringEx = GLOBAL_RETAILER_ID + "," + GLOBAL_DEVICE_ID + ",";

            foreach (var content in input)
            {
                // X2 gives two uppercase hex digits per byte; for example, byte 10 becomes "0A".
                srcStringEx += content.ToString("X2");
            }

            string cipherString = "";
            using (RijndaelManaged rijndael = new RijndaelManaged())
            {
                rijndael.Key = Encoding.ASCII.GetBytes(aesKey);
                rijndael.IV = Encoding.ASCII.GetBytes(aesIV);
                rijndael.Mode = CipherMode.CBC;
                rijndael.Padding = PaddingMode.PKCS7;

                using (MemoryStream ms = new MemoryStream())
                {
                    ICryptoTransform encrypt = rijndael.CreateEncryptor();
                    // The writer and CryptoStream are disposed before ms.ToArray. Disposing them
                    // flushes the final padded block; reading ms earlier would miss it.
                    using (CryptoStream cs = new CryptoStream(ms, encrypt, CryptoStreamMode.Write))
                    using (var sw = new StreamWriter(cs))
                        sw.Write(srcStringEx);

                    cipherString = Convert.ToBase64String(ms.ToArray());
                }
            }

            return cipherString;
        }

        #region ImageData
        /// <summary>
        /// Decodes the Base64 logo from the app config into a bitmap, centers it, and adds a
        /// 32-unit feed before and after it. Returns the command bytes as Base64, or null if the
        /// logo is not valid Base64 or not an image.
        /// </summary>
        public string GenerateInfoImageData(bool bDoubleResolution, int nPrintWidth)
        {
            try
            {
                var builder = StarIoExt.CreateCommandBuilder(MivaDex.StarIOExtension.Emulation.StarGraphic);

                //Byte List からBitmap Image を復元する
                string logoByte = GetLogoByte();

                var buffer = Convert.FromBase64String(logoByte);
                Bitmap bmp = null;
                MemoryStream ms = new MemoryStream(buffer);
                bmp = new Bitmap(ms);

                int pos = GetImagePosition(bmp, nPrintWidth);
                builder.AppendUnitFeed(32);
                // The bitmap is appended before its stream is closed, because a GDI+ Bitmap needs
                // its source stream open while the image is in use.
                builder.AppendBitmapWithAbsolutePosition(bmp, false, pos);
                ms.Close();
                builder.AppendUnitFeed(32);
                var commands = builder.Commands;
                // In double-resolution mode the builder is emptied and refilled with the
                // AdjustResolution output of its own commands.
                if (bDoubleResolution == true)
                {
                    builder.Clear();
                    builder.AppendRaw(AdjustResolution(commands));
                }
                // Read again because the builder's contents were replaced when bDoubleResolution
                // is true.
                commands = builder.Commands;

                return Convert.ToBase64String(commands);
            }
            catch (Exception)
            {
                return null;
            }
        }

        public string GenerateOfflineImageData(bool bDoubleResolution, int nPrintWidth)
        {
            try
            {
                var builder = StarIoExt.CreateCommandBuilder(MivaDex.StarIOExtension.Emulation.StarGraphic);
                Bitmap bmp;

                // Renders the offline message resource as text. Unlike the info image, no feeds
                // are added. If rendering returns null, GetImagePosition throws and the method
                // returns null.
                bmp = GenerateBitmapFromString(Resource.TextMessageOffline);
                {
                    int pos = GetImagePosition(bmp, nPrintWidth);
                    builder.AppendBitmapWithAbsolutePosition(bmp, false, pos);
                    var commands = builder.Commands;
                    if (bDoubleResolution == true)
                    {
                        builder.Clear();
                        builder.AppendRaw(AdjustResolution(commands));
                    }
                }
                return Convert.ToBase64String(builder.Commands);
            }
            catch (Exception)
            {
                return null;
            }
        }

        public string GenerateQRImageData(string bitmapFileName, bool bDoubleResolution, int nPrintWidth)
        {
            try
            {
                var builder = StarIoExt.CreateCommandBuilder(MivaDex.StarIOExtension.Emulation.StarGraphic);

                // The QR payload is the QRText resource followed by the Base64 cipher that
                // GenerateQrCode produces for the given name.
                var qrText = Resource.QRText + GenerateQrCode(bitmapFileName);
                byte[] qrcontent = Encoding.UTF8.GetBytes(qrText);


                // qrCodeSize maps to module size and error level: 1 gives 4 with L, 2 gives 5 with
                // L, and 0 or any other value gives 3 with M.
                int moduleSize = 3;
                QrCodeLevel qrcodeLevel = QrCodeLevel.L;

                switch (GetQrCodeSize())
                {
                    case 1:
                        moduleSize = 4;
                        break;
                    case 2:
                        moduleSize = 5;
                        break;
                    case 0:
                    default:
                        {
                            moduleSize = 3;
                            qrcodeLevel = QrCodeLevel.M;
                        }
                        break;
                }
                // Only the EAPS receipt type (2) gets a feed before the code; every type gets the
                // feed after it.
                if (GLOBAL_MICRORECEIPT_TYPE.Equals((int)RecieptType.EAPS))
                {
                    builder.AppendUnitFeed(32);
                }
                // This bitmap is built only to get the code's pixel width for centering; the
                // printer command itself encodes the QR code from the same content, model, level
                // and module size.
                var bitmap = BarcodeGenerator.CreateQrCodeBitmap(qrcontent, QrCodeModel.No2, qrcodeLevel, moduleSize);
                var pos = GetImagePosition(bitmap, nPrintWidth);
                builder.AppendQrCodeWithAbsolutePosition(qrcontent, QrCodeModel.No2, qrcodeLevel, moduleSize, pos);
                builder.AppendUnitFeed(32);

                var commands = builder.Commands;
                if (bDoubleResolution == true)
                {
                    builder.Clear();
                    builder.AppendRaw(AdjustResolution(commands));
                }
                commands = builder.Commands;

                return Convert.ToBase64String(commands);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Wraps the retailer name into pieces whose rendered width is at most 400, then renders
        /// the pieces joined by line breaks as one centered bitmap.
        /// </summary>
        public string GenerateRetailerNameImageData(bool bDoubleResolution, int nPrintWidth)
        {
            try
            {
                var builder = StarIoExt.CreateCommandBuilder(MivaDex.StarIOExtension.Emulation.StarGraphic);
                string text = GLOBAL_RETAILER_NAME;
                int length = GLOBAL_RETAILER_NAME.Length;

                Bitmap bitmap = GenerateBitmapFromString(text);
                Dictionary<int, int> dict = new Dictionary<int, int>();
                int index = 0;
                int endIndex = 0;

                // Greedy wrapping: shorten the current piece one character at a time until its
                // bitmap is at most 400 wide, record where it ends, then start the next piece
                // there. For a 30-character name whose full width is 600: if the first 20
                // characters fit, dict gets {20:20}; the remaining 10 then fit, giving {30:10},
                // and the loop stops because endIndex equals 30.
                while (true)
                {
                    // Each attempt disposes the previous bitmap before rendering the next
                    // candidate.
                    bitmap.Dispose();
                    bitmap = GenerateBitmapFromString(text);
                    if (bitmap.Width > 400)
                    {
                        length--;
                        text = GLOBAL_RETAILER_NAME.Substring(index, length);
                        continue;
                    }
                    endIndex += length;
                    // The key is the piece's end index in the name and the value is its length.
                    // Each piece ends later than the one before, so the keys do not repeat.
                    dict.Add(endIndex, text.Length);
                    if (endIndex == GLOBAL_RETAILER_NAME.Length)
                        break;
                    index = endIndex;
                    length = GLOBAL_RETAILER_NAME.Length - endIndex;
                    text = GLOBAL_RETAILER_NAME.Substring(index, length);
                }

                StringBuilder sb = new StringBuilder();
                int startIndex = 0;
                int i = 0;
                // Rebuilds the name from the recorded pieces, with CRLF between pieces and none
                // after the last. startIndex moves to each piece's end index.
                foreach (KeyValuePair<int, int> kvp in dict)
                {
                    i++;
                    length = kvp.Value;

                    if (dict.Count == i)
                    {
                        sb.Append(GLOBAL_RETAILER_NAME.Substring(startIndex, length));
                    }
                    else
                    {
                        sb.Append(GLOBAL_RETAILER_NAME.Substring(startIndex, length) + "\r\n");
                    }

                    startIndex = kvp.Key;
                }

                bitmap.Dispose();
                // GenerateBitmapFromString splits on '\n', so each recorded piece is drawn on its
                // own line.
                bitmap = GenerateBitmapFromString(sb.ToString());
                int pos = GetImagePosition(bitmap, nPrintWidth);
                builder.AppendBitmapWithAbsolutePosition(bitmap, false, pos);
                var commands = builder.Commands;
                if (bDoubleResolution == true)
                {
                    builder.Clear();
                    builder.AppendRaw(AdjustResolution(commands));
                }

                return Convert.ToBase64String(builder.Commands);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Formats the current local time with the ja-JP culture, so ddd gives the Japanese short
        /// weekday name, and renders it as a centered bitmap.
        /// </summary>
        public string GenerateDateImageData(bool bDoubleResolution, int nPrintWidth)
        {
            try
            {
                var builder = StarIoExt.CreateCommandBuilder(MivaDex.StarIOExtension.Emulation.StarGraphic);
                var ci = new CultureInfo("ja-JP");
                var now = DateTime.Now;
                var str = now.ToString("yyyy年MM月dd日(ddd) HH時mm分ss秒", ci);

                Bitmap bmp = GenerateBitmapFromString(str);
                {
                    int pos = GetImagePosition(bmp, nPrintWidth);
                    builder.AppendBitmapWithAbsolutePosition(bmp, false, pos);
                    var commands = builder.Commands;
                    if (bDoubleResolution == true)
                    {
                        builder.Clear();
                        builder.AppendRaw(AdjustResolution(commands));
                    }
                }

                return Convert.ToBase64String(builder.Commands);
            }
            catch (Exception)
            {
                return null;
            }
        }
        #endregion

        #region HelperMethodForImage

        /// <summary>
        /// Returns the left offset that centers the image. For a 200-wide image on 576, (576 - 200)
        /// / 2 = 188. Integer division drops any half pixel, and an image wider than nPrintWidth
        /// gets 0 instead of a negative offset.
        /// </summary>
        private int GetImagePosition(Bitmap bmp, int nPrintWidth)
        {
            int ret = (nPrintWidth - bmp.Width) / 2;
            return Math.Max(ret, 0);
        }

        /// <summary>
        /// Draws each '\n'-separated line in black with an 18-point font named ゴシック. Width comes
        /// from CalculateMeasureString and height is 28 per line. Any error, such as a measured
        /// width of zero, returns null.
        /// </summary>
        private Bitmap GenerateBitmapFromString(string str)
        {

            Bitmap bmp = null;
            try
            {
                var font = new Font("ゴシック", 18);
                var sf = new StringFormat();

                float formatY = 0;
                int textLine = 0;
                float startTextX = 0;
                float mergin = 0;

                SizeF size = CalculateMeasureString(str, font);
                string[] strArray = str.Split('\n');

                // The width is truncated to int and the height is fixed at 28 per line. mergin is
                // 0, so the first line starts at the top.
                bmp = new Bitmap((int)size.Width, (int)((28 * strArray.Length) + mergin));
                var g = Graphics.FromImage(bmp);
                {
                    foreach (string s in strArray)
                    {
                        // Each line is placed one font height below the previous one, as measured
                        // on this bitmap's Graphics.
                        formatY = mergin + textLine * font.GetHeight(g);
                        g.DrawString(s, font, Brushes.Black, startTextX, formatY, sf);
                        textLine++;
                    }
                    // The background is never filled, so pixels not covered by text keep the new
                    // bitmap's transparent value.
                    g.Dispose();
                    font.Dispose();
                }
            }
            catch (Exception)
            {
            }
            return bmp;
        }

        /// <summary>
        /// Measures each '\n'-separated line on a 2000x2000 scratch bitmap with a 2000 layout width
        /// and keeps the widest. The returned height is (lines - 1) times the font height;
        /// GenerateBitmapFromString uses only Width.
        /// </summary>
        static SizeF CalculateMeasureString(string str, Font Font)
        {
            float maxWidth = 0;
            float height = 0;
            int index = 0;

            var bmp = new Bitmap(2000, 2000);
            Graphics g = Graphics.FromImage(bmp);

            string[] strArray = str.Split('\n');
            foreach (string s in strArray)
            {
                SizeF measureString = g.MeasureString(s, Font, 2000);
                if (measureString.Width > maxWidth)
                    maxWidth = measureString.Width;
                height = (index) * Font.GetHeight(g);
                index++;
            }
            g.Dispose();
            bmp.Dispose();
            return new SizeF(maxWidth, height);
        }

        /// <summary>
        /// Rewrites StarGraphic raster commands so each image header and each raster row appears
        /// twice in a row. An ESC * r Y sequence copies 8 bytes twice. A 'b' byte starts a row
        /// whose length is the little-endian count in the next two bytes: 'b', 0x48, 0x00 means 72
        /// data bytes, so 75 bytes are written twice. Bytes that match neither pattern are not
        /// copied to the output.
        /// </summary>
        private byte[] AdjustResolution(byte[] inputBarr)
        {
            List<byte> outByteList = new List<byte>();

            for (int i = 0; i < inputBarr.Length; i++)
            {
                bool escFound = inputBarr[i].Equals((byte)0x1B);
                bool asteriskFound = escFound && inputBarr[i + 1].Equals((byte)0x2A);
                bool rFound = asteriskFound && inputBarr[i + 2].Equals((byte)0x72);
                bool yFound = rFound && inputBarr[i + 3].Equals((byte)0x59);
                if (escFound && asteriskFound && rFound && yFound) //0x1B, 0x2A, 0x72, 0x59( "\x1b*rY" )
                {
                    // ESC * r Y
                    byte[] imageHeader = inputBarr.Skip(i).Take(8).ToArray();  // length : 8byte 
                    outByteList.AddRange(imageHeader);
                    outByteList.AddRange(imageHeader);
                    // Together with the loop's i++, this moves past the 8-byte header.
                    i = i + 7;
                }

                if (inputBarr[i].Equals((byte)0x62)) // 'b'
                {
                    // The row length is the low byte plus the high byte times 256; for example,
                    // 0x48 + 0x00 * 256 = 72.
                    int count = inputBarr[i + 1] + (inputBarr[i + 2] * 256);
                    int headerSize = 3;
                    byte[] imageData = inputBarr.Skip(i).Take(headerSize + count).ToArray(); // length : 3byte + pixelData

                    outByteList.AddRange(imageData);
                    outByteList.AddRange(imageData);
                    // Lands on the row's last byte, so the loop's i++ moves to the next command.
                    i = i + headerSize + count - 1;
                }
            }

            return outByteList.ToArray();
        }
        #endregion

        #region Communication

        #region SensorCloudConnection

        /// Connect

        //・状態：applicationの起動時
        //・段取り：
        //    (1)Connect_Deviceメソッド
        //    (2)Create_Deviceメソッド
        //    (3)Create_ServiceAccountメソッド
        //    (4)Create_DeviceClientメソッド
        //・何ができる：
        //(1)端末の情報を元にクラウド側の管理画面に登録されているかどうかを確認 (device)
        //(2)未登録の場合、クラウド側に登録する。(device)
        //(3)サービス管理者アカウント情報を取得する（> (4) Device Client　の実行）
        //(4)サービス管理者アカウント情報を端末に保存する
        //(5)Device Client の実行

        public bool ConnectDevice001()
        {
            // Returns true only when the connect reply parses. The device name and session are
            // replaced in memory but not saved to the settings file here.
            bool bRetval = false;
            try
            {
                if (NetworkInterface.GetIsNetworkAvailable() == false)
                {
                    // Thrown so the catch logs the resource message and the method returns false.
                    // Several cloud methods below start with the same check.
                    throw new Exception(Resource.ErrorNetworkInterface);
                }

                ConnectResponse objResult;

                using (WebClient webClient = new WebClient())
                {
                    NameValueCollection requestString = new NameValueCollection();
                    requestString.Add("key", GLOBAL_KEY);
                    requestString.Add("session", GLOBAL_RETAILER_SESSION);
                    requestString.Add("device_id", GLOBAL_DEVICE_ID);
                    // Maps each edition to its URL resource. Enum.Parse also accepts numeric text,
                    // so an edition value outside the three keys throws KeyNotFoundException,
                    // which is logged like any other failure.
                    Dictionary<Edition, string> dic = new Dictionary<Edition, string>() 
                        { {
                              Edition.Production, Resource.ConnectProductionURL
                          },{
                              Edition.Test, Resource.ConnectTestURL
                          },{
                              Edition.PreProduction, Resource.ConnectPreProductionURL
                          }
                        };

                    // UploadValues sends the three values as a form-encoded POST and returns the
                    // raw reply body.
                    byte[] response = webClient.UploadValues(dic[GLOBAL_EDITION], requestString);
               
                    using (MemoryStream stream = new MemoryStream(response))
                    {
                        objResult = (ConnectResponse)new DataContractJsonSerializer(typeof(ConnectResponse)).ReadObject(stream);
                    }

                    GLOBAL_DEVICE_NAME = objResult.Result.DeviceName;
                    GLOBAL_DEVICE_SESSION = objResult.Result.DeviceSession;
                }

                string strValue = string.Format(Resource.ResultOfDevice + objResult.Result.DeviceName);
                DailyLogWriter.WriteLogEntry(Resource.ConnectDevice, strValue);

                bRetval = true;
            }
            catch (Exception ex)
            {
                DailyLogWriter.WriteLogEntry(Resource.ConnectDevice, ex.Message);
            }

            return bRetval;
        }

        /// Create_Device

        //・状態：connect_Deviceの実行に失敗したとき
        //・段取り：サーバアカウントが発行された最初の1度のみ
        //・何ができる：
        //    (1)ユニークID発行
        //    (2)URLにアクセスした時の擬似的な管理画面を作る
        public bool CreateDevice001()
        {
            // Works like ConnectDevice001 but sends only the key and retailer session. It also
            // replaces GLOBAL_DEVICE_ID with the id the server assigns.
            bool bRetval = false;
            try
            {
                if (NetworkInterface.GetIsNetworkAvailable() == false)
                {
                    throw new Exception(Resource.ErrorNetworkInterface);
                }

                CreateResponse objResult;

                using (WebClient webClient = new WebClient())
                {
                    NameValueCollection requestString = new NameValueCollection();
                    requestString.Add("key", GLOBAL_KEY);
                    requestString.Add("session", GLOBAL_RETAILER_SESSION);

                    Dictionary<Edition, string> dic = new Dictionary<Edition, string>()
                        { {
                              Edition.Production, Resource.CreateProductionURL
                          },{
                              Edition.Test, Resource.CreateTestURL
                          },{
                              Edition.PreProduction, Resource.CreatePreProductionURL
                          }
                        };
                    byte[] response = webClient.UploadValues(dic[GLOBAL_EDITION], requestString);

                    using (MemoryStream stream = new MemoryStream(response))
                    {
                        objResult = (CreateResponse)new DataContractJsonSerializer(typeof(CreateResponse)).ReadObject(stream);
                    }

                    GLOBAL_DEVICE_NAME = objResult.Result.DeviceName;
                    GLOBAL_DEVICE_ID = objResult.Result.DeviceId;
                    GLOBAL_DEVICE_SESSION = objResult.Result.DeviceSession;
                }
                string strValue = string.Format(Resource.ResultOfDevice + objResult.Result.DeviceName + Resource.DeviceID + objResult.Result.DeviceId);
                DailyLogWriter.WriteLogEntry(Resource.CreateDevice, strValue);

                bRetval = true;
            }
            catch (Exception ex)
            {
                DailyLogWriter.WriteLogEntry(Resource.CreateDevice, ex.Message);
            }

            return bRetval;
        }

        /// Create_ServiceAccount

        //・status:connect_Deviceの実行に失敗したとき
        //・段取り：サーバアカウントが発行された最初の1度のみ
        //・何ができる：
        //(1)サービス管理者アカウント作成
        //(2)Retailerデータベース作成
        //(3)サンプルデータベースの作成
        public int CreateServiceAccount001(string retailerName, string userName, string password)
        {
            // Builds a JSON-style body from resource fragments, escaping the three inputs with
            // JavaScriptStringEncode so quotes or backslashes in them stay inside their string
            // literals. It then classifies the reply by searching it for marker text.
            int ret = 0;
            try
            {
                if (NetworkInterface.GetIsNetworkAvailable() == false)
                {
                    throw new Exception(Resource.ErrorNetworkInterface);
                }
                string result;
                using (WebClient webClient = new WebClient())
                {
                    webClient.Headers[HttpRequestHeader.ContentType] = Resource.ContentType;
                    string requestString = Resource.PostPrefixRetailerName + System.Web.HttpUtility.JavaScriptStringEncode(retailerName) + Resource.PostSuffixPipeCls
                                         + Resource.PostPrefixUserName + System.Web.HttpUtility.JavaScriptStringEncode(userName) + Resource.PostSuffixPipeCls
                                         + Resource.PostPrefixPassword + System.Web.HttpUtility.JavaScriptStringEncode(password) + Resource.PostSuffixBrace;

                    Dictionary<Edition, string> dic = new Dictionary<Edition, string>() 
                        { {
                              Edition.Production, Resource.CreateSerAccProductionURL
                          },{
                              Edition.Test, Resource.CreateSerAccTestURL
                          },{
                              Edition.PreProduction, Resource.CreateSerAccDevelopmentURL
                          }
                        };
                    result = webClient.UploadString(dic[GLOBAL_EDITION], requestString);
                }
                // A reply without the OK marker is thrown with its own text as the message, so it
                // is logged and Failure (0) is returned.
                if (result.IndexOf(Resource.ResultOk) < 0)
                {
                    throw new Exception(result);
                }

                DailyLogWriter.WriteLogEntry(Resource.CreateServiceAccount, result);

                // ResultConfirmPassword is checked before ResultAlreadyExits, so a reply
                // containing both counts as Success.
                if (result.IndexOf(Resource.ResultConfirmPassword) >= 0)
                {
                    ret = (int)MethodResult.Success;
                }
                else if (result.IndexOf(Resource.ResultAlreadyExits) >= 0)
                {
                    ret = (int)MethodResult.InvalidAlreadyExists;
                }
                else
                {
                    ret = (int)MethodResult.InvalidUnknown;
                }
            }
            catch (Exception ex)
            {
                DailyLogWriter.WriteLogEntry(Resource.CreateServiceAccount, ex.Message);
                return (int)MethodResult.Failure;
            }
            return ret;
        }

        /// Create_DeviceClient

        //・状態：Create_ServiceAccount、connect_Deviceの実行が成功したとき
        //・段取り：
        //    (1)Device_Client作成
        //    (2)新しいハンドラーを作成し、その中で「C2D通信メッセージ受信待機」処理を行う
        public bool CreateDeviceClient001()
        {
            // Needs GLOBAL_RETAILER_ID, GLOBAL_USER_NAME, GLOBAL_PASSWORD and GLOBAL_DEVICE_ID set
            // beforehand, from the settings file or from the login and create calls.
            bool bRetval = false;

            try
            {
                if (NetworkInterface.GetIsNetworkAvailable() == false)
                {
                    throw new Exception(Resource.ErrorNetworkInterface);
                }

                // Only one client per instance: calling this again before CloseDeviceClient001
                // logs an error and returns false.
                if (client != null)
                {
                    throw new Exception(Resource.AlreadyExistsDeviceClient);
                }

                string result;
                using (WebClient webClient = new WebClient())
                {
                    webClient.Headers[HttpRequestHeader.ContentType] = Resource.ContentType;

                    DeviceClientRequest request = new DeviceClientRequest()
                    {
                        RetailerId = GLOBAL_RETAILER_ID,
                        UserName = GLOBAL_USER_NAME,
                        Password = GLOBAL_PASSWORD,
                        DeviceId = GLOBAL_DEVICE_ID
                    };

                    using (MemoryStream stream = new MemoryStream())
                    {
                        // Serializes the request to JSON with keys retailer_id, user_name,
                        // password and device_id. The password is sent as the decoded text.
                        new DataContractJsonSerializer(typeof(DeviceClientRequest)).WriteObject(stream, request);
                        string requestString = Encoding.UTF8.GetString(stream.ToArray());

                        Dictionary<Edition, string> dic = new Dictionary<Edition, string>() 
                        { {
                              Edition.Production, Resource.DeviceClientProductionURL
                          },{
                              Edition.Test, Resource.DeviceClientTestURL
                          },{
                              Edition.PreProduction, Resource.DeviceClientPreProductionURL
                          }
                        };
                        result = webClient.UploadString(dic[GLOBAL_EDITION], requestString);
                    }
                }

                DeviceClientResponse response;
                using (MemoryStream stream = new MemoryStream(Encoding.UTF8.GetBytes(result)))
                {
                    response = (DeviceClientResponse)new DataContractJsonSerializer(typeof(DeviceClientResponse)).ReadObject(stream);
                    var authMethod = new DeviceAuthenticationWithRegistrySymmetricKey(response.Result.Id, response.Result.Key);
                    // Opens the device connection over AMQP on WebSockets only, authenticating
                    // with the id and symmetric key from the reply.
                    client = DeviceClient.Create(response.Result.Uri, authMethod, TransportType.Amqp_WebSocket_Only);
                    client.OperationTimeoutInMilliseconds = 0;
                }

                // Started only after client is assigned, because ReceiveThread copies client when
                // it starts and loops while the field still equals that copy.
                thread = new Thread(ReceiveThread);
                thread.IsBackground = true;
                thread.Start();

                DailyLogWriter.WriteLogEntry(Resource.CreateDeviceClient, response.Result.Uri);

                bRetval = true;
            }
            catch (Exception ex)
            {
                DailyLogWriter.WriteLogEntry(Resource.CreateDeviceClient, ex.Message);
            }

            return bRetval;
        }

        //・状態：モバイルアプリが終了するとき
        //・段取り：端末を終了する前に実行
        //・何ができる：C2D通信メッセージ受信待機用ハンドラの削除
        public bool CloseDeviceClient001()
        {
            // Order matters: closing and nulling client first makes ReceiveThread's loop condition
            // false before the thread is aborted and joined.
            bool bRetval = false;

            try
            {
                if (client == null)
                {
                    // Without an open client the method logs an error and returns false, leaving
                    // thread as it is.
                    throw new Exception(Resource.NullTypeDeviceClient);
                }

                client.CloseAsync().Wait();
                client = null;
                thread.Abort();
                thread.Join();

                DailyLogWriter.WriteLogEntry(Resource.CloseDeviceClient, Resource.ClosedDeviceClient);
                bRetval = true;
            }
            catch (Exception ex)
            {
                DailyLogWriter.WriteLogEntry(Resource.CloseDeviceClient, ex.Message);
            }

            return bRetval;
        }

        /// HandleCommand
        //・状態：Create_DeviceClient　の実行が成功したとき
        //・段取り：Create_DeviceClient　メソッド内で実行される
        //・何ができる：メッセージの着信確認・着信時の動作
        //(1)（新しいハンドラで）モニタリングスレッドを実行
        //(2)（新しいハンドラで）クラウドからのメッセージを受信したときの処理
        public async void ReceiveThread()
        {
            // Captures the current client so the loop ends once CloseDeviceClient001 clears the
            // field or another value replaces it.
            DeviceClient receiver = client;
            DailyLogWriter.WriteLogEntry(Resource.LocalThread, Resource.LocalThreadWait);
            while (client == receiver)
            {
                try
                {
                    Message receivedMessage = await receiver.ReceiveAsync();
                    // ReceiveAsync returns null when no message arrives within its wait, and the
                    // loop then simply waits again.
                    if (receivedMessage == null)
                    {
                        continue;
                    }

                    try
                    {
                        var bytes = receivedMessage.GetBytes();
                        // The ASCII text is used only for the log; the JSON is parsed from the
                        // original bytes.
                        var str = Encoding.ASCII.GetString(bytes);
                        DailyLogWriter.WriteLogEntry(Resource.LocalThread, str);

                        C2DContent c2dContent;
                        using (MemoryStream bodyStream = new MemoryStream(bytes))
                        {
                            c2dContent = (C2DContent)new DataContractJsonSerializer(typeof(C2DContent)).ReadObject(bodyStream);
                        }
                        // Passes the message to CouponPrinter along with the settings path. The
                        // message is completed only if parsing and this call both succeed, so a
                        // failing message is logged and not completed.
                        CouponPrinter.ApplyCouponMessage(c2dContent, GLOBAL_PARH);

                        await receiver.CompleteAsync(receivedMessage);
                    }
                    catch (Exception ex)
                    {
                        DailyLogWriter.WriteLogEntry(Resource.LocalThread, ex.Message);
                    }
                }
                catch (Exception ex)
                {
                    DailyLogWriter.WriteLogEntry(Resource.LocalThread, ex.Message);
                    // A failure of the receive itself pauses 10 seconds before retrying, so
                    // repeated errors do not spin the loop.
                    Thread.Sleep(10000);
                }
            }
        }
        #endregion SensorCloudConnection

        #region CloudCommunication
        ///Login
        //・状態：Connect_Device　の実行が成功し、サーバ通信関連の情報がまだ設定されていないとき
        //・段取り：Connect_Device　の実行後
        //・何ができる：
        //(1)サーバに登録してある管理者のUser＿ID、Password をもとに管理者情報を取得
        //(2)取得した情報を当該プロジェクトに実装
        public int LoginService001(string userName, string password)
        {
            // Posts the user name and password as a form, with the UserAgent resource as a header.
            // On success it stores the retailer session, key, name and id in memory and returns 1.
            // An error with the password-failure code returns -1, any other error returns -99, and
            // an exception returns 0.
            int ret = 0;

            try
            {
                if (NetworkInterface.GetIsNetworkAvailable() == false)
                {
                    throw new Exception(Resource.ErrorNetworkInterface);
                }

                LoginResponse objLogin;
                using (WebClient webClient = new WebClient())
                {
                    webClient.Headers[HttpRequestHeader.UserAgent] = Resource.UserAgent;
                    NameValueCollection requestString = new NameValueCollection();
                    requestString.Add("username", userName);
                    requestString.Add("password", password);
                    Dictionary<Edition, string> dic = new Dictionary<Edition, string> 
                    { 
                      { Edition.Production, Resource.LoginProductionURL },
                      { Edition.Test, Resource.LoginTest },
                      { Edition.PreProduction, Resource.LoginPreProduction }
                    };

                    byte[] response = webClient.UploadValues(dic[GLOBAL_EDITION], requestString);

                    using (MemoryStream stream = new MemoryStream(response))
                    {
                        objLogin = (LoginResponse)new DataContractJsonSerializer(typeof(LoginResponse)).ReadObject(stream);
                    }
                }

                // If the reply has neither result nor error, reading Error.Code throws, and the
                // catch returns Failure.
                if (objLogin.Result == null)
                {
                    //I/Fがエラーの場合
                    if (objLogin.Error.Code == Resource.ResultPasswordAuthFailed)
                    {
                        string strValue = string.Format(Resource.ErrorWebRequestMessage + objLogin.Error.Message + Resource.ErrorWebRequestCode + objLogin.Error.Code);
                        DailyLogWriter.WriteLogEntry(Resource.Login, strValue);
                        ret = (int)MethodResult.InvalidAuthentication;
                    }
                    else
                    {
                        ret = (int)MethodResult.InvalidUnknown;
                    }
                }
                else
                {
                    GLOBAL_RETAILER_SESSION = objLogin.Result.RetailerSession;
                    // The key is stored exactly as the server returns it, without the upper-casing
                    // applied when loading from file.
                    GLOBAL_KEY = objLogin.Result.Key;
                    GLOBAL_RETAILER_NAME = objLogin.Result.RetailerName;
                    GLOBAL_RETAILER_ID = objLogin.Result.RetailerId;
                    string strValue = string.Format(Resource.ResultOfRetailer + objLogin.Result.RetailerName);
                    DailyLogWriter.WriteLogEntry(Resource.Login, strValue);
                    ret = (int)MethodResult.Success;
                }
            }
            catch (Exception ex)
            {
                DailyLogWriter.WriteLogEntry(Resource.Login, ex.Message);
                return (int)MethodResult.Failure;
            }

            return ret;
        }

        /// UpdateStatus

        //・状態：Login　の実行が成功したとき
        //・段取り：updateと各メソッド内で1分ごとに実行
        //・何ができる：モバイルアプリと端末の関連付け
        public bool UpdateStatus001(string code)
        {
            // Sends the key, the device session and the caller's code. The reply is only logged,
            // so true means the request completed, whatever the server answered.
            bool bRetval = false;

            try
            {
                if (NetworkInterface.GetIsNetworkAvailable() == false)
                {
                    throw new Exception(Resource.ErrorNetworkInterface);
                }

                string result;
                using (WebClient webClient = new WebClient())
                {
                    webClient.Headers[HttpRequestHeader.ContentType] = Resource.ContentType;
                    string requestString = Resource.PostPrefixKey + GLOBAL_KEY + Resource.PostSuffixPipeCls;
                    requestString = requestString + Resource.PostPrefixSession + GLOBAL_DEVICE_SESSION + Resource.PostSuffixPipeCls;
                    requestString = requestString + Resource.PostPrefixCode + code + Resource.PostSuffixBrace;

                    Dictionary<Edition, string> dic = new Dictionary<Edition, string>() 
                        { {
                              Edition.Production, Resource.DeviceUpdateProductionURL
                          },{
                              Edition.Test, Resource.DeviceUpdateTestURL
                          },{
                              Edition.PreProduction, Resource.DeviceUpdatePreProductionURL
                          }
                        };
                    result = webClient.UploadString(dic[GLOBAL_EDITION], requestString);
                }

                DailyLogWriter.WriteLogEntry(Resource.UpdateStatus, result);

                bRetval = true;
            }
            catch (Exception ex)
            {
                DailyLogWriter.WriteLogEntry(Resource.UpdateStatus, ex.Message);
            }

            return bRetval;
        }
        #endregion CloudCommunication

        public bool UploadBinFile001(string srcPath, Emulation emulation, CharacterCode characterCode, int width)
        {
            // The destination is the source directory plus retailer id, device id, source file
            // name without extension, and the moving-file suffix. For example, srcPath C:\r\a.bin
            // with retailer R1 and device D2 gives C:\r\R1D2a followed by the suffix.
            var destPath = Path.GetDirectoryName(srcPath) + "\\" + GLOBAL_RETAILER_ID + GLOBAL_DEVICE_ID + Path.GetFileNameWithoutExtension(srcPath) + Resource.SuffixMovingFile;

            try
            {
                // File.Copy without overwrite throws if the destination already exists, so the
                // method returns false without uploading.
                File.Copy(srcPath, destPath);

                var di = new DirectoryInfo(Path.GetDirectoryName(destPath));
                // Picks up every pending file that matches the pattern, including files left by
                // earlier failed calls, and uploads them in the order set by
                // AppHelpers.CompareByLastWrite.
                var fileLists = di.GetFiles(Resource.DeletePatternFile).ToList();
                fileLists.Sort(AppHelpers.CompareByLastWrite);

                foreach (var fi in fileLists)
                {
                    // Checked for each file, so losing the network partway through stops the loop
                    // and keeps the remaining files for a later call.
                    if (NetworkInterface.GetIsNetworkAvailable() == false)
                    {
                        throw new Exception(Resource.ErrorNetworkInterface);
                    }

                    string result;
                    using (WebClient webClient = new WebClient())
                    {
                        webClient.Headers[HttpRequestHeader.ContentType] = Resource.ContentType;

                        using (var fs = File.OpenRead(fi.FullName))
                        {
                            var buff = new byte[fs.Length];
                            fs.Read(buff, 0, buff.Length);

                            var uploadBinParameter = new UploadBinParameter();

                            // Each file in the batch is tagged with this call's printer settings,
                            // including files queued by an earlier call.
                            uploadBinParameter.PrinterConfiguration.Emulation = emulation;
                            uploadBinParameter.PrinterConfiguration.CharacterCode = characterCode;
                            uploadBinParameter.PrinterConfiguration.Width = width;

                            uploadBinParameter.SourceConfiguration.FileName = Path.GetFileNameWithoutExtension(fi.Name);
                            uploadBinParameter.SourceConfiguration.Base64String = Convert.ToBase64String(buff);

                            uploadBinParameter.AllReceiptsConfiguration.Key = GLOBAL_KEY;
                            uploadBinParameter.AllReceiptsConfiguration.Session = GLOBAL_DEVICE_SESSION;
                            uploadBinParameter.AllReceiptsConfiguration.RetailerId = GLOBAL_RETAILER_ID;
                            uploadBinParameter.AllReceiptsConfiguration.DeviceId = GLOBAL_DEVICE_ID;

                            using (MemoryStream stream = new MemoryStream())
                            {
                                new DataContractJsonSerializer(typeof(UploadBinParameter)).WriteObject(stream, uploadBinParameter);
                                var requestString = Encoding.UTF8.GetString(stream.ToArray());

                                Dictionary<Edition, string> dic = new Dictionary<Edition, string>() 
                                                                    {
                                                                        { Edition.Production, Resource.StoreReceiptProductionURL },
                                                                        { Edition.Test, Resource.StoreReceiptTestURL },
                                                                        { Edition.PreProduction, Resource.StoreReceiptPreProductionURL }
                                                                    };
                                result = webClient.UploadString(dic[GLOBAL_EDITION], requestString);
                            }
                        }
                    }

                    DailyLogWriter.WriteLogEntry(Resource.StoreReceipt, result);

                    // A file is deleted only after its upload returns, so a failed upload leaves
                    // the file queued.
                    File.Delete(fi.FullName);
                }
            }
            catch (Exception ex)
            {
                DailyLogWriter.WriteLogEntry(Resource.StoreReceipt, ex.Message);

                try
                {
                    // After any failure, AppHelpers.EnsureFreeSpace is called with the destination
                    // path. A false result is logged as ErrorDeleteMovingFile, and the method
                    // returns false either way.
                    if (AppHelpers.EnsureFreeSpace(destPath) == false)
                    {
                        throw new Exception(Resource.ErrorDeleteMovingFile);
                    }
                }
                catch (Exception ex1)
                {
                    DailyLogWriter.WriteLogEntry(Resource.StoreReceipt, ex1.Message);
                }

                return false;
            }

            return true;
        }

        public bool UploadPngFile001(string srcPath)
        {
            // Uses the same queue scheme as UploadBinFile001, but re-saves the source as PNG under
            // the convert suffix and builds the body from resource fragments instead of a data
            // contract.
            var destPath = Path.GetDirectoryName(srcPath) + "\\" + GLOBAL_RETAILER_ID + GLOBAL_DEVICE_ID + Path.GetFileNameWithoutExtension(srcPath) + Resource.SuffixMovingConvertFile;

            try
            {
                // Loading the source through Image allows any format GDI+ can read to be
                // converted. The using block releases the source file after saving.
                using (Image img = Image.FromFile(srcPath))
                {
                    img.Save(destPath, ImageFormat.Png);
                }

                var di = new DirectoryInfo(Path.GetDirectoryName(destPath));
                var fileLists = di.GetFiles(Resource.DeletePatternConvertFile).ToList();
                fileLists.Sort(AppHelpers.CompareByLastWrite);

                foreach (var fi in fileLists)
                {
                    if (NetworkInterface.GetIsNetworkAvailable() == false)
                    {
                        throw new Exception(Resource.ErrorNetworkInterface);
                    }

                    string result;
                    using (WebClient webClient = new WebClient())
                    {
                        webClient.Headers[HttpRequestHeader.ContentType] = Resource.ContentType;

                        using (var fs = File.OpenRead(fi.FullName))
                        {
                            var buff = new byte[fs.Length];
                            fs.Read(buff, 0, buff.Length);

                            var base64String = Convert.ToBase64String(buff);
                            var fileName = Path.GetFileNameWithoutExtension(fi.Name);

                            var requestString = Resource.PostPrefixKey + GLOBAL_KEY + Resource.PostSuffixPipeCls;
                            requestString = requestString + Resource.PostPrefixSession + GLOBAL_DEVICE_SESSION + Resource.PostSuffixPipeCls;
                            requestString = requestString + Resource.PostPrefixDeviceID + GLOBAL_DEVICE_ID + Resource.PostSuffixPipeCls;
                            requestString = requestString + Resource.PostPrefixRetailerID + GLOBAL_RETAILER_ID + Resource.PostSuffixPipeCls;
                            // The Base64 text is inserted unescaped. Base64 uses only letters,
                            // digits, '+', '/' and '=', none of which need escaping in a JSON
                            // string.
                            requestString = requestString + Resource.PostPrefixBase64String + base64String + Resource.PostSuffixPipeCls;
                            requestString = requestString + Resource.PostPrefixFile + fileName + Resource.PostSuffixBrace;

                            Dictionary<Edition, string> dic = new Dictionary<Edition, string>() 
                                                                    {
                                                                        { Edition.Production, Resource.UploadPngProductionURL },
                                                                        { Edition.Test, Resource.UploadPngTestURL },
                                                                        { Edition.PreProduction, Resource.UploadPngPreProductionURL }
                                                                    };
                            result = webClient.UploadString(dic[GLOBAL_EDITION], requestString);
                        }
                    }

                    DailyLogWriter.WriteLogEntry(Resource.UploadPng, result);

                    File.Delete(fi.FullName);
                }
            }
            catch (Exception ex)
            {
                DailyLogWriter.WriteLogEntry(Resource.UploadPng, ex.Message);

                try
                {
                    if (AppHelpers.EnsureFreeSpace(destPath) == false)
                    {
                        throw new Exception(Resource.ErrorDeleteMovingFile);
                    }
                }
                catch (Exception ex1)
                {
                    DailyLogWriter.WriteLogEntry(Resource.UploadPng, ex1.Message);
                }

                return false;
            }

            return true;
        }

        /// <summary>
        /// Starts an asynchronous PUT of the printed coupon ids and returns true once the request
        /// is started. The server's reply or error is only logged, by the completion handler.
        /// </summary>
        public bool UploadPrintedPromoNumber001(List<string> CouponIdList)
        {
            try
            {
                if (NetworkInterface.GetIsNetworkAvailable() == false)
                {
                    throw new Exception(Resource.ErrorNetworkInterface);
                }

                using (WebClient webClient = new WebClient())
                {
                    webClient.Headers[HttpRequestHeader.ContentType] = Resource.ContentType;

                    // The local XML time has up to 7 fraction digits with trailing zeros dropped,
                    // then a 6-character offset, 33 characters at most. The Remove call deletes
                    // the fraction at index 19. With 7 digits the length is 33 and 8 characters
                    // go. With 2 digits the length is 28, so 8 - 5 = 3 characters (the dot and 2
                    // digits) go. With no fraction the length is 25 and nothing is removed.
                    var printdate = XmlConvert.ToString(DateTime.Now, XmlDateTimeSerializationMode.Local);
                    printdate = printdate.Remove(19, 8 - (33 - printdate.Length));

                    var requestString = Resource.PostPrefixKey + GLOBAL_KEY + Resource.PostSuffixPipeCls;
                    requestString = requestString + Resource.PostPrefixSession + GLOBAL_DEVICE_SESSION + Resource.PostSuffixPipeCls;
                    requestString = requestString + Resource.PostPrefixPrintDate + printdate + Resource.PostSuffixPipeCls;

                    requestString = requestString + Resource.PostPrefixPromos;
                    // Each id gets the promo-id prefix and the comma suffix. TrimEnd then strips
                    // trailing commas and spaces before the closing bracket, so no separator
                    // follows the last id; with an empty list only the prefix and the bracket
                    // remain.
                    foreach (var content in CouponIdList)
                    {
                        requestString = requestString + Resource.PostPrefixPromoId + content + Resource.PostPromoSuffixComma;
                    }
                    requestString = requestString.TrimEnd(new[] { ',', ' ' });
                    requestString = requestString + Resource.PostSuffixBracket;

                    Dictionary<Edition, string> dic = new Dictionary<Edition, string>() 
                                                        {
                                                            { Edition.Production, Resource.DevicePromotionSentProductionURL },
                                                            { Edition.Test, Resource.DevicePromotionSentTestURL },
                                                            { Edition.PreProduction, Resource.DevicePromotionSentPreProductionURL }
                                                        };
                    // The handler is attached before the upload starts, so it receives the
                    // completion whether the upload succeeds or fails.
                    webClient.UploadStringCompleted += (s, e) =>
                    {
                        if (e.Error == null)
                        {
                            DailyLogWriter.WriteLogEntry(Resource.UploadPrintedPromoNumber, e.Result);
                        }
                        else
                        {
                            DailyLogWriter.WriteLogEntry(Resource.UploadPrintedPromoNumber, e.Error.Message);
                        }
                    };

                    // UploadStringAsync returns right away. Errors that happen later reach only
                    // the handler, not the catch below.
                    webClient.UploadStringAsync(new Uri(dic[GLOBAL_EDITION]), Resource.PutMethod, requestString);
                }
            }
            catch (Exception ex)
            {
                DailyLogWriter.WriteLogEntry(Resource.UploadPrintedPromoNumber, ex.Message);
                return false;
            }

            return true;
        }
        #endregion Communication
    }
}
