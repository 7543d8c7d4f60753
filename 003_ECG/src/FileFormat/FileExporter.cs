/*
 * Exports each ECG study in FileList to the destination chosen in settings: a local folder, a PACS
 * server, a GDT session, a web server or an EMR share. Start runs on the calling thread. It checks
 * that destination's settings, showing a modal warning and stopping on the first problem, and sets
 * the target format. It then starts a background STA thread running DoJob. For each study, DoJob
 * converts the record into temporary files with ConvertFileFormat and hands them to the matching
 * ExportFileTo method. It then stores the result with UpdateStudyStatus and reports it through
 * SendStatusHandler. _targetPath, _targetFormat and _pacsInfo are set in Start and only read by
 * the worker, and _cts is disposed when DoJob finishes.
 */
using CommonLibs;
using Database;
using ECG.Print;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Xml;

namespace ECG.FileFormat
{
    public class FileExporter
    {
        /// <summary>
        /// Native conversion entry points. NewIMGList, AddIMGList, SaveJPG2DCM and DeleteIMGList
        /// are called in that order: the list is created, filled with page image paths, turned into
        /// one DICOM file and then released.
        /// </summary>
        [DllImport("FileConversion.dll", CallingConvention = CallingConvention.Cdecl)]
        public extern static void NewIMGList();
        [DllImport("FileConversion.dll", CallingConvention = CallingConvention.Cdecl)]
        public extern static void AddIMGList(string source);
        [DllImport("FileConversion.dll", CallingConvention = CallingConvention.Cdecl)]
        public extern static void DeleteIMGList();
        [DllImport("FileConversion.dll", CallingConvention = CallingConvention.Cdecl)]
        public extern static void SaveJPG2DCM(string target, ref tDICOMHeaderInfo info);
        [DllImport("FileConversion.dll", CallingConvention = CallingConvention.Cdecl)]
        public extern static void SaveBMP2DCM(string target, [MarshalAs(UnmanagedType.LPStr)] string source, int height, int count, ref tDICOMHeaderInfo info);
        /// <summary>
        /// Sends one DICOM file to the server described by serverinfo. ExportFileToPACS treats a
        /// return value of 0 as success and any other value as a failed attempt.
        /// </summary>
        [DllImport("PACS.dll", CallingConvention = CallingConvention.Cdecl)]
        public extern static int RunDcmStore(string rcsid, ref tPACSServerInfo serverinfo, string source);
        [DllImport("FileConversion.dll", CallingConvention = CallingConvention.Cdecl)]
        public extern static void ConvertPDFToDICOM(string target, string source, ref tDICOMHeaderInfo info);
        [DllImport("FileConversion.dll", CallingConvention = CallingConvention.Cdecl)]
        public extern static void ConvertRAWToDICOM(string target, ref tECGRawData source, short[] waveformData, ref tDICOMHeaderInfo info);
        [DllImport("FileConversion.dll", CallingConvention = CallingConvention.Cdecl)]
        public extern static void ConvertOBFToMFER(string target, string source, string model, string company);
        [DllImport("FileConversion.dll", CallingConvention = CallingConvention.Cdecl)]
        public extern static void ConvertOBFToXML(string target, string source, string model, string company);

        /// <summary>
        /// Raised with the study and its final status. DoJob can also raise it with a null study:
        /// Start does this for an unknown destination, and DoJob does it after the loop when a
        /// failed study is reported.
        /// </summary>
        public delegate void StudySendStatus(FileListItem file, StudyStatusEnum status);

        /// <summary>
        /// Optional. When set, DoJob calls its UpdateStatus on the UI thread after the progress
        /// window closes.
        /// </summary>
        public RetryQueueControl RetryQueueControl { get; set; }
        /// <summary>
        /// The studies to export. Start does nothing when the collection is empty.
        /// </summary>
        public FileCollection FileList { get; set; }
        private string _targetPath;
        private FileFormatEnum _targetFormat;
        private tPACSServerInfo _pacsInfo;
        private ProgressWindow _progress;
        private CancellationTokenSource _cts;
        /// <summary>
        /// Stored in Start. UpdateStudyStatus adds its value to positive statuses and uses it to
        /// skip non-success writes on AutoKey sends.
        /// </summary>
        private StudySendTriggerEnum _sendTrigger = StudySendTriggerEnum.None;
        /// <summary>
        /// Passed to every PrintService created for rendering, both for page images and for PDF
        /// output.
        /// </summary>
        private bool _isVet = false;
        public event StudySendStatus SendStatusHandler;

        /// <summary>
        /// The progress window receives the same token source that every export step checks, so
        /// cancellation from that window and the loop share one token.
        /// </summary>
        public FileExporter()
        {
            _cts = new CancellationTokenSource();
            _progress = new ProgressWindow() { Title = Properties.Resources.EXPORTING, Cts = _cts, Topmost = true };
        }

