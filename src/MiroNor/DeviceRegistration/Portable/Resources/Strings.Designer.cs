namespace MiroNor.DeviceRegistration.Portable.Resources {
    /// <summary>
    ///   Egy lokalizált karakterláncokat kereső, erősen típusos erőforrásosztály stb.
    /// </summary>
    // Az osztályt a ResGen vagy a Visual Studio automatikusan létrehozta.
    // A tagok hozzáadásához vagy eltávolításához szerkessze a .ResX fájlt, majd futtassa újból az ResGen
    // a következő paranccsal: ResGen /str C#, vagy vagy indítsa újra a Visual Studio-t.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "16.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class Strings {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Strings() {
        }
        
        /// <summary>
        ///   Visszaadja az osztály által használt gyorsítótárazott ResourceManager példányt.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("MiroNor.DeviceRegistration.Portable.Resources.Strings", typeof(Strings).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Felülbírálja az aktuális szál CurrentUICulture tulajdonságát az összes
        ///   erőforrás-hozzárendelés használatával, amely ezt az erősen típusos erőforrásosztályt használja.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        ///   A(z) Current registration status: {0} (hint: system tray) jellegű, lokalizált karakterláncot keres.
        /// </summary>
        public static string Caption_AppStatusInfo_Template {
            get {
                return ResourceManager.GetString("Caption_AppStatusInfo_Template", resourceCulture);
            }
        }
        
        /// <summary>
        ///   A(z) Cancel jellegű, lokalizált karakterláncot keres.
        /// </summary>
        public static string Caption_DiagnosticRequest_Cancel {
            get {
                return ResourceManager.GetString("Caption_DiagnosticRequest_Cancel", resourceCulture);
            }
        }
        
        /// <summary>
        ///   A(z) Submit jellegű, lokalizált karakterláncot keres.
        /// </summary>
        public static string Caption_DiagnosticRequest_Submit {
            get {
                return ResourceManager.GetString("Caption_DiagnosticRequest_Submit", resourceCulture);
            }
        }
        
        /// <summary>
        ///   A(z) Wi-Fi connection lost jellegű, lokalizált karakterláncot keres.
        /// </summary>
        public static string Caption_MissingWifiConnection {
            get {
                return ResourceManager.GetString("Caption_MissingWifiConnection", resourceCulture);
            }
        }
        
        /// <summary>
        ///   A(z) Check WiFi connection and battery saver jellegű, lokalizált karakterláncot keres.
        /// </summary>
        public static string Caption_MissingWifiConnectionTitle {
            get {
                return ResourceManager.GetString("Caption_MissingWifiConnectionTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   A(z) Sending diagnostic info failed! jellegű, lokalizált karakterláncot keres.
        /// </summary>
        public static string Caption_SendingLogsFailed {
            get {
                return ResourceManager.GetString("Caption_SendingLogsFailed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   A(z) Log files uploaded successfully. ID: {0} jellegű, lokalizált karakterláncot keres.
        /// </summary>
        public static string Caption_UploadedLogFilesSuccessfully_Template {
            get {
                return ResourceManager.GetString("Caption_UploadedLogFilesSuccessfully_Template", resourceCulture);
            }
        }
        
        /// <summary>
        ///   A(z) Active jellegű, lokalizált karakterláncot keres.
        /// </summary>
        public static string Enum_RegistrationStatus_Active {
            get {
                return ResourceManager.GetString("Enum_RegistrationStatus_Active", resourceCulture);
            }
        }
        
        /// <summary>
        ///   A(z) Deregistered jellegű, lokalizált karakterláncot keres.
        /// </summary>
        public static string Enum_RegistrationStatus_Deregistered {
            get {
                return ResourceManager.GetString("Enum_RegistrationStatus_Deregistered", resourceCulture);
            }
        }
        
        /// <summary>
        ///   A(z) Late jellegű, lokalizált karakterláncot keres.
        /// </summary>
        public static string Enum_RegistrationStatus_Late {
            get {
                return ResourceManager.GetString("Enum_RegistrationStatus_Late", resourceCulture);
            }
        }
        
        /// <summary>
        ///   A(z) Lost jellegű, lokalizált karakterláncot keres.
        /// </summary>
        public static string Enum_RegistrationStatus_Lost {
            get {
                return ResourceManager.GetString("Enum_RegistrationStatus_Lost", resourceCulture);
            }
        }
        
        /// <summary>
        ///   A(z) Device registration failed! jellegű, lokalizált karakterláncot keres.
        /// </summary>
        public static string Error_RegistrationFailed {
            get {
                return ResourceManager.GetString("Error_RegistrationFailed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   A(z) Device unregistering failed! jellegű, lokalizált karakterláncot keres.
        /// </summary>
        public static string Error_UnregisteringFailed {
            get {
                return ResourceManager.GetString("Error_UnregisteringFailed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   A(z) Unable to read log entry from file. jellegű, lokalizált karakterláncot keres.
        /// </summary>
        public static string FileCannotBeRead {
            get {
                return ResourceManager.GetString("FileCannotBeRead", resourceCulture);
            }
        }
        
        /// <summary>
        ///   A(z) Could not find any logs. jellegű, lokalizált karakterláncot keres.
        /// </summary>
        public static string NoLogs {
            get {
                return ResourceManager.GetString("NoLogs", resourceCulture);
            }
        }
        
        /// <summary>
        ///   A(z) Registration is lost jellegű, lokalizált karakterláncot keres.
        /// </summary>
        public static string RegistrationLost {
            get {
                return ResourceManager.GetString("RegistrationLost", resourceCulture);
            }
        }
        
        /// <summary>
        ///   A(z) Registration is lost jellegű, lokalizált karakterláncot keres.
        /// </summary>
        public static string RegistrationLostTitle {
            get {
                return ResourceManager.GetString("RegistrationLostTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   A(z) Registration completed successfully jellegű, lokalizált karakterláncot keres.
        /// </summary>
        public static string RegistrationSucceeded {
            get {
                return ResourceManager.GetString("RegistrationSucceeded", resourceCulture);
            }
        }
    }
}
