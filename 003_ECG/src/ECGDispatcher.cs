/*
 * Runs each raw ECG sample block through an analyzer and passes the results to subscribers through
 * events. Each AcquireRawData call runs Dispatching once. Dispatching keeps a call counter that
 * wraps every 100 calls and uses it to pace time stamps, start events, lead status and heart rate.
 * Lead status, user-event and start flags arrive through AcquireStatus and AcquireStartEvent; they
 * are latched under a lock and taken and cleared by Dispatching. Filtered samples fill a short
 * live-waveform buffer. Raw and filtered samples fill a longer disclosure buffer, and a full copy
 * of that buffer is saved as a User event when one was requested.
 */
using CommonLibs;

namespace ECG
{
    public class ECGDispatcher
    {

        #region observer pattern
        public delegate void DisclosureDataHandler(ECGWaveData wave);
        public delegate void WaveDataHandler(ECGWaveData wave);
        public delegate void LeadStatusHandler(ushort lead, byte saturation);
        public delegate void ModuleEventHandler(bool start);
        public delegate void HeartRateHandler(int hr);
        public delegate void ArrhythmiaHandler(int arr, ECGWaveData wave);
        public delegate void QRSHandler(bool qrs);
        public event DisclosureDataHandler DispatchDisclosureData;
        public event WaveDataHandler DispatchWaveData;
        public event LeadStatusHandler DispatchLeadStatus;
        public event ModuleEventHandler DispatchStartEvent;
        public event HeartRateHandler DispatchHeartRate;
        public event ArrhythmiaHandler DispatchArrhythmia;
        public event QRSHandler DispatchQRS;

        public delegate void HRVHandler(bool hrv);
        public event HRVHandler DispatchHRV;
        #endregion

        #region user event notifier pattern
        public delegate void UserEventHandler();
        public event UserEventHandler NotifyUserEvent;
        #endregion


        #region CAL Status notifier
        public delegate void CalFactorHandler(double factor);
        public event CalFactorHandler UpdateCalFactor;
        #endregion


        /// <summary>
        /// Guards _lead, _saturation, _start and _event, which the acquisition side writes and
        /// Dispatching reads or clears.
        /// </summary>
        private readonly object _locker = new object();
        /// <summary>
        /// Latched pace flag: once set, it stays true until a full live-waveform buffer has been
        /// emitted, so a pace seen in any block of that buffer is kept.
        /// </summary>
        private bool _paceDetected;
        private ushort _lead;
        private byte _saturation;
        private bool _start;
        private bool _event;

        private readonly ECGAnalyzer _analyzer = new ECGAnalyzer();
        private ECGWaveData _dispatchingData = new ECGWaveData(20);
        private ECGWaveData _disclosingData = new ECGWaveData(500);
        /// <summary>
        /// Call counter that cycles from 0 to 99 and paces the periodic work in Dispatching.
        /// </summary>
        private int _invokeCount;

        /// <summary>
        /// Sequence number stamped on the disclosure buffer once per 100-call cycle; it is only
        /// ever incremented.
        /// </summary>
        private long _dispatchingCount;

        public bool IsEnabledPacemaker { get; set; } = false;

        public ECGDispatcher()
        {
            _invokeCount = 0;
            _dispatchingCount = 0;
            IsEnabledPacemaker = false;
        }
        public void AcquireRawData(int[] rawData, bool paceDetected)
        {
            // Only a false flag is overwritten, so a later block without pace cannot cancel a pace
            // that has not been dispatched yet.
            if (!_paceDetected)
            {
                _paceDetected = paceDetected;
            }
            Dispatching(rawData);
        }

        public void AcquireStatus(ushort lead, byte saturation, bool evnt)
        {
            lock (_locker)
            {
                _lead = lead;
                _saturation = saturation;
                // Latched in the same way as the pace flag: a user-event request stays set until a
                // full disclosure buffer takes it.
                if(!_event)
                {
                    _event = evnt;
                }
            }
        }

        public void AcquireStartEvent(bool start)
        {
            lock (_locker)
            {
                if(!_start)
                {
                    _start = start;
                }
            }
        }

        

