namespace VelreLor.Resources.Strings {
    /// <summary>
    ///   Klasa zasobu ograniczonego fortem jeszcze bardziej siatkowaty ciąg znaków.
    /// </summary>
    public static class Lang {
        
        /// <summary>
        ///   Wyszukuje przetłumaczony ciąg znaków, taki jak: Polski.
        /// </summary>
        public static string LanguagePolish {
            get {
                return _resourceManager.GetString("LanguagePolish", System.Globalization.CultureInfo.CurrentUICulture) ?? "[LanguagePolish]";
            }
        }
        
        /// <summary>
        ///   Wyszukuje przetłumaczony ciąg znaków, taki jak: English.
        /// </summary>
        public static string LanguageEnglish {
            get {
                return _resourceManager.GetString("LanguageEnglish", System.Globalization.CultureInfo.CurrentUICulture) ?? "[LanguageEnglish]";
            }
        }
        
        /// <summary>
        ///   Wyszukuje przetłumaczony ciąg znaków, taki jak: German.
        /// </summary>
        public static string LanguageGerman {
            get {
                return _resourceManager.GetString("LanguageGerman", System.Globalization.CultureInfo.CurrentUICulture) ?? "[LanguageGerman]";
            }
        }
        
        /// <summary>
        ///   Wyszukuje przetłumaczony ciąg znaków, taki jak: Wybierz język.
        /// </summary>
        public static string SelectLanguageFirstMessage {
            get {
                return _resourceManager.GetString("SelectLanguageFirstMessage", System.Globalization.CultureInfo.CurrentUICulture) ?? "[SelectLanguageFirstMessage]";
            }
        }
        
        /// <summary>
        ///   Wyszukuje przetłumaczony ciąg znaków, taki jak: Potwierdź.
        /// </summary>
        public static string ConfirmButtonText {
            get {
                return _resourceManager.GetString("ConfirmButtonText", System.Globalization.CultureInfo.CurrentUICulture) ?? "[ConfirmButtonText]";
            }
        }
        
        /// <summary>
        ///   Wyszukuje przetłumaczony ciąg znaków, taki jak: VelreLor - Firmware Loader.
        /// </summary>
        public static string TitleName {
            get {
                return _resourceManager.GetString("TitleName", System.Globalization.CultureInfo.CurrentUICulture) ?? "[TitleName]";
            }
        }
        
        /// <summary>
        ///   Wyszukuje przetłumaczony ciąg znaków, taki jak: Wybierz język.
        /// </summary>
        public static string SelectLanguage {
            get {
                return _resourceManager.GetString("SelectLanguage", System.Globalization.CultureInfo.CurrentUICulture) ?? "[SelectLanguage]";
            }
        }
        
        /// <summary>
        ///   Wyszukuje przetłumaczony ciąg znaków, taki jak: Formularz rejestracyjny.
        /// </summary>
        public static string RegistrationForm {
            get {
                return _resourceManager.GetString("RegistrationForm", System.Globalization.CultureInfo.CurrentUICulture) ?? "[RegistrationForm]";
            }
        }
        
        /// <summary>
        ///   Wyszukuje przetłumaczony ciąg znaków, taki jak: Imię lub nazwa firmy.
        /// </summary>
        public static string NameOrCompany {
            get {
                return _resourceManager.GetString("NameOrCompany", System.Globalization.CultureInfo.CurrentUICulture) ?? "[NameOrCompany]";
            }
        }
        
        /// <summary>
        ///   Wyszukuje przetłumaczony ciąg znaków, taki jak: Email.
        /// </summary>
        public static string EmailAddress {
            get {
                return _resourceManager.GetString("EmailAddress", System.Globalization.CultureInfo.CurrentUICulture) ?? "[EmailAddress]";
            }
        }
        
        /// <summary>
        ///   Wyszukuje przetłumaczony ciąg znaków, taki jak: Wyrażam zgodę na przetwarzanie danych osobowych w celu wysyłania newslettera (opcjonalne):.
        /// </summary>
        public static string NewsletterConsent {
            get {
                return _resourceManager.GetString("NewsletterConsent", System.Globalization.CultureInfo.CurrentUICulture) ?? "[NewsletterConsent]";
            }
        }
        
        /// <summary>
        ///   Wyszukuje przetłumaczony ciąg znaków, taki jak: Wyślij kod aktywacyjny.
        /// </summary>
        public static string SendActivationCode {
            get {
                return _resourceManager.GetString("SendActivationCode", System.Globalization.CultureInfo.CurrentUICulture) ?? "[SendActivationCode]";
            }
        }
        
        /// <summary>
        ///   Wyszukuje przetłumaczony ciąg znaków, taki jak: Wypełnij wszystkie pola formularza.
        /// </summary>
        public static string EntryError {
            get {
                return _resourceManager.GetString("EntryError", System.Globalization.CultureInfo.CurrentUICulture) ?? "[EntryError]";
            }
        }
        
        /// <summary>
        ///   Wyszukuje przetłumaczony ciąg znaków, taki jak: Niepoprawny adres email.
        /// </summary>
        public static string EmailError {
            get {
                return _resourceManager.GetString("EmailError", System.Globalization.CultureInfo.CurrentUICulture) ?? "[EmailError]";
            }
        }
        
