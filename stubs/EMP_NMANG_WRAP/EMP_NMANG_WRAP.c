/*
 * Stand-in for the native projector search library EMP_NMANG_WRAP.dll that
 * 001_ContentsManagementApp/src/Model/CEconSearchMgr.cs calls (built as libEMP_NMANG_WRAP.so for Mono).
 * Only the functions CEconSearchMgr calls; layouts as it declares them; strings are UTF-16.
 * A search runs on its own thread and asks each address with GET /standin/info (a request of the
 * projector stand-in, stubs/Projector) for name, panel size and signage flags, reports each projector
 * that answers (command 1) and then, always, the end of the search (command 0, result 0).
 * Addresses: the one added for a search by address ("host" or "host:port"); for the automatic search
 * the list in EMP_NMANG_SEARCH_ADDRESSES ("host[:port],..."), this machine (127.0.0.1) when unset.
 * A host without a port takes the port the list names for that host, else 80. A projector is reported
 * as "host:port" ("host" for port 80), which is the address the program then connects to.
 */
#include <errno.h>
#include <fcntl.h>
#include <netdb.h>
#include <poll.h>
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/file.h>
#include <sys/socket.h>
#include <time.h>
#include <unistd.h>

#define ENGINE_ERROR_SUCCESS 0
#define ENGINE_ERROR_PARAMETER (-5)
#define ENGINE_ERROR_UNINITIALIZE (-9)
#define ENGINE_ERROR_ALREADY_RUN_SEARCHING (-207)
#define ENGINE_ERROR_CREATE_THREAD (-208)
#define CMD_SEARCH_CALLBACK_END 0
#define CMD_SEARCH_CALLBACK_PRJ_INFO 1
#define RUN_PRODUCT_NONE 0
#define RUN_PRODUCT_ECONWRAPPING 1
#define PROJ_STATUS_NOUSE 1
#define DEFAULT_PORT 80
#define MAX_ADDR 64
#define ADDR_LEN 256
#define HOST_LEN (ADDR_LEN - 16)

typedef struct {
    int32_t nProjectorID;
    uint16_t szPjName[1024];
    uint16_t szIPAddr[1024];
    uint8_t pucUniqInfo[6];
    int32_t isSignageSupported; /* BOOL */
    int32_t isSignageModeOn;    /* BOOL */
    int32_t nPrjPanelWidth;
    int32_t nPrjPanelHeight;
    int32_t nStatus;
} PROJECTOR_INFO;
_Static_assert(sizeof(PROJECTOR_INFO) == 4128, "PROJECTOR_INFO layout");

typedef struct {
    int32_t nCmd;
    void *Data;
} CALLBACK_DLL_INFO;

typedef int (*PFUNC_CALLBACK_DLL)(CALLBACK_DLL_INFO *);

typedef struct {
    int cancel;
    int count;
    char addr[MAX_ADDR][ADDR_LEN];
} SEARCH;

static pthread_mutex_t g_lock = PTHREAD_MUTEX_INITIALIZER;
static PFUNC_CALLBACK_DLL g_callback;
static int g_mutex_fd = -1;
static SEARCH *g_running;
static int g_target_count;
static char g_target[MAX_ADDR][ADDR_LEN];

/* UTF-16 address to ASCII; 0 when it is not ASCII or too long */
static int to_ascii(const uint16_t *s, char *out, size_t size)
{
    size_t i = 0;
    for (; s && s[i]; i++) {
        if (s[i] > 0x7e || i + 1 >= size) return 0;
        out[i] = (char)s[i];
    }
    out[i] = 0;
    return 1;
}

