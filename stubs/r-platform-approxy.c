/*
 * Stand-in for r-platform-approxy.dll, the vendor's native Windows platform library, which can't be had here.
 * The engine needs no work at start; the user agent is this machine's host name.
 */
#include <string.h>
#include <unistd.h>

void fn_InitEngine(void)
{
}

void fnGetUserAgent(char *szUserAgent, int *nUserAgent)
{
    char host[256] = "";
    gethostname(host, sizeof host - 1);
    host[31] = '\0';
    strcpy(szUserAgent, host);
    *nUserAgent = (int)strlen(szUserAgent);
}
