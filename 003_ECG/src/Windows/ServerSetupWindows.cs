using System;
using System.Linq;
using CommonLibs;

namespace ECG
{
    /// <summary>
    /// The device, worklist and store settings of the PACS server.
    /// </summary>
    public class PACSSetupWindow : SettingsWindow
    {
        public PACSSetupWindow() : base("PACS")
        {
            Add("Device AE title", "pacsDeviceAETitle", Field.Text);
            Add("Device port", "pacsDevicePort", Field.NumberText);
            Add("Modality", "pacsModalityECG", Field.Text);
            Add("Worklist IP", "pacsWorklistIP", Field.Text);
            Add("Worklist port", "pacsWorklistPort", Field.NumberText);
            Add("Worklist AE title", "pacsWorklistAETitle", Field.Text);
            Add("Worklist date range", "pacsWorklistDateRange", Field.Choice, Labels(5, Utils.PACSDateRangeString));
            Add("Update worklist automatically", "pacsWorklistAutoUpdate", Field.Check);
            Add("Store IP", "pacsStoreIP", Field.Text);
            Add("Store port", "pacsStorePort", Field.NumberText);
            Add("Store AE title", "pacsStoreAETitle", Field.Text);
            Add("Retries", "pacsStoreRetryCount", Field.Number);
            Add("Retry interval (s)", "pacsStoreRetryInterval", Field.Number);
            Add("Character set", "pacsStoreCharSet", Field.Choice, Enum.GetValues(typeof(DicomCharsetEnum)).Cast<DicomCharsetEnum>().Select(Utils.CharSetLabelFrom).ToArray());
        }
    }

    /// <summary>
    /// The GDT exchange; saving reopens the GDT session.
    /// </summary>
    public class GDTSetupWindow : SettingsWindow
    {
        public GDTSetupWindow() : base("GDT")
        {
            Add("Work type", "gdtWorkType", Field.Choice, Labels(2, Utils.GDTWorkTypeString));
            Add("Shared folder", "gdtPath", Field.Folder);
            Add("ID", "gdtID", Field.Text);
            Add("Password", "gdtPassword", Field.Password);
            Add("Date format", "gdtDate", Field.Choice, Labels(3, Utils.DateString));
            Add("File format", "gdtFormat", Field.Choice, Enum.GetValues(typeof(FileFormatEnum)).Cast<FileFormatEnum>().Select(Utils.FileFormatString).ToArray());
            Add("EMR name", "gdtEMRName", Field.Text);
            Add("EMR short name", "gdtEMRShort", Field.Text);
            Add("Device name", "gdtDeviceName", Field.Text);
            Add("Device short name", "gdtDeviceShort", Field.Text);
            Add("File name", "gdtFileNameType", Field.Choice, Labels(3, Utils.GDTFormatString));
        }

        protected override void Saved()
        {
            ECGModule.GdtSessionClose();
            ECGModule.GdtSessionOpen(Properties.Settings.Default.gdtDate);
        }
    }

    /// <summary>
    /// The web server the XML reports are posted to.
    /// </summary>
    public class WebServerSetupWindow : SettingsWindow
    {
        public WebServerSetupWindow() : base("Web Server")
        {
            Add("URL", "webServerURL", Field.Text);
            Add("Shared folder", "webServerSharedFolder", Field.Text);
            Add("ID", "webServerID", Field.Text);
            Add("Password", "webServerPassword", Field.Password);
        }
    }

    /// <summary>
    /// The EMR/HIS share and its worklist; saving reopens the worklist session.
    /// </summary>
    public class EMRSetupWindow : SettingsWindow
    {
        public EMRSetupWindow() : base("EMR/HIS")
        {
            Add("IP", "emrIP", Field.Text);
            Add("Shared folder", "emrSharedFolder", Field.Text);
            Add("ID", "emrID", Field.Text);
            Add("Password", "emrPassword", Field.Password);
            Add("File format", "emrFormat", Field.Choice, Enum.GetValues(typeof(FileFormatEnum)).Cast<FileFormatEnum>().Select(Utils.FileFormatString).ToArray());
            Add("Use worklist (L/O)", "bwcUse", Field.Check);
            Add("Worklist IP", "bwcIP", Field.Text);
        }

        protected override void Saved()
        {
            ECGModule.OCXWorklistSessionClose();
            ECGModule.OCXWorklistSessionOpen();
        }
    }
}
