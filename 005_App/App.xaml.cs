using System;
using System.IO;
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
            Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\BIONET\TYR\Data");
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
            ECG.Properties.Settings.Default.Save();
            if (ECGModule.User != null)
            {
                ECGModule.Unload();
            }
            base.OnExit(e);
        }

        /// <summary>
        /// With single sign-on, or while no account exists, the program runs without an account,
        /// with the built-in administrator's role (Anonymous: no UserTable row). Otherwise the
        /// user picks a name and passes PasswordWindow against its stored password; an expired
        /// account is refused.
        /// </summary>
        private static bool SignIn()
        {
            var db = SecureSQLite3Interface.GetInstance();
            if (ECGSettings.IsSingleSignOn || db.ReadRecordCountFrom("UserTable") == 0)
            {
                ECGModule.User = new User { Name = "", Role = UserRoleEnum.Anonymous };
                return true;
            }
            var names = new SignInWindow();
            if (names.ShowDialog() != true)
            {
                return false;
            }
            var user = db.ReadUserInfo(names.UserName);
            if (user.ExpireDate < DateTime.Now)
            {
                MessageBox.Show("This account has expired.", "Sign in");
                return false;
            }
            var password = new PasswordWindow { RealPassword = user.Password };
            password.ShowDialog();
            if (!password.IsPassed)
            {
                return false;
            }
            ECGModule.User = user;
            return true;
        }
    }
}
