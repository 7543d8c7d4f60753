/*
 * Hosts every page in mainFrame and keeps the toolbar in step with the page that is showing. After
 * each navigation, the Navigated handler does three things: it turns printing off, shows the
 * default and restore buttons only on the three setup pages, and puts the matching annuciator into
 * annuciatorHost. The studies button runs a StudyChooser dialog, and its result either goes to
 * Export or builds a review page whose SetEnable event drives the print button. The default,
 * restore and print buttons act on whatever page mainFrame holds at the moment of the click.
 */
using System.Data;
using System.IO;
using System.Linq;
using System.Windows;
using CommonLibs;
using Database;
using ECG;
using ECG.FileFormat;
using ECG.Print;

namespace ECGApp
{
    /// <summary>
    /// Hosts the pages in a frame. The print button stays disabled until a page that can print
    /// enables it.
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Created once per window, so every ECGReviewPage built here gets this same instance and
        /// starts its ViewMode from this instance's Mode; _vetAnnuciator plays the same part for
        /// VetECGReviewPage.
        /// </summary>
        private readonly ECGReviewAnnuciator _annuciator = new ECGReviewAnnuciator();
        private readonly VetECGReviewAnnuciator _vetAnnuciator = new VetECGReviewAnnuciator();

        public MainWindow()
        {
            InitializeComponent();
            // Runs after every navigation, including the ones this class starts, and rebuilds the
            // toolbar state from the page in e.Content.
            mainFrame.Navigated += (s, e) =>
            {
                // Printing starts off on each page; only review pages opened by
                // studiesButton_Click have SetEnable hooked to turn it back on.
                printButton.IsEnabled = false;
                var setup = e.Content is ECGSetupPage || e.Content is FileSetupPage || e.Content is SystemSetupPage;
                defaultButton.Visibility = restoreButton.Visibility = setup ? Visibility.Visible : Visibility.Collapsed;
                // A review page gets its matching annuciator, and any other page leaves the host
                // empty.
                annuciatorHost.Content = e.Content is ECGReviewPage ? _annuciator : e.Content is VetECGReviewPage ? _vetAnnuciator : null;
            };
        }

        /// <summary>
        /// Opens the chosen studies of a patient or pet in its review page.
        /// </summary>
        private void studiesButton_Click(object sender, RoutedEventArgs e)
        {
            var chooser = new StudyChooser();
            // ShowDialog returns a bool?, so both false and null (closed with no choice) end here.
            if (chooser.ShowDialog() != true)
            {
                return;
            }
            if (chooser.Export)
            {
                Export(chooser);
                return;
            }
            IPrintMenu page;
            if (chooser.IsVet)
            {
                // The record is read by the chooser's key and stored on ECGModule.Pet as well as
                // given to the page; the patient branch does the same with ECGModule.Patient.
                ECGModule.Pet = ECGModule.DB.ReadPetInfo(chooser.Key);
                page = new VetECGReviewPage { Pet = ECGModule.Pet, Collection = chooser.Collection, SelectedFileList = chooser.Selected, Annuciator = _vetAnnuciator, ViewMode = _vetAnnuciator.Mode };
            }
            else
            {
                ECGModule.Patient = ECGModule.DB.ReadPatientInfo(chooser.Key);
                page = new ECGReviewPage { Patient = ECGModule.Patient, Collection = chooser.Collection, SelectedFileList = chooser.Selected, Annuciator = _annuciator, ViewMode = _annuciator.Mode };
            }
            page.SetEnable += enable => printButton.IsEnabled = enable;
            mainFrame.Navigate(page);
        }

