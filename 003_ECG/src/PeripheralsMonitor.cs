using System.IO.Ports;
using System.Threading;

namespace ECG
{
    /// <summary>
    /// Keeps the list of serial ports attached to the computer up to date, every two seconds
    /// while started.
    /// </summary>
    public class PeripheralsMonitor
    {
        private static readonly PeripheralsMonitor _instance = new PeripheralsMonitor();
        private Timer _timer;

        public string[] Ports { get; private set; } = new string[0];

        public static PeripheralsMonitor GetInstance()
        {
            return _instance;
        }

        private PeripheralsMonitor()
        {
        }

        public void Start()
        {
            _timer ??= new Timer(_ => Ports = SerialPort.GetPortNames(), null, 0, 2000);
        }

        public void Stop()
        {
            _timer?.Dispose();
            _timer = null;
        }
    }
}
