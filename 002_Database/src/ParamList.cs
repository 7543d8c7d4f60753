using System.Collections.ObjectModel;

namespace Database
{
    /// <summary>
    /// One lead's row of the measurement table; the grid makes a column of each property, in
    /// this order.
    /// </summary>
    public class MorphologyParamItem
    {
        public string Ch { get; set; }
        public int PRint { get; set; }
        public int Pamp { get; set; }
        public int Pdur { get; set; }
        public int Qamp { get; set; }
        public int Qdur { get; set; }
        public int Ramp { get; set; }
        public int Rdur { get; set; }
        public int Samp { get; set; }
        public int Sdur { get; set; }
        public int QRSdur { get; set; }
        public int QRSamp { get; set; }
        public int Tamp { get; set; }
        public int STamp { get; set; }
        public int ST60amp { get; set; }
        public int ST80amp { get; set; }
        public int QTCint { get; set; }
    }

    public class MorphologyParamCollection : ObservableCollection<MorphologyParamItem>
    {
    }

    /// <summary>
    /// The single row of the HRV table; the grid makes a column of each property, in this order.
    /// </summary>
    public class HRVParamItem
    {
        public double HeartRate { get; set; }
        public double SDNN { get; set; }
        public double TP { get; set; }
        public double VLF { get; set; }
        public double LF { get; set; }
        public double HF { get; set; }
        public double Level { get; set; }
        public double LogTP { get; set; }
        public double LogVLF { get; set; }
        public double LogLF { get; set; }
        public double LogHF { get; set; }
        public double NormLF { get; set; }
        public double NormHF { get; set; }
        public double RatioLFHF { get; set; }
        public double RRInterval { get; set; }
        public double RMSSD { get; set; }
    }

    public class HRVParamCollection : ObservableCollection<HRVParamItem>
    {
    }
}
