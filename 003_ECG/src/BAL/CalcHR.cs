/*
 * Turns a stream of paired lead samples into a heart-rate value, using only static state, so the
 * whole process tracks one signal at a time. Calculate is called once per sample pair and spreads
 * the work over a five-call cycle: it captures the leads, forms a sum of absolute differences,
 * then runs one peak-detection step. Detection learns an adaptive threshold over 200-step windows,
 * measures beat-to-beat intervals in steps, and writes each beat's rate into a four-slot ring.
 * Every 100 steps it averages the ring into HR, leaving out a lone outlier, and GetQRSDetected
 * reports each scored beat once.
 */
using System;

namespace ECG.BAL
{
    public class CalcHR
    {
        /// <summary>
        /// Set every 100 detection steps. It stays 0 until then, and it is 0 whenever the ring
        /// holds no nonzero rate.
        /// </summary>
        public static int HR { get; private set; } = 0;
        private static bool _QRSDetected = false;

        /// <summary>
        /// Reads and clears the flag: a set flag is returned as true once and then reset, so when
        /// several callers poll, only the first one sees a given beat.
        /// </summary>
        public static bool GetQRSDetected()
        {
            if (_QRSDetected)
            {
                SetQRSDetected(false);
                return true;
            }
            return false;
        }
        private static void SetQRSDetected(bool value)
        {
            _QRSDetected = value;
        }

        private static int _hrInCnt = 0;
        /// <summary>
        /// Only slots 1 and 2 are used. Slot 1 holds the previous detection step's sample and slot
        /// 2 holds the one before that; slot 0 is never read.
        /// </summary>
        private static int[] _prevLeadI = new int[3];
        private static int[] _prevLeadII = new int[3];

        private static int _xpHRleadI;
        private static int _xpHRleadII;
        private static int _xpHRasv;

        private static int _globalPeakWin = 0;
        private static int _globalPeak = 100;
        private static int _localPeak = 0;
        private static int _threshold = 80;
        private static bool _learnFlag = true;
        private static int _prevHRptr = 0;
        private static int _beatInterval = 0;
        private static int _peakSequence = 0;
        private static int _peakInterval = 0;
        private static int _HRvalue = 0;
        private static int _timeCount = 0;
        /// <summary>
        /// The &amp; 3 masks reach only indices 0 to 3, giving a four-beat ring. The other four
        /// slots are touched only by the clearing loop.
        /// </summary>
        private static int[] _prevHR = new int[8];
        private const int HR_BEAT = 3;
        private const int BPM300 = (6000/300); /* 20 */
        private const int TIME3SEC = (1000 * 60 * 3 / 600); /* 300 */
        private const int TIME2SEC = (1000 * 60 * 2 / 600); /* 200 */

        public static void Calculate(int leadI, int leadII)
        {
            // The counter runs 1, 2, 3, 4, 0, and calls landing on 4 or 0 do nothing. So one
            // detection step happens per five calls, and only every fifth call's leads are used.
            ++_hrInCnt;
            _hrInCnt %= 5;
            if(_hrInCnt == 1)
            {
                tHR_DSP_Process(leadI, leadII);
            }
            else if(_hrInCnt == 2)
            {
                tHR_ASV_Calculate();
            }
            else if(_hrInCnt == 3)
            {
                tHR_Detection();
            }
        }
        
        private static void tHR_DSP_Process(int leadI, int leadII)
        {
            _xpHRleadI = leadI;
            _xpHRleadII = leadII;
        }

        private static void tHR_ASV_Calculate()
        {
            _xpHRasv = Math.Abs(_prevLeadI[2] - _xpHRleadI) + Math.Abs(_prevLeadII[2] - _xpHRleadII);
            _prevLeadI[2] = _prevLeadI[1];
            _prevLeadI[1] = _xpHRleadI;
            _prevLeadII[2] = _prevLeadII[1];
            _prevLeadII[1] = _xpHRleadII;
        }