/* UTF-8 to UTF-16 (zero-terminated, cut to size) */
static void utf8_to_utf16(const char *s, uint16_t *out, size_t size)
{
    const unsigned char *p = (const unsigned char *)s;
    size_t n = 0;
    while (*p && n + 2 < size) {
        uint32_t c = *p++;
        int more = c >= 0xf0 ? 3 : c >= 0xe0 ? 2 : c >= 0xc0 ? 1 : 0;
        c &= more == 3 ? 0x07 : more == 2 ? 0x0f : more == 1 ? 0x1f : 0x7f;
        while (more-- > 0 && (*p & 0xc0) == 0x80) c = (c << 6) | (*p++ & 0x3f);
        if (c >= 0x10000) {
            c -= 0x10000;
            out[n++] = (uint16_t)(0xd800 + (c >> 10));
            out[n++] = (uint16_t)(0xdc00 + (c & 0x3ff));
        } else {
            out[n++] = (uint16_t)c;
        }
    }
    out[n] = 0;
}

static void split(const char *addr, char *host, size_t size, int *port)
{
    const char *colon = strrchr(addr, ':');
    size_t len = colon ? (size_t)(colon - addr) : strlen(addr);
    if (len >= size) len = size - 1;
    memcpy(host, addr, len);
    host[len] = 0;
    *port = colon ? atoi(colon + 1) : 0;
}

static const char *setting(void)
{
    const char *list = getenv("EMP_NMANG_SEARCH_ADDRESSES");
    return list && *list ? list : "127.0.0.1";
}

/* The next entry of the setting's comma list into entry; 0 at its end */
static int next_entry(const char **p, char *entry)
{
    size_t len = strcspn(*p, ",");
    if (!**p) return 0;
    snprintf(entry, ADDR_LEN, "%.*s", (int)len, *p);
    *p += len + ((*p)[len] == ',');
    return 1;
}

/* Adds addr to the search as host:port, taking a missing port from the setting's entries for that host. */
static void add_address(SEARCH *s, const char *addr)
{
    char host[HOST_LEN], entry[ADDR_LEN], ehost[HOST_LEN];
    int port, eport, added = 0;
    split(addr, host, sizeof host, &port);
    if (port == 0) {
        const char *p = setting();
        while (next_entry(&p, entry)) {
            split(entry, ehost, sizeof ehost, &eport);
            if (eport != 0 && strcmp(ehost, host) == 0 && s->count < MAX_ADDR) {
                snprintf(s->addr[s->count++], ADDR_LEN, "%s:%d", host, eport);
                added = 1;
            }
        }
        port = DEFAULT_PORT;
    }
    if (!added && s->count < MAX_ADDR) snprintf(s->addr[s->count++], ADDR_LEN, "%s:%d", host, port);
}

static int remaining_ms(const struct timespec *end)
{
    struct timespec now;
    clock_gettime(CLOCK_MONOTONIC, &now);
    long ms = (end->tv_sec - now.tv_sec) * 1000 + (end->tv_nsec - now.tv_nsec) / 1000000;
    return ms > 0 ? (int)ms : 0;
}