        /// <summary>
        ///   Wyszukuje przetłumaczony ciąg znaków, taki jak: Wysłano kod aktywacyjny, sprawdź swoją pocztę.
        /// </summary>
        public static string SendSuccess {
            get {
                return _resourceManager.GetString("SendSuccess", System.Globalization.CultureInfo.CurrentUICulture) ?? "[SendSuccess]";
            }
        }
        
        /// <summary>
        ///   Wyszukuje przetłumaczony ciąg znaków, taki jak: Błąd.
        /// </summary>
        public static string Error {
            get {
                return _resourceManager.GetString("Error", System.Globalization.CultureInfo.CurrentUICulture) ?? "[Error]";
            }
        }
        
        /// <summary>
        ///   Wyszukuje przetłumaczony ciąg znaków, taki jak: Gratulacje. Możesz przystąpić do odczytu danych..
        /// </summary>
        public static string Success {
            get {
                return _resourceManager.GetString("Success", System.Globalization.CultureInfo.CurrentUICulture) ?? "[Success]";
            }
        }
        
        /// <summary>
        ///   Wyszukuje przetłumaczony ciąg znaków, taki jak: OK.
        /// </summary>
        public static string OK {
            get {
                return _resourceManager.GetString("OK", System.Globalization.CultureInfo.CurrentUICulture) ?? "[OK]";
            }
        }
        
        /// <summary>
        ///   Wyszukuje przetłumaczony ciąg znaków, taki jak: Wyślij kod ponownie.
        /// </summary>
        public static string SendActivationCodeAgain {
            get {
                return _resourceManager.GetString("SendActivationCodeAgain", System.Globalization.CultureInfo.CurrentUICulture) ?? "[SendActivationCodeAgain]";
            }
        }
        
        /// <summary>
        ///   Wyszukuje przetłumaczony ciąg znaków, taki jak: Kod aktywacyjny, który otrzymałeś emailem:.
        /// </summary>
        public static string ActivationCodeLabel {
            get {
                return _resourceManager.GetString("ActivationCodeLabel", System.Globalization.CultureInfo.CurrentUICulture) ?? "[ActivationCodeLabel]";
            }
        }
        
        /// <summary>
        ///   Wyszukuje przetłumaczony ciąg znaków, taki jak: Kod aktywacyjny.
        /// </summary>
        public static string CodeEntry {
            get {
                return _resourceManager.GetString("CodeEntry", System.Globalization.CultureInfo.CurrentUICulture) ?? "[CodeEntry]";
            }
        }
        
        /// <summary>
        ///   Wyszukuje przetłumaczony ciąg znaków, taki jak: Potwierdź.
        /// </summary>
        public static string VerifyCodeButton {
            get {
                return _resourceManager.GetString("VerifyCodeButton", System.Globalization.CultureInfo.CurrentUICulture) ?? "[VerifyCodeButton]";
            }
        }
        
        /// <summary>
        ///   Wyszukuje przetłumaczony ciąg znaków, taki jak: Wpisz prawidłowy kod aktywacyjny..
        /// </summary>
        public static string CodeError {
            get {
                return _resourceManager.GetString("CodeError", System.Globalization.CultureInfo.CurrentUICulture) ?? "[CodeError]";
            }
        }
        
        /// <summary>
        ///   Wyszukuje przetłumaczony ciąg znaków, taki jak: Legal:.
        /// </summary>
        public static string LegalLabel {
            get {
                return _resourceManager.GetString("LegalLabel", System.Globalization.CultureInfo.CurrentUICulture) ?? "[LegalLabel]";
            }
        }
        
        /// <summary>
        ///   Wyszukuje przetłumaczony ciąg znaków, taki jak: Polityka prywatności i umowa użytkownika.
        /// </summary>
        public static string LegalInfo {
            get {
                return _resourceManager.GetString("LegalInfo", System.Globalization.CultureInfo.CurrentUICulture) ?? "[LegalInfo]";
            }
        }
        
        /// <summary>
        ///   Wyszukuje przetłumaczony ciąg znaków, taki jak: Nie udało się pobrać dokumentu legalnego - brak połączenia.
        /// </summary>
        public static string DownloadLegalError {
            get {
                return _resourceManager.GetString("DownloadLegalError", System.Globalization.CultureInfo.CurrentUICulture) ?? "[DownloadLegalError]";
            }
        }
        
        /// <summary>
        ///   Wyszukuje przetłumaczony ciąg znaków, taki jak: Akceptuj Politykę prywatności.
        /// </summary>
        public static string AcceptPrivacyButton {
            get {
                return _resourceManager.GetString("AcceptPrivacyButton", System.Globalization.CultureInfo.CurrentUICulture) ?? "[AcceptPrivacyButton]";
            }
        }
        
        /// <summary>
        ///   Wyszukuje przetłumaczony ciąg znaków, taki jak: Akceptuj EULA/Term of Use.
        /// </summary>
        public static string AcceptEULAButton {
            get {
                return _resourceManager.GetString("AcceptEULAButton", System.Globalization.CultureInfo.CurrentUICulture) ?? "[AcceptEULAButton]";
            }
        }
        
        /// <summary>
        ///   Wyszukuje przetłumaczony ciąg znaków, taki jak: Usuń wybrany plik.
        /// </summary>
        public static string DeleteSelectedFile {
            get {
                return _resourceManager.GetString("DeleteSelectedFile", System.Globalization.CultureInfo.CurrentUICulture) ?? "[DeleteSelectedFile]";
            }
        }
        
