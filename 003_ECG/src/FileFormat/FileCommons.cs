using System;
using System.IO;
using System.Text;
using CommonLibs;
using Database;

namespace ECG.FileFormat
{
    /// <summary>
    /// A study file (.ekgx), little-endian, strings as BinaryWriter writes them (length-prefixed
    /// UTF-8):
    ///   header   "EKGX", int32 version (1), int64 offset of the comment (the last field)
    ///   study    int32 type (StudyEnum), int32 period (RecordPeriodEnum), int64 record time
    ///            (DateTime.ToBinary), access no., study UID, description, physician
    ///   patient  id, first name, last name, int64 birthday, int32 age, int32 age unit,
    ///            int32 gender, byte race (Utils.GetLegacyValueFrom), double height, double weight
    ///            (negative: unknown), bool pacemaker, room, access no., description
    ///   hospital hospital, doctor; device: model, company
    ///   wave     int32 duration (s), sampling (samples/s), channels, pace-flag sampling (flags/s);
    ///            the samples as int16 (1 count = 1 µV, 8192 a gap), one channel after the other
    ///            (12 leads I..V6, 7 for a pet I..aVF, V); then one byte per pace flag (one flag per
    ///            20 samples at 500 samples/s)
    ///   resting  int32 length, then the section RestingFile reads (see there); empty in a
    ///            long-term file
    ///   longterm int32 length, then the section LongtermFile reads (see there); a resting file
    ///            holds its filter, demo flag and heart rate there too, so a report can be drawn
    ///            from either
    ///   comment  the doctor's comment, rewritten in place by UpdateDoctorComment
    /// </summary>
    public abstract class FileCommons
    {
        public const int Version = 1;

        private Study _study;
        private PatientInfo _patient;
        private HospitalInfo _hospital;
        private DeviceInfo _device;
        private WaveData _waveData;
        private bool[] _paceMakers;

        protected int[] Samples { get; private set; }

        /// <summary>
        /// Reads the whole file; a file that is not a study file or is cut short throws.
        /// </summary>
        public void ReadStream(Stream stream)
        {
            using var reader = new BinaryReader(stream, Encoding.UTF8, true);
            ReadHeader(reader);
            _study = new Study
            {
                Type = (StudyEnum)reader.ReadInt32(),
                Period = (RecordPeriodEnum)reader.ReadInt32(),
                RecordTime = DateTime.FromBinary(reader.ReadInt64()),
                AccessNum = reader.ReadString(),
                StudyUId = reader.ReadString(),
                StudyDescription = reader.ReadString(),
                Physician = reader.ReadString(),
            };
            _patient = new PatientInfo
            {
                PatientId = reader.ReadString(),
                FirstName = reader.ReadString(),
                LastName = reader.ReadString(),
                Birthday = DateTime.FromBinary(reader.ReadInt64()),
                Age = reader.ReadInt32(),
                AgeUnit = (AgeEnum)reader.ReadInt32(),
                Gender = (GenderEnum)reader.ReadInt32(),
                Race = RaceFrom(reader.ReadByte()),
                Height = reader.ReadDouble(),
                Weight = reader.ReadDouble(),
                Pacemaker = reader.ReadBoolean(),
                RoomNum = reader.ReadString(),
                AccessNum = reader.ReadString(),
                Description = reader.ReadString(),
            };
            _hospital = new HospitalInfo { Hospital = reader.ReadString(), Doctor = reader.ReadString() };
            _device = new DeviceInfo { Model = reader.ReadString(), Company = reader.ReadString() };
            _waveData = new WaveData { Duration = reader.ReadInt32(), Sampling = reader.ReadInt32(), Channels = reader.ReadInt32(), PaceMakerSampling = reader.ReadInt32() };
            Samples = new int[_waveData.Duration * _waveData.Sampling * _waveData.Channels];
            var bytes = ReadExactly(reader, Samples.Length * 2);
            for (var i = 0; i < Samples.Length; i++)
            {
                Samples[i] = BitConverter.ToInt16(bytes, i * 2);
            }
            _paceMakers = Array.ConvertAll(ReadExactly(reader, _waveData.Duration * _waveData.PaceMakerSampling), b => b != 0);
            using var resting = new BinaryReader(new MemoryStream(ReadExactly(reader, reader.ReadInt32())));
            using var longterm = new BinaryReader(new MemoryStream(ReadExactly(reader, reader.ReadInt32())));
            ReadBody(resting, longterm);
            _patient.Comment = reader.ReadString();
        }

