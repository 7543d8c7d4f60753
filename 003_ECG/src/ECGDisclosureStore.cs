using System;
using System.IO;

namespace ECG
{
    /// <summary>
    /// The full disclosure: every one-second buffer of the 12 leads, appended to
    /// disclosure.bin as sequence number, time stamp, validity, 25 pace flags and the raw and
    /// filtered samples (int32, lead after lead). Like the event store, the folder is emptied when
    /// the store opens and removed when it is disposed.
    /// </summary>
    public class ECGDisclosureStore
    {
        private static readonly ECGDisclosureStore _instance = new ECGDisclosureStore();
        private readonly string _storePath;
        private readonly object _locker = new object();
        private BinaryWriter _writer;

        public static ECGDisclosureStore GetInstance()
        {
            return _instance;
        }

        private ECGDisclosureStore()
        {
            _storePath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\BIONET\TYR\DISCLOSURE\";
            try
            {
                new DirectoryInfo(_storePath).Delete(true);
            }
            catch
            {
                // ignored
            }
        }

        public void Write(ECGWaveData wave)
        {
            lock (_locker)
            {
                if (_writer == null)
                {
                    Directory.CreateDirectory(_storePath);
                    _writer = new BinaryWriter(new FileStream(_storePath + "disclosure.bin", FileMode.Append, FileAccess.Write, FileShare.Read));
                }
                _writer.Write(wave.SeqNo);
                _writer.Write(wave.TimeStamp.ToBinary());
                _writer.Write(wave.IsValid);
                foreach (var pace in wave.Pace)
                {
                    _writer.Write(pace);
                }
                foreach (var samples in new[] { wave.RawWave, wave.Wave })
                {
                    foreach (var sample in samples)
                    {
                        _writer.Write(sample);
                    }
                }
                _writer.Flush();
            }
        }

        public void Dispose()
        {
            lock (_locker)
            {
                _writer?.Dispose();
                _writer = null;
                try
                {
                    new DirectoryInfo(_storePath).Delete(true);
                }
                catch
                {
                    // ignored
                }
            }
        }
    }
}
