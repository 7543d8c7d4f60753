using System.Collections.ObjectModel;

namespace Database
{
    /// <summary>
    /// Where a study is sent. File (the folder export, fileExport 1) shares its number with Pacs:
    /// the two are compared with different settings (fileExport and fileServer).
    /// </summary>
    public enum StudySendIndexEnum
    {
        None = 0,
        Pacs = 1,
        Gdt = 2,
        Web = 3,
        Emr = 4,
        File = 1,
    }

    /// <summary>
    /// One study of a patient to export, from the patient-study listing (ReadPatientStudyRecord).
    /// Key is the patient key; BirthDate is in the configured date format and Sex a gender label.
    /// </summary>
    public class FileListItem : StudyListItem
    {
        public int Key;
        public string ID;
        public string FirstName;
        public string LastName;
        public string BirthDate;
        public string Sex;
        public string AccessNumber;
    }

    public class FileCollection : ObservableCollection<FileListItem>
    {
    }
}
