/*
 * Static composition root for the ECG application. It creates the acquisitor, dispatcher,
 * recorder, disclosure and event stores, database and session singletons. Load connects
 * acquisition events to the dispatcher and dispatcher events to the stores, then starts
 * peripherals, sessions, detector and timer. Unload disconnects the same handlers and shuts
 * everything down. It also turns application settings into analysis, filter, lead and validity
 * values.
 */
using System;

using CommonLibs;

namespace ECG
{
    public class ECGModule
    {
        public static Database.User User { get; set; }

        /// <summary>
        /// Static initializers run on first use of ECGModule, so touching any member also opens the
        /// event store, which wipes its folder.
        /// </summary>
        public static TYRModuleDetector Detector { get; private set; } = new TYRModuleDetector();

        private static readonly ECGAcquisitor _acquisitor = new ECGAcquisitor();
     
        public static ECGDispatcher Dispatcher { get; private set; } = new ECGDispatcher();

        public static ECGRecorder Recorder { get; private set; } = new ECGRecorder();
      
        public static ECGDisclosureStore DStore { get; private set; } = ECGDisclosureStore.GetInstance();

        public static ECGEventStore EStore { get; private set; } = ECGEventStore.GetInstance();

        public static Database.SecureSQLite3Interface DB { get; private set; } = Database.SecureSQLite3Interface.GetInstance();

        public static GDT.GdtSession GDTSession { get; private set; } = GDT.GdtSession.GetInstance();

        public static BMSOCX.OCXWorklistReciever OCXSession { get; private set; } = BMSOCX.OCXWorklistReciever.GetInstance();

        public static PeripheralsMonitor PeripheralsMonitor { get; private set; } = PeripheralsMonitor.GetInstance();

        /// <summary>
        /// Stops a second Load from subscribing the same handlers twice.
        /// </summary>
        private static bool _inited = false;

        public static Database.PatientInfo Patient { get; set; } = new Database.PatientInfo();

        public static Database.PetInfo Pet { get; set; } = new Database.PetInfo();

        public static void Load()
        {
            if (!_inited)
            {
                _inited = true;
                // The stored port is cleared at startup, so IsUsual stays false until a port is
                // chosen or demo mode is on.
                ClearSelection();

                Dispatcher.DispatchDisclosureData += DStore.Write;
                Dispatcher.DispatchArrhythmia += EStore.Write;
                // Raw blocks, status and start events from the acquisitor drive the dispatcher,
                // whose outputs feed the disclosure and event stores.
                _acquisitor.DispatchData += Dispatcher.AcquireRawData;
                _acquisitor.DispatchStatus += Dispatcher.AcquireStatus;
                _acquisitor.DispatchStartEvent += Dispatcher.AcquireStartEvent;

                PeripheralsMonitor.Start();
                // Not awaited: Load continues while the GDT session opens.
                GdtSessionOpen(Properties.Settings.Default.gdtDate);
                OCXWorklistSessionOpen();
                Detector.Start();
                // The acquisition timer starts last, after every handler is attached.
                _acquisitor.StartTimer();
            }
        }

        public static void Unload()
        {
            // Handlers are removed before anything stops, so no more data reaches the stores once
            // they are disposed further down.
            Dispatcher.DispatchArrhythmia -= EStore.Write;
            Dispatcher.DispatchDisclosureData -= DStore.Write;
            _acquisitor.DispatchData -= Dispatcher.AcquireRawData;
            _acquisitor.DispatchStatus -= Dispatcher.AcquireStatus;
            _acquisitor.DispatchStartEvent -= Dispatcher.AcquireStartEvent;

            PeripheralsMonitor.Stop();
            OCXWorklistSessionClose();
            GdtSessionClose();
            _acquisitor.StopTimer();
            Detector.Stop();

            // Disposing the event store also deletes its on-disk folder.
            EStore.Dispose();
            DStore.Dispose();

            DB.Close();
            // Resetting the flag lets a later Load connect the handlers again.
            _inited = false;
        }

        public static bool IsUsual()
        {
            // The result is stored as the validity flag on every wave buffer the dispatcher emits.
            if (Properties.Settings.Default.displayDemo)
            {
                return true;
            }
            if (Properties.Settings.Default.selectedPort.Length > 0)
            {
                return true;
            }
            return false;
        }

        public static void ClearSelection()
        {
            Properties.Settings.Default.selectedPort = ""; // no previous port selected
            Properties.Settings.Default.Save();
        }

        public static (ushort, ushort) GetAnalysisSettings()
        {
            // Returns the analysis level and the ST-analysis setting, in that order, each cast to
            // ushort.
            return ((ushort)Properties.Settings.Default.analysisLevel, (ushort)Properties.Settings.Default.analysisSTAnalysis);
        }

        public static FilterSettings GetFilterSettings()
        {
            return new FilterSettings
            {
                BaseFilter = (DspBaseFilterEnum)Properties.Settings.Default.filterBase,
                ACFilter = (DspACFilterEnum)Properties.Settings.Default.filterAC,
                LPFilter = (DspLowPassFilterEnum)Properties.Settings.Default.filterLPF,
                MuscleFilter = Properties.Settings.Default.filterMuscle == 1
            };
        }

        public static int GetLongtermLead()
        {
            return Properties.Settings.Default.longtermLead;
        }

        public static async System.Threading.Tasks.Task GdtSessionOpen(int dateformat)
        {
            if (Properties.Settings.Default.fileServer == (int)ServerEnum.GDT)
            {
                // Automatic mode is on only when the GDT work type is Server.
                GDTSession.AutoMode = Properties.Settings.Default.gdtWorkType == (int)GdtWorkTypeEnum.Server;
                GDTSession.RemoteId = Properties.Settings.Default.gdtEMRShort;
                GDTSession.DeviceId = Properties.Settings.Default.gdtDeviceShort;
                GDTSession.SharedFolder = Properties.Settings.Default.gdtPath;
                GDTSession.DateFormat = (DateFormatEnum)dateformat;
                GDTSession.CycleTime = 3000;
                var uid = Properties.Settings.Default.gdtID;
                // The password is kept encrypted in settings and decrypted just before the session
                // is opened.
                var passwd = FileFormat.AES256.Instance.DecryptText(Properties.Settings.Default.gdtPassword);
                await GDTSession.Open(uid, passwd);
            }
        }

        public static async System.Threading.Tasks.Task<bool> GdtSessionFetchRecord()
        {
            // Records are fetched only in GDT mode with the MWK work type; otherwise the method
            // returns false without contacting the session.
            if (Properties.Settings.Default.fileServer == (int)ServerEnum.GDT && 
                Properties.Settings.Default.gdtWorkType == (int)GdtWorkTypeEnum.MWK)
            {
                return await GDTSession.GetRecord();
            }
            return false;
        }

        public static void GdtSessionClose()
        {
            GDTSession.Close();
        }

        public static void OCXWorklistSessionOpen()
        {
            // The worklist receiver starts only for the EMRHIS server choice with bwcUse enabled.
            if (Properties.Settings.Default.fileServer == (int)ServerEnum.EMRHIS && Properties.Settings.Default.bwcUse)
            {
                OCXSession.Start(Properties.Settings.Default.bwcIP);
            }
        }

        public static void OCXWorklistSessionClose()
        {
            OCXSession.Stop();
        }

        public static string GetP1Version()
        {
            // Formats the version as major and minor joined by a dot. For example, 2 and 5 give
            // "2.5".
            return _acquisitor.MajorVersion.ToString() + "." + _acquisitor.MinorVersion.ToString();
        }
    }
}
