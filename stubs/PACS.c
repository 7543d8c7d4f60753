/* Stand-in for PACS.dll, another maker's DICOM sender that FileExporter calls: RunDcmStore sends
 * one file with a C-STORE through Debian's dcmtk storescu, proposing the file's transfer syntax,
 * and returns 0 when it was stored.
 * tPACSServerInfo follows FileExporter's initializer (sequential layout, strings as char *). */
#include <stdio.h>
#include <string.h>
#include <unistd.h>
#include <sys/wait.h>

typedef struct {
    char *peerIP;
    int peerPort;
    char *peerAE;
    int ownPort;
    char *ownAE;
} tPACSServerInfo;

/* storescu's option that proposes the file's transfer syntax (read from its meta header, group
 * 0002 in explicit VR little endian); uncompressed files need none. */
static const char *propose(const char *source)
{
    static const char *options[][2] = {
        { "1.2.840.10008.1.2.4.50", "-xy" }, { "1.2.840.10008.1.2.4.51", "-xx" }, { "1.2.840.10008.1.2.4.70", "-xs" },
        { "1.2.840.10008.1.2.4.90", "-xv" }, { "1.2.840.10008.1.2.4.91", "-xw" }, { "1.2.840.10008.1.2.4.80", "-xt" },
        { "1.2.840.10008.1.2.4.81", "-xu" }, { "1.2.840.10008.1.2.5", "-xr" }, { "1.2.840.10008.1.2.1.99", "-xd" },
    };
    unsigned char b[2048];
    FILE *f = fopen(source, "rb");
    size_t n = f ? fread(b, 1, sizeof b, f) : 0;
    if (f) fclose(f);
    for (size_t i = 132; i + 8 <= n && b[i] == 2 && b[i + 1] == 0; ) {
        int wide = memcmp(b + i + 4, "OB", 2) == 0 || memcmp(b + i + 4, "UN", 2) == 0;
        size_t at = i + (wide ? 12 : 8);
        size_t length = wide ? (size_t)(b[i + 8] | b[i + 9] << 8 | b[i + 10] << 16 | (unsigned)b[i + 11] << 24) : (size_t)(b[i + 6] | b[i + 7] << 8);
        if (at + length > n) break;
        if (b[i + 2] == 0x10 && b[i + 3] == 0) {
            while (length > 0 && (b[at + length - 1] == 0 || b[at + length - 1] == ' ')) length--;
            for (size_t k = 0; k < sizeof options / sizeof options[0]; k++)
                if (strlen(options[k][0]) == length && memcmp(options[k][0], b + at, length) == 0) return options[k][1];
            break;
        }
        i = at + length;
    }
    return "-x=";
}

int RunDcmStore(const char *rcsid, tPACSServerInfo *server, const char *source)
{
    (void)rcsid;
    char port[16];
    snprintf(port, sizeof port, "%d", server->peerPort);
    const char *syntax = propose(source);
    pid_t pid = fork();
    if (pid == 0) {
        execlp("storescu", "storescu", "-q", syntax, "-aet", server->ownAE, "-aec", server->peerAE, server->peerIP, port, source, (char *)NULL);
        _exit(127);
    }
    int status = 0;
    if (pid < 0 || waitpid(pid, &status, 0) < 0) return -1;
    return WIFEXITED(status) ? WEXITSTATUS(status) : -1;
}
