/*
 * Stand-in for the native CLR profiler that hosts ILRewriteProfilerHelper: the library its NativeMethods
 * call into (DllImport "ILRewriteProfiler", so libILRewriteProfiler.so here). The real profiler cannot be
 * had; this one keeps the transactions the helper asks for and writes every call as one line to a log.
 *
 * Build:  gcc -shared -fPIC -O2 -Wall -o libILRewriteProfiler.so profilerbridge.c -lpthread
 *
 * Environment:
 *   PROFILER_BRIDGE_METHODS   the method table: "id=type:name[:argpos];..." (getName, isCallOut,
 *                             getArgsPosForCustomLog). type is a common_config.AgentConstants number, 0 for
 *                             a plain method; argpos is the logged argument of a custom-log method (default 1).
 *   PROFILER_BRIDGE_LOG       the log file (appended); stderr when unset.
 *   PROFILER_BRIDGE_LOGLEVEL  what getLogLevel answers (default 0: errors only).
 *   PROFILER_BRIDGE_BE_SEGMENTS  what get_configBEName answers (default 0: backend name without the path).
 *
 * One transaction per thread: startFP_Bridge creates it and makes it the thread's, getTlsData_Bridge returns
 * it, setTlsData_Bridge moves one to another thread, endFP_Bridge marks it ended, freeTLSData frees it.
 * A pointer that is not a live transaction is logged as tx=0 and never dereferenced.
 */
#define _GNU_SOURCE
#include <pthread.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/syscall.h>
#include <unistd.h>

typedef struct tx {
    unsigned long long id;
    int ended;
    int status;
    unsigned callouts;
    struct tx *next;
} tx_t;

typedef struct {
    unsigned long long id;
    int type;
    int argpos;
    char *name;
} method_t;

static pthread_once_t once = PTHREAD_ONCE_INIT;
static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static FILE *logfile;
static method_t *methods;
static int nmethods;
static int loglevel;
static int besegments;
static tx_t *live_list;
static unsigned long long next_id = 1;
static __thread tx_t *current;
static __thread char answer[512];

static void init(void)
{
    const char *path = getenv("PROFILER_BRIDGE_LOG");
    logfile = path && *path ? fopen(path, "a") : NULL;
    if (!logfile)
        logfile = stderr;
    const char *v = getenv("PROFILER_BRIDGE_LOGLEVEL");
    loglevel = v ? atoi(v) : 0;
    v = getenv("PROFILER_BRIDGE_BE_SEGMENTS");
    besegments = v ? atoi(v) : 0;

    const char *table = getenv("PROFILER_BRIDGE_METHODS");
    if (!table)
        return;
    char *copy = strdup(table), *save = NULL;
    for (char *entry = strtok_r(copy, ";", &save); entry; entry = strtok_r(NULL, ";", &save)) {
        char *eq = strchr(entry, '='), *colon = eq ? strchr(eq, ':') : NULL;
        if (!colon)
            continue;
        method_t m = { strtoull(entry, NULL, 10), atoi(eq + 1), 1, NULL };
        char *name = colon + 1, *pos = strrchr(name, ':');
        if (pos) {
            *pos = 0;
            m.argpos = atoi(pos + 1);
        }
        m.name = strdup(name);
        methods = realloc(methods, sizeof(method_t) * (nmethods + 1));
        methods[nmethods++] = m;
    }
    free(copy);
}

static method_t *method_by_id(unsigned long long id)
{
    pthread_once(&once, init);
    for (int i = 0; i < nmethods; i++)
        if (methods[i].id == id)
            return &methods[i];
    return NULL;
}

static const char *method_name(unsigned long long id)
{
    method_t *m = method_by_id(id);
    return m ? m->name : "?";
}

/* The transaction p stands for, or NULL when p is not a live one. */
static tx_t *live(void *p)
{
    tx_t *t;
    pthread_mutex_lock(&lock);
    for (t = live_list; t && t != p; t = t->next)
        ;
    pthread_mutex_unlock(&lock);
    return t;
}

/* ---- the log: one line per call, "<call> tid=<os thread> tx=<id> key=value ..." ---- */

typedef struct {
    char *buf;
    size_t len;
    FILE *f;
} line_t;

static void line_begin(line_t *l, const char *call, tx_t *t)
{
    pthread_once(&once, init);
    l->f = open_memstream(&l->buf, &l->len);
    fprintf(l->f, "%s tid=%ld tx=%llu", call, (long)syscall(SYS_gettid), t ? t->id : 0ULL);
}

