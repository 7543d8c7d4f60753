/* Stand-in for the Windows kernel32 functions the program calls through P/Invoke, for Mono on
 * Linux (mapped by the assemblies' .dll.config). Only RtlZeroMemory (SecureSQLite3Interface
 * .ZeroMemory) is needed. */
#include <string.h>

void RtlZeroMemory(void *dest, int size)
{
    if (dest != 0 && size > 0)
        memset(dest, 0, (size_t)size);
}