/* GET /standin/info from host:port; fills info (name, panel, signage flags). 1 when it answered. */
static int ask_projector(const char *host, int port, PROJECTOR_INFO *info)
{
    struct addrinfo hints = {0}, *res = NULL;
    char service[16], request[512], reply[8192];
    struct timespec end;
    size_t got = 0;
    int fd, ok = 0;
    hints.ai_family = AF_INET;
    hints.ai_socktype = SOCK_STREAM;
    snprintf(service, sizeof service, "%d", port);
    if (getaddrinfo(host, service, &hints, &res) != 0) return 0;
    fd = socket(AF_INET, SOCK_STREAM, 0);
    clock_gettime(CLOCK_MONOTONIC, &end);
    end.tv_sec += 3;
    if (fd >= 0) {
        struct pollfd pfd = {fd, POLLOUT, 0};
        int err = 0;
        socklen_t len = sizeof err;
        fcntl(fd, F_SETFL, O_NONBLOCK);
        if ((connect(fd, res->ai_addr, res->ai_addrlen) == 0 || errno == EINPROGRESS)
            && poll(&pfd, 1, 1000) == 1 && getsockopt(fd, SOL_SOCKET, SO_ERROR, &err, &len) == 0 && err == 0) {
            int n = snprintf(request, sizeof request, "GET /standin/info HTTP/1.0\r\nHost: %s:%d\r\n\r\n", host, port);
            if (send(fd, request, (size_t)n, MSG_NOSIGNAL) == n) {
                pfd.events = POLLIN;
                while (got + 1 < sizeof reply && poll(&pfd, 1, remaining_ms(&end)) == 1) {
                    ssize_t r = recv(fd, reply + got, sizeof reply - 1 - got, 0);
                    if (r <= 0) break;
                    got += (size_t)r;
                }
                reply[got] = 0;
                ok = strncmp(reply, "HTTP/1.", 7) == 0 && strncmp(reply + 8, " 200", 4) == 0;
            }
        }
        close(fd);
    }
    if (ok) {
        char *body = strstr(reply, "\r\n\r\n"), *line, *save = NULL;
        ok = body != NULL;
        for (line = body ? strtok_r(body + 4, "\r\n", &save) : NULL; line; line = strtok_r(NULL, "\r\n", &save)) {
            if (strncmp(line, "name=", 5) == 0) utf8_to_utf16(line + 5, info->szPjName, 1024);
            else if (strncmp(line, "width=", 6) == 0) info->nPrjPanelWidth = atoi(line + 6);
            else if (strncmp(line, "height=", 7) == 0) info->nPrjPanelHeight = atoi(line + 7);
            else if (strncmp(line, "signageSupported=", 17) == 0) info->isSignageSupported = atoi(line + 17) != 0;
            else if (strncmp(line, "signageMode=", 12) == 0) info->isSignageModeOn = atoi(line + 12) != 0;
        }
    }
    freeaddrinfo(res);
    return ok;
}

static int call(int cmd, void *data)
{
    PFUNC_CALLBACK_DLL cb;
    CALLBACK_DLL_INFO info = {cmd, data};
    pthread_mutex_lock(&g_lock);
    cb = g_callback;
    pthread_mutex_unlock(&g_lock);
    return cb ? cb(&info) : -1;
}

static void *search_thread(void *arg)
{
    SEARCH *s = arg;
    for (int i = 0; i < s->count && !__atomic_load_n(&s->cancel, __ATOMIC_SEQ_CST); i++) {
        char host[HOST_LEN], reported[ADDR_LEN];
        int port;
        PROJECTOR_INFO *info = calloc(1, sizeof *info);
        split(s->addr[i], host, sizeof host, &port);
        if (info && ask_projector(host, port, info)) {
            if (port == DEFAULT_PORT) snprintf(reported, sizeof reported, "%s", host);
            else snprintf(reported, sizeof reported, "%s:%d", host, port);
            utf8_to_utf16(reported, info->szIPAddr, 1024);
            info->nStatus = PROJ_STATUS_NOUSE;
            if (!__atomic_load_n(&s->cancel, __ATOMIC_SEQ_CST)) call(CMD_SEARCH_CALLBACK_PRJ_INFO, info);
        }
        free(info);
    }
    pthread_mutex_lock(&g_lock);
    if (g_running == s) g_running = NULL;
    pthread_mutex_unlock(&g_lock);
    free(s);
    call(CMD_SEARCH_CALLBACK_END, (void *)(intptr_t)ENGINE_ERROR_SUCCESS);
    return NULL;
}

/* One user of the search at a time on this machine: a lock file held while the mutex is open. */
int NMW_CreateMutex(void)
{
    char path[512];
    const char *dir = getenv("TMPDIR");
    if (g_mutex_fd >= 0) return RUN_PRODUCT_ECONWRAPPING;
    snprintf(path, sizeof path, "%s/EMP_NMANG_WRAP.lock", dir && *dir ? dir : "/tmp");
    g_mutex_fd = open(path, O_RDWR | O_CREAT | O_CLOEXEC, 0666);
    if (g_mutex_fd >= 0 && flock(g_mutex_fd, LOCK_EX | LOCK_NB) != 0) {
        close(g_mutex_fd);
        g_mutex_fd = -1;
        return RUN_PRODUCT_ECONWRAPPING;
    }
    return RUN_PRODUCT_NONE;
}

