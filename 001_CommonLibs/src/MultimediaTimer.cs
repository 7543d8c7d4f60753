/*
 * Runs a periodic winmm timer and raises Elapsed on each tick: Start asks timeSetEvent for a
 * periodic event with 1 ms resolution and keeps the returned id, Stop kills that id and clears it,
 * and the stored callback delegate forwards each tick to Elapsed.
 */
using System.Runtime.InteropServices;

namespace CommonLibs
{
    internal static class NativeMethods
    {
        [DllImport("winmm.dll", EntryPoint = "timeSetEvent", SetLastError = true)]
        internal static extern uint TimeSetEvent(
            uint msDelay,
            uint msResolution,
            MultimediaTimerCallback callback,
            ref uint userCtx,
            uint eventType);

        [DllImport("winmm.dll", EntryPoint = "timeKillEvent", SetLastError = true)]
        internal static extern void TimeKillEvent(uint uTimerId);
    }

    internal delegate void MultimediaTimerCallback(
        uint id,
        uint msg,
        ref uint userCtx,
        uint rsv1,
        uint rsv2);

    /// <summary>
    /// A periodic timer on winmm's multimedia timer: Elapsed is raised every Interval
    /// milliseconds on the timer's own thread.
    /// </summary>
    public class MultimediaTimer
    {
        private const uint TIME_PERIODIC = 1;

        // Kept referenced while the timer runs, so the collector does not free the callback.
        private readonly MultimediaTimerCallback _callback;
        private uint _timerId;
        private uint _userCtx;

        public event System.EventHandler Elapsed;

        public uint Interval { get; set; }

        public MultimediaTimer(uint interval)
        {
            Interval = interval;
            _callback = (uint id, uint msg, ref uint userCtx, uint rsv1, uint rsv2) => Elapsed?.Invoke(this, System.EventArgs.Empty);
        }

        public void Start()
        {
            if (_timerId == 0)
            {
                // Interval is read only here, so changing it takes effect after Stop and Start; if
                // timeSetEvent fails it returns 0, leaving _timerId at 0 so a later Start tries
                // again.
                _timerId = NativeMethods.TimeSetEvent(Interval, 1, _callback, ref _userCtx, TIME_PERIODIC);
            }
        }

        public void Stop()
        {
            if (_timerId != 0)
            {
                NativeMethods.TimeKillEvent(_timerId);
                // Clearing the id makes a second Stop do nothing and lets Start create a new
                // timer.
                _timerId = 0;
            }
        }
    }
}
