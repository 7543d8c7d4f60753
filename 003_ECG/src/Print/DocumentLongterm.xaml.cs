/*
 * Lays out one printed page of a long ECG recording for a single lead as a WPF control. The
 * constructor derives a square grid cell by calling GetPitch with 96.0 and 5.0, then publishes it
 * through three bindable rectangles, with the control as its own DataContext. A caller sets File,
 * Options, CurrentPage and TotalPages, then calls RenderPage, which loads the study first because
 * both later passes read it. The header pass fills labels from patient, hospital, diagnosis, HRV,
 * filter and device data. The waveform pass stacks one WaveControl per row, each cut from the
 * filtered lead by row and page, and the page is then clipped to landscape paper size.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ECG.Print
{
	public partial class DocumentLongterm : UserControl, System.ComponentModel.INotifyPropertyChanged
	{
		/// <summary>
		/// UnitGrid is one grid cell; its setter raises PropertyChanged so bindings pick up the
		/// size assigned after InitializeComponent.
		/// </summary>
		private Rect _unitGrid;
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
		/// HoriGrid is five cells wide and one cell tall; VertGrid below is one cell wide and five
		/// cells tall.
		/// </summary>
		private Rect _horiGrid;
		public Rect HoriGrid
		{
			get => _horiGrid;
			set
			{
				_horiGrid = value;
				OnPropertyChanged("HoriGrid");
			}
		}

		private Rect _vertGrid;
		public Rect VertGrid
		{
			get => _vertGrid;
			set
			{
				_vertGrid = value;
				OnPropertyChanged("VertGrid");
			}
		}

		public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

		private void OnPropertyChanged(string v)
		{
			PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(v));
		}

		public FileFormat.LongtermFile File { get; set; }

		public PrintOptions Options { get; set; }

		public int CurrentPage { get; set; }
		public int TotalPages { get; set; }
		public bool IsVet { get; set; }

		/// <summary>
		/// Indexed by the integer value of the study's Period. For value 1, RenderWaves draws 3
		/// rows spaced 5 cells apart with the first at 4 + 8 cells down. Value 0 draws no rows, and
		/// values 4 to 6 all draw 30 rows one cell apart.
		/// </summary>
		private readonly int[] _waveCount = { 0, 3, 9, 15, 30, 30, 30 };
		private readonly int[] _waveHeight = { 0, 5, 3, 2, 1, 1, 1 };
		private readonly int[] _waveOffsetY = { 0, 4, 4, 2, 1, 1, 1 };

		private Database.Study _study;
		/// <summary>
		/// RenderParameterAndDiagnosis overwrites this from the patient record, so it must run
		/// before RenderWaves reads the flag.
		/// </summary>
		private bool _pacemakerDisplay =  true;

		public DocumentLongterm()
		{
			// Set before InitializeComponent so the XAML bindings to the grid properties resolve
			// against this instance.
			DataContext = this;
			InitializeComponent();
			var unitSize = CommonLibs.Utils.GetPitch(96.0, 5.0);
			UnitGrid = new Rect(0, 0, unitSize, unitSize);
			HoriGrid = new Rect(0, 0, unitSize * 5, unitSize);
			VertGrid = new Rect(0, 0, unitSize, unitSize * 5);
		}

		public void RenderPage(int pageNum)
		{
			// Must come first because both passes read Period and RecordTime from _study.
			_study = File.GetStudyInfo();

			// The wave area is indented 3 cells when PaperSize is 0 and 2 cells otherwise, and the
			// page-number brush follows the same choice.
			Waves.Margin = new Thickness(_unitGrid.Width * (Options.PaperSize == 0 ? 3 : 2), 0, 0, 0);
			PageNum.Background = Resources[Options.PaperSize == 0 ? "horiGrid4" : "horiGrid3"] as Brush;

			RenderParameterAndDiagnosis();
			RenderWaves(pageNum);

			// Clipping to the landscape paper rectangle hides anything drawn past the page edge.
			var paperSize = CommonLibs.Utils.GetPaperSizeLandscape(Options.PaperSize);
			Clip = new RectangleGeometry(new Rect(0, 0, paperSize.Width, paperSize.Height));
		}

		private void RenderParameterAndDiagnosis()
		{
			var hospitalInfo = File.GetHospitalInfo();
			LabelDateTime.Content = _study.RecordTime.ToString(CommonLibs.Utils.GetDateTimeFormat((CommonLibs.DateFormatEnum)Properties.Settings.Default.generalDateFormat));
			LabelTitle.Content = string.Format("1 {0}({1} {2}) {3}", Properties.Resources.CHANNEL, CommonLibs.Utils.SecondsFrom(_study.Period) / 60, 
				Properties.Resources.MIN, Properties.Resources.REPORT);

			// Masking passes the names to GetMaskedString with '*'. Missing hospital info flows
			// through as null in both branches.
			if (Options.MaskingHospital)
			{
				LabelHospital.Text = Properties.Resources.HOSP + ": " + CommonLibs.Utils.GetMaskedString(hospitalInfo?.Hospital, '*', true);
				LabelDoctor.Text = Properties.Resources.CONFIRMBY + ": " + CommonLibs.Utils.GetMaskedString(hospitalInfo?.Doctor, '*', true);
			}
			else
			{
				LabelHospital.Text = Properties.Resources.HOSP + ": " + hospitalInfo?.Hospital;
				LabelDoctor.Text = Properties.Resources.CONFIRMBY + ": " + hospitalInfo?.Doctor;
			}

			var patientInfo = File.GetPatientInfo();
			LabelPatinetID.Text = patientInfo?.PatientId;
			// Age is shown only when it is zero or more. A null patient makes the comparison
			// false, which leaves the label empty.
			LabelPatinetAge.Content = (((patientInfo?.Age) >= 0) ? string.Format("{0} {1}", patientInfo?.Age, PrintService.AgeUnitString(
				(CommonLibs.AgeEnum)patientInfo?.AgeUnit)) : "");
			LabelPatinetGender.Content = patientInfo != null && patientInfo.Gender != CommonLibs.GenderEnum.None ? CommonLibs.Utils.GenderLabelFrom((int)patientInfo?.Gender) : "";
			// A negative height or weight is clamped to 0 here, but its string stays empty below.
			// The " / " separator appears only when both strings are non-empty.
			double height = Math.Max(0.0, (double)patientInfo?.Height);
			double weight = Math.Max(0.0, (double)patientInfo?.Weight);
			string heightString = (patientInfo != null && patientInfo.Height < 0) ? "" :
				CommonLibs.Utils.GetHeightString("", height, (CommonLibs.HeightEnum)Properties.Settings.Default.generalHeightUnit);
			string weightString = (patientInfo != null && patientInfo.Weight < 0) ? "" :
				CommonLibs.Utils.GetWeightString("", weight, (CommonLibs.WeightEnum)Properties.Settings.Default.generalWeightUnit);
			string spaceStr = !string.IsNullOrEmpty(heightString) && !string.IsNullOrEmpty(weightString) ? " / " : "";
			LabelPatinetHeightWeight.Content = heightString + spaceStr + weightString;

			if (Options.MaskingPatient)
			{
				LabelPatinetLastName.Text = CommonLibs.Utils.GetMaskedString(patientInfo?.LastName, '*', true);
				LabelPatinetFirstName.Text = CommonLibs.Utils.GetMaskedString(patientInfo?.FirstName, '*', true);
			}
			else
			{
				LabelPatinetLastName.Text = patientInfo?.LastName;
				LabelPatinetFirstName.Text = patientInfo?.FirstName;
			}

			_pacemakerDisplay = patientInfo.Pacemaker;

			// diagnosis
			var diagnosis = File.GetECGDiagnosis();
			var parameter = File.GetHRVParameter();

			// parameter
			if (_study.Period > CommonLibs.RecordPeriodEnum._10S)
			{
				if (Options.HRVParameter)
				{
					LabelParameter.Visibility = Visibility.Hidden;
					LabelMeanHRT.Content = string.Format("{0:F1}", parameter?.HeartRate);
					LabelSDNN.Content = string.Format("{0:F1}", parameter?.SDNN);
					LabelTP.Content = string.Format("{0:F1}", parameter?.TP);
					LabelVLF.Content = string.Format("{0:F1}", parameter?.VLF);
					LabelLF.Content = string.Format("{0:F1}", parameter?.LF);
					LabelHF.Content = string.Format("{0:F1}", parameter?.HF);
				}
				else
				{
					HRVGrid.Visibility = Visibility.Hidden;
					LabelParameter.Content = string.Format("{0}: {1} bpm", Properties.Resources.HEARTRATE, diagnosis?.HeartRate);
				}
			}
			else
			{
				HRVGrid.Visibility = Visibility.Hidden;
				LabelParameter.Content = string.Format("{0}: {1} bpm", Properties.Resources.HEARTRATE, diagnosis?.HeartRate);
			}


			// Diagnosis names are joined by newlines and upper-cased when CapitalLetter is set.
			// The VE count is always appended after them.
			if (Options.Interpretation)
			{
				var spaceLine = Environment.NewLine;
				for (int i = 0; i < diagnosis.Num; i++)
				{
					if (i > 0) LabelResult.Text += spaceLine;

					if (Options.CapitalLetter)
						LabelResult.Text += CommonLibs.Utils.DiagnosisLabelFrom((CommonLibs.ArrythmiaEnum)diagnosis.NameCode[i]).ToUpper();
					else
						LabelResult.Text += CommonLibs.Utils.DiagnosisLabelFrom((CommonLibs.ArrythmiaEnum)diagnosis.NameCode[i]);
				}
				LabelResult.Text += $"\nVE: {diagnosis.VECount}";

				
				// The patient-level line is added only when HRV output is on and the heart rate is
				// positive.
				if (Options.HRVParameter && parameter.HeartRate > 0)
				{
					LabelResult.Text += System.Environment.NewLine;
					LabelResult.Text += $"{Properties.Resources.PATIENTLEVEL}: {parameter.Level} ({Properties.Resources.NORMAL}:9)";

					// The font drops one point per diagnosis beyond four. With 6 entries it
					// becomes 10; with 4 or fewer it stays 12.
					LabelResult.FontSize = 12 - System.Math.Max(0, diagnosis.Num - 4);
				}
			}

			// The comment block is shown only for a non-empty comment. Text is appended, so a demo
			// note added below lands after it.
			if (Options.Comments)
			{
				if (patientInfo.Comment?.Length > 0)
				{
					LabelCommentTitle.Content = $"*** {Properties.Resources.COMMENTS} ***";
					LabelCommentTitle.Visibility = Visibility.Visible;
					LabelComment.Visibility = Visibility.Visible;
					LabelComment.Text += patientInfo.Comment + "\n";
				}
			}

			// A demo file reveals the comment area even when the patient has no comment.
			if (File.GetSetting().Demo)
			{
				LabelCommentTitle.Visibility = Visibility.Visible;
				LabelComment.Visibility = Visibility.Visible;
				LabelComment.Text += Resources["DEMO"] as string;
			}

			// CurrentPage is zero-based, so page 0 of 3 prints "(1/3)". Single-page prints show no
			// counter.
			if (TotalPages > 1) PageNum.Content = string.Format("({0}/{1})", CurrentPage + 1, TotalPages);

			var filter = File.GetFilter();
			var lpfString = CommonLibs.Utils.GetFilterString(filter.Lpf);
			var acString = CommonLibs.Utils.GetFilterString(filter.Ac);

			LabelFilter.Content = $"Base:{CommonLibs.Utils.GetFilterValue(filter.Base)} Hz LPF:{lpfString} AC:{acString} EMG: ";
			LabelFilter.Content += filter.Muscle ? "On" : "Off";
			// Matches RenderWaves: records longer than 10 s use a fixed 10 mm gain at 25 mm speed;
			// shorter ones use the chosen gain at 50 mm.
			if (_study.Period > CommonLibs.RecordPeriodEnum._10S)
				LabelSpeedGain.Content = CommonLibs.Utils.LabelFrom(CommonLibs.SignalGainEnum.In10mm) + ", " + CommonLibs.Utils.LabelFrom(CommonLibs.PaperSpeedEnum.In25mm);
			else
				LabelSpeedGain.Content = CommonLibs.Utils.LabelFrom(Options.Gain) + ", " + CommonLibs.Utils.LabelFrom(CommonLibs.PaperSpeedEnum.In50mm);

			var deviceInfo = File.GetDeviceInfo();
			LabelModelCompany.Content = deviceInfo.Model + ", " + deviceInfo.Company;
		}


		protected virtual void RenderWaves(int pageNum)
		{
			var waveCount = _waveCount[(int)_study.Period];
			var waveHeight = _waveHeight[(int)_study.Period];
			var offsetY = _waveOffsetY[(int)_study.Period];
			// Each row covers 20 s for records longer than 10 s and 10 s otherwise.
			var duration = _study.Period > CommonLibs.RecordPeriodEnum._10S ? 20 : 10;
			var lead = Options.Lead;
			var gain = Options.Gain;
			var speed = CommonLibs.PaperSpeedEnum.In50mm;
			if (_study.Period > CommonLibs.RecordPeriodEnum._10S)
			{
				speed = CommonLibs.PaperSpeedEnum.In25mm;
				gain = CommonLibs.SignalGainEnum.In10mm;
			}

			// get waveform
			var waveData = File.GetWaveData();
			var filtered = File.GetFilteredWaveData(lead);

			// The global row index is i + pageNum * 30. On page 1 with 20 s rows, row 0 is overall
			// row 30 and starts at 600 s of data.
			for (int i = 0; i < waveCount; i++)
			{
				WaveControl wave = new WaveControl(UnitGrid, lead > 5 ? 2 : 1)
				{
					Label = CommonLibs.Utils.LeadLabel(lead),
					TimeStamp = GetTimeStamp(i + pageNum * 30),
					LabelBrush = Brushes.Black,
					Guide = GuideSettings.Single,
					GuideBrush = Brushes.Black,
					ZeroPoint = new Point(2, waveHeight * i + offsetY + 8),
					Speed = speed,
					Gain = gain,
					WaveBrush = Brushes.Black,
					Margin = new Thickness(1, 0, 0, 0),
					StartLine = true,
					StartLineBrush = Brushes.Transparent,
				};
				// disable label and guide
				if (wave.TimeStamp.Length == 0)
				{
					// Rows with a blank time stamp lose their lead label and guide. For long
					// records, only rows that start on a whole minute keep them.
					wave.Guide = GuideSettings.None;
					wave.Label = "";
				}
				// draw waveform
				var chData = GetWaveData(filtered, waveData.Sampling, duration, i + pageNum * 30);
				wave.DrawData(chData);

				// pacemaker
				if (_pacemakerDisplay)
				{
					// Pacemaker marks are requested for the same start (row times duration) and
					// span as the wave slice.
					var pacemakers = File.GetPaceMakers(waveData.PaceMakerSampling, (i + pageNum * 30) * duration, duration);
					wave.DrawPaceMaker(pacemakers);
				}
				wave.MakeGuideLine();

				Waves.Children.Add(wave);
			}
		}

		private int[] GetWaveData(int[] srcWave, int samplingCount, double duration, int pos)
		{
			// BlockCopy counts bytes, hence the factor of 4 per int. With 500 samples/s, 20 s rows
			// and pos 2, it copies 10000 samples starting at sample 20000, which is byte 80000.
			var waveform = new int[(int)(samplingCount * duration)];
			Buffer.BlockCopy(srcWave, (int)((int)(pos * duration) * samplingCount * 4), waveform, 0, (int)(duration * samplingCount) * 4);
			return waveform;
		}

		private string GetTimeStamp(int index)
		{
			// Index 0 prints the clock time. For long records, row 3 (60 s) gives "+1min" and row
			// 4 (80 s) is blank; for short records, row 2 gives "+20sec".
			if (index == 0)
				return _study.RecordTime.ToString("HH:mm:ss");
			if (_study.Period > (CommonLibs.RecordPeriodEnum._10S))
			{
				var stamp = index * 20;
				if (stamp % 60 == 0)
					return string.Format("+{0}min", stamp / 60);
				else return "";
			}
			else
				return string.Format($"+{index * 10}sec");
		}
	}
}
