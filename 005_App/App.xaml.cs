using System.Windows;

namespace ECGApp
{
    /// <summary>
    /// The program's start: opens the main window, which hosts the pages.
    /// </summary>
    public partial class App : Application
    {
    }
}
