/*
 * Stand-in for the native RPC client library NativeRpcClient and the RPC service host behind
 * it, both Windows-only. The host runs in this library: it serves the six endpoint names that
 * RpcClient declares, issues binding and context handles, and answers every command with its
 * stand-in service, which echoes the message back as the result payload.
 * Strings cross as UTF-16 (16-bit units); calls are cdecl.
 */
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

typedef uint16_t wchar16;
typedef void (*CommandCallback)(const wchar16 *data);

#define SERVICE_HOST_VERSION "6.1.0.0"
#define RPC_S_SERVER_UNAVAILABLE 1722
#define ERROR_INVALID_HANDLE 6
#define SERVICE_HOST_NULL_PARAM 0x60000001
#define CLIENT_LOAD_LIBRARY_FAILED ((int)0xA0000006u)

static const char *const endpoints[] = {
    "HPSysInfoRpcEndpoint", "HPAppHelperRpcEndpoint", "HPNetworkRpcEndpoint",
    "HPOmenRpcEndpoint", "HPDiagnosticsRpcEndpoint", "HPAnalyticsRpcEndpoint"
};

/* One open connection; its address is the context handle, its binding field the binding. */
typedef struct Session {
    struct Session *next;
    int binding;
    unsigned int generation;
} Session;

static pthread_mutex_t host_lock = PTHREAD_MUTEX_INITIALIZER;
/* Every context not yet closed. Those issued before the last restart stay here, stale, so that
   no new context can reuse their address while a client still holds it. */
static Session *sessions;
static unsigned int generation; /* counts the host's restarts */

static size_t wlen(const wchar16 *s)
{
    size_t n = 0;
    while (s && s[n]) n++;
    return n;
}

/* UTF-16 to UTF-8; the caller frees the result. */
static char *narrow(const wchar16 *s)
{
    size_t n = wlen(s), o = 0;
    char *out = malloc(n * 3 + 1);
    for (size_t i = 0; i < n; i++) {
        uint32_t c = s[i];
        if (c >= 0xD800 && c < 0xDC00 && i + 1 < n && s[i + 1] >= 0xDC00 && s[i + 1] < 0xE000)
            c = 0x10000 + ((c - 0xD800) << 10) + (s[++i] - 0xDC00);
        if (c < 0x80) out[o++] = (char)c;
        else if (c < 0x800) { out[o++] = 0xC0 | c >> 6; out[o++] = 0x80 | (c & 0x3F); }
        else if (c < 0x10000) { out[o++] = 0xE0 | c >> 12; out[o++] = 0x80 | (c >> 6 & 0x3F); out[o++] = 0x80 | (c & 0x3F); }
        else { out[o++] = 0xF0 | c >> 18; out[o++] = 0x80 | (c >> 12 & 0x3F); out[o++] = 0x80 | (c >> 6 & 0x3F); out[o++] = 0x80 | (c & 0x3F); }
    }
    out[o] = 0;
    return out;
}

/* UTF-8 to a malloc'ed UTF-16 string, freed by RpcUserFreeMem. */
static wchar16 *widen(const char *s)
{
    size_t n = strlen(s), o = 0;
    wchar16 *out = malloc((n + 1) * sizeof(wchar16));
    for (size_t i = 0; i < n;) {
        unsigned char b = s[i];
        uint32_t c;
        int extra = b >= 0xF0 ? 3 : b >= 0xE0 ? 2 : b >= 0xC0 ? 1 : 0;
        c = extra ? b & (0x3F >> extra) : b;
        for (i++; extra-- > 0 && i < n; i++) c = c << 6 | (s[i] & 0x3F);
        if (c >= 0x10000) {
            c -= 0x10000;
            out[o++] = 0xD800 | c >> 10;
            out[o++] = 0xDC00 | (c & 0x3FF);
        } else {
            out[o++] = c;
        }
    }
    out[o] = 0;
    return out;
}

/* Returns s for a JSON string body, escaping quotes, backslashes and control characters. */
static char *json_escape(const char *s)
{
    char *out = malloc(strlen(s) * 6 + 1), *p = out;
    for (; *s; s++) {
        unsigned char c = *s;
        if (c == '"' || c == '\\') { *p++ = '\\'; *p++ = c; }
        else if (c < 0x20) p += sprintf(p, "\\u%04x", c);
        else *p++ = c;
    }
    *p = 0;
    return out;
}

