/*
 * Drives the ECG setup page. The constructor fills the option combo boxes and installs theme
 * brushes and check images as page resources. On load, the page snapshots a subset of the current
 * settings, syncs the background radio buttons and locks the filter and analysis combos for
 * technicians. The background radio handler writes its choice straight into
 * Properties.Settings.Default, and the Unloaded handler saves whatever the settings object holds
 * at that moment. SetDefaultSettings resets options and saves at once, while RestoreSettings rolls
 * back to the load-time snapshot in memory only and depends on a later Save, such as the unload
 * handler.
 */
using System.Windows.Controls;
using System.Windows;
using System.Windows.Media;

namespace ECG
{
    /// <summary>
    /// Interaction logic for ECGSetupPage.xaml
    /// </summary>
    public partial class ECGSetupPage : Page
    {
        /// <summary>
        /// Selects how AddResource reads its content string: as a color for a brush, or as a file
        /// name under the white or black image folder.
        /// </summary>
        private enum ResourceEnum
        {
            ColorBrush,
            PngImageWhite,
            PngImageBlack
        };

        /// <summary>
        /// Snapshot fields, filled by BackupSettings on each load and written back by
        /// RestoreSettings. If RestoreSettings runs before the first Loaded event, these initial
        /// false and 0 values are what it writes.
        /// </summary>
        private bool _autoKeyPrintOut = false;
        private bool _autoKeyStore = false;
        private bool _autoKeyExport = false;
        private bool _recordLeadFault = false;
        private bool _recordQRSSound = false;
        private bool _recordPreview = false;
        private int _recordPreAcquisition = 0;
        private int _displayBackground = 0;
        private bool _displayDemo = false;
        private int _filterBase = 0;
        private int _filterAC = 0;
        private int _filterLPF = 0;
        private int _filterMuscle = 0;
        private int _analysisLevel = 0;
        private int _analysisSTAnalysis = 0;
        private int _analysisRealTime = 0;

        public ECGSetupPage()
        {
            InitializeComponent();
            InitializeTheme();
            // The formatter turns index 0 into Off and any other index into a seconds label, so 5
            // becomes "5 sec". Eleven entries are requested.
            ComboBoxFill.Fill(preAcquisitionComboBox, 11, i => i == 0 ? "Off" : $"{i} sec");
            ComboBoxFill.Fill(baseComboBox, 4, CommonLibs.Utils.BaseString);
            ComboBoxFill.Fill(acComboBox, 3, CommonLibs.Utils.ACString);
            ComboBoxFill.Fill(lpfComboBox, 4, CommonLibs.Utils.LPFString);
            ComboBoxFill.Fill<CommonLibs.RealTimeAnalysisEnum>(muscleComboBox);
            ComboBoxFill.Fill<CommonLibs.LevelAnalysisEnum>(levelComboBox);
            ComboBoxFill.Fill<CommonLibs.STAnalysisEnum>(stAnalysisComboBox);
            ComboBoxFill.Fill<CommonLibs.RealTimeAnalysisEnum>(realtimeComboBox);

            // Loaded and Unloaded can fire again each time the page enters or leaves the visual
            // tree, so the snapshot is retaken and the settings saved on every such change.
            this.Loaded += ECGSetupPage_Loaded;
            this.Unloaded += ECGSetupPage_Unloaded;
        }

        private void ECGSetupPage_Loaded(object sender, RoutedEventArgs e)
        {
            // Runs first on every load, so RestoreSettings rolls back to the state at the most
            // recent load, not at the first one.
            BackupSettings();

            // Both buttons are set from the stored code, so a code matching neither enum value
            // leaves both unchecked.
            gridRadioButton.IsChecked = ECG.Properties.Settings.Default.displayBackground == (int)CommonLibs.BackgroundThemeEnum.Grid;
            blackRadioButton.IsChecked = ECG.Properties.Settings.Default.displayBackground == (int)CommonLibs.BackgroundThemeEnum.Black;

            SetUserRestriction();
        }

        /// <summary>
        /// Only the Technician role is restricted. Nothing here re-enables the combos, so once
        /// disabled they stay that way for this page instance.
        /// </summary>
        private void SetUserRestriction()
        {
            if (ECGModule.User.Role == CommonLibs.UserRoleEnum.Technician) {
                baseComboBox.IsEnabled = false;
                acComboBox.IsEnabled = false;
                lpfComboBox.IsEnabled = false;
                muscleComboBox.IsEnabled = false;
                levelComboBox.IsEnabled = false;
                stAnalysisComboBox.IsEnabled = false;
                realtimeComboBox.IsEnabled = false;
            }
        }

        private void ECGSetupPage_Unloaded(object sender, RoutedEventArgs e)
        {
            // Persists everything currently in the settings object, including values put back by
            // RestoreSettings or changed through the controls.
            ECG.Properties.Settings.Default.Save();
        }