        /// <summary>
        ///   Wyszukuje przetłumaczony ciąg znaków, taki jak: Załaduj plik firmware BIN.
        /// </summary>
        public static string UploadFirmware {
            get {
                return _resourceManager.GetString("UploadFirmware", System.Globalization.CultureInfo.CurrentUICulture) ?? "[UploadFirmware]";
            }
        }
        
        /// <summary>
        ///   Wyszukuje przetłumaczony ciąg znaków, taki jak: Odśwież listę plików.
        /// </summary>
        public static string RefreshFirmwareList {
            get {
                return _resourceManager.GetString("RefreshFirmwareList", System.Globalization.CultureInfo.CurrentUICulture) ?? "[RefreshFirmwareList]";
            }
        }
        
        /// <summary>
        ///   Wyszukuje przetłumaczony ciąg znaków, taki jak: Wybierz plik firmware.
        /// </summary>
        public static string FirmwarePicker {
            get {
                return _resourceManager.GetString("FirmwarePicker", System.Globalization.CultureInfo.CurrentUICulture) ?? "[FirmwarePicker]";
            }
        }
        
        /// <summary>
        ///   Wyszukuje przetłumaczony ciąg znaków, taki jak: Pobierz aktualizację.
        /// </summary>
        public static string SelectFirmwareLabel {
            get {
                return _resourceManager.GetString("SelectFirmwareLabel", System.Globalization.CultureInfo.CurrentUICulture) ?? "[SelectFirmwareLabel]";
            }
        }
        
        /// <summary>
        ///   Wyszukuje przetłumaczony ciąg znaków, taki jak: Pobierz.
        /// </summary>
        public static string DownloadButton {
            get {
                return _resourceManager.GetString("DownloadButton", System.Globalization.CultureInfo.CurrentUICulture) ?? "[DownloadButton]";
            }
        }
        
        /// <summary>
        ///   Wyszukuje przetłumaczony ciąg znaków, taki jak: Pobierz aktualizację z urządzenia.
        /// </summary>
        public static string DownloadCurrentFirmware {
            get {
                return _resourceManager.GetString("DownloadCurrentFirmware", System.Globalization.CultureInfo.CurrentUICulture) ?? "[DownloadCurrentFirmware]";
            }
        }
        
        /// <summary>
        ///   Wyszukuje przetłumaczony ciąg znaków, taki jak: Firmware z urządzenia VelreLor&apos;a został pobrany i zapisany.
        /// </summary>
        public static string CurrentFirmwareDownloaded {
            get {
                return _resourceManager.GetString("CurrentFirmwareDownloaded", System.Globalization.CultureInfo.CurrentUICulture) ?? "[CurrentFirmwareDownloaded]";
            }
        }
        
        /// <summary>
        ///   Wyszukuje przetłumaczony ciąg znaków, taki jak: Zainstalowany firmware jest aktualny.
        /// </summary>
        public static string FirmwareUpToDate {
            get {
                return _resourceManager.GetString("FirmwareUpToDate", System.Globalization.CultureInfo.CurrentUICulture) ?? "[FirmwareUpToDate]";
            }
        }
        
        /// <summary>
        ///   Wyszukuje przetłumaczony ciąg znaków, taki jak: Szybkość transmisji:.
        /// </summary>
        public static string BaudrateLabel {
            get {
                return _resourceManager.GetString("BaudrateLabel", System.Globalization.CultureInfo.CurrentUICulture) ?? "[BaudrateLabel]";
            }
        }
        
        /// <summary>
        ///   Wyszukuje przetłumaczony ciąg znaków, taki jak: Flash pamięci:.
        /// </summary>
        public static string FlashSizeLabel {
            get {
                return _resourceManager.GetString("FlashSizeLabel", System.Globalization.CultureInfo.CurrentUICulture) ?? "[FlashSizeLabel]";
            }
        }
        
        /// <summary>
        ///   Wyszukuje przetłumaczony ciąg znaków, taki jak: Informacje o modelu chipu:.
        /// </summary>
        public static string ChipInfoLabel {
            get {
                return _resourceManager.GetString("ChipInfoLabel", System.Globalization.CultureInfo.CurrentUICulture) ?? "[ChipInfoLabel]";
            }
        }
        
        /// <summary>
        ///   Wyszukuje przetłumaczony ciąg znaków, taki jak: MAC urządzenia:.
        /// </summary>
        public static string MacLabel {
            get {
                return _resourceManager.GetString("MacLabel", System.Globalization.CultureInfo.CurrentUICulture) ?? "[MacLabel]";
            }
        }
        
        /// <summary>
        ///   Wyszukuje przetłumaczony ciąg znaków, taki jak: Sprawdź połączenie z urządzeniem.
        /// </summary>
        public static string CheckConnectionButton {
            get {
                return _resourceManager.GetString("CheckConnectionButton", System.Globalization.CultureInfo.CurrentUICulture) ?? "[CheckConnectionButton]";
            }
        }
        
        /// <summary>
        ///   Wyszukuje przetłumaczony ciąg znaków, taki jak: Port COM:.
        /// </summary>
        public static string PortNameEntry {
            get {
                return _resourceManager.GetString("PortNameEntry", System.Globalization.CultureInfo.CurrentUICulture) ?? "[PortNameEntry]";
            }
        }
        
        /// <summary>
        ///   Wyszukuje przetłumaczony ciąg znaków, taki jak: Wykryj urządzenie.
        /// </summary>
        public static string RetryScanButton {
            get {
                return _resourceManager.GetString("RetryScanButton", System.Globalization.CultureInfo.CurrentUICulture) ?? "[RetryScanButton]";
            }
        }
        