static int is_live(const void *context)
{
    for (Session *s = sessions; s; s = s->next)
        if (s == context) return s->generation == generation;
    return 0;
}

/* The stand-in service behind both command paths: reports progress once, then echoes the message
   as the result payload, or reports the host's null-parameter error for an empty message. */
static int run_service(const wchar16 *serviceProvider, unsigned int command, const wchar16 *message,
                       CommandCallback cb, void **result)
{
    char *text, *reply;
    int status = 0;

    if (cb) {
        char progress[96];
        snprintf(progress, sizeof progress, "<progress command=\"%u\" percent=\"100\"/>", command);
        wchar16 *w = widen(progress);
        cb(w);
        free(w);
    }

    if (wlen(message) == 0) {
        char *provider = narrow(serviceProvider), *escaped = json_escape(provider);
        const char *why = "The command message is empty";
        reply = malloc(strlen(escaped) + strlen(why) + 128);
        sprintf(reply, "{\"result\":{\"internalErrorCode\":1,\"internalErrorLocation\":\"%s\","
                       "\"internalErrorDescription\":\"%s\"}}", escaped, why);
        free(provider);
        free(escaped);
        status = SERVICE_HOST_NULL_PARAM;
    } else {
        text = narrow(message);
        reply = malloc(strlen(text) + 16);
        sprintf(reply, "{\"result\":%s}", text);
        free(text);
    }

    *result = widen(reply);
    free(reply);
    return status;
}

int OpenRpcConnection(const wchar16 *endpoint, const wchar16 *clientId, int serverInfoSize,
                      wchar16 *serverInfo, void **handleBinding, void **contextHandle)
{
    char *name = narrow(endpoint);
    int served = 0;
    (void)clientId;

    for (size_t i = 0; i < sizeof endpoints / sizeof *endpoints; i++)
        if (strcmp(name, endpoints[i]) == 0) served = 1;
    free(name);
    if (!served) return RPC_S_SERVER_UNAVAILABLE;

    Session *s = calloc(1, sizeof *s);
    pthread_mutex_lock(&host_lock);
    s->generation = generation;
    s->next = sessions;
    sessions = s;
    pthread_mutex_unlock(&host_lock);
    *handleBinding = &s->binding;
    *contextHandle = s;

    if (serverInfo && serverInfoSize > 0) {
        wchar16 *info = widen("{\"Version\":\"" SERVICE_HOST_VERSION "\"}");
        size_t n = wlen(info);
        if (n > (size_t)serverInfoSize - 1) n = serverInfoSize - 1;
        memcpy(serverInfo, info, n * sizeof(wchar16));
        serverInfo[n] = 0;
        free(info);
    }
    return 0;
}

int CloseRpcConnection(void **handleBinding, void **contextHandle)
{
    pthread_mutex_lock(&host_lock);
    for (Session **p = &sessions; *p; p = &(*p)->next) {
        if (*p == *contextHandle) {
            Session *s = *p;
            *p = s->next;
            free(s);
            break;
        }
    }
    pthread_mutex_unlock(&host_lock);
    *handleBinding = NULL;
    *contextHandle = NULL;
    return 0;
}

int RpcExecuteCommand(void *contextHandle, const wchar16 *serviceProvider, unsigned int command,
                      const wchar16 *message, CommandCallback cb, void **result)
{
    pthread_mutex_lock(&host_lock);
    int live = is_live(contextHandle);
    pthread_mutex_unlock(&host_lock);
    if (!live) {
        *result = NULL;
        return ERROR_INVALID_HANDLE;
    }
    return run_service(serviceProvider, command, message, cb, result);
}

int ExecuteCommand(void *contextHandle, const wchar16 *serviceProvider, unsigned int command,
                   const wchar16 *message, CommandCallback cb, void **result)
{
    char *path = narrow(serviceProvider);
    FILE *library;
    (void)contextHandle;

    for (char *p = path; *p; p++)
        if (*p == '\\') *p = '/';
    library = fopen(path, "rb");
    free(path);
    if (!library) return CLIENT_LOAD_LIBRARY_FAILED;
    fclose(library);
    return run_service(serviceProvider, command, message, cb, result);
}

void RpcUserFreeMem(void *ptr)
{
    free(ptr);
}

/* Restarts the stand-in host: every context issued before becomes stale. Called by tests. */
void RestartServiceHost(void)
{
    pthread_mutex_lock(&host_lock);
    generation++;
    pthread_mutex_unlock(&host_lock);
}
