namespace MiroNor.Common.Resources {
    /// <summary>
    ///   Klasa zasobów tekstowych o ściśle określonych typach itd.
    ///   Ta klasa została wygenerowana automatycznie za pomocą narzędzia StronglyTypedResourceBuilder
    ///   za pośrednictwem narzędzia takiego jak ResGen lub Visual Studio.
    ///   Aby dodać lub usunąć składową, edytuj plik z rozszerzeniem ResX, a następnie uruchom narzędzie ResGen
    ///   z opcją /str ponownie lub przebuduj swój projekt VS.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
    public class FrameworkStrings {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal FrameworkStrings() {
        }
        
        /// <summary>
        ///   Udostępnia buforowane wystąpienie ResourceManager używane przez tę klasę.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("MiroNor.Common.Resources.FrameworkStrings", typeof(FrameworkStrings).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Zastępuje bieżącą właściwość CurrentUICulture bieżącego wątku dla wszystkich
        ///   przypadków przeszukiwania zasobów za pomocą tej klasy zasobów o ściśle określonym typie.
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
        ///   Odnajduje zlokalizowany ciąg znaków podobny do Zatwierdź.
        /// </summary>
        public static string Accept {
            get {
                return ResourceManager.GetString("Accept", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Odnajduje zlokalizowany ciąg znaków podobny do Dodaj.
        /// </summary>
        public static string Add {
            get {
                return ResourceManager.GetString("Add", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Odnajduje zlokalizowany ciąg znaków podobny do Anuluj.
        /// </summary>
        public static string Cancel {
            get {
                return ResourceManager.GetString("Cancel", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Odnajduje zlokalizowany ciąg znaków podobny do Wstrzymano.
        /// </summary>
        public static string Caption_AppPaused {
            get {
                return ResourceManager.GetString("Caption_AppPaused", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Odnajduje zlokalizowany ciąg znaków podobny do Nie.
        /// </summary>
        public static string Caption_No {
            get {
                return ResourceManager.GetString("Caption_No", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Odnajduje zlokalizowany ciąg znaków podobny do Wstrzymaj.
        /// </summary>
        public static string Caption_Pause {
            get {
                return ResourceManager.GetString("Caption_Pause", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Odnajduje zlokalizowany ciąg znaków podobny do Złap linię i odciągnij ją w prawo lub w lewo, aby wykonać działanie.
        /// </summary>
        public static string Caption_PauseAppStatusInfo {
            get {
                return ResourceManager.GetString("Caption_PauseAppStatusInfo", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Odnajduje zlokalizowany ciąg znaków podobny do Czy chcesz wstrzymać rejestrowanie zdarzeń?.
        /// </summary>
        public static string Caption_PauseConfirmation {
            get {
                return ResourceManager.GetString("Caption_PauseConfirmation", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Odnajduje zlokalizowany ciąg znaków podobny do Nie można wstrzymać rejestrowania zdarzeń.
        /// </summary>
        public static string Caption_PausingIsNotAllowed {
            get {
                return ResourceManager.GetString("Caption_PausingIsNotAllowed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Odnajduje zlokalizowany ciąg znaków podobny do Aplikacja jest wstrzymana. Lokalizacja nie jest rejestrowana..
        /// </summary>
        public static string Caption_ResumeConfirmation {
            get {
                return ResourceManager.GetString("Caption_ResumeConfirmation", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Odnajduje zlokalizowany ciąg znaków podobny do Przesuń linię i złap ją w prawo lub w lewo, aby włączyć rejestrowanie zdarzeń..
        /// </summary>
        public static string Caption_SlideToEnable {
            get {
                return ResourceManager.GetString("Caption_SlideToEnable", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Odnajduje zlokalizowany ciąg znaków podobny do Naciśnij, aby wznowić.
        /// </summary>
        public static string Caption_TapToUnpause {
            get {
                return ResourceManager.GetString("Caption_TapToUnpause", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Odnajduje zlokalizowany ciąg znaków podobny do Wznów.
        /// </summary>
        public static string Caption_Unpause {
            get {
                return ResourceManager.GetString("Caption_Unpause", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Odnajduje zlokalizowany ciąg znaków podobny do Tak.
        /// </summary>
        public static string Caption_Yes {
            get {
                return ResourceManager.GetString("Caption_Yes", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Odnajduje zlokalizowany ciąg znaków podobny do Usuń.
        /// </summary>
        public static string Delete {
            get {
                return ResourceManager.GetString("Delete", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Odnajduje zlokalizowany ciąg znaków podobny do Domena.
        /// </summary>
        public static string Domain {
            get {
                return ResourceManager.GetString("Domain", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Odnajduje zlokalizowany ciąg znaków podobny do Gotowe.
        /// </summary>
        public static string Done {
            get {
                return ResourceManager.GetString("Done", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Odnajduje zlokalizowany ciąg znaków podobny do Nie pytaj ponownie.
        /// </summary>
        public static string DontAskAgain {
            get {
                return ResourceManager.GetString("DontAskAgain", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Odnajduje zlokalizowany ciąg znaków podobny do Edytuj.
        /// </summary>
        public static string Edit {
            get {
                return ResourceManager.GetString("Edit", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Odnajduje zlokalizowany ciąg znaków podobny do Błąd.
        /// </summary>
        public static string Error {
            get {
                return ResourceManager.GetString("Error", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Odnajduje zlokalizowany ciąg znaków podobny do Imię.
        /// </summary>
        public static string Firstname {
            get {
                return ResourceManager.GetString("Firstname", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Odnajduje zlokalizowany ciąg znaków podobny do Pełna nazwa.
        /// </summary>
        public static string Fullname {
            get {
                return ResourceManager.GetString("Fullname", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Odnajduje zlokalizowany ciąg znaków podobny do Alert.
        /// </summary>
        public static string Header_Alert {
            get {
                return ResourceManager.GetString("Header_Alert", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Odnajduje zlokalizowany ciąg znaków podobny do Potwierdzenie.
        /// </summary>
        public static string Header_Confirmation {
            get {
                return ResourceManager.GetString("Header_Confirmation", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Odnajduje zlokalizowany ciąg znaków podobny do godz..
        /// </summary>
        public static string Hours {
            get {
                return ResourceManager.GetString("Hours", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Odnajduje zlokalizowany ciąg znaków podobny do Informacja.
        /// </summary>
        public static string Info {
            get {
                return ResourceManager.GetString("Info", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Odnajduje zlokalizowany ciąg znaków podobny do Dołącz.
        /// </summary>
        public static string Join {
            get {
                return ResourceManager.GetString("Join", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Odnajduje zlokalizowany ciąg znaków podobny do Nazwisko.
        /// </summary>
        public static string Lastname {
            get {
                return ResourceManager.GetString("Lastname", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Odnajduje zlokalizowany ciąg znaków podobny do Opuść.
        /// </summary>
        public static string Leave {
            get {
                return ResourceManager.GetString("Leave", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Odnajduje zlokalizowany ciąg znaków podobny do Usługa lokalizacyjna jest wymagana.
        /// </summary>
        public static string LocationServiceRequiredEnableIt {
            get {
                return ResourceManager.GetString("LocationServiceRequiredEnableIt", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Odnajduje zlokalizowany ciąg znaków podobny do Usługa lokalizacyjna jest wymagana. Włącz ją w ustawieniach..
        /// </summary>
        public static string LocationServiceRequiredPleaseEnableIt {
            get {
                return ResourceManager.GetString("LocationServiceRequiredPleaseEnableIt", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Odnajduje zlokalizowany ciąg znaków podobny do Usługa lokalizacyjna jest wymagana.
        /// </summary>
        public static string LocationServicesRequired {
            get {
                return ResourceManager.GetString("LocationServicesRequired", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Odnajduje zlokalizowany ciąg znaków podobny do Drugie Imię.
        /// </summary>
        public static string Middlename {
            get {
                return ResourceManager.GetString("Middlename", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Odnajduje zlokalizowany ciąg znaków podobny do min..
        /// </summary>
        public static string Minutes {
            get {
                return ResourceManager.GetString("Minutes", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Odnajduje zlokalizowany ciąg znaków podobny do Więcej.
        /// </summary>
        public static string More {
            get {
                return ResourceManager.GetString("More", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Odnajduje zlokalizowany ciąg znaków podobny do Więcej działań.
        /// </summary>
        public static string MoreActions {
            get {
                return ResourceManager.GetString("MoreActions", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Odnajduje zlokalizowany ciąg znaków podobny do Nazwa.
        /// </summary>
        public static string Name {
            get {
                return ResourceManager.GetString("Name", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Odnajduje zlokalizowany ciąg znaków podobny do Brak aktywnego połączenia danych.
        /// </summary>
        public static string NoDataConnectionAvailable {
            get {
                return ResourceManager.GetString("NoDataConnectionAvailable", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Odnajduje zlokalizowany ciąg znaków podobny do Uprawnienie do wysyłania  powiadomień jest wymagane.
        /// </summary>
        public static string NotificationsPermissionRequired {
            get {
                return ResourceManager.GetString("NotificationsPermissionRequired", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Odnajduje zlokalizowany ciąg znaków podobny do Uprawnienie do wysyłania  powiadomień jest wymagane. Włącz je w ustawieniach urządzenia..
        /// </summary>
        public static string NotificationsPermissionRequiredEnableIt {
            get {
                return ResourceManager.GetString("NotificationsPermissionRequiredEnableIt", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Odnajduje zlokalizowany ciąg znaków podobny do Uprawnienie do wysyłania  powiadomień jest wymagane. Włącz je w ustawieniach..
        /// </summary>
        public static string NotificationsPermissionRequiredPleaseEnableIt {
            get {
                return ResourceManager.GetString("NotificationsPermissionRequiredPleaseEnableIt", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Odnajduje zlokalizowany ciąg znaków podobny do Ok.
        /// </summary>
        public static string Ok {
            get {
                return ResourceManager.GetString("Ok", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Odnajduje zlokalizowany ciąg znaków podobny do Hasło.
        /// </summary>
        public static string Password {
            get {
                return ResourceManager.GetString("Password", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Odnajduje zlokalizowany ciąg znaków podobny do Odśwież.
        /// </summary>
        public static string Refresh {
            get {
                return ResourceManager.GetString("Refresh", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Odnajduje zlokalizowany ciąg znaków podobny do Usuń.
        /// </summary>
        public static string Remove {
            get {
                return ResourceManager.GetString("Remove", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Odnajduje zlokalizowany ciąg znaków podobny do Rozwiąż.
        /// </summary>
        public static string Resolve {
            get {
                return ResourceManager.GetString("Resolve", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Odnajduje zlokalizowany ciąg znaków podobny do Ponów próbę.
        /// </summary>
        public static string Retry {
            get {
                return ResourceManager.GetString("Retry", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Odnajduje zlokalizowany ciąg znaków podobny do Zapisz.
        /// </summary>
        public static string Save {
            get {
                return ResourceManager.GetString("Save", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Odnajduje zlokalizowany ciąg znaków podobny do Szukaj.
        /// </summary>
        public static string Search {
            get {
                return ResourceManager.GetString("Search", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Odnajduje zlokalizowany ciąg znaków podobny do sek..
        /// </summary>
        public static string Seconds {
            get {
                return ResourceManager.GetString("Seconds", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Odnajduje zlokalizowany ciąg znaków podobny do Bezpieczeństwo.
        /// </summary>
        public static string Security {
            get {
                return ResourceManager.GetString("Security", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Odnajduje zlokalizowany ciąg znaków podobny do Wyślij.
        /// </summary>
        public static string Send {
            get {
                return ResourceManager.GetString("Send", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Odnajduje zlokalizowany ciąg znaków podobny do Wyślij ustawienia do serwera.
        /// </summary>
        public static string SendSettingsToServer {
            get {
                return ResourceManager.GetString("SendSettingsToServer", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Odnajduje zlokalizowany ciąg znaków podobny do Ustawienia.
        /// </summary>
        public static string Settings {
            get {
                return ResourceManager.GetString("Settings", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Odnajduje zlokalizowany ciąg znaków podobny do Ustawienia są niedostępne. Spróbuj ponownie później.
        /// </summary>
        public static string Settings_AreNotAvailableTryAgain {
            get {
                return ResourceManager.GetString("Settings_AreNotAvailableTryAgain", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Odnajduje zlokalizowany ciąg znaków podobny do Start.
        /// </summary>
        public static string Start {
            get {
                return ResourceManager.GetString("Start", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Odnajduje zlokalizowany ciąg znaków podobny do Sukces.
        /// </summary>
        public static string Success {
            get {
                return ResourceManager.GetString("Success", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Odnajduje zlokalizowany ciąg znaków podobny do Powiadomienia systemowe.
        /// </summary>
        public static string SystemNotifications {
            get {
                return ResourceManager.GetString("SystemNotifications", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Odnajduje zlokalizowany ciąg znaków podobny do godz..
        /// </summary>
        public static string TimePicker_HourLabel {
            get {
                return ResourceManager.GetString("TimePicker_HourLabel", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Odnajduje zlokalizowany ciąg znaków podobny do godz..
        /// </summary>
        public static string TimePicker_HoursLabel {
            get {
                return ResourceManager.GetString("TimePicker_HoursLabel", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Odnajduje zlokalizowany ciąg znaków podobny do min..
        /// </summary>
        public static string TimePicker_MinutesLabel {
            get {
                return ResourceManager.GetString("TimePicker_MinutesLabel", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Odnajduje zlokalizowany ciąg znaków podobny do sek..
        /// </summary>
        public static string TimePicker_SecondsLabel {
            get {
                return ResourceManager.GetString("TimePicker_SecondsLabel", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Odnajduje zlokalizowany ciąg znaków podobny do Spróbuj ponownie!.
        /// </summary>
        public static string TrayAgain {
            get {
                return ResourceManager.GetString("TrayAgain", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Odnajduje zlokalizowany ciąg znaków podobny do Typ.
        /// </summary>
        public static string Type {
            get {
                return ResourceManager.GetString("Type", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Odnajduje zlokalizowany ciąg znaków podobny do Użytkownik.
        /// </summary>
        public static string Username {
            get {
                return ResourceManager.GetString("Username", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Odnajduje zlokalizowany ciąg znaków podobny do Wartość.
        /// </summary>
        public static string Value {
            get {
                return ResourceManager.GetString("Value", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Odnajduje zlokalizowany ciąg znaków podobny do Ostrzeżenie.
        /// </summary>
        public static string Warning {
            get {
                return ResourceManager.GetString("Warning", resourceCulture);
            }
        }
    }
}
