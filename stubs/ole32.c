/*
 * Stand-in for Windows' COM runtime and for the native ComUtilitiesLib server, for machines that
 * have neither. Mono loads it as "ole32". It is not the product: a server object answers
 * ICustManageApp by logging its calls, and IConnectionPointContainer with plain connection points.
 * ole32_log() hands out what was logged. Objects are counted but never freed.
 */
#include <stdarg.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

typedef int32_t HRESULT;
typedef struct { uint32_t d1; uint16_t d2, d3; uint8_t d4[8]; } GUID;
typedef struct { void *unk; uint32_t cookie; } CONNECTDATA;

#define S_OK 0
#define S_FALSE 1
#define E_NOTIMPL ((HRESULT)0x80004001)
#define E_NOINTERFACE ((HRESULT)0x80004002)
#define CONNECT_E_NOCONNECTION ((HRESULT)0x80040200)

static const GUID IID_IUnknown = {0x00000000, 0x0000, 0x0000, {0xC0, 0, 0, 0, 0, 0, 0, 0x46}};
static const GUID IID_IConnectionPointContainer = {0xB196B284, 0xBAB4, 0x101A, {0xB6, 0x9C, 0x00, 0xAA, 0x00, 0x34, 0x1D, 0x07}};
static const GUID IID_IConnectionPoint = {0xB196B286, 0xBAB4, 0x101A, {0xB6, 0x9C, 0x00, 0xAA, 0x00, 0x34, 0x1D, 0x07}};
static const GUID IID_IEnumConnections = {0xB196B287, 0xBAB4, 0x101A, {0xB6, 0x9C, 0x00, 0xAA, 0x00, 0x34, 0x1D, 0x07}};
static const GUID IID_ICustManageApp = {0x6F173CA1, 0x1AF1, 0x4BEB, {0x80, 0x12, 0xAC, 0x85, 0xB9, 0x17, 0xBE, 0xC8}};

typedef struct { HRESULT (*QueryInterface)(void *, const GUID *, void **); uint32_t (*AddRef)(void *); uint32_t (*Release)(void *); } Unknown;
#define UNK(p) (*(Unknown **)(p))

static char log_text[65536], log_out[65536];

static void log_line(const char *format, ...) __attribute__((format(printf, 1, 2)));
static void log_line(const char *format, ...)
{
    size_t used = strlen(log_text);
    va_list args;
    va_start(args, format);
    vsnprintf(log_text + used, sizeof log_text - used, format, args);
    va_end(args);
    used = strlen(log_text);
    if (used < sizeof log_text - 1) strcpy(log_text + used, "\n");
}

const char *ole32_log(void)
{
    strcpy(log_out, log_text);
    log_text[0] = 0;
    return log_out;
}

static const char *guid_text(const GUID *g)
{
    static char t[40];
    snprintf(t, sizeof t, "{%08X-%04X-%04X-%02X%02X-%02X%02X%02X%02X%02X%02X}", g->d1, g->d2, g->d3,
             g->d4[0], g->d4[1], g->d4[2], g->d4[3], g->d4[4], g->d4[5], g->d4[6], g->d4[7]);
    return t;
}

/* A BSTR as UTF-8: UTF-16 units, their byte length in the 4 bytes before the pointer. */
static const char *bstr_text(const uint16_t *s)
{
    static char text[3][4096];
    static int next;
    char *t = text[next++ % 3], *o = t;
    uint32_t n = s ? ((const uint32_t *)s)[-1] / 2 : 0;
    for (uint32_t i = 0; i < n && o < t + sizeof text[0] - 5; i++) {
        uint32_t c = s[i];
        if (c >= 0xD800 && c < 0xDC00 && i + 1 < n) c = 0x10000 + ((c - 0xD800) << 10) + (s[++i] - 0xDC00);
        if (c < 0x80) *o++ = c;
        else if (c < 0x800) { *o++ = 0xC0 | c >> 6; *o++ = 0x80 | (c & 0x3F); }
        else if (c < 0x10000) { *o++ = 0xE0 | c >> 12; *o++ = 0x80 | (c >> 6 & 0x3F); *o++ = 0x80 | (c & 0x3F); }
        else { *o++ = 0xF0 | c >> 18; *o++ = 0x80 | (c >> 12 & 0x3F); *o++ = 0x80 | (c >> 6 & 0x3F); *o++ = 0x80 | (c & 0x3F); }
    }
    *o = 0;
    return t;
}