        /// <summary>
        /// Sends the chosen studies to the export target; each study's outcome shows in the
        /// status text.
        /// </summary>
        private void Export(StudyChooser chooser)
        {
            // Every study row is read, with the StudyTable record count as the row limit, and the
            // rows are matched to the selection in memory below.
            var db = ECGModule.DB;
            var rows = chooser.IsVet
                ? db.ReadPetStudyRecord("", 0, db.ReadRecordCountFrom("StudyTable"))
                : db.ReadPatientStudyRecord("", 0, db.ReadRecordCountFrom("StudyTable"));
            var dateFormat = Utils.GetDateFormat(ECGSettings.DateFormat);
            var files = new FileCollection();
            foreach (var study in chooser.Selected)
            {
                // A row matches on the owner key and the trimmed RecordFile; a chosen study with
                // no matching row is skipped, so the export can hold fewer files than were picked.
                var row = rows.Tables[0].Rows.Cast<DataRow>().FirstOrDefault(r => r.Field<int>("Key") == chooser.Key && r.Field<string>("RecordFile").Trim() == study.FileName);
                if (row == null)
                {
                    continue;
                }
                // Pet rows fill the same fields as patient rows: Name goes to FirstName, Client to
                // LastName, and Sex stays empty. ?.Trim keeps a null text column null.
                files.Add(new FileListItem
                {
                    Key = chooser.Key,
                    ID = (chooser.IsVet ? row.Field<string>("PetId") : row.Field<string>("PatientId"))?.Trim(),
                    FirstName = (chooser.IsVet ? row.Field<string>("Name") : row.Field<string>("FirstName"))?.Trim(),
                    LastName = (chooser.IsVet ? row.Field<string>("Client") : row.Field<string>("LastName"))?.Trim(),
                    BirthDate = row.Field<System.DateTime>("Birthday").ToString(dateFormat),
                    Sex = chooser.IsVet ? "" : Utils.GenderLabelFrom(row.Field<int>("Gender")),
                    AccessNumber = row.Field<string>("AccessNum")?.Trim(),
                    FileName = study.FileName,
                    CreationTime = study.CreationTime,
                    Period = study.Period,
                    Id = study.Id,
                });
            }
            // The retry queue comes from whichever review page is showing; when neither is shown,
            // RetryQueueControl is null.
            var exporter = new FileExporter { FileList = files, RetryQueueControl = (mainFrame.Content as ECGReviewPage)?.retryQueue ?? (mainFrame.Content as VetECGReviewPage)?.retryQueue };
            // Dispatcher.Invoke runs the text update on the window's thread, whatever thread
            // raises the status.
            exporter.SendStatusHandler += (file, status) => Dispatcher.Invoke(() => statusText.Text = $"{Path.GetFileName(file?.FileName)}: {status}");
            exporter.Start(StudySendTriggerEnum.ExportButton, chooser.IsVet);
        }

        /// <summary>
        /// Resets the shown setup page's settings to their defaults.
        /// </summary>
        private void defaultButton_Click(object sender, RoutedEventArgs e)
        {
            // Only these three page types react; on any other page the click does nothing.
            switch (mainFrame.Content)
            {
                case ECGSetupPage page: page.SetDefaultSettings(); break;
                case FileSetupPage page: page.SetDefaultSettings(); break;
                case SystemSetupPage page: page.SetDefaultSettings(); break;
            }
        }

        /// <summary>
        /// Puts back the shown setup page's settings as they were when it opened, and reopens it
        /// so its controls show them.
        /// </summary>
        private void restoreButton_Click(object sender, RoutedEventArgs e)
        {
            // RestoreSettings runs on the shown page first, so the fresh page of the same type is
            // built after the settings are put back.
            switch (mainFrame.Content)
            {
                case ECGSetupPage page: page.RestoreSettings(); mainFrame.Navigate(new ECGSetupPage()); break;
                case FileSetupPage page: page.RestoreSettings(); mainFrame.Navigate(new FileSetupPage()); break;
                case SystemSetupPage page: page.RestoreSettings(); mainFrame.Navigate(new SystemSetupPage()); break;
            }
        }

        /// <summary>
        /// Does nothing when the shown page does not implement IPrintMenu.
        /// </summary>
        private void printButton_Click(object sender, RoutedEventArgs e)
        {
            (mainFrame.Content as IPrintMenu)?.PrintMenuSelected();
        }

        private void ecgSetupButton_Click(object sender, RoutedEventArgs e)
        {
            mainFrame.Navigate(new ECGSetupPage());
        }

        private void fileSetupButton_Click(object sender, RoutedEventArgs e)
        {
            mainFrame.Navigate(new FileSetupPage());
        }

        private void systemSetupButton_Click(object sender, RoutedEventArgs e)
        {
            mainFrame.Navigate(new SystemSetupPage());
        }
    }
}