void NMW_CloseMutex(void)
{
    if (g_mutex_fd >= 0) close(g_mutex_fd);
    g_mutex_fd = -1;
}

int NMW_Initialize(PFUNC_CALLBACK_DLL callback)
{
    if (!callback) return ENGINE_ERROR_PARAMETER;
    pthread_mutex_lock(&g_lock);
    g_callback = callback;
    pthread_mutex_unlock(&g_lock);
    return ENGINE_ERROR_SUCCESS;
}

/* A search still running is told to stop; it calls back no more. */
void NMW_UnInitialize(void)
{
    pthread_mutex_lock(&g_lock);
    g_callback = NULL;
    if (g_running) __atomic_store_n(&g_running->cancel, 1, __ATOMIC_SEQ_CST);
    g_running = NULL;
    pthread_mutex_unlock(&g_lock);
}

int NMW_AddSearchProjector(const uint16_t *szName, const uint16_t *szIPAddr)
{
    char addr[ADDR_LEN];
    int ret = ENGINE_ERROR_PARAMETER;
    (void)szName;
    if (!to_ascii(szIPAddr, addr, sizeof addr) || addr[0] == 0) return ret;
    pthread_mutex_lock(&g_lock);
    if (g_target_count < MAX_ADDR) {
        snprintf(g_target[g_target_count++], ADDR_LEN, "%s", addr);
        ret = ENGINE_ERROR_SUCCESS;
    }
    pthread_mutex_unlock(&g_lock);
    return ret;
}

/* The program always deletes all the addresses (bAll) */
int NMW_DeleteSearchProjector(int32_t bAll, const uint16_t *strName, const uint16_t *strIPAddr)
{
    (void)bAll;
    (void)strName;
    (void)strIPAddr;
    pthread_mutex_lock(&g_lock);
    g_target_count = 0;
    pthread_mutex_unlock(&g_lock);
    return ENGINE_ERROR_SUCCESS;
}

/* Found projectors are reported, not kept, so there is nothing to delete */
int NMW_DeleteProjectorInfo(int nProjectorID)
{
    (void)nProjectorID;
    return ENGINE_ERROR_SUCCESS;
}

int NMW_StartSearchProjector(int32_t bUpdate)
{
    pthread_t thread;
    pthread_attr_t attr;
    SEARCH *s;
    int ret = ENGINE_ERROR_SUCCESS;
    (void)bUpdate;
    pthread_mutex_lock(&g_lock);
    if (!g_callback) ret = ENGINE_ERROR_UNINITIALIZE;
    else if (g_running) ret = ENGINE_ERROR_ALREADY_RUN_SEARCHING;
    else if (!(s = calloc(1, sizeof *s))) ret = ENGINE_ERROR_CREATE_THREAD;
    if (ret != ENGINE_ERROR_SUCCESS) {
        pthread_mutex_unlock(&g_lock);
        return ret;
    }
    if (g_target_count > 0) {
        for (int i = 0; i < g_target_count; i++) add_address(s, g_target[i]);
    } else {
        char entry[ADDR_LEN];
        const char *p = setting();
        while (next_entry(&p, entry)) {
            if (entry[0]) add_address(s, entry);
        }
    }
    pthread_attr_init(&attr);
    pthread_attr_setdetachstate(&attr, PTHREAD_CREATE_DETACHED);
    if (pthread_create(&thread, &attr, search_thread, s) != 0) {
        free(s);
        ret = ENGINE_ERROR_CREATE_THREAD;
    } else {
        g_running = s;
    }
    pthread_attr_destroy(&attr);
    pthread_mutex_unlock(&g_lock);
    return ret;
}

/* The search stops after the address it is asking; its end is still reported. */
int NMW_EndSearchProjector(void)
{
    pthread_mutex_lock(&g_lock);
    if (g_running) __atomic_store_n(&g_running->cancel, 1, __ATOMIC_SEQ_CST);
    pthread_mutex_unlock(&g_lock);
    return ENGINE_ERROR_SUCCESS;
}