        /// <summary>
        /// Reads this kind of study's own section; a section cut short throws.
        /// </summary>
        protected abstract void ReadBody(BinaryReader resting, BinaryReader longterm);

        /// <summary>
        /// Checks the header and returns the offset of the comment.
        /// </summary>
        internal static long ReadHeader(BinaryReader reader)
        {
            var magic = reader.ReadBytes(4);
            if (magic.Length != 4 || Encoding.ASCII.GetString(magic) != "EKGX" || reader.ReadInt32() != Version)
            {
                throw new InvalidDataException("not a study file");
            }
            return reader.ReadInt64();
        }

        protected static byte[] ReadExactly(BinaryReader reader, int count)
        {
            var bytes = reader.ReadBytes(count);
            if (bytes.Length != count)
            {
                throw new EndOfStreamException();
            }
            return bytes;
        }

        protected static int[] ReadInts(BinaryReader reader)
        {
            var values = new int[reader.ReadInt32()];
            for (var i = 0; i < values.Length; i++)
            {
                values[i] = reader.ReadInt32();
            }
            return values;
        }

        private static RaceEnum RaceFrom(byte legacy)
        {
            return legacy switch
            {
                0 => RaceEnum.White,
                2 => RaceEnum.Black,
                _ => RaceEnum.Asian,
            };
        }

        public Study GetStudyInfo() => _study;
        public PatientInfo GetPatientInfo() => _patient;
        public HospitalInfo GetHospitalInfo() => _hospital;
        public DeviceInfo GetDeviceInfo() => _device;
        public WaveData GetWaveData() => _waveData;

        /// <summary>
        /// The pace flags of the window of lengthSec seconds from startSec (paceSampling flags a
        /// second); past the end of the record they are false.
        /// </summary>
        protected bool[] GetPaceMakersFrom(int paceSampling, double startSec, double lengthSec)
        {
            var flags = new bool[(int)(lengthSec * paceSampling)];
            var start = (int)(startSec * paceSampling);
            for (var i = 0; i < flags.Length && start + i < _paceMakers.Length; i++)
            {
                flags[i] = start + i >= 0 && _paceMakers[start + i];
            }
            return flags;
        }

        /// <summary>
        /// Changes the comment of what was read; FileUtils.UpdateDoctorComment rewrites the file.
        /// </summary>
        public void UpdateDoctorComment(string comment)
        {
            _patient.Comment = comment;
        }
    }

    public class HospitalInfo
    {
        public string Hospital { get; set; }
        public string Doctor { get; set; }
    }

    public class DeviceInfo
    {
        public string Model { get; set; }
        public string Company { get; set; }
    }

    public class WaveData
    {
        public int Duration { get; set; }
        public int Sampling { get; set; }
        public int Channels { get; set; }
        public int PaceMakerSampling { get; set; }
    }

    public static class FileUtils
    {
        /// <summary>
        /// Replaces the comment, the last field of a study file, in place.
        /// </summary>
        public static void UpdateDoctorComment(string filePath, string comment)
        {
            using var stream = new FileStream(filePath, FileMode.Open, FileAccess.ReadWrite);
            using var reader = new BinaryReader(stream, Encoding.UTF8, true);
            using var writer = new BinaryWriter(stream, Encoding.UTF8, true);
            var offset = FileCommons.ReadHeader(reader);
            stream.SetLength(offset);
            stream.Position = offset;
            writer.Write(comment ?? "");
        }
    }
}
