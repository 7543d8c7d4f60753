/*
 * Splits each block of interleaved frames into raw and filtered per-channel arrays and feeds
 * filtered channels 0 and 1 to CalcHR one sample at a time. Beats detected by CalcHR become rhythm
 * flags, and raw channel 0 drives calibration. State carried from call to call (samples since the
 * last beat, the last RR intervals, the beat count, the calibration window) means blocks must
 * arrive in order. Flags set here stay set until ClearArrythmia or ClearHRV, or until a later
 * event overwrites Arrythmia.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CommonLibs;
using ECG.BAL;

namespace ECG
{
    /// <summary>
    /// Runs each block of 5 samples of the 12 leads (sample after sample, 12 channels each)
    /// through the DSP500 filters, counts heart rate and QRS through CalcHR, and reports rhythm
    /// events (pause, irregular rhythm, asystole, paced beat), a new HRV set every 30 beats and the
    /// calibration factor.
    /// </summary>
    public class ECGAnalyzer
    {
        public enum CmdCalibration
        {
            START,
            STOP,
        }

        private const int SamplingRate = 500;
        private const int HRVBeats = 30;

        private readonly DSP500 _dsp = new DSP500();
        private readonly Queue<int> _rrIntervals = new Queue<int>();
        /// <summary>
        /// -1 means no beat has been seen yet, so nothing is counted: no RR interval and no
        /// asystole can arise before the first beat.
        /// </summary>
        private int _samplesSinceBeat = -1;
        private bool _asystoleReported;
        private int _beats;
        private int _calMin = int.MaxValue, _calMax = int.MinValue, _calSamples;

        public int[,] FilteredData { get; } = new int[ECGWaveData.Channels, ECGWaveData.BlockSize];
        public int[,] RawWaveData { get; } = new int[ECGWaveData.Channels, ECGWaveData.BlockSize];
        public ArrythmiaEnum Arrythmia { get; private set; }
        public bool QRSDetected { get; set; }
        public bool HRVDetected { get; private set; }
        public CmdCalibration Calibration { get; set; } = CmdCalibration.STOP;
        public double CalFactor { get; private set; } = 1.0;
        public int HeartRate => CalcHR.HR;

        public void Process(int[] data, bool pace)
        {
            var settings = ECGModule.GetFilterSettings();
            var frame = new int[ECGWaveData.Channels];
            for (var s = 0; s < ECGWaveData.BlockSize; s++)
            {
                // Frame s starts at s * Channels in data; data shorter than BlockSize * Channels
                // makes Array.Copy throw.
                Array.Copy(data, s * ECGWaveData.Channels, frame, 0, ECGWaveData.Channels);
                for (var ch = 0; ch < ECGWaveData.Channels; ch++)
                {
                    RawWaveData[ch, s] = frame[ch];
                }
                // After this call, frame is read as the filtered values, so the raw copy has to be
                // taken first.
                _dsp.MultiChannel(frame, settings);
                for (var ch = 0; ch < ECGWaveData.Channels; ch++)
                {
                    FilteredData[ch, s] = frame[ch];
                }
                CalcHR.Calculate(frame[0], frame[1]);
                if (CalcHR.GetQRSDetected())
                {
                    OnBeat(pace);
                }
                else if (_samplesSinceBeat >= 0)
                {
                    _samplesSinceBeat++;
                }
                Calibrate(RawWaveData[0, s]);
            }
            // Checked once per block: more than 2000 samples (4 s) without a beat sets Asystole
            // once, until the next beat resets the latch.
            if (_samplesSinceBeat > 4 * SamplingRate && !_asystoleReported)
            {
                _asystoleReported = true;
                Arrythmia = ArrythmiaEnum.Asystole;
            }
        }

        private void OnBeat(bool pace)
        {
            QRSDetected = true;
            _asystoleReported = false;
            if (pace)
            {
                Arrythmia = ArrythmiaEnum.Pacemaker;
            }
            if (_samplesSinceBeat >= 0)
            {
                // Converts samples to milliseconds at 500 samples/s, e.g. 400 samples give 800 ms.
                var rr = _samplesSinceBeat * 1000 / SamplingRate;
                if (rr > 2000)
                {
                    // The history is dropped, so the irregularity test waits for eight fresh
                    // intervals; Pause or Irregular overwrite a Pacemaker flag set above in the
                    // same call.
                    Arrythmia = ArrythmiaEnum.Pause;
                    _rrIntervals.Clear();
                }
                else
                {
                    _rrIntervals.Enqueue(rr);
                    if (_rrIntervals.Count > 8)
                    {
                        _rrIntervals.Dequeue();
                    }
                    // Irregular when the last 8 intervals spread by more than a fifth of their mean.
                    if (_rrIntervals.Count == 8 && _rrIntervals.Max() - _rrIntervals.Min() > _rrIntervals.Average() / 5)
                    {
                        // E.g. intervals from 800 to 1000 ms with a mean of 900: the spread of 200
                        // exceeds 180.
                        Arrythmia = ArrythmiaEnum.Irregular;
                    }
                }
                // Only beats that have a preceding beat are counted, pauses included.
                if (++_beats % HRVBeats == 0)
                {
                    HRVDetected = true;
                }
            }
            _samplesSinceBeat = 0;
        }

        /// <summary>
        /// While calibrating, the peak-to-peak of lead I over each second is the 1 mV pulse: the
        /// factor scales it to 1000 counts.
        /// </summary>
        private void Calibrate(int sample)
        {
            if (Calibration != CmdCalibration.START)
            {
                return;
            }
            _calMin = Math.Min(_calMin, sample);
            _calMax = Math.Max(_calMax, sample);
            // E.g. a raw min of -400 and max of 400 give 1000 / 800 = 1.25; a flat second leaves
            // the factor, and setting STOP keeps a partly filled window for the next START.
            if (++_calSamples == SamplingRate)
            {
                if (_calMax > _calMin)
                {
                    CalFactor = 1000.0 / (_calMax - _calMin);
                }
                _calMin = int.MaxValue;
                _calMax = int.MinValue;
                _calSamples = 0;
            }
        }

        public void ClearArrythmia()
        {
            Arrythmia = ArrythmiaEnum.None;
        }

        public void ClearHRV()
        {
            HRVDetected = false;
        }
    }
}
