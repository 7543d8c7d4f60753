/*
 * Reads the bytes StudyFileWriter produces back through RestingFile and LongtermFile, and checks
 * each getter against the writer's known values. In that pattern, lead ch sample i is ch * 100 + i
 * % 100, and there is one pace flag per second. It also checks the in-place doctor comment update
 * and that cut or foreign input throws.
 */
using System;
using System.IO;
using System.Linq;
using CommonLibs;
using ECG.FileFormat;
using Xunit;

namespace Tests
{
    public class StudyFileTests
    {
        private static T Read<T>(byte[] bytes) where T : FileCommons, new()
        {
            var file = new T();
            file.ReadStream(new MemoryStream(bytes));
            return file;
        }

        [Fact]
        public void RestingFileReadsBackEverythingThePagesShow()
        {
            var file = Read<RestingFile>(StudyFileWriter.Resting());
            var study = file.GetStudyInfo();
            Assert.Equal(StudyEnum.ECG, study.Type);
            Assert.Equal(RecordPeriodEnum._10S, study.Period);
            Assert.Equal(new DateTime(2024, 6, 1, 8, 30, 0), study.RecordTime);
            var patient = file.GetPatientInfo();
            Assert.Equal(("P-1", "Ann", "Lee"), (patient.PatientId, patient.FirstName, patient.LastName));
            Assert.Equal(GenderEnum.Woman, patient.Gender);
            Assert.Equal(RaceEnum.Black, patient.Race);
            Assert.Equal((165.5, -1.0), (patient.Height, patient.Weight));
            Assert.True(patient.Pacemaker);
            Assert.Equal("first look", patient.Comment);
            Assert.Equal("Dr. Kim", file.GetHospitalInfo().Doctor);
            Assert.Equal(("TYR", "Maker"), (file.GetDeviceInfo().Model, file.GetDeviceInfo().Company));
            var wave = file.GetWaveData();
            Assert.Equal((10, 500, 12, 25), (wave.Duration, wave.Sampling, wave.Channels, wave.PaceMakerSampling));
            // channel-major: lead 2 starts at sample 10000
            Assert.Equal(12 * 5000, file.Wave.Length);
            // Lead 2 starts at 2 * 5000 with the value 200. Sample 3 of lead 11 is 11 * 100 + 3 =
            // 1103.
            Assert.Equal(200, file.Wave[2 * 5000]);
            Assert.Equal(1103, file.Wave[11 * 5000 + 3]);
            var m = file.GetMorphologyParameter();
            // Morphology array m holds m * 1000 + ch. M_Start is array 0, M_Sdur is array 15, and
            // M_QTCint is array 22, the last of 23.
            Assert.Equal(1, m.M_Start[1]);
            Assert.Equal(15011, m.M_Sdur[11]);
            Assert.Equal(22011, m.M_QTCint[11]);
            var r = file.GetRhythmParameter();
            // These are the first, second and last of the eight rhythm values.
            Assert.Equal((72, 160, 30), (r.HeartRate, r.R_PRint, r.R_Taxis));
            Assert.Equal(new[] { 100, 999, 140 }, file.GetDiagnosisName().NameCode);
            // the second 5-second slice holds the flags of seconds 5..9
            var paces = file.GetPaceMakers(25, 5, 1);
            // Five seconds at 25 flags a second give 125 flags, one of them set per second.
            Assert.Equal(125, paces.Length);
            Assert.Equal(5, paces.Count(p => p));
            Assert.True(paces[0]);

            // the report page reads a resting study through LongtermFile: no events, its filter
            var report = Read<LongtermFile>(StudyFileWriter.Resting());
            Assert.Equal(0, report.GetArrythmiaEvent().Count);
            Assert.False(report.GetSetting().Demo);
            // Ten seconds at 500 samples a second give 5000 filtered samples for lead 0.
            Assert.Equal(5000, report.GetFilteredWaveData(0).Length);
        }