/* Connections and their enumerator */

typedef struct Server Server;
typedef struct Point {
    void **vtbl;
    Server *server;
    GUID iid;
    uint32_t refs; /* from outside the server */
    uint32_t next_cookie, count, capacity;
    CONNECTDATA *sinks;
    struct Point *next;
} Point;

typedef struct {
    void **vtbl;
    uint32_t refs, position, count;
    CONNECTDATA *sinks;
} Enum;

/* QueryInterface of an object with one interface besides IUnknown */
static HRESULT self_qi(void *self, const GUID *iid, void **out, const GUID *own)
{
    if (memcmp(iid, &IID_IUnknown, sizeof *iid) && memcmp(iid, own, sizeof *iid)) {
        *out = NULL;
        return E_NOINTERFACE;
    }
    UNK(self)->AddRef(self);
    *out = self;
    return S_OK;
}

static HRESULT enum_qi(void *e, const GUID *iid, void **out) { return self_qi(e, iid, out, &IID_IEnumConnections); }

static uint32_t enum_addref(Enum *e) { return ++e->refs; }
static uint32_t enum_release(Enum *e) { return --e->refs; }

static HRESULT enum_next(Enum *e, uint32_t wanted, CONNECTDATA *out, uint32_t *fetched)
{
    uint32_t n = 0;
    for (; n < wanted && e->position < e->count; n++, e->position++) {
        out[n] = e->sinks[e->position];
        UNK(out[n].unk)->AddRef(out[n].unk);
    }
    memset(out + n, 0, (wanted - n) * sizeof *out);
    if (fetched) *fetched = n;
    return n == wanted ? S_OK : S_FALSE;
}

static HRESULT enum_skip(Enum *e, uint32_t n)
{
    e->position = e->position + n > e->count ? e->count : e->position + n;
    return e->position < e->count ? S_OK : S_FALSE;
}

static HRESULT enum_reset(Enum *e) { e->position = 0; return S_OK; }

static void *enum_vtbl[];
static Enum *enum_new(CONNECTDATA *sinks, uint32_t count, uint32_t position)
{
    Enum *e = calloc(1, sizeof *e);
    e->vtbl = enum_vtbl;
    e->refs = 1;
    e->count = count;
    e->position = position;
    e->sinks = malloc(count * sizeof *sinks + 1);
    memcpy(e->sinks, sinks, count * sizeof *sinks);
    for (uint32_t i = 0; i < count; i++) UNK(sinks[i].unk)->AddRef(sinks[i].unk);
    return e;
}

static HRESULT enum_clone(Enum *e, Enum **out)
{
    *out = enum_new(e->sinks, e->count, e->position);
    return S_OK;
}

static void *enum_vtbl[] = {enum_qi, enum_addref, enum_release, enum_next, enum_skip, enum_reset, enum_clone};

static HRESULT point_qi(void *p, const GUID *iid, void **out) { return self_qi(p, iid, out, &IID_IConnectionPoint); }
static uint32_t point_addref(Point *p) { return ++p->refs; }

static uint32_t point_release(Point *p)
{
    if (--p->refs == 0) log_line("released %s", guid_text(&p->iid));
    return p->refs;
}

static HRESULT point_interface(Point *p, GUID *iid) { *iid = p->iid; return S_OK; }

static HRESULT point_container(Point *p, void **out);

static HRESULT point_advise(Point *p, void *sink, uint32_t *cookie)
{
    if (p->count == p->capacity) {
        p->capacity = p->capacity ? 2 * p->capacity : 4;
        p->sinks = realloc(p->sinks, p->capacity * sizeof *p->sinks);
    }
    UNK(sink)->AddRef(sink);
    *cookie = ++p->next_cookie;
    p->sinks[p->count++] = (CONNECTDATA){sink, *cookie};
    log_line("Advise %s %u", guid_text(&p->iid), *cookie);
    return S_OK;
}