        /// <summary>
        /// Runs once per page instance, from the constructor. A later change of the system's
        /// dark-mode state does not reach a page that already exists.
        /// </summary>
        private void InitializeTheme()
        {
            if (CommonLibs.Utils.IsDarkMode())
            {
                SetDarkTheme();
            }
            else
            {
                SetWhiteTheme();
            }
        }

        private void SetWhiteTheme()
        {
            AddResource(ResourceEnum.ColorBrush, "SettingsBkBrush", "#ffffff");
            AddResource(ResourceEnum.ColorBrush, "SettingTitleBkBrush", "#e9f2f9");
            AddResource(ResourceEnum.ColorBrush, "SettingTitleForeground", "#758fa9");
            AddResource(ResourceEnum.ColorBrush, "SettingsForeground", "#758fa9");
            AddResource(ResourceEnum.ColorBrush, "ComboBoxNormalBorderBrush", "#7e98b2");
            AddResource(ResourceEnum.ColorBrush, "ComboBoxNormalBackgroundBrush", "#ffffff");
            AddResource(ResourceEnum.ColorBrush, "ComboBoxDisabledForegroundBrush", "#888");
            AddResource(ResourceEnum.ColorBrush, "ComboBoxDisabledBackgroundBrush", "#eee");
            AddResource(ResourceEnum.ColorBrush, "ComboBoxDisabledBorderBrush", "#888");
            AddResource(ResourceEnum.ColorBrush, "ComboBoxArrowNormalBrush", "#d9e1e7");
            AddResource(ResourceEnum.ColorBrush, "ComboBoxArrowOverBrush", "#99adc1");
            AddResource(ResourceEnum.ColorBrush, "ComboItemBrush", "#7e98b2");
            AddResource(ResourceEnum.ColorBrush, "DropDownBkBrush", "#ffffff");
            AddResource(ResourceEnum.ColorBrush, "RadioBkBrush", "#ffffff");
            AddResource(ResourceEnum.ColorBrush, "RadioBorderBrush", "#c7d4e1");
            AddResource(ResourceEnum.ColorBrush, "RadioBulletBrush", "#99adc1");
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
            AddResource(ResourceEnum.ColorBrush, "ComboBoxNormalBorderBrush", "#70788e");
            AddResource(ResourceEnum.ColorBrush, "ComboBoxNormalBackgroundBrush", "#cbd2e6");
            AddResource(ResourceEnum.ColorBrush, "ComboBoxDisabledForegroundBrush", "#656a79");
            AddResource(ResourceEnum.ColorBrush, "ComboBoxDisabledBackgroundBrush", "#373c4a");
            AddResource(ResourceEnum.ColorBrush, "ComboBoxDisabledBorderBrush", "#1f222c");
            AddResource(ResourceEnum.ColorBrush, "ComboBoxArrowNormalBrush", "#878c9a");
            AddResource(ResourceEnum.ColorBrush, "ComboBoxArrowOverBrush", "#ffffff");
            AddResource(ResourceEnum.ColorBrush, "ComboItemBrush", "#111319");
            AddResource(ResourceEnum.ColorBrush, "DropDownBkBrush", "#cbd2e6");
            AddResource(ResourceEnum.ColorBrush, "RadioBkBrush", "#cbd2e6");
            AddResource(ResourceEnum.ColorBrush, "RadioBorderBrush", "#70788e");
            AddResource(ResourceEnum.ColorBrush, "RadioBulletBrush", "#373c4a");
            AddResource(ResourceEnum.ColorBrush, "TextF", "#b1b8cc");
            AddResource(ResourceEnum.ColorBrush, "TextO", "#ffffff");
            AddResource(ResourceEnum.ColorBrush, "TextS", "#ffffff");
            AddResource(ResourceEnum.ColorBrush, "TextD", "#565b6a");

            AddBackgroundImages(ResourceEnum.PngImageBlack);
        }

