/* Stand-in for the Win32 DLLs that activation.exe calls: winhttp.dll, kernel32.dll,
   Wtsapi32.dll and Advapi32.dll. Built as libwinhttp.so, with copies named libWtsapi32.so
   and libAdvapi32.so. Debian's Mono looks kernel32.dll up among the symbols already loaded:
   it finds them in libwinhttp.so, which the program loads before any kernel32 call. */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <unistd.h>

typedef int BOOL;
typedef uint16_t WCHAR;

typedef struct {
    BOOL fAutoDetect;
    WCHAR *lpszAutoConfigUrl;
    WCHAR *lpszProxy;
    WCHAR *lpszProxyBypass;
} WINHTTP_CURRENT_USER_IE_PROXY_CONFIG;

static WCHAR *wide(const char *text)
{
    size_t length = strlen(text);
    WCHAR *result = calloc(length + 1, sizeof(WCHAR));
    for (size_t i = 0; i < length; i++)
        result[i] = (unsigned char)text[i];
    return result;
}

/* The current user's proxy is the one http_proxy names. */
BOOL WinHttpGetIEProxyConfigForCurrentUser(WINHTTP_CURRENT_USER_IE_PROXY_CONFIG *config)
{
    const char *proxy = getenv("http_proxy");
    memset(config, 0, sizeof *config);
    if (proxy && *proxy)
        config->lpszProxy = wide(proxy);
    return 1;
}

/* No auto-proxy script is found on this network. */
BOOL WinHttpDetectAutoProxyConfigUrl(int flags, WCHAR **url)
{
    *url = NULL;
    return 0;
}

void *WinHttpOpen(const WCHAR *agent, int accessType, void *proxy, void *bypass, int flags)
{
    return calloc(1, 1);
}

/* No PAC script is run. */
BOOL WinHttpGetProxyForUrl(void *session, const WCHAR *url, void *options, void *proxyInfo)
{
    return 0;
}

BOOL WinHttpCloseHandle(void *handle)
{
    free(handle);
    return 1;
}

void *GlobalFree(void *memory)
{
    free(memory);
    return NULL;
}

BOOL ProcessIdToSessionId(uint32_t processId, uint32_t *sessionId)
{
    pid_t session = getsid((pid_t)processId);
    if (session < 0)
        return 0;
    *sessionId = (uint32_t)session;
    return 1;
}

/* A token holds the user id of the session's leader. */
BOOL WTSQueryUserToken(uint32_t sessionId, void **token)
{
    char path[32];
    struct stat status;
    snprintf(path, sizeof path, "/proc/%u", sessionId);
    if (stat(path, &status) != 0)
        return 0;
    uid_t *user = malloc(sizeof(uid_t));
    *user = status.st_uid;
    *token = user;
    return 1;
}

BOOL ImpersonateLoggedOnUser(void *token)
{
    return 1;
}

BOOL RevertToSelf(void)
{
    return 1;
}

BOOL CloseHandle(void *handle)
{
    free(handle);
    return 1;
}
