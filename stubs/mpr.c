/* Stand-in for Windows' mpr network connections (WNetAddConnection2A / WNetCancelConnection2A)
 * that SmbFileContainer calls: there is no SMB share here, so a local folder stands in for it and
 * "connecting" succeeds when that folder exists (ERROR_BAD_NET_NAME, 67, when it does not). */
#include <sys/stat.h>

typedef struct {
    unsigned scope, type, displayType, usage;
    char *localName, *remoteName, *comment, *provider;
} NETRESOURCE;

unsigned WNetAddConnection2A(NETRESOURCE *resource, const char *password, const char *user, unsigned flags)
{
    (void)password; (void)user; (void)flags;
    struct stat st;
    return resource && resource->remoteName && stat(resource->remoteName, &st) == 0 && S_ISDIR(st.st_mode) ? 0 : 67;
}

unsigned WNetCancelConnection2A(const char *name, unsigned flags, int force)
{
    (void)name; (void)flags; (void)force;
    return 0;
}
