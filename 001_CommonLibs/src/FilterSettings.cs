/*
 * Groups the chosen base, AC and low-pass filter values with the muscle-filter switch.
 */
namespace CommonLibs
{
    public class FilterSettings
    {
        public DspBaseFilterEnum BaseFilter { get; set; }
        public DspACFilterEnum ACFilter { get; set; }
        public DspLowPassFilterEnum LPFilter { get; set; }
        public bool MuscleFilter { get; set; }
    }
}