        /// <summary>
        /// Must run on the UI thread: the folder dialog and the warnings from the Get*Info checks
        /// are modal windows shown here. These happen before the worker thread starts. Any failed
        /// check returns without starting it and without raising SendStatusHandler.
        /// </summary>
        public void Start(StudySendTriggerEnum trigger = StudySendTriggerEnum.None, bool isVet = false)
        {
            _sendTrigger = trigger;
            _isVet = isVet;
            if (FileList.Count <= 0)
            {
                return;
            }
            // The local-folder choice uses the fileExport setting; every other destination is
            // chosen by fileServer. So a folder export takes priority whatever fileServer holds.
            if (Properties.Settings.Default.fileExport == (int)Database.StudySendIndexEnum.File)
            {
                // A missing or deleted export folder makes the user pick one. The choice is
                // written back to the setting so later exports reuse it, and cancelling the dialog
                // aborts the whole export.
                if (string.IsNullOrEmpty(Properties.Settings.Default.fileExportPath) || !Directory.Exists(Properties.Settings.Default.fileExportPath))
                {
                    System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog();
                    if (dialog.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                    {
                        return;
                    }
                    _targetPath = dialog.SelectedPath;
                    Properties.Settings.Default.fileExportPath = _targetPath;
                }
                else
                {
                    _targetPath = Properties.Settings.Default.fileExportPath;
                }
                _targetFormat = (FileFormatEnum)Properties.Settings.Default.fileExportFormat;
            }
            else if (Properties.Settings.Default.fileServer == (int)Database.StudySendIndexEnum.Pacs)
            {
                if (!GetPACSStoreInfo())
                {
                    return;
                }
                // PACS always receives DICOM and the web server always receives XML. GDT, EMR and
                // folder exports use the format stored in their own settings.
                _targetFormat = FileFormatEnum.Dicom;
            }
            else if (Properties.Settings.Default.fileServer == (int)Database.StudySendIndexEnum.Gdt)
            {
                if (!GetGDTServerInfo())
                {
                    return;
                }
                _targetFormat = (FileFormatEnum)Properties.Settings.Default.gdtFormat;
            }
            else if (Properties.Settings.Default.fileServer == (int)Database.StudySendIndexEnum.Web)
            {
                if (!GetWebServerInfo())
                {
                    return;
                }
                _targetFormat = FileFormatEnum.XML;
            }
            else if (Properties.Settings.Default.fileServer == (int)Database.StudySendIndexEnum.Emr)
            {
                if (!GetEMRInfo())
                {
                    return;
                }
                _targetFormat = (FileFormatEnum)Properties.Settings.Default.emrFormat;
            }
            else
            {
                SendStatusHandler?.Invoke(null, StudyStatusEnum.SendFail);
                return;
            }
            // STA apartment state is set here because the worker renders WPF bitmaps through
            // PrintService. IsBackground means the thread does not keep the process alive on exit.
            Thread thread = new Thread(DoJob);
            thread.SetApartmentState(ApartmentState.STA);
            thread.Priority = ThreadPriority.Highest;
            thread.IsBackground = true;
            thread.Start();
        }

        /// <summary>
        /// async void, so the caller never sees its end. Studies are handled strictly one after
        /// another, and only the web branch awaits. Each progress-window access goes through its
        /// Dispatcher because this code is not on the UI thread.
        /// </summary>
        private async void DoJob()
        {
            bool failMsg = false;
            FileListItem failedFile = null;
            foreach (var item in FileList)
            {
                // Cancellation is checked before each study, so a study already being converted or
                // sent is finished by its own exporter.
                if (_cts.Token.IsCancellationRequested)
                {
                    break;
                }
                _progress.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Send, new Action(() =>
                {
                    // Gives a counter and file name such as "(2/5) name" for the second of five
                    // studies. IndexOf returns the first match, so a study listed twice shows the
                    // earlier position.
                    _progress.Message = $"({FileList.IndexOf(item) + 1}/{FileList.Count}) " + System.IO.Path.GetFileName(item.FileName);
                    // Formats ordered after Fenmetra produce converted files, so the new extension
                    // is appended to the shown name. A Fenmetra export copies the record unchanged
                    // and shows the bare name.
                    if (_targetFormat > FileFormatEnum.Fenmetra)
                    {
                        _progress.Message += "." + Utils.FileFormatString(_targetFormat).ToLower();
                    }
                    _progress.Show();
                }));
                List<string> files = ConvertFileFormat(item);
                // Folder exports skip the database entirely. Each study's status, including a
                // failure, is reported to SendStatusHandler at once, and continue bypasses the
                // server path and the summary failure.
                if (Properties.Settings.Default.fileExport == (int)StudySendIndexEnum.File)
                {
                    StudyStatusEnum status = files.Count > 0 ? ExportFileToUSB(files, _cts.Token) : StudyStatusEnum.SendFail;
                    SendStatusHandler?.Invoke(item, status);
                    continue;
                }
                StudyStatusEnum resultStatus = StudyStatusEnum.SendReady;
                // The study is written as SendReady before sending. The stored state then reflects
                // an export in progress until the final status replaces it.
                UpdateStudyStatus(item, resultStatus);
                // A conversion that wrote no file fails the study.
                if (files.Count == 0)
                {
                    resultStatus = StudyStatusEnum.SendFail;
                }
                else if (Properties.Settings.Default.fileServer == (int)StudySendIndexEnum.Pacs)
                {
                    resultStatus = ExportFileToPACS(files, _cts.Token);
                }
                else if (Properties.Settings.Default.fileServer == (int)StudySendIndexEnum.Gdt)
                {
                    resultStatus = ExportFileToGDT(files, item, _cts.Token);
                }
                else if (Properties.Settings.Default.fileServer == (int)StudySendIndexEnum.Web)
                {
                    resultStatus = await ExportFileToWebServer(files, _cts.Token);
                }
                else if (Properties.Settings.Default.fileServer == (int)StudySendIndexEnum.Emr)
                {
                    resultStatus = ExportFileToEMR(files, _cts.Token);
                }
                UpdateStudyStatus(item, resultStatus);
                // Only a success (Sent, the one negative status) is reported per study. A Fail is
                // reported once after the loop, for the last failed study only.
                if (resultStatus < 0)
                {
                    SendStatusHandler?.Invoke(item, resultStatus);
                }
                if (resultStatus == StudyStatusEnum.SendFail)
                {
                    failMsg = true;
                    failedFile = item;
                }
                // An aborted send ends the loop, so later studies keep whatever status they had
                // before. The failure summary and window close below still run.
                if (resultStatus == StudyStatusEnum.SendAborted)
                {
                    break;
                }
            }
            if (failMsg)
            {
                SendStatusHandler?.Invoke(failedFile, StudyStatusEnum.SendFail);
            }
            // The window is closed and the retry queue refreshed on the UI thread. The token
            // source is disposed only after that, and no further token checks happen once it is
            // disposed.
            _progress.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
            {
                _progress.Close();
                RetryQueueControl?.UpdateStatus();
            }));
            _cts.Dispose();
        }

        /// <summary>
        /// Writes the study's converted output under the system temp folder and returns the paths
        /// to send. Every exporter then moves or deletes these files. An empty list means the
        /// conversion failed.
        /// </summary>
        private List<string> ConvertFileFormat(FileListItem item)
        {
            List<string> files = new List<string>();
            // The temp name keeps the record's full file name, and each format appends its own
            // extension to it. A record named rec.ecg becomes rec.ecg.pdf, rec.ecg.dcm and so on.
            string targetFile = Path.GetTempPath() + Path.GetFileName(item.FileName);
            // Formats ordered after XML are plain image formats. BMP and JPG map to their own
            // encoders and any other such format falls back to PNG.
            if (_targetFormat > FileFormatEnum.XML)
            {
                var imageFormat = _targetFormat switch
                {
                    FileFormatEnum.BMP => ImageFormatEnum.BMP,
                    FileFormatEnum.JPG => ImageFormatEnum.JPEG,
                    _ => ImageFormatEnum.PNG,
                };
                var imgExt = _targetFormat switch
                {
                    FileFormatEnum.BMP => ".bmp",
                    FileFormatEnum.JPG => ".jpg",
                    _ => ".png",
                };
                PrintService manager = new PrintService(_isVet);
                List<RenderTargetBitmap> bitmaps = manager.MakePreviewBitmaps(item);
                foreach (var bitmap in bitmaps)
                {
                    // One image per rendered page, e.g. "rec.ecg.page 2 of 3.png" for the second
                    // of three pages. IndexOf on the bitmap list gives the page position.
                    string fileName = targetFile + $".page {bitmaps.IndexOf(bitmap) + 1} of {bitmaps.Count}" + imgExt;
                    Utils.SaveAs(imageFormat, fileName, bitmap);
                    files.Add(fileName);
                }
                return files;
            }
            string convFile = targetFile;
            switch (_targetFormat)
            {
                case FileFormatEnum.Fenmetra:
                    try
                    {
                        // An older copy in temp is overwritten. If the copy fails, no path is
                        // returned, so the study is not exported.
                        File.Copy(item.FileName, targetFile, true);
                        files.Add(targetFile);
                    }
                    catch { }
                    break;
                case FileFormatEnum.Dicom:
                    // BMP or JPG DICOM settings embed rendered page images. Any other DICOM image
                    // setting goes through ConvertToDICOM further down.
                    if (IsImage2DICOM())
                    {
                        int dicomImageFormat = Properties.Settings.Default.fileDicomImageFormat;
                        ImageFormatEnum encodeFormat = (DicomImageFormatEnum)dicomImageFormat switch
                        {
                            DicomImageFormatEnum.BMP => ImageFormatEnum.BMP,
                            DicomImageFormatEnum.JPG => ImageFormatEnum.JPEG,
                            _ => ImageFormatEnum.PNG,
                        };
                        string encodeFileExt = (DicomImageFormatEnum)dicomImageFormat switch
                        {
                            DicomImageFormatEnum.BMP => ".bmp",
                            DicomImageFormatEnum.JPG => ".jpg",
                            _ => ".png",
                        };
                        string dicomFile = targetFile + ".dcm";
                        var info = CreateDICOMHeaderInfo(item);
                        PrintService manager = new PrintService(_isVet);
                        List<RenderTargetBitmap> bitmaps = manager.MakePreviewBitmaps(item);
                        // For BMP, all pages are merged into one bitmap and saved once. Its pixel
                        // height and the page count are passed to the native writer. Only the .dcm
                        // path is returned, and the intermediate .bmp is deleted.
                        if (encodeFormat == ImageFormatEnum.BMP)
                        {
                            RenderTargetBitmap bitmap = Utils.MergeBitmaps(bitmaps);
                            convFile = targetFile + encodeFileExt;
                            Utils.SaveAs(encodeFormat, convFile, bitmap);
                            SaveBMP2DCM(dicomFile, convFile, bitmap.PixelHeight, bitmaps.Count, ref info);
                            files.Add(dicomFile);
                            try { File.Delete(convFile); }
                            catch { }
                            break;
                        }
                        // JPG path: each page is saved to its own temp image and registered with
                        // the native list before SaveJPG2DCM builds one multi-page DICOM file.
                        // DeleteIMGList releases the list afterwards, and the page images are
                        // deleted once the DICOM file exists.
                        NewIMGList();
                        List<string> tempFiles = new List<string>();
                        foreach (var bitmap in bitmaps)
                        {
                            string fileName = $"{targetFile}.page {bitmaps.IndexOf(bitmap) + 1} of {bitmaps.Count}{encodeFileExt}";
                            tempFiles.Add(fileName);
                            Utils.SaveAs(encodeFormat, fileName, bitmap);
                            AddIMGList(fileName);
                        }
                        SaveJPG2DCM(dicomFile, ref info);
                        DeleteIMGList();
                        files.Add(dicomFile);

                        foreach (var tempFile in tempFiles)
                        {
                            try { File.Delete(tempFile); }
                            catch { }
                        }
                        break;
                    }
                    // For the PDF and RAW DICOM settings the output name becomes e.g. rec.ecg.dcm.
                    convFile += ".dcm";
                    // A false result adds nothing to the file list, and an export with no
                    // files fails.
                    if (!ConvertToDICOM(item, convFile))
                    {
                        break;
                    }
                    files.Add(convFile);
                    break;
                // ConvertToPDF returns true unless it throws, so this case adds the path whenever
                // printing completes.
                case FileFormatEnum.PDF:
                    convFile += ".pdf";
                    if (!ConvertToPDF(item, convFile))
                    {
                        break;
                    }
                    files.Add(convFile);
                    break;
                case FileFormatEnum.MFER:
                    convFile += ".mfer";
                    if (!ConvertToMFER(item, convFile))
                    {
                        break;
                    }
                    files.Add(convFile);
                    break;
                case FileFormatEnum.XML:
                    convFile += ".xml";
                    if (!ConvertToXML(item, convFile))
                    {
                        break;
                    }
                    files.Add(convFile);
                    break;
            }
            return files;
        }

        /// <summary>
        /// Moves each converted file into the chosen folder under its temp file name. On success
        /// the temp copy is gone.
        /// </summary>
        private StudyStatusEnum ExportFileToUSB(List<string> files, CancellationToken token)
        {
            StudyStatusEnum resultStatus = StudyStatusEnum.Sent;
            foreach (string file in files)
            {
                string targetFile = _targetPath + "\\" + Path.GetFileName(file);
                // An existing file of the same name is removed first, because File.Move without
                // the overwrite flag throws when the target exists. A failed delete is ignored and
                // then surfaces as a failed move.
                try { File.Delete(targetFile); } catch { }
                try
                {
                    File.Move(file, targetFile);
                    Log.Write("Exported record file to " + targetFile);
                }
                catch { resultStatus = StudyStatusEnum.SendFail; }
                // Checked after each move, so the file just handled stays exported. A cancelled
                // export reports SendNone, which DoJob passes straight to SendStatusHandler.
                if (token.IsCancellationRequested)
                {
                    resultStatus = StudyStatusEnum.SendNone;
                    break;
                }
            }
            return resultStatus;
        }

        /// <summary>
        /// Sends every DICOM file to PACS with retries, and reports Sent only if each file was
        /// stored. An unreachable server fails the study before any file is tried, and the temp
        /// files are then left in place.
        /// </summary>
        private StudyStatusEnum ExportFileToPACS(List<string> files, CancellationToken token)
        {
            if (!CheckPACSServerConnection())
            {
                return StudyStatusEnum.SendFail;
            }
            StudyStatusEnum status = StudyStatusEnum.SendReady;
            int successCount = 0;
            int retryInterval = Properties.Settings.Default.pacsStoreRetryInterval;
            string processName = Process.GetCurrentProcess().ProcessName;
            foreach (string file in files)
            {
                // Each file gets up to pacsStoreRetryCount attempts with retryInterval seconds of
                // sleep after each failed attempt. With count 3 and interval 5, two failures and a
                // success cost about 10 seconds of sleep. A count of 0 or less makes no attempt,
                // so the study fails.
                int retryCount = Properties.Settings.Default.pacsStoreRetryCount;
                while (0 < retryCount--)
                {
                    // This break leaves only the retry loop. The file is still deleted and logged,
                    // and each later file reaches this check and breaks at once.
                    if (token.IsCancellationRequested)
                    {
                        break;
                    }
                    if (RunDcmStore(processName, ref _pacsInfo, file) == 0)
                    {
                        // Zeroing the counter makes the while condition false on the next check,
                        // which ends the retries after a success.
                        retryCount = 0;
                        successCount++;
                        continue;
                    }
                    System.Threading.Thread.Sleep(retryInterval * 1000);
                }
                // The temp file is deleted whether or not it was stored.
                try { File.Delete(file); }
                catch { }
                Log.Write("Exported record file " + file + " to PACS.");
            }
            // Example: with two files and one stored, an uncancelled export gives SendFail, while
            // a cancelled one gives SendAborted.
            if (successCount == files.Count)
            {
                status = StudyStatusEnum.Sent;
            }
            else
            {
                status = token.IsCancellationRequested ? StudyStatusEnum.SendAborted : StudyStatusEnum.SendFail;
            }
            return status;
        }

        /// <summary>
        /// Writes the study's status to the local database, keyed by the item's patient key, record
        /// file, record time and access number.
        /// </summary>
        private void UpdateStudyStatus(FileListItem item, StudyStatusEnum status)
        {
            // On automatic sends, statuses ranked above Success are not written to the database:
            // Success (Sent, -1) is the lowest status, so only a successful send is recorded.
            if (_sendTrigger == StudySendTriggerEnum.AutoKey && status > StudyStatusEnum.Sent)
            {
                return;
            }
            var study = new Study() { PatientKey = item.Key, RecordFile = item.FileName, RecordTime = item.CreationTime, AccessNum = item.AccessNumber };
            study.Status = (int)status;
            // Positive statuses have the trigger's numeric value added, so the stored number
            // encodes both status and trigger: status S sent by trigger T is stored as S + T.
            // Other statuses are stored unchanged.
            if (status > 0)
            {
                study.Status += (int)_sendTrigger;
            }
            SecureSQLite3Interface.GetInstance().UpdateRecord(study);
        }

        /// <summary>
        /// Handles the PDF and RAW DICOM image settings. Any other setting writes nothing and still
        /// returns true. Any exception, from parsing the record or from native conversion, gives
        /// false.
        /// </summary>
        private bool ConvertToDICOM(FileListItem item, string targetPath)
        {
            try
            {
                tDICOMHeaderInfo info = CreateDICOMHeaderInfo(item);
                switch ((DicomImageFormatEnum)Properties.Settings.Default.fileDicomImageFormat)
                {
                    case DicomImageFormatEnum.PDF:
                        // The page layout is printed to a side file named after the DICOM target
                        // plus .pdf, e.g. rec.ecg.dcm.pdf. That file is then wrapped into the
                        // DICOM file at targetPath.
                        string targetFilePath = targetPath + ".pdf";
                        PrintService manager = new PrintService(_isVet);
                        manager.PrintToPDF(item, targetFilePath);
                        ConvertPDFToDICOM(targetPath, targetFilePath, ref info);
                        break;
                    case DicomImageFormatEnum.RAW:
                        if (item.Period > 0) // Only resting ECG does waveform dicom.
                        { 
                            return false;
                        }
                        // The waveform path reads the record a second time as a resting file,
                        // separately from CreateDICOMHeaderInfo above.
                        tECGRawData rawData = MakeECGRawData(item, out short[] waveformData);
                        ConvertRAWToDICOM(targetPath, ref rawData, waveformData, ref info);
                        break;
                    default:
                        break;
                }
            }
            catch (Exception) { return false; }
            return true;
        }

        /// <summary>
        /// True only for the BMP and JPG DICOM settings, which ConvertFileFormat turns into
        /// image-based DICOM instead of calling ConvertToDICOM.
        /// </summary>
        private bool IsImage2DICOM()
        {
            var dicomFormat = (DicomImageFormatEnum)Properties.Settings.Default.fileDicomImageFormat;
            return dicomFormat == DicomImageFormatEnum.BMP || dicomFormat == DicomImageFormatEnum.JPG;
        }

        /// <summary>
        /// Reports success whenever PrintToPDF returns. An exception from it is not caught here.
        /// </summary>
        private bool ConvertToPDF(FileListItem item, string targetPath)
        {
            PrintService manager = new PrintService(_isVet);
            manager.PrintToPDF(item, targetPath);
            return true;
        }

        /// <summary>
        /// Resting records only: the record is parsed, written as an intermediate OBF file next to
        /// the target, and the native converter turns that OBF into MFER using the device model and
        /// company from the record.
        /// </summary>
        private bool ConvertToMFER(FileListItem item, string targetPath)
        {
            if (item.Period > 0) // Only resting ECG does mfer.
            {
                return false;
            }
            try
            {
                using var fileStream = System.IO.File.OpenRead(item.FileName);
                RestingFile restFile = new RestingFile();
                restFile.ReadStream(fileStream);
                string obfPath = ConvertToOBF(restFile, targetPath);
                DeviceInfo deviceInfo = restFile.GetDeviceInfo();
                ConvertOBFToMFER(targetPath, obfPath, deviceInfo.Model, deviceInfo.Company);
            }
            catch (Exception) { return false; }
            return true;
        }

        /// <summary>
        /// Same steps as ConvertToMFER but producing XML. Runs of whitespace in the device model
        /// are replaced by a single hyphen first, so "Model X  12" is passed as "Model-X-12".
        /// </summary>
        private bool ConvertToXML(FileListItem item, string targetPath)
        {
            if (item.Period > 0) // Only resting ECG does xml.
            {
                return false;
            }
            try
            {
                using var fileStream = System.IO.File.OpenRead(item.FileName);
                RestingFile restFile = new RestingFile();
                restFile.ReadStream(fileStream);

                string obfPath = ConvertToOBF(restFile, targetPath);
                DeviceInfo deviceInfo = restFile.GetDeviceInfo();
                deviceInfo.Model = Regex.Replace(deviceInfo.Model, @"\s+", "-");
                ConvertOBFToXML(targetPath, obfPath, deviceInfo.Model, deviceInfo.Company);
            }
            catch (Exception) { return false; }
            return true;
        }

        /// <summary>
        /// Writes the resting record to targetPath plus ".obf", e.g. rec.ecg.xml.obf. The rhythm,
        /// interpretation and caps-lock print settings are applied, and the path the writer used is
        /// returned for the native converters.
        /// </summary>
        private string ConvertToOBF(RestingFile restFile, string targetPath)
        {
            OBFWriter writer = new OBFWriter()
            {
                IsRhythmParameter = Properties.Settings.Default.printRhythm,
                IsInterpretation = Properties.Settings.Default.printInterpretation,
                IsCapsLock = Properties.Settings.Default.printCapslock,
                TargetPath = targetPath + ".obf"
            };
            writer.WriteFrom(restFile);
            return writer.TargetPath;
        }

        /// <summary>
        /// Builds the DICOM header for one study. The record is opened as a long-term file when the
        /// item has a positive Period and as a resting file otherwise, because the patient,
        /// hospital and study data come from whichever reader parsed it.
        /// </summary>
        private tDICOMHeaderInfo CreateDICOMHeaderInfo(FileListItem item)
        {
            FileCommons file;
            using var fileStream = System.IO.File.OpenRead(item.FileName);
            if (item.Period > 0)
            {
                LongtermFile analyFile = new LongtermFile();
                analyFile.ReadStream(fileStream);
                file = analyFile;
            }
            else
            {
                RestingFile restFile = new RestingFile();
                restFile.ReadStream(fileStream);
                file = restFile;
            }
            var patientInfo = file.GetPatientInfo();
            var hospitalInfo = file.GetHospitalInfo();
            var studyInfo = file.GetStudyInfo();
            // The date part follows the user's general date format setting and the time is always
            // HHmmss. recordDateTime is those two strings joined with no separator.
            string dtFormat = Utils.DateFormatStringFrom((DateFormatEnum)Properties.Settings.Default.generalDateFormat);
            string tmFormat = "HHmmss";

            string patientName = Utils.GetDICOMFullName(patientInfo.FirstName, patientInfo.LastName);
            string hospital = hospitalInfo.Hospital;
            string physician = hospitalInfo.Doctor;
            // Masking replaces the patient name or both hospital fields before encoding. The
            // unmasked values never reach the header while the setting is on.
            if (Properties.Settings.Default.maskingPatient)
            {
                patientName = Utils.GetMaskedString(patientName);
            }
            if (Properties.Settings.Default.maskingHospital)
            {
                hospital = Utils.GetMaskedString(hospitalInfo.Hospital);
                physician = Utils.GetMaskedString(hospitalInfo.Doctor);
            }
            var header = new tDICOMHeaderInfo()
            {
                recordDateTime = studyInfo.RecordTime.ToString(dtFormat + tmFormat),
                recordDate = studyInfo.RecordTime.ToString(dtFormat),
                recordTime = studyInfo.RecordTime.ToString(tmFormat),
                modality = Properties.Settings.Default.pacsModalityECG,
                patientID = GetEncodedString(patientInfo.PatientId),
                patientName = GetEncodedString(patientName),
                patientDOB = patientInfo.Birthday.ToString(dtFormat),
                patientSex = patientInfo.Gender == GenderEnum.Man ? 'M' : 'F',
                patientHeight = patientInfo.Height > 0 ? patientInfo.Height.ToString() : "",
                patientWeight = patientInfo.Weight > 0 ? patientInfo.Weight.ToString() : "",
                patientRace = Utils.RaceLabelFrom(patientInfo.Race),
                patientRoomNum = GetEncodedString(patientInfo.RoomNum),
                patientAccessNum = GetEncodedString(patientInfo.AccessNum),
                patientDescription = GetEncodedString(patientInfo.Description),
                hospital = GetEncodedString(hospital),
                physician = GetEncodedString(physician),
                manufacturer = "FENMETRA Co., Ltd.",
                deviceName = "CardioSync",
                appVersion = "1.01",
                subfixUID = MakeSubfixUID(),
                charSet = Utils.CharSetStringFrom((DicomCharsetEnum)Properties.Settings.Default.pacsStoreCharSet),
                windowWidth = Properties.Settings.Default.fileDicomWindowWidth.Clone() as string,
                windowCenter = Properties.Settings.Default.fileDicomWindowCenter.Clone() as string
            };
            return header;
        }

        /// <summary>
        /// Returns the ending appended to DICOM UIDs. The first three address bytes are printed as
        /// plain decimals and the last three padded to three digits. Bytes 0,1,2,3,4,5 give
        /// ".012003004005", followed by ".yyyyMMdd.HHmmssfff" of the local time.
        /// </summary>
        private string MakeSubfixUID()
        {
            // The UID suffix uses the first hardware address of six or more bytes (zeros when no
            // interface has one) plus the current time to millisecond precision.
            byte[] macAddr = NetworkInterface.GetAllNetworkInterfaces().Select(n => n.GetPhysicalAddress().GetAddressBytes()).FirstOrDefault(a => a.Length >= 6) ?? new byte[6];
            string suffix = DateTime.Now.ToString(".yyyyMMdd.HHmmssfff");
            return "." + macAddr[0].ToString("D") + macAddr[1].ToString("D") +
                macAddr[2].ToString("D") + macAddr[3].ToString("D3") +
                macAddr[4].ToString("D3") + macAddr[5].ToString("D3") + suffix;
        }

        /// <summary>
        /// Produces the header and sample buffer for a waveform DICOM. The header is fixed: 12
        /// channels, 5000 samples per channel at 500 Hz, 16-bit signed samples, and a buffer of
        /// 60000 values, which is 12 × 5000.
        /// </summary>
        private tECGRawData MakeECGRawData(FileListItem item, out short[] waveformData)
        {
            tECGRawData ecgData;
            using var fileStream = System.IO.File.OpenRead(item.FileName);
            RestingFile restFile = new RestingFile();
            restFile.ReadStream(fileStream);
            WaveData wave = restFile.GetWaveData();
            ecgData = new tECGRawData()
            {
                originality = "ORIGIN",
                channelNo = 12,
                samplesNo = 5000,
                sampleFrequency = 500.ToString(),
                bitsAllocated = 16,
                sampleInterpretation = "SS",
                waveformDataLen = 60000
            };
            waveformData = new short[ecgData.waveformDataLen];
            {
                // Number of samples per channel, e.g. 10 seconds at 500 Hz gives 5000.
                int duration = wave.Duration * wave.Sampling;
                for (int i = 0; i < duration; i++)
                {
                    for (int ch = 0; ch < wave.Channels; ch++)
                    {
                        // Reorders samples from the record's channel-by-channel layout to an
                        // interleaved layout. Sample i of channel ch moves from ch × duration + i
                        // to i × channels + ch. With 12 channels and 5000 samples, sample 1 of
                        // channel 2 moves from 10001 to 14. More samples than the buffer holds
                        // throw, which ConvertToDICOM turns into false.
                        waveformData[i * wave.Channels + ch] = (short)restFile.Wave[ch * duration + i];
                    }
                }
            }

            return ecgData;
        }

        /// <summary>
        /// Null or empty input becomes null. Otherwise the text's UTF-8 bytes are decoded with the
        /// encoding of the configured DICOM character set, and the resulting string is passed to
        /// the native header.
        /// </summary>
        private string GetEncodedString(string src)
        {
            if (string.IsNullOrEmpty(src))
            {
                return null;
            }
            return Encoding.GetEncoding(Utils.CharEncodingNameFrom((DicomCharsetEnum)Properties.Settings.Default.pacsStoreCharSet)).GetString(Encoding.UTF8.GetBytes(src));
        }

        /// <summary>
        /// int.Parse throws on a non-numeric port. Start has already rejected an empty or zero port
        /// through CheckNetworkSettings.
        /// </summary>
        private bool CheckPACSServerConnection()
        {
            string host = Properties.Settings.Default.pacsStoreIP;
            int port = int.Parse(Properties.Settings.Default.pacsStorePort);
            return Utils.CheckServerConnection(host, port, 3000);
        }

        /// <summary>
        /// Validates the device and server settings and, only if all pass, fills _pacsInfo.
        /// RunDcmStore later receives _pacsInfo by reference for every file.
        /// </summary>
        private bool GetPACSStoreInfo()
        {
            string ip = Properties.Settings.Default.pacsStoreIP;
            string port = Properties.Settings.Default.pacsStorePort;
            string aeTitle = Properties.Settings.Default.pacsStoreAETitle;
            string ownPort = Properties.Settings.Default.pacsDevicePort;
            string ownTitle = Properties.Settings.Default.pacsDeviceAETitle;
            bool ret = CheckNetworkSettings(ownTitle, ownPort, aeTitle, ip, port);
            if (ret)
            {
                _pacsInfo = new tPACSServerInfo() { peerIP = ip, peerPort = int.Parse(port), peerAE = aeTitle, ownPort = int.Parse(ownPort), ownAE = ownTitle };
            }
            return ret;
        }

        /// <summary>
        /// Checks run in a fixed order: device AE title, device port, server AE title, server IP,
        /// server port. Only the first problem is shown. A port that is not a number throws from
        /// int.Parse instead of showing a warning.
        /// </summary>
        private bool CheckNetworkSettings(string ownTitle, string ownPort, string aeTitle, string ip, string port)
        {
            switch (ownTitle)
            {
                case "":
                    ShowWarning(Properties.Resources.CHECKDEVICEAE);
                    return false;
            }
            if ((ownPort.Length == 0) || (int.Parse(ownPort) == 0))
            {
                ShowWarning(Properties.Resources.CHECKDEVICEPORT);
                return false;
            }
            switch (aeTitle)
            {
                case "":
                    ShowWarning(Properties.Resources.CHECKSERVERAE);
                    return false;
            }
            switch (ip)
            {
                case "":
                    ShowWarning(Properties.Resources.CHECKIP);
                    return false;
            }
            if ((port.Length == 0) || (int.Parse(port) == 0))
            {
                ShowWarning(Properties.Resources.CHECKPORT);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Modal, so it blocks the caller until dismissed. It is only reached from the Start
        /// checks, which run before the worker thread exists.
        /// </summary>
        private void ShowWarning(string message)
        {
            new MessageWindow() { Title = Properties.Resources.WARNING, Message = message, Image = MessageBoxImage.Warning, Button = MessageWindowButton.OK }.ShowDialog();
        }

        /// <summary>
        /// Both the URL alone and the URL with the shared folder appended must be well-formed
        /// absolute URIs. The two are joined with no separator, the same way ExportFileToWebServer
        /// builds the post address.
        /// </summary>
        private bool GetWebServerInfo()
        {
            string url = Properties.Settings.Default.webServerURL;
            string folder = Properties.Settings.Default.webServerSharedFolder;
            if (url == "" || !Uri.IsWellFormedUriString(url, UriKind.Absolute))
            {
                ShowWarning(Properties.Resources.CHECKURL);
                return false;
            }
            if (folder == "" || !Uri.IsWellFormedUriString((url + folder), UriKind.Absolute))
            {
                ShowWarning(Properties.Resources.CHECKFOLDER);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Posts each XML file to the web server, stopping at the first response that is not OK.
        /// The stored password is decrypted once for all files.
        /// </summary>
        private async Task<StudyStatusEnum> ExportFileToWebServer(List<string> files, CancellationToken token)
        {
            StudyStatusEnum status = StudyStatusEnum.Sent;
            string url = Properties.Settings.Default.webServerURL;
            string folder = Properties.Settings.Default.webServerSharedFolder;
            string id = Properties.Settings.Default.webServerID;
            string encipheredPasswd = Properties.Settings.Default.webServerPassword;
            string passwd = AES256.Instance.DecryptText(encipheredPasswd);

            foreach (string file in files)
            {
                // A cancellation seen before a file gives SendAborted. A cancellation during a
                // post is caught inside the post method as BadRequest, so it yields SendFail
                // instead.
                if (token.IsCancellationRequested)
                {
                    status = StudyStatusEnum.SendAborted;
                    break;
                }
                var resultStatus = await PostXML4Brivonex(url + folder, id, passwd, file, token);
                // Each temp file is deleted after its post whatever the response, so files after a
                // failure stay in temp.
                try { File.Delete(file); }
                catch { }
                if (resultStatus != HttpStatusCode.OK)
                {
                    status = StudyStatusEnum.SendFail;
                    break;
                }
            }
            return status;
        }

        /// <summary>
        /// Loads the file as XML and posts its text as UTF-8 with an octet-stream content type. A
        /// Basic authorization header is added only when authInfo is non-empty. Any exception, from
        /// loading, sending or cancellation, is reported as BadRequest.
        /// </summary>
        private async Task<HttpStatusCode> PostXML(string url, string authInfo, string file, CancellationToken cancellationToken)
        {
            try
            {
                var xmlDoc = new XmlDocument();
                xmlDoc.Load(file);
                using var client = new HttpClient();
                using var request = new HttpRequestMessage(HttpMethod.Post, url)
                {
                    Content = new StringContent(xmlDoc.InnerXml, Encoding.UTF8, "application/octet-stream"),
                };
                if (authInfo?.Length > 0)
                {
                    request.Headers.Authorization = new AuthenticationHeaderValue("Basic", authInfo);
                }
                Log.Write("Posted record file " + file + " to " + url + ".");
                using var response = await client.SendAsync(request, cancellationToken);
                Log.Write($"Responsed {response.StatusCode}.");
                return response.StatusCode;
            }
            catch (Exception)
            {
                return HttpStatusCode.BadRequest;
            }
        }

        /// <summary>
        /// Same request as PostXML, except the user code and password travel in the custom headers
        /// cod-usuario and senha-usuario. They are set on this call's own HttpClient.
        /// </summary>
        private async Task<HttpStatusCode> PostXML4Brivonex(string url, string cod, string senha, string file, CancellationToken cancellationToken)
        {
            try
            {
                var xmlDoc = new XmlDocument();
                xmlDoc.Load(file);
                using var client = new HttpClient();
                client.DefaultRequestHeaders.Add("cod-usuario", cod);
                client.DefaultRequestHeaders.Add("senha-usuario", senha);
                using var request = new HttpRequestMessage(HttpMethod.Post, url)
                {
                    Content = new StringContent(xmlDoc.InnerXml, Encoding.UTF8, "application/octet-stream"),
                };
                Log.Write("Posted record file " + file + " to " + url + ".");
                using var response = await client.SendAsync(request, cancellationToken);
                Log.Write($"Responsed {response.StatusCode}.");
                return response.StatusCode;
            }
            catch (Exception)
            {
                return HttpStatusCode.BadRequest;
            }
        }

        /// <summary>
        /// Only checks that the host and shared folder settings are non-empty. No connection is
        /// attempted until ExportFileToEMR.
        /// </summary>
        private bool GetEMRInfo()
        {
            string ip = Properties.Settings.Default.emrIP;
            string folder = Properties.Settings.Default.emrSharedFolder;

            switch (ip)
            {
                case "":
                    ShowWarning(Properties.Resources.CHECKPATH);
                    return false;
            }
            switch (folder)
            {
                case "":
                    ShowWarning(Properties.Resources.CHECKFOLDER);
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Copies every converted file to the SMB share formed by joining host and folder with no
        /// separator, using the stored ID and decrypted password. Copying continues after a failed
        /// file, and each temp file is deleted afterwards.
        /// </summary>
        private StudyStatusEnum ExportFileToEMR(List<string> files, CancellationToken token)
        {
            StudyStatusEnum status = StudyStatusEnum.Sent;
            string host = Properties.Settings.Default.emrIP;
            string folder = Properties.Settings.Default.emrSharedFolder;
            string url = host + folder;
            string id = Properties.Settings.Default.emrID;
            string encipheredPasswd = Properties.Settings.Default.emrPassword;
            string passwd = AES256.Instance.DecryptText(encipheredPasswd);
            SmbFileContainer emrServer = new SmbFileContainer(url, id, passwd);
            foreach (string file in files)
            {
                if (token.IsCancellationRequested)
                {
                    status = StudyStatusEnum.SendAborted;
                    break;
                }
                // The first copy that is not a success stays the study's status.
                var copied = emrServer.CopyFile(file, token);
                if (status == StudyStatusEnum.Sent)
                {
                    status = copied;
                }
                try { File.Delete(file); }
                catch { }
            }
            return status;
        }

        /// <summary>
        /// Requires a GDT path, both short names and a working GDT session. A session that is not
        /// working blocks the export here, before any conversion.
        /// </summary>
        private bool GetGDTServerInfo()
        {
            string path = Properties.Settings.Default.gdtPath;
            string emrShortName = Properties.Settings.Default.gdtEMRShort;
            string deviceShortName = Properties.Settings.Default.gdtDeviceShort;

            switch (path)
            {
                case "":
                    ShowWarning(Properties.Resources.CHECKPATH);
                    return false;
            }
            if ((emrShortName.Length == 0) || ((deviceShortName.Length == 0)))
            {
                ShowWarning(Properties.Resources.CHECKSHORTNAME);
                return false;
            }
            if (!ECGModule.GDTSession.IsWorking)
            {
                ShowWarning(Properties.Resources.CHECKGDTSETUP);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Sends one GDT record that lists the converted files as annexes. A cancellation seen
        /// after SendRecord returns overrides its result with SendAborted. The annex files are
        /// deleted from temp once sending ends, whatever the outcome.
        /// </summary>
        private StudyStatusEnum ExportFileToGDT(List<string> files, FileListItem studyFile, CancellationToken token)
        {
            StudyStatusEnum resultStatus = StudyStatusEnum.Sent;
            if (ComposeGdtRecord(out GDT.GdtRecordWriter record, studyFile, files))
            {
                resultStatus = ECGModule.GDTSession.SendRecord(record, token);
                if (token.IsCancellationRequested)
                {
                    resultStatus = StudyStatusEnum.SendAborted;
                }
            }
            foreach (string file in files)
            {
                try { File.Delete(file); }
                catch { }
            }
            return resultStatus;
        }

        /// <summary>
        /// Builds a record of type 6310 with the EMR and device short names as header. Patient data
        /// come from the list item rather than from the record file. The method always returns
        /// true.
        /// </summary>
        private bool ComposeGdtRecord(out GDT.GdtRecordWriter record, FileListItem studyFile, List<string> files)
        {
            record = new GDT.GdtRecordWriter();
            record.SetRecordType(GDT.GDT_RECORD_ID.GDT_RECORD_ID_6310);
            string emrShortName = Properties.Settings.Default.gdtEMRShort;
            string deviceShortName = Properties.Settings.Default.gdtDeviceShort;
            record.SetRecordHeader(emrShortName, deviceShortName);

            var birthday = new DateTime();
            // An empty birth date leaves the default DateTime. A date that does not match the
            // general date format makes ParseExact throw, and nothing here catches it.
            if (!string.IsNullOrEmpty(studyFile.BirthDate))
            {
                birthday = DateTime.ParseExact(studyFile.BirthDate, Utils.GetDateFormat((DateFormatEnum)Properties.Settings.Default.generalDateFormat), null);
            }
            GDT.DATE_FORMAT dtFormat = (GDT.DATE_FORMAT)Properties.Settings.Default.gdtDate;
            int gender = (int)Utils.GenderEnumFrom(studyFile.Sex);
            record.SetPatient(studyFile.ID, studyFile.FirstName, studyFile.LastName, birthday, dtFormat, gender);

            record.FileNumber = 0;
            // A non-numeric access number leaves FileNumber at 0, as does a missing one.
            if (studyFile.AccessNumber?.Length > 0)
            {
                try
                {
                    record.FileNumber = int.Parse(studyFile.AccessNumber);
                }
                catch (Exception) { }
            }

            foreach (var file in files)
            {
                // Each annex is listed by its temp file name and its extension, which includes the
                // leading dot, e.g. ".pdf".
                string fileName = Path.GetFileName(file);
                string ext = Path.GetExtension(file);
                record.AddAnnexFile(fileName, ext);
            }
            return true;
        }
    }
}