static void kv_int(line_t *l, const char *key, long long v)
{
    fprintf(l->f, " %s=%lld", key, v);
}

static void kv_str(line_t *l, const char *key, const char *v)
{
    fprintf(l->f, " %s=", key);
    if (!v) {
        fputs("(null)", l->f);
        return;
    }
    for (; *v; v++) {
        if (*v == '\n')
            fputs("\\n", l->f);
        else if (*v == '\r')
            fputs("\\r", l->f);
        else
            fputc(*v, l->f);
    }
}

static void word(line_t *l, const char *w)
{
    fprintf(l->f, " %s", w);
}

static void line_end(line_t *l)
{
    fputc('\n', l->f);
    fclose(l->f);
    pthread_mutex_lock(&lock);
    fwrite(l->buf, 1, l->len, logfile);
    fflush(logfile);
    pthread_mutex_unlock(&lock);
    free(l->buf);
}

static const char *entry_exit(int type)
{
    return type == 0 ? "ENTRY" : type == 1 ? "EXIT" : "TYPE?";
}

/* ---- settings ---- */

const char *getName(unsigned long long functionInfo)
{
    line_t l;
    const char *name;
    method_t *m = method_by_id(functionInfo);
    if (m) {
        name = m->name;
    } else {
        snprintf(answer, sizeof answer, "Unknown.Method%llu", functionInfo);
        name = answer;
    }
    line_begin(&l, "getName", NULL);
    kv_int(&l, "id", (long long)functionInfo);
    kv_str(&l, "name", name);
    line_end(&l);
    return name;
}

int isCallOut(unsigned long long functionInfo)
{
    line_t l;
    method_t *m = method_by_id(functionInfo);
    int type = m ? m->type : 0;
    line_begin(&l, "isCallOut", NULL);
    kv_int(&l, "id", (long long)functionInfo);
    kv_int(&l, "type", type);
    line_end(&l);
    return type;
}

int getArgsPosForCustomLog(const char *methodName)
{
    line_t l;
    int pos = 1;
    pthread_once(&once, init);
    for (int i = 0; i < nmethods; i++)
        if (methodName && strcmp(methods[i].name, methodName) == 0)
            pos = methods[i].argpos;
    line_begin(&l, "getArgsPosForCustomLog", current ? live(current) : NULL);
    kv_str(&l, "method", methodName);
    kv_int(&l, "pos", pos);
    line_end(&l);
    return pos;
}

static int flag(const char *call, int value)
{
    line_t l;
    line_begin(&l, call, NULL);
    kv_int(&l, "value", value);
    line_end(&l);
    return value;
}

int getLogLevel(void)
{
    pthread_once(&once, init);
    return flag("getLogLevel", loglevel);
}

int get_configBEName(void)
{
    pthread_once(&once, init);
    return flag("get_configBEName", besegments);
}

/* The stand-in captures everything the helper offers. */
int enableDBBackendName_Bidge(void) { return flag("enableDBBackendName_Bidge", 1); }
int enableStackTraceFromPH_Bridge(void) { return flag("enableStackTraceFromPH_Bridge", 1); }
int getHttpRespCaptureFlag(void) { return flag("getHttpRespCaptureFlag", 1); }

void Log(int level, const char *logStr, const char *file, int line, const char *funcName)
{
    line_t l;
    line_begin(&l, "Log", current ? live(current) : NULL);
    kv_int(&l, "level", level);
    kv_str(&l, "at", file);
    kv_int(&l, "line", line);
    kv_str(&l, "func", funcName);
    kv_str(&l, "msg", logStr);
    line_end(&l);
}

/* ---- transactions ---- */

static tx_t *start(void)
{
    tx_t *t = calloc(1, sizeof *t);
    pthread_mutex_lock(&lock);
    t->id = next_id++;
    t->next = live_list;
    live_list = t;
    pthread_mutex_unlock(&lock);
    current = t;
    return t;
}

static void start_line(line_t *l, const char *call, tx_t *t, const char *cookie, const char *url, const char *btName,
                       const char *queryString, const char *httpMethod, const char *host, int flags, long long startTime)
{
    line_begin(l, call, t);
    kv_str(l, "url", url);
    kv_str(l, "cookie", cookie);
    kv_str(l, "bt", btName);
    kv_str(l, "query", queryString);
    kv_str(l, "method", httpMethod);
    kv_str(l, "host", host);
    kv_int(l, "flags", flags);
    kv_int(l, "start", startTime);
}

