/*
 * Builds a themed system settings page and manages the user table shown in its grid. The
 * constructor fills the option combo boxes and registers either light or dark brushes and button
 * images in the page's own resources. Each Loaded hides the race controls in vet mode, copies the
 * current Settings.Default values into private fields for RestoreSettings, reloads the user grid
 * and enables buttons by the logged-in user's role; Unloaded saves Settings.Default. The user grid
 * is refilled through a background task that hands all of its work back to the UI thread, reading
 * "UserTable" in pages of seven rows, newest Id first. The add, edit and delete buttons open modal
 * dialogs and reload the grid afterwards.
 */
using Database;
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using CommonLibs;
using System.Threading.Tasks;
using ECG.Properties;

namespace ECG
{
    /// <summary>
    /// SystemSetupPage.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class SystemSetupPage : Page
    {
        /// <summary>
        /// Selects how AddResource turns its string into a resource: a Color value, a brush, or a
        /// PNG image under the White or Black resource folder.
        /// </summary>
        enum ResourceEnum
        {
            Color,
            ColorBrush,
            PngImageWhite,
            PngImageBlack
        }

        /// <summary>
        /// isVet defaults to false. The theme resources are added here, after InitializeComponent
        /// and before any Loaded event, so each key is added to this page's dictionary exactly once
        /// per instance.
        /// </summary>
        public SystemSetupPage(bool isVet = false)
        {
            _isVet = isVet;
            InitializeComponent();
            InitializeTheme();
            ComboBoxFill.Fill(dateFormatBox, 3, Utils.DateString);
            // The combo index is cast to RaceEnum, so the labels follow that enum's numeric order
            // starting at 0.
            ComboBoxFill.Fill(cbRace, 3, i => Utils.RaceLabelFrom((RaceEnum)i));
            ComboBoxFill.Fill(languageBox, 13, Utils.LanguageString);
            ComboBoxFill.Fill(startPageBox, 5, Utils.StartPageString);
            ComboBoxFill.Fill(autoReturnBox, 3, Utils.AutoReturnPageString);
            ComboBoxFill.Fill<HeightEnum>(heightUnitBox);
            ComboBoxFill.Fill<WeightEnum>(weightUnitBox);
            ComboBoxFill.Fill<RemoveOldFileEnum>(removeOldFileBox);
            ComboBoxFill.Fill<LeadNotationEnum>(leadNotationBox);
            ComboBoxFill.Fill(standbyBox, 4, Utils.TimeString);
            ComboBoxFill.Fill(shutdownBox, 4, Utils.TimeString);
            // Two entries: index 0 is labelled "SSO On" and index 1 is labelled "SSO Off".
            ComboBoxFill.Fill(ssoBox, 2, i => i == 0 ? "SSO On" : "SSO Off");

            // Loaded and Unloaded can fire more than once for a page that is navigated away from
            // and back to. The backup, grid reload and button update therefore repeat on every
            // load, and the save repeats on every unload.
            Loaded += SystemSetupPage_Loaded;
            Unloaded += SystemSetupPage_Unloaded;

            _isVet = isVet;
        }

        /// <summary>
        /// The backup is taken on every load, so RestoreSettings returns the values as they were
        /// when the page last appeared, not when it was constructed.
        /// </summary>
        private void SystemSetupPage_Loaded(object sender, RoutedEventArgs e)
        {
            lbRace.Visibility = _isVet ? Visibility.Collapsed : Visibility.Visible;
            cbRace.Visibility = _isVet ? Visibility.Collapsed : Visibility.Visible;

            BackupSettings();
            UpdateUserList();
            // The grid has not been refilled yet at this point. The background job's
            // Dispatcher.Invoke cannot run until this UI-thread handler returns, so the buttons
            // are set against the grid's current, possibly empty, selection. They are set again
            // when the selection changes.
            UpdateButtonStatus();
        }

        private void SystemSetupPage_Unloaded(object sender, RoutedEventArgs e)
        {
            // Persists whatever Settings.Default holds at unload, including values changed through
            // the page or written back by RestoreSettings.
            Settings.Default.Save();
        }

        private void InitializeTheme()
        {
            if (Utils.IsDarkMode() == false)
            {
                SetWhiteTheme();
            }
            else
            {
                SetDarkTheme();
            }
        }

        /// <summary>
        /// Registers exactly the same key set as SetDarkTheme, so XAML that looks these keys up
        /// resolves in either mode; only the colour values and image folder differ.
        /// </summary>
        private void SetWhiteTheme()
        {
            AddResource(ResourceEnum.ColorBrush, "SettingsBkBrush", "#ffffff");
            AddResource(ResourceEnum.ColorBrush, "SettingTitleBkBrush", "#e9f2f9");
            AddResource(ResourceEnum.ColorBrush, "SettingTitleForeground", "#758fa9");
            AddResource(ResourceEnum.ColorBrush, "SettingsForeground", "#758fa9");

            AddResource(ResourceEnum.ColorBrush, "TableBkBrush", "#f0f4f6");
            AddResource(ResourceEnum.ColorBrush, "TableTxtBrush", "#758fa9");
            AddResource(ResourceEnum.ColorBrush, "TableHighTxtBrush", "#758fa9");
            AddResource(ResourceEnum.ColorBrush, "TableHighBkBrush", "#e5f4fc");
            // These two are registered as Color values rather than brushes, so they can only be
            // used where a Color is expected.
            AddResource(ResourceEnum.Color, "TableHeaderBkStart", "#f0f4f6");
            AddResource(ResourceEnum.Color, "TableHeaderBkEnd", "#d9e1e7");
            AddResource(ResourceEnum.ColorBrush, "TableHeaderTxtBrush", "#80a8d0");
            AddResource(ResourceEnum.ColorBrush, "ARowBkBrush", "#ffffff");
            AddResource(ResourceEnum.ColorBrush, "BRowBkBrush", "#f5f8fa");

            AddResource(ResourceEnum.ColorBrush, "ComboBoxNormalBorderBrush", "#7e98b2");
            AddResource(ResourceEnum.ColorBrush, "ComboBoxNormalBackgroundBrush", "#ffffff");
            // WPF colour strings accept the three-digit #rgb shorthand, so "#888" is read as
            // #888888.
            AddResource(ResourceEnum.ColorBrush, "ComboBoxDisabledForegroundBrush", "#888");
            AddResource(ResourceEnum.ColorBrush, "ComboBoxDisabledBackgroundBrush", "#eee");
            AddResource(ResourceEnum.ColorBrush, "ComboBoxDisabledBorderBrush", "#888");
            AddResource(ResourceEnum.ColorBrush, "ComboBoxArrowNormalBrush", "#d9e1e7");
            AddResource(ResourceEnum.ColorBrush, "ComboBoxArrowOverBrush", "#99adc1");
            AddResource(ResourceEnum.ColorBrush, "ComboItemBrush", "#7e98b2");
            AddResource(ResourceEnum.ColorBrush, "DropDownBkBrush", "#ffffff");

            AddResource(ResourceEnum.ColorBrush, "TextBoxFrBrush", "#758fa9");
            AddResource(ResourceEnum.ColorBrush, "TextBoxBkBrush", "#ffffff");
            AddResource(ResourceEnum.ColorBrush, "TextBoxBdBrush", "#7e98b2");

            AddResource(ResourceEnum.ColorBrush, "TextF", "#758fa9");
            AddResource(ResourceEnum.ColorBrush, "TextO", "#ffffff");
            AddResource(ResourceEnum.ColorBrush, "TextS", "#ffffff");
            AddResource(ResourceEnum.ColorBrush, "TextD", "#ffffff");

            AddBackgroundImages(ResourceEnum.PngImageWhite);
        }

        private void SetDarkTheme()
        {
            AddResource(ResourceEnum.ColorBrush, "SettingsBkBrush", "#494f5e");
            AddResource(ResourceEnum.ColorBrush, "SettingTitleBkBrush", "#272b36");
            AddResource(ResourceEnum.ColorBrush, "SettingTitleForeground", "#b1b8cc");
            AddResource(ResourceEnum.ColorBrush, "SettingsForeground", "#d6dbe9");

            AddResource(ResourceEnum.ColorBrush, "TableBkBrush", "#585e6e");
            AddResource(ResourceEnum.ColorBrush, "TableTxtBrush", "#b1b8cc");
            AddResource(ResourceEnum.ColorBrush, "TableHighTxtBrush", "#d6dbe9");
            AddResource(ResourceEnum.ColorBrush, "TableHighBkBrush", "#273c7c");
            AddResource(ResourceEnum.Color, "TableHeaderBkStart", "#585e6e");
            AddResource(ResourceEnum.Color, "TableHeaderBkEnd", "#383e4b");
            AddResource(ResourceEnum.ColorBrush, "TableHeaderTxtBrush", "#abbdf2");
            AddResource(ResourceEnum.ColorBrush, "ARowBkBrush", "#585e6e");
            AddResource(ResourceEnum.ColorBrush, "BRowBkBrush", "#494f5e");

            AddResource(ResourceEnum.ColorBrush, "ComboBoxNormalBorderBrush", "#70788e");
            AddResource(ResourceEnum.ColorBrush, "ComboBoxNormalBackgroundBrush", "#cbd2e6");
            AddResource(ResourceEnum.ColorBrush, "ComboBoxDisabledForegroundBrush", "#656a79");
            AddResource(ResourceEnum.ColorBrush, "ComboBoxDisabledBackgroundBrush", "#373c4a");
            AddResource(ResourceEnum.ColorBrush, "ComboBoxDisabledBorderBrush", "#1f222c");
            AddResource(ResourceEnum.ColorBrush, "ComboBoxArrowNormalBrush", "#878c9a");
            AddResource(ResourceEnum.ColorBrush, "ComboBoxArrowOverBrush", "#ffffff");
            AddResource(ResourceEnum.ColorBrush, "ComboItemBrush", "#111319");
            AddResource(ResourceEnum.ColorBrush, "DropDownBkBrush", "#cbd2e6");

            AddResource(ResourceEnum.ColorBrush, "TextBoxFrBrush", "#111319");
            AddResource(ResourceEnum.ColorBrush, "TextBoxBkBrush", "#cbd2e6");
            AddResource(ResourceEnum.ColorBrush, "TextBoxBdBrush", "#70788e");

            AddResource(ResourceEnum.ColorBrush, "TextF", "#b1b8cc");
            AddResource(ResourceEnum.ColorBrush, "TextO", "#ffffff");
            AddResource(ResourceEnum.ColorBrush, "TextS", "#ffffff");
            AddResource(ResourceEnum.ColorBrush, "TextD", "#565b6a");

            AddBackgroundImages(ResourceEnum.PngImageBlack);
        }

        private void AddResource(ResourceEnum resource, string name, string content)
        {
            switch (resource)
            {
                case ResourceEnum.Color:
                    Resources.Add(name, (Color)ColorConverter.ConvertFromString(content));
                    break;

                case ResourceEnum.ColorBrush:
                    Resources.Add(name, new BrushConverter().ConvertFrom(content));
                    break;

                case ResourceEnum.PngImageWhite:
                    Resources.Add(name, new ImageSourceConverter().ConvertFromString("pack://application:,,,/ECG;component/Resources/White/" + content));
                    break;

                case ResourceEnum.PngImageBlack:
                    Resources.Add(name, new ImageSourceConverter().ConvertFromString("pack://application:,,,/ECG;component/Resources/Black/" + content));
                    break;
            }
        }

        /// <summary>
        /// Adds the four button state images under fixed keys. The argument only picks the folder,
        /// so XAML uses the same key names in both themes.
        /// </summary>
        private void AddBackgroundImages(ResourceEnum blackOrWhite)
        {
            AddResource(blackOrWhite, "ButtonEU", "button-208-x-48-default.png");
            AddResource(blackOrWhite, "ButtonEC", "button-208-x-48-select.png");
            AddResource(blackOrWhite, "ButtonO", "button-208-x-48-over.png");
            AddResource(blackOrWhite, "ButtonD", "button-208-x-48-disable.png");
        }

        /// <summary>
        /// Snapshots the fifteen persisted settings into fields. RestoreSettings writes these same
        /// fields back in the same groups, so a setting added to one method must also be added to
        /// the other.
        /// </summary>
        private void BackupSettings()
        {
            this._generalLanguage = Settings.Default.generalLanguage;
            this._generalStartOption = Settings.Default.generalStartOption;
            this._generalAutoReturn = Settings.Default.generalAutoReturn;
            this._generalDateFormat = Settings.Default.generalDateFormat;
            this._generalHeightUnit = Settings.Default.generalHeightUnit;
            this._generalWeightUnit = Settings.Default.generalWeightUnit;
            this._generalRaceDefault = Settings.Default.generalRaceDefault;
            this._generalRemoveOldFile = Settings.Default.generalRemoveOldFile;
            this._generalLeadNotation = Settings.Default.generalLeadNotation;

            this._hospitalName = Settings.Default.hospitalName;
            this._doctorName = Settings.Default.doctorName;
            this._location = Settings.Default.location;

            this._securityAutoStandby = Settings.Default.securityAutoStandby;
            this._securityAutoShutdown = Settings.Default.securityAutoShutdown;
            this._securitySSO = Settings.Default.securitySSO;
        }

        /// <summary>
        /// Sets every integer setting to 0 and the three text settings to null, then saves
        /// immediately. The backup fields are left unchanged, so a later RestoreSettings brings
        /// back the values captured at the last load.
        /// </summary>
        public void SetDefaultSettings()
        {
            Settings.Default.generalLanguage = 0;
            Settings.Default.generalStartOption = 0;
            Settings.Default.generalAutoReturn = 0;
            Settings.Default.generalDateFormat = 0;
            Settings.Default.generalHeightUnit = 0;
            Settings.Default.generalWeightUnit = 0;
            Settings.Default.generalRaceDefault = 0;
            Settings.Default.generalRemoveOldFile = 0;
            Settings.Default.generalLeadNotation = 0;

            Settings.Default.hospitalName = null;
            Settings.Default.doctorName = null;
            Settings.Default.location = null;

            Settings.Default.securityAutoStandby = 0;
            Settings.Default.securityAutoShutdown = 0;
            Settings.Default.securitySSO = 0;

            Settings.Default.Save();
        }

        /// <summary>
        /// Only assigns the values and does not call Save. They reach storage when the page unloads
        /// or when some other code saves Settings.Default.
        /// </summary>
        public void RestoreSettings()
        {
            Settings.Default.generalLanguage = this._generalLanguage;
            Settings.Default.generalStartOption = this._generalStartOption;
            Settings.Default.generalAutoReturn = this._generalAutoReturn;
            Settings.Default.generalDateFormat = this._generalDateFormat;
            Settings.Default.generalHeightUnit = this._generalHeightUnit;
            Settings.Default.generalWeightUnit = this._generalWeightUnit;
            Settings.Default.generalRaceDefault = this._generalRaceDefault;
            Settings.Default.generalRemoveOldFile = this._generalRemoveOldFile;
            Settings.Default.generalLeadNotation = this._generalLeadNotation;

            Settings.Default.hospitalName = this._hospitalName;
            Settings.Default.doctorName = this._doctorName;
            Settings.Default.location = this._location;

            Settings.Default.securityAutoStandby = this._securityAutoStandby;
            Settings.Default.securityAutoShutdown = this._securityAutoShutdown;
            Settings.Default.securitySSO = this._securitySSO;
        }

        /// <summary>
        /// Set in the constructor. Read on each load to collapse the race label and combo box when
        /// true.
        /// </summary>
        bool _isVet;
        /// <summary>
        /// Backup copies of the settings, filled by BackupSettings and used only by
        /// RestoreSettings.
        /// </summary>
        int _generalLanguage;
        int _generalStartOption;
        int _generalAutoReturn;
        int _generalDateFormat;
        int _generalHeightUnit;
        int _generalWeightUnit;
        int _generalRaceDefault;
        int _generalRemoveOldFile;
        int _generalLeadNotation;

        String _hospitalName;
        String _doctorName;
        String _location;

        int _securityAutoStandby;
        int _securityAutoShutdown;
        int _securitySSO;

        /// <summary>
        /// Number of rows requested per database read while filling the grid.
        /// </summary>
        const int _UserListGridPageSize = 7;
        /// <summary>
        /// Read on the UI thread before the job starts; the job uses it as the loop bound.
        /// </summary>
        private long _userlistCount;
        /// <summary>
        /// The same collection instance stays the grid's ItemsSource. Each reload clears it and
        /// refills it rather than replacing it.
        /// </summary>
        private UserCollection _userCollection = new UserCollection();
        private void UpdateUserList()
        {
            var db = SecureSQLite3Interface.GetInstance();

            // Read a record count
            //
            _userlistCount = db.ReadRecordCountFrom("UserTable");
            UserDataGrid.ItemsSource = _userCollection;
            // The task body immediately invokes back onto the dispatcher, so the reads and the
            // filling run on the UI thread. The task only defers them until the current handler
            // returns. Each queued job clears and refills the collection inside one Invoke, so
            // overlapping reloads never interleave rows.
            Task.Run(() => UserlistCollectionJob(db));
        }

        private void UserlistCollectionJob(SecureSQLite3Interface db)
        {
            this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
            {
                _userCollection.Clear();

                // The date format is read when the job runs, so dates follow the setting current
                // at that moment.
                var dateFormat = Utils.GetDateFormat((DateFormatEnum)Properties.Settings.Default.generalDateFormat);

                // i advances by the page size. For 15 records, the reads use offsets 0, 7 and 14
                // and return 7, 7 and 1 rows. With a count of 0 the loop does not run and the grid
                // stays empty after the Clear.
                for (int i = 0; i < _userlistCount; i += _UserListGridPageSize)
                {
                    // Read one page of records for each iteration
                    //
                    var dataSet = db.ReadRecordFrom("UserTable", null, "ORDER BY Id DESC", i, _UserListGridPageSize);
                    // Skips a page whose DataSet came back with no tables.
                    if (dataSet.Tables.Count > 0)
                    {
                        // Iterate DataRow of DataTable
                        //
                        foreach (DataRow row in dataSet?.Tables[0].Rows)
                        {
                            var id = row.Field<int>("Id");
                            // Name and password are trimmed of surrounding whitespace before they
                            // are stored in the list item.
                            var name = row.Field<string>("Name").Trim();
                            var pw = row.Field<string>("Password").Trim();
                            // The stored integer is cast to UserRoleEnum. UserRoleLabelFrom throws
                            // for any role other than Admin, Physician or Technician.
                            var roleVal = (UserRoleEnum)row.Field<int>("Role");
                            var role = UserRoleLabelFrom(roleVal);
                            var creation = row.Field<DateTime>("CreationDate");
                            var expire = row.Field<DateTime>("ExpireDate");
                            // Only the date part is shown as text. The full DateTime values are
                            // kept in Creation and Expire so the delete handler can rebuild the
                            // User from them.
                            var createStr = creation.Date.ToString(dateFormat);
                            var expireStr = expire.Date.ToString(dateFormat);

                            _userCollection.Add(new UserListItem()
                            {
                                IsChecked = false,
                                Id = id,
                                Name = name,
                                Password = pw,
                                Role = role,
                                RoleVal = roleVal,
                                CreationDate = createStr,
                                ExpireDate = expireStr,
                                Creation = creation,
                                Expire = expire,
                            });
                        }
                    }
                }
            }));
        }

        /// <summary>
        /// Maps the three listed roles to localized resource strings. Any other value, including
        /// Anonymous, throws NotImplementedException.
        /// </summary>
        private string UserRoleLabelFrom(UserRoleEnum role)
        {
            switch (role)
            {
                case UserRoleEnum.Admin:
                    return Properties.Resources.ADMIN;
                case UserRoleEnum.Physician:
                    return Properties.Resources.PHYSICIAN;
                case UserRoleEnum.Technician:
                    return Properties.Resources.TECHNICIAN;
                default:
                    throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Refreshes the user grid on a combo selection change, but only once the page is loaded.
        /// Before that, the Loaded handler performs the first refresh.
        /// </summary>
        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this.IsLoaded)
            {
                UpdateUserList();
            }
        }

        /// <summary>
        /// Clears the button's checked state so it does not stay latched. ShowDialog blocks until
        /// the setup window closes, and the grid is then reloaded to show any added user.
        /// </summary>
        private void AddButton_Click(object sender, RoutedEventArgs e)
        {
            AddButton.IsChecked = false;

            UserSetupWindow userSetupWindow = new UserSetupWindow();
            userSetupWindow.ShowDialog();
            UpdateUserList();
        }

        /// <summary>
        /// Editing first requires the logged-in user's password. PasswordWindow compares input
        /// against RealPassword, and only IsPassed true continues. The selected row is handed to
        /// the setup window. UpdateButtonStatus keeps this button disabled when no row is selected.
        /// </summary>
        private void EditButton_Click(object sender, RoutedEventArgs e)
        {
            EditButton.IsChecked = false;

            PasswordWindow passwordWindow = new PasswordWindow();
            passwordWindow.RealPassword = ECGModule.User.Password;
            passwordWindow.ShowDialog();
            if (passwordWindow.IsPassed == true)
            {
                var item = (UserListItem)UserDataGrid.SelectedItem;

                UserSetupWindow userSetupWindow = new UserSetupWindow();
                userSetupWindow.User = item;
                userSetupWindow.ShowDialog();
                UpdateUserList();
            }
        }

        /// <summary>
        /// Also password-gated. The User passed to DeleteRecord is rebuilt from the selected row's
        /// name, password, role and full creation and expiry dates; the row's Id is not copied into
        /// it. The grid is reloaded afterwards.
        /// </summary>
        private void DeleteButton_Click(object sender, RoutedEventArgs e)
        {
            DeleteButton.IsChecked = false;

            PasswordWindow passwordWindow = new PasswordWindow();
            passwordWindow.RealPassword = ECGModule.User.Password;
            passwordWindow.ShowDialog(); 
            if (passwordWindow.IsPassed == true)
            {
                var item = (UserListItem)UserDataGrid.SelectedItem;
                var items = new List<User>()
                {
                    new User()
                    {
                        Name = item.Name,
                        Password = item.Password,
                        Role = item.RoleVal,
                        CreationDate = item.Creation,
                        ExpireDate = item.Expire,
                    }
                };

                ECGModule.DB.DeleteRecord(items);

                UpdateUserList();
            }
        }

        /// <summary>
        /// Anonymous and Admin users get add, plus edit and delete whenever a row is selected. For
        /// Anonymous, SSO is enabled only if UserTable has at least one record; for Admin, it is
        /// always enabled. Every other role has delete and SSO disabled. Edit is enabled only when
        /// the selected row's name equals the logged-in user's name, and add is enabled only when
        /// no admin user exists.
        /// </summary>
        private void UpdateButtonStatus()
        {
            if (ECGModule.User.Role == UserRoleEnum.Anonymous)
            {
                UpdateUserInfoEditable();

                ssoBox.IsEnabled = ECGModule.DB.ReadRecordCountFrom("UserTable") > 0;
            }
            else if (ECGModule.User.Role == UserRoleEnum.Admin)
            {
                UpdateUserInfoEditable();

                ssoBox.IsEnabled = true;
            }
            else
            {
                var equal = false;

                if (UserDataGrid.SelectedIndex >= 0)
                {
                    var currentUser = ((UserListItem)UserDataGrid.SelectedItem).Name;

                    if (currentUser == ECGModule.User.Name)
                    {
                        equal = true;
                    }
                }

                AddButton.IsEnabled = false;
                // The non-short-circuit & evaluates both operands. For these two bools the result
                // is the same as with &&.
                EditButton.IsEnabled = UserDataGrid.SelectedIndex >= 0 & equal == true;
                DeleteButton.IsEnabled = false;

                ssoBox.IsEnabled = false;

                // This overrides the false set a few lines above. Add ends up enabled exactly when
                // the database reports no admin user.
                AddButton.IsEnabled = !ECGModule.DB.IsExistAdminUser();
            }
        }

        /// <summary>
        /// Add is always enabled here. Edit and delete follow whether the grid has a selected row.
        /// </summary>
        private void UpdateUserInfoEditable()
        {
            AddButton.IsEnabled = true;

            if (UserDataGrid.SelectedIndex >= 0)
            {
                EditButton.IsEnabled = true;
                DeleteButton.IsEnabled = true;
            }
            else
            {
                EditButton.IsEnabled = false;
                DeleteButton.IsEnabled = false;
            }
        }
        /// <summary>
        /// Re-evaluates button states because edit and delete depend on the selected row and, for
        /// non-admin roles, on that row's name.
        /// </summary>
        private void UserDataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            UpdateButtonStatus();
        }

    }
}
