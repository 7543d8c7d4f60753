using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Database;

namespace ECGApp
{
    /// <summary>
    /// Lets the user pick an account name from UserTable.
    /// </summary>
    public class SignInWindow : Window
    {
        private readonly ComboBox _names = new ComboBox { Width = 220, Margin = new Thickness(8) };

        public string UserName => _names.SelectedItem as string;

        public SignInWindow()
        {
            Title = "Sign in";
            SizeToContent = SizeToContent.WidthAndHeight;
            ResizeMode = ResizeMode.NoResize;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            var db = SecureSQLite3Interface.GetInstance();
            var users = db.ReadRecordFrom("UserTable", null, "ORDER BY Name", 0, db.ReadRecordCountFrom("UserTable"));
            _names.ItemsSource = users.Tables[0].Rows.Cast<DataRow>().Select(r => r.Field<string>("Name").Trim()).ToList();
            _names.SelectedIndex = 0;
            var ok = new Button { Content = "OK", Width = 90, Margin = new Thickness(4), IsDefault = true };
            var cancel = new Button { Content = "Cancel", Width = 90, Margin = new Thickness(4), IsCancel = true };
            ok.Click += (s, e) => DialogResult = UserName != null;
            Content = new StackPanel
            {
                Margin = new Thickness(8),
                Children = { _names, new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right, Children = { ok, cancel } } },
            };
        }
    }
}