void startFP_Bridge(const char *cookie, const char *url, const char *btName, const char *queryString, const char *httpMethod,
                    const char *host, int flags, long long startTime, const char *methodName, int *rfpFlag)
{
    line_t l;
    tx_t *t = start();
    if (rfpFlag)
        *rfpFlag = 0;
    start_line(&l, "startFP_Bridge", t, cookie, url, btName, queryString, httpMethod, host, flags, startTime);
    kv_str(&l, "fn", methodName);
    line_end(&l);
}

void startFP_BridgeCore(const char *cookie, const char *url, const char *btName, const char *queryString,
                        const char *httpMethod, const char *host, int flags, long long startTime)
{
    line_t l;
    tx_t *t = start();
    start_line(&l, "startFP_BridgeCore", t, cookie, url, btName, queryString, httpMethod, host, flags, startTime);
    line_end(&l);
}

void *getTlsData_Bridge(void)
{
    line_t l;
    if (current && !live(current))
        current = NULL;
    line_begin(&l, "getTlsData_Bridge", current);
    line_end(&l);
    return current;
}

void setTlsData_Bridge(void *tlsData)
{
    line_t l;
    current = live(tlsData);
    line_begin(&l, "setTlsData_Bridge", current);
    line_end(&l);
}

int getEndfpFlag(void *tlsData)
{
    line_t l;
    tx_t *t = live(tlsData);
    int ended = t ? t->ended : 0;
    line_begin(&l, "getEndfpFlag", t);
    kv_int(&l, "ended", ended);
    line_end(&l);
    return ended;
}

const char *endFP_Bridge(void *tlsData, unsigned long long functionInfo, int statusCode, long long time)
{
    line_t l;
    tx_t *t = live(tlsData);
    answer[0] = 0;
    if (t) {
        t->ended = 1;
        t->status = statusCode;
        snprintf(answer, sizeof answer, "%d-%llu", (int)getpid(), t->id);
    }
    line_begin(&l, "endFP_Bridge", t);
    kv_str(&l, "fn", method_name(functionInfo));
    kv_int(&l, "status", statusCode);
    kv_int(&l, "time", time);
    line_end(&l);
    return answer;
}

void freeTLSData(void *tlsData)
{
    line_t l;
    tx_t *t = NULL, **pp;
    pthread_mutex_lock(&lock);
    for (pp = &live_list; *pp; pp = &(*pp)->next)
        if (*pp == tlsData) {
            t = *pp;
            *pp = t->next;
            break;
        }
    pthread_mutex_unlock(&lock);
    line_begin(&l, "freeTLSData", t);
    if (t)
        kv_int(&l, "status", t->status);
    line_end(&l);
    if (current == tlsData)
        current = NULL;
    free(t);
}

/* ---- what a transaction records ---- */

static const char *span(tx_t *t)
{
    answer[0] = 0;
    if (t)
        snprintf(answer, sizeof answer, "%d-%llu-%u", (int)getpid(), t->id, t->callouts);
    return answer;
}

const char *SendToNDC_Bridge(void *tlsData, unsigned long long functionInfo, int type, const char *url, int statusCode,
                             long long methodWallTime, unsigned long long threadId, int isCallOutDone,
                             const char *requestNotificationPhase, const char *dbQueryParam, long long methodStartTime,
                             const char *backendName, int *inandout, int callout, int hashCode)
{
    line_t l;
    tx_t *t = live(tlsData);
    line_begin(&l, "SendToNDC_Bridge", t);
    word(&l, entry_exit(type));
    word(&l, method_name(functionInfo));
    kv_str(&l, "url", url);
    kv_int(&l, "status", statusCode);
    kv_int(&l, "time", methodWallTime);
    kv_int(&l, "start", methodStartTime);
    kv_int(&l, "thread", (long long)threadId);
    kv_int(&l, "calloutdone", isCallOutDone);
    kv_str(&l, "phase", requestNotificationPhase);
    kv_str(&l, "params", dbQueryParam);
    kv_str(&l, "backend", backendName);
    kv_int(&l, "callout", callout);
    kv_int(&l, "hash", hashCode);
    kv_int(&l, "inout", inandout ? *inandout : 0);
    line_end(&l);
    return span(t);
}

