using System;
using System.IO.Ports;
using System.Threading;

namespace ECG
{
    /// <summary>
    /// Looks for the TYR module while no port is selected: every second it asks each serial port
    /// for the module's version, and keeps the first port that answers in selectedPort.
    /// </summary>
    public class TYRModuleDetector
    {
        private Timer _timer;
        private int _busy;

        public void Start()
        {
            _timer ??= new Timer(_ => Detect(), null, 0, 1000);
        }

        public void Stop()
        {
            _timer?.Dispose();
            _timer = null;
        }

        private void Detect()
        {
            if (Interlocked.Exchange(ref _busy, 1) == 1)
            {
                return;
            }
            try
            {
                if (Properties.Settings.Default.displayDemo || Properties.Settings.Default.selectedPort.Length > 0)
                {
                    return;
                }
                foreach (var name in SerialPort.GetPortNames())
                {
                    if (Answers(name))
                    {
                        Properties.Settings.Default.selectedPort = name;
                        Properties.Settings.Default.Save();
                        return;
                    }
                }
            }
            finally
            {
                _busy = 0;
            }
        }

        private static bool Answers(string name)
        {
            try
            {
                using var port = TYRFrame.OpenPort(name);
                port.Write(TYRFrame.VersionRequest, 0, TYRFrame.VersionRequest.Length);
                var received = new System.Collections.Generic.List<byte>();
                var until = DateTime.Now.AddMilliseconds(500);
                while (DateTime.Now < until)
                {
                    Thread.Sleep(20);
                    TYRFrame.ReadAvailable(port, received);
                    while (TYRFrame.TryTake(received, out var type, out _))
                    {
                        if (type == TYRFrame.Version)
                        {
                            return true;
                        }
                    }
                }
            }
            catch (Exception)
            {
                // not the module, or a port that cannot be opened
            }
            return false;
        }
    }
}