        /// <summary>
        ///   Wyszukuje przetłumaczony ciąg znaków, taki jak: Status połączenia:.
        /// </summary>
        public static string ConnectionStatusLabel {
            get {
                return _resourceManager.GetString("ConnectionStatusLabel", System.Globalization.CultureInfo.CurrentUICulture) ?? "[ConnectionStatusLabel]";
            }
        }
        
        /// <summary>
        ///   Wyszukuje przetłumaczony ciąg znaków, taki jak: Aktualizuj firmware.
        /// </summary>
        public static string uploadFirmwareToDeviceLabel {
            get {
                return _resourceManager.GetString("uploadFirmwareToDeviceLabel", System.Globalization.CultureInfo.CurrentUICulture) ?? "[uploadFirmwareToDeviceLabel]";
            }
        }
        
        /// <summary>
        ///   Wyszukuje przetłumaczony ciąg znaków, taki jak: Pobieranie: {0}%.
        /// </summary>
        public static string DownloadProgressTemplate {
            get {
                return _resourceManager.GetString("DownloadProgressTemplate", System.Globalization.CultureInfo.CurrentUICulture) ?? "[DownloadProgressTemplate]";
            }
        }
        
        /// <summary>
        ///   Wyszukuje przetłumaczony ciąg znaków, taki jak: Pobieranie plików zakończone.
        /// </summary>
        public static string DownloadProgressFinish {
            get {
                return _resourceManager.GetString("DownloadProgressFinish", System.Globalization.CultureInfo.CurrentUICulture) ?? "[DownloadProgressFinish]";
            }
        }
        
        /// <summary>
        ///   Wyszukuje przetłumaczony ciąg znaków, taki jak: Wprowadź numer portu COM (np. COM3):.
        /// </summary>
        public static string enterComPortPrompt {
            get {
                return _resourceManager.GetString("enterComPortPrompt ", System.Globalization.CultureInfo.CurrentUICulture) ?? "[enterComPortPrompt ]";
            }
        }
        
        /// <summary>
        ///   Wyszukuje przetłumaczony ciąg znaków, taki jak: Sprawdzanie szybkości transmisji {0}/{1}....
        /// </summary>
        public static string BaudrateCheckingTemplate {
            get {
                return _resourceManager.GetString("BaudrateCheckingTemplate", System.Globalization.CultureInfo.CurrentUICulture) ?? "[BaudrateCheckingTemplate]";
            }
        }
        
        /// <summary>
        ///   Wyszukuje przetłumaczony ciąg znaków, taki jak: Szybkość transmisji (BAUD):.
        /// </summary>
        public static string baudrateCheckLabel {
            get {
                return _resourceManager.GetString("baudrateCheckLabel", System.Globalization.CultureInfo.CurrentUICulture) ?? "[baudrateCheckLabel]";
            }
        }
        
        /// <summary>
        ///   Wyszukuje przetłumaczony ciąg znaków, taki jak: Flash pamięci (MB):.
        /// </summary>
        public static string flashSizeCheckLabel {
            get {
                return _resourceManager.GetString("flashSizeCheckLabel", System.Globalization.CultureInfo.CurrentUICulture) ?? "[flashSizeCheckLabel]";
            }
        }
        
        /// <summary>
        ///   Wyszukuje przetłumaczony ciąg znaków, taki jak: MAC urządzenia:.
        /// </summary>
        public static string MacCheckLabel {
            get {
                return _resourceManager.GetString("MacCheckLabel", System.Globalization.CultureInfo.CurrentUICulture) ?? "[MacCheckLabel]";
            }
        }
        
        /// <summary>
        ///   Wyszukuje przetłumaczony ciąg znaków, taki jak: Informacje o modelu chipu:.
        /// </summary>
        public static string ChipInfoCheckLabel {
            get {
                return _resourceManager.GetString("ChipInfoCheckLabel", System.Globalization.CultureInfo.CurrentUICulture) ?? "[ChipInfoCheckLabel]";
            }
        }
        
        /// <summary>
        ///   Wyszukuje przetłumaczony ciąg znaków, taki jak: Wykryto i połączono z urządzeniem VelreLor.
        /// </summary>
        public static string deviceDetectedLabel {
            get {
                return _resourceManager.GetString("deviceDetectedLabel", System.Globalization.CultureInfo.CurrentUICulture) ?? "[deviceDetectedLabel]";
            }
        }
        
        /// <summary>
        ///   Wyszukuje przetłumaczony ciąg znaków, taki jak: Błąd daiagnostyki..
        /// </summary>
        public static string errorDuringCheckingText {
            get {
                return _resourceManager.GetString("errorDuringCheckingText", System.Globalization.CultureInfo.CurrentUICulture) ?? "[errorDuringCheckingText]";
            }
        }
        
        /// <summary>
        ///   Wyszukuje przetłumaczony ciąg znaków, taki jak: Informacja.
        /// </summary>
        public static string infoTitle {
            get {
                return _resourceManager.GetString("infoTitle", System.Globalization.CultureInfo.CurrentUICulture) ?? "[infoTitle]";
            }
        }
        
        /// <summary>
        ///   Wyszukuje przetłumaczony ciąg znaków, taki jak: Sprawdzanie połączenia z urządzeniem VelreLor - ta funkcja jest możliwa tylko na systemie Windows..
        /// </summary>
        public static string windowsOnlyConnectionCheckMessage {
            get {
                return _resourceManager.GetString("windowsOnlyConnectionCheckMessage", System.Globalization.CultureInfo.CurrentUICulture) ?? "[windowsOnlyConnectionCheckMessage]";
            }
        }
        
