using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using CommonLibs;

namespace ECG
{
    /// <summary>
    /// Reads the TYR acquisition module on the port that the selectedPort setting names and, on a
    /// 10 ms timer, hands on every frame it has received: the 12 leads of 5 samples (sample after
    /// sample, 12 channels each; 1 count = 1 µV) with the pace flag, then the lead status. In demo
    /// mode (displayDemo) it plays a synthetic 60 bpm ECG instead, one block per tick.
    /// </summary>
    public class ECGAcquisitor
    {
        public delegate void DataHandler(int[] rawData, bool paceDetected);
        public delegate void StatusHandler(ushort lead, byte saturation, bool evnt);
        public delegate void StartEventHandler(bool start);
        public event DataHandler DispatchData;
        public event StatusHandler DispatchStatus;
        public event StartEventHandler DispatchStartEvent;

        public int MajorVersion { get; private set; }
        public int MinorVersion { get; private set; }

        private readonly MultimediaTimer _timer = new MultimediaTimer(10);
        private readonly object _locker = new object();
        private readonly List<byte> _received = new List<byte>();
        private SerialPort _port;
        private long _demoSample;

        public ECGAcquisitor()
        {
            _timer.Elapsed += (s, e) => Tick();
        }

        public void StartTimer()
        {
            _timer.Start();
        }

        public void StopTimer()
        {
            _timer.Stop();
            lock (_locker)
            {
                ClosePort();
            }
        }

        private void Tick()
        {
            lock (_locker)
            {
                if (Properties.Settings.Default.displayDemo)
                {
                    ClosePort();
                    DispatchData?.Invoke(TYRFrame.DemoBlock(ref _demoSample), false);
                    DispatchStatus?.Invoke(0, 0, false);
                    return;
                }
                var name = Properties.Settings.Default.selectedPort;
                if (string.IsNullOrEmpty(name))
                {
                    ClosePort();
                    return;
                }
                try
                {
                    if (_port == null || _port.PortName != name)
                    {
                        ClosePort();
                        _port = TYRFrame.OpenPort(name);
                        _port.Write(TYRFrame.VersionRequest, 0, TYRFrame.VersionRequest.Length);
                    }
                    TYRFrame.ReadAvailable(_port, _received);
                }
                catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is InvalidOperationException)
                {
                    // The module is gone: the detector looks for it again.
                    ClosePort();
                    ECGModule.ClearSelection();
                    return;
                }
                while (TYRFrame.TryTake(_received, out var type, out var payload))
                {
                    if (type == TYRFrame.Version && payload.Length >= 2)
                    {
                        MajorVersion = payload[0];
                        MinorVersion = payload[1];
                    }
                    else if (type == TYRFrame.Data && payload.Length == TYRFrame.DataLength)
                    {
                        DispatchData?.Invoke(TYRFrame.Leads(payload), payload[80] != 0);
                        DispatchStatus?.Invoke(BitConverter.ToUInt16(payload, 81), payload[83], payload[84] != 0);
                        if (payload[85] != 0)
                        {
                            DispatchStartEvent?.Invoke(true);
                        }
                    }
                }
            }
        }

        private void ClosePort()
        {
            _port?.Close();
            _port = null;
            _received.Clear();
        }
    }

    /// <summary>
    /// The module's frames: 0xA5 0x5A, type, payload length, payload, and the low byte of the sum
    /// of type, length and payload. A data frame (type 1) carries 5 samples of the 8 measured
    /// leads (I, II, V1-V6) as little-endian int16, sample after sample, then the pace flag, the
    /// lead-off bits (ushort), the saturation bits, the user-event key and the start key. A
    /// version request (type 2, empty) is answered with major and minor version.
    /// </summary>
    internal static class TYRFrame
    {
        public const byte Data = 1;
        public const byte Version = 2;
        public const int DataLength = 86;
        public static readonly byte[] VersionRequest = { 0xA5, 0x5A, Version, 0, Version };

        public static SerialPort OpenPort(string name)
        {
            var port = new SerialPort(name, 115200) { ReadTimeout = 200, WriteTimeout = 200 };
            port.Open();
            return port;
        }

        public static void ReadAvailable(SerialPort port, List<byte> received)
        {
            var count = port.BytesToRead;
            if (count > 0)
            {
                var bytes = new byte[count];
                count = port.Read(bytes, 0, count);
                received.AddRange(new ArraySegment<byte>(bytes, 0, count));
            }
        }

        /// <summary>
        /// Takes the first whole frame out of the received bytes, skipping bytes that do not start
        /// a frame and frames whose checksum is wrong.
        /// </summary>
        public static bool TryTake(List<byte> received, out byte type, out byte[] payload)
        {
            while (received.Count >= 5)
            {
                if (received[0] != 0xA5 || received[1] != 0x5A)
                {
                    received.RemoveAt(0);
                    continue;
                }
                int length = received[3];
                if (received.Count < length + 5)
                {
                    break;
                }
                type = received[2];
                payload = received.GetRange(4, length).ToArray();
                var sum = type + length;
                foreach (var b in payload)
                {
                    sum += b;
                }
                var valid = (byte)sum == received[length + 4];
                received.RemoveRange(0, valid ? length + 5 : 1);
                if (valid)
                {
                    return true;
                }
            }
            type = 0;
            payload = null;
            return false;
        }

        /// <summary>
        /// The 12 leads from the 8 measured ones: III = II - I, aVR = -(I + II) / 2,
        /// aVL = I - II / 2, aVF = II - I / 2.
        /// </summary>
        public static int[] Leads(byte[] payload)
        {
            var leads = new int[ECGWaveData.Channels * ECGWaveData.BlockSize];
            for (var s = 0; s < ECGWaveData.BlockSize; s++)
            {
                var m = new int[8];
                for (var i = 0; i < 8; i++)
                {
                    m[i] = BitConverter.ToInt16(payload, (s * 8 + i) * 2);
                }
                Derive(m, leads, s);
            }
            return leads;
        }

        public static void Derive(int[] measured, int[] leads, int sample)
        {
            int lead1 = measured[0], lead2 = measured[1], o = sample * ECGWaveData.Channels;
            leads[o] = lead1;
            leads[o + 1] = lead2;
            leads[o + 2] = lead2 - lead1;
            leads[o + 3] = -(lead1 + lead2) / 2;
            leads[o + 4] = lead1 - lead2 / 2;
            leads[o + 5] = lead2 - lead1 / 2;
            Array.Copy(measured, 2, leads, o + 6, 6);
        }

        /// <summary>
        /// One block of a synthetic ECG at 60 bpm (P, QRS and T as Gaussian waves, about 1 mV R in
        /// lead II), for demo mode.
        /// </summary>
        public static int[] DemoBlock(ref long sample)
        {
            var leads = new int[ECGWaveData.Channels * ECGWaveData.BlockSize];
            for (var s = 0; s < ECGWaveData.BlockSize; s++, sample++)
            {
                var t = (sample % 500) / 500.0;
                double Wave(double center, double width, double height) => height * Math.Exp(-Math.Pow((t - center) / width, 2));
                var beat = Wave(0.2, 0.025, 150) - Wave(0.33, 0.008, 100) + Wave(0.35, 0.01, 1000) - Wave(0.37, 0.008, 200) + Wave(0.6, 0.05, 300);
                var measured = new int[8];
                measured[0] = (int)(beat * 0.6);
                measured[1] = (int)beat;
                for (var v = 0; v < 6; v++)
                {
                    measured[2 + v] = (int)(beat * (0.4 + 0.2 * v));
                }
                Derive(measured, leads, s);
            }
            return leads;
        }
    }
}
