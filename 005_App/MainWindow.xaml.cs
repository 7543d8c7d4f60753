using System.Windows;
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
        private readonly ECGReviewAnnuciator _annuciator = new ECGReviewAnnuciator();
        private readonly VetECGReviewAnnuciator _vetAnnuciator = new VetECGReviewAnnuciator();

        public MainWindow()
        {
            InitializeComponent();
            mainFrame.Navigated += (s, e) =>
            {
                printButton.IsEnabled = false;
                annuciatorHost.Content = e.Content is ECGReviewPage ? _annuciator : e.Content is VetECGReviewPage ? _vetAnnuciator : null;
            };
        }

        /// <summary>
        /// Opens the chosen studies of a patient or pet in its review page.
        /// </summary>
        private void studiesButton_Click(object sender, RoutedEventArgs e)
        {
            var chooser = new StudyChooser();
            if (chooser.ShowDialog() != true)
            {
                return;
            }
            IPrintMenu page;
            if (chooser.IsVet)
            {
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