        /// <summary>
        ///   Wyszukuje przetłumaczony ciąg znaków, taki jak: Do listy został dodany plik: {0} ({1} MB).
        /// </summary>
        public static string firmwareFileAddedTextTemplate {
            get {
                return _resourceManager.GetString("firmwareFileAddedTextTemplate", System.Globalization.CultureInfo.CurrentUICulture) ?? "[firmwareFileAddedTextTemplate]";
            }
        }
        
        /// <summary>
        ///   Wyszukuje przetłumaczony ciąg znaków, taki jak: Błąd podczas ładowania pliku firmware: {0}.
        /// </summary>
        public static string firmwareLoadingErrorTemplate {
            get {
                return _resourceManager.GetString("firmwareLoadingErrorTemplate", System.Globalization.CultureInfo.CurrentUICulture) ?? "[firmwareLoadingErrorTemplate]";
            }
        }
        
        /// <summary>
        ///   Wyszukuje przetłumaczony ciąg znaków, taki jak: Najpierw sprawdź połączenie z urządzeniem VelreLor..
        /// </summary>
        public static string checkConnectionFirstWarning {
            get {
                return _resourceManager.GetString("checkConnectionFirstWarning", System.Globalization.CultureInfo.CurrentUICulture) ?? "[checkConnectionFirstWarning]";
            }
        }
        
        /// <summary>
        ///   Wyszukuje przetłumaczony ciąg znaków, taki jak: Pobrany firmware został zapisany w lokalizacji: {0}.
        /// </summary>
        public static string firmwareSavedMessageTemplate {
            get {
                return _resourceManager.GetString("firmwareSavedMessageTemplate", System.Globalization.CultureInfo.CurrentUICulture) ?? "[firmwareSavedMessageTemplate]";
            }
        }
        
        /// <summary>
        ///   Wyszukuje przetłumaczony ciąg znaków, taki jak: Pobieranie firmware zakończone niepowodzeniem..
        /// </summary>
        public static string firmwareDownloadErrorMessage {
            get {
                return _resourceManager.GetString("firmwareDownloadErrorMessage", System.Globalization.CultureInfo.CurrentUICulture) ?? "[firmwareDownloadErrorMessage]";
            }
        }
        
        /// <summary>
        ///   Wyszukuje przetłumaczony ciąg znaków, taki jak: Błąd podczas pobierania firmware: {0}.
        /// </summary>
        public static string firmwareDownloadErrorTemplate {
            get {
                return _resourceManager.GetString("firmwareDownloadErrorTemplate", System.Globalization.CultureInfo.CurrentUICulture) ?? "[firmwareDownloadErrorTemplate]";
            }
        }
        
        /// <summary>
        ///   Wyszukuje przetłumaczony ciąg znaków, taki jak: Pobieranie zaktualizowanego firmware z urządzenia VelreLor - ta funkcja jest możliwa tylko na systemie Windows..
        /// </summary>
        public static string firmwareDownloadWindowsOnlyMessage {
            get {
                return _resourceManager.GetString("firmwareDownloadWindowsOnlyMessage", System.Globalization.CultureInfo.CurrentUICulture) ?? "[firmwareDownloadWindowsOnlyMessage]";
            }
        }
        
        /// <summary>
        ///   Wyszukuje przetłumaczony ciąg znaków, taki jak: Żaden plik firmware nie został wybrany..
        /// </summary>
        public static string selectFirmwareToUploadMessage {
            get {
                return _resourceManager.GetString("selectFirmwareToUploadMessage", System.Globalization.CultureInfo.CurrentUICulture) ?? "[selectFirmwareToUploadMessage]";
            }
        }
        
        /// <summary>
        ///   Wyszukuje przetłumaczony ciąg znaków, taki jak: do listy.
        /// </summary>
        public static string addedLabelFragmentacLabel {
            get {
                return _resourceManager.GetString("addedLabelFragment", System.Globalization.CultureInfo.CurrentUICulture) ?? "[addedLabelFragment]";
            }
        }
        
        /// <summary>
        ///   Wyszukuje przetłumaczony ciąg znaków, taki jak: Firmware został pomyślnie załadowany do urządzenia VelreLor..
        /// </summary>
        public static string firmwareUploadedMessage {
            get {
                return _resourceManager.GetString("firmwareUploadedMessage", System.Globalization.CultureInfo.CurrentUICulture) ?? "[firmwareUploadedMessage]";
            }
        }
        
        /// <summary>
        ///   Wyszukuje przetłumaczony ciąg znaków, taki jak: Błąd podczas ładowania firmware: {0}.
        /// </summary>
        public static string firmwareUploadErrorTemplate {
            get {
                return _resourceManager.GetString("firmwareUploadErrorTemplate", System.Globalization.CultureInfo.CurrentUICulture) ?? "[firmwareUploadErrorTemplate]";
            }
        }
        
        /// <summary>
        ///   Wyszukuje przetłumaczony ciąg znaków, taki jak: Ładowanie firmware - ta funkcja jest możliwa tylko na systemie Windows..
        /// </summary>
        public static string firmwareUploadWindowsOnlyMessage {
            get {
                return _resourceManager.GetString("firmwareUploadWindowsOnlyMessage", System.Globalization.CultureInfo.CurrentUICulture) ?? "[firmwareUploadWindowsOnlyMessage]";
            }
        }
        
