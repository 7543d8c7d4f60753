using System.Windows;
using System.Windows.Media;

namespace ECG.Print
{
	/// <summary>
	/// A resting (10-second) study's report page: DocumentLongterm's header and footer, then each
	/// lead of the study as one strip of its 10 seconds at 25 mm/s and the chosen gain.
	/// </summary>
	public class DocumentResting : DocumentLongterm
	{
		protected override void RenderWaves(int pageNum)
		{
			var waveData = File.GetWaveData();
			var leads = waveData.Channels;
			// The header and footer were drawn for the long-term tables; these replace their title
			// and speed.
			LabelTitle.Content = string.Format("{0} {1} {2}", leads, Properties.Resources.CHANNEL, Properties.Resources.REPORT);
			LabelSpeedGain.Content = CommonLibs.Utils.LabelFrom(Options.Gain) + ", " + CommonLibs.Utils.LabelFrom(CommonLibs.PaperSpeedEnum.In25mm);

			for (int lead = 0; lead < leads; lead++)
			{
				WaveControl wave = new WaveControl(UnitGrid, lead > 5 ? 2 : 1)
				{
					Label = IsVet ? CommonLibs.Utils.VetLeadLabel(lead) : CommonLibs.Utils.LeadLabel(lead),
					LabelBrush = Brushes.Black,
					Guide = GuideSettings.Single,
					GuideBrush = Brushes.Black,
					ZeroPoint = new Point(2, 2 + 30.0 / leads * lead),
					Speed = CommonLibs.PaperSpeedEnum.In25mm,
					Gain = Options.Gain,
					WaveBrush = Brushes.Black,
					Margin = new Thickness(1, 0, 0, 0),
					StartLine = true,
					StartLineBrush = Brushes.Transparent,
				};
				wave.DrawData(File.GetFilteredWaveData(lead));
				if (File.GetPatientInfo().Pacemaker)
				{
					wave.DrawPaceMaker(File.GetPaceMakers(waveData.PaceMakerSampling, 0, waveData.Duration));
				}
				wave.MakeGuideLine();

				Waves.Children.Add(wave);
			}
		}
	}
}
