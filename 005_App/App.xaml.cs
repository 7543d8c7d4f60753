using System.Windows;
using CommonLibs;
using Database;
using ECG;

namespace ECGApp
{
    /// <summary>
    /// The program's start: signs the user in, starts the live pipeline and opens the main
    /// window, which hosts the pages; on exit the pipeline and stores are closed.
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            ShutdownMode = ShutdownMode.OnExplicitShutdown;
            if (!SignIn())
            {
                Shutdown();
                return;
            }
            ECGModule.Load();
            ShutdownMode = ShutdownMode.OnMainWindowClose;
            MainWindow = new MainWindow();
            MainWindow.Show();
        }

        protected override void OnExit(ExitEventArgs e)
        {
            if (ECGModule.User != null)
            {
                ECGModule.Unload();
            }
            base.OnExit(e);
        }

        /// <summary>
        /// With single sign-on the program runs without an account, with the built-in
        /// administrator's role (Anonymous: no UserTable row).
        /// </summary>
        private static bool SignIn()
        {
            if (ECGSettings.IsSingleSignOn)
            {
                ECGModule.User = new User { Name = "", Role = UserRoleEnum.Anonymous };
                return true;
            }
            return false;
        }
    }
}
