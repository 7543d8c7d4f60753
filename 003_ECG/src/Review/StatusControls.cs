using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using CommonLibs;
using Database;

namespace ECG
{
    /// <summary>
    /// A top-bar label that reads its state off the UI thread every few seconds while loaded.
    /// </summary>
    public abstract class StatusControl : UserControl
    {
        private readonly TextBlock _text = new TextBlock { VerticalAlignment = VerticalAlignment.Center };
        private readonly DispatcherTimer _timer;

        protected StatusControl(int seconds)
        {
            Content = _text;
            _timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(seconds) };
            _timer.Tick += (s, e) => UpdateStatus();
            Loaded += (s, e) => { UpdateStatus(); _timer.Start(); };
            Unloaded += (s, e) => _timer.Stop();
        }

        protected abstract string ReadStatus();

        public async void UpdateStatus()
        {
            _text.Text = await Task.Run(ReadStatus);
        }
    }

    /// <summary>
    /// How many studies wait for a resend: their last send failed or was aborted.
    /// </summary>
    public class RetryQueueControl : StatusControl
    {
        public RetryQueueControl() : base(30)
        {
        }

        protected override string ReadStatus()
        {
            // Status holds the StudyStatusEnum, plus the send trigger (10 or 20) when positive.
            var count = SecureSQLite3Interface.GetInstance().ReadRecordCountFrom("StudyTable",
                $"WHERE Status % 10 IN ({(int)StudyStatusEnum.SendAborted}, {(int)StudyStatusEnum.SendFail})");
            return $"Retry: {count}";
        }
    }

    /// <summary>
    /// Whether a barcode scanner (a serial port besides the module's) is attached.
    /// </summary>
    public class BarCodeStatusControl : StatusControl
    {
        public BarCodeStatusControl() : base(2)
        {
        }

        protected override string ReadStatus()
        {
            var attached = ECGModule.PeripheralsMonitor.Ports.Any(p => p != Properties.Settings.Default.selectedPort);
            return attached ? "Barcode: on" : "Barcode: off";
        }
    }

    /// <summary>
    /// Whether the TYR module is connected (and its version), or demo mode runs.
    /// </summary>
    public class TYRModuleControl : StatusControl
    {
        public TYRModuleControl() : base(2)
        {
        }

        protected override string ReadStatus()
        {
            if (Properties.Settings.Default.displayDemo)
            {
                return "Module: demo";
            }
            return Properties.Settings.Default.selectedPort.Length > 0 ? $"Module: {ECGModule.GetP1Version()}" : "Module: off";
        }
    }

    /// <summary>
    /// Whether the chosen file server can be reached.
    /// </summary>
    public class NetworkStatusControl : StatusControl
    {
        public NetworkStatusControl() : base(10)
        {
        }

        protected override string ReadStatus()
        {
            var settings = Properties.Settings.Default;
            bool? reached = settings.fileServer switch
            {
                (int)ServerEnum.PACS => int.TryParse(settings.pacsStorePort, out var port) && Utils.CheckServerConnection(settings.pacsStoreIP, port, 1000),
                (int)ServerEnum.GDT => ECGModule.GDTSession.IsWorking,
                (int)ServerEnum.WebServer => Utils.SimplePing(settings.webServerURL),
                (int)ServerEnum.EMRHIS => Directory.Exists(settings.emrIP + settings.emrSharedFolder),
                _ => null,
            };
            return reached == null ? "Server: none" : reached.Value ? "Server: on" : "Server: off";
        }
    }
}