static HRESULT point_unadvise(Point *p, uint32_t cookie)
{
    log_line("Unadvise %s %u", guid_text(&p->iid), cookie);
    for (uint32_t i = 0; i < p->count; i++) {
        if (p->sinks[i].cookie == cookie) {
            void *sink = p->sinks[i].unk;
            memmove(p->sinks + i, p->sinks + i + 1, (--p->count - i) * sizeof *p->sinks);
            UNK(sink)->Release(sink);
            return S_OK;
        }
    }
    return CONNECT_E_NOCONNECTION;
}

static HRESULT point_connections(Point *p, Enum **out)
{
    *out = enum_new(p->sinks, p->count, 0);
    return S_OK;
}

static void *point_vtbl[] = {point_qi, point_addref, point_release, point_interface, point_container,
                             point_advise, point_unadvise, point_connections};

/* The server object: ICustManageApp first, IConnectionPointContainer second */

struct Server {
    void **app_vtbl;
    void **container_vtbl;
    uint32_t refs;
    Point *points;
};

#define FROM_CONTAINER(c) ((Server *)((void **)(c) - 1))

static HRESULT server_qi(Server *s, const GUID *iid, void **out)
{
    if (!memcmp(iid, &IID_IUnknown, sizeof *iid) || !memcmp(iid, &IID_ICustManageApp, sizeof *iid))
        *out = &s->app_vtbl;
    else if (!memcmp(iid, &IID_IConnectionPointContainer, sizeof *iid))
        *out = &s->container_vtbl;
    else {
        *out = NULL;
        return E_NOINTERFACE;
    }
    s->refs++;
    return S_OK;
}

static uint32_t server_addref(Server *s) { return ++s->refs; }
static uint32_t server_release(Server *s) { return --s->refs; }
static HRESULT not_implemented(void) { return E_NOTIMPL; }

static HRESULT app_download_complete(Server *s, uint16_t *url, uint16_t *mime, uint16_t *data, int32_t length)
{
    (void)s;
    if (data[0] == 8) /* VT_BSTR; the BSTR follows at byte 8 */
        log_line("DownloadCompleteCustomApp %s %s %s %d", bstr_text(url), bstr_text(mime),
                 bstr_text(*(uint16_t **)(data + 4)), length);
    else
        log_line("DownloadCompleteCustomApp %s %s vt %u %d", bstr_text(url), bstr_text(mime), data[0], length);
    return S_OK;
}

static HRESULT app_download_abort(Server *s, int32_t code)
{
    (void)s;
    log_line("DownloadAbortCustomApp %d", code);
    return S_OK;
}

static void *app_vtbl[] = {server_qi, server_addref, server_release, not_implemented, not_implemented,
                           not_implemented, not_implemented, app_download_complete, app_download_abort};

static HRESULT container_qi(void *c, const GUID *iid, void **out) { return server_qi(FROM_CONTAINER(c), iid, out); }
static uint32_t container_addref(void *c) { return server_addref(FROM_CONTAINER(c)); }
static uint32_t container_release(void *c) { return server_release(FROM_CONTAINER(c)); }

static HRESULT container_find(void *c, const GUID *iid, Point **out)
{
    Server *s = FROM_CONTAINER(c);
    Point *p = s->points;
    log_line("FindConnectionPoint %s", guid_text(iid));
    while (p && memcmp(&p->iid, iid, sizeof *iid)) p = p->next;
    if (!p) {
        p = calloc(1, sizeof *p);
        p->vtbl = point_vtbl;
        p->server = s;
        p->iid = *iid;
        p->next = s->points;
        s->points = p;
    }
    p->refs++;
    *out = p;
    return S_OK;
}

static void *container_vtbl[] = {container_qi, container_addref, container_release, not_implemented, container_find};

static HRESULT point_container(Point *p, void **out)
{
    p->server->refs++;
    *out = &p->server->container_vtbl;
    return S_OK;
}

static Server *server_new(void)
{
    Server *s = calloc(1, sizeof *s);
    s->app_vtbl = app_vtbl;
    s->container_vtbl = container_vtbl;
    return s;
}

HRESULT CoCreateInstance(const GUID *clsid, void *outer, uint32_t context, const GUID *iid, void **out)
{
    (void)clsid, (void)outer, (void)context;
    return server_qi(server_new(), iid, out);
}

/* The native host's part: hands its UtilMan object to managed code, one reference for the caller. */
void *CreateUtilMan(void)
{
    Server *s = server_new();
    s->refs = 1;
    return &s->app_vtbl;
}
