// Stand-in for the native Shuma ECG interpretation routine (Shuma_main) that ShumaCLR.Process
// wraps. The routine is another maker's code that can't be had; this plain stand-in only lets
// Process run: it checks the buffers, clears the 3822-byte output (no statements) and reports
// success.
namespace ShumaCLRLib
{
    internal static class Module1
    {
        internal const int OutputSize = 3822;

        internal static unsafe int Shuma_main(void* input, void* output)
        {
            if (input == null || output == null)
            {
                return -1;
            }
            var dst = (byte*)output;
            for (var i = 0; i < OutputSize; i++)
            {
                dst[i] = 0;
            }
            return 0;
        }
    }
}