        /// <summary>
        ///   Wyszukuje przetłumaczony ciąg znaków, taki jak: Sterownik CP210x nie jest zainstalowany.
        /// </summary>
        public static string Cp210xDriverTitle {
            get {
                return _resourceManager.GetString("Cp210xDriverTitle", System.Globalization.CultureInfo.CurrentUICulture) ?? "[Cp210xDriverTitle]";
            }
        }
        
        /// <summary>
        ///   Wyszukuje przetłumaczony ciąg znaków, taki jak: Sterownik CP210x (CP210xVCPInstaller_x64) nie jest zainstalowany.
        ///
        ///Czy chcesz zainstalować sterownik teraz?.
        /// </summary>
        public static string Cp210xDriverNotDetectedMessage {
            get {
                return _resourceManager.GetString("Cp210xDriverNotDetectedMessage", System.Globalization.CultureInfo.CurrentUICulture) ?? "[Cp210xDriverNotDetectedMessage]";
            }
        }
        
        /// <summary>
        ///   Wyszukuje przetłumaczony ciąg znaków, taki jak: Tak.
        /// </summary>
        public static string YesButtonText {
            get {
                return _resourceManager.GetString("YesButtonText", System.Globalization.CultureInfo.CurrentUICulture) ?? "[YesButtonText]";
            }
        }
        
        /// <summary>
        ///   Wyszukuje przetłumaczony ciąg znaków, taki jak: Nie.
        /// </summary>
        public static string NoButtonText {
            get {
                return _resourceManager.GetString("NoButtonText", System.Globalization.CultureInfo.CurrentUICulture) ?? "[NoButtonText]";
            }
        }
        
        /// <summary>
        ///   Wyszukuje przetłumaczony ciąg znaków, taki jak: Sterownik został zainstalowany pomyślnie. Uruchamianie ponownego skanowania w celu ponownego połączenia z termometrem.
        ///
        ///Informacja zostanie wyświetlona ponownie, gdy ponowne skanowanie zakończy się pomyślnie..
        /// </summary>
        public static string DriverInstalledRescanMessage {
            get {
                return _resourceManager.GetString("DriverInstalledRescanMessage", System.Globalization.CultureInfo.CurrentUICulture) ?? "[DriverInstalledRescanMessage]";
            }
        }
        
        /// <summary>
        ///   Wyszukuje przetłumaczony ciąg znaków, taki jak: Skanowanie w celu ponownego połączenia z termometrem....
        /// </summary>
        public static string ScanningReconnectThermometerMessage {
            get {
                return _resourceManager.GetString("ScanningReconnectThermometerMessage", System.Globalization.CultureInfo.CurrentUICulture) ?? "[ScanningReconnectThermometerMessage]";
            }
        }
        
        /// <summary>
        ///   Wyszukuje przetłumaczony ciąg znaków, taki jak: Urządzenie CP210x nie jest wykryte i sterownik nie jest zainstalowany.
        ///
        ///Aby zainstalować sterownik, sprawdź w Menadżerze Urządzeń czy odpowiednie urządzenie jest na liście.
        ///
        ///Jeżeli tak, to jest wykryte pomimo braku sterownika.
        ///
        ///Jeżeli nie, to sprawdź czy urządzenie działa prawidłowo i czy połączenie UART-USB jest prawidłowe..
        /// </summary>
        public static string Cp210xDeviceNotDetectedMessage {
            get {
                return _resourceManager.GetString("Cp210xDeviceNotDetectedMessage", System.Globalization.CultureInfo.CurrentUICulture) ?? "[Cp210xDeviceNotDetectedMessage]";
            }
        }
        
        /// <summary>
        ///   Wyszukuje przetłumaczony ciąg znaków, taki jak: Błąd animacji spinnera, przywrócenie awatara.
        ///Błąd: {0}.
        /// </summary>
        public static string SpinnerAnimationErrorTemplate {
            get {
                return _resourceManager.GetString("SpinnerAnimationErrorTemplate", System.Globalization.CultureInfo.CurrentUICulture) ?? "[SpinnerAnimationErrorTemplate]";
            }
        }
        
        /// <summary>
        ///   Wyszukuje przetłumaczony ciąg znaków, taki jak: Błąd instalacji sterownika CP210x: {0}.
        /// </summary>
        public static string DriverInstallationErrorTemplate {
            get {
                return _resourceManager.GetString("DriverInstallationErrorTemplate", System.Globalization.CultureInfo.CurrentUICulture) ?? "[DriverInstallationErrorTemplate]";
            }
        }
        
        /// <summary>
        ///   Wyszukuje przetłumaczony ciąg znaków, taki jak: Nie wybrano pliku do usunięcia.
        ///
        ///Proszę wybrać plik z listy i spróbować ponownie..
        /// </summary>
        public static string NoFileSelectedForDeletionMessage {
            get {
                return _resourceManager.GetString("NoFileSelectedForDeletionMessage", System.Globalization.CultureInfo.CurrentUICulture) ?? "[NoFileSelectedForDeletionMessage]";
            }
        }
        
        /// <summary>
        ///   Wyszukuje przetłumaczony ciąg znaków, taki jak: Odmowa dostępu.
        /// </summary>
        public static string DeniedTitle {
            get {
                return _resourceManager.GetString("DeniedTitle", System.Globalization.CultureInfo.CurrentUICulture) ?? "[DeniedTitle]";
            }
        }
        
