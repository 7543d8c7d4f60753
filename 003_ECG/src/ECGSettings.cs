/*
 * Exposes stored application settings as typed static properties, turning integer option codes
 * into the values callers use: PACS date bounds as eight-digit year-month-day strings, standby and
 * shutdown durations, a culture name, and flags. Most properties only read
 * Properties.Settings.Default. The two hotline properties also write it, but only in memory, so a
 * Save call is needed to persist them. Initialize overwrites each setting it lists with a fixed
 * default, picks the rhythm form codes by its isVet flag, and saves once at the end.
 */
using System;

#pragma warning disable CA1416

namespace ECG
{
    public class ECGSettings
    {
        public static string PACSDeviceAETitle { get { return ECG.Properties.Settings.Default.pacsDeviceAETitle; } }
        public static string PACSWorklistAETitle { get { return ECG.Properties.Settings.Default.pacsWorklistAETitle; } }
        public static string PACSWorklistIP { get { return ECG.Properties.Settings.Default.pacsWorklistIP; } }
        public static string PACSWorklistPort { get { return ECG.Properties.Settings.Default.pacsWorklistPort; } }
        /// <summary>
        /// Lower bound of the worklist query window, computed from today on each read. Code 2 gives
        /// yesterday and code 4 gives seven days back. Every other code, including 1 and 3, gives
        /// today, so with PACSDateRangeEnd code 3 spans today through today plus seven.
        /// </summary>
        public static string PACSDateRangeStart { get {
                switch (ECG.Properties.Settings.Default.pacsWorklistDateRange) {
                    default: return DateTime.Today.ToString("yyyyMMdd");
                    case 2: return DateTime.Today.AddDays(-1).ToString("yyyyMMdd");
                    case 4: return DateTime.Today.AddDays(-7).ToString("yyyyMMdd");
                }
            } }
        /// <summary>
        /// Upper bound of the same window. Code 1 returns null, leaving the range open after
        /// today's start. Code 2 returns tomorrow, so with the start the window covers three days,
        /// and code 3 returns a week ahead. Code 4 and any other code fall to today, so code 4
        /// spans the last seven days up to today and code 0 is today alone.
        /// </summary>
        public static string PACSDateRangeEnd {
            get {
                switch (ECG.Properties.Settings.Default.pacsWorklistDateRange) {
                    case 1: return null;
                    case 2: return DateTime.Today.AddDays(1).ToString("yyyyMMdd");
                    case 3: return DateTime.Today.AddDays(7).ToString("yyyyMMdd");
                    default: return DateTime.Today.ToString("yyyyMMdd");
                }
            }
        }
        public static bool PACSAutoUpdateWorklist { get { return ECG.Properties.Settings.Default.pacsWorklistAutoUpdate; } }
        public static int FileServer { get { return ECG.Properties.Settings.Default.fileServer; } }
        /// <summary>
        /// True when the stored code is 0, which is also the value Initialize writes, so a freshly
        /// initialized installation reports single sign-on as on. Any nonzero code means off.
        /// </summary>
        public static bool IsSingleSignOn { get { return ECG.Properties.Settings.Default.securitySSO == 0; } }
        public static int StartOption { get { return ECG.Properties.Settings.Default.generalStartOption; } }
        /// <summary>
        /// The cast checks no range, so a stored integer with no matching DateFormatEnum member
        /// passes through as an unnamed enum value.
        /// </summary>
        public static CommonLibs.DateFormatEnum DateFormat { get { return (CommonLibs.DateFormatEnum)ECG.Properties.Settings.Default.generalDateFormat; } }
        /// <summary>
        /// Maps the standby code to a duration: 1 gives 600 (10 * 60), 2 gives 1200 and 3 gives
        /// 1800. Code 0 and any other code give 0.
        /// </summary>
        public static Int64 StandbyTime {
            get { 
                switch (ECG.Properties.Settings.Default.securityAutoStandby) {
                    case 1: return 10 * 60;
                    case 2: return 20 * 60;
                    case 3: return 30 * 60;
                    default: return 0;
                }
            }
        }
        /// <summary>
        /// Same mapping as StandbyTime but from the shutdown code: 1, 2 and 3 give 600, 1200 and
        /// 1800, and anything else gives 0.
        /// </summary>
        public static Int64 ShutDownTime
        {
            get
            {
                switch (ECG.Properties.Settings.Default.securityAutoShutdown)
                {
                    case 1: return 10 * 60;
                    case 2: return 20 * 60;
                    case 3: return 30 * 60;
                    default: return 0;
                }
            }
        }
        /// <summary>
        /// The setter changes only the in-memory settings. The text survives a restart only after a
        /// later Settings.Default.Save call, and Initialize does not reset it.
        /// </summary>
        public static string HotLine1
        {
            get
            {
                return ECG.Properties.Settings.Default.hotline1;
            }
            set
            {
                ECG.Properties.Settings.Default.hotline1 = value;
            }
        }
        /// <summary>
        /// Same in-memory read and write as HotLine1, for the second hotline text.
        /// </summary>
        public static string HotLine2
        {
            get
            {
                return ECG.Properties.Settings.Default.hotline2;
            }
            set
            {
                ECG.Properties.Settings.Default.hotline2 = value;
            }
        }
        /// <summary>
        /// Turns the stored language index into a culture name. Index 0 and any index outside 1 to
        /// 12 reach the default branch, so for example 5 returns zh-CN and 13 returns en-US.
        /// </summary>
        public static string Language
        {
            get
            {
                switch (ECG.Properties.Settings.Default.generalLanguage)
                {
                    default: return "en-US";
                    case 1: return "ko-KR";
                    case 2: return "fr-FR";
                    case 3: return "pl-PL";
                    case 4: return "de-DE";
                    case 5: return "zh-CN";
                    case 6: return "pt-PT";
                    case 7: return "hu-HU";
                    case 8: return "ro-RO";
                    case 9: return "it-IT";
                    case 10: return "tr-TR";
                    case 11: return "es-ES";
                    case 12: return "ru-RU";
                }
            }
        }
        /// <summary>
        /// Returns the raw language index, whereas Language maps the same stored value to a culture
        /// name.
        /// </summary>
        public static int UserLanguage
        {
            get
            {
                return ECG.Properties.Settings.Default.generalLanguage;
            }
        }
        public static bool MaskingPatient { get { return ECG.Properties.Settings.Default.maskingPatient; } }
        public static bool MaskingHospital { get { return ECG.Properties.Settings.Default.maskingHospital; } }
        public static int FileExport { get { return ECG.Properties.Settings.Default.fileExport; } }
        public static bool FileDeleteAfterExportServer { get { return ECG.Properties.Settings.Default.fileDeleteAfterExportServer; } }

