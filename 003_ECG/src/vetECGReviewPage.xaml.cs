/*
 * Shows one or two ECG studies of a pet for review. A resting (10-second) or long-term record is
 * read into a per-view slot, drawn as lead wave controls in the layout picked by the annunciator's
 * view mode, and summarised in side panels with parameters, interpretation, measurement tables,
 * events and a doctor comment. A selection in either file combo box drives the flow: ReadStudyFile
 * fills _studyFiles, the AddWaveControl methods put WaveControl children into the view grids, and
 * the Show and Update methods refresh the side panels and control visibility. Layout state shared
 * by the handlers (UnitGrid, _horizontalUnitCount, _timeSpanOnView, speed, gain and per-view start
 * times) is recomputed on size, DPI or speed changes, and both views are then cleared and rebuilt.
 * Mouse handlers on the first view add a measuring line with a time or amplitude label,
 * RR-interval marks and a magnifier; Pet, Collection, SelectedFileList and Annuciator must be set
 * before the page loads.
 */
using CommonLibs;
using Database;
using ECG.FileFormat;
using ECG.Print;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using RES = ECG.Properties.Resources;

namespace ECG
{
    public partial class VetECGReviewPage : Page, IPrintMenu, INotifyPropertyChanged
    {
        /// <summary>
        /// Sets DataContext to the page itself so XAML bindings such as UnitGrid resolve against
        /// these properties. Builds the theme resources, then gathers named controls into per-view
        /// arrays indexed by view number 0 or 1. In _viewGrids, each view's entries 0 to 3 are the
        /// wave1 to wave4 grids and entry 4 is the wave0 grid, which the seven-channel and ST map
        /// layouts fill. Mouse handlers are attached to waveGrid1 only, so measuring, zooming and
        /// RR marks work on the first view, which the magnifier's VisualBrush also mirrors.
        /// </summary>
        public VetECGReviewPage()
        {
            this.DataContext = this;
            InitializeComponent();
            InitializeTheme();
            _viewGrids = new Grid[2][] { new Grid[] { view1Wave1Grid, view1Wave2Grid, view1Wave3Grid, view1Wave4Grid, view1Wave0Grid }, new Grid[] { view2Wave1Grid, view2Wave2Grid, view2Wave3Grid, view2Wave4Grid, view2Wave0Grid } };
            // Label order per view is heart rate, PR, QRS, QT/QTc, PRT, SV, long-term heart rate,
            // VE. Both ShowParameter overloads write by position 0 to 7, so this order must match
            // them.
            _paramLabels = new Label[2][] { new Label[] { labelHearRate1, labelPR1, labelQRS1, labelQTQTC1, labelPRT1, labelSV1, labelLongtermHearRate1, labelVE1 }, new Label[] { labelHearRate2, labelPR2, labelQRS2, labelQTQTC2, labelPRT2, labelSV2, labelLongtermHearRate2, labelVE2 } };
            _diagnosisBoxes = new ListBox[] { interpretationBox1, interpretationBox2 };
            _commentBoxes = new TextBox[] { commentBox1, commentBox2 };
            // Morphology grids sit at 0 and 1 and HRV grids at 2 and 3, so view n's HRV grid is at
            // n + 2. ShowMeasurement and UpdateMeasurementViewStatus both rely on that offset.
            _measureGrids = new DataGrid[] { measurementGrid1, measurementGrid2, hrvParameterGrid1, hrvParameterGrid2 };
            _stMaps = new STMapControl[] { stMap1, stMap2 };
            _timeSelectors = new TimeRangeSelector[] { timeSelector1, timeSelector2 };
            this.waveGrid1.MouseDown += WaveGrid1_MouseDown;
            this.waveGrid1.MouseMove += WaveGrid1_MouseMove;
            this.waveGrid1.MouseUp += WaveGrid1_MouseUp;
            ((VisualBrush)this.magnifier.Fill).Visual = waveGrid1;
        }

