using System.Runtime.InteropServices;

namespace CommonLibs
{
    // 1) P/Invoke 선언
    internal static class NativeMethods
    {
        /// <summary>
        /// The delegate passed as callback must stay referenced until TimeKillEvent, or the garbage
        /// collector may free it while winmm still calls it.
        /// </summary>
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

    // 2) 콜백 시그니처
    internal delegate void MultimediaTimerCallback(
        uint id,
        uint msg,
        ref uint userCtx,
        uint rsv1,
        uint rsv2);
}
