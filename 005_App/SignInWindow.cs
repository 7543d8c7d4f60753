/*
 * Fills a combo box with the trimmed account names from UserTable, sorted by Name, with the first
 * name preselected. The read uses the table's record count as its row limit, so every name is
 * listed. The callback given to Compose sets DialogResult to true only when a name is selected.
 */
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Database;
using ECG;

namespace ECGApp
{
    /// <summary>
    /// Lets the user pick an account name from UserTable.
    /// </summary>
    public class SignInWindow : DialogWindow
    {
        private readonly ComboBox _names = new ComboBox { Width = 220, Margin = new Thickness(8) };

        public string UserName => _names.SelectedItem as string;

        public SignInWindow() : base("Sign in")
        {
            var db = SecureSQLite3Interface.GetInstance();
            var users = db.ReadRecordFrom("UserTable", null, "ORDER BY Name", 0, db.ReadRecordCountFrom("UserTable"));
            _names.ItemsSource = users.Tables[0].Rows.Cast<DataRow>().Select(r => r.Field<string>("Name").Trim()).ToList();
            _names.SelectedIndex = 0;
            Compose(_names, () => DialogResult = UserName != null);
        }
    }
}