        #region Properties
        /// <summary>
        /// Must be set before Page_Loaded. It is subscribed there, unsubscribed in Page_Unloaded,
        /// and called by UpdateAnnuciatorMode on every file selection.
        /// </summary>
        public VetECGReviewAnnuciator Annuciator { get; set; }
        public event PropertyChangedEventHandler PropertyChanged;
        public event IPrintMenu.Enabler SetEnable;
        private void OnPropertyChanged(string v)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(v));
        }

        /// <summary>
        /// Chooses which layout AddWaveControls builds and which controls UpdateUIElementsStatus
        /// shows. It is replaced whenever the annunciator raises ECGReviewSelected.
        /// </summary>
        public VetECGReviewMode ViewMode { get; set; }

        public PetInfo Pet { get; set; }
        /// <summary>
        /// All studies offered in file1ComboBox, in combo order. file1ComboBox.SelectedIndex is
        /// used directly as an index into it, so the collection must not be reordered after
        /// BuildStudyListCombobox.
        /// </summary>
        public StudyCollection Collection { get; set; }
        /// <summary>
        /// Must hold at least one item before load. Its first item picks view 1's initial study,
        /// and a second item is preselected in view 2 only when it is a 10-second record.
        /// </summary>
        public List<StudyListItem> SelectedFileList { get; set; }
        /// <summary>
        /// The 10-second subset of Collection, rebuilt by BuildStudyListCombobox in the same order
        /// as file2ComboBox. That shared order lets a file2ComboBox index map straight to an item
        /// here.
        /// </summary>
        public StudyCollection CollectionResting { get; private set; } = new StudyCollection();
        /// <summary>
        /// Pixel size of one grid unit at the current DPI. Width-to-time and height-to-amplitude
        /// conversions divide by it, and the setter raises PropertyChanged so bound XAML follows.
        /// </summary>
        public Rect UnitGrid
        {
            get
            {
                return _unitGrid;
            }
            set
            {
                _unitGrid = value;
                OnPropertyChanged("UnitGrid");
            }
        }

        #endregion
        #region Private fields
        /// <summary>
        /// One slot per view holding a RestingFile, a LongtermFile or null. Null means no study is
        /// loaded or the last read failed, and the wave builders return early on it.
        /// </summary>
        private object[] _studyFiles = new object[2] { null, null };
        /// <summary>
        /// Lead, speed and gain start from saved settings. Of the three, only the lead is written
        /// back when the user changes it.
        /// </summary>
        private int _lead = Properties.Settings.Default.fullLead;
        private PaperSpeedEnum _speed = (PaperSpeedEnum)Properties.Settings.Default.ecgSpeed;
        private SignalGainEnum _gain = (SignalGainEnum)Properties.Settings.Default.ecgGain;
        /// <summary>
        /// Start of the visible long-term window per view, in seconds, set by the time selectors.
        /// NewWaveControl multiplies it by 500 to get a sample index.
        /// </summary>
        private int[] _startTime = new int[2] { 0, 0 };
        private bool _pacemakerDisplay = true;
        private Rect _unitGrid;
        /// <summary>
        /// Whole grid units that fit across the view, minus two; _timeSpanOnView is derived from it
        /// and the paper speed. The backup copy lets view1Grid_SizeChanged skip rebuilds when a
        /// resize leaves the count unchanged.
        /// </summary>
        private int _horizontalUnitCount = 0;
        private int _horizontalUnitCountBackup = 0;
        private double _timeSpanOnView;
        private ToolTip _measureLabel = new ToolTip();
        /// <summary>
        /// Moves from None to Ready when measure is checked, from Ready to OnJob on mouse down, and
        /// back to Ready on mouse up.
        /// </summary>
        private MeasureMode _measuring = MeasureMode.None;
        private Point _measureStartPoint;
        private Point _measureEndPoint;
        private Line _measureLine;
        /// <summary>
        /// _autoGainDenomiator (1 or 2), _hittedPaddingX and _hittedGridName are set by the hit
        /// test when a measurement starts. They are later used to scale amplitude readings and to
        /// place RR marks.
        /// </summary>
        private int _autoGainDenomiator;
        private double _hittedPaddingX;
        private string _hittedGridName;
        private double _magnifierRadius;
        /// <summary>
        /// 0 while the side panel closes and 336 while it opens. CloseAnimation_Completed reads it
        /// to set the final column widths.
        /// </summary>
        private double _sidePanelWidthTarget;
        /// <summary>
        /// Event chosen in one of the event grids. UpdateFocusEventLabel highlights it after the
        /// time window moves, and UpdateUIElementsStatus clears it.
        /// </summary>
        private ReviewEventLabel _focusEventLabel;
        #endregion
        #region UI initialize for display        
        /// <summary>
        /// Once the page is loaded, rebuilds the wave controls and resizes the magnifier. Before
        /// that, Page_Loaded does the first layout itself.
        /// </summary>
        protected override void OnDpiChanged(DpiScale oldDpi, DpiScale newDpi)
        {
            base.OnDpiChanged(oldDpi, newDpi);
            if (this.IsLoaded)
            {
                UpdateViewGrid();
                UpdateMagnifierSize();
            }
        }
        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            if (this.IsLoaded)
            {
                UpdateViewGrid();
            }
        }
        /// <summary>
        /// Recomputes how many grid units and seconds fit in view 1, then clears and rebuilds both
        /// views. For example, a 1040-pixel view with 20-pixel units gives 1040 / 20 − 2 = 50
        /// units. If GridCountPerSecFrom returns 5 for the current speed, 10 seconds fit, so
        /// long-term views request 5000 samples. The RR button is unchecked and disabled until a
        /// new horizontal measurement is made.
        /// </summary>
        private void UpdateViewGrid()
        {
            this._horizontalUnitCount = (int)(this.view1Grid.ActualWidth / this.UnitGrid.Width) - 2;
            this._timeSpanOnView = this._horizontalUnitCount / Utils.GridCountPerSecFrom(_speed);
            ClearGrid(_viewGrids[0]);
            ClearGrid(_viewGrids[1]);
            AddWaveControls();
            UpdateRRButton(false);
        }

        /// <summary>
        /// Order matters here. UnitGrid and the time span must be known, and the wave brushes
        /// coloured, before BuildStudyListCombobox sets the combo selections. Those selections go
        /// through fileComboBox_SelectionChanged, which reads the files and builds wave controls
        /// from these values. Pet must already be set, since its pacemaker flag decides whether
        /// pacemaker marks are drawn.
        /// </summary>
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            SetEnable?.Invoke(true);
            petControl.Pet = Pet;
            this._pacemakerDisplay = Pet.Pacemaker;

            UnitGrid = Utils.GetUnitGrid(VisualTreeHelper.GetDpi(this));
            this._horizontalUnitCount = (int)(this.view1Grid.ActualWidth / this.UnitGrid.Width) - 2;
            _timeSpanOnView = _horizontalUnitCount / Utils.GridCountPerSecFrom(_speed);

            // The background setting chooses grid paper with dark strokes or a black screen with
            // green strokes. The shared brushes are recoloured in place, so any control already
            // holding them changes colour too.
            if (Properties.Settings.Default.displayBackground == (int)BackgroundThemeEnum.Grid)
            {
                this.contentGrid.Background = this.Resources["magentaGrid"] as DrawingBrush;

                (this.Resources["guideBrush"] as SolidColorBrush).Color = Colors.DimGray;
                (this.Resources["labelBrush"] as SolidColorBrush).Color = Colors.Black;
                (this.Resources["waveBrush"] as SolidColorBrush).Color = Colors.Black;
            }
            else
            {
                this.contentGrid.Background = Brushes.Black;
                (this.Resources["guideBrush"] as SolidColorBrush).Color = Colors.YellowGreen;
                (this.Resources["labelBrush"] as SolidColorBrush).Color = Colors.LimeGreen;
                (this.Resources["waveBrush"] as SolidColorBrush).Color = Colors.SpringGreen;
            }
            BuildStudyListCombobox();
            InitCompareButtons();
            UpdateUIElementsStatus();
            UpdateMagnifierSize();
            // All six side-panel section toggles start checked, one set of three per view.
            paramButton1.IsChecked = true;
            interpreButton1.IsChecked = true;
            doctorButton1.IsChecked = true;
            paramButton2.IsChecked = true;
            interpreButton2.IsChecked = true;
            doctorButton2.IsChecked = true;
            // Subscribed on load and removed on unload, so mode changes from the annunciator reach
            // only a page that is on screen.
            Annuciator.ECGReviewSelected += ViewMode_SelectionChanged;
        }
        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
            Annuciator.ECGReviewSelected -= ViewMode_SelectionChanged;
            // The measure label is a tooltip popup, so it is closed here to keep it from outliving
            // the page.
            this._measureLabel.IsOpen = false;
        }

        /// <summary>
        /// Picks dark or light resource values once, from Utils.IsDarkMode, during construction.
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
        /// Registers the light theme's brushes, gradient-stop colours and the White icon set as
        /// page resources under fixed keys that the XAML looks up.
        /// </summary>
        private void SetWhiteTheme()
        {
            AddResource(ResourceEnum.ColorBrush, "BoardBkBrush", "#ffffff");
            AddResource(ResourceEnum.ColorBrush, "SidePanelBkBrush", "#d9e1e7");

            AddResource(ResourceEnum.ColorBrush, "HeartRateBoxBkBrush", "#ffffff");
            AddResource(ResourceEnum.ColorBrush, "HeartRateTxtBrush", "#ff8400");
            
            AddResource(ResourceEnum.ColorBrush, "LeadBoxBkBrush", "#d9e1e7");
            AddResource(ResourceEnum.ColorBrush, "AutoDefaultBrush", "#758fa9");
            AddResource(ResourceEnum.ColorBrush, "AutoDisableBrush", "#d9e1e7");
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
        /// <summary>
        /// Dark counterpart of SetWhiteTheme; its icons come from the Black image folder.
        /// </summary>
        private void SetDarkTheme()
        {
            AddResource(ResourceEnum.ColorBrush, "BoardBkBrush", "#111319");
            AddResource(ResourceEnum.ColorBrush, "SidePanelBkBrush", "#373c4a");

            AddResource(ResourceEnum.ColorBrush, "HeartRateBoxBkBrush", "#111319");
            AddResource(ResourceEnum.ColorBrush, "HeartRateTxtBrush", "#ffa200");

            AddResource(ResourceEnum.ColorBrush, "LeadBoxBkBrush", "#1c202a");
            AddResource(ResourceEnum.ColorBrush, "AutoDefaultBrush", "#cbd2e6");
            AddResource(ResourceEnum.ColorBrush, "AutoDisableBrush", "#565b6a");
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
        /// Registers each icon under the same key in both themes, and only the folder chosen by
        /// AddResource differs. A new icon therefore needs a file in both the White and Black
        /// resource folders.
        /// </summary>
        private void AddIconImages(ResourceEnum blackOrWhite)
        {
            AddResource(blackOrWhite, "TopBarBkBrush", "bar-1836-x-64.png");

            AddResource(blackOrWhite, "SidePanelOpen", "close-button-default.png");
            AddResource(blackOrWhite, "SidePanelOverInUncheck", "close-button-over.png");
            AddResource(blackOrWhite, "SidePanelClose", "open-button-default.png");
            AddResource(blackOrWhite, "SidePanelOverInCheck", "open-button-over.png");

            AddResource(blackOrWhite, "AutoIconEU", "button-296-x-104-default.png");
            AddResource(blackOrWhite, "AutoIconOU", "button-296-x-104-over.png");
            AddResource(blackOrWhite, "AutoIconEC", "button-296-x-104-select.png");
            AddResource(blackOrWhite, "AutoIconOC", "button-296-x-104-over-stop.png");
            AddResource(blackOrWhite, "AutoIconD", "button-296-x-104-disable.png");

            AddResource(blackOrWhite, "ZoomIconEU", "zoom-button-default.png");
            AddResource(blackOrWhite, "ZoomIconEC", "zoom-button-select.png");
            AddResource(blackOrWhite, "ZoomIconO", "zoom-button-over.png");
            AddResource(blackOrWhite, "ZoomIconD", "zoom-button-disable.png");
            AddResource(blackOrWhite, "MeasureIconEU", "measure-button-default.png");
            AddResource(blackOrWhite, "MeasureIconEC", "measure-button-select.png");
            AddResource(blackOrWhite, "MeasureIconO", "measure-button-over.png");
            AddResource(blackOrWhite, "MeasureIconD", "measure-button-disable.png");
            AddResource(blackOrWhite, "RRIconEU", "rr-button-default.png");
            AddResource(blackOrWhite, "RRIconEC", "rr-button-select.png");
            AddResource(blackOrWhite, "RRIconO", "rr-button-over.png");
            AddResource(blackOrWhite, "RRIconD", "rr-button-disable.png");
            AddResource(blackOrWhite, "CompareIconEU", "compare-icon-button-default.png");
            AddResource(blackOrWhite, "CompareIconEC", "compare-icon-button-select.png");
            AddResource(blackOrWhite, "CompareIconO", "compare-icon-button-over.png");
            AddResource(blackOrWhite, "CompareIconD", "compare-icon-button-disable.png");

            AddResource(blackOrWhite, "SectionOpenIcon", "close-button-bottom.png");
            AddResource(blackOrWhite, "SectionCloseIcon", "close-button-top.png");
        }
        /// <summary>
        /// Converts content according to its kind. A Color key gets a Color parsed from a hex
        /// string, and a ColorBrush key gets a Brush from BrushConverter. Image kinds get an
        /// ImageSource from a pack URI into the White or Black folder of the ECG assembly.
        /// Resources.Add is used, so each key can be added only once per page instance.
        /// </summary>
        private void AddResource(ResourceEnum resource, string name, string content)
        {
            switch (resource)
            {
                case ResourceEnum.Color:
                    this.Resources.Add(name, (Color)ColorConverter.ConvertFromString(content));
                    break;
                case ResourceEnum.ColorBrush:
                    this.Resources.Add(name, new BrushConverter().ConvertFrom(content));
                    break;
                case ResourceEnum.PngImageWhite:
                    this.Resources.Add(name, new ImageSourceConverter().ConvertFromString("pack://application:,,,/ECG;component/Resources/White/" + content));
                    break;
                case ResourceEnum.PngImageBlack:
                    this.Resources.Add(name, new ImageSourceConverter().ConvertFromString("pack://application:,,,/ECG;component/Resources/Black/" + content));
                    break;
            }
        }
        private enum ResourceEnum
        {
            Color,
            ColorBrush,
            PngImageWhite,
            PngImageBlack
        }

        /// <summary>
        /// Selects which slice of a resting record GetWaveFrom copies. Options are the whole
        /// record, the first or second half, a 40% slice (FirstQuard, SecondQuard), or one
        /// representative beat padded on both sides.
        /// </summary>
        private enum DataMode
        {
            Full,
            FirstHalf,
            SecondHalf,
            FirstQuard,
            SecondQuard,
            Beat
        }

        private enum MeasureMode
        {
            None,
            Ready,
            OnJob
        }

        /// <summary>
        /// Fills file1ComboBox with every study and file2ComboBox with only the 10-second studies,
        /// copying those into CollectionResting in the same order. Preselected indexes come from
        /// matching Ids in SelectedFileList; a study that is not found leaves −1, meaning no
        /// selection. Clearing the combos may raise fileComboBox_SelectionChanged, which returns at
        /// once for index −1.
        /// </summary>
        private void BuildStudyListCombobox()
        {
            int item1Id = SelectedFileList.ElementAt(0).Id;
            int item2Id = -1;
            int selectedIndex1 = -1;
            int selectedIndex2 = -1;

            // View 2 can only hold a resting study. A second selected item with any other period
            // is ignored, and view 2 starts empty.
            if (SelectedFileList.Count > 1 && SelectedFileList.ElementAt(1).Period == RecordPeriodEnum._10S)
            {
                item2Id = SelectedFileList.ElementAt(1).Id;
            }
                
            file1ComboBox.Items.Clear();
            file2ComboBox.Items.Clear();
            CollectionResting.Clear();
            foreach (StudyListItem item in Collection)
            {
                int index = file1ComboBox.Items.Add(new ImageTextItem { Name = item.RecordTime, Picture = GetDurationImage(item.Period), Period = item.Period });
                if (item1Id == item.Id)
                {
                    selectedIndex1 = index;
                }

                if (item.Period == RecordPeriodEnum._10S)
                {
                    CollectionResting.Add(item);
                    int index2 = file2ComboBox.Items.Add(new ImageTextItem { Name = item.RecordTime, Picture = GetDurationImage(item.Period), Period = item.Period });
                    if (item2Id == item.Id)
                    {
                        selectedIndex2 = index2;
                    }
                }
            }
            // Setting SelectedIndex raises fileComboBox_SelectionChanged, which is where each
            // view's study is actually read and drawn.
            file1ComboBox.SelectedIndex = selectedIndex1;
            file2ComboBox.SelectedIndex = selectedIndex2;
        }

        /// <summary>
        /// Maps a record period to its badge image in the current theme folder; any unlisted period
        /// falls back to the 10-second badge.
        /// </summary>
        private ImageSource GetDurationImage(RecordPeriodEnum period)
        {
            string dirPath = Utils.IsDarkMode() ? "/ECG;component/Resources/Black/" : "/ECG;component/Resources/White/";

            switch (period)
            {
                case RecordPeriodEnum._10S:
                    return new BitmapImage(new Uri(dirPath + "10-sec.png", UriKind.Relative));
                case RecordPeriodEnum._1M:
                    return new BitmapImage(new Uri(dirPath + "1-min.png", UriKind.Relative));
                case RecordPeriodEnum._3M:
                    return new BitmapImage(new Uri(dirPath + "3-min.png", UriKind.Relative));
                case RecordPeriodEnum._5M:
                    return new BitmapImage(new Uri(dirPath + "5-min.png", UriKind.Relative));
                case RecordPeriodEnum._10M:
                    return new BitmapImage(new Uri(dirPath + "10-min.png", UriKind.Relative));
                case RecordPeriodEnum._20M:
                    return new BitmapImage(new Uri(dirPath + "20-min.png", UriKind.Relative));
                case RecordPeriodEnum._30M:
                    return new BitmapImage(new Uri(dirPath + "30-min.png", UriKind.Relative));
                default:
                    return new BitmapImage(new Uri(dirPath + "10-sec.png", UriKind.Relative));
            }
        }

        /// <summary>
        /// Compare mode starts on only when more than one study was selected and the first of them
        /// is a 10-second record. With a single study in Collection, the button is disabled
        /// altogether. When compare is off, the second view's row collapses to zero height and its
        /// side panel is hidden, the same as compareButton_Pressed does.
        /// </summary>
        private void InitCompareButtons()
        {
            if (Collection.Count == 1)
            {
                this.compareButton.IsEnabled = false;
            }
            if (SelectedFileList.Count == 1)
            {
                this.compareButton.IsChecked = false;
            }
            else
            {
                StudyListItem firstItem = SelectedFileList.ElementAt(0);
                this.compareButton.IsChecked = (firstItem.Period == RecordPeriodEnum._10S);
            }
            
            if (!compareButton.IsChecked)
            {
                this.splitter.Visibility = Visibility.Collapsed;
                this.view2Row.Height = new GridLength(0);
                sidePanel1.Visibility = Visibility.Visible;
                sidePanel2.Visibility = Visibility.Collapsed;
            }
        }
        #endregion
        #region Wave control initialize
        private Grid[][] _viewGrids;
        private Label[][] _paramLabels;
        private ListBox[] _diagnosisBoxes;
        private TextBox[] _commentBoxes;
        private DataGrid[] _measureGrids;
        private STMapControl[] _stMaps;
        private TimeRangeSelector[] _timeSelectors;

        /// <summary>
        /// Builds wave controls for view 1 and, when file2ComboBox has a selection, for view 2, in
        /// the ViewMode layout. Measurement mode and any other mode add nothing. Callers clear the
        /// grids first, so those modes leave the views empty.
        /// </summary>
        private void AddWaveControls()
        {
            switch (this.ViewMode)
            {
                case VetECGReviewMode.SevenChannel:
                    {
                        AddWaveControl12Ch(0);
                        if (file2ComboBox.SelectedIndex != -1)
                        {
                            AddWaveControl12Ch(1);
                        }
                        break;
                    }
                case VetECGReviewMode.STMap:
                    {
                        AddWaveControlSTMap(0);
                        if (file2ComboBox.SelectedIndex != -1)
                        {
                            AddWaveControlSTMap(1);
                        }
                        break;
                    }
                case VetECGReviewMode.Beat:
                    {
                        AddWaveControlRepresentativeBeat(0);
                        if (file2ComboBox.SelectedIndex != -1)
                        {
                            AddWaveControlRepresentativeBeat(1);
                        }
                        break;
                    }
                default: return;
            }
        }

        /// <summary>
        /// Switching layout clears and rebuilds the grids, closes the measure label and turns RR
        /// marks off. It then recomputes the visibility of combos, grids and buttons for the new
        /// mode.
        /// </summary>
        private void ViewMode_SelectionChanged(VetECGReviewMode viewMode)
        {
            this.ViewMode = viewMode;
            ClearGrid(_viewGrids[0]);
            ClearGrid(_viewGrids[1]);
            this._measureLabel.IsOpen = false;
            rrButton.IsChecked = false;
            AddWaveControls();
            UpdateUIElementsStatus();
        }

        /// <summary>
        /// Null entries are skipped.
        /// </summary>
        private void ClearGrid(Grid[] grids)
        {
            foreach (var grid in grids)
            {
                grid?.Children.Clear();
            }
        }

        /// <summary>
        /// Chooses the file class from the study's period: 10-second records become RestingFile,
        /// and anything else LongtermFile. It then parses the whole file from disk. Any exception
        /// leaves the slot null and returns false. The caller then keeps its previous drawing, but
        /// later rebuilds skip this view.
        /// </summary>
        private bool ReadStudyFile(int viewNo, StudyListItem study)
        {
            try
            {
                if (study.Period == RecordPeriodEnum._10S)
                {
                    _studyFiles[viewNo] = new RestingFile();
                }
                else
                {
                    _studyFiles[viewNo] = new LongtermFile();
                }
                // The stream is closed as soon as ReadStream returns.
                using (Stream stream = File.OpenRead(study.FileName))
                {
                    (_studyFiles[viewNo] as FileCommons).ReadStream(stream);
                    return true;
                }
            }
            catch (Exception)
            {
                _studyFiles[viewNo] = null;
                return false;
            }
        }
        private void AddWaveControl6Ch1(int viewNo)
        {
            FileCommons file = _studyFiles[viewNo] as FileCommons;
            if (file == null) return;

            if (file.GetStudyInfo().Type == StudyEnum.ECG)
            {
                RestingFile restingFile = file as RestingFile;
                for (int i = 0; i < 12; i++)
                {
                    _viewGrids[viewNo][i / 6].Children.Add(NewWaveControl(i, (i % 6 + 1) * 4 - 1, 4, restingFile, i > 5 ? DataMode.SecondHalf : DataMode.FirstHalf, i > 5 ? GuideSettings.None : this._gain == SignalGainEnum.InAuto ? GuideSettings.Multi : GuideSettings.Single));
                }
                _viewGrids[viewNo][4].Children.Add(NewWaveControl(_lead, 29, 5, restingFile, DataMode.Full, GuideSettings.Single));
            }
            else
            {
                LongtermFile longtermFile = file as LongtermFile;
                for (int i = 0; i < 12; i++)
                {
                    _viewGrids[viewNo][i / 6].Children.Add(NewWaveControl(i, (i % 6 + 1) * 5 - 1, 5, longtermFile, i > 5 ? GuideSettings.None : this._gain == SignalGainEnum.InAuto ? GuideSettings.Multi : GuideSettings.Single, this._startTime[viewNo], (int)(500 * this._timeSpanOnView) / 2));
                }
                _timeSelectors[viewNo].SetCurrentValue(TimeRangeSelector.RangeValueProperty, _timeSpanOnView / 2);
            }
        }

        /// <summary>
        /// Draws seven leads stacked in the view's wave0 grid, lead i with its zero line at (i + 1)
        /// × 4.5 − 1 units: 3.5, 8, 12.5 … 30.5. A resting study shows its full record and widens
        /// waveView1 to the content column. A long-term study shows _timeSpanOnView seconds from
        /// the view's _startTime and sets the time selector's range to the same span.
        /// </summary>
        private void AddWaveControl12Ch(int viewNo)
        {
            FileCommons file = _studyFiles[viewNo] as FileCommons;
            if (file == null) return;

            if (file.GetStudyInfo().Type == StudyEnum.ECG)
            {
                RestingFile restingFile = _studyFiles[viewNo] as RestingFile;
                for (int i = 0; i < 7; i++)
                {
                    _viewGrids[viewNo][4].Children.Add(NewWaveControl(i, (i + 1) * 4.5 - 1, 5, restingFile, DataMode.Full, GuideSettings.Single));
                }
                waveView1.Width = this.contentPanelColumn.ActualWidth;
            }
            else
            {
                LongtermFile longtermFile = file as LongtermFile;
                for (int i = 0; i < 7; i++)
                {
                    _viewGrids[viewNo][4].Children.Add(NewWaveControl(i, (i + 1) * 4.5 - 1, 5, longtermFile, GuideSettings.Single, this._startTime[viewNo], (int)(500 * this._timeSpanOnView)));
                }
                this._timeSelectors[viewNo].SetCurrentValue(TimeRangeSelector.RangeValueProperty, _timeSpanOnView);
            }
        }

        /// <summary>
        /// Only resting studies get this layout; a long-term file fails the cast and the view stays
        /// empty. Leads 0 to 5 sit at 3.5 to 26 units with RR height 4, using the multi guide under
        /// auto gain. Lead 6 sits at 30.5 with height 5.
        /// </summary>
        private void AddWaveControlSTMap(int viewNo)
        {
            RestingFile file = _studyFiles[viewNo] as RestingFile;
            if (file == null) return;
            for (int i = 0; i < 6; i++)
            {
                _viewGrids[viewNo][4].Children.Add(NewWaveControl(i, (i % 6 + 1) * 4.5 - 1, 4, file, DataMode.Full, this._gain == SignalGainEnum.InAuto ? GuideSettings.Multi : GuideSettings.Single));
            }
            _viewGrids[viewNo][4].Children.Add(NewWaveControl(6, 30.5d, 5, file, DataMode.Full, GuideSettings.Single));
        }

        /// <summary>
        /// Lays out seven beats, three per grid. i / 3 puts leads 0–2 in grid 0, 3–5 in grid 1 and
        /// lead 6 in grid 2, and (i % 3 + 1) × 5 − 1 places each row at 4, 9 or 14 units. Only the
        /// first grid's beats get a guide.
        /// </summary>
        private void AddWaveControlRepresentativeBeat(int viewNo)
        {
            RestingFile file = _studyFiles[viewNo] as RestingFile;
            if (file == null) return;

            for (int i = 0; i < 7; i++)
            {
                _viewGrids[viewNo][i / 3].Children.Add(NewWaveControl(i, (i % 3 + 1) * 5 - 1, 5, file, DataMode.Beat, i > 2 ? GuideSettings.None : this._gain == SignalGainEnum.InAuto ? GuideSettings.Multi : GuideSettings.Single));
            }
        }

        /// <summary>
        /// Builds one lead's WaveControl for a resting record. When a guide is drawn, the wave
        /// starts 2 units in and the start line is transparent; without a guide it starts at 0 and
        /// the start line takes the guide colour. Leads indexed above 5 pass 2 to the WaveControl
        /// constructor, the same split the measure hit test uses when it picks denominator 2.
        /// </summary>
        private WaveControl NewWaveControl(int index, double zeroPointOffsetY, int rrHeight, RestingFile file, DataMode dataMode, GuideSettings guideMode)
        {
            var guideBrush = (guideMode == GuideSettings.None) ? this.Resources["guideBrush"] as SolidColorBrush : Brushes.Transparent;
            Rect unitGrid = Utils.GetUnitGrid(VisualTreeHelper.GetDpi(this));
            
            int paddingHorizontal = 0;
            if (guideMode != GuideSettings.None) { paddingHorizontal = 2; }

            WaveControl waveControl = new WaveControl(unitGrid, index > 5 ? 2 : 1)
            {
                Label = Utils.VetLeadLabel(index),
                LabelBrush = this.Resources["labelBrush"] as SolidColorBrush,
                Guide = guideMode,
                GuideBrush = this.Resources["guideBrush"] as SolidColorBrush,
                ZeroPoint = new Point(paddingHorizontal, zeroPointOffsetY),
                Speed = this._speed,
                Gain = this._gain,
                WaveBrush = this.Resources["waveBrush"] as SolidColorBrush,
                StartLine = true,
                StartLineBrush = guideBrush,
                RRHeight = rrHeight               
            };
            waveControl.DrawData(this.GetWaveFrom(file, index, dataMode), false);

            // A beat is padded by 375 samples in front by GetWaveFrom, so PQRST points are drawn
            // with the same 375 offset. Pacemaker marks are drawn only for record slices, with the
            // slice length and block taken from the two helpers below.
            if (dataMode == DataMode.Beat)
            {                
                waveControl.DrawPQRST(this.GetPQRSTPosition(file, index), 375);
            }
            else
            {
                if (_pacemakerDisplay)
                {
                    var waveData = file.GetWaveData();
                    var duration = GetPacemakerDuration(dataMode);
                    var position = GetPacemakerPosition(dataMode);
                    var paceMakerIndex = file.GetPaceMakers(waveData.PaceMakerSampling, duration, position);
                    waveControl.DrawPaceMaker(paceMakerIndex);
                }
            }

            return waveControl;
        }
        /// <summary>
        /// Seconds of record covered by each data mode: 10 for the full record, 5 for a half, 4 for
        /// a 40% slice. Beat, and any other mode, gives 0.
        /// </summary>
        private double GetPacemakerDuration(DataMode dataMode)
        {
            double time = 0;
            switch (dataMode)
            {
                case DataMode.Full: time = 10; break;
                case DataMode.FirstHalf:
                case DataMode.SecondHalf: time = 5; break;
                case DataMode.FirstQuard:
                case DataMode.SecondQuard: time = 4; break;
            }
            return time;
        }
        /// <summary>
        /// Returns 1 for SecondHalf and SecondQuard and 0 for every other mode. For example,
        /// SecondHalf requests pacemakers with duration 5 and position 1.
        /// </summary>
        private int GetPacemakerPosition(DataMode dataMode)
        {
            int time = 0;
            switch (dataMode)
            {
                case DataMode.SecondHalf: time = 1; break;
                case DataMode.SecondQuard: time = 1; break;
            }
            return time;
        }

        /// <summary>
        /// Copies one lead's samples out of file.Wave, which holds every lead back to back with
        /// fullCount samples each at 500 per second. For a 10-second record, fullCount is 5000, so
        /// lead 2 starts at 10000, and SecondHalf copies 2500 samples from 12500. Buffer.BlockCopy
        /// counts bytes, hence the × 4 for int. For Beat, the span from M_Start to M_End is copied
        /// and then placed in a buffer 750 samples longer.
        /// </summary>
        private int[] GetWaveFrom(RestingFile file, int chNo, DataMode dataMode)
        {
            var mp = file.GetMorphologyParameter();
            int fullCount = Utils.SecondsFrom(file.GetStudyInfo().Period) * 500;
            int count;
            switch (dataMode)
            {
                case DataMode.FirstHalf: count = (fullCount) / 2; break;
                case DataMode.SecondHalf: count = (fullCount) / 2; break;
                case DataMode.FirstQuard: count = (fullCount) * 4 / 10; break;
                case DataMode.SecondQuard: count = (fullCount) * 4 / 10; break;
                case DataMode.Beat:
                    count = mp.M_End[chNo] - mp.M_Start[chNo];
                    break;
                default: count = fullCount; break;
            }
            int[] wave = new int[count];
            int position = chNo * fullCount;
            position += dataMode switch { DataMode.SecondHalf => count, DataMode.SecondQuard => count, DataMode.Beat => mp.M_Start[chNo], _ => 0 };
            Buffer.BlockCopy(file.Wave, position * 4, wave, 0, count * 4);

            if (dataMode == DataMode.Beat)
            {
                int[] beatWaveData = new int[count + 750]; // 375 empty samples before and after the beat
                Buffer.BlockCopy(wave, 0, beatWaveData, 375 * 4, count * 4);
                wave = beatWaveData;
            }
            return wave;
        }
        /// <summary>
        /// Returns P onset, P offset, QRS onset, QRS offset and T offset in that order; DrawPQRST
        /// receives them together with the 375-sample padding.
        /// </summary>
        private int[] GetPQRSTPosition(RestingFile file, int chNo)
        {
            var mp = file.GetMorphologyParameter();
            int[] pqrstPosition = { mp.M_Pon[chNo], mp.M_Poff[chNo], mp.M_QRSon[chNo], mp.M_QRSoff[chNo], mp.M_Toff[chNo] };
            return pqrstPosition;
        }

        /// <summary>
        /// Builds one lead's WaveControl for a long-term record from length filtered samples
        /// starting at startTime × 500. Pacemaker, arrhythmia and user-event marks are fetched for
        /// the same window, rounded up to whole seconds: 4800 samples give Math.Ceiling(9.6) = 10
        /// s.
        /// </summary>
        private WaveControl NewWaveControl(int index, double zeroPointOffsetY, int rrHeight, LongtermFile file, GuideSettings guideMode, int startTime, int length)
        {
            var guideBrush = (guideMode == GuideSettings.None) ? this.Resources["guideBrush"] as SolidColorBrush : Brushes.Transparent;
            int paddingHorizontal = (guideMode == GuideSettings.None) ? 0 : 2;
            WaveControl waveControl = new WaveControl(Utils.GetUnitGrid(VisualTreeHelper.GetDpi(this)), index > 5 ? 2 : 1)
            {
                Label = Utils.VetLeadLabel(index),
                LabelBrush = this.Resources["labelBrush"] as SolidColorBrush,
                Guide = guideMode,
                GuideBrush = this.Resources["guideBrush"] as SolidColorBrush,
                ZeroPoint = new Point(paddingHorizontal, zeroPointOffsetY),
                Speed = this._speed,
                Gain = this._gain,
                WaveBrush = this.Resources["waveBrush"] as SolidColorBrush,
                StartLine = true,
                StartLineBrush = guideBrush,
                RRHeight = rrHeight
            };
            int[] waveData = file.GetFilteredWaveData(index, startTime * 500, length);
            waveControl.DrawData(waveData, false);

            int seconds = (int)Math.Ceiling(length / 500.0);

            if (_pacemakerDisplay)
            {
                var waveInfo = file.GetWaveData();
                var paceMakerIndex = file.GetPaceMakers(waveInfo.PaceMakerSampling, startTime, seconds);
                waveControl.DrawPaceMaker(paceMakerIndex);
            }
            LongtermArrythmiaEvent arrythmiaEvent = file.GetArrythmiaEvent(startTime, seconds);
            waveControl.DrawArrythmiaEvent(arrythmiaEvent);
            LongtermUserEvent userEvent = file.GetUserEvent(startTime, seconds);
            waveControl.DrawUserEvent(userEvent);

            return waveControl;
        }
        private int[] GetWaveFrom(LongtermFile file, int chNo, int pos, int length)
        {
            int[] wave = file.GetFilteredWaveData(chNo);
            int[] waveData = new int[length];
            int copyCount = length;
            if (wave.Length < pos + copyCount)
            {
                copyCount = Math.Max(0, wave.Length - pos);
            }
            Buffer.BlockCopy(wave, pos * 4, waveData, 0, copyCount * 4);
            return waveData;
        }
        #endregion
        #region side panel 
        /// <summary>
        /// Fills a view's side panel according to the study type. Resting files give rhythm
        /// parameters, interpretation codes and the per-lead morphology table. Long-term files give
        /// heart rate and VE count, arrhythmia codes, the HRV table and the event lists; ShowEvents
        /// takes no view number and fills the shared event grids. The doctor comment is shown for
        /// both types.
        /// </summary>
        private void ShowSidePanelData(int viewNo, object studyFile)
        {
            var file = studyFile as FileCommons;
            if (file.GetStudyInfo().Type == StudyEnum.ECG)
            {
                var restingFile = studyFile as RestingFile;
                ShowParameter(restingFile.GetRhythmParameter(), restingFile.GetMorphologyParameter(), viewNo);
                ShowInterpretation(restingFile.GetDiagnosisName().NameCode, viewNo);
                ShowMeasurement(restingFile.GetMorphologyParameter(), viewNo);
            }
            else
            {
                var longFile = studyFile as LongtermFile;
                ShowParameter(longFile.GetECGDiagnosis(), viewNo, longFile.GetHRVParameter().HeartRate, longFile.GetWaveData());
                ShowInterpretation(longFile.GetECGDiagnosis().NameCode, viewNo, true);
                ShowMeasurement(longFile.GetHRVParameter(), viewNo);
                ShowEvents(longFile);
            }
            ShowDoctorComment(file.GetPatientInfo(), viewNo);
        }
        /// <summary>
        /// Switches the view's parameter block to the long-term layout and fills labels 6 and 7.
        /// For a 60-second record, the diagnosis block's heart rate is used as is. For any other
        /// duration, the HRV heart rate is shown with one decimal, so 72.38 becomes "72.4 bpm".
        /// </summary>
        private void ShowParameter(ECGDiagnosis param, int viewNo, float hr, WaveData waveData)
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
                _paramLabels[viewNo][6].Content = param.HeartRate + " bpm";
            }
            else
            {
                _paramLabels[viewNo][6].Content = hr.ToString("N1") + " bpm";
            }
            _paramLabels[viewNo][7].Content = param.VECount.ToString();
        }
        /// <summary>
        /// Switches to the resting layout and writes the rhythm values into labels 0 to 5. The SV
        /// label adds the absolute S amplitude of morphology entry 6 to the absolute R amplitude of
        /// entry 10: S −12 and R 25 give "12/25/37 mm".
        /// </summary>
        private void ShowParameter(RhythmParameter rParam, MorphologyParameter mParam, int viewNo)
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
            _paramLabels[viewNo][0].Content = rParam.HeartRate + " bpm";
            _paramLabels[viewNo][1].Content = rParam.R_PRint + " ms";
            _paramLabels[viewNo][2].Content = rParam.R_QRSdur + " ms";
            _paramLabels[viewNo][3].Content = rParam.R_QTint + "/" + rParam.R_QTCint + " ms";
            _paramLabels[viewNo][4].Content = rParam.R_Paxis + "-" + rParam.R_QRSaxis + "-" + rParam.R_Taxis;
            int sPos = Math.Abs(mParam.M_Samp[6]);
            int rPos = Math.Abs(mParam.M_Ramp[10]);
            _paramLabels[viewNo][5].Content = sPos + "/" + rPos + "/" + (sPos + rPos) + " mm";
            // The ST map source follows the analysisSTAnalysis setting. With 0 it switches on
            // heart rate: above 120 bpm uses STj amplitudes, so 121 picks STj and 120 picks ST60A.
            // With 1 it is always ST60A, with 2 always ST80A, and any other value leaves the map
            // as it was.
            switch (Properties.Settings.Default.analysisSTAnalysis)
            {
                case 0:
                    _stMaps[viewNo].Parameter = (rParam.HeartRate > 120 ? "STj" : "ST60A");
                    _stMaps[viewNo].STamp = (rParam.HeartRate > 120 ? mParam.M_STamp : mParam.M_ST60amp);
                    break;

                case 1:
                    _stMaps[viewNo].Parameter = ("ST60A");
                    _stMaps[viewNo].STamp = (mParam.M_ST60amp);
                    break;

                case 2:
                    _stMaps[viewNo].Parameter = ("ST80A");
                    _stMaps[viewNo].STamp = (mParam.M_ST80amp);
                    break;
            }
        }

        /// <summary>
        /// Builds one row per lead for leads 0 to 6 from the lead-indexed morphology arrays, binds
        /// them to the view's morphology grid and forces a redraw. measurementGrid_LoadingRow adds
        /// the row headers from the row index.
        /// </summary>
        private void ShowMeasurement(MorphologyParameter param, int viewNo)
        {
            MorphologyParamCollection paramCollection = new MorphologyParamCollection();
            for (int i = 0; i < 7; i++)
            {
                paramCollection.Add(new MorphologyParamItem
                {
                    Ch = param.VetCh[i],
                    PRint = param.M_PRint[i],
                    Pamp = param.M_Pamp[i],
                    Pdur = param.M_Pdur[i],
                    Qamp = param.M_Qamp[i],
                    Qdur = param.M_Qdur[i],
                    Ramp = param.M_Ramp[i],
                    Rdur = param.M_Rdur[i],
                    Samp = param.M_Samp[i],
                    Sdur = param.M_Sdur[i],
                    QRSdur = param.M_QRSdur[i],
                    QRSamp = param.M_QRSamp[i],
                    Tamp = param.M_Tamp[i],
                    STamp = param.M_STamp[i],
                    ST60amp = param.M_ST60amp[i],
                    ST80amp = param.M_ST80amp[i],
                    QTCint = param.M_QTCint[i]
                }
                );
            }
            _measureGrids[viewNo].ItemsSource = paramCollection;
            _measureGrids[viewNo].InvalidateVisual();
        }
        /// <summary>
        /// HRV data forms a single row, bound to the view's HRV grid at index viewNo + 2.
        /// </summary>
        private void ShowMeasurement(HRVParameter param, int viewNo)
        {
            HRVParamCollection paramCollection = new HRVParamCollection();
            paramCollection.Add(new HRVParamItem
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
            }
            );
            _measureGrids[viewNo + 2].ItemsSource = paramCollection;
            _measureGrids[viewNo + 2].InvalidateVisual();
        }
        /// <summary>
        /// Rebuilds the view's interpretation list from diagnosis codes. Resting codes are looked
        /// up as string resources named "G" plus the code. Long-term codes are instead parsed as
        /// integers and mapped through ArrythmiaEnum. Codes without a label are skipped, and a null
        /// array adds nothing, because comparing i with a null length is false.
        /// </summary>
        private void ShowInterpretation<T>(T[] nameCode, int viewNo, bool isLongterm = false)
        {
            _diagnosisBoxes[viewNo].Items.Clear();
            string warningIconPath = (Utils.IsDarkMode() ? "/ECG;component/Resources/Black/" : "/ECG;component/Resources/White/") + "bullet-6-px.png";
            for (int i = 0; i < nameCode?.Length; i++)
            {
                string label = DiagnosisLabelFrom(nameCode[i].ToString());
                if (isLongterm)
                {
                    label = Utils.DiagnosisLabelFrom((ArrythmiaEnum)int.Parse(nameCode[i].ToString()));
                }
                if (!string.IsNullOrEmpty(label))
                {
                    _diagnosisBoxes[viewNo].Items.Add(new ImageTextItem { Name = label, Picture = new BitmapImage(new Uri(warningIconPath, UriKind.Relative)) });
                }
            }
        }

        /// <summary>
        /// ResourceManager.GetString returns null for a name it lacks, which ShowInterpretation
        /// treats as "no label".
        /// </summary>
        private string DiagnosisLabelFrom(string nameCode)
        {
            return Properties.Resources.ResourceManager.GetString("G" + nameCode);
        }

        private void ShowDoctorComment(PatientInfo patient, int viewNo)
        {
            _commentBoxes[viewNo].Text = patient.Comment;
        }

        /// <summary>
        /// Lists every arrhythmia event with Tag 0 and every user event with Tag 1, each with its
        /// sample index and an mm:ss time from index / 500. For example, index 45500 gives 91 s,
        /// shown as "01:31". The Tag tells UpdateFocusEventLabel which kind of mark to highlight.
        /// </summary>
        private void ShowEvents(LongtermFile file)
        {
            var arrythmiaEvent = file.GetArrythmiaEvent();
            var eventCollection = new List<ReviewEventLabel>();            
            for (int i = 0; i < arrythmiaEvent.Count; i++)
            {
                int sec = arrythmiaEvent.Index[i] / 500;
                eventCollection.Add(new ReviewEventLabel
                {
                    Tag = 0,
                    Index = arrythmiaEvent.Index[i],
                    Time = $"{sec / 60:D02}:{sec % 60:D02}",
                    Event = CommonLibs.Utils.DiagnosisLabelFrom((CommonLibs.ArrythmiaEnum)arrythmiaEvent.Code[i])
                }
                );
            }
            SetEventsToDataGrid(arrhythmiaEventGrid, eventCollection);
            var userEvent = file.GetUserEvent();
            var userEventCollection = new List<ReviewEventLabel>();
            for (int i = 0; i < userEvent.Count; i++)
            {
                int sec = userEvent.Index[i] / 500;
                userEventCollection.Add(new ReviewEventLabel
                {
                    Tag = 1,
                    Index = userEvent.Index[i],
                    Time = $"{sec / 60:D02}:{sec % 60:D02}",
                    Event = userEvent.Comment[i]
                }
                );
            }
            SetEventsToDataGrid(userEventGrid, userEventCollection);
        }

        /// <summary>
        /// Sets the source, then fixes the time column at 72 pixels and lets the event column take
        /// the rest, never narrower than 100. The grid must already have at least two columns.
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

        #region controls event
        
        /// <summary>
        /// Loads the study picked in either combo and redraws that view only. View 1 indexes
        /// Collection and view 2 indexes CollectionResting, matching how BuildStudyListCombobox
        /// filled the combos. A negative index or a failed read stops here, leaving the previous
        /// drawing. After drawing, the side panel, annunciator mode, control visibility and the
        /// long-term time selector's maximum are updated in that order.
        /// </summary>
        private void fileComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this.IsLoaded)
            {
                var cb = sender as ComboBox;

                int viewNo;
                switch (cb.Name)
                {
                    case "file1ComboBox": viewNo = 0; break;
                    case "file2ComboBox": viewNo = 1; break;
                    default: viewNo = 0; break;
                }
                int comboboxIndex = viewNo == 0 ? file1ComboBox.SelectedIndex : file2ComboBox.SelectedIndex;
                if (comboboxIndex < 0) return;
                StudyListItem study = viewNo == 0 ? Collection.ElementAt(comboboxIndex) : CollectionResting.ElementAt(comboboxIndex);

                if (!ReadStudyFile(viewNo, study)) return;

                ClearGrid(_viewGrids[viewNo]);
                switch (ViewMode)
                {
                    case VetECGReviewMode.SevenChannel:
                        AddWaveControl12Ch(viewNo);
                        break;
                    case VetECGReviewMode.STMap:
                        AddWaveControlSTMap(viewNo);
                        break;
                    case VetECGReviewMode.Beat:
                        AddWaveControlRepresentativeBeat(viewNo);
                        break;
                }

                ShowSidePanelData(viewNo, _studyFiles[viewNo]);
                UpdateAnnuciatorMode();
                UpdateUIElementsStatus();
                UpdateTimeSelector(viewNo, _studyFiles[viewNo]);
                // The event panel shows view 1's events, so only view 1 shows or hides it: shown
                // for long-term studies.
                if (viewNo == 0) this.sidePanel0.Visibility = study.Period == RecordPeriodEnum._10S ? Visibility.Collapsed : Visibility.Visible;
            }
        }

        /// <summary>
        /// Saves the chosen lead and redraws the wave0 grid of each view holding a resting file.
        /// Each such view shows that one lead over the full record at 29 units; long-term views are
        /// left untouched.
        /// </summary>
        private void leadComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {            
            if (this.IsLoaded)
            {
                _lead = leadComboBox.SelectedIndex;
                Properties.Settings.Default.fullLead = _lead;
                Properties.Settings.Default.Save();
                for (int viewNo = 0; viewNo < 2; viewNo++)
                {
                    RestingFile file = _studyFiles[viewNo] as RestingFile;
                    if (file != null)
                    {
                        this._viewGrids[viewNo][4].Children.Clear();
                        this._viewGrids[viewNo][4].Children.Add(NewWaveControl(_lead, 29, 5, file, DataMode.Full, GuideSettings.Single));
                    }
                }
                UpdateRRButton(false);
            }
        }

        /// <summary>
        /// Paper speed changes how many seconds fit in the same width, so the time span is
        /// recomputed before both views are rebuilt. If GridCountPerSecFrom goes from 5 to 10, 50
        /// units cover 5 s instead of 10 s.
        /// </summary>
        private void speedComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this.IsLoaded)
            {
                _speed = (PaperSpeedEnum)speedComboBox.SelectedIndex;
                this._timeSpanOnView = _horizontalUnitCount / Utils.GridCountPerSecFrom(_speed);

                ClearGrid(_viewGrids[0]);
                ClearGrid(_viewGrids[1]);
                AddWaveControls();
                UpdateRRButton(false);
            }
        }

        /// <summary>
        /// Every new WaveControl reads the gain, and the gain decides multi or single guides in the
        /// ST map and beat layouts, so both views are rebuilt.
        /// </summary>
        private void gainComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this.IsLoaded)
            {
                _gain = (SignalGainEnum)gainComboBox.SelectedIndex;
                ClearGrid(_viewGrids[0]);
                ClearGrid(_viewGrids[1]);
                AddWaveControls();
                UpdateRRButton(false);
            }
        }

        /// <summary>
        /// Maps each toggle by name to its side-panel section and ignores any other sender.
        /// </summary>
        private void ShowHideButton_Click(object sender, RoutedEventArgs e)
        {            
            var tb = (sender as ToggleButton);
            UIElement target;
            switch (tb.Name)
            {
                case "paramButton1": target = paramGrid1; break;
                case "interpreButton1": target = interpretationBox1; break;
                case "doctorButton1": target = commentBox1; break;
                case "paramButton2": target = paramGrid2; break;
                case "interpreButton2": target = interpretationBox2; break;
                case "doctorButton2": target = commentBox2; break;
                default: return;
            }
            target.Visibility = tb.IsChecked.Value ? Visibility.Visible : Visibility.Collapsed;            
        }

        /// <summary>
        /// Resets every mode-dependent control to hidden or enabled and drops any focused event and
        /// RR marks. Then it shows what the current mode needs. Seven-channel mode allows all
        /// periods in the combos and shows time selectors for long-term files. ST map and beat
        /// modes restrict the combos to default-period items. Measurement mode disables zoom and
        /// measure, blocks 1-minute items and picks morphology or HRV tables.
        /// </summary>
        private void UpdateUIElementsStatus()
        {
            leadComboBox.Visibility = Visibility.Collapsed;
            speedComboBox.Visibility = Visibility.Collapsed;
            gainComboBox.Visibility = Visibility.Collapsed;
            measurementGrid1.Visibility = Visibility.Collapsed;
            measurementGrid2.Visibility = Visibility.Collapsed;
            hrvParameterGrid1.Visibility = Visibility.Collapsed;
            hrvParameterGrid2.Visibility = Visibility.Collapsed;
            stMap1.Visibility = Visibility.Collapsed;
            stMap2.Visibility = Visibility.Collapsed;
            timeSelector1.Visibility = Visibility.Collapsed;
            timeSelector2.Visibility = Visibility.Collapsed;
            zoomButton.IsEnabled = true;
            measureButton.IsEnabled = true;
            this.arrhythmiaEventGrid.SelectedItem = null;
            this.userEventGrid.SelectedItem = null;
            this._focusEventLabel = null;
            UpdateRRButton(false);
            switch (ViewMode)
            {
                case VetECGReviewMode.SevenChannel:
                    {
                        UpdateTimeSelectorViewStatus();
                        UpdateFileComboBoxitems(true);
                        this.speedComboBox.Visibility = Visibility.Visible;
                        this.gainComboBox.Visibility = Visibility.Visible;
                        break;
                    }
                case VetECGReviewMode.STMap:
                    UpdateFileComboBoxitems(false);
                    UpdateSTMapsViewStatus();
                    this.speedComboBox.Visibility = Visibility.Visible;
                    this.gainComboBox.Visibility = Visibility.Visible;
                    break;
                case VetECGReviewMode.Beat:
                    UpdateFileComboBoxitems(false);
                    zoomButton.IsEnabled = false; zoomButton.IsChecked = false;
                    measureButton.IsEnabled = false;
                    speedComboBox.Visibility = Visibility.Visible;
                    gainComboBox.Visibility = Visibility.Visible;
                    break;
                case VetECGReviewMode.Measurement:
                    zoomButton.IsEnabled = false; zoomButton.IsChecked = false;
                    measureButton.IsEnabled = false;
                    this.UpdateFileComboBoxitemsOnMeasurement();
                    UpdateMeasurementViewStatus();
                    break;
            }
        }

        /// <summary>
        /// A view's time selector is visible only when the view holds a long-term file; empty views
        /// and resting files hide it.
        /// </summary>
        private void UpdateTimeSelectorViewStatus()
        {
            for (int i = 0; i < 2; i++)
            {
                FileCommons file = _studyFiles[i] as FileCommons;
                _timeSelectors[i].Visibility = Visibility.Visible;
                if (file == null || (file != null && file.GetStudyInfo().Type == StudyEnum.ECG))
                {
                    _timeSelectors[i].Visibility = Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// A view's ST map shows only for a loaded file that is not long-term.
        /// </summary>
        private void UpdateSTMapsViewStatus()
        {
            for (int i = 0; i < 2; i++)
            {
                FileCommons file = _studyFiles[i] as FileCommons;
                _stMaps[i].Visibility = Visibility.Visible;
                if (file == null || (file != null && file.GetStudyInfo().Type == StudyEnum.LongtermECG))
                {
                    _stMaps[i].Visibility = Visibility.Collapsed;
                }
            }
        }

        private void UpdateFullLeadComboboxStatus()
        {
            for (int i = 0; i < 2; i++)
            {
                FileCommons file = _studyFiles[i] as FileCommons;
                if (file != null && file.GetStudyInfo().Type == StudyEnum.ECG)
                {
                    leadComboBox.Visibility = Visibility.Visible;
                    return;
                }
            }
        }

        /// <summary>
        /// For each view, a long-term file shows the HRV table and hides the morphology one. A
        /// resting file or an empty view shows the morphology table instead.
        /// </summary>
        private void UpdateMeasurementViewStatus()
        {
            for (int i = 0; i < 2; i++)
            {
                FileCommons file = _studyFiles[i] as FileCommons;
                if (file != null && file.GetStudyInfo().Type == StudyEnum.LongtermECG)
                {
                    _measureGrids[i].Visibility = Visibility.Collapsed;
                    _measureGrids[i + 2].Visibility = Visibility.Visible;
                }
                else
                {
                    _measureGrids[i].Visibility = Visibility.Visible;
                    _measureGrids[i + 2].Visibility = Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// Resets the annunciator to non-long-term mode first. If view 1's study has any period
        /// other than the enum's default, it switches the annunciator to long-term mode with that
        /// period and forces compare off and disabled. Otherwise compare becomes available.
        /// Requires a valid file1ComboBox selection.
        /// </summary>
        private void UpdateAnnuciatorMode()
        {
            Annuciator.SetLontermFileMode(false, default);
            StudyListItem item1 = Collection.ElementAt(file1ComboBox.SelectedIndex);
            if (item1.Period != default)
            {
                Annuciator.SetLontermFileMode(true, item1.Period);
                this.compareButton.IsChecked = false;
                compareButton.IsEnabled = false;
            }
            else
            {
                compareButton.IsEnabled = true;
            }
        }

        /// <summary>
        /// Items with the default period are always selectable, while all others follow isEnabled.
        /// Passing false therefore leaves only default-period studies selectable.
        /// </summary>
        private void UpdateFileComboBoxitems(bool isEnabled)
        {
            foreach (var fileComboBox in new ComboBox[] { file1ComboBox, file2ComboBox })
            {
                foreach (ImageTextItem item in fileComboBox.Items)
                {
                    item.IsSelectable = true;
                    if (item.Period != default)
                    {
                        item.IsSelectable = isEnabled;
                    }
                }
            }
        }

        /// <summary>
        /// In measurement mode only 1-minute studies are blocked; every other item is selectable.
        /// </summary>
        private void UpdateFileComboBoxitemsOnMeasurement()
        {
            foreach (var fileComboBox in new ComboBox[] { file1ComboBox, file2ComboBox })
            {
                foreach (ImageTextItem item in fileComboBox.Items)
                {
                    item.IsSelectable = true;
                    if (item.Period == RecordPeriodEnum._1M)
                    {
                        item.IsSelectable = false;
                    }
                }
            }
        }

        /// <summary>
        /// Row index equals lead index, because ShowMeasurement adds rows in lead order 0 to 6.
        /// </summary>
        private void measurementGrid_LoadingRow(object sender, DataGridRowEventArgs e)
        {
            e.Row.Header = Utils.VetLeadLabel(e.Row.GetIndex());
        }

        /// <summary>
        /// Stores view 1's window start in seconds even before load, so the first build already
        /// uses it. Once loaded, both views are rebuilt, since AddWaveControls always covers both.
        /// The focused event is then re-highlighted relative to the new start.
        /// </summary>
        private void timeSelector1_TimeRangeChanged(int position)
        {
            this._startTime[0] = position;
            if (this.IsLoaded)
            {
                ClearGrid(_viewGrids[0]);
                ClearGrid(_viewGrids[1]);
                AddWaveControls();
                UpdateFocusEventLabel(position);
            }
        }

        /// <summary>
        /// Same as timeSelector1_TimeRangeChanged but for view 2, and without event focus, because
        /// the event panel lists view 1's events.
        /// </summary>
        private void timeSelector2_TimeRangeChanged(int position)
        {
            this._startTime[1] = position;
            if (this.IsLoaded)
            {
                ClearGrid(_viewGrids[0]);
                ClearGrid(_viewGrids[1]);
                AddWaveControls();
            }
        }

        /// <summary>
        /// Sets a long-term view's selector maximum to the record length in seconds; resting files
        /// leave it unchanged.
        /// </summary>
        private void UpdateTimeSelector(int viewNo, object studyFile)
        {
            Study study = (studyFile as FileCommons).GetStudyInfo();
            if (study.Type == StudyEnum.LongtermECG)
            {
                int seconds = Utils.SecondsFrom(study.Period);
                this._timeSelectors[viewNo].SetCurrentValue(TimeRangeSelector.MaximumValueProperty, seconds);
            }
        }

        /// <summary>
        /// Converts the focused event's absolute sample index into one relative to the new window
        /// start: index 30000 with a start of 56 s gives 30000 − 28000 = 2000. The matching mark
        /// kind gets that index and the other kind gets −1. Only view 1's wave1, wave2 and wave0
        /// grids are searched.
        /// </summary>
        private void UpdateFocusEventLabel(int position)
        {
            if (_focusEventLabel != null)
            {
                var viewGridForScroll = new[] { view1Wave1Grid, view1Wave2Grid, view1Wave0Grid };
                foreach (var waveGrid in viewGridForScroll)
                {
                    foreach (WaveControl waveControl in waveGrid.Children)
                    {
                        int focusIndex = (int)(this._focusEventLabel.Index - position * 500);
                        waveControl.SetArrythmiaEventFocus(this._focusEventLabel.Tag == 0 ? focusIndex : -1);
                        waveControl.SetUserEventFocus(this._focusEventLabel.Tag == 1 ? focusIndex : -1);
                    }
                }
            }
        }
        #endregion
        #region wave view magnifier
        /// <summary>
        /// Arms measuring, so the next mouse press in view 1 starts a line. The label stays open
        /// and sits 100 pixels to the side. Zoom is turned off, because both features use the mouse
        /// on the same grid.
        /// </summary>
        private void measureButton_Checked(object sender, RoutedEventArgs e)
        {
            this._measuring = MeasureMode.Ready;
            this._measureStartPoint = default;
            this._measureEndPoint = default;
            this._measureLabel.StaysOpen = true;
            this._measureLabel.HorizontalOffset = 100;
            zoomButton.IsChecked = false;
        }

        /// <summary>
        /// Removes the line and closes the label; Remove does nothing if the line is not in the
        /// grid.
        /// </summary>
        private void measureButton_Unchecked(object sender, RoutedEventArgs e)
        {
            this.view1Wave0Grid.Children.Remove(this._measureLine);
            this._measureStartPoint = default;
            this._measureEndPoint = default;
            this._measuring = MeasureMode.None;
            this._measureLabel.IsOpen = false;
        }

        /// <summary>
        /// Starts a measurement unless the beat layout is shown. Any previous line is removed, and
        /// a zero-length line is placed at the press point in the wave0 grid with the label as its
        /// tooltip. A hit test at that point then records which WaveControl was pressed, for later
        /// amplitude scaling and RR placement.
        /// </summary>
        private void WaveGrid1_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (this.ViewMode != VetECGReviewMode.Beat && this._measuring == MeasureMode.Ready)
            {
                this._measuring = MeasureMode.OnJob;
                this._measureStartPoint = e.GetPosition(this.waveGrid1);
                this._measureEndPoint = default;

                this.view1Wave0Grid.Children.Remove(this._measureLine);
                this._measureLine = new Line
                {
                    Stroke = Brushes.DeepSkyBlue,
                    StrokeThickness = 2,
                    X1 = this._measureStartPoint.X,
                    Y1 = this._measureStartPoint.Y,
                    X2 = this._measureStartPoint.X,
                    Y2 = this._measureStartPoint.Y,
                    ToolTip = this._measureLabel
                };
                this.view1Wave0Grid.Children.Add(this._measureLine);
                this._measureLabel.IsOpen = false;

                VisualTreeHelper.HitTest(this.waveGrid1, HitTestWaveControlFilter, HitTestWaveControlResult, new PointHitTestParameters(this._measureStartPoint));
            }
        }

        /// <summary>
        /// Every hit is passed over; the filter below gathers the data.
        /// </summary>
        private HitTestResultBehavior HitTestWaveControlResult(HitTestResult r)
        {
            return HitTestResultBehavior.Continue;
        }

        /// <summary>
        /// Called for each visual under the point during the hit test. Each WaveControl met resets
        /// the denominator to 1 and records its padding and parent grid. Under auto gain, a lead
        /// indexed above 5 sets the denominator to 2 and stops the walk, so its values win.
        /// Otherwise the last WaveControl visited supplies them.
        /// </summary>
        private HitTestFilterBehavior HitTestWaveControlFilter(DependencyObject o)
        {
            if (o.GetType() == typeof(WaveControl))
            {
                var waveControl = o as WaveControl;
                this._autoGainDenomiator = 1;
                this._hittedPaddingX = waveControl.ZeroPoint.X;
                this._hittedGridName = (waveControl.Parent as Grid).Name;
                if (this.gainComboBox.SelectedIndex == (int)SignalGainEnum.InAuto && Utils.VetLeadIndex(waveControl.Label) > 5)
                {
                    this._autoGainDenomiator = 2;
                    return HitTestFilterBehavior.Stop;
                }
            }
            return HitTestFilterBehavior.Continue;
        }

        /// <summary>
        /// While measuring, the end point follows the mouse, clamped to the wave0 grid's width, and
        /// the line and label are redrawn. In zoom mode the brush viewbox is centred on the cursor,
        /// and the magnifier canvas is moved so its centre is on the cursor too.
        /// </summary>
        private void WaveGrid1_MouseMove(object sender, MouseEventArgs e)
        {
            if (this._measuring == MeasureMode.OnJob)
            {
                this._measureEndPoint = e.GetPosition(this.view1Wave0Grid);
                this._measureEndPoint.X = Math.Min(this.view1Wave0Grid.ActualWidth, this._measureEndPoint.X);
                MakeMeasureLine();
            }
            else if (this.zoomButton.IsChecked == true)
            {
                VisualBrush visualBrush = (VisualBrush)this.magnifier.Fill;
                Point magnifierPosition = e.MouseDevice.GetPosition(this.waveGrid1);
                Rect viewbox = visualBrush.Viewbox;
                double width = viewbox.Width / 2;
                double height = viewbox.Height / 2;
                viewbox.X = magnifierPosition.X - width;
                viewbox.Y = magnifierPosition.Y - height;
                visualBrush.Viewbox = viewbox;

                Canvas.SetLeft(this.magnifierCanvas, magnifierPosition.X - this.magnifier.Width / 2);
                Canvas.SetTop(this.magnifierCanvas, magnifierPosition.Y - this.magnifier.Height / 2);
            }
        }

        /// <summary>
        /// Ends the drag in Ready, so another line can be drawn without rechecking the button. The
        /// RR button is enabled only for a line with horizontal length outside beat and measurement
        /// modes, so vertical amplitude lines, whose X2 is snapped to X1, never enable it.
        /// </summary>
        private void WaveGrid1_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (this._measuring == MeasureMode.OnJob)
            {
                this._measureEndPoint = e.GetPosition(this.view1Wave0Grid);
                this._measureEndPoint.X = Math.Min(this.view1Wave0Grid.ActualWidth, this._measureEndPoint.X);
                this._measuring = MeasureMode.Ready;
                MakeMeasureLine();

                UpdateRRButton(this._measureLine.X1 != this._measureLine.X2 && this.ViewMode != VetECGReviewMode.Beat && this.ViewMode != VetECGReviewMode.Measurement);
            }
        }        

        /// <summary>
        /// Snaps the line to whichever axis the drag moved along most. A horizontal line reads as
        /// time: with 20-pixel units and ScaleFrom(_speed) of 1, a 100-pixel drag is 5 × 200 = 1000
        /// msec, shown as 60 bpm. A vertical line reads as amplitude: 40 pixels over 20-pixel units
        /// with ScaleFrom(_gain, _autoGainDenomiator) of 1 is 2 × 0.5 = 1.0 mV, or 1000 uV.
        /// </summary>
        private void MakeMeasureLine()
        {
            this._measureLine.X2 = this._measureEndPoint.X;
            this._measureLine.Y2 = this._measureEndPoint.Y;
            Vector gap = this._measureStartPoint - this._measureEndPoint;
            
            if (Math.Abs(gap.X) > Math.Abs(gap.Y)) // time lime
            {
                this._measureLine.Y2 = this._measureStartPoint.Y;
                int msec = (int)(((Math.Abs(gap.X) / UnitGrid.Width) * 200) / Utils.ScaleFrom(_speed));
                int heartrate = (int)(60 / ((double)msec / 1000));
                this._measureLabel.Content = $"{msec}msec({heartrate}bpm)";
            }
            else // amplitude line 
            {
                this._measureLine.X2 = this._measureStartPoint.X;
                double mV = ((Math.Abs(gap.Y) / UnitGrid.Height) * 0.5) / Utils.ScaleFrom(_gain,_autoGainDenomiator);
                int uV = (int)(mV * 1000);
                this._measureLabel.Content = $"{mV:N1}mV({uV}uV)";
            }

            // The label moves to the line's midpoint only when a placement rectangle is set;
            // otherwise the tooltip keeps its own placement.
            Rect plRect = this._measureLabel.PlacementRectangle;
            if (!plRect.IsEmpty)
            {
                //place near point
                plRect.X = (this._measureStartPoint.X + this._measureEndPoint.X) / 2;
                plRect.Y = (this._measureStartPoint.Y + this._measureEndPoint.Y) / 2;
                this._measureLabel.PlacementRectangle = plRect;
            }
            this._measureLabel.IsOpen = true;
        }
        /// <summary>
        /// Any scroll of view 1 closes the label and drops the line, so a measurement does not
        /// outlive a scroll.
        /// </summary>
        private void waveView1_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            this._measureLabel.IsOpen = false;
            this.view1Wave0Grid.Children.Remove(this._measureLine);
        }

        /// <summary>
        /// Turns measuring off and hides the cursor behind the magnifier. A synthetic MouseMove on
        /// waveGrid1 positions the magnifier at once instead of waiting for the mouse to move.
        /// </summary>
        private void zoomButton_Checked(object sender, RoutedEventArgs e)
        {
            this.measureButton.IsChecked = false;
            this.waveGrid1.Cursor = Cursors.None;
            this.magnifierCanvas.Visibility = Visibility.Visible;
            MouseEventArgs mouseArgs = new MouseEventArgs(Mouse.PrimaryDevice, 0)
            {
                RoutedEvent = Mouse.MouseMoveEvent
            };
            this.waveGrid1.RaiseEvent(mouseArgs);
        }

        private void zoomButton_Unchecked(object sender, RoutedEventArgs e)
        {
            this.magnifierCanvas.Visibility = Visibility.Hidden;
            this.waveGrid1.Cursor = Cursors.Arrow;
        }

        /// <summary>
        /// Sizes the magnifier to 8 grid units and its brush viewbox to half that, which MouseMove
        /// then centres on the cursor. For example, 20-pixel units give a 160-pixel magnifier and
        /// an 80 × 80 viewbox.
        /// </summary>
        private void UpdateMagnifierSize()
        {
            this._magnifierRadius = UnitGrid.Width * 8;
            this.magnifierBackground.Width = this.magnifierBackground.Height = this._magnifierRadius;
            this.magnifierEllipse.Width = this.magnifierEllipse.Height = this._magnifierRadius;
            this.magnifier.Width = this.magnifier.Height = this._magnifierRadius;
            ((VisualBrush)this.magnifier.Fill).Viewbox = new Rect(new Size(this._magnifierRadius / 2, this._magnifierRadius / 2));
        }

        /// <summary>
        /// Unchecks RR and sets whether it can be used. The wave rebuild paths call it with false,
        /// so marks wait for a new horizontal measurement.
        /// </summary>
        private void UpdateRRButton(bool isEnabled)
        {
            this.rrButton.IsChecked = false;
            this.rrButton.IsEnabled = isEnabled;
        }

        /// <summary>
        /// Converts the measured line into an RR length and phase and pushes both to every
        /// WaveControl in view 1; when unchecked, both are 0. With 20-pixel units and a speed scale
        /// of 1, a 60-pixel line gives 3 × 100 = 300. The offset runs from the line's left end to
        /// the pressed control's wave start: with the start at 130 px and padding of 2 units (40
        /// px), it is 4.5 × 100 = 450, and 450 % 300 = 150.
        /// </summary>
        private void rrButton_Pressed(object sender, RoutedEventArgs e)
        {
            int rrLength = 0;
            int gridOffset = 0;
            if (this.rrButton.IsChecked == true)
            {
                rrLength = (int)(Math.Abs(this._measureLine.X1 - this._measureLine.X2) / this.UnitGrid.Width * 100 / Utils.ScaleFrom(_speed));
                double csX = Math.Min(this._measureStartPoint.X, this._measureEndPoint.X);
                double padding = this.UnitGrid.Width * this._hittedPaddingX;
                if (padding == 0 && _hittedGridName == "view1Wave2Grid")
                {
                    padding = view1Wave1Grid.ActualWidth;
                }
                gridOffset = (int)((csX - padding) / this.UnitGrid.Width * 100 / Utils.ScaleFrom(_speed));
                gridOffset %= rrLength;
            }
            
            foreach (var g in this._viewGrids[0])
            {
                foreach (var child in g?.Children)
                {
                    if (child.GetType() == typeof(WaveControl))
                    {
                        (child as WaveControl).RROffset = gridOffset;
                        (child as WaveControl).RRLength = rrLength;
                        (child as WaveControl).InvalidateVisual();
                    }
                }
            }
        }

        /// <summary>
        /// Checked splits the area into two equal rows with the splitter and both side panels.
        /// Unchecked collapses row 2 and its panel, the same as InitCompareButtons does at load.
        /// </summary>
        private void compareButton_Pressed(object sender, RoutedEventArgs e)
        {
            if (this.compareButton.IsChecked == true)
            {
                this.splitter.Visibility = Visibility.Visible;
                this.view2Row.Height = this.view1Row.Height = new GridLength(1, GridUnitType.Star);
                sidePanel1.Visibility = Visibility.Visible;
                sidePanel2.Visibility = Visibility.Visible;
            }
            else
            {
                this.splitter.Visibility = Visibility.Collapsed;
                this.view2Row.Height = new GridLength(0);
                sidePanel1.Visibility = Visibility.Visible;
                sidePanel2.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Prints view 1's study while a progress window is shown; the window is closed as soon as
        /// Print returns.
        /// </summary>
        public void PrintMenuSelected()
        {
            var pw = new ProgressWindow() { Title = RES.PRINT, Message = RES.PLEASEWAIT };
            pw.Show();
            PrintService ps = new PrintService(true);
            ps.Print(this.Collection.ElementAt(file1ComboBox.SelectedIndex));
            pw.Close();
        }
        #endregion
        #region side panel show & hide 
        /// <summary>
        /// Runs after both the open and the close animation. The side panel width is turned into a
        /// star proportion out of 1836, so the split keeps its ratio when the window is resized.
        /// Layout is then forced, so view1Grid_SizeChanged sees the new content width and rebuilds
        /// the waves if the unit count changed.
        /// </summary>
        private void CloseAnimation_Completed(object sender, EventArgs e)
        {
            this.sidePanelColumn.Width = new GridLength(_sidePanelWidthTarget, GridUnitType.Star);
            this.contentPanelColumn.Width = new GridLength(1836 - _sidePanelWidthTarget, GridUnitType.Star);// convert to fix Maximized
            this.contentGrid.InvalidateMeasure();
            this.contentGrid.UpdateLayout();
            view1Grid_SizeChanged(this, null);
        }

        /// <summary>
        /// Checked means closing: the target width is 0 and the panel animates down from 336.
        /// </summary>
        private void sidePanelButton_Checked(object sender, RoutedEventArgs e)
        {
            this._sidePanelWidthTarget = 0;
            if (ViewMode == VetECGReviewMode.Measurement)
            {
                CloseAnimation_Completed(sender, e);// no analysis, side panel close completed Event fork
            }
            sidePanel_Animation(336, this._sidePanelWidthTarget);
        }

        private void sidePanelButton_Unchecked(object sender, RoutedEventArgs e)
        {
            this._sidePanelWidthTarget = 336;
            sidePanel_Animation(0, 336);
        }

        /// <summary>
        /// Each call creates a new 0.2-second width animation with its own Completed handler, so
        /// the column update runs once per animation.
        /// </summary>
        private void sidePanel_Animation(double from, double to)
        {
            DoubleAnimation da = new DoubleAnimation();
            da.Duration = new Duration(TimeSpan.FromSeconds(0.2));
            da.From = from;
            da.To = to;
            da.Completed += CloseAnimation_Completed;
            this.sidePanel.BeginAnimation(FrameworkElement.WidthProperty, da);
        }


        /// <summary>
        /// Counts grid units across the content column rather than view1Grid. Both views are
        /// rebuilt only when that count differs from the last one seen, so resizes within one unit
        /// cost nothing. The event args may be null when called from CloseAnimation_Completed, and
        /// they are not used.
        /// </summary>
        private void view1Grid_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (this.IsLoaded)
            {
                this._horizontalUnitCount = (int)(this.contentPanelColumn.ActualWidth / this.UnitGrid.Width) - 2;
                if (_horizontalUnitCountBackup != _horizontalUnitCount)
                {
                    _horizontalUnitCountBackup = _horizontalUnitCount;
                    this._timeSpanOnView = _horizontalUnitCount / Utils.GridCountPerSecFrom(_speed);

                    ClearGrid(_viewGrids[0]);
                    ClearGrid(_viewGrids[1]);
                    AddWaveControls();
                }
            }
        }
        #endregion

        /// <summary>
        /// Saves the edited comment both into the loaded file object and to the study's file on
        /// disk. The file is found through the combo selection: view 1 in Collection, view 2 in
        /// CollectionResting. A view without a loaded file saves nothing.
        /// </summary>
        private void commentBox_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            var commentBox = sender as TextBox;
            int viewNo = commentBox.Name == "commentBox1" ? 0 : 1;
            if (this._studyFiles[viewNo] is FileCommons file)
            {
                file.UpdateDoctorComment(commentBox.Text);
                int comboboxIndex = viewNo == 0 ? file1ComboBox.SelectedIndex : file2ComboBox.SelectedIndex;
                FileUtils.UpdateDoctorComment((viewNo == 0 ? Collection.ElementAt(comboboxIndex) : CollectionResting.ElementAt(comboboxIndex)).FileName, commentBox.Text);
            }
        }

        /// <summary>
        /// Selecting in one event grid clears the other, so only one event is focused at a time.
        /// The cleared grid's own handler sees null and does nothing.
        /// </summary>
        private void arrhythmiaEventGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {  
            if (this.arrhythmiaEventGrid.SelectedItem != null)
            {
                this.userEventGrid.SelectedItem = null;
                this.ScrollToFocusedWave(this.arrhythmiaEventGrid.SelectedItem as ReviewEventLabel);
            }
        }

        private void userEventGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this.userEventGrid.SelectedItem != null)
            {
                this.arrhythmiaEventGrid.SelectedItem = null;
                this.ScrollToFocusedWave(this.userEventGrid.SelectedItem as ReviewEventLabel);
            }
        }

        /// <summary>
        /// Centres the time window on the event: an event at sample 30000 (60 s) with an 8 s range
        /// starts the window at 56. The start is clamped to 0 and kept so the window ends by
        /// maximum − 1: an event at 118 s gives 114, and with maximum 120 that would pass 119, so
        /// it becomes 111. The event is stored first, so timeSelector1_TimeRangeChanged can
        /// highlight it through UpdateFocusEventLabel.
        /// </summary>
        private void ScrollToFocusedWave(ReviewEventLabel eventLabel)
        {
            if (eventLabel == null) return;

            this._focusEventLabel = eventLabel;
            int rangeValue = (int)TimeRangeSelector.GetRangeValue(timeSelector1);
            int maximum = TimeRangeSelector.GetMaximumValue(timeSelector1) - 1;
            long newPosition = eventLabel.Index / 500 - rangeValue / 2;
            if (newPosition < 0) newPosition = 0;
            if (newPosition + rangeValue > maximum)
            {
                newPosition = maximum - rangeValue;
            }
            this.timeSelector1.Position = (int)newPosition;
        }

        private void userEventGrid_PreviewKeyDown(object sender, KeyEventArgs e)
        {
        }

        private void userEventGrid_TextBox_KeyDown(object sender, KeyEventArgs e)
        {
        }
    }
}