        /// <summary>
        ///   Wyszukuje przetłumaczony ciąg znaków, taki jak: Nie można usunąć pliku systemowego.
        ///
        ///Ta akcja jest zabroniona dla bezpieczeństwa prostych użytkowników..
        /// </summary>
        public static string CannotDeleteSystemFileMessage {
            get {
                return _resourceManager.GetString("CannotDeleteSystemFileMessage", System.Globalization.CultureInfo.CurrentUICulture) ?? "[CannotDeleteSystemFileMessage]";
            }
        }
        
        /// <summary>
        ///   Wyszukuje przetłumaczony ciąg znaków, taki jak: Potwierdzenie.
        /// </summary>
        public static string ConfirmationTitle {
            get {
                return _resourceManager.GetString("ConfirmationTitle", System.Globalization.CultureInfo.CurrentUICulture) ?? "[ConfirmationTitle]";
            }
        }
        
        /// <summary>
        ///   Wyszukuje przetłumaczony ciąg znaków, taki jak: Czy na pewno chcesz usunąć plik {0}?.
        /// </summary>
        public static string ConfirmFileDeletionTemplate {
            get {
                return _resourceManager.GetString("ConfirmFileDeletionTemplate", System.Globalization.CultureInfo.CurrentUICulture) ?? "[ConfirmFileDeletionTemplate]";
            }
        }
        
        /// <summary>
        ///   Wyszukuje przetłumaczony ciąg znaków, taki jak: Plik został pomyślnie usunięty.
        /// </summary>
        public static string FileDeletedMessage {
            get {
                return _resourceManager.GetString("FileDeletedMessage", System.Globalization.CultureInfo.CurrentUICulture) ?? "[FileDeletedMessage]";
            }
        }
        
        /// <summary>
        ///   Wyszukuje przetłumaczony ciąg znaków, taki jak: Wystąpił błąd podczas usuwania pliku: {0}.
        /// </summary>
        public static string FileDeletionErrorTemplate {
            get {
                return _resourceManager.GetString("FileDeletionErrorTemplate", System.Globalization.CultureInfo.CurrentUICulture) ?? "[FileDeletionErrorTemplate]";
            }
        }
        
        /// <summary>
        ///   Wyszukuje przetłumaczony ciąg znaków, taki jak: Plik nie istnieje,   hy:.
        /// </summary>
        public static string FileDoesNotExistMessage {
            get {
                return _resourceManager.GetString("FileDoesNotExistMessage", System.Globalization.CultureInfo.CurrentUICulture) ?? "[FileDoesNotExistMessage]";
            }
        }
        
        /// <summary>
        ///   Wyszukuje przetłumaczony ciąg znaków, taki jak: Nie znaleziono żadnych plików w katalogu dysku firmware LittleFS..
        /// </summary>
        public static string NoFilesFoundMessage {
            get {
                return _resourceManager.GetString("NoFilesFoundMessage", System.Globalization.CultureInfo.CurrentUICulture) ?? "[NoFilesFoundMessage]";
            }
        }
        
        /// <summary>
        ///   Wyszukuje przetłumaczony ciąg znaków, taki jak: Pobieranie firmware na VelreLor zakończone niepowodzeniem..
        /// </summary>
        public static string firmwareUploadErrorMessage {
            get {
                return _resourceManager.GetString("firmwareUploadErrorMessage", System.Globalization.CultureInfo.CurrentUICulture) ?? "[firmwareUploadErrorMessage]";
            }
        }
        
        /// <summary>
        ///   Wyszukuje przetłumaczony ciąg znaków, taki jak: Wysłano kod ponownie.
        /// </summary>
        public static string SendSuccessAgain {
            get {
                return _resourceManager.GetString("SendSuccessAgain", System.Globalization.CultureInfo.CurrentUICulture) ?? "[SendSuccessAgain]";
            }
        }
        
        /// <summary>
        ///   Wyszukuje przetłumaczony ciąg znaków, taki jak: Kod aktywacyjny został wysłany na podany adres email, a webserwis się poprawnie połączył..
        /// </summary>
        public static string ActivationCodeActivated {
            get {
                return _resourceManager.GetString("ActivationCodeActivated", System.Globalization.CultureInfo.CurrentUICulture) ?? "[ActivationCodeActivated]";
            }
        }
        
        /// <summary>
        ///   Wyszukuje przetłumaczony ciąg znaków, taki jak: Pierwsze logowanie - proszę aktywować konto.
        /// </summary>
        public static string NewAccount {
            get {
                return _resourceManager.GetString("NewAccount", System.Globalization.CultureInfo.CurrentUICulture) ?? "[NewAccount]";
            }
        }
        
        /// <summary>
        ///   Wyszukuje przetłumaczony ciąg znaków, taki jak: Kod został wysłany na adres email..
        /// </summary>
        public static string CodeSent {
            get {
                return _resourceManager.GetString("CodeSent", System.Globalization.CultureInfo.CurrentUICulture) ?? "[CodeSent]";
            }
        }
        
        /// <summary>
        ///   Wyszukuje przetłumaczony ciąg znaków, taki jak: Połączenie się nie udało..
        /// </summary>
        public static string FailedConnect {
            get {
                return _resourceManager.GetString("FailedConnect", System.Globalization.CultureInfo.CurrentUICulture) ?? "[FailedConnect]";
            }
        }
        