const char *SendToNDC_BridgeCore(void *tlsData, unsigned long long functionInfo, int type, const char *url, int statusCode,
                                 long long methodWallTime, unsigned long long threadId, int isCallOutDone,
                                 const char *requestNotificationPhase, const char *dbQueryParam, long long methodStartTime,
                                 int backendType)
{
    line_t l;
    tx_t *t = live(tlsData);
    line_begin(&l, "SendToNDC_BridgeCore", t);
    word(&l, entry_exit(type));
    word(&l, method_name(functionInfo));
    kv_str(&l, "url", url);
    kv_int(&l, "status", statusCode);
    kv_int(&l, "time", methodWallTime);
    kv_int(&l, "start", methodStartTime);
    kv_int(&l, "thread", (long long)threadId);
    kv_int(&l, "calloutdone", isCallOutDone);
    kv_str(&l, "phase", requestNotificationPhase);
    kv_str(&l, "params", dbQueryParam);
    kv_int(&l, "betype", backendType);
    line_end(&l);
    return span(t);
}

/* The header value an outgoing call carries (QualatraNDFPInstance): <pid>-<tx>-<callout number>. */
const char *getCallOutInfoHeader(void *tlsData, const char *backendName)
{
    line_t l;
    tx_t *t = live(tlsData);
    if (t)
        t->callouts++;
    const char *header = t ? span(t) : NULL;
    line_begin(&l, "getCallOutInfoHeader", t);
    kv_str(&l, "backend", backendName);
    kv_str(&l, "header", header);
    line_end(&l);
    return header;
}

/* Header lines ("name:value\n") to put on an outgoing request: the last callout's header. */
const char *getpropogationheader_Bridge(void *tlsData)
{
    line_t l;
    static __thread char lines[600];
    tx_t *t = live(tlsData);
    lines[0] = 0;
    if (t)
        snprintf(lines, sizeof lines, "QualatraNDFPInstance:%s\n", span(t));
    line_begin(&l, "getpropogationheader_Bridge", t);
    kv_str(&l, "headers", lines);
    line_end(&l);
    return lines;
}

void SetenableNDNFDataTransferForPH(void)
{
    line_t l;
    line_begin(&l, "SetenableNDNFDataTransferForPH", current ? live(current) : NULL);
    line_end(&l);
}

/* The flowpath mark appended to an application's log line; the caller frees it with freePtr_Bridge. */
char *NDNF_Bridge(void *tlsData)
{
    line_t l;
    char *mark = NULL;
    tx_t *t = live(tlsData);
    if (t && asprintf(&mark, " [FP=%d-%llu]", (int)getpid(), t->id) < 0)
        mark = NULL;
    line_begin(&l, "NDNF_Bridge", t);
    kv_str(&l, "mark", mark);
    line_end(&l);
    return mark;
}

void freePtr_Bridge(void *ptr)
{
    line_t l;
    line_begin(&l, "freePtr_Bridge", NULL);
    line_end(&l);
    free(ptr);
}

void dumpLogMessage_Bridge(void *tlsData, const char *message)
{
    line_t l;
    line_begin(&l, "dumpLogMessage_Bridge", live(tlsData));
    kv_str(&l, "msg", message);
    line_end(&l);
}

void CaptureHttpReqRespHeaders(void *tlsData, const char *headers, const char *kind, int statusCode)
{
    line_t l;
    line_begin(&l, "CaptureHttpReqRespHeaders", live(tlsData));
    word(&l, kind ? kind : "(null)");
    kv_int(&l, "status", statusCode);
    kv_str(&l, "headers", headers);
    line_end(&l);
}

int SendStackTraceData(const char *stackTrace)
{
    line_t l;
    line_begin(&l, "SendStackTraceData", current ? live(current) : NULL);
    kv_str(&l, "stack", stackTrace);
    line_end(&l);
    return 1;
}

void sendStackTraceDetails(void *tlsData, const char *stackTrace, const char *fileName, const char *exceptionType,
                           const char *className, const char *message, const char *methodName, int lineNumber,
                           const char *cause)
{
    line_t l;
    line_begin(&l, "sendStackTraceDetails", live(tlsData));
    kv_str(&l, "type", exceptionType);
    kv_str(&l, "msg", message);
    kv_str(&l, "class", className);
    kv_str(&l, "fn", methodName);
    kv_str(&l, "file", fileName);
    kv_int(&l, "line", lineNumber);
    kv_str(&l, "cause", cause);
    kv_str(&l, "stack", stackTrace);
    line_end(&l);
}