        /// <summary>
        /// Converts the content string to a brush or an image source and stores it in the page's
        /// resource dictionary under the given name. For images, the file name is appended to a
        /// pack URI that points into the ECG assembly's White or Black resource folder; for
        /// example, check-28-x-28.png is loaded from Black for the dark theme.
        /// </summary>
        private void AddResource(ResourceEnum resource, string name, string content)
        {
            switch (resource)
            {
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
        /// Both themes register the same two keys and differ only in the folder the image files
        /// come from.
        /// </summary>
        void AddBackgroundImages(ResourceEnum blackOrWhite)
        {
            AddResource(blackOrWhite, "CheckButton", "check-28-x-28.png");
            AddResource(blackOrWhite, "UncheckButton", "uncheck-28-x-28.png");
        }

        /// <summary>
        /// Both radio buttons share this handler. It ignores sender and reads gridRadioButton
        /// alone, storing Grid when that button is checked and Black otherwise.
        /// </summary>
        private void displayBackgroundRadioButton_Checked(object sender, RoutedEventArgs e)
        {
            ECG.Properties.Settings.Default.displayBackground = (int)(gridRadioButton.IsChecked.Value ? CommonLibs.BackgroundThemeEnum.Grid : CommonLibs.BackgroundThemeEnum.Black);
        }

        /// <summary>
        /// Copies the sixteen auto-key, record, display, filter and analysis settings into the
        /// snapshot fields, and RestoreSettings writes back the same sixteen.
        /// </summary>
        private void BackupSettings()
        {
            _autoKeyPrintOut = Properties.Settings.Default.autoKeyPrintOut;
            _autoKeyStore = Properties.Settings.Default.autoKeyStore;
            _autoKeyExport = Properties.Settings.Default.autoKeyExport;
            _recordLeadFault = Properties.Settings.Default.recordLeadFault;
            _recordQRSSound = Properties.Settings.Default.recordQRSSound;
            _recordPreview = Properties.Settings.Default.recordPreview;
            _recordPreAcquisition = Properties.Settings.Default.recordPreAcquisition;
            _displayBackground = Properties.Settings.Default.displayBackground;
            _displayDemo = Properties.Settings.Default.displayDemo;
            _filterBase = Properties.Settings.Default.filterBase;
            _filterAC = Properties.Settings.Default.filterAC;
            _filterLPF = Properties.Settings.Default.filterLPF;
            _filterMuscle = Properties.Settings.Default.filterMuscle;
            _analysisLevel = Properties.Settings.Default.analysisLevel;
            _analysisSTAnalysis = Properties.Settings.Default.analysisSTAnalysis;
            _analysisRealTime = Properties.Settings.Default.analysisRealTime;

        }

        /// <summary>
        /// Resets pre-acquisition and background in the settings directly. Filter and analysis
        /// values are reset only for non-technician users, matching the combos that
        /// SetUserRestriction disables for technicians. The auto-key, record and demo options are
        /// reset only through their controls' IsChecked here, and then Save persists the settings
        /// object.
        /// </summary>
        public void SetDefaultSettings()
        {
            Properties.Settings.Default.recordPreAcquisition = 0;
            Properties.Settings.Default.displayBackground = 0;

            if (ECGModule.User.Role != CommonLibs.UserRoleEnum.Technician)
            {
                Properties.Settings.Default.filterBase = 2;
                Properties.Settings.Default.filterAC = 2;
                Properties.Settings.Default.filterLPF = 3;
                Properties.Settings.Default.filterMuscle = 0;
                Properties.Settings.Default.analysisLevel = 1;
                Properties.Settings.Default.analysisSTAnalysis = 0;
                Properties.Settings.Default.analysisRealTime = 0;
            }

            autoPrint.IsChecked = false;
            autoStore.IsChecked = true;
            autoExport.IsChecked = false;

            recordLeadFault.IsChecked = true;
            recordQRSSound.IsChecked = false;
            recordPreview.IsChecked = true;

            gridRadioButton.IsChecked = true;
            blackRadioButton.IsChecked = false;

            displayDemo.IsChecked = false;

            Properties.Settings.Default.Save();
        }

        /// <summary>
        /// Writes the snapshot from the latest load back into the in-memory settings without
        /// saving. The values are persisted only by a later Save, such as the one in the Unloaded
        /// handler.
        /// </summary>
        public void RestoreSettings()
        {
            Properties.Settings.Default.autoKeyPrintOut = _autoKeyPrintOut;
            Properties.Settings.Default.autoKeyStore = _autoKeyStore;
            Properties.Settings.Default.autoKeyExport = _autoKeyExport;
            Properties.Settings.Default.recordLeadFault = _recordLeadFault;
            Properties.Settings.Default.recordQRSSound = _recordQRSSound;
            Properties.Settings.Default.recordPreview = _recordPreview;
            Properties.Settings.Default.recordPreAcquisition = _recordPreAcquisition;
            Properties.Settings.Default.displayBackground = _displayBackground;
            Properties.Settings.Default.displayDemo = _displayDemo;
            Properties.Settings.Default.filterBase = _filterBase;
            Properties.Settings.Default.filterAC = _filterAC;
            Properties.Settings.Default.filterLPF = _filterLPF;
            Properties.Settings.Default.filterMuscle = _filterMuscle;
            Properties.Settings.Default.analysisLevel = _analysisLevel;
            Properties.Settings.Default.analysisSTAnalysis = _analysisSTAnalysis;
            Properties.Settings.Default.analysisRealTime = _analysisRealTime;
        }
    }
}
