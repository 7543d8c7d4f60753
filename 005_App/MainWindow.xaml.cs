using System.Windows;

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
    }
}
