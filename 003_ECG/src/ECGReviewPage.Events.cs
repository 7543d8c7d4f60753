/*
 * Loads study files into two view slots and redraws their waves when the user picks a file, lead,
 * paper speed, gain or time window. Every redraw clears a view's grids and then calls the
 * generator for the current ViewMode. The handlers share the `_studyFiles` slots, the `_viewGrids`
 * arrays, `_speed`/`_gain`/`_lead` and `_timeSpanOnView`. The mouse handlers on waveGrid1 run a
 * measuring cycle (None, then Ready when the measure button is checked, OnJob while dragging, back
 * to Ready on release) or move the magnifier. The RR button then turns the last horizontal measure
 * line into RR marks on view 1's waves. Picking a row in the event grid moves timeSelector1, and
 * its change handler redraws the waves and focuses that event.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;
using System.Windows.Shapes;
using CommonLibs;
using ECG.Print;
using System.Windows.Media.Animation;
using System.Collections.Generic;
using System.Linq;
using System.Printing;

namespace ECG
{
    public partial class ECGReviewPage : Page, IPrintMenu
    {
        #region Contorl Event

        /// <summary>
        /// Maps the sender to view 0 or 1, reads the chosen study into that slot and rebuilds that
        /// view's waves and side panel for the current mode.
        /// </summary>
        private void fileComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Selection changes raised before the page is loaded are ignored, so nothing is read
            // or drawn during construction.
            if (IsLoaded)
            {
                // Any ComboBox name other than the two known ones falls back to view 0.
                int viewNo = ((sender as ComboBox).Name) switch
                {
                    "file1ComboBox" => 0,
                    "file2ComboBox" => 1,
                    _ => 0,
                };

                // SelectedIndex is -1 after the items are cleared, or when BuildStudyListCombobox
                // found no matching study for that box.
                int index = (viewNo == 0) ? file1ComboBox.SelectedIndex : file2ComboBox.SelectedIndex;
                if (index < 0)
                {
                    return;  // Nothing to do on ComboBox clear
                }

                // file1ComboBox lists every study in Collection, but file2ComboBox lists only the
                // 10-second studies. Its indexes therefore line up with CollectionResting, not
                // with Collection.
                Database.StudyListItem item = (viewNo == 0)
                    ? Collection.ElementAt(index) : CollectionResting.ElementAt(index);
                // On a read failure ReadStudyFile has already set this slot to null. The grids are
                // not cleared, so the earlier waves and side panel stay on screen.
                if (ReadStudyFile(viewNo, item) == false)
                {
                    return;
                }

                // The grids must be emptied first, because every generator only adds controls and
                // would otherwise stack new waves over the old ones.
                ClearGrid(_viewGrids[viewNo]);
                // Measurement mode has no case here, so its grids stay empty; the side panel and
                // measurement tables below are still updated.
                switch (ViewMode)
                {
                    case ECGReviewMode.SixChannel:        AddWaveControl6Ch1(viewNo);                    break;
                    case ECGReviewMode.TwelveChannel:     AddWaveControl12Ch(viewNo);                    break;
                    case ECGReviewMode.STMap:             AddWaveControlSTMap(viewNo);                   break;
                    case ECGReviewMode.Beat:              AddWaveControlRepresentativeBeat(viewNo);      break;
                }
                // Runs after the waves so the side panel, compare state and UI status all see the
                // new file. The event section shows view 1's events, so only view 1 shows it, for
                // long-term studies.
                ShowSidePanelData(viewNo, _studyFiles[viewNo]);
                // UpdateAnnuciatorMode always reads file1's selection, so a change in view 2
                // re-applies view 1's record period.
                UpdateAnnuciatorMode();
                UpdateUIElementsStatus();
                // Only long-term studies change the selector's maximum; resting studies leave it
                // as it was.
                UpdateTimeSelector(viewNo, _studyFiles[viewNo]);
                if (viewNo == 0) sidePanel0.Visibility = item.Period == RecordPeriodEnum._10S ? Visibility.Collapsed : Visibility.Visible;
            }
        }

        /// <summary>
        /// Stores the chosen full-lead index in the settings and swaps only the full-lead wave
        /// (grid slot 4) in each view that holds a resting file.
        /// </summary>
        private void leadComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (IsLoaded)
            {
                // 全部表示モードのリードを選択し直す
                _lead = leadComboBox.SelectedIndex;
                // Saved right away, because `_lead` is initialised from this setting the next time
                // the page is built.
                Properties.Settings.Default.fullLead = _lead;
                Properties.Settings.Default.Save();

                // Single, Auto（のデフォルトレンジ表示）は、3番目のパネルの心電図だけを入れ替える
                for (int i = 0; i < 2; i++)
                {
                    // Long-term files are skipped, so their waves keep the lead set they were
                    // drawn with.
                    if (_studyFiles[i] is FileFormat.RestingFile file)
                    {
                        _viewGrids[i][4].Children.Clear();
                        _viewGrids[i][4].Children.Add(
                            NewWaveControl(_lead, 29, 5, file, DataMode.Full, GuideSettings.Single));
                    }
                }
                // The replaced wave no longer carries RR marks, so the RR toggle is unchecked and
                // disabled to match.
                UpdateRRButton(false);
            }
        }

        /// <summary>
        /// The enum is cast from SelectedIndex, so the combo's item order must match
        /// PaperSpeedEnum's order.
        /// </summary>
        private void speedComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (IsLoaded)
            {
                _speed = (PaperSpeedEnum)speedComboBox.SelectedIndex;
                // Seconds that fit on screen, for example 100 horizontal units at 5 grid units per
                // second give 20 seconds. The long-term generators use this to size their sample
                // windows.
                _timeSpanOnView = _horizontalUnitCount / Utils.GridCountPerSecFrom(_speed);

                // 表示時間が変わるので再描画する
                ClearGrid(_viewGrids[0]);
                ClearGrid(_viewGrids[1]);
                // AddWaveControls redraws view 2 only while file2ComboBox has a selection.
                AddWaveControls();
                UpdateRRButton(false);
            }
        }

        /// <summary>
        /// Gain is cast from SelectedIndex, so the item order must match SignalGainEnum. Unlike the
        /// lead, gain is not written back to the settings.
        /// </summary>
        private void gainComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (IsLoaded)
            {
                _gain = (SignalGainEnum)gainComboBox.SelectedIndex;
                ClearGrid(_viewGrids[0]);
                ClearGrid(_viewGrids[1]);
                AddWaveControls();
                UpdateRRButton(false);
            }
        }

        /// <summary>
        /// Shows or collapses one side-panel section per toggle button; the button's Name chooses
        /// the section.
        /// </summary>
        private void ShowHideButton_Click(object sender, RoutedEventArgs e)
        {
            var btn = sender as System.Windows.Controls.Primitives.ToggleButton;
            // A button name not listed here throws, so every new section toggle needs an entry.
            var target = btn.Name switch
            {
                "paramButton1"       => paramGrid1       as UIElement,
                "interpreButton1"    => interpretationBox1   ,
                "doctorButton1"      => commentBox1          ,
                "paramButton2"       => paramGrid2,
                "interpreButton2"    => interpretationBox2   ,
                "doctorButton2"      => commentBox2          ,
                _ => throw new NotImplementedException(),
            };
            // IsChecked.Value requires a two-state toggle, because a null state would throw.
            target.Visibility = btn.IsChecked.Value ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Rebuilds control visibility for the current ViewMode. It collapses every mode-specific
        /// control first, then shows only those the mode uses, so nothing stays visible from the
        /// previous mode.
        /// </summary>
        private void UpdateUIElementsStatus()
        {
            leadComboBox.Visibility = Visibility.Collapsed;             // 基本非表示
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
            this.zoomButton.IsEnabled = true;
            this.measureButton.IsEnabled = true;
            // Clearing both event selections and `_focusEventLabel` means a later time-selector
            // move no longer highlights an old event.
            arrhythmiaEventGrid.SelectedItem = null;
            userEventGrid.SelectedItem = null;
            _focusEventLabel = null;

            // After a mode or file change the measure line no longer matches the waves, so the RR
            // toggle is reset.
            UpdateRRButton(false);

            switch (ViewMode)
            {
                case ECGReviewMode.SixChannel:
                    UpdateFullLeadComboboxStatus();
                    UpdateTimeSelectorViewStatus();
                    // Six- and twelve-channel views can draw long-term files, so long-term items
                    // stay selectable there.
                    UpdateFileComboBoxitems(true);
                    speedComboBox.Visibility = Visibility.Visible;
                    gainComboBox.Visibility = Visibility.Visible;
                    break;

                case ECGReviewMode.TwelveChannel:
                    UpdateTimeSelectorViewStatus();
                    UpdateFileComboBoxitems(true);
                    speedComboBox.Visibility = Visibility.Visible;
                    gainComboBox.Visibility = Visibility.Visible;
                    break;

                case ECGReviewMode.STMap:
                    // The ST map and beat generators only accept RestingFile, so long-term items
                    // are made unselectable in these modes.
                    UpdateFileComboBoxitems(false);
                    UpdateSTMapsViewStatus();
                    leadComboBox.Visibility = Visibility.Visible;
                    speedComboBox.Visibility = Visibility.Visible;
                    gainComboBox.Visibility = Visibility.Visible;
                    break;

                case ECGReviewMode.Beat:
                    UpdateFileComboBoxitems(false);
                    zoomButton.IsEnabled = false;
                    zoomButton.IsChecked = false;
                    measureButton.IsEnabled = false;
                    speedComboBox.Visibility = Visibility.Visible;
                    gainComboBox.Visibility = Visibility.Visible;
                    break;

                case ECGReviewMode.Measurement:
                    zoomButton.IsEnabled = false;
                    zoomButton.IsChecked = false;
                    measureButton.IsEnabled = false;
                    // In measurement mode only the 1-minute items are blocked; longer recordings
                    // stay selectable.
                    UpdateFileComboBoxitemsOnMeasurement();
                    UpdateMeasurementViewStatus();
                    break;
            }
        }

        /// <summary>
        /// The time selector is shown only for a view whose slot holds a loaded file that is not a
        /// resting ECG.
        /// </summary>
        private void UpdateTimeSelectorViewStatus()
        {
            for (int i = 0; i < 2; i++)
            {
                var file = _studyFiles[i] as FileFormat.FileCommons;
                _timeSelectors[i].Visibility = Visibility.Visible;

                // The second `file != null` test is redundant after the `||`, so this reads as
                // "slot empty or resting study".
                if (file == null || (file != null && file.GetStudyInfo().Type == StudyEnum.ECG))
                {
                    // 時間選択は長時間記録のみ表示
                    _timeSelectors[i].Visibility = Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// ST maps are shown only for views holding a loaded study that is not long-term.
        /// </summary>
        private void UpdateSTMapsViewStatus()
        {
            for (int i = 0; i < 2; i++)
            {
                var file = _studyFiles[i] as FileFormat.FileCommons;
                _stMaps[i].Visibility = Visibility.Visible;

                if (file == null || (file != null && file.GetStudyInfo().Type == StudyEnum.LongtermECG))
                {
                    // STMapは安静時に限って表示
                    _stMaps[i].Visibility = Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// The lead combo is shown when at least one of the two views holds a resting ECG; the
        /// break stops after the first match.
        /// </summary>
        private void UpdateFullLeadComboboxStatus()
        {
            for (int i = 0; i < 2; i++)
            {
                var file = _studyFiles[i] as FileFormat.FileCommons;
                if ((file is not null) && (file.GetStudyInfo().Type == StudyEnum.ECG))
                {
                    leadComboBox.Visibility = Visibility.Visible;
                    break;
                }
            }
        }

        /// <summary>
        /// `_measureGrids` holds the two morphology tables at 0 and 1 and the two HRV tables at 2
        /// and 3 (see the constructor). Each view shows one pair member, chosen by its file type.
        /// </summary>
        private void UpdateMeasurementViewStatus()
        {
            for (int i = 0; i < 2; i++)
            {
                var file = _studyFiles[i] as FileFormat.FileCommons;
                if ((file is not null) && (file.GetStudyInfo().Type == StudyEnum.LongtermECG))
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
        /// Resets the annunciator to 10-second mode, then switches it to long-term mode with the
        /// period of file1's study when that study is longer. A long-term study in view 1 also
        /// turns comparison off and disables it.
        /// </summary>
        private void UpdateAnnuciatorMode()
        {
            // Update Compare Status
            Annuciator.SetLontermFileMode(false, RecordPeriodEnum._10S);
            Database.StudyListItem item = Collection.ElementAt(file1ComboBox.SelectedIndex);
            if (item.Period != RecordPeriodEnum._10S)
            {
                Annuciator.SetLontermFileMode(true, item.Period);
                compareButton.IsChecked = false;
                compareButton.IsEnabled = false;
            }
            else
            {
                compareButton.IsEnabled = true;
            }
        }

        /// <summary>
        /// Re-enables every item, then lets items longer than 10 seconds follow isEnabled. The
        /// `&gt;` test relies on `_10S` ordering below every longer period in RecordPeriodEnum.
        /// </summary>
        private void UpdateFileComboBoxitems(bool isEnabled)
        {
            ComboBox[] cmbBoxes = new ComboBox[]
            {
                file1ComboBox, file2ComboBox
            };
            foreach (var cmb in cmbBoxes)
            {
                foreach (var item in cmb.Items)
                {
                    ImageTextItem itemImage = item as ImageTextItem;
                    itemImage.IsSelectable = true; // Permit all timing
                    if (itemImage.Period > RecordPeriodEnum._10S)
                    {
                        itemImage.IsSelectable = isEnabled; // Non selectable on Longterm
                    }
                }
            }
        }

        /// <summary>
        /// Measurement-mode variant: everything is selectable except 1-minute recordings.
        /// </summary>
        private void UpdateFileComboBoxitemsOnMeasurement()
        {
            ComboBox[] cmbBoxes = new ComboBox[]
            {
                file1ComboBox, file2ComboBox
            };
            foreach (var cmb in cmbBoxes)
            {
                foreach (var item in cmb.Items)
                {
                    ImageTextItem itemImage = item as ImageTextItem;
                    itemImage.IsSelectable = true; // Permit all timing
                    if (itemImage.Period == RecordPeriodEnum._1M)
                    {
                        itemImage.IsSelectable = false; // Non selectable on Longterm 1 min
                    }
                }
            }
        }

        /// <summary>
        /// Row headers come from the row's position, so the table's rows must stay in lead order 0
        /// to 11, as ShowMeasurement builds them.
        /// </summary>
        private void measurementGrid_LoadingRow(object sender, DataGridRowEventArgs e)
        {
            e.Row.Header = Utils.LeadLabel(e.Row.GetIndex());
        }

        /// <summary>
        /// The start second is stored even before loading so the first draw uses it. Both views are
        /// redrawn because AddWaveControls rebuilds both.
        /// </summary>
        private void timeSelector1_TimeRangeChanged(int position)
        {
            _startTime[0] = position;
            if (IsLoaded)
            {
                ClearGrid(_viewGrids[0]);
                ClearGrid(_viewGrids[1]);
                AddWaveControls();
                // Only view 1 follows the focused event, since the event lists come from view 1's
                // file.
                UpdateFocusEventLabel(position);
            }
        }

        private void timeSelector2_TimeRangeChanged(int position)
        {
            _startTime[1] = position;
            if (IsLoaded)
            {
                ClearGrid(_viewGrids[0]);
                ClearGrid(_viewGrids[1]);
                AddWaveControls();
            }
        }

        /// <summary>
        /// Sets the selector's maximum to the recording length in seconds for long-term studies. It
        /// expects a non-null FileCommons.
        /// </summary>
        private void UpdateTimeSelector(int viewNo, object studyFile)
        {
            Database.Study study = ((studyFile as FileFormat.FileCommons).GetStudyInfo());
            if (study.Type == StudyEnum.LongtermECG)
            {
                int duration = Utils.SecondsFrom(study.Period);
                _timeSelectors[viewNo].SetCurrentValue(TimeRangeSelector.MaximumValueProperty, duration);
            }
        }

        /// <summary>
        /// Turns the focused event's absolute sample index into an index inside the current window.
        /// For example, an event at sample 30000 with the window starting at second 50 gives 30000
        /// - 50*500 = 5000.
        /// </summary>
        private void UpdateFocusEventLabel(int position)
        {
            if (_focusEventLabel != null)
            {
                Grid[] grids = new[] { view1Wave1Grid, view1Wave2Grid, view1Wave0Grid };
                foreach (Grid grid in grids)
                {
                    // The foreach casts each child to WaveControl, so these grids must hold only
                    // WaveControls.
                    foreach (WaveControl wave in grid.Children)
                    {
                        int index = (int)(_focusEventLabel.Index - position * 500);
                        // Tag 0 marks arrhythmia events and tag 1 user events. The other kind
                        // receives -1, which clears its focus.
                        wave.SetArrythmiaEventFocus(_focusEventLabel.Tag == 0 ? index : -1);
                        wave.SetUserEventFocus(_focusEventLabel.Tag == 1 ? index : -1);
                    }
                }
            }
        }

        /// <summary>
        /// Arms measuring without starting a line; the first mouse-down in waveGrid1 starts it.
        /// Unchecking zoom here, together with zoomButton_Checked unchecking measure, keeps the two
        /// modes from being on at the same time.
        /// </summary>
        private void measureButton_Checked(object sender, RoutedEventArgs e)
        {
            _measuring = MeasureMode.Ready;
            _measureStartPoint = default;
            _measureEndPoint = default;

            _measureLabel.StaysOpen = true;
            _measureLabel.HorizontalOffset = 100;
            zoomButton.IsChecked = false;
        }

        /// <summary>
        /// Removes the drawn line and hides its label so no stale measurement remains when
        /// measuring is turned off.
        /// </summary>
        private void measureButton_Unchecked(object sender, RoutedEventArgs e)
        {
            view1Wave0Grid.Children.Remove(_measureLine);
            _measureStartPoint = new Point();
            _measureEndPoint = new Point();
            _measuring = MeasureMode.None;
            _measureLabel.IsOpen = false;
        }

        /// <summary>
        /// The beat view takes no measurements. Everywhere else a press while Ready starts a new
        /// line at the pointer and hit-tests the waves under it to learn their gain and zero-point
        /// offset.
        /// </summary>
        private void WaveGrid1_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (ViewMode == ECGReviewMode.Beat)
            {
                return;
            }

            if (_measuring == MeasureMode.Ready)
            {
                _measuring = MeasureMode.OnJob;
                _measureStartPoint = e.GetPosition(waveGrid1);
                _measureEndPoint = default;

                // Only one measure line exists at a time, so the previous one is removed before a
                // new one is created.
                view1Wave0Grid.Children.Remove(_measureLine);
                _measureLine = new Line
                {
                    Stroke = Brushes.DeepSkyBlue,
                    StrokeThickness = 2,
                    X1 = _measureStartPoint.X,
                    Y1 = _measureStartPoint.Y,
                    X2 = _measureStartPoint.X,
                    Y2 = _measureStartPoint.Y,
                    ToolTip = _measureLabel
                };
                view1Wave0Grid.Children.Add(_measureLine);

                _measureLabel.IsOpen = false;
                // The hit test runs only for its side effects in HitTestWaveControlFilter, which
                // set `_autoGainDenomiator`, `_hittedPaddingX` and `_hittedGridName`.
                VisualTreeHelper.HitTest(waveGrid1, HitTestWaveControlFilter, HitTestWaveControlResult,
                    new PointHitTestParameters(_measureStartPoint));
            }
        }

        /// <summary>
        /// Returning Continue lets the test walk every visual under the point; stopping is decided
        /// in the filter.
        /// </summary>
        private HitTestResultBehavior HitTestWaveControlResult(HitTestResult r)
        {
            return HitTestResultBehavior.Continue;
        }

        /// <summary>
        /// Each WaveControl met along the hit path resets the denominator to 1 and overwrites the
        /// stored offset and grid name, so the last one visited wins. The exception is an auto-gain
        /// hit on lead index above 5, which stops the walk with a denominator of 2.
        /// </summary>
        private HitTestFilterBehavior HitTestWaveControlFilter(DependencyObject o)
        {
            if (o.GetType() == typeof(WaveControl))
            {
                // 押された位置にあるWaveから拡大率を取得する
                var item = o as WaveControl;
                _autoGainDenomiator = 1;
                _hittedPaddingX = item.ZeroPoint.X;
                _hittedGridName = (item.Parent as Grid).Name;
                if (gainComboBox.SelectedIndex == (int)SignalGainEnum.InAuto && Utils.LeadIndex(item.Label) > 5)
                {
                    // AutoGainが選ばれていて、見つかったのが2段表示領域なら
                    _autoGainDenomiator = 2;
                    return HitTestFilterBehavior.Stop;
                }
            }
            return HitTestFilterBehavior.Continue;
        }

        /// <summary>
        /// While a line is being dragged, its end follows the pointer and X is clamped to the grid
        /// width; the magnifier is skipped during the drag. With zoom on, the magnifier is centred
        /// on the pointer.
        /// </summary>
        private void WaveGrid1_MouseMove(object sender, MouseEventArgs e)
        {
            if (_measuring == MeasureMode.OnJob)
            {
                _measureEndPoint = e.GetPosition(view1Wave0Grid);
                _measureEndPoint.X = Math.Min(view1Wave0Grid.ActualWidth, _measureEndPoint.X);
                MakeMeasureLine();
                return;
            }

            if (zoomButton.IsChecked)
            {
                // Magnifier mode, place the image
                var brush = (VisualBrush)magnifier.Fill;
                Point pos = e.MouseDevice.GetPosition(waveGrid1);
                // The Viewbox is half the magnifier's size (see UpdateMagnifierSize), which gives
                // a 2x view. For example, with a radius of 80 the box is 40x40, and a pointer at
                // (200,100) moves it to (180,80).
                Rect rect = brush.Viewbox;
                double offsetX = rect.Width / 2;
                double offsetY = rect.Height / 2;
                rect.X = pos.X - offsetX;
                rect.Y = pos.Y - offsetY;
                brush.Viewbox = rect;

                Canvas.SetLeft(magnifierCanvas, pos.X - magnifier.Width / 2);
                Canvas.SetTop(magnifierCanvas, pos.Y - magnifier.Height / 2);
            }
        }

        /// <summary>
        /// Ending a drag returns to Ready so the next press starts a new line. RR marks are offered
        /// only for a line with horizontal length outside the beat and measurement views.
        /// </summary>
        private void WaveGrid1_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (_measuring == MeasureMode.OnJob)
            {
                _measureEndPoint = e.GetPosition(view1Wave0Grid);
                _measureEndPoint.X = Math.Min(view1Wave0Grid.ActualWidth, _measureEndPoint.X);
                _measuring = MeasureMode.Ready;
                MakeMeasureLine();
                UpdateRRButton(_measureLine.X1 != _measureLine.X2 && ViewMode != ECGReviewMode.Beat && ViewMode != ECGReviewMode.Measurement);
            }
        }

        /// <summary>
        /// Finishes the line along its dominant axis and labels it. A mostly horizontal drag
        /// measures time and heart rate; a mostly vertical one measures voltage.
        /// </summary>
        private void MakeMeasureLine()
        {
            _measureLine.X2 = _measureEndPoint.X;
            _measureLine.Y2 = _measureEndPoint.Y;
            Vector startEndPoint = _measureStartPoint - _measureEndPoint;
            string labelText;

            if (Math.Abs(startEndPoint.X) > Math.Abs(startEndPoint.Y))
            {
                // Calc time duration and heart rate
                _measureLine.Y2 = _measureStartPoint.Y;
                // Grid widths are scaled by 200 and divided by the paper-speed scale. For example,
                // 5 grid widths at scale 1 give 1000 ms, and heart rate is 60 / (1000/1000) = 60
                // bpm.
                int duration = (int)(Math.Abs(startEndPoint.X) / UnitGrid.Width * 200 / Utils.ScaleFrom(_speed));
                int heartrate = (int)(60.0 / (duration / 1000.0));
                labelText = string.Format("{0}msec({1}bpm)", duration, heartrate);
            }
            else
            {
                // Calc Voltage
                _measureLine.X2 = _measureStartPoint.X;
                // Grid heights are scaled by 0.5 and divided by the gain scale, which includes the
                // auto-gain denominator from the hit test. For example, 2 grid heights at scale 1
                // give 1.0 mV and 1000 uV.
                double mV = Math.Abs(startEndPoint.Y) / UnitGrid.Height * 0.5 / Utils.ScaleFrom(_gain, _autoGainDenomiator);
                int uV = (int)(mV * 1000.0);
                labelText = $"{mV:N1}mV({uV}uV)";
            }
            _measureLabel.Content = labelText;

            Rect tooltipPoint = _measureLabel.PlacementRectangle;
            // A PlacementRectangle still at Rect.Empty is left untouched. Otherwise the label is
            // moved to the line's midpoint.
            if (!tooltipPoint.IsEmpty)
            {
                tooltipPoint.X = (_measureStartPoint.X + _measureEndPoint.X) / 2;
                tooltipPoint.Y = (_measureStartPoint.Y + _measureEndPoint.Y) / 2;
                _measureLabel.PlacementRectangle = tooltipPoint;
            }
            _measureLabel.IsOpen = true;
        }

        /// <summary>
        /// The line uses fixed grid coordinates, so after a scroll it would no longer sit on the
        /// waves it measured; it is removed and its label hidden.
        /// </summary>
        private void waveView1_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            _measureLabel.IsOpen = false;
            view1Wave0Grid.Children.Remove(_measureLine);
        }

        /// <summary>
        /// Turns measuring off and hides the cursor behind the magnifier. The synthetic MouseMove
        /// makes WaveGrid1_MouseMove place the magnifier at once instead of on the next real move.
        /// </summary>
        private void zoomButton_Checked(object sender, RoutedEventArgs e)
        {
            measureButton.IsChecked = false;
            waveGrid1.Cursor = Cursors.None;
            magnifierCanvas.Visibility = Visibility.Visible;

            // terrible... invoke refresh method
            var eventArgs = new MouseEventArgs(Mouse.PrimaryDevice, 0)
            {
                RoutedEvent = Mouse.MouseMoveEvent
            };
            waveGrid1.RaiseEvent(eventArgs);
        }

        private void zoomButton_Unchecked(object sender, RoutedEventArgs e)
        {
            magnifierCanvas.Visibility = Visibility.Collapsed;
            waveGrid1.Cursor = Cursors.Arrow;
        }

        /// <summary>
        /// All three magnifier layers are sized to 8 unit-grid widths, and the brush Viewbox to
        /// half of that, which sets the 2x zoom.
        /// </summary>
        private void UpdateMagnifierSize()
        {
            _magnifierRadius = UnitGrid.Width * 8;
            magnifierBackground.Width = magnifierBackground.Height = _magnifierRadius;
            magnifierEllipse.Width = magnifierEllipse.Height = _magnifierRadius;
            magnifier.Width = magnifier.Height = _magnifierRadius;
            ((VisualBrush)magnifier.Fill).Viewbox = new Rect(new Size(_magnifierRadius / 2, _magnifierRadius / 2));
        }

        /// <summary>
        /// Unchecking before changing IsEnabled ensures a disabled RR toggle is never left checked.
        /// </summary>
        private void UpdateRRButton(bool isEnabled)
        {
            rrButton.IsChecked = false;
            rrButton.IsEnabled = isEnabled;
        }

        /// <summary>
        /// When checked, converts the measure line into an RR length and start phase and pushes
        /// them to every WaveControl in view 1. When unchecked, it pushes zeros.
        /// </summary>
        private void rrButton_Pressed(object sender, RoutedEventArgs e)
        {
            int rrLength = 0;
            int rrOffset = 0;

            if (rrButton.IsChecked == true)
            {
                // Same conversion as MakeMeasureLine but with 100 instead of 200, so the value is
                // half of what the label shows in milliseconds.
                rrLength = (int)(Math.Abs(_measureLine.X1 - _measureLine.X2) / UnitGrid.Width * 100 / Utils.ScaleFrom(_speed));

                double left = Math.Min(_measureStartPoint.X, _measureEndPoint.X);
                // `_hittedPaddingX` is the hit wave's ZeroPoint.X in unit grids, so padding is the
                // distance from the grid edge to where that wave starts.
                double padding = UnitGrid.Width * _hittedPaddingX;
                // A wave in view1Wave2Grid with zero padding is measured from view1Wave1Grid's
                // width instead.
                if (padding == 0 && _hittedGridName == "view1Wave2Grid")
                {
                    // Force reset the margin
                    padding = view1Wave1Grid.ActualWidth;
                }
                rrOffset = (int)((left - padding) / UnitGrid.Width * 100 / Utils.ScaleFrom(_speed));
                // The modulo keeps only the phase of the first mark inside one RR length. For
                // example, an offset of 1000 with a length of 400 becomes 200.
                rrOffset %= rrLength;
            }
            foreach (Grid grid in _viewGrids[0])
            {
                // Only view 1's grids receive RR marks; view 2's waves are never changed here.
                foreach (var control in grid?.Children)
                {
                    if (control.GetType() == typeof(WaveControl))
                    {
                        (control as WaveControl).RROffset = rrOffset;
                        (control as WaveControl).RRLength = rrLength;
                        (control as WaveControl).InvalidateVisual();
                    }
                }
            }
        }

        /// <summary>
        /// Compare on shows the splitter and gives both wave rows equal star height with both side
        /// panels. Compare off collapses the second row and its side panel.
        /// </summary>
        private void compareButton_Pressed(object sender, RoutedEventArgs e)
        {
            if (compareButton.IsChecked == true)
            {
                splitter.Visibility = Visibility.Visible;
                view1Row.Height = view2Row.Height = new GridLength(1.0, GridUnitType.Star); // visible
                sidePanel1.Visibility = Visibility.Visible;
                sidePanel2.Visibility = Visibility.Visible;
            }
            else
            {
                splitter.Visibility = Visibility.Collapsed;
                view2Row.Height = new GridLength(0); // invisible
                sidePanel1.Visibility = Visibility.Visible;
                sidePanel2.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Shows a progress window, prints the study selected in file1ComboBox, and closes the
        /// window. Print runs synchronously between the two calls.
        /// </summary>
        public void PrintMenuSelected()
        {
            // Progress visualize
            var window = new ProgressWindow
            {
                Title = Properties.Resources.PRINT,
                Message = Properties.Resources.PLEASEWAIT
            };
            window.Show();

            // Go printing
            var service = new Print.PrintService(false);
            service.Print(Collection.ElementAt(file1ComboBox.SelectedIndex));

            // Finish
            window.Close();
        }

        /// <summary>
        /// Runs when the side-panel animation ends. It applies the target width as star column
        /// weights that always sum to 1836, forces a layout pass, then recalculates the wave area
        /// through view1Grid_SizeChanged (its event args are not read).
        /// </summary>
        private void CloseAnimation_Completed(object sender, EventArgs e)
        {
            sidePanelColumn.Width = new GridLength(_sidePanelWidthTarget, GridUnitType.Star);
            contentPanelColumn.Width = new GridLength(1836 - _sidePanelWidthTarget, GridUnitType.Star);
            contentGrid.InvalidateMeasure();
            contentGrid.UpdateLayout();
            view1Grid_SizeChanged(this, null);
        }

        /// <summary>
        /// A target of 0 collapses the panel. In measurement mode the new column widths are applied
        /// at once, before the animation starts.
        /// </summary>
        private void sidePanelButton_Checked(object sender, RoutedEventArgs e)
        {
            _sidePanelWidthTarget = 0;
            if (ViewMode == ECGReviewMode.Measurement)
            {
                CloseAnimation_Completed(sender, e);
            }
            sidePanel_Animation(336, _sidePanelWidthTarget);
        }

        private void sidePanelButton_Unchecked(object sender, RoutedEventArgs e)
        {
            // Expanding animates from 0 to 336, the same value used as the target.
            _sidePanelWidthTarget = 336;
            sidePanel_Animation(0, 336);
        }

        /// <summary>
        /// Each call builds a new animation with its own Completed subscription, so
        /// CloseAnimation_Completed runs once per open or close.
        /// </summary>
        private void sidePanel_Animation(double from, double to)
        {
            var animation = new DoubleAnimation
            {
                Duration = new Duration(TimeSpan.FromSeconds(0.2)),
                From = from,
                To = to
            };
            animation.Completed += CloseAnimation_Completed;
            sidePanel.BeginAnimation(FrameworkElement.WidthProperty, animation);
        }

        /// <summary>
        /// Redraws only when the count of whole unit grids across the content column changes, which
        /// avoids rebuilding waves on small resizes. For example, a width of 1000 with a unit of 10
        /// gives 98 after reserving 2 units.
        /// </summary>
        private void view1Grid_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (IsLoaded)
            {
                _horizontalUnitCount = (int)(contentPanelColumn.ActualWidth / UnitGrid.Width) - 2;
                if (_horizontalUnitCountBackup != _horizontalUnitCount)
                {
                    _horizontalUnitCountBackup = _horizontalUnitCount;
                    _timeSpanOnView = _horizontalUnitCount / Utils.GridCountPerSecFrom(_speed);
                    ClearGrid(_viewGrids[0]);
                    ClearGrid(_viewGrids[1]);
                    AddWaveControls();
                }
            }
        }

        /// <summary>
        /// Saves the doctor's comment when the box loses focus, both into the loaded file object
        /// and into the study file on disk. It picks the study list the same way
        /// fileComboBox_SelectionChanged does.
        /// </summary>
        private void commentBox_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Update database
            TextBox box = sender as TextBox;
            int viewNo = (box.Name == "commentBox1") ? 0 : 1;
            FileFormat.FileCommons file = _studyFiles[viewNo] as FileFormat.FileCommons;
            if (file != null)
            {
                file.UpdateDoctorComment(box.Text);
                int index = (viewNo == 0) ? file1ComboBox.SelectedIndex : file2ComboBox.SelectedIndex;
                Database.StudyListItem item = (viewNo == 0)
                    ? Collection.ElementAt(index) : CollectionResting.ElementAt(index);
                FileFormat.FileUtils.UpdateDoctorComment(item.FileName, box.Text);
            }
        }

        /// <summary>
        /// Clears the other grid's selection so only one event is focused. The null selection this
        /// causes fires the other handler, which ignores it.
        /// </summary>
        private void arrhythmiaEventGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (arrhythmiaEventGrid.SelectedItem != null)
            {
                userEventGrid.SelectedItem = null;
                ScrollToFocusedWave(arrhythmiaEventGrid.SelectedItem as ReviewEventLabel);
            }
        }

        private void userEventGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (userEventGrid.SelectedItem != null)
            {
                arrhythmiaEventGrid.SelectedItem = null;
                ScrollToFocusedWave(userEventGrid.SelectedItem as ReviewEventLabel);
            }
        }

        /// <summary>
        /// Scrolls view 1's time window so the event sits in the middle, clamped to the recording.
        /// For example, Index 60000 is second 120; with a range of 20 the start becomes 110.
        /// </summary>
        private void ScrollToFocusedWave(ReviewEventLabel eventLabel)
        {
            if (eventLabel == null)
            {
                return; // Ignore null selection
            }

            _focusEventLabel = eventLabel; // Set target event label

            // Get current values
            int range = (int)CommonLibs.TimeRangeSelector.GetRangeValue(timeSelector1);
            // The last usable second is one below the selector's maximum.
            int maximum = CommonLibs.TimeRangeSelector.GetMaximumValue(timeSelector1) - 1;

            // Start position is (Event Time - Half range)
            int pos = (int)(eventLabel.Index / 500) - (range / 2);
            if (pos < 0)
            {
                pos = 0; // Clamp 0
            }
            if (pos + range > maximum)
            {
                pos = maximum - range; // Clamp maximum
            }

            // Scroll charts (this causes ScrollTo charts event)
            timeSelector1.Position = pos;
        }

        private void userEventGrid_PreviewKeyDown(object sender, KeyEventArgs e)
        {
        }

        private void userEventGrid_TextBox_KeyDown(object sender, KeyEventArgs e)
        {
        }

        #endregion
    }
}
