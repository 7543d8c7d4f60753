/* Stand-in for PACS.dll, another maker's DICOM sender that FileExporter calls: RunDcmStore sends
 * one file with a C-STORE through Debian's dcmtk storescu and returns 0 when it was stored.
 * tPACSServerInfo follows FileExporter's initializer (sequential layout, strings as char *). */
#include <stdio.h>
#include <unistd.h>
#include <sys/wait.h>

typedef struct {
    char *peerIP;
    int peerPort;
    char *peerAE;
    int ownPort;
    char *ownAE;
} tPACSServerInfo;

int RunDcmStore(const char *rcsid, tPACSServerInfo *server, const char *source)
{
    (void)rcsid;
    char port[16];
    snprintf(port, sizeof port, "%d", server->peerPort);
    pid_t pid = fork();
    if (pid == 0) {
        execlp("storescu", "storescu", "-q", "-aet", server->ownAE, "-aec", server->peerAE, server->peerIP, port, source, (char *)NULL);
        _exit(127);
    }
    int status = 0;
    if (pid < 0 || waitpid(pid, &status, 0) < 0) return -1;
    return WIFEXITED(status) ? WEXITSTATUS(status) : -1;
}
