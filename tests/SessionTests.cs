/*
 * Drives the GDT session in temporary folders. It builds records with GdtRecordWriter and sends
 * one with an annex. It reads request files into the worklist both on demand and by polling, and
 * checks the open, closed and cancelled states. It also covers the OCX worklist receiver and an
 * AES256 round trip. Every test reuses ECGModule.GDTSession, so OpenSession sets each of its
 * fields before every Open.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using CommonLibs;
using Database;
using ECG;
using ECG.FileFormat;
using GDT;
using Xunit;
using Settings = ECG.Properties.Settings;

namespace Tests
{
    [Collection("Settings")]
    public class SessionTests
    {
        private static string NewFolder()
        {
            var dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        private static GdtSession OpenSession(string folder, bool autoMode = false)
        {
            // The session is the module's single instance. Setting every field here keeps values
            // from an earlier test from carrying over, and Open is awaited before the session is
            // used.
            var session = ECGModule.GDTSession;
            session.AutoMode = autoMode;
            session.RemoteId = "EMR1";
            session.DeviceId = "ECG1";
            session.SharedFolder = folder;
            session.DateFormat = DateFormatEnum.dmy;
            session.CycleTime = 100;
            session.Open("user", "pw").Wait();
            return session;
        }

        [Fact]
        public void A6310RecordIsSentIntoTheFolderAndReadsBack()
        {
            // With file name type 0, the sent file is named remote ID, then device ID, then .001,
            // as read back below.
            Settings.Default.gdtFileNameType = 0;
            var folder = NewFolder();
            var annex = Path.Combine(Path.GetTempPath(), "study-" + Guid.NewGuid().ToString("N") + ".pdf");
            File.WriteAllText(annex, "report");
            var record = new GdtRecordWriter();
            record.SetRecordType(GDT_RECORD_ID.GDT_RECORD_ID_6310);
            record.SetRecordHeader("EMR1", "ECG1");
            record.SetPatient("P7", "Jürgen", "Roe", new DateTime(1970, 2, 3), DATE_FORMAT.DDMMYYYY, (int)GenderEnum.Man);
            record.FileNumber = 42;
            record.AddAnnexFile(Path.GetFileName(annex), Path.GetExtension(annex));

            var session = OpenSession(folder);
            // Sending also copies the annex into the shared folder beside the record.
            Assert.Equal(StudyStatusEnum.Sent, session.SendRecord(record, CancellationToken.None));
            session.Close();

            Assert.True(File.Exists(Path.Combine(folder, Path.GetFileName(annex))));
            var bytes = File.ReadAllBytes(Path.Combine(folder, "EMR1ECG1.001"));
            var text = GdtRecordWriter.Latin1.GetString(bytes);
            Assert.EndsWith("\r\n", text);
            var lines = text.Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
            // Each line's first three digits give its length in Latin-1 bytes plus the two CRLF
            // bytes: 01380006310 is 11 bytes, so it reads 013. Counting in Latin-1 keeps the ü in
            // the first name at one byte.
            Assert.All(lines, l => Assert.Equal(int.Parse(l.Substring(0, 3)), GdtRecordWriter.Latin1.GetByteCount(l) + 2));
            Assert.Equal("01380006310", lines[0]);
            // GdtSession.Read parses the bytes back into a field map, and one field must equal the
            // byte count of the whole record.
            var fields = GdtSession.Read(bytes);
            Assert.Equal(bytes.Length, int.Parse(fields["8100"]));
            Assert.Equal("EMR1", fields["8315"]);
            Assert.Equal("ECG1", fields["8316"]);
            Assert.Equal("Jürgen", fields["3102"]);
            // The birth date comes back as day, month, year per DDMMYYYY. Gender Man becomes 1,
            // file number 42 is kept, and the .pdf extension becomes PDF without the dot.
            Assert.Equal("03021970", fields["3103"]);
            Assert.Equal("1", fields["3110"]);
            Assert.Equal("42", fields["6302"]);
            Assert.Equal("PDF", fields["6303"]);
            Assert.Equal(Path.GetFileName(annex), fields["6305"]);
        }

        [Fact]
        public void RecordRulesDatesAndFileNumber()
        {
            var record = new GdtRecordWriter();
            // MMDDYYYY gives month, day, year. GenderEnum.None writes no gender field, and with no
            // FileNumber set no file-number field appears.
            record.SetPatient("P1", "A", "B", new DateTime(2001, 12, 31), DATE_FORMAT.MMDDYYYY, (int)GenderEnum.None);
            record.AddAnnexFile("a.xml", ".xml");
            var fields = GdtSession.Read(GdtRecordWriter.Latin1.GetBytes(record.ToString()));
            Assert.Equal("12312001", fields["3103"]);
            Assert.False(fields.ContainsKey("3110"));
            Assert.False(fields.ContainsKey("6302"));

            record = new GdtRecordWriter();
            // A default DateTime writes no birth-date field, and Woman becomes 2.
            record.SetPatient("P1", "A", "B", default, DATE_FORMAT.YYYYMMDD, (int)GenderEnum.Woman);
            fields = GdtSession.Read(GdtRecordWriter.Latin1.GetBytes(record.ToString()));
            Assert.False(fields.ContainsKey("3103"));
            Assert.Equal("2", fields["3110"]);
        }

        [Fact]
        public void RequestRecordsBecomeWorklistOrders()
        {
            // Type 1 makes the session read requests named device ID, then remote ID, then .GDT.
            // The request's header is therefore the mirror of the one the session sends.
            Settings.Default.gdtFileNameType = 1;
            var folder = NewFolder();
            var request = new GdtRecordWriter();
            request.SetRecordHeader("ECG1", "EMR1");
            // born in a leap year on today's month and day: a birthday today
            var birthday = new DateTime(1988, DateTime.Today.Month, DateTime.Today.Day);
            request.SetPatient("GDT-REQ", "Eva", "Berg", birthday, DATE_FORMAT.DDMMYYYY, (int)GenderEnum.Woman);
            File.WriteAllBytes(Path.Combine(folder, "ECG1EMR1.GDT"), GdtRecordWriter.Latin1.GetBytes(request.ToString()));

            var session = OpenSession(folder);
            // The first GetRecord reads and removes the request; the second finds nothing.
            Assert.True(session.GetRecord().Result);
            Assert.False(session.GetRecord().Result);
            session.Close();
            var row = SecureSQLite3Interface.GetInstance().ReadWorklistRecord("PatientId='GDT-REQ'", 0, 10).Tables[0].Rows[0];
            Assert.Equal("Berg", row["LastName"]);
            Assert.Equal(birthday, row["Birthday"]);
            // Because the birthday falls on today, the stored age is exactly the difference in
            // years.
            Assert.Equal(DateTime.Today.Year - 1988, row["Age"]);
            Assert.Equal((int)GenderEnum.Woman, row["Gender"]);

            // in AutoMode the session polls the folder by itself
            File.WriteAllBytes(Path.Combine(folder, "ECG1EMR1.GDT"), GdtRecordWriter.Latin1.GetBytes(request.ToString().Replace("GDT-REQ", "GDT-AUT")));
            session = OpenSession(folder, autoMode: true);
            // Waits up to five seconds for the polling session to take the file before the rows
            // are counted.
            for (var i = 0; i < 50 && File.Exists(Path.Combine(folder, "ECG1EMR1.GDT")); i++)
                Thread.Sleep(100);
            session.Close();
            Assert.Equal(1, SecureSQLite3Interface.GetInstance().ReadRecordCountFrom("WorklistTable", "WHERE PatientId='GDT-AUT'"));
            Settings.Default.gdtFileNameType = 0;
        }

        [Fact]
        public void SessionStateAndCancelledSend()
        {
            var session = ECGModule.GDTSession;
            session.Close();
            Assert.False(session.IsWorking);
            // A closed session fails a send outright.
            Assert.Equal(StudyStatusEnum.SendFail, session.SendRecord(new GdtRecordWriter(), CancellationToken.None));
            session = OpenSession(NewFolder());
            Assert.True(session.IsWorking);
            var record = new GdtRecordWriter();
            record.AddAnnexFile("missing.pdf", ".pdf");
            // A token cancelled beforehand aborts the send before the missing annex matters. With
            // no cancellation, the missing annex makes the send fail.
            Assert.Equal(StudyStatusEnum.SendAborted, session.SendRecord(record, new CancellationToken(true)));
            Assert.Equal(StudyStatusEnum.SendFail, session.SendRecord(record, CancellationToken.None));
            session.Close();
            Assert.False(session.IsWorking);
            // Opening against a folder that doesn't exist leaves the session not working.
            session.SharedFolder = "/no/such/folder";
            session.Open("", "").Wait();
            Assert.False(session.IsWorking);
        }

        [Fact]
        public void WorklistReceiverStoresWhatItIsHanded()
        {
            BMSOCX.WorklistControl control = null;
            // Connected hands over the control when OCXWorklistSessionOpen connects with these
            // settings, and Deliver then plays an incoming order.
            BMSOCX.WorklistControl.Connected += c => control = c;
            Settings.Default.fileServer = (int)ServerEnum.EMRHIS;
            Settings.Default.bwcUse = true;
            Settings.Default.bwcIP = "127.0.0.1";
            ECGModule.OCXWorklistSessionOpen();
            control.Deliver(new BMSOCX.WorklistOrderEventArgs { PatientId = "OCX-1", LastName = "Kim", Sex = 'F', ScheduleTime = new DateTime(2024, 5, 5), AccessNumber = "77" });
            ECGModule.OCXWorklistSessionClose();
            Settings.Default.fileServer = 0;
            Settings.Default.bwcUse = false;
            var row = SecureSQLite3Interface.GetInstance().ReadWorklistRecord("PatientId='OCX-1'", 0, 10).Tables[0].Rows[0];
            Assert.Equal("77", row["AccessNum"]);
            // Sex 'F' is stored as GenderEnum.Woman. The settings were reset before these reads.
            Assert.Equal((int)GenderEnum.Woman, row["Gender"]);
        }

        [Fact]
        public void Aes256RoundTrip()
        {
            var cipher = AES256.Instance.EncryptText("s3cret ü");
            Assert.NotEqual("s3cret ü", cipher);
            // Encrypting the same text twice gives different output, yet it still decrypts. Null
            // and text that isn't base64 both decrypt to an empty string.
            Assert.NotEqual(cipher, AES256.Instance.EncryptText("s3cret ü"));
            Assert.Equal("s3cret ü", AES256.Instance.DecryptText(cipher));
            Assert.Equal("", AES256.Instance.DecryptText(null));
            Assert.Equal("", AES256.Instance.DecryptText("not base64!"));
        }
    }
}