        [Fact]
        public void LongtermFileReadsBackEventsHRVAndWindows()
        {
            var file = Read<LongtermFile>(StudyFileWriter.Longterm());
            Assert.True(file.GetSetting().Demo);
            var filter = file.GetFilter();
            Assert.Equal((DspBaseFilterEnum._05Hz, DspACFilterEnum._50Hz, DspLowPassFilterEnum._40Hz, true), (filter.Base, filter.Ac, filter.Lpf, filter.Muscle));
            Assert.Equal(new[] { 2500, 15000 }, file.GetArrythmiaEvent().Index);
            // Seconds 28 to 38 span samples 14000 to 19000. That catches only the Pause at 15000,
            // reported as 15000 - 14000 = 1000. Seconds 6 to 26 (samples 3000 to 13000) catch
            // neither event.
            var window = file.GetArrythmiaEvent(28, 10);
            Assert.Equal(1, window.Count);
            Assert.Equal(1000, window.Index[0]);   // counted from the window's start
            Assert.Equal((int)ArrythmiaEnum.Pause, window.Code[0]);
            Assert.Equal(0, file.GetArrythmiaEvent(6, 20).Count);
            // The user event at 15500 is 500 into a window that starts at 15000. A window of 0 to
            // 31 seconds ends at 15500 and leaves it out, so the end is exclusive.
            var user = file.GetUserEvent(30, 5);
            Assert.Equal("dizzy", Assert.Single(user.Comment));
            Assert.Equal(500, user.Index[0]);
            Assert.Equal(0, file.GetUserEvent(0, 31).Count);
            var diagnosis = file.GetECGDiagnosis();
            Assert.Equal((64, 3, 2), (diagnosis.HeartRate, diagnosis.VECount, diagnosis.Num));
            // HRV values are the writer's 16 floats i + 0.5: HeartRate is index 0, normHF is index
            // 12 and RMS_SD is index 15.
            var hrv = file.GetHRVParameter();
            Assert.Equal((0.5f, 12.5f, 15.5f), (hrv.HeartRate, hrv.normHF, hrv.RMS_SD));

            Assert.Equal(30000, file.GetFilteredWaveData(3).Length);
            // Sample 1 of lead 3 comes back as the raw value 301.
            Assert.Equal(301, file.GetFilteredWaveData(3)[1]);
            var tail = file.GetFilteredWaveData(1, 29998, 5);
            // From sample 29998, lead 1 gives 198 and 199, then zeros past the end at 30000.
            Assert.Equal(new[] { 198, 199, 0, 0, 0 }, tail);
            // a view left past the end of a shorter study: zeros for every lead, none throws
            Assert.All(Enumerable.Range(0, 12), ch => Assert.Equal(new int[5], file.GetFilteredWaveData(ch, 150000, 5)));
            // Two seconds from 59 give 50 flags. Second 59 starts with a set flag, while flag 25
            // lies in second 60, past the study's end, and is false.
            Assert.Equal(new[] { true, false }, file.GetPaceMakers(25, 59, 2).Take(2));
            Assert.Equal(50, file.GetPaceMakers(25, 59, 2).Length);
            Assert.False(file.GetPaceMakers(25, 59, 2)[25]);
        }

        [Fact]
        public void UpdateDoctorCommentChangesOnlyTheComment()
        {
            var path = Path.GetTempFileName();
            var original = StudyFileWriter.Resting(7);
            File.WriteAllBytes(path, original);
            FileUtils.UpdateDoctorComment(path, "reviewed: normal");
            var file = new RestingFile();
            using (var stream = File.OpenRead(path))
                file.ReadStream(stream);
            Assert.Equal("reviewed: normal", file.GetPatientInfo().Comment);
            Assert.Equal(7, file.GetWaveData().Channels);
            var updated = File.ReadAllBytes(path);
            // The comment's offset is the Int64 at byte 8, and every byte before it must be
            // unchanged by the update.
            var commentAt = BitConverter.ToInt64(original, 8);
            Assert.Equal(original.Take((int)commentAt), updated.Take((int)commentAt));
            // The in-memory update also changes what GetPatientInfo returns.
            file.UpdateDoctorComment("again");
            Assert.Equal("again", file.GetPatientInfo().Comment);
            File.Delete(path);
        }

        [Fact]
        public void TruncatedOrForeignFilesThrow()
        {
            var bytes = StudyFileWriter.Longterm();
            // Half a file ends in the middle of a read. A wrong header or an empty stream gives
            // InvalidDataException instead.
            Assert.Throws<EndOfStreamException>(() => Read<LongtermFile>(bytes.Take(bytes.Length / 2).ToArray()));
            Assert.Throws<InvalidDataException>(() => Read<RestingFile>(new byte[] { 80, 75, 3, 4, 0, 0, 0, 0, 0, 0, 0, 0 }));
            Assert.Throws<InvalidDataException>(() => Read<RestingFile>(new byte[0]));
            // a long-term study has no resting section
            Assert.Throws<EndOfStreamException>(() => Read<RestingFile>(bytes));
        }
    }
}
