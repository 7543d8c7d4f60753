namespace ECG
{
    /// <summary>
    /// What WaveControl draws before each strip: nothing, the 1 mV calibration pulse, the
    /// two-step (10/5 mm) pulse, or the warp guide.
    /// </summary>
    public enum GuideSettings
    {
        None,
        Single,
        Multi,
        Warp,
    }

    public enum ECGReviewMode
    {
        SixChannel,
        TwelveChannel,
        STMap,
        Beat,
        Measurement,
    }

    public enum VetECGReviewMode
    {
        SevenChannel,
        STMap,
        Beat,
        Measurement,
    }
}
