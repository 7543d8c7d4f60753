namespace ECG
{
    /// <summary>
    /// The recorder that ECGModule holds. The recording screen that would drive it is not part of
    /// this program, so it has no members yet.
    /// </summary>
    public class ECGRecorder
    {
    }
}
