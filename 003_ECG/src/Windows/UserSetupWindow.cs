using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using CommonLibs;
using Database;

namespace ECG
{
    /// <summary>
    /// Adds a user (User is null) or edits one (the name stays): password, role and how long the
    /// account is valid from now. The password is stored as its SHA1 hash; an empty password
    /// keeps the old one when editing. Only an administrator changes a role.
    /// </summary>
    public class UserSetupWindow : DialogWindow
    {
        private static readonly UserRoleEnum[] Roles = { UserRoleEnum.Admin, UserRoleEnum.Physician, UserRoleEnum.Technician };

        private readonly TextBox _name = new TextBox();
        private readonly PasswordBox _password = new PasswordBox();
        private readonly PasswordBox _confirm = new PasswordBox();
        private readonly ComboBox _role = new ComboBox { ItemsSource = Roles.Select(Utils.LabelFrom).ToArray(), SelectedIndex = 2 };
        private readonly ComboBox _validity = new ComboBox { ItemsSource = Enum.GetValues(typeof(ValidityPeriodEnum)).Cast<ValidityPeriodEnum>().Select(v => $"{Utils.MonthsFrom(v)} months").ToArray(), SelectedIndex = 2 };
        private readonly TextBlock _message = new TextBlock { Foreground = System.Windows.Media.Brushes.Red, Margin = new Thickness(0, 4, 0, 4) };
        private UserListItem _user;

        public UserListItem User
        {
            get => _user;
            set
            {
                _user = value;
                _name.Text = value?.Name;
                _name.IsEnabled = value == null;
                _role.SelectedIndex = value == null ? 2 : Array.IndexOf(Roles, value.RoleVal);
                _role.IsEnabled = ECGModule.User.Role == UserRoleEnum.Admin || ECGModule.User.Role == UserRoleEnum.Anonymous;
            }
        }

        public UserSetupWindow() : base("User")
        {
            var grid = new Grid { Margin = new Thickness(12) };
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(220) });
            var rows = new (string, Control)[] { ("Name", _name), ("Password", _password), ("Confirm", _confirm), ("Role", _role), ("Valid for", _validity) };
            foreach (var (label, control) in rows)
            {
                var row = grid.RowDefinitions.Count;
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                var text = new TextBlock { Text = label, Margin = new Thickness(0, 4, 12, 4) };
                control.Margin = new Thickness(0, 4, 0, 4);
                Grid.SetRow(text, row);
                Grid.SetRow(control, row);
                Grid.SetColumn(control, 1);
                grid.Children.Add(text);
                grid.Children.Add(control);
            }
            Compose(new StackPanel { Children = { grid, _message } }, Save);
        }

        private void Save()
        {
            var db = SecureSQLite3Interface.GetInstance();
            if (_password.Password != _confirm.Password)
            {
                _message.Text = "The passwords differ.";
                return;
            }
            var now = DateTime.Now;
            var user = new User
            {
                Name = _name.Text.Trim(),
                Password = _password.Password.Length > 0 ? Utils.GetSHA1HashString(_password.Password) : _user?.Password,
                Role = Roles[_role.SelectedIndex],
                CreationDate = _user?.Creation ?? now,
                ExpireDate = now.AddMonths(Utils.MonthsFrom((ValidityPeriodEnum)_validity.SelectedIndex)),
            };
            if (_user == null)
            {
                if (user.Name.Length == 0 || user.Password == null)
                {
                    _message.Text = "Enter a name and a password.";
                    return;
                }
                if (db.IsExistSameUserName(user.Name))
                {
                    _message.Text = "That name is taken.";
                    return;
                }
                db.CreateRecord(user);
            }
            else
            {
                db.UpdateRecord(user);
            }
            DialogResult = true;
        }
    }
}
