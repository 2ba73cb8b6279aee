namespace MivaDex.Helpers.MsgBox.Properties {
    /// <summary>
    ///   The button texts of MsgBox, read from MsgBox/Properties/Resources.resx.
    /// </summary>
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("MivaDex.Helpers.MsgBox.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Abort.
        /// </summary>
        internal static string String_Button_Abort {
            get {
                return ResourceManager.GetString("String_Button_Abort");
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Cancel.
        /// </summary>
        internal static string String_Button_Cancel {
            get {
                return ResourceManager.GetString("String_Button_Cancel");
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Ignore.
        /// </summary>
        internal static string String_Button_Ignore {
            get {
                return ResourceManager.GetString("String_Button_Ignore");
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to No.
        /// </summary>
        internal static string String_Button_No {
            get {
                return ResourceManager.GetString("String_Button_No");
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to OK.
        /// </summary>
        internal static string String_Button_OK {
            get {
                return ResourceManager.GetString("String_Button_OK");
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Retry.
        /// </summary>
        internal static string String_Button_Retry {
            get {
                return ResourceManager.GetString("String_Button_Retry");
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Yes.
        /// </summary>
        internal static string String_Button_Yes {
            get {
                return ResourceManager.GetString("String_Button_Yes");
            }
        }
    }
}