        private static void tHR_Detection()
        {
            int i, j, k, l;

            ++_timeCount;
            ++_peakInterval;
            ++_beatInterval;
            ++_globalPeakWin;

            // learnFlag is cleared on every step where the window count is below 200, which is
            // every step except the one that closes a window. Learning mode therefore lasts only
            // for the rest of the step in which the timeout block set it.
            if(_globalPeakWin < TIME2SEC)
            {
                _learnFlag = false;
                if(_xpHRasv > _localPeak)
                {
                     _localPeak = _xpHRasv;
                    // The floor is applied only when a new maximum is taken. A window with any
                    // nonzero sum ends at 125 or more, but 125 itself still fails the strict
                    // globalPeak > 125 test below.
                    if(_localPeak < 125)
                    {
                        _localPeak = 125;
                    }
                }
            }

            if(_globalPeakWin == TIME2SEC)
            {
                // A window's peak is adopted only if it exceeds half the current global peak. For
                // example, a global peak of 400 accepts a local peak of 201 or more, and the
                // threshold then becomes 40% of it (201 gives 80).
                if(_localPeak > (_globalPeak >> 1))
                {
                    _globalPeak = _localPeak;
                    _threshold = (int)(_globalPeak * 0.4);
                }
                _localPeak = 0;
                _globalPeakWin = 0;
            }

            // After more than 300 steps with no beat, the ring is cleared and the global peak is
            // halved. If the halved value is below 100 it is zeroed, which blocks detection until
            // a window adopts a new peak. All interval counters then restart.
            if(_beatInterval > TIME3SEC)
            {
                if(!_learnFlag)
                {
                    for(i = 0; i < _prevHR.Length; i++)
                    {
                        _prevHR[i] = 0;
                    }
                    _prevHRptr = 0;
                    _learnFlag = true;
                    _globalPeak >>= 1;
                    if(_globalPeak < 100)
                    {
                        _globalPeak = 0;
                    }
                }
                _beatInterval = 0;
                _peakInterval = 0;
                _peakSequence = 0;
            }

            // A peak starts when the sum reaches the threshold, and peakInterval then counts how
            // long it stays there. The beat is scored on the first step below the threshold.
            if((_globalPeak > 125) && (_xpHRasv >= _threshold))
            {
                if(_peakSequence == 0)
                {
                    _peakInterval = 0;
                    _peakSequence = 1;
                }
            }
            else if(_peakSequence == 1)
            {
                // A peak wider than 20 steps is dropped. A peak ending less than 20 steps after
                // the last scored beat is also dropped, but beatInterval keeps running, so the
                // next peak is measured from the earlier beat.
                if(_peakInterval <= BPM300)
                {
                    if(_beatInterval >= BPM300)
                    {
                        // 6000 divided by the interval gives 300 at the shortest accepted interval
                        // of 20. The switch then rounds selected intervals: 21 gives 285 and is
                        // set to 280, and 29 gives 206 and is set to 210.
                        _HRvalue = 6000 / _beatInterval;
                        switch(_beatInterval)
                        {
                            case 21:
                                _HRvalue = 280;
                                break;
                            case 22:
                                _HRvalue = 270;
                                break;
                            case 27:
                                _HRvalue = 220;
                                break;
                            case 28:
                                _HRvalue = 210;
                                break;
                            case 29:
                                _HRvalue = 210;
                                break;
                            default:
                                // In the default branch, intervals 37 and 38 (162 and 157) snap to
                                // 160, intervals 201 to 206 (29) become 30, and interval 101 (59)
                                // becomes 60.
                                if(_HRvalue >= 157 && _HRvalue <= 162)
                                {
                                    _HRvalue = 160;
                                }
                                if(_HRvalue == 29)
                                {
                                    _HRvalue = 30;
                                }
                                if(_HRvalue == 59)
                                {
                                    _HRvalue = 60;
                                }
                                break;
                        }
                        _QRSDetected = true;
                        if(!_learnFlag)
                        {
                            // The newest rate goes into slot i, and j, k and l are the slots i-1,
                            // i-2 and i-3 modulo 4. If the newest rate matches the two older beats
                            // but not the one just before it, that beat is overwritten as an
                            // outlier. For example, with i = 3 the ring 70,70,90,70 becomes
                            // 70,70,70,70.
                            _prevHR[_prevHRptr] = _HRvalue;
                            i = _prevHRptr;
                            j = (i + HR_BEAT) & 3;
                            k = (i + HR_BEAT - 1) & 3;
                            l = (i + HR_BEAT - 2) & 3;

                            if((_prevHR[i] != _prevHR[j]) && (_prevHR[i] == _prevHR[k]) && (_prevHR[i] == _prevHR[l]))
                            {
                                _prevHR[j] = _prevHR[i];
                            }
                            _prevHRptr++;
                            _prevHRptr &= 3;
                        }
                        _peakSequence = 0;
                        _beatInterval = 0;
                    }
                    else
                    {
                        _peakSequence = 0;
                        _peakInterval = 0;
                    }
                }
                else
                {
                    _peakSequence = 0;
                    _peakInterval = 0;
                }
            }

            // Every 100 steps the ring is averaged. When the last two beats differ, the odd one is
            // left out: slot j if the newest matches k, otherwise the newest itself. Zero slots
            // add nothing and are not counted, so an empty ring gives 0. For example, with i = 3
            // the ring 80,70,90,70 gives (310 - 90) / 3 = 73.
            if(_timeCount >= 100)
            {
                _timeCount = 0;

                // The pointer marks the next slot to write, so the last slot written is the one
                // before it, wrapping from 0 to 3.
                i = _prevHRptr == 0 ? HR_BEAT : _prevHRptr - 1;
                j = (i + HR_BEAT) & 3;
                k = (i + HR_BEAT - 1) & 3;
                l = (i + HR_BEAT - 2) & 3;

                _HRvalue = 0;
                int cnt = 0;
                if(_prevHR[j] != _prevHR[i])
                {
                    if(_prevHR[i] == _prevHR[k])
                    {
                        for(int m = 0; m <= HR_BEAT; m++)
                        {
                            if(_prevHR[m] != 0)
                            {
                                ++cnt;
                            }
                            _HRvalue += _prevHR[m];
                        }
                        if(_prevHR[j] != 0)
                        {
                            _HRvalue -= _prevHR[j];
                            --cnt;
                        }
                        if(cnt > 0)
                        {
                            _HRvalue /= cnt;
                        }
                    }
                    else
                    {
                        for(int m = 0; m <= HR_BEAT; m++)
                        {
                            if(_prevHR[m] != 0)
                            {
                                ++cnt;
                            }
                            _HRvalue += _prevHR[m];
                        }
                        if(_prevHR[i] != 0)
                        {
                            _HRvalue -= _prevHR[i];
                            --cnt;
                        }
                        if(cnt > 0)
                        {
                            _HRvalue /= cnt;
                        }
                    }
                }
                else
                {
                    for(int m = 0; m <= HR_BEAT; m++)
                    {
                        if(_prevHR[m] != 0)
                        {
                            ++cnt;
                        }
                        _HRvalue += _prevHR[m];
                    }
                    if(cnt > 0)
                    {
                        _HRvalue /= cnt;
                    }
                }
                HR = _HRvalue;
            }
        }
    }
}
