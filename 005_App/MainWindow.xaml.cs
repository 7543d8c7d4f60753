using System.Windows;
using ECG;
using ECG.FileFormat;

namespace ECGApp
{
    /// <summary>
    /// Hosts the pages in a frame. The print button stays disabled until a page that can print
    /// enables it.
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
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
