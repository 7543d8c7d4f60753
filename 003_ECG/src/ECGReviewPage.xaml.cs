/*
 * Builds the two-view ECG review page: it themes the page, fills the study combo boxes, and
 * generates WaveControls from resting (10-second) or long-term files. The shared state is
 * `_studyFiles` (one loaded file or null per view) and `_viewGrids`. In `_viewGrids` each view has
 * grids 0 to 3 for split rows and grid 4 for the full-lead or twelve-channel strip. Page_Loaded
 * has to set the unit grid and visible time span before BuildStudyListCombobox selects files,
 * because loading a file draws waves from those values. Generators slice samples at 500 per second
 * and attach pacemaker spikes, events and PQRST markers. The side-panel methods fill parameter
 * labels, interpretation lists, measurement tables and event grids from the same file.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.ComponentModel;

using CommonLibs;
using ECG.Print;

namespace ECG
{
    public partial class ECGReviewPage : Page, IPrintMenu, INotifyPropertyChanged
    {
        #region Private Enum

        /// <summary>
        /// Selects which part of a resting recording a wave shows. The halves split the samples at
        /// 50%, the quarter modes take 40% slices, and Beat takes the representative beat.
        /// </summary>
        private enum DataMode
        {
            Full, FirstHalf, SecondHalf, FirstQuard, SecondQuard, Beat
        }

        /// <summary>
        /// Measuring states: None, then Ready once armed, then OnJob while a line is being dragged.
        /// </summary>
        private enum MeasureMode
        {
            None, Ready, OnJob
        }

        /// <summary>
        /// Tells AddResource how to turn a string into a resource: a colour, a brush, or a PNG from
        /// the White or Black folder.
        /// </summary>
        private enum ResourceEnum
        {
            Color, ColorBrush, PngImageWhite, PngImageBlack
        };

        #endregion

        #region Property

        public ECGReviewAnnuciator Annuciator { get; set; }
        public ECGReviewMode ViewMode { get; set; }
        public Database.PatientInfo Patient { get; set; }
        /// <summary>
        /// Must be set before the page loads; file1ComboBox is built from it in order, so its
        /// indexes match.
        /// </summary>
        public Database.StudyCollection Collection { get; set; }
        /// <summary>
        /// The first entry chooses view 1's study. A second 10-second entry, when present, chooses
        /// view 2's.
        /// </summary>
        public List<Database.StudyListItem> SelectedFileList { get; set; }
        /// <summary>
        /// Rebuilt in BuildStudyListCombobox with the 10-second studies in the same order as
        /// file2ComboBox's items.
        /// </summary>
        public Database.StudyCollection CollectionResting { get; private set; } = new Database.StudyCollection();

        /// <summary>
        /// Indexed [view][slot]; the constructor fixes the slot order, with slot 4 holding the
        /// full-lead strip.
        /// </summary>
        private Grid[][] _viewGrids;
        private Label[][] _paramLabels;
        private ListBox[] _diagnosisBoxes;
        private TextBox[] _commentBoxes;
        private DataGrid[] _measureGrids;
        private STMapControl[] _stMaps;
        private TimeRangeSelector[] _timeSelectors;

        /// <summary>
        /// Each slot holds a RestingFile, a LongtermFile, or null after a failed read.
        /// </summary>
        private object[] _studyFiles = new object[2];
        private int _lead = Properties.Settings.Default.fullLead;
        private PaperSpeedEnum _speed = (PaperSpeedEnum)Properties.Settings.Default.ecgSpeed;
        private SignalGainEnum _gain = (SignalGainEnum)Properties.Settings.Default.ecgGain;
        /// <summary>
        /// Start second of each view's long-term window, set from the time selectors.
        /// </summary>
        private int[] _startTime = new int[2];
        private Rect _unitGrid;
        private int _horizontalUnitCount;
        /// <summary>
        /// Last unit count that caused a redraw; view1Grid_SizeChanged compares against it.
        /// </summary>
        private int _horizontalUnitCountBackup;
        /// <summary>
        /// Seconds visible across the wave area; the long-term generators multiply it by 500 to get
        /// samples.
        /// </summary>
        private double _timeSpanOnView;

        private MeasureMode _measuring;
        private Point _measureStartPoint;
        private Point _measureEndPoint;
        private Line _measureLine;
        /// <summary>
        /// 1 normally, 2 when the measured wave is in the auto-gain lower area; passed into the
        /// voltage scale.
        /// </summary>
        private int _autoGainDenomiator;
        /// <summary>
        /// The hit wave's ZeroPoint.X in unit grids, used as the left offset for RR marks.
        /// </summary>
        private double _hittedPaddingX;
        private string _hittedGridName;
        private ToolTip _measureLabel = new ToolTip();

        /// <summary>
        /// Replaced from Patient.Pacemaker in Page_Loaded.
        /// </summary>
        private bool _pacemakerDisplay = true;                              // 心電図上に Pacemaker 信号を表示するかどうか
        private double _magnifierRadius;
        /// <summary>
        /// Side-panel width the running animation is heading to; CloseAnimation_Completed applies
        /// it to the columns.
        /// </summary>
        private double _sidePanelWidthTarget;

        /// <summary>
        /// Event currently highlighted in view 1, or null; carries the sample index and tag read by
        /// UpdateFocusEventLabel.
        /// </summary>
        private ReviewEventLabel _focusEventLabel;

        #endregion

        #region Constructor

        /// <summary>
        /// Binds the page to itself, then adds the theme resources. ResourceDictionary.Add throws
        /// on a key that already exists, so each theme key must be new. The arrays fix the index
        /// meaning used by the rest of the page, and waveGrid1 becomes the visual the magnifier
        /// brush shows.
        /// </summary>
        public ECGReviewPage()
        {
            DataContext = this;

            InitializeComponent();
            InitializeTheme();

            _viewGrids = new[]
            {
                new[] { view1Wave1Grid, view1Wave2Grid, view1Wave3Grid, view1Wave4Grid, view1Wave0Grid },
                new[] { view2Wave1Grid, view2Wave2Grid, view2Wave3Grid, view2Wave4Grid, view2Wave0Grid },
            };

            _paramLabels = new[]
            {
                new[] { labelHearRate1, labelPR1, labelQRS1, labelQTQTC1, labelPRT1, labelSV1, labelLongtermHearRate1, labelVE1},
                new[] { labelHearRate2, labelPR2, labelQRS2, labelQTQTC2, labelPRT2, labelSV2, labelLongtermHearRate2, labelVE2},
            };

            _diagnosisBoxes = new[] { interpretationBox1, interpretationBox2 };
            _commentBoxes = new[] { commentBox1, commentBox2 };
            _measureGrids = new[] { measurementGrid1, measurementGrid2, hrvParameterGrid1, hrvParameterGrid2 };
            _stMaps = new[] { stMap1, stMap2 };
            _timeSelectors = new[] { timeSelector1, timeSelector2 };

            waveGrid1.MouseDown += new MouseButtonEventHandler(WaveGrid1_MouseDown);
            waveGrid1.MouseMove += new MouseEventHandler(WaveGrid1_MouseMove);
            waveGrid1.MouseUp += new MouseButtonEventHandler(WaveGrid1_MouseUp);
            ((VisualBrush)magnifier.Fill).Visual = waveGrid1;
        }

        #endregion

        #region Public Event & Method

        public event PropertyChangedEventHandler PropertyChanged;
        public event IPrintMenu.Enabler SetEnable;

        private void OnPropertyChanged(string v)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(v));
        }

        /// <summary>
        /// Size of one grid unit in device-independent pixels. Every wave layout and measurement
        /// divides by it, and PropertyChanged lets bindings follow it.
        /// </summary>
        public Rect UnitGrid
        {
            get => _unitGrid;
            set
            {
                _unitGrid = value;
                OnPropertyChanged("UnitGrid");
            }
        }

        /// <summary>
        /// After a DPI change the waves are regenerated and the magnifier is resized to the current
        /// unit grid.
        /// </summary>
        protected override void OnDpiChanged(DpiScale oldDpi, DpiScale newDpi)
        {
            base.OnDpiChanged(oldDpi, newDpi);
            if (IsLoaded)
            {
                UpdateViewGrid();
                UpdateMagnifierSize();
            }
        }

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            if (IsLoaded)
            {
                UpdateViewGrid();
            }
        }

        /// <summary>
        /// Recomputes the unit count and visible seconds from view1Grid's width, then rebuilds both
        /// views and disables RR marks.
        /// </summary>
        private void UpdateViewGrid()
        {
            _horizontalUnitCount = (int)(view1Grid.ActualWidth / UnitGrid.Width) - 2;
            _timeSpanOnView = _horizontalUnitCount / Utils.GridCountPerSecFrom(_speed);
            ClearGrid(_viewGrids[0]);
            ClearGrid(_viewGrids[1]);
            AddWaveControls();
            UpdateRRButton(false);
        }

        /// <summary>
        /// Order matters here. The unit grid and time span are set before BuildStudyListCombobox
        /// because its selection goes through fileComboBox_SelectionChanged, which draws with them.
        /// UpdateUIElementsStatus runs after the combos so it sees the loaded files.
        /// </summary>
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // Print Menu Binding
            SetEnable?.Invoke(true);

            // Patient Data Binding
            patientControl.Patient = Patient;
            _pacemakerDisplay = Patient.Pacemaker;

            // View Grid Inittialize
            UnitGrid = Utils.GetUnitGrid(VisualTreeHelper.GetDpi(this));
            _horizontalUnitCount = (int)(view1Grid.ActualWidth / UnitGrid.Width) - 2;
            _timeSpanOnView = _horizontalUnitCount / Utils.GridCountPerSecFrom(_speed);
            if (Properties.Settings.Default.displayBackground == (int)BackgroundThemeEnum.Grid)
            {
                // The guide, label and wave brushes are recoloured in place. WaveControls take
                // these SolidColorBrush instances from Resources, so they use the colours set
                // here.
                contentGrid.Background = Resources["magentaGrid"] as DrawingBrush;
                (Resources["guideBrush"] as SolidColorBrush).Color = Colors.DimGray;
                (Resources["labelBrush"] as SolidColorBrush).Color = Colors.Black;
                (Resources["waveBrush"] as SolidColorBrush).Color = Colors.Black;
            }
            else
            {
                contentGrid.Background = Brushes.Black;
                (Resources["guideBrush"] as SolidColorBrush).Color = Colors.YellowGreen;
                (Resources["labelBrush"] as SolidColorBrush).Color = Colors.LimeGreen;
                (Resources["waveBrush"] as SolidColorBrush).Color = Colors.SpringGreen;
            }

            BuildStudyListCombobox();
            InitCompareButtons();
            UpdateUIElementsStatus();
            UpdateMagnifierSize();

            paramButton1.IsChecked = true;
            interpreButton1.IsChecked = true;
            doctorButton1.IsChecked = true;

            paramButton2.IsChecked = true;
            interpreButton2.IsChecked = true;
            doctorButton2.IsChecked = true;

            // Subscribed here and removed in Page_Unloaded, so an unloaded page does not react to
            // mode changes.
            Annuciator.ECGReviewSelected += ViewMode_SelectionChanged;
        }

        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
            Annuciator.ECGReviewSelected -= ViewMode_SelectionChanged;
            _measureLabel.IsOpen = false;
        }

        #endregion

        #region Initialize Control Methods

        /// <summary>
        /// Picks one theme; both add the same resource keys, so only one may run per page.
        /// </summary>
        private void InitializeTheme()
        {
            if (Utils.IsDarkMode())
            {
                SetDarkTheme();
            }
            else
            {
                SetWhiteTheme();
            }
        }

        /// <summary>
        /// Adds one keyed resource; a PNG name is joined to a pack URI under the theme's folder. An
        /// unknown enum value adds nothing.
        /// </summary>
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
                    Resources.Add(name, new ImageSourceConverter().ConvertFromString(@"pack://application:,,,/ECG;component/Resources/White/" + content));
                    break;
                case ResourceEnum.PngImageBlack:
                    Resources.Add(name, new ImageSourceConverter().ConvertFromString(@"pack://application:,,,/ECG;component/Resources/Black/" + content));
                    break;
            }
        }

        /// <summary>
        /// Light theme colours; SetDarkTheme defines the same keys with dark values.
        /// </summary>
        private void SetWhiteTheme()
        {
            AddResource(ResourceEnum.ColorBrush, "BoardBkBrush", "#ffffff");
            AddResource(ResourceEnum.ColorBrush, "SidePanelBkBrush", "#d9e1e7");              // 部分ListBoxで利用中
            AddResource(ResourceEnum.ColorBrush, "HeartRateBoxBkBrush", "#ffffff");
            AddResource(ResourceEnum.ColorBrush, "HeartRateTxtBrush", "#ff8400");
            AddResource(ResourceEnum.ColorBrush, "LeadBoxBkBrush", "#d9e1e7");
            AddResource(ResourceEnum.ColorBrush, "AutoDefaultBrush", "#758fa9");
            AddResource(ResourceEnum.ColorBrush, "AutoDisableBrush", "#d9e1e7");              // 部分ComboBoxで利用中
            AddResource(ResourceEnum.ColorBrush, "LeadTitleBkBrush", "#99adc1");
            AddResource(ResourceEnum.ColorBrush, "LeadTxtBrush", "#ffffff");
            AddResource(ResourceEnum.ColorBrush, "ComboBoxNormalBorderBrush", "#7e98b2");
            AddResource(ResourceEnum.ColorBrush, "ComboBoxNormalBackgroundBrush", "#ffffff");
            AddResource(ResourceEnum.ColorBrush, "ComboBoxDisabledForegroundBrush", "#888");
            AddResource(ResourceEnum.ColorBrush, "ComboBoxDisabledBackgroundBrush", "#eee");
            AddResource(ResourceEnum.ColorBrush, "ComboBoxDisabledBorderBrush", "#888");
            AddResource(ResourceEnum.ColorBrush, "ComboBoxArrowNormalBrush", "#d9e1e7");
            AddResource(ResourceEnum.ColorBrush, "ComboBoxArrowOverBrush", "#99adc1");
            AddResource(ResourceEnum.ColorBrush, "ComboItemBrush", "#7e98b2");
            AddResource(ResourceEnum.ColorBrush, "DropDownBkBrush", "#ffffff");
            AddResource(ResourceEnum.ColorBrush, "SectionTitleBkBrush", "#758fa9");
            AddResource(ResourceEnum.ColorBrush, "SectionTitleFrBrush", "#d3e0ec");
            AddResource(ResourceEnum.ColorBrush, "ParamBkBrush", "#ffffff");
            AddResource(ResourceEnum.ColorBrush, "ParamFrBrush", "#758fa9");
            AddResource(ResourceEnum.ColorBrush, "ParamTitleBkBrush", "#f0f4f6");
            AddResource(ResourceEnum.ColorBrush, "TableBkBrush", "#f0f4f6");
            AddResource(ResourceEnum.ColorBrush, "TableTxtBrush", "#758fa9");
            AddResource(ResourceEnum.ColorBrush, "TableHighTxtBrush", "#758fa9");
            AddResource(ResourceEnum.Color, "TableHeaderBkStart", "#f0f4f6");
            AddResource(ResourceEnum.Color, "TableHeaderBkEnd", "#d9e1e7");
            AddResource(ResourceEnum.ColorBrush, "TableHeaderTxtBrush", "#80a8d0");
            AddResource(ResourceEnum.ColorBrush, "ARowBkBrush", "#ffffff");
            AddResource(ResourceEnum.ColorBrush, "BRowBkBrush", "#f5f8fa");
            AddResource(ResourceEnum.ColorBrush, "EventBkBrush", "#ffffff");
            AddResource(ResourceEnum.ColorBrush, "EventTxtBrush", "#758fa9");
            AddIconImages(ResourceEnum.PngImageWhite);
        }

        private void SetDarkTheme()
        {
            AddResource(ResourceEnum.ColorBrush, "BoardBkBrush", "#111319");
            AddResource(ResourceEnum.ColorBrush, "SidePanelBkBrush", "#373c4a");                // 部分ListBoxで利用中
            AddResource(ResourceEnum.ColorBrush, "HeartRateBoxBkBrush", "#111319");
            AddResource(ResourceEnum.ColorBrush, "HeartRateTxtBrush", "#ffa200");
            AddResource(ResourceEnum.ColorBrush, "LeadBoxBkBrush", "#1c202a");
            AddResource(ResourceEnum.ColorBrush, "AutoDefaultBrush", "#cbd2e6");
            AddResource(ResourceEnum.ColorBrush, "AutoDisableBrush", "#565b6a");                // 部分ComboBoxで利用中
            AddResource(ResourceEnum.ColorBrush, "LeadTitleBkBrush", "#111319");
            AddResource(ResourceEnum.ColorBrush, "LeadTxtBrush", "#b1b8cc");
            AddResource(ResourceEnum.ColorBrush, "ComboBoxNormalBorderBrush", "#161921");
            AddResource(ResourceEnum.ColorBrush, "ComboBoxNormalBackgroundBrush", "#161921");
            AddResource(ResourceEnum.ColorBrush, "ComboBoxDisabledForegroundBrush", "#656a79");
            AddResource(ResourceEnum.ColorBrush, "ComboBoxDisabledBackgroundBrush", "#373c4a");
            AddResource(ResourceEnum.ColorBrush, "ComboBoxDisabledBorderBrush", "#1f222c");
            AddResource(ResourceEnum.ColorBrush, "ComboBoxArrowNormalBrush", "#878c9a");
            AddResource(ResourceEnum.ColorBrush, "ComboBoxArrowOverBrush", "#ffffff");
            AddResource(ResourceEnum.ColorBrush, "ComboItemBrush", "#cbd2e6");
            AddResource(ResourceEnum.ColorBrush, "DropDownBkBrush", "#1c202a");
            AddResource(ResourceEnum.ColorBrush, "SectionTitleBkBrush", "#4f5563");
            AddResource(ResourceEnum.ColorBrush, "SectionTitleFrBrush", "#b1b8cc");
            AddResource(ResourceEnum.ColorBrush, "ParamBkBrush", "#111319");
            AddResource(ResourceEnum.ColorBrush, "ParamFrBrush", "#b1b8cc");
            AddResource(ResourceEnum.ColorBrush, "ParamTitleBkBrush", "#1c202a");
            AddResource(ResourceEnum.ColorBrush, "TableBkBrush", "#585e6e");
            AddResource(ResourceEnum.ColorBrush, "TableTxtBrush", "#b1b8cc");
            AddResource(ResourceEnum.ColorBrush, "TableHighTxtBrush", "#d6dbe9");
            AddResource(ResourceEnum.Color, "TableHeaderBkStart", "#585e6e");
            AddResource(ResourceEnum.Color, "TableHeaderBkEnd", "#383e4b");
            AddResource(ResourceEnum.ColorBrush, "ARowBkBrush", "#585e6e");
            AddResource(ResourceEnum.ColorBrush, "BRowBkBrush", "#494f5e");
            AddResource(ResourceEnum.ColorBrush, "EventBkBrush", "#111319");
            AddResource(ResourceEnum.ColorBrush, "EventTxtBrush", "#b1b8cc");
            AddIconImages(ResourceEnum.PngImageBlack);
        }

        /// <summary>
        /// Both folders must hold the same file names, because one list serves both themes.
        /// </summary>
        private void AddIconImages(ResourceEnum blackOrWhite)
        {
            AddResource(blackOrWhite, "TopBarBkBrush", @"bar-1836-x-64.png");

            AddResource(blackOrWhite, "SidePanelOpen", @"close-button-default.png");
            AddResource(blackOrWhite, "SidePanelOverInUncheck", @"close-button-over.png");
            AddResource(blackOrWhite, "SidePanelClose", @"open-button-default.png");
            AddResource(blackOrWhite, "SidePanelOverInCheck", @"open-button-over.png");

            AddResource(blackOrWhite, "AutoIconEU", @"button-296-x-104-default.png");
            AddResource(blackOrWhite, "AutoIconOU", @"button-296-x-104-over.png");
            AddResource(blackOrWhite, "AutoIconEC", @"button-296-x-104-select.png");
            AddResource(blackOrWhite, "AutoIconOC", @"button-296-x-104-over-stop.png");
            AddResource(blackOrWhite, "AutoIconD", @"button-296-x-104-disable.png");

            AddResource(blackOrWhite, "ZoomIconEU", @"zoom-button-default.png");
            AddResource(blackOrWhite, "ZoomIconEC", @"zoom-button-select.png");
            AddResource(blackOrWhite, "ZoomIconO", @"zoom-button-over.png");
            AddResource(blackOrWhite, "ZoomIconD", @"zoom-button-disable.png");

            AddResource(blackOrWhite, "MeasureIconEU", @"measure-button-default.png");
            AddResource(blackOrWhite, "MeasureIconEC", @"measure-button-select.png");
            AddResource(blackOrWhite, "MeasureIconO", @"measure-button-over.png");
            AddResource(blackOrWhite, "MeasureIconD", @"measure-button-disable.png");

            AddResource(blackOrWhite, "RRIconEU", @"rr-button-default.png");
            AddResource(blackOrWhite, "RRIconEC", @"rr-button-select.png");
            AddResource(blackOrWhite, "RRIconO", @"rr-button-over.png");
            AddResource(blackOrWhite, "RRIconD", @"rr-button-disable.png");

            AddResource(blackOrWhite, "CompareIconEU", @"compare-icon-button-default.png");
            AddResource(blackOrWhite, "CompareIconEC", @"compare-icon-button-select.png");
            AddResource(blackOrWhite, "CompareIconO", @"compare-icon-button-over.png");
            AddResource(blackOrWhite, "CompareIconD", @"compare-icon-button-disable.png");

            AddResource(blackOrWhite, "SectionOpenIcon", @"close-button-bottom.png");
            AddResource(blackOrWhite, "SectionCloseIcon", @"close-button-top.png");
        }

        /// <summary>
        /// Fills file1ComboBox with every study and file2ComboBox with only 10-second studies, then
        /// selects the requested files. For example, Collection [A 10s, B 5m, C 10s] gives file1
        /// items A, B, C and file2 items A, C, with CollectionResting [A, C].
        /// </summary>
        private void BuildStudyListCombobox()
        {
            int first = SelectedFileList.ElementAt(0).Id;
            int second = -1;

            int indexFirst = -1;
            int indexSecond = -1;

            // View 2 is preselected only when a second file was passed and it is a 10-second
            // study, since file2ComboBox cannot list anything else.
            if (SelectedFileList.Count > 1 && SelectedFileList.ElementAt(1).Period == RecordPeriodEnum._10S)
            {
                second = SelectedFileList.ElementAt(1).Id;
            }

            file1ComboBox.Items.Clear();
            file2ComboBox.Items.Clear();
            CollectionResting.Clear();
            foreach (Database.StudyListItem item in Collection)
            {
                int index1 = file1ComboBox.Items.Add(new ImageTextItem { Name = item.RecordTime, Picture = GetDurationImage(item.Period), Period = item.Period });
                if (first == item.Id)
                {
                    indexFirst = index1;
                }

                if (item.Period == RecordPeriodEnum._10S)
                {
                    CollectionResting.Add(item);
                    int index2 = file2ComboBox.Items.Add(new ImageTextItem { Name = item.RecordTime, Picture = GetDurationImage(item.Period), Period = item.Period });
                    if (second == item.Id)
                    {
                        indexSecond = index2;
                    }
                }
            }

            // An index left at -1 leaves that combo without a selection.
            file1ComboBox.SelectedIndex = indexFirst;
            file2ComboBox.SelectedIndex = indexSecond;
        }

        /// <summary>
        /// Chooses the duration badge from the theme folder. 10S and any period not listed fall to
        /// the 10-second image.
        /// </summary>
        private ImageSource GetDurationImage(RecordPeriodEnum period)
        {
            string dirPath = Utils.IsDarkMode() ? @"/ECG;component/Resources/Black/" : @"/ECG;component/Resources/White/";

            Uri imageUri;
            switch (period)
            {
                case RecordPeriodEnum._1M:
                    imageUri = new Uri(dirPath + "1-min.png", UriKind.Relative);
                    break;
                case RecordPeriodEnum._3M:
                    imageUri = new Uri(dirPath + "3-min.png", UriKind.Relative);
                    break;
                case RecordPeriodEnum._5M:
                    imageUri = new Uri(dirPath + "5-min.png", UriKind.Relative);
                    break;
                case RecordPeriodEnum._10M:
                    imageUri = new Uri(dirPath + "10-min.png", UriKind.Relative);
                    break;
                case RecordPeriodEnum._20M:
                    imageUri = new Uri(dirPath + "20-min.png", UriKind.Relative);
                    break;
                case RecordPeriodEnum._30M:
                    imageUri = new Uri(dirPath + "30-min.png", UriKind.Relative);
                    break;
                default:
                    imageUri = new Uri(dirPath + "10-sec.png", UriKind.Relative);
                    break;
            }
            return new BitmapImage(imageUri);
        }

        /// <summary>
        /// Comparison starts on only when several files were selected and the first is a 10-second
        /// study. With a single study in Collection the button is disabled.
        /// </summary>
        private void InitCompareButtons()
        {
            if (Collection.Count == 1)
            {
                compareButton.IsEnabled = false;
            }
            if (SelectedFileList.Count == 1)
            {
                compareButton.IsChecked = false;
            }
            else
            {
                Database.StudyListItem item = SelectedFileList.ElementAt(0);
                compareButton.IsChecked = (item.Period == RecordPeriodEnum._10S);
            }

            // When comparison is off, the second row and its side panel are collapsed, as
            // compareButton_Pressed does; when it is on, the XAML layout is kept.
            if (compareButton.IsChecked == false)
            {
                splitter.Visibility = Visibility.Collapsed;
                view2Row.Height = new GridLength(0);
                sidePanel1.Visibility = Visibility.Visible;
                sidePanel2.Visibility = Visibility.Collapsed;
            }
        }

        #endregion

        #region WaveControl Generator Methods

        /// <summary>
        /// Draws view 1 and, when file2ComboBox has a selection, view 2 for the current mode.
        /// Measurement mode draws no waves.
        /// </summary>
        private void AddWaveControls()
        {
            switch (ViewMode)
            {
                case ECGReviewMode.SixChannel:
                    AddWaveControl6Ch1(0);
                    if (file2ComboBox.SelectedIndex != -1)
                    {
                        AddWaveControl6Ch1(1);
                    }
                    break;

                case ECGReviewMode.TwelveChannel:
                    AddWaveControl12Ch(0);
                    if (file2ComboBox.SelectedIndex != -1)
                    {
                        AddWaveControl12Ch(1);
                    }
                    break;

                case ECGReviewMode.STMap:
                    AddWaveControlSTMap(0);
                    if (file2ComboBox.SelectedIndex != -1)
                    {
                        AddWaveControlSTMap(1);
                    }
                    break;

                case ECGReviewMode.Beat:
                    AddWaveControlRepresentativeBeat(0);
                    if (file2ComboBox.SelectedIndex != -1)
                    {
                        AddWaveControlRepresentativeBeat(1);
                    }
                    break;
            }
        }

        /// <summary>
        /// ViewMode is set first because AddWaveControls and UpdateUIElementsStatus both read it.
        /// </summary>
        private void ViewMode_SelectionChanged(ECGReviewMode viewMode)
        {
            ViewMode = viewMode;
            ClearGrid(_viewGrids[0]);
            ClearGrid(_viewGrids[1]);
            _measureLabel.IsOpen = false;
            rrButton.IsChecked = false;

            AddWaveControls();
            UpdateUIElementsStatus();
        }

        /// <summary>
        /// Null entries in the array are skipped.
        /// </summary>
        private void ClearGrid(Grid[] grids)
        {
            foreach (Grid item in grids)
            {
                item?.Children.Clear();
            }
        }

        /// <summary>
        /// Chooses the file type from the record period, then parses the file. Any exception while
        /// opening or reading leaves the slot null and returns false; the using block closes the
        /// stream.
        /// </summary>
        private bool ReadStudyFile(int viewNo, Database.StudyListItem study)
        {
            try
            {
                if (study.Period == RecordPeriodEnum._10S)
                {
                    _studyFiles[viewNo] = new FileFormat.RestingFile();
                }
                else
                {
                    _studyFiles[viewNo] = new FileFormat.LongtermFile();
                }

                using (var fsRead = File.OpenRead(study.FileName))
                {
                    ((FileFormat.FileCommons)_studyFiles[viewNo]).ReadStream(fsRead);
                    return true;
                }
            }
            catch (Exception)
            {
                _studyFiles[viewNo] = null;
                return false;
            }
        }

        /// <summary>
        /// Resting: leads 0 to 5 go to grid 0 (first half of the recording) and leads 6 to 11 to
        /// grid 1 (second half). Their zero-point rows are 3, 7, 11, 15, 19, 23 in each grid, and
        /// the full-lead strip is added at row 29 of grid 4.
        /// </summary>
        private void AddWaveControl6Ch1(int viewNo)
        {
            if (!(_studyFiles[viewNo] is FileFormat.FileCommons file))
            {
                return;
            }

            if (file.GetStudyInfo().Type == StudyEnum.ECG)
            {
                FileFormat.RestingFile restingFile = file as FileFormat.RestingFile;
                for (int i = 0; i < 12; i++)
                {
                    _viewGrids[viewNo][i / 6].Children.Add(
                        NewWaveControl(i, (i % 6 + 1) * 4 - 1, 4, restingFile,
                            i > 5 ? DataMode.SecondHalf : DataMode.FirstHalf,
                            (i > 5 ? GuideSettings.None : _gain == SignalGainEnum.InAuto ? GuideSettings.Multi : GuideSettings.Single)));
                }
                _viewGrids[viewNo][4].Children.Add(
                    NewWaveControl(_lead, 29, 5, restingFile, DataMode.Full, GuideSettings.Single));
            }
            else
            {
                // Long-term: the same two columns on rows 4, 9 ... 29, each covering half the
                // visible span in samples. For example, 20 seconds gives 500*20/2 = 5000 samples
                // from `_startTime`.
                FileFormat.LongtermFile longtermFile = file as FileFormat.LongtermFile;
                for (int i = 0; i < 12; i++)
                {
                    _viewGrids[viewNo][i / 6].Children.Add(
                        NewWaveControl(i, (i % 6 + 1) * 5 - 1, 5, longtermFile,
                            (i > 5 ? GuideSettings.None : _gain == SignalGainEnum.InAuto ? GuideSettings.Multi : GuideSettings.Single),
                            _startTime[viewNo], (int)(500.0 * _timeSpanOnView) / 2));
                }
                // The selector's range is halved to match the shorter window.
                _timeSelectors[viewNo].SetCurrentValue(TimeRangeSelector.RangeValueProperty, _timeSpanOnView / 2.0);
            }
        }

        /// <summary>
        /// Draws all twelve leads stacked in grid 4 on rows 4, 9 ... 59. Resting files show the
        /// whole recording; long-term files show the full visible span.
        /// </summary>
        private void AddWaveControl12Ch(int viewNo)
        {
            if (!(_studyFiles[viewNo] is FileFormat.FileCommons file))
            {
                return;
            }

            if (file.GetStudyInfo().Type == StudyEnum.ECG)
            {
                FileFormat.RestingFile restingFile = _studyFiles[viewNo] as FileFormat.RestingFile;
                for (int i = 0; i < 12; i++)
                {
                    _viewGrids[viewNo][4].Children.Add(
                        NewWaveControl(i, (i + 1) * 5 - 1, 5, restingFile,
                            DataMode.Full,
                            GuideSettings.Single));
                }
                waveView1.Width = contentPanelColumn.ActualWidth;   // 縦スクロールバーを消す
            }
            else
            {
                FileFormat.LongtermFile longtermFile = file as FileFormat.LongtermFile;
                for (int i = 0; i < 12; i++)
                {
                    _viewGrids[viewNo][4].Children.Add(
                        NewWaveControl(i, (i + 1) * 5 - 1, 5, longtermFile,
                            GuideSettings.Single,
                            _startTime[viewNo], (int)(500.0 * _timeSpanOnView)));
                }
                _timeSelectors[viewNo].SetCurrentValue(TimeRangeSelector.RangeValueProperty, _timeSpanOnView);
            }
        }

        /// <summary>
        /// Same layout as the resting six-channel view, but with 40% slices. For a 10-second record
        /// that is 0 to 4 s for leads 0 to 5 and 4 to 8 s for leads 6 to 11.
        /// </summary>
        private void AddWaveControlSTMap(int viewNo)
        {
            if (!(_studyFiles[viewNo] is FileFormat.RestingFile file))
            {
                return;
            }

            for (int i = 0; i < 12; i++)
            {
                _viewGrids[viewNo][i / 6].Children.Add(
                    NewWaveControl(i, (i % 6 + 1) * 4 - 1, 4, file,
                        i > 5 ? DataMode.SecondQuard : DataMode.FirstQuard,
                        (i > 5 ? GuideSettings.None : _gain == SignalGainEnum.InAuto ? GuideSettings.Multi: GuideSettings.Single)));
            }
            _viewGrids[viewNo][4].Children.Add(
                NewWaveControl(_lead, 29, 5, file, DataMode.Full, GuideSettings.Single));
        }

        /// <summary>
        /// Shows the representative beat of each lead, three leads per grid, in grids 0 to 3 on
        /// rows 4, 9, 14. Only grid 0 draws a guide.
        /// </summary>
        private void AddWaveControlRepresentativeBeat(int viewNo)
        {
            if (!(_studyFiles[viewNo] is FileFormat.RestingFile file))
            {
                return;
            }

            for (int i = 0; i < 12; i++)
            {
                _viewGrids[viewNo][i / 3].Children.Add(
                    NewWaveControl(i, (i % 3 + 1) * 5 - 1, 5, file, 
                        DataMode.Beat,
                        (i > 2 ? GuideSettings.None : _gain == SignalGainEnum.InAuto ? GuideSettings.Multi : GuideSettings.Single)));
            }
        }

        /// <summary>
        /// Builds one wave for a resting file. The start line is visible only when no gain guide is
        /// drawn, and the wave slice comes from GetWaveFrom.
        /// </summary>
        private WaveControl NewWaveControl(int index, int zeroPointOffsetY, int rrHeight, FileFormat.RestingFile file, DataMode dataMode, GuideSettings guideMode)
        {
            var guideBrush = guideMode == GuideSettings.None ? Resources["guideBrush"] as SolidColorBrush : Brushes.Transparent;
            var grid = Utils.GetUnitGrid(VisualTreeHelper.GetDpi(this));

            int startLineMargin = 0;
            if (guideMode != GuideSettings.None)
            {
                startLineMargin = 2;    // 12lead表示の時は2mm余白
            }

            // Leads above index 5 are built with 2.0 as the second constructor argument, the
            // others with 1.0.
            var waveControl = new WaveControl(grid, index > 5 ? 2.0 : 1.0)
            {
                Label = Utils.LeadLabel(index),
                LabelBrush = Resources["labelBrush"] as SolidColorBrush,
                Guide = guideMode,
                GuideBrush = Resources["guideBrush"] as SolidColorBrush,
                ZeroPoint = new Point(startLineMargin, zeroPointOffsetY),
                Speed = _speed,
                Gain = _gain,
                WaveBrush = Resources["waveBrush"] as SolidColorBrush,
                StartLine = true,
                StartLineBrush = guideBrush,
                RRHeight = rrHeight,
            };
            waveControl.DrawData(GetWaveFrom(file, index, dataMode), false);

            if (dataMode == DataMode.Beat)
            {
                // 375 matches the padding GetWaveFrom puts in front of a beat, so PQRST markers
                // line up with the shifted samples.
                waveControl.DrawPQRST(GetPQRSTPosition(file, index), 375);
            }
            else if (_pacemakerDisplay)
            {
                var waveData = file.GetWaveData();
                double duration = GetPacemakerDuration(dataMode);
                int position = GetPacemakerPosition(dataMode);
                // The duration and position select the seconds that match the slice drawn, for
                // example 5 s at position 1 for SecondHalf.
                var pacemakers = file.GetPaceMakers(waveData.PaceMakerSampling, duration, position);
                waveControl.DrawPaceMaker(pacemakers);
            }
            return waveControl;
        }

        /// <summary>
        /// Seconds of pacemaker data matching each slice. Beat returns 0 but never reaches this
        /// method.
        /// </summary>
        private double GetPacemakerDuration(DataMode dataMode)
        {
            int duration;
            switch (dataMode)
            {
                case DataMode.Full: duration = 10; break;                   // 10sec data
                case DataMode.FirstHalf: duration = 5; break;               // 5sec data
                case DataMode.SecondHalf: duration = 5; break;              // 5sec data
                case DataMode.FirstQuard: duration = 4; break;              // 4sec data
                case DataMode.SecondQuard: duration = 4; break;             // 4sec data
                default : duration = 0; break;
            }
            return duration;
        }

        /// <summary>
        /// Position 1 selects the second slice; each slice's width comes from GetPacemakerDuration.
        /// </summary>
        private int GetPacemakerPosition(DataMode dataMode)
        {
            int position;
            switch (dataMode)
            {
                case DataMode.SecondHalf: position = 1; break;              // + 5sec offset
                case DataMode.SecondQuard: position = 1; break;             // + 4sec offset
                default: position = 0; break;
            }
            return position;
        }

        /// <summary>
        /// file.Wave stores the leads one after another, so lead chNo starts at chNo *
        /// totalSamples. For example, with a 10-second record (5000 samples), lead 2 SecondHalf
        /// copies 2500 samples starting at 10000 + 2500 = 12500.
        /// </summary>
        private int[] GetWaveFrom(FileFormat.RestingFile file, int chNo, DataMode dataMode)
        {
            var morpho = file.GetMorphologyParameter();
            int totalSamples = Utils.SecondsFrom(file.GetStudyInfo().Period) * 500;

            int wavelength;
            switch (dataMode)
            {
                case DataMode.FirstHalf:   wavelength = totalSamples / 2; break;
                case DataMode.SecondHalf:  wavelength = totalSamples / 2; break; 
                case DataMode.FirstQuard:  wavelength = totalSamples * 4 / 10; break;
                case DataMode.SecondQuard: wavelength = totalSamples * 4 / 10; break;
                case DataMode.Beat:        wavelength = morpho.M_End[chNo] - morpho.M_Start[chNo]; break;
                default:  wavelength = totalSamples; break;
            }

            int[] wave = new int[wavelength];
            int pos = chNo * totalSamples;
            pos += dataMode switch
            {
                DataMode.SecondHalf => wavelength,
                DataMode.SecondQuard => wavelength,
                DataMode.Beat => morpho.M_Start[chNo],
                _ => 0,
            };
            // BlockCopy counts bytes, so both the offset and the length are multiplied by
            // sizeof(int).
            Buffer.BlockCopy(file.Wave, pos * sizeof(int), wave, 0, wavelength * sizeof(int));

            if (dataMode == DataMode.Beat)
            {
                // 補助線描画用に余白を追加する
                var paddingWave = new int[wavelength + 750];
                Buffer.BlockCopy(wave, 0, paddingWave, 375 * sizeof(int), wavelength * sizeof(int));
                wave = paddingWave;
            }
            return wave;
        }

        /// <summary>
        /// Returns P onset, P offset, QRS onset, QRS offset and T offset in that order, the layout
        /// DrawPQRST receives.
        /// </summary>
        private int[] GetPQRSTPosition(FileFormat.RestingFile file, int chNo)
        {
            var morpho = file.GetMorphologyParameter();
            return new int[] { morpho.M_Pon[chNo], morpho.M_Poff[chNo], morpho.M_QRSon[chNo], morpho.M_QRSoff[chNo], morpho.M_Toff[chNo] };
        }

        /// <summary>
        /// Builds one long-term wave starting at startTime seconds (sample startTime*500) for
        /// length samples. It adds pacemaker spikes, arrhythmia events and user events for the
        /// seconds covered.
        /// </summary>
        private WaveControl NewWaveControl(int index, int zeroPointOffsetY, int rrHeight, FileFormat.LongtermFile file, GuideSettings guideMode, int startTime, int length)
        {
            var guideBrush = guideMode == GuideSettings.None ? Resources["guideBrush"] as SolidColorBrush : Brushes.Transparent;
            int startLineMargin = guideMode == GuideSettings.None ? 0 : 2;

            var waveControl = new WaveControl(Utils.GetUnitGrid(VisualTreeHelper.GetDpi(this)), index > 5 ? 2.0 : 1.0)
            {
                Label = Utils.LeadLabel(index),
                LabelBrush = Resources["labelBrush"] as SolidColorBrush,
                Guide = guideMode,
                GuideBrush = Resources["guideBrush"] as SolidColorBrush,
                ZeroPoint = new Point(startLineMargin, zeroPointOffsetY),
                Speed = _speed,
                Gain = _gain,
                WaveBrush = Resources["waveBrush"] as SolidColorBrush,
                StartLine = true,
                StartLineBrush = guideBrush,
                RRHeight = rrHeight,
            };
            waveControl.DrawData(file.GetFilteredWaveData(index, startTime * 500, length), false);
            // Rounds up so events in a partial last second are still included. For example, 5000
            // samples give 10 s and 5001 give 11 s.
            int second = (int)Math.Ceiling(length / 500.0);

            if (_pacemakerDisplay)
            {
                var waveData = file.GetWaveData();
                var pacemakers = file.GetPaceMakers(waveData.PaceMakerSampling, startTime, second);
                waveControl.DrawPaceMaker(pacemakers);
            }

            var arrEvent = file.GetArrythmiaEvent(startTime, second);
            waveControl.DrawArrythmiaEvent(arrEvent);

            var userEvent = file.GetUserEvent(startTime, second);
            waveControl.DrawUserEvent(userEvent);
            return waveControl;
        }

        /// <summary>
        /// Copies a window of filtered samples, leaving zeros where the recording runs out. For
        /// example, with 10000 samples, pos 9000 and length 2000 it copies 1000 and zero-fills the
        /// rest; a pos past the end copies nothing.
        /// </summary>
        private int[] GetWaveFrom(FileFormat.LongtermFile file, int chNo, int pos, int length)
        {
            var rawWave = file.GetFilteredWaveData(chNo);
            int[] data = new int[length];
            int copyLength = length;

            if (rawWave.Length < pos + copyLength)
            {
                copyLength = Math.Max(0, rawWave.Length - pos);
            }
            Buffer.BlockCopy(rawWave, pos * sizeof(int), data, 0, copyLength * sizeof(int));
            
            return data;
        }

        #endregion

        #region SidePanel Generator Methods

        /// <summary>
        /// Fills one view's side panel from its file. Resting files show rhythm, morphology and
        /// interpretation; long-term files show diagnosis, HRV and the event lists. Both show the
        /// doctor comment.
        /// </summary>
        private void ShowSidePanelData(int viewNo, object studyFile)
        {
            if ((studyFile as FileFormat.FileCommons).GetStudyInfo().Type == StudyEnum.ECG)
            {
                FileFormat.RestingFile file = studyFile as FileFormat.RestingFile;
                ShowParameter(file.GetRhythmParameter(), file.GetMorphologyParameter(), viewNo);
                ShowInterpretation(file.GetDiagnosisName().NameCode, viewNo);
                ShowMeasurement(file.GetMorphologyParameter(), viewNo);
            }
            else
            {
                FileFormat.LongtermFile file = studyFile as FileFormat.LongtermFile;
                ShowParameter(file.GetECGDiagnosis(), viewNo, file.GetHRVParameter().HeartRate, file.GetWaveData());
                ShowInterpretation(file.GetECGDiagnosis().NameCode, viewNo, true);
                ShowMeasurement(file.GetHRVParameter(), viewNo);
                // The event grids are single, so a long-term file loaded into either view replaces
                // them.
                ShowEvents(file);
            }
            ShowDoctorComment((studyFile as FileFormat.FileCommons).GetPatientInfo(), viewNo);
        }

        /// <summary>
        /// Long-term variant: swaps in the long-term labels and fills heart rate (label 6) and VE
        /// count (label 7).
        /// </summary>
        private void ShowParameter(FileFormat.ECGDiagnosis param, int viewNo,float hr, FileFormat.WaveData waveData)
        {
            switch (viewNo)
            {
                case 0:
                    restingParamLabel1.Visibility = Visibility.Collapsed;
                    restingParam1.Visibility = Visibility.Collapsed;
                    longtermParamLabel1.Visibility = Visibility.Visible;
                    longtermParam1.Visibility = Visibility.Visible;
                    break;
                case 1:
                    restingParamLabel2.Visibility = Visibility.Collapsed;
                    restingParam2.Visibility = Visibility.Collapsed;
                    longtermParamLabel2.Visibility = Visibility.Visible;
                    longtermParam2.Visibility = Visibility.Visible;
                    break;
            }

            if (waveData.Duration == 60) 
            {
                // 1min Record, not calculate hr
                _paramLabels[viewNo][6].Content = param.HeartRate.ToString() + " bpm"; 
            }
            else
            {
                _paramLabels[viewNo][6].Content = hr.ToString("N1") + " bpm";
            }

            _paramLabels[viewNo][7].Content = param.VECount.ToString();
        }
           
        /// <summary>
        /// Resting variant: fills labels 0 to 5 and sets the ST map's parameter name and
        /// amplitudes.
        /// </summary>
        private void ShowParameter(FileFormat.RhythmParameter rParam, FileFormat.MorphologyParameter mParam, int viewNo)
        {
            switch (viewNo)
            {
                case 0:
                    restingParamLabel1.Visibility = Visibility.Visible;
                    restingParam1.Visibility = Visibility.Visible;
                    longtermParamLabel1.Visibility = Visibility.Collapsed;
                    longtermParam1.Visibility = Visibility.Collapsed;
                    break;
                case 1:
                    restingParamLabel2.Visibility = Visibility.Visible;
                    restingParam2.Visibility = Visibility.Visible;
                    longtermParamLabel2.Visibility = Visibility.Collapsed;
                    longtermParam2.Visibility = Visibility.Collapsed;
                    break;
            }

            _paramLabels[viewNo][0].Content = rParam.HeartRate.ToString() + " bpm";
            _paramLabels[viewNo][1].Content = rParam.R_PRint.ToString() + " ms";
            _paramLabels[viewNo][2].Content = rParam.R_QRSdur.ToString() + " ms";
            _paramLabels[viewNo][3].Content = rParam.R_QTint.ToString() + "/" + rParam.R_QTCint.ToString() + " ms";
            _paramLabels[viewNo][4].Content = rParam.R_Paxis.ToString() + "-" + rParam.R_QRSaxis.ToString() + "-" + rParam.R_Taxis.ToString();

            // Label 5 shows |S amplitude of lead index 6|, |R amplitude of lead index 10| and
            // their sum.
            int sabs = Math.Abs(mParam.M_Samp[6]);
            int rabs = Math.Abs(mParam.M_Ramp[10]); 
            _paramLabels[viewNo][5].Content = sabs + "/" + rabs + "/" + (sabs + rabs) +" mm";

            // Setting 0 picks by heart rate (STj above 120 bpm, otherwise ST60). Settings 1 and 2
            // fix ST60 or ST80, and any other value leaves the ST map as it was.
            switch (Properties.Settings.Default.analysisSTAnalysis)
            {
                case 0:
                    _stMaps[viewNo].Parameter = (rParam.HeartRate > 120) ? "STj" : "ST60A"; 
                    _stMaps[viewNo].STamp = (rParam.HeartRate > 120) ? mParam.M_STamp : mParam.M_ST60amp;
                    break;
                case 1:
                    _stMaps[viewNo].Parameter = "ST60A"; 
                    _stMaps[viewNo].STamp = mParam.M_ST60amp;
                    break;
                case 2:
                    _stMaps[viewNo].Parameter = "ST80A";
                    _stMaps[viewNo].STamp = mParam.M_ST80amp;
                    break;
            }
        }

        /// <summary>
        /// One row per lead in lead order, which measurementGrid_LoadingRow relies on for its
        /// headers. The casts to int drop any fractional part.
        /// </summary>
        private void ShowMeasurement(FileFormat.MorphologyParameter param, int viewNo)
        {
            Database.MorphologyParamCollection mCollection = new Database.MorphologyParamCollection();
            for (int i = 0; i < 12; i++)
            {
                mCollection.Add(new Database.MorphologyParamItem
                {
                    Ch = param.Ch[i],
                    PRint = (int)param.M_PRint[i],
                    Pamp = (int)param.M_Pamp[i],
                    Pdur = (int)param.M_Pdur[i],
                    Qamp = (int)param.M_Qamp[i],
                    Qdur = (int)param.M_Qdur[i],
                    Ramp = (int)param.M_Ramp[i],
                    Rdur = (int)param.M_Rdur[i],
                    Samp = (int)param.M_Samp[i],
                    Sdur = (int)param.M_Sdur[i],
                    QRSdur = (int)param.M_QRSdur[i],
                    QRSamp = (int)param.M_QRSamp[i],
                    Tamp = (int)param.M_Tamp[i],
                    STamp = (int)param.M_STamp[i],
                    ST60amp = (int)param.M_ST60amp[i],
                    ST80amp = (int)param.M_ST80amp[i],
                    QTCint = (int)param.M_QTCint[i]
                });
            }
            _measureGrids[viewNo].ItemsSource = mCollection;
            _measureGrids[viewNo].InvalidateVisual();
        }

        /// <summary>
        /// The HRV table holds a single row and goes to the HRV grid of this view (index viewNo +
        /// 2).
        /// </summary>
        private void ShowMeasurement(FileFormat.HRVParameter param, int viewNo)
        {
            Database.HRVParamCollection hCollection = new Database.HRVParamCollection();
            hCollection.Add(new Database.HRVParamItem
            {
                HeartRate = param.HeartRate,
                SDNN = param.SDNN,
                TP = param.TP,
                VLF = param.VLF,
                LF = param.LF,
                HF = param.HF,
                Level = param.Level,
                LogTP = param.logTP,
                LogVLF = param.logVLF,
                LogLF = param.logLF,
                LogHF = param.logHF,
                NormLF = param.normLF,
                NormHF = param.normHF,
                RatioLFHF = param.ratioLF_HF,
                RRInterval = param.RRinterval,
                RMSSD = param.RMS_SD
            });
            _measureGrids[viewNo + 2].ItemsSource = hCollection;
            _measureGrids[viewNo + 2].InvalidateVisual();
        }

        /// <summary>
        /// Lists the interpretation statements with a bullet image. A null array adds nothing,
        /// because `i &lt; null` is false. Labels that resolve empty are skipped.
        /// </summary>
        private void ShowInterpretation<T>(T[] nameCode, int viewNo, bool isLongterm = false)
        {
            _diagnosisBoxes[viewNo].Items.Clear();
            string dirPath = Utils.IsDarkMode() ? @"/ECG;component/Resources/Black/" : @"/ECG;component/Resources/White/";

            for (int i = 0; i < nameCode?.Length; i++)
            {
                string label = DiagnosisLabelFrom(nameCode[i].ToString());
                if (isLongterm)
                {
                    // Long-term codes are parsed as integers into ArrythmiaEnum, replacing the
                    // resource lookup made just above.
                    label = Utils.DiagnosisLabelFrom((ArrythmiaEnum)int.Parse(nameCode[i].ToString()));
                }

                if (String.IsNullOrEmpty(label) == false)
                {
                    _diagnosisBoxes[viewNo].Items.Add(
                        new ImageTextItem
                        {
                            Name = label,
                            Picture = new BitmapImage(new Uri(dirPath + "bullet-6-px.png", UriKind.Relative))
                        });
                }
            }
        }

        /// <summary>
        /// Looks up the resource named "G" plus the code; a missing key gives null, which
        /// ShowInterpretation skips.
        /// </summary>
        private string DiagnosisLabelFrom(string nameCode)
        {
            return Properties.Resources.ResourceManager.GetString("G" + nameCode);
        }

        private void ShowDoctorComment(Database.PatientInfo patient, int viewNo)
        {
            _commentBoxes[viewNo].Text = patient.Comment;
        }


        /// <summary>
        /// Builds both event lists from the long-term file, showing each sample index as mm:ss at
        /// 500 samples per second. For example, 75000 is 150 s, shown as "02:30".
        /// </summary>
        private void ShowEvents(FileFormat.LongtermFile file)
        {
            // arrhythmia event
            FileFormat.LongtermArrythmiaEvent arrEvent = file.GetArrythmiaEvent();
            List<ReviewEventLabel> arrEventSource = new List<ReviewEventLabel>();
            for (int i = 0; i < arrEvent.Count; i++)
            {
                int second = arrEvent.Index[i] / 500;
                arrEventSource.Add(new ReviewEventLabel
                {
                    Tag = 0,   // Arrythmia Event
                    Index = arrEvent.Index[i],
                    Time = $"{second / 60:D02}:{second % 60:D02}",
                    Event = Utils.DiagnosisLabelFrom((ArrythmiaEnum)arrEvent.Code[i])
                });
            }
            SetEventsToDataGrid(arrhythmiaEventGrid, arrEventSource);

            // user event
            FileFormat.LongtermUserEvent userEvent = file.GetUserEvent();
            List<ReviewEventLabel> userEventSource = new List<ReviewEventLabel>();
            for (int i = 0; i < userEvent.Count; i++)
            {
                int second = userEvent.Index[i] / 500;
                userEventSource.Add(new ReviewEventLabel
                {
                    Tag = 1,   // User Event
                    Index = userEvent.Index[i],
                    Time = $"{second / 60:D02}:{second % 60:D02}",
                    Event = userEvent.Comment[i]
                });
            }
            SetEventsToDataGrid(userEventGrid, userEventSource);
        }

        /// <summary>
        /// Binds the list and sizes exactly two columns, a fixed time column and a stretching event
        /// column.
        /// </summary>
        private void SetEventsToDataGrid(DataGrid grid, IEnumerable<ReviewEventLabel> source)
        {
            grid.ItemsSource = source;
            grid.Columns[0].Width = new DataGridLength(72);
            grid.Columns[1].Width = new DataGridLength(1, DataGridLengthUnitType.Star);
            grid.Columns[0].MinWidth = 72;
            grid.Columns[1].MinWidth = 100;
        }

        #endregion
    }
}
