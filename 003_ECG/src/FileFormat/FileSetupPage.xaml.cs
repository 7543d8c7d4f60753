/*
 * A WPF settings page for file handling: the file server type, the export target and format, and
 * DICOM colour order and image options, all stored in Properties.Settings.Default. The constructor
 * adds a light or dark set of brushes and images to the page's resources. On Loaded, the current
 * settings are copied into private fields and the radio buttons are set from that copy. Each radio
 * change writes its setting and saves at once, and a server change also opens or closes the GDT
 * and OCX worklist sessions. RestoreSettings writes the copy back, SetDefaultSettings writes fixed
 * defaults and takes a new copy, and Unloaded saves whatever is current.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace ECG.FileFormat
{
    public partial class FileSetupPage : Page
    {
        /// <summary>
        /// Snapshot taken by BackupSettings on each Loaded. RestoreSettings writes it back, and the
        /// select-button updaters read the server and export choices from here rather than from the
        /// live settings.
        /// </summary>
        private int _fileServer;
        private int _fileExport; 
        private int _fileExportFormat ;
        private bool _fileDeleteAfterExportServer;
        private int _fileDicomRGB;
        private int _fileDicomImageFormat;
        private string _fileDicomWindowWidth; 
        private string _fileDicomWindowCenter;
        private string _fileExportPath;

        public FileSetupPage()
        {
            // Theme resources go into this page's own Resources. Adding a key that already exists
            // throws, so this must run only once per instance.
            InitializeComponent();
            InitializeTheme();
            ComboBoxFill.Fill(formatComboBox, 8, i => CommonLibs.Utils.FileFormatString((CommonLibs.FileFormatEnum)i), (int)CommonLibs.FileFormatEnum.XML);
            ComboBoxFill.Fill(imageFormatComboBox, 4, CommonLibs.Utils.DicomImageString, (int)CommonLibs.DicomImageFormatEnum.RAW);
            (Properties.Settings.Default.fileDicomRGB == (int)CommonLibs.DicomRGBFormatEnum.BGR ? dicomBGRButton : dicomRGBButton).IsChecked = true;
            // Loaded runs each time the page is loaded, so the snapshot is taken again each time.
            Loaded += FileSetupPage_Loaded;
            Unloaded += FileSetupPage_Unloaded;
        }
        private void FileSetupPage_Loaded(object sender, RoutedEventArgs e)
        {
            // The snapshot must be taken first. The two select-button updaters read _fileServer
            // and _fileExport, while UpdateSetupButton and UpdateExportOptionUIs read the live
            // settings.
            BackupSettings();
            UpdateSetupButton();
            UpdateFileServerSelectButton();
            UpdateExportSelectButton();
            UpdateExportOptionUIs();
            SetUserRestriction();
            //웹서버, XML, RAW 는 아직 지원하지 않음
            webServerButton.Visibility = Visibility.Hidden;
            // Hidden keeps each element's layout space. The stored settings are not changed, so a
            // saved web-server choice still checks its invisible button.
            formatComboItem_XML.Visibility = Visibility.Hidden;
            imageComboItem_RAW.Visibility = Visibility.Hidden;
        }
        /// <summary>
        /// Only the image format and window width/center are locked for the Technician role;
        /// server and export choices stay editable for them.
        /// </summary>
        private void SetUserRestriction()
        {
            // User 사용 윈도우를 보는 유저는 사용자 권한 제한해서 UI 표시
            if (ECGModule.User.Role == CommonLibs.UserRoleEnum.Technician)
            {
                // These controls are only disabled here; nothing in this page enables them again,
                // and their stored values are left as they are.
                imageFormatComboBox.IsEnabled = false;
                windowWidthTextBox.IsEnabled = false;
                windowCenterTextBox.IsEnabled = false;
            }
        }
        private void FileSetupPage_Unloaded(object sender, RoutedEventArgs e)
        {
            // This is the save point for changes that do not save themselves, such as the export
            // path chosen in pathButton_Click and the values written back by RestoreSettings.
            Properties.Settings.Default.Save();
        }

        /// <summary>
        /// Maps the checked radio button to the fileServer code (ServerEnum): 0 none, 1 PACS,
        /// 2 GDT, 3 web server, 4 EMR/HIS.
        /// </summary>
        private void radioButton_Checked(object sender, RoutedEventArgs e)
        {
            // The handler relies on sender being a RadioButton. The switch matches on the button's
            // Name, so a renamed button falls through to the default and is stored as None.
            var button = sender as RadioButton;
            Properties.Settings settings = Properties.Settings.Default;
            
            switch (button.Name)
            {
                case "noneButton": settings.fileServer = (int)CommonLibs.ServerEnum.None; break;
                case "pacsButton": settings.fileServer = (int)CommonLibs.ServerEnum.PACS; break;
                case "gdtButton": settings.fileServer = (int)CommonLibs.ServerEnum.GDT; break;
                case "webServerButton": settings.fileServer = (int)CommonLibs.ServerEnum.WebServer; break;
                case "emrhisButton": settings.fileServer = (int)CommonLibs.ServerEnum.EMRHIS; break;
                default: settings.fileServer = (int)CommonLibs.ServerEnum.None; break;
            }
            // UpdateSetupButton reads the live setting, so it must come after the assignment.
            // Saving happens before the session calls, which also read the live setting.
            UpdateSetupButton();
            Properties.Settings.Default.Save();
            //GDT 사용여부에 따라 open, close
            //OCX 사용여부에 따라 open, close
            setOnOffGDTServer();
            // The OCX worklist session opens only for EMR/HIS with bwcUse set; every other choice
            // closes it, just as every non-GDT choice closes the GDT session.
            setOnOffBMSOCX();
        }


        private void UpdateSetupButton()
        {
            // Enabled for every server choice except None.
            setupButton.IsEnabled = Properties.Settings.Default.fileServer != (int)CommonLibs.ServerEnum.None;
        }
        private void UpdateFileServerSelectButton()
        {
            // Reads the snapshot, so the buttons show the settings as of the last Loaded or
            // SetDefaultSettings, not later changes made on this page.
            noneButton.IsChecked = _fileServer == (int)CommonLibs.ServerEnum.None;
            pacsButton.IsChecked = _fileServer == (int)CommonLibs.ServerEnum.PACS;
            gdtButton.IsChecked = _fileServer == (int)CommonLibs.ServerEnum.GDT;
            webServerButton.IsChecked = _fileServer == (int)CommonLibs.ServerEnum.WebServer;
            emrhisButton.IsChecked = _fileServer == (int)CommonLibs.ServerEnum.EMRHIS;
        }
        private void setupButton_Click(object sender, RoutedEventArgs e)
        {
            // The button is unchecked again at once so it does not stay pressed. The dialog opened
            // depends on which server radio is checked, and with None checked nothing opens.
            setupButton.IsChecked = false;
            if (pacsButton.IsChecked.Value)
            {
                var wnd = new PACSSetupWindow();
                wnd.ShowDialog();
            }
            else if (gdtButton.IsChecked.Value)
            {
                var wnd = new GDTSetupWindow();
                wnd.ShowDialog();
            }
            else if (webServerButton.IsChecked.Value)
            {
                var wnd = new WebServerSetupWindow();
                wnd.ShowDialog();
            }
            else if (emrhisButton.IsChecked.Value)
            {
                var wnd = new EMRSetupWindow();
                wnd.ShowDialog();
            }
        }

        private void exportButton_Checked(object sender, RoutedEventArgs e)
        {
            var button = sender as RadioButton;
            Properties.Settings settings = Properties.Settings.Default;

            switch (button.Name)
            {
                case "exportServerButton": settings.fileExport = (int)CommonLibs.ExportTargetEnum.Server; break;
                case "exportUSBButton": settings.fileExport = (int)CommonLibs.ExportTargetEnum.USB; break;
                // Any other button name stores Server.
                default: settings.fileExport = (int)CommonLibs.ExportTargetEnum.Server; break;
            }
            UpdateExportOptionUIs();
            Properties.Settings.Default.Save();
        }
        private void UpdateExportOptionUIs()
        {
            // USB enables the format box, the path box and the folder button; Server enables only
            // auto-delete. A stored value that matches neither disables all four.
            formatComboBox.IsEnabled = Properties.Settings.Default.fileExport == (int)CommonLibs.ExportTargetEnum.USB;
            autoDelete.IsEnabled = Properties.Settings.Default.fileExport == (int)CommonLibs.ExportTargetEnum.Server;
            exportPathBox.IsEnabled = Properties.Settings.Default.fileExport == (int)CommonLibs.ExportTargetEnum.USB;
            pathButton.IsEnabled = Properties.Settings.Default.fileExport == (int)CommonLibs.ExportTargetEnum.USB;
        }
        private void UpdateExportSelectButton()
        {
            // Like the server buttons, these follow the snapshot rather than the live setting.
            exportServerButton.IsChecked = _fileExport == (int)CommonLibs.ExportTargetEnum.Server;
            exportUSBButton.IsChecked = _fileExport == (int)CommonLibs.ExportTargetEnum.USB;
        }

        private void dicomButton_Checked(object sender, RoutedEventArgs e)
        {
            var button = sender as RadioButton;
            Properties.Settings settings = Properties.Settings.Default;

            switch (button.Name)
            {
                case "dicomRGBButton": settings.fileDicomRGB = (int)CommonLibs.DicomRGBFormatEnum.RGB; break;
                case "dicomBGRButton": settings.fileDicomRGB = (int)CommonLibs.DicomRGBFormatEnum.BGR; break;
                // Any other button name stores RGB. Unlike the server and export handlers, this
                // one updates no other controls.
                default: settings.fileDicomRGB = (int)CommonLibs.DicomRGBFormatEnum.RGB; break;
            }
            Properties.Settings.Default.Save();
        }

        private void NumberValidationTextBox(object sender, TextCompositionEventArgs e)
        {
            // The pattern matches any character other than 0-9. Setting Handled rejects typed text
            // such as "-" or ".", while digits pass through.
            System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex("[^0-9]+");
            e.Handled = regex.IsMatch(e.Text);
        }
        /// <summary>
        /// Tells AddResource how to treat its content: as a colour string, or as a PNG file name
        /// under the White or Black resource folder.
        /// </summary>
        private enum ResourceEnum { ColorBrush, PngImageWhite, PngImageBlack };
        private void InitializeTheme()
        {
            // Chosen once at construction; nothing in this page runs it again if the mode changes
            // later.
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
            // Both themes add the same 24 colour keys, so the page finds the same keys in either
            // mode.
            AddResource(ResourceEnum.ColorBrush, "SettingsBkBrush", "#ffffff");
            AddResource(ResourceEnum.ColorBrush, "SettingTitleBkBrush", "#e9f2f9");
            AddResource(ResourceEnum.ColorBrush, "SettingTitleForeground", "#758fa9");
            AddResource(ResourceEnum.ColorBrush, "SettingsForeground", "#758fa9");
            AddResource(ResourceEnum.ColorBrush, "SettingsFrDisable", "#d9e1e7");
            AddResource(ResourceEnum.ColorBrush, "ComboBoxNormalBorderBrush", "#7e98b2");
            AddResource(ResourceEnum.ColorBrush, "ComboBoxNormalBackgroundBrush", "#ffffff");
            // "#888" is the three-digit shorthand, which BrushConverter expands to #888888.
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
            AddResource(ResourceEnum.ColorBrush, "RadioBkBrush", "#ffffff");
            AddResource(ResourceEnum.ColorBrush, "RadioBorderBrush", "#c7d4e1");
            AddResource(ResourceEnum.ColorBrush, "RadioBulletBrush", "#99adc1");
            AddResource(ResourceEnum.ColorBrush, "TextF", "#758fa9");
            AddResource(ResourceEnum.ColorBrush, "TextO", "#ffffff");
            AddResource(ResourceEnum.ColorBrush, "TextS", "#ffffff");
            AddResource(ResourceEnum.ColorBrush, "TextD", "#ffffff");

            // The same image keys are then added from the White folder.
            AddBackgroundImages(ResourceEnum.PngImageWhite);
        }
        private void SetDarkTheme()
        {
            AddResource(ResourceEnum.ColorBrush, "SettingsBkBrush", "#494f5e");
            AddResource(ResourceEnum.ColorBrush, "SettingTitleBkBrush", "#272b36");
            AddResource(ResourceEnum.ColorBrush, "SettingTitleForeground", "#b1b8cc");
            AddResource(ResourceEnum.ColorBrush, "SettingsForeground", "#d6dbe9");
            AddResource(ResourceEnum.ColorBrush, "SettingsFrDisable", "#b1b8cc");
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
            AddResource(ResourceEnum.ColorBrush, "TextBoxBdBrush","#70788e");
            AddResource(ResourceEnum.ColorBrush, "RadioBkBrush", "#cbd2e6");
            AddResource(ResourceEnum.ColorBrush, "RadioBorderBrush", "#70788e");
            AddResource(ResourceEnum.ColorBrush, "RadioBulletBrush", "#373c4a");
            AddResource(ResourceEnum.ColorBrush, "TextF", "#b1b8cc");
            AddResource(ResourceEnum.ColorBrush, "TextO", "#ffffff");
            AddResource(ResourceEnum.ColorBrush, "TextS", "#ffffff");
            AddResource(ResourceEnum.ColorBrush, "TextD", "#565b6a");

            // The same image keys are then added from the Black folder.
            AddBackgroundImages(ResourceEnum.PngImageBlack);
        }
        private void AddResource(ResourceEnum resource, string name, string content)
        {
            // A resource kind with no matching case adds nothing.
            switch (resource)
            {
                case ResourceEnum.ColorBrush:
                    {
                        // BrushConverter parses the hex string into a brush; a string it cannot
                        // parse throws here.
                        Resources.Add(name, new BrushConverter().ConvertFrom(content));
                        break;
                    }
                case ResourceEnum.PngImageWhite:
                    {
                        // The pack URI points into the ECG assembly's own resources, so each PNG
                        // must be compiled in under Resources/White with exactly this file name,
                        // or under Resources/Black for the case below.
                        Resources.Add(name, new ImageSourceConverter().ConvertFromString("pack://application:,,,/ECG;component/Resources/White/" + content));
                        break;
                    }
                case ResourceEnum.PngImageBlack:
                    {
                        Resources.Add(name, new ImageSourceConverter().ConvertFromString("pack://application:,,,/ECG;component/Resources/Black/" + content));
                        break;
                    }
            }
        }
        /// <summary>
        /// Both themes register the same ten image keys with the same file names; only the folder
        /// differs.
        /// </summary>
        private void AddBackgroundImages(ResourceEnum blackOrWhite)
        {
            AddResource(blackOrWhite, "CheckButton", "check-28-x-28.png");           
            AddResource(blackOrWhite, "UncheckButton", "uncheck-28-x-28.png");           

            AddResource(blackOrWhite, "ButtonEU", "button-200-x-40-default.png");
            AddResource(blackOrWhite, "ButtonEC", "button-200-x-40-select.png");
            AddResource(blackOrWhite, "ButtonO", "button-200-x-40-over.png");
            AddResource(blackOrWhite, "ButtonD", "button-200-x-40-disable.png");

            AddResource(blackOrWhite, "PathButtonEU", "save-path-default.png");
            AddResource(blackOrWhite, "PathButtonEC", "save-path-select.png");
            AddResource(blackOrWhite, "PathButtonO", "save-path-over.png");
            AddResource(blackOrWhite, "PathButtonD", "save-path-disable.png");
        }

        private void BackupSettings()
        {
            // Copies all nine file settings this page manages, so that RestoreSettings can put
            // every one of them back.
            _fileServer = Properties.Settings.Default.fileServer; 
            _fileExport = Properties.Settings.Default.fileExport; 
            _fileExportFormat = Properties.Settings.Default.fileExportFormat; 
            _fileExportPath = Properties.Settings.Default.fileExportPath; 
            _fileDeleteAfterExportServer = Properties.Settings.Default.fileDeleteAfterExportServer; 
            _fileDicomRGB = Properties.Settings.Default.fileDicomRGB; 
            _fileDicomImageFormat = Properties.Settings.Default.fileDicomImageFormat;
            _fileDicomWindowWidth = Properties.Settings.Default.fileDicomWindowWidth; 
            _fileDicomWindowCenter = Properties.Settings.Default.fileDicomWindowCenter; 
        }

        public void SetDefaultSettings()
        {
            // Fixed defaults: the export path is null (no folder), and window width and center are
            // stored as the strings "256" and "128".
            Properties.Settings.Default.fileServer = 0;
            Properties.Settings.Default.fileExport = 0;
            Properties.Settings.Default.fileExportFormat = 1;
            Properties.Settings.Default.fileExportPath = null;
            Properties.Settings.Default.fileDeleteAfterExportServer = false;
            Properties.Settings.Default.fileDicomRGB = 0;
            Properties.Settings.Default.fileDicomImageFormat = 0;
            Properties.Settings.Default.fileDicomWindowWidth = "256";
            Properties.Settings.Default.fileDicomWindowCenter = "128";

            // Saved before the snapshot is taken, so the snapshot matches what is stored. A later
            // RestoreSettings then returns to these defaults, not to the values from before the
            // reset.
            Properties.Settings.Default.Save();

            BackupSettings();
            // The radio buttons follow the new snapshot. autoDelete is unchecked directly because
            // no updater sets its check state.
            UpdateFileServerSelectButton();
            UpdateExportSelectButton();

            autoDelete.IsChecked = false;
        }

        private void pathButton_Click(object sender, RoutedEventArgs e)
        {
            pathButton.IsChecked = false;
            // The dialog starts at the stored path. On Cancel the setting is unchanged; on OK the
            // new path stays in memory until the next Save, from Unloaded or any radio change.
            var openFolderDialog = new System.Windows.Forms.FolderBrowserDialog();
            openFolderDialog.SelectedPath = Properties.Settings.Default.fileExportPath;
            if (System.Windows.Forms.DialogResult.OK == openFolderDialog.ShowDialog())
            {
                Properties.Settings.Default.fileExportPath = openFolderDialog.SelectedPath;
            }
        }
        /// <summary>
        /// Writes the snapshot back without saving and without updating the radio buttons. The
        /// session calls that follow bring GDT and OCX into line with the restored server choice.
        /// </summary>
        public void RestoreSettings()
        {
            Properties.Settings.Default.fileServer = _fileServer;
            Properties.Settings.Default.fileExport = _fileExport;
            Properties.Settings.Default.fileExportFormat = _fileExportFormat;
            Properties.Settings.Default.fileExportPath = _fileExportPath;
            Properties.Settings.Default.fileDeleteAfterExportServer = _fileDeleteAfterExportServer;
            Properties.Settings.Default.fileDicomRGB = _fileDicomRGB;
            Properties.Settings.Default.fileDicomImageFormat = _fileDicomImageFormat;
            Properties.Settings.Default.fileDicomWindowWidth = _fileDicomWindowWidth;
            Properties.Settings.Default.fileDicomWindowCenter = _fileDicomWindowCenter;
            setOnOffGDTServer();
            setOnOffBMSOCX();
        }
        private void setOnOffGDTServer()
        {
             //GDT 사용
             if (Properties.Settings.Default.fileServer == (int)CommonLibs.ServerEnum.GDT)
             {
                // The session is opened with the stored gdtDate setting.
                ECGModule.GdtSessionOpen(Properties.Settings.Default.gdtDate);
             }
             else 
             {
                ECGModule.GdtSessionClose();
             }
        }
        private void setOnOffBMSOCX()
        {
            // ECG.Properties.Settings.Default.bwcUse => L/O 사용하냐 안하냐
            if (Properties.Settings.Default.fileServer == (int)CommonLibs.ServerEnum.EMRHIS && Properties.Settings.Default.bwcUse)
            {
                ECGModule.OCXWorklistSessionOpen();
            }
            else
            {
                ECGModule.OCXWorklistSessionClose();
            }           
        }
    }
}