        private void Dispatching(int[] data)
        {
            _analyzer.Process(data, IsEnabledPacemaker?_paceDetected:false);

            //ArrhythmiaEventCheck
            if ((int)_analyzer.Arrythmia > 0)
            {
                DispatchArrhythmia?.Invoke((int) _analyzer.Arrythmia, _disclosingData);
                _analyzer.ClearArrythmia();
            }
            
            if (_analyzer.QRSDetected)
            {
                DispatchQRS?.Invoke(true);
                _analyzer.QRSDetected = false;
            }

            if (_analyzer.HRVDetected)
            {
                DispatchHRV?.Invoke(_analyzer.HRVDetected);
                _analyzer.ClearHRV();
            }

            // Counts 0, 4, ..., 96 stamp the live buffer. Count 0 also stamps the disclosure
            // buffer with the next sequence number, so that number rises by one per 100 calls.
            if (_invokeCount % 4 == 0)
            {
                _dispatchingData.StampNow();
                if (_invokeCount % 100 == 0)
                {
                    _disclosingData.StampNow(_dispatchingCount++);
                }

                // While calibration is running, the factor is pushed on the same every-fourth-call
                // schedule.
                if (_analyzer.Calibration == ECGAnalyzer.CmdCalibration.START)
                {
                    UpdateCalFactor?.Invoke(_analyzer.CalFactor);
                }
            }

            //real time waveform
            int[,] lead = _analyzer.FilteredData.Clone() as int[,];
            // The analyzer's filtered array is copied first, so the buffer does not share the
            // analyzer's array.
            _dispatchingData.Merge(_invokeCount, 4, lead);
            if (_dispatchingData.IsFull)
            {
                //save dispatch data
                _dispatchingData.Merge(_invokeCount, IsEnabledPacemaker ? _paceDetected : false);

                //save disclosure data
                _disclosingData.Merge(_invokeCount, IsEnabledPacemaker ? _paceDetected : false);

                //x pace is used once per dispatching
                _paceDetected = false;

                // Validity is true in demo mode or when a port is selected. Subscribers receive a
                // clone, not the buffer that keeps filling.
                _dispatchingData.IsValid = ECGModule.IsUsual();

                DispatchWaveData?.Invoke(_dispatchingData.Clone() as ECGWaveData);
            }
            
            int[,] raw = _analyzer.RawWaveData.Clone() as int[,];
            // The disclosure buffer merges both the raw and the filtered samples of each block.
            _disclosingData.Merge(_invokeCount, 100, raw, lead);
            
            if (_disclosingData.IsFull)
            {
                ECGWaveData d = _disclosingData.Clone() as ECGWaveData;
                d.IsValid = ECGModule.IsUsual();

                DispatchDisclosureData?.Invoke(d);

                //save user event wave
                bool userEvent;
                lock (_locker)
                {
                    // The flag is taken and cleared under the same lock AcquireStatus uses, so a
                    // request arriving from the acquisition thread after this is kept for the
                    // next buffer.
                    userEvent = _event;
                    _event = false;
                }
                // A pending user request hands this full disclosure copy to the event store as a
                // User event and then notifies listeners.
                if (userEvent)
                {
                    ECGModule.EStore.Write((int)ArrythmiaEnum.User, d);
                    NotifyUserEvent?.Invoke();
                }
            }
            
            // Counts 0 and 50: the start event fires twice per cycle, carrying true only if a
            // start arrived since the previous check.
            if (_invokeCount % 50 == 0)
            {
                bool start;
                lock (_locker)
                {
                    start = _start;
                    _start = false;
                }
                DispatchStartEvent?.Invoke(start);

            }
            // Once per cycle, at count 0, using the last status values received.
            if(_invokeCount % 100 == 0)
            {
                DispatchLeadStatus?.Invoke(_lead, _saturation);
                DispatchHeartRate?.Invoke(_analyzer.HeartRate);
            }
            _invokeCount++;
            _invokeCount %= 100;
        }

        public void CalibrationStart()
        {
            _analyzer.Calibration = ECGAnalyzer.CmdCalibration.START;
        }

        public void CalibrationStop()
        {
            _analyzer.Calibration = ECGAnalyzer.CmdCalibration.STOP;
        }
    }
}
