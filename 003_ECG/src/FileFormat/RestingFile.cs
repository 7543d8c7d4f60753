using System.IO;
using CommonLibs;

namespace ECG.FileFormat
{
    /// <summary>
    /// A 10-second resting ECG (12 leads, 7 for a pet). Its section (see FileCommons) holds the
    /// morphology (int32 count, 12 for every study, a pet's too, then one int32 per position of
    /// the 12-lead order I..V6, for M_Start, M_End, M_Pon, M_Poff, M_QRSon,
    /// M_QRSoff, M_Toff, M_PRint, M_Pamp, M_Pdur, M_Qamp, M_Qdur, M_Ramp, M_Rdur, M_Samp,
    /// M_Sdur, M_QRSdur, M_QRSamp, M_Tamp, M_STamp, M_ST60amp, M_ST80amp, M_QTCint in this
    /// order), the rhythm (int32 HeartRate, R_PRint, R_QRSdur, R_QTint, R_QTCint, R_Paxis, R_QRSaxis,
    /// R_Taxis) and the interpretation statement codes (int32 count, int32 each; each has a
    /// "G&lt;code&gt;" string in the resources).
    /// </summary>
    public class RestingFile : FileCommons
    {
        private MorphologyParameter _morphology;
        private RhythmParameter _rhythm;
        private DiagnosisName _diagnosis;

        /// <summary>
        /// The samples, one lead after the other.
        /// </summary>
        public int[] Wave => Samples;

        protected override void ReadBody(BinaryReader reader, BinaryReader longterm)
        {
            _morphology = new MorphologyParameter
            {
                M_Start = ReadInts(reader), M_End = ReadInts(reader),
                M_Pon = ReadInts(reader), M_Poff = ReadInts(reader), M_QRSon = ReadInts(reader), M_QRSoff = ReadInts(reader), M_Toff = ReadInts(reader),
                M_PRint = ReadInts(reader), M_Pamp = ReadInts(reader), M_Pdur = ReadInts(reader), M_Qamp = ReadInts(reader), M_Qdur = ReadInts(reader),
                M_Ramp = ReadInts(reader), M_Rdur = ReadInts(reader), M_Samp = ReadInts(reader), M_Sdur = ReadInts(reader), M_QRSdur = ReadInts(reader), M_QRSamp = ReadInts(reader),
                M_Tamp = ReadInts(reader), M_STamp = ReadInts(reader), M_ST60amp = ReadInts(reader), M_ST80amp = ReadInts(reader), M_QTCint = ReadInts(reader),
            };
            _rhythm = new RhythmParameter
            {
                HeartRate = reader.ReadInt32(), R_PRint = reader.ReadInt32(), R_QRSdur = reader.ReadInt32(), R_QTint = reader.ReadInt32(),
                R_QTCint = reader.ReadInt32(), R_Paxis = reader.ReadInt32(), R_QRSaxis = reader.ReadInt32(), R_Taxis = reader.ReadInt32(),
            };
            _diagnosis = new DiagnosisName { NameCode = ReadInts(reader) };
        }

        public MorphologyParameter GetMorphologyParameter() => _morphology;
        public RhythmParameter GetRhythmParameter() => _rhythm;
        public DiagnosisName GetDiagnosisName() => _diagnosis;

        /// <summary>
        /// The pace flags of slice position of duration seconds: position 1 of 5 s is 5-10 s.
        /// </summary>
        public bool[] GetPaceMakers(int paceSampling, double duration, int position)
        {
            return GetPaceMakersFrom(paceSampling, position * duration, duration);
        }
    }

    /// <summary>
    /// Per-lead measurements, 12 values each, in the 12-lead order (a pet's leads take the first 7,
    /// like the leads of Wave). Sample positions: M_Start and M_End
    /// bound the representative beat within the lead; M_Pon..M_Toff are counted from M_Start.
    /// Amplitudes in µV, intervals in ms.
    /// </summary>
    public class MorphologyParameter
    {
        public int[] M_Start, M_End, M_Pon, M_Poff, M_QRSon, M_QRSoff, M_Toff;
        public int[] M_PRint, M_Pamp, M_Pdur, M_Qamp, M_Qdur, M_Ramp, M_Rdur, M_Samp, M_Sdur, M_QRSdur, M_QRSamp, M_Tamp;
        public int[] M_STamp, M_ST60amp, M_ST80amp, M_QTCint;

        public string[] Ch { get; } = { "I", "II", "III", "aVR", "aVL", "aVF", "V1", "V2", "V3", "V4", "V5", "V6" };
        public string[] VetCh { get; } = { "I", "II", "III", "aVR", "aVL", "aVF", "V" };
    }

    public class RhythmParameter
    {
        public int HeartRate, R_PRint, R_QRSdur, R_QTint, R_QTCint, R_Paxis, R_QRSaxis, R_Taxis;
    }

    public class DiagnosisName
    {
        public int[] NameCode;
    }
}
