using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Xml;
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

        private static string DcmDump(string file)
        {
            var process = Process.Start(new ProcessStartInfo("dcmdump", $"-q \"{file}\"") { UseShellExecute = false, RedirectStandardOutput = true });
            var text = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            Assert.Equal(0, process.ExitCode);
            return text;
        }

        private static tDICOMHeaderInfo Header() => new tDICOMHeaderInfo
        {
            recordDate = "20240601", recordTime = "083000", modality = "ECG", patientID = "P-1", patientName = "Lee^Ann",
            patientSex = 'F', manufacturer = "Maker", charSet = "ISO_IR 192",
        };

        [Fact]
        public void OBFCarriesTheRestingStudyIntoMFERAndXML()
        {
            var obf = Temp(".obf");
            new OBFWriter { IsRhythmParameter = true, IsInterpretation = true, IsCapsLock = true, TargetPath = obf }.WriteFrom(Resting());
            var lines = File.ReadAllLines(obf);
            Assert.Contains("PATIENT_NAME=Lee^Ann", lines);
            Assert.Contains("SEX=F", lines);
            Assert.Contains("RHYTHM=72,160,90,380,410,60,45,30", lines);
            Assert.Equal(new[] { "STATEMENT=NORMAL SINUS RHYTHM", "STATEMENT=LEFT VENTRICULAR HYPERTROPHY" }, lines.Where(l => l.StartsWith("STATEMENT=")));
            var leads = lines.Where(l => l.StartsWith("LEAD=")).ToArray();
            Assert.Equal(12, leads.Length);
            Assert.StartsWith("LEAD=III:200,201,", leads[2]);

            var plain = Temp(".obf");
            new OBFWriter { TargetPath = plain }.WriteFrom(Resting());
            Assert.DoesNotContain(File.ReadAllLines(plain), l => l.StartsWith("RHYTHM=") || l.StartsWith("STATEMENT="));

            var xml = Temp(".xml");
            NativeExport.ConvertOBFToXML(xml, obf, "TYR-1", "Maker & Co");
            var doc = new XmlDocument();
            doc.Load(xml);
            Assert.Equal("Maker & Co", doc.DocumentElement.GetAttribute("company"));
            Assert.Equal("P-1", ((XmlElement)doc.SelectSingleNode("/ECG/Patient")).GetAttribute("id"));
            Assert.Equal("72", ((XmlElement)doc.SelectSingleNode("/ECG/Rhythm")).GetAttribute("HR"));
            Assert.Equal(2, doc.SelectNodes("/ECG/Interpretation/Statement").Count);
            var lead = doc.SelectNodes("/ECG/Waveform/Lead")[11];
            Assert.Equal("V6", ((XmlElement)lead).GetAttribute("name"));
            Assert.Equal(5000, lead.InnerText.Split(' ').Length);

            var mfer = Temp(".mfer");
            NativeExport.ConvertOBFToMFER(mfer, obf, "TYR-1", "Maker");
            var bytes = File.ReadAllBytes(mfer);
            Assert.Equal(0x40, bytes[0]);                       // preamble first
            Assert.Equal(new byte[] { 0x80, 0 }, bytes.Skip(bytes.Length - 2));  // end mark last
            var data = Enumerable.Range(0, bytes.Length - 6).First(i => bytes[i] == 0x1E && bytes[i + 1] == 0x84);
            var length = (bytes[data + 2] << 24) | (bytes[data + 3] << 16) | (bytes[data + 4] << 8) | bytes[data + 5];
            Assert.Equal(12 * 5000 * 2, length);
            Assert.Equal(1103, BitConverter.ToInt16(bytes, data + 6 + (11 * 5000 + 3) * 2));
        }

        [Fact]
        public void DicomFilesFromPdfImagesAndWaveform()
        {
            var info = Header();
            var pdf = Temp(".pdf");
            File.WriteAllText(pdf, "%PDF-1.4\n1 0 obj<</Type/Catalog/Pages 2 0 R>>endobj\n2 0 obj<</Type/Pages/Kids[]/Count 0>>endobj\ntrailer<</Root 1 0 R>>\n%%EOF\n");
            var fromPdf = Temp(".dcm");
            NativeExport.ConvertPDFToDICOM(fromPdf, pdf, ref info);
            var dump = DcmDump(fromPdf);
            Assert.Contains("EncapsulatedPDFStorage", dump);
            Assert.Contains("[Lee^Ann]", dump);

            var pages = new[] { Temp(".jpg"), Temp(".jpg") };
            foreach (var page in pages)
            {
                using var bitmap = new System.Drawing.Bitmap(40, 30);
                bitmap.Save(page, System.Drawing.Imaging.ImageFormat.Jpeg);
            }
            var fromJpeg = Temp(".dcm");
            NativeExport.NewIMGList();
            foreach (var page in pages)
                NativeExport.AddIMGList(page);
            NativeExport.SaveJPG2DCM(fromJpeg, ref info);
            NativeExport.DeleteIMGList();
            dump = DcmDump(fromJpeg);
            Assert.Contains("NumberOfFrames", dump);
            Assert.Contains("IS [2]", dump);
            Assert.Contains("[P-1]", dump);

            var bmp = Temp(".bmp");
            using (var bitmap = new System.Drawing.Bitmap(40, 60))
                bitmap.Save(bmp, System.Drawing.Imaging.ImageFormat.Bmp);
            var fromBmp = Temp(".dcm");
            NativeExport.SaveBMP2DCM(fromBmp, bmp, 60, 2, ref info);
            Assert.Contains("(0028,0010) US 60", DcmDump(fromBmp));

            var resting = Resting();
            var raw = new tECGRawData { originality = "ORIGIN", channelNo = 12, samplesNo = 5000, sampleFrequency = "500", bitsAllocated = 16, sampleInterpretation = "SS", waveformDataLen = 60000 };
            var samples = new short[60000];
            for (var i = 0; i < 5000; i++)
                for (var ch = 0; ch < 12; ch++)
                    samples[i * 12 + ch] = (short)resting.Wave[ch * 5000 + i];
            var wave = Temp(".dcm");
            NativeExport.ConvertRAWToDICOM(wave, ref raw, samples, ref info);
            dump = DcmDump(wave);
            Assert.Contains("TwelveLeadECGWaveformStorage", dump);
            Assert.Contains("(003a,0005) US 12", dump);
            Assert.Contains("WaveformData", dump);
        }

        [Fact]
        public void RunDcmStoreStoresIntoAPacsAndReportsFailure()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            var folder = Temp("");
            Directory.CreateDirectory(folder);
            var pacs = Process.Start(new ProcessStartInfo("storescp", $"-aet PACS -od \"{folder}\" {port}") { UseShellExecute = false });
            try
            {
                Thread.Sleep(500);
                var info = Header();
                var pdf = Temp(".pdf");
                File.WriteAllText(pdf, "%PDF-1.4\n%%EOF\n");
                var dcm = Temp(".dcm");
                NativeExport.ConvertPDFToDICOM(dcm, pdf, ref info);
                var server = new tPACSServerInfo { peerIP = "127.0.0.1", peerPort = port, peerAE = "PACS", ownPort = 104, ownAE = "CardioSync" };
                Assert.Equal(0, NativeExport.RunDcmStore("test", ref server, dcm));
                Assert.Single(Directory.GetFiles(folder));
                server.peerPort = port + 1;
                Assert.NotEqual(0, NativeExport.RunDcmStore("test", ref server, dcm));
            }
            finally
            {
                pacs.Kill();
            }
        }

        [Fact]
        public void SmbFileContainerCopiesIntoTheShareAndAnswersCancellation()
        {
            var share = Temp("");
            Directory.CreateDirectory(share);
            var file = Temp(".pdf");
            File.WriteAllText(file, "report");
            var container = new SmbFileContainer(share, "user", "pw");
            Assert.Equal(StudyStatusEnum.SendAborted, container.CopyFile(file, new CancellationToken(true)));
            Assert.Empty(Directory.GetFiles(share));
            Assert.Equal(StudyStatusEnum.Sent, container.CopyFile(file, CancellationToken.None));
            Assert.Equal("report", File.ReadAllText(Path.Combine(share, Path.GetFileName(file))));
            Assert.Equal(StudyStatusEnum.SendFail, new SmbFileContainer(share + "-missing", "user", "pw").CopyFile(file, CancellationToken.None));
        }
    }
}
