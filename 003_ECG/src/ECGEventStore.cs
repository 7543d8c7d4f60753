/*
 * A single-instance arrhythmia event log backed by a FASTER key-value store, with a main log and
 * an object log on disk. The store folder is deleted on open and on close, so each run starts
 * empty. Keys come from a dense counter. Write stores an event at _latestKey and advances the
 * counter on success, then starts a background task that deletes events older than 30 minutes and
 * moves _oldestKey. The queries scan keys from _oldestKey up to _latestKey. Reads, writes, deletes
 * and pruning share one static lock. For the listed arrhythmia types, a repeat within 10 seconds
 * of the last accepted one is dropped.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

using FASTER.core;

using Database;

using CommonLibs;

namespace ECG
{
    public class ECGEventStore
    {
        public delegate void StoreDataChangedHandler();
        public event StoreDataChangedHandler DataChanged;

        private readonly string _storePath;
        /// <summary>
        /// The instance is built during type initialization, so the first GetInstance call opens
        /// the store and wipes its folder.
        /// </summary>
        private static readonly ECGEventStore _instance = new ECGEventStore();

        private static FasterKV<long, ECGEventData> _store;
        private static ClientSession<long, ECGEventData, EventStoreInput, EventStoreOutput, Empty, EventStoreFunctions> _session;

        private static IDevice _log, _objLog;

        /// <summary>
        /// The next key to write. Live events lie in the range from _oldestKey up to, but not
        /// including, this key.
        /// </summary>
        private static long _latestKey = 0;
        private static long _oldestKey = 0;

        /// <summary>
        /// Every use of the shared session in the read, write, delete and pruning paths takes this
        /// lock.
        /// </summary>
        private static readonly object _lockEraser = new object();
        // prevention triggr method//
        private DateTime _lastIrregular;
        private DateTime _lastTrigmeny;
        private DateTime _lastBigeminy;
        private DateTime _lastShortRun;
        private DateTime _lastVBrady;
        private DateTime _lastACCVENT;
        private DateTime _lastVTACH;
        private DateTime _lastAsystole;
        private DateTime _lastPacemaker;
        private DateTime _lastPVC;

        public static ECGEventStore GetInstance()
        {
            return _instance;
        }
        private ECGEventStore()
        {
            // The folder lives under the user's roaming application-data directory and ends with a
            // separator, so file names can be appended directly.
            _storePath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\BIONET\TYR\EVENT\";
            Open();
        }
        private void Open()
        {
            try
            {
                // Removes everything left from an earlier run. A failure, such as the folder not
                // existing, is ignored, and the log devices are created afresh.
                new DirectoryInfo(_storePath).Delete(true);
            }
            catch
            {
                // ignored
            }

            _log = Devices.CreateLogDevice(_storePath + "event.log");
            _objLog = Devices.CreateLogDevice(_storePath + "event.obj.log");

            var logSettings = new LogSettings { LogDevice = _log, ObjectLogDevice = _objLog };
            // The index is sized at 2048 hash buckets. Keys use ECGStoreKeySerializer and values
            // use the record serializer, both written to the object log.
            _store = new FasterKV<long, ECGEventData>(2048, logSettings, serializerSettings: new SerializerSettings<long, ECGEventData> { keySerializer = () => new ECGStoreKeySerializer(), valueSerializer = () => new ECGEventDataSerializer() });
            // One client session serves every method. A FASTER session is meant for one caller at
            // a time, which is why the access paths wrap it in _lockEraser.
            _session = _store.For(new EventStoreFunctions()).NewSession<EventStoreFunctions>();

            // The store was just recreated empty, so both key bounds start again at 0.
            _latestKey = 0;
            _oldestKey = 0;
        }

        public void Dispose()
        {
            Close();
        }

        private void Close()
        {
            // The session is disposed before the store that owns it, and the store before its log
            // devices. The folder is deleted afterwards.
            _session.Dispose();
            _store.Dispose();
            _log.Dispose();
            _objLog.Dispose();

            try
            {
                new DirectoryInfo(_storePath).Delete(true);
            }
            catch
            {
                // ignored
            }
        }

        /// <summary>
        /// Empties the log by recreating it from scratch. DataChanged is not raised.
        /// </summary>
        public void Reset()
        {
            Close();
            Open();
        }

        public void Write(int eventEnum, ECGWaveData wave)
        {
            // Event codes are compared as numbers: Normal and every value below it are never
            // stored.
            if(eventEnum <= (int)ArrythmiaEnum.Normal)
            {
                return;
            }
            // The duplicate check happens before the record is built, so a dropped repeat costs
            // nothing further.
            if(IsDuplicatedEvent(eventEnum))
            {
                return;
            }

            var data = new ECGEventData
            {
                SeqNo = wave.SeqNo,
                TimeStamp = wave.TimeStamp,
                ArrythmiaEvent = eventEnum,
                UserEvent = Utils.DiagnosisLabelFrom((ArrythmiaEnum)eventEnum),
            };

            // The key is taken before the increment and only advanced on success. Calls that overlap
            // can read the same key, and the later Upsert overwrites the earlier one. The session
            // is used under the same lock as the pruning task and the readers.
            Status status;
            lock (_lockEraser)
            {
                status = _session.Upsert(Interlocked.Read(ref _latestKey), data);
            }
            if (status.IsCompletedSuccessfully)
            {
                Interlocked.Increment(ref _latestKey);

                // Pruning runs on the thread pool with the new event's time as the reference, not
                // the wall clock.
                new Task(DeleteOldData, data.TimeStamp).Start(); // based on data timestamp, not current or saved

                DataChanged?.Invoke();
            }
        }

        /// <summary>
        /// Reads through the by-reference overload: under Mono the tuple-returning Read of the
        /// netstandard build is not found at run time.
        /// </summary>
        private static (Status, EventStoreOutput) Read(long key)
        {
            EventStoreOutput output = null;
            var status = _session.Read(ref key, ref output);
            return (status, output);
        }

        public void UpdateEvent(long key, string eventData)
        {
            lock (_lockEraser)
            {
                (Status status, EventStoreOutput output) = Read(key);
                if (status.Found)
                {
                    output.data.UserEvent = eventData;
                    _session.Upsert(key, output.data);
                }
            }
        }

        public void DeleteEvent(long key)
        {
            lock (_lockEraser)
            {
                (Status status, _) = Read(key);
                if (status.Found)
                {
                    _session.Delete(key);
                }
            }
        }

        private static void DeleteOldData(object dateTime)
        {
            lock (_lockEraser)
            {
                var time = (DateTime)dateTime;

                long latestIdx = Interlocked.Read(ref _latestKey);
                var marginDataLength = new TimeSpan(0, 30, 0);

                // Scans down from the newest key to 0 and skips keys that are not found. Because
                // the scan runs downward, _oldestKey ends at the lowest key that was kept.
                // Example: with keys 0 to 9 and an event at 12:00, entries stamped before 11:30
                // are deleted, and if keys 4 to 9 remain, _oldestKey becomes 4.
                for (long i = latestIdx - 1; i > -1; i--)
                {
                    (Status status, EventStoreOutput output) = Read(i);

                    if (status.Found)
                    {
                        if (output.data.TimeStamp < (time - marginDataLength))
                        {
                            status = _session.Delete(i);
                            if (!status.IsCompletedSuccessfully)
                            {
                                // A failed delete stops the scan; the remaining older keys are
                                // left for the next pruning run.
                                break;
                            }
                            continue;
                        }
                        _oldestKey = i;
                    }
                    else if (status.IsFaulted)
                    {
                        // A faulted read also stops the scan, while a key that is simply missing
                        // is skipped.
                        break;
                    }
                }
            }
        }

        public void GetEvents(DateTime startTime, int length, out List<ECGEventData> list)
        {
            // The length is divided by 500 using integer division to give whole seconds, and both
            // ends of the range are inclusive. Example: a length of 2500 covers startTime to
            // startTime plus 5 s; a length of 499 gives 0 s, so only events stamped exactly at
            // startTime match.
            var arrythmiaLength = new TimeSpan(0, 0, length / 500);
            var endTime = startTime + arrythmiaLength; // based on data timestamp, not current or saved
            list = new List<ECGEventData>();

            lock (_lockEraser)
            {
                for (long i = _oldestKey; i < _latestKey; i++)
                {
                    (Status status, EventStoreOutput output) = Read(i);

                    if (status.Found)
                    {
                        if (startTime <= output.data.TimeStamp && output.data.TimeStamp <= endTime)
                        {
                            // Key is set from the loop index because it is not part of the stored
                            // record.
                            output.data.Key = i;
                            list.Add(output.data);
                        }
                    }
                    else if (status.IsFaulted)
                    {
                        break;
                    }
                }
            }
        }

        public void GetEvents(long startSeqNo, int length, out List<ECGEventData> list)
        {
            // The same division is applied to sequence numbers, with an exclusive end. Example: a
            // start of 40 and a length of 1500 give an end of 43, so sequence numbers 40, 41 and
            // 42 match.
            var arrythmiaLength = length / 500;
            var endSeqNo = startSeqNo + arrythmiaLength;
            list = new List<ECGEventData>();

            lock (_lockEraser)
            {
                for (long i = _oldestKey; i < _latestKey; i++)
                {
                    (Status status, EventStoreOutput output) = Read(i);

                    if (status.Found)
                    {
                        if (startSeqNo <= output.data.SeqNo && output.data.SeqNo < endSeqNo)
                        {
                            output.data.Key = i;
                            list.Add(output.data);
                        }
                    }
                    else if (status.IsFaulted)
                    {
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Takes the window in seconds directly and also filters by event code through the
        /// predicate. Key is not assigned in this overload.
        /// </summary>
        public void GetEvents(DateTime startTime, int secs, Func<int, bool> predicate, out List<ECGEventData> list)
        {
            TimeSpan arrythmiaLength = TimeSpan.FromSeconds(secs); 
            var endTime = startTime + arrythmiaLength; // based on data timestamp, not current or saved
            list = new List<ECGEventData>();

            lock (_lockEraser)
            {
                for (long i = _oldestKey; i < _latestKey; i++)
                {
                    (Status status, EventStoreOutput output) = Read(i);

                    if (status.Found)
                    {
                        if (startTime <= output.data.TimeStamp && output.data.TimeStamp <= endTime)
                        {
                            if(predicate(output.data.ArrythmiaEvent))
                            {
                                list.Add(output.data);
                            }
                        }
                    }
                    else if (status.IsFaulted)
                    {
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Builds display labels for events whose code passes the predicate and whose time is
        /// strictly before timeMargin. Unlike the other scans, a faulted read does not end the
        /// loop.
        /// </summary>
        public void GetEvents(Func<int, bool> predicate, DateTime timeMargin , out List<ECGEventLabel> list)
        {
            list = new List<ECGEventLabel>();

            lock (_lockEraser)
            {
                for (long i = _oldestKey; i < _latestKey; i++)
                {
                    (Status status, EventStoreOutput output) = Read(i);

                    if (status.Found)
                    {
                        if (predicate(output.data.ArrythmiaEvent))
                        {
                            if(output.data.TimeStamp < timeMargin)
                            {
                                list.Add(new ECGEventLabel
                                {
                                    Time = output.data.TimeStamp.ToString("HH:mm:ss"),
                                    Event = output.data.UserEvent,
                                    Stamp = output.data.TimeStamp,
                                    Key = i
                                });
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Takes a snapshot of both bounds, then moves _oldestKey up to _latestKey so the scans see
        /// nothing, and then deletes the old keys. _latestKey is kept, so new events continue from
        /// the same counter.
        /// </summary>
        public void Clear()
        {
            long latest = Interlocked.Read(ref _latestKey);
            long oldest = Interlocked.Read(ref _oldestKey);
            Interlocked.Exchange(ref _oldestKey, _latestKey);
            lock (_lockEraser)
            {
                for (long i = oldest; i < latest; i++)
                {
                    _session.Delete(i);
                }
            }
        }

        private bool IsDuplicatedEvent(int eventEnum)
        {
            // A repeat counts as a duplicate when the last accepted time is later than now minus
            // 10 s. The stored time is the current wall-clock time. Example: a PVC accepted at
            // 12:00:00 makes one at 12:00:07 a duplicate, because 12:00:00 is later than 11:59:57.
            // One at 12:00:11 is accepted and becomes the new reference. Dropped repeats do not
            // extend the window.
            var checkTime = DateTime.Now.AddSeconds(-10);
            switch ((ArrythmiaEnum)eventEnum)
            {
                case ArrythmiaEnum.Irregular:
                    if (_lastIrregular > checkTime)
                        return true;
                    else
                        _lastIrregular = checkTime.AddSeconds(10);
                    break;
                case ArrythmiaEnum.Trigmeny:
                    if (_lastTrigmeny > checkTime)
                        return true;
                    else
                        _lastTrigmeny = checkTime.AddSeconds(10);
                    break;
                case ArrythmiaEnum.Bigeminy:
                    if (_lastBigeminy > checkTime)
                        return true;
                    else
                        _lastBigeminy = checkTime.AddSeconds(10);
                    break;
                case ArrythmiaEnum.ShortRun:
                    if (_lastShortRun > checkTime)
                        return true;
                    else
                        _lastShortRun = checkTime.AddSeconds(10);
                    break;
                case ArrythmiaEnum.VBrady:
                    if (_lastVBrady > checkTime)
                        return true;
                    else
                        _lastVBrady = checkTime.AddSeconds(10);
                    break;
                case ArrythmiaEnum.ACCVENT:
                    if (_lastACCVENT > checkTime)
                        return true;
                    else
                        _lastACCVENT = checkTime.AddSeconds(10);
                    break;
                case ArrythmiaEnum.VTACH:
                    if (_lastVTACH > checkTime)
                        return true;
                    else
                        _lastVTACH = checkTime.AddSeconds(10);
                    break;
                case ArrythmiaEnum.Asystole:
                    if (_lastAsystole > checkTime)
                        return true;
                    else
                        _lastAsystole = checkTime.AddSeconds(10);
                    break;
                case ArrythmiaEnum.Pacemaker:
                    if (_lastPacemaker > checkTime)
                        return true;
                    else
                        _lastPacemaker = checkTime.AddSeconds(10);
                    break;
                case ArrythmiaEnum.PVC:

                    if (_lastPVC > checkTime)
                        return true;
                    else
                        _lastPVC = checkTime.AddSeconds(10);
                    break;
                // Any other code, including User, is never treated as a duplicate.
                default:
                    break;
            }
            return false;
        }
    }
}
