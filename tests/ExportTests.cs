/*
 * Checks two export paths on a resting study built by StudyFileWriter. The first is the OBF text
 * writer, with and without its optional rhythm and interpretation output; the second is the SMB
 * container's copy and the status it returns. Each temporary path is made unique with a GUID.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using CommonLibs;
using ECG.FileFormat;
using Xunit;

namespace Tests
{
    public class ExportTests
    {
        private static string Temp(string name) => Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + name);

        private static RestingFile Resting()
        {
            var file = new RestingFile();
            file.ReadStream(new MemoryStream(StudyFileWriter.Resting()));
            return file;
        }

        [Fact]
        public void OBFCarriesTheRestingStudy()
        {
            var obf = Temp(".obf");
            // With all three flags set, the three diagnosis codes in the file yield two upper-case
            // STATEMENT lines, and the name is written as last name, a caret, then first name.
            new OBFWriter { IsRhythmParameter = true, IsInterpretation = true, IsCapsLock = true, TargetPath = obf }.WriteFrom(Resting());
            var lines = File.ReadAllLines(obf);
            Assert.Contains("PATIENT_NAME=Lee^Ann", lines);
            Assert.Contains("SEX=F", lines);
            Assert.Contains("RHYTHM=72,160,90,380,410,60,45,30", lines);
            Assert.Equal(new[] { "STATEMENT=NORMAL SINUS RHYTHM", "STATEMENT=LEFT VENTRICULAR HYPERTROPHY" }, lines.Where(l => l.StartsWith("STATEMENT=")));
            var leads = lines.Where(l => l.StartsWith("LEAD=")).ToArray();
            Assert.Equal(12, leads.Length);
            // Lead index 2 is III, and its samples follow the writer's pattern of 200 + i % 100.
            Assert.StartsWith("LEAD=III:200,201,", leads[2]);

            var plain = Temp(".obf");
            new OBFWriter { TargetPath = plain }.WriteFrom(Resting());
            // Without the flags, neither RHYTHM nor STATEMENT lines are written.
            Assert.DoesNotContain(File.ReadAllLines(plain), l => l.StartsWith("RHYTHM=") || l.StartsWith("STATEMENT="));
        }

        [Fact]
        public void SmbFileContainerCopiesIntoTheShareAndAnswersCancellation()
        {
            var share = Temp("");
            Directory.CreateDirectory(share);
            var file = Temp(".pdf");
            File.WriteAllText(file, "report");
            var container = new SmbFileContainer(share, "user", "pw");
            // A token that is already cancelled gives SendAborted and copies nothing. A share that
            // doesn't exist gives SendFail.
            Assert.Equal(StudyStatusEnum.SendAborted, container.CopyFile(file, new CancellationToken(true)));
            Assert.Empty(Directory.GetFiles(share));
            Assert.Equal(StudyStatusEnum.Sent, container.CopyFile(file, CancellationToken.None));
            Assert.Equal("report", File.ReadAllText(Path.Combine(share, Path.GetFileName(file))));
            Assert.Equal(StudyStatusEnum.SendFail, new SmbFileContainer(share + "-missing", "user", "pw").CopyFile(file, CancellationToken.None));
        }
    }
}