        /// <summary>
        /// Writes a fixed default into each listed setting and persists them all with one Save at
        /// the end. Settings not listed here, such as the hotline texts, keep their current values.
        /// isVet changes only the three rhythm form codes, and formRecordVet is set to 7 in both
        /// cases.
        /// </summary>
        public static void Initialize(bool isVet = false)
        {
            Properties.Settings.Default.autoKeyPrintOut = false;
            Properties.Settings.Default.autoKeyStore = true;
            Properties.Settings.Default.autoKeyExport = false;
            Properties.Settings.Default.recordLeadFault = true;
            Properties.Settings.Default.recordQRSSound = true;
            Properties.Settings.Default.recordPreview = true;
            Properties.Settings.Default.recordPreAcquisition = 0;
            Properties.Settings.Default.displayBackground = 0;
            Properties.Settings.Default.displayDemo = false;
            Properties.Settings.Default.filterBase = 2;
            Properties.Settings.Default.filterAC = 2;
            Properties.Settings.Default.filterLPF = 3;
            Properties.Settings.Default.filterMuscle = 0;
            Properties.Settings.Default.analysisLevel = 1;
            Properties.Settings.Default.analysisSTAnalysis = 0;
            Properties.Settings.Default.analysisRealTime = 0;
            Properties.Settings.Default.fileServer = 0;
            Properties.Settings.Default.fileExport = 0;
            Properties.Settings.Default.fileExportFormat = 1;
            // The export path and the hospital, doctor, location and device fields below are reset
            // to null rather than empty strings, so code reading them sees null after Initialize.
            Properties.Settings.Default.fileExportPath = null;
            Properties.Settings.Default.fileDeleteAfterExportServer = false;
            Properties.Settings.Default.fileDicomRGB = 0;
            Properties.Settings.Default.fileDicomImageFormat = 0;
            Properties.Settings.Default.fileDicomWindowWidth = "256";
            Properties.Settings.Default.fileDicomWindowCenter = "128";
            Properties.Settings.Default.generalLanguage = 0;
            Properties.Settings.Default.generalStartOption = 0;
            Properties.Settings.Default.generalAutoReturn = 0;
            Properties.Settings.Default.generalDateFormat = 0;
            Properties.Settings.Default.generalHeightUnit = 0;
            Properties.Settings.Default.generalWeightUnit = 0;
            Properties.Settings.Default.generalRaceDefault = 0;
            Properties.Settings.Default.generalRemoveOldFile = 0;
            Properties.Settings.Default.generalLeadNotation = 0;
            Properties.Settings.Default.hospitalName = null;
            Properties.Settings.Default.doctorName = null;
            Properties.Settings.Default.location = null;
            Properties.Settings.Default.deviceID = null;
            Properties.Settings.Default.securityAutoStandby = 0;
            Properties.Settings.Default.securityAutoShutdown = 0;
            Properties.Settings.Default.securitySSO = 0;
            Properties.Settings.Default.logRetentionPeriod = 0;
            Properties.Settings.Default.logRemoveFile = 0;
            Properties.Settings.Default.emrIP = "";
            Properties.Settings.Default.emrID = "";
            // Password fields here and further down are reset to null, while their companion
            // address, ID and folder fields are reset to empty strings.
            Properties.Settings.Default.emrPassword = null;
            Properties.Settings.Default.emrSharedFolder = "";
            Properties.Settings.Default.emrFormat = 2;
            Properties.Settings.Default.bwcUse = false;
            Properties.Settings.Default.bwcIP = "...";
            Properties.Settings.Default.gdtWorkType = 0;
            Properties.Settings.Default.gdtPath = "";
            Properties.Settings.Default.gdtID = "";
            Properties.Settings.Default.gdtPassword = null;
            Properties.Settings.Default.gdtDate = 0;
            Properties.Settings.Default.gdtFormat = 2;
            Properties.Settings.Default.gdtEMRName = "";
            Properties.Settings.Default.gdtEMRShort = "";
            Properties.Settings.Default.gdtDeviceName = "";
            Properties.Settings.Default.gdtDeviceShort = "";
            Properties.Settings.Default.gdtFileNameType = 0;
            Properties.Settings.Default.pacsDeviceAETitle = "CardioSync";
            Properties.Settings.Default.pacsDevicePort = "";
            Properties.Settings.Default.pacsModalityECG = "ECG";
            Properties.Settings.Default.pacsWorklistIP = "...";
            Properties.Settings.Default.pacsWorklistPort = "";
            Properties.Settings.Default.pacsWorklistAETitle = "";
            Properties.Settings.Default.pacsWorklistDateRange = 0;
            Properties.Settings.Default.pacsWorklistAutoUpdate = false;
            Properties.Settings.Default.pacsStoreIP = "...";
            Properties.Settings.Default.pacsStorePort = "";
            Properties.Settings.Default.pacsStoreAETitle = "";
            Properties.Settings.Default.pacsStoreRetryCount = 3;
            Properties.Settings.Default.pacsStoreRetryInterval = 3;
            Properties.Settings.Default.pacsStoreCharSet = 10;
            Properties.Settings.Default.webServerURL = "";
            Properties.Settings.Default.webServerID = "";
            Properties.Settings.Default.webServerPassword = null;
            Properties.Settings.Default.webServerSharedFolder = "";
            Properties.Settings.Default.pagePrint = 1;
            Properties.Settings.Default.pageSize = 0;
            Properties.Settings.Default.formRecord = 0;
            Properties.Settings.Default.formRecordVet = 7;
            // Only the rhythm form order differs between modes: vet gets codes 6, 1 and 2, and the
            // other mode gets 1, 6 and 10.
            if (isVet)
            {
                Properties.Settings.Default.formRhythm1 = 6;
                Properties.Settings.Default.formRhythm2 = 1;
                Properties.Settings.Default.formRhythm3 = 2;
            }
            else {
                Properties.Settings.Default.formRhythm1 = 1;
                Properties.Settings.Default.formRhythm2 = 6;
                Properties.Settings.Default.formRhythm3 = 10;
            }
            Properties.Settings.Default.formBeat = 0;
            Properties.Settings.Default.formSTMap = 0;

            Properties.Settings.Default.ecgGain = 2;
            Properties.Settings.Default.ecgSpeed = 2;
            Properties.Settings.Default.longtermLead = 1;
            Properties.Settings.Default.printRhythm = true;
            Properties.Settings.Default.printInterpretation = false;
            Properties.Settings.Default.printComments = false;
            Properties.Settings.Default.printHRV = false;
            Properties.Settings.Default.printCapslock = false;
            Properties.Settings.Default.maskingPatient = true;
            Properties.Settings.Default.maskingHospital = false;
            // Without this call the reset would stay in memory only and be lost when the process
            // ends.
            Properties.Settings.Default.Save();
        }
    }
}
