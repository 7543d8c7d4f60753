/*
 * Builds the binary study layout in memory with BinaryWriter. The layout is a header, then
 * patient, hospital and device fields, then the wave description and channel-major 16-bit samples.
 * One pace byte per flag follows, then the length-prefixed resting and long-term sections, and
 * last the doctor comment. Resting fills the resting section and writes a long-term section with
 * no events; Longterm leaves the resting section empty and writes two events.
 */
using System;
using System.IO;
using System.Linq;
using CommonLibs;
using Database;

namespace Tests
{
    /// <summary>
    /// Writes study files in the layout FileCommons, RestingFile and LongtermFile read, for tests.
    /// Lead ch's sample i is ch * 100 + i % 100; pace flags are set every 25th flag (once a
    /// second at the start of the second).
    /// </summary>
    public static class StudyFileWriter
    {
        public static byte[] Resting(int channels = 12)
        {
            // The resting section holds 23 morphology arrays of 12 values, then eight rhythm
            // values, then three diagnosis codes.
            return Write(StudyEnum.ECG, RecordPeriodEnum._10S, 10, channels, LongtermSection(false, 0), w =>
            {
                foreach (var m in Enumerable.Range(0, 23))
                    Ints(w, Enumerable.Range(0, 12).Select(ch => m * 1000 + ch).ToArray());
                foreach (var v in new[] { 72, 160, 90, 380, 410, 60, 45, 30 })
                    w.Write(v);
                Ints(w, new[] { 100, 999, 140 });
            });
        }

        public static byte[] Longterm()
        {
            return Write(StudyEnum.LongtermECG, RecordPeriodEnum._1M, 60, 12, LongtermSection(true, 2), w => { });
        }

        /// <summary>
        /// events sets the counts. With 0 it writes zero events, zero user events and an empty code
        /// array. With 2 it writes a PVC and a Pause, one user event, and both codes.
        /// </summary>
        private static Action<BinaryWriter> LongtermSection(bool demo, int events)
        {
            return w =>
            {
                w.Write(demo);
                w.Write(Utils.GetLegacyValueFrom(DspBaseFilterEnum._05Hz));
                w.Write((int)DspACFilterEnum._50Hz);
                w.Write((int)DspLowPassFilterEnum._40Hz);
                w.Write(true);
                w.Write(events);
                if (events > 0)
                {
                    w.Write(500 * 5); w.Write((int)ArrythmiaEnum.PVC);
                    w.Write(500 * 30); w.Write((int)ArrythmiaEnum.Pause);
                }
                w.Write(events / 2);
                if (events > 0)
                {
                    w.Write(500 * 31); w.Write("dizzy");
                }
                w.Write(64); w.Write(3);
                Ints(w, new[] { (int)ArrythmiaEnum.PVC, (int)ArrythmiaEnum.Pause }.Take(events).ToArray());
                for (var i = 0; i < 16; i++)
                    w.Write(i + 0.5f);
            };
        }

        /// <summary>
        /// Writes the count first, then each int; every list in the sections uses this shape.
        /// </summary>
        private static void Ints(BinaryWriter w, int[] values)
        {
            w.Write(values.Length);
            foreach (var v in values)
                w.Write(v);
        }

        private static void Section(BinaryWriter w, Action<BinaryWriter> write)
        {
            var section = new MemoryStream();
            write(new BinaryWriter(section));
            // Prefixes the block with its byte length; an empty action writes a length of 0.
            w.Write((int)section.Length);
            w.Write(section.ToArray());
        }

        private static byte[] Write(StudyEnum type, RecordPeriodEnum period, int seconds, int channels, Action<BinaryWriter> longterm, Action<BinaryWriter> resting)
        {
            var stream = new MemoryStream();
            var w = new BinaryWriter(stream);
            // Magic bytes and format version 1 come first, then an Int64 placeholder at offset 8
            // that later holds the comment's position.
            w.Write(new[] { (byte)'E', (byte)'K', (byte)'G', (byte)'X' });
            w.Write(1);
            w.Write(0L);
            w.Write((int)type); w.Write((int)period); w.Write(new DateTime(2024, 6, 1, 8, 30, 0).ToBinary());
            w.Write("ACC-1"); w.Write("1.2.3"); w.Write("Rest ECG"); w.Write("Dr. Who");
            w.Write("P-1"); w.Write("Ann"); w.Write("Lee"); w.Write(new DateTime(1970, 1, 2).ToBinary());
            w.Write(54); w.Write((int)AgeEnum.Years); w.Write((int)GenderEnum.Woman); w.Write(Utils.GetLegacyValueFrom(RaceEnum.Black));
            // This comment string in the patient fields is not the one GetPatientInfo reports;
            // that one is the comment written last.
            w.Write(165.5); w.Write(-1.0); w.Write(true); w.Write("R12"); w.Write("ACC-1"); w.Write("chest pain");
            w.Write("General Hospital"); w.Write("Dr. Kim");
            w.Write("TYR"); w.Write("Maker");
            w.Write(seconds); w.Write(500); w.Write(channels); w.Write(25);
            for (var ch = 0; ch < channels; ch++)
                for (var i = 0; i < seconds * 500; i++)
                    w.Write((short)(ch * 100 + i % 100));
            for (var i = 0; i < seconds * 25; i++)
                w.Write((byte)(i % 25 == 0 ? 1 : 0));
            Section(w, resting);
            Section(w, longterm);
            // The comment goes last, so the bytes before its offset stay fixed when the comment
            // changes. Seeking back to 8 fills the placeholder, and ToArray returns the whole
            // stream whatever the current position.
            var commentAt = stream.Position;
            w.Write("first look");
            stream.Position = 8;
            w.Write(commentAt);
            return stream.ToArray();
        }
    }
}