        /// <summary>
        ///   Wyszukuje przetłumaczony ciąg znaków, taki jak: Błąd odpowiedzi - sprawdź konfigurację.
        /// </summary>
        public static string ServerErrorReturn {
            get {
                return _resourceManager.GetString("ServerErrorReturn", System.Globalization.CultureInfo.CurrentUICulture) ?? "[ServerErrorReturn]";
            }
        }
        
        /// <summary>
        ///   Wyszukuje przetłumaczony ciąg znaków, taki jak: Kod poprawny..
        /// </summary>
        public static string CodeCorrect {
            get {
                return _resourceManager.GetString("CodeCorrect", System.Globalization.CultureInfo.CurrentUICulture) ?? "[CodeCorrect]";
            }
        }
        
        /// <summary>
        ///   Wyszukuje przetłumaczony ciąg znaków, taki jak: Kod aktywacyjny wygasł.
        /// </summary>
        public static string CodeExpired {
            get {
                return _resourceManager.GetString("CodeExpired", System.Globalization.CultureInfo.CurrentUICulture) ?? "[CodeExpired]";
            }
        }
        
        /// <summary>
        ///   Wyszukuje przetłumaczony ciąg znaków, taki jak: Sprawdź połączenie.
        /// </summary>
        public static string CheckConnectionLabel {
            get {
                return _resourceManager.GetString("CheckConnectionLabel", System.Globalization.CultureInfo.CurrentUICulture) ?? "[CheckConnectionLabel]";
            }
        }
        
        /// <summary>
        ///   Wyszukuje przetłumaczony ciąg znaków, taki jak: Eksportuj aktualne oprogramowanie.
        /// </summary>
        public static string BackupFirmware {
            get {
                return _resourceManager.GetString("BackupFirmware", System.Globalization.CultureInfo.CurrentUICulture) ?? "[BackupFirmware]";
            }
        }
        
        /// <summary>
        ///   Wyszukuje przetłumaczony ciąg znaków, taki jak: Krok 2. Aktualizacja.
        /// </summary>
        public static string StepButtonLabel {
            get {
                return _resourceManager.GetString("StepButtonLabel", System.Globalization.CultureInfo.CurrentUICulture) ?? "[StepButtonLabel]";
            }
        }
        
        /// <summary>
        ///   Wyszukuje przetłumaczony ciąg znaków, taki jak: Importuj firmware.
        /// </summary>
        public static string ImportFirmware {
            get {
                return _resourceManager.GetString("ImportFirmware", System.Globalization.CultureInfo.CurrentUICulture) ?? "[ImportFirmware]";
            }
        }
        
        /// <summary>
        ///   Wyszukuje przetłumaczony ciąg znaków, taki jak: Eksportuj firmware.
        /// </summary>
        public static string ExportFirmware {
            get {
                return _resourceManager.GetString("ExportFirmware", System.Globalization.CultureInfo.CurrentUICulture) ?? "[ExportFirmware]";
            }
        }
        
        /// <summary>
        ///   Wyszukuje przetłumaczony ciąg znaków, taki jak: Przerwij operację.
        /// </summary>
        public static string CancelOperation {
            get {
                return _resourceManager.GetString("CancelOperation", System.Globalization.CultureInfo.CurrentUICulture) ?? "[CancelOperation]";
            }
        }
        
        /// <summary>
        ///   Wyszukuje przetłumaczony ciąg znaków, taki jak: Skopiuj log do schowka.
        /// </summary>
        public static string CopyDiagnostic {
            get {
                return _resourceManager.GetString("CopyDiagnostic", System.Globalization.CultureInfo.CurrentUICulture) ?? "[CopyDiagnostic]";
            }
        }
        
        /// <summary>
        ///   Wyszukuje przetłumaczony ciąg znaków, taki jak: Operacja w toku! Nie odłączaj urządzenia..
        /// </summary>
        public static string DisconnectWarning {
            get {
                return _resourceManager.GetString("DisconnectWarning", System.Globalization.CultureInfo.CurrentUICulture) ?? "[DisconnectWarning]";
            }
        }
        
        /// <summary>
        ///   Wyszukuje przetłumaczony ciąg znaków, taki jak: Wybierz lokalizację w której chcesz zapisać pliki firmware .bin.
        /// </summary>
        public static string SelectBackupExport {
            get {
                return _resourceManager.GetString("SelectBackupExport", System.Globalization.CultureInfo.CurrentUICulture) ?? "[SelectBackupExport]";
            }
        }
        
        /// <summary>
        ///   Wyszukuje przetłumaczony ciąg znaków, taki jak: Zaimportowano firmware: {0}.
        /// </summary>
        public static string ImportFirmwareSuccess {
            get {
                return _resourceManager.GetString("ImportFirmwareSuccess", System.Globalization.CultureInfo.CurrentUICulture) ?? "[ImportFirmwareSuccess]";
            }
        }
        
        /// <summary>
        ///   Wyszukuje przetłumaczony ciąg znaków, taki jak: Nie można otworzyć wybranego katalogu lokalnego..
        /// </summary>
        public static string ImportPickerError {
            get {
                return _resourceManager.GetString("ImportPickerError", System.Globalization.CultureInfo.CurrentUICulture) ?? "[ImportPickerError]";
            }
        }
        
        private static System.Resources.ResourceManager _resourceManager = new System.Resources.ResourceManager("VelreLor.Resources.Strings.Lang", typeof(Lang).Assembly);
    }
}
