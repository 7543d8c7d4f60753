using System;
using System.Linq;
using System.IO;
using CommonLibs;

namespace ECG.FileFormat
{
    /// <summary>
    /// A long-term ECG of 1 to 30 minutes; its samples are the filtered leads. Its section (see
    /// FileCommons) holds: bool demo; the filter (byte base as Utils.GetLegacyValueFrom, int32
    /// AC, int32 low-pass, bool muscle); the arrhythmia events (int32 count, then int32 sample
    /// index and int32 ArrythmiaEnum code each); the user events (int32 count, then int32 sample
    /// index and the comment each); the diagnosis (int32 heart rate, int32 VE count, int32 count
    /// and int32 ArrythmiaEnum code each); the HRV parameters (16 float32: HeartRate, SDNN, TP,
    /// VLF, LF, HF, Level, logTP, logVLF, logLF, logHF, normLF, normHF, ratioLF_HF, RRinterval,
    /// RMS_SD).
    /// </summary>
    public class LongtermFile : FileCommons
    {
        private const int SamplingRate = 500;

        private RecordSetting _setting;
        private RecordFilter _filter;
        private LongtermArrythmiaEvent _arrythmia;
        private LongtermUserEvent _user;
        private ECGDiagnosis _diagnosis;
        private HRVParameter _hrv;

        protected override void ReadBody(BinaryReader resting, BinaryReader reader)
        {
            _setting = new RecordSetting { Demo = reader.ReadBoolean() };
            _filter = new RecordFilter
            {
                Base = BaseFilterFrom(reader.ReadByte()),
                Ac = (DspACFilterEnum)reader.ReadInt32(),
                Lpf = (DspLowPassFilterEnum)reader.ReadInt32(),
                Muscle = reader.ReadBoolean(),
            };
            var count = reader.ReadInt32();
            _arrythmia = new LongtermArrythmiaEvent { Count = count, Index = new int[count], Code = new int[count] };
            for (var i = 0; i < count; i++)
            {
                _arrythmia.Index[i] = reader.ReadInt32();
                _arrythmia.Code[i] = reader.ReadInt32();
            }
            count = reader.ReadInt32();
            _user = new LongtermUserEvent { Count = count, Index = new int[count], Comment = new string[count] };
            for (var i = 0; i < count; i++)
            {
                _user.Index[i] = reader.ReadInt32();
                _user.Comment[i] = reader.ReadString();
            }
            _diagnosis = new ECGDiagnosis { HeartRate = reader.ReadInt32(), VECount = reader.ReadInt32() };
            _diagnosis.NameCode = ReadInts(reader);
            _diagnosis.Num = _diagnosis.NameCode.Length;
            var v = new float[16];
            for (var i = 0; i < v.Length; i++)
            {
                v[i] = reader.ReadSingle();
            }
            _hrv = new HRVParameter
            {
                HeartRate = v[0], SDNN = v[1], TP = v[2], VLF = v[3], LF = v[4], HF = v[5], Level = v[6], logTP = v[7],
                logVLF = v[8], logLF = v[9], logHF = v[10], normLF = v[11], normHF = v[12], ratioLF_HF = v[13], RRinterval = v[14], RMS_SD = v[15],
            };
        }

        private static DspBaseFilterEnum BaseFilterFrom(byte legacy)
        {
            return legacy switch
            {
                2 => DspBaseFilterEnum._05Hz,
                3 => DspBaseFilterEnum._1Hz,
                4 => DspBaseFilterEnum._2Hz,
                _ => DspBaseFilterEnum.Off,
            };
        }

        public RecordSetting GetSetting() => _setting;
        public RecordFilter GetFilter() => _filter;
        public ECGDiagnosis GetECGDiagnosis() => _diagnosis;
        public HRVParameter GetHRVParameter() => _hrv;
        public LongtermArrythmiaEvent GetArrythmiaEvent() => _arrythmia;
        public LongtermUserEvent GetUserEvent() => _user;

        public int[] GetFilteredWaveData(int ch)
        {
            var length = Samples.Length / GetWaveData().Channels;
            return GetFilteredWaveData(ch, 0, length);
        }

        /// <summary>
        /// length samples of lead ch from sample start; past the end of the record they are 0, for
        /// every lead alike.
        /// </summary>
        public int[] GetFilteredWaveData(int ch, int start, int length)
        {
            var data = new int[length];
            var leadLength = Samples.Length / GetWaveData().Channels;
            var count = Math.Max(0, Math.Min(length, leadLength - start));
            if (count > 0)
            {
                Array.Copy(Samples, ch * leadLength + start, data, 0, count);
            }
            return data;
        }

        public bool[] GetPaceMakers(int paceSampling, int startSec, int lengthSec)
        {
            return GetPaceMakersFrom(paceSampling, startSec, lengthSec);
        }

        /// <summary>
        /// The events of the window of seconds from startSec, their Index counted from the
        /// window's start.
        /// </summary>
        public LongtermArrythmiaEvent GetArrythmiaEvent(int startSec, int seconds)
        {
            var found = InWindow(_arrythmia.Index, startSec, seconds);
            return new LongtermArrythmiaEvent { Count = found.Length, Index = Shift(found, _arrythmia.Index, startSec), Code = found.Select(i => _arrythmia.Code[i]).ToArray() };
        }

        public LongtermUserEvent GetUserEvent(int startSec, int seconds)
        {
            var found = InWindow(_user.Index, startSec, seconds);
            return new LongtermUserEvent { Count = found.Length, Index = Shift(found, _user.Index, startSec), Comment = found.Select(i => _user.Comment[i]).ToArray() };
        }

        /// <summary>
        /// Which of the events fall in the window.
        /// </summary>
        private static int[] InWindow(int[] index, int startSec, int seconds)
        {
            return Enumerable.Range(0, index.Length).Where(i => index[i] >= startSec * SamplingRate && index[i] < (startSec + seconds) * SamplingRate).ToArray();
        }

        private static int[] Shift(int[] found, int[] index, int startSec)
        {
            return found.Select(i => index[i] - startSec * SamplingRate).ToArray();
        }
    }

    public class RecordSetting
    {
        public bool Demo;
    }

    public class RecordFilter
    {
        public DspBaseFilterEnum Base;
        public DspACFilterEnum Ac;
        public DspLowPassFilterEnum Lpf;
        public bool Muscle;
    }

    /// <summary>
    /// Index: sample positions at 500 samples/s; Code: ArrythmiaEnum codes.
    /// </summary>
    public class LongtermArrythmiaEvent
    {
        public int Count;
        public int[] Index;
        public int[] Code;
    }

    public class LongtermUserEvent
    {
        public int Count;
        public int[] Index;
        public string[] Comment;
    }

    public class ECGDiagnosis
    {
        public int HeartRate;
        public int VECount;
        public int Num;
        public int[] NameCode;
    }

    public class HRVParameter
    {
        public float HeartRate, SDNN, TP, VLF, LF, HF, Level, logTP, logVLF, logLF, logHF, normLF, normHF, ratioLF_HF, RRinterval, RMS_SD;
    }
}
