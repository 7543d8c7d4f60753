/*
 * Wraps a native filter library. The constructor initializes it, and both methods pass each sample
 * through four native filters in a fixed order (DC rejection, ACF, LPF, muscle). The filter modes
 * come from FilterSettings, and each result is written back into the same array.
 */
using CommonLibs;
using System.Runtime.InteropServices;

namespace ECG.BAL
{
    public class DSP500
    {
        [DllImport("BAL_DSP500.dll")]
        private static extern void DSP500_FilterInitialize();
        [DllImport("BAL_DSP500.dll")]
        private static extern short DSP500_FilterDC_Rejection_ECG(short input, uint ch, uint filter_mode);
        [DllImport("BAL_DSP500.dll")]
        private static extern short DSP500_FilterDC_LPF(short input, uint ch, uint filter_mode);
        [DllImport("BAL_DSP500.dll")]
        private static extern short DSP500_FilterDC_ACF(short input, uint ch, uint filter_mode);
        [DllImport("BAL_DSP500.dll")]
        private static extern short DSP500_FilterDC_MUS(short input, uint ch, uint filter_mode);

        public DSP500()
        {
            DSP500_FilterInitialize();
        }

        public void MultiChannel(int[] input, FilterSettings settings)
        {
            // Each element is one channel's sample for the current instant, and its index is
            // passed as the channel number.
            for (int i = 0; i < input.Length; ++i)
            {
                // In the default unchecked context the cast keeps only the low 16 bits, so values
                // outside -32768..32767 wrap; for example, 40000 becomes -25536.
                short tinput = (short)input[i];

                tinput = DSP500_FilterDC_Rejection_ECG(tinput, (uint)i, (uint)settings.BaseFilter);
                tinput = DSP500_FilterDC_ACF(tinput, (uint)i, (uint)settings.ACFilter);
                tinput = DSP500_FilterDC_LPF(tinput, (uint)i, (uint)settings.LPFilter);
                // The muscle filter receives 1 when enabled and 0 otherwise.
                tinput = DSP500_FilterDC_MUS(tinput, (uint)i, (uint)(settings.MuscleFilter ? 1 : 0));

                input[i] = tinput;
            }
        }
        public void SingleChannel(int[] input, FilterSettings settings)
        {
            // Every element goes through channel 0, so the array is treated as a run of
            // consecutive samples from one signal.
            for (int i = 0; i < input.Length; ++i)
            {
                short tinput = (short)input[i];

                tinput = DSP500_FilterDC_Rejection_ECG(tinput, 0, (uint)settings.BaseFilter);
                tinput = DSP500_FilterDC_ACF(tinput, 0, (uint)settings.ACFilter);
                tinput = DSP500_FilterDC_LPF(tinput, 0, (uint)settings.LPFilter);
                tinput = DSP500_FilterDC_MUS(tinput, 0, (uint)(settings.MuscleFilter ? 1 : 0));

                input[i] = tinput;
            }
        }
    }
}
