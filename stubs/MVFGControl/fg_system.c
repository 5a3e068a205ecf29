/* Stand-in for the frame-grabber SDK's native library (MVFGControl.dll / libMVFGControl.so):
 * cards, cameras, streams, buffers and callbacks. A simulated machine, not a driver.
 *
 * The machine: two capture cards with cameras of their own.
 *   card "CXP0" (CoaXPress): "CXP0-CAM0" Mono8 64x48, "CXP0-CAM1" BayerRG8 64x48,
 *     "CXP0-CAM2" Mono8 64x48 sent HB-compressed (pixel type PIX_HB_FLAG | Mono8, container in
 *     MVFGControl.h; MV_FG_HB_Decode unpacks it)
 *   card "CL0" (Camera Link): "CL0-CAM0" BayerGB8 32x24
 * Each camera has one stream. While acquiring, a thread of the stand-in makes a frame every
 * 5 ms; pixel (x, y) of frame n is (x + 2y + 3n) & 0xFF, frame IDs count from 0 at start.
 * A frame goes into the oldest queued buffer (none queued: it is dropped), then to the frame
 * callback if one is registered, else to the output queue. Each frame raises the events
 * "FrameStart" and "FrameEnd" on its card, camera and stream handles and carries two chunks:
 * frame ID (chunk ID 1) and timestamp (chunk ID 2), 8 bytes little-endian each.
 * Closing a card closes its open cameras and calls their (and their streams') exception
 * callbacks with MV_FG_EXCEPTION_DEV_DISCONNECT from a thread of the stand-in.
 * Handles are never reused, so a closed handle answers MV_FG_ERR_INVALID_HANDLE. */
#include <errno.h>
#include <pthread.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>
#include "MVFGControl.h"

#define ALL_IF_TYPES 31u
#define FRAME_PERIOD_NS 5000000L
#define NUM_CHUNKS 2

typedef void (*frame_cb_t)(MV_FG_BUFFER_INFO *, void *);
typedef void (*event_cb_t)(MV_FG_EVENT_INFO *, void *);
typedef void (*except_cb_t)(int, void *);

static const char *const EVENT_NAMES[2] = { "FrameStart", "FrameEnd" };

typedef struct {                        /* callbacks registered on a card, camera or stream */
    event_cb_t ev[2]; void *ev_user[2];
    except_cb_t ex; void *ex_user;
} port_cbs;

enum { B_IDLE, B_INPUT, B_OUTPUT, B_USER }; /* announced / queued / filled / held by the caller */

typedef struct stream stream_t;
typedef struct buf {
    uintptr_t h;
    stream_t *st;
    unsigned char *data; uint32_t size; void *priv;
    int driver, state;
    uint64_t seq;                       /* order of entry into its state: queue order */
    uint32_t filled; uint64_t frame_id, ts;
    unsigned char chunk[NUM_CHUNKS][8];
    struct buf *next;
} buf_t;

struct stream {
    uintptr_t h;
    int cam;
    buf_t *bufs;                        /* announce order */
    uint32_t bufnum; int strategy, trash;
    int acq, thr_on; unsigned gen; pthread_t thr;
    uint64_t next_id;
    frame_cb_t fcb; void *fuser; int frelease;
    port_cbs pc;
};

typedef struct {
    const char *user_name, *model, *serial, *id;
    uint32_t w, h, pix; int card;
    uintptr_t hd;
    port_cbs pc;
    stream_t st;
} cam_t;

typedef struct {
    uint32_t type, devtype; const char *id, *name, *serial;
    int first_cam, ncams;
    uintptr_t h; int listed;
    port_cbs pc;
} card_t;

static cam_t g_cams[4] = {
    { "Mono", "SimCam-M64", "SIMCAM0001", "CXP0-CAM0", 64, 48, PIX_MONO8, 0 },
    { "Color", "SimCam-C64", "SIMCAM0002", "CXP0-CAM1", 64, 48, PIX_BAYERRG8, 0 },
    { "Packed", "SimCam-H64", "SIMCAM0004", "CXP0-CAM2", 64, 48, PIX_HB_FLAG | PIX_MONO8, 0 },
    { "Line", "SimCam-C32", "SIMCAM0003", "CL0-CAM0", 32, 24, PIX_BAYERGB8, 1 },
};
static card_t g_cards[2] = {
    { MV_FG_CXP_INTERFACE, MV_FG_CXP_DEVICE, "CXP0", "Simulated CoaXPress card", "SIMFG0001", 0, 3 },
    { MV_FG_CAMERALINK_INTERFACE, MV_FG_CAMERALINK_DEVICE, "CL0", "Simulated Camera Link card", "SIMFG0002", 3, 1 },
};
#define NCARDS 2
#define NCAMS 4

static pthread_mutex_t g_lock = PTHREAD_MUTEX_INITIALIZER;
static pthread_cond_t g_cond = PTHREAD_COND_INITIALIZER;
static int g_list[NCARDS], g_nlist;
static uintptr_t g_next_handle = 0x10000;
static uint64_t g_seq;
static char g_version[1024] = "1.0.0 (simulated frame-grabber stand-in)";

#define LOCK() pthread_mutex_lock(&g_lock)
#define UNLOCK() pthread_mutex_unlock(&g_lock)
#define RET(code) do { int r_ = (code); UNLOCK(); return r_; } while (0)

static uintptr_t new_handle(void) { return g_next_handle += 0x10; }

static card_t *find_card(void *h)
{
    for (int i = 0; h && i < NCARDS; i++) if (g_cards[i].h == (uintptr_t)h) return &g_cards[i];
    return NULL;
}
static cam_t *find_cam(void *h)
{
    for (int i = 0; h && i < NCAMS; i++) if (g_cams[i].hd == (uintptr_t)h) return &g_cams[i];
    return NULL;
}
static stream_t *find_stream(void *h)
{
    for (int i = 0; h && i < NCAMS; i++) if (g_cams[i].st.h == (uintptr_t)h) return &g_cams[i].st;
    return NULL;
}
static port_cbs *find_port(void *h)
{
    card_t *c = find_card(h); cam_t *d = find_cam(h); stream_t *s = find_stream(h);
    return c ? &c->pc : d ? &d->pc : s ? &s->pc : NULL;
}
static buf_t *find_buf(uintptr_t h)
{
    for (int i = 0; h && i < NCAMS; i++)
        for (buf_t *b = g_cams[i].st.bufs; b; b = b->next) if (b->h == h) return b;
    return NULL;
}
static buf_t *find_buf_addr(stream_t *s, void *p)
{
    for (buf_t *b = s->bufs; p && b; b = b->next) if (b->data == p) return b;
    return NULL;
}
static void set_state(buf_t *b, int st) { b->state = st; b->seq = ++g_seq; }
static buf_t *oldest(stream_t *s, int st)
{
    buf_t *o = NULL;
    for (buf_t *b = s->bufs; b; b = b->next) if (b->state == st && (!o || b->seq < o->seq)) o = b;
    return o;
}
static void move_all(stream_t *s, int from, int to)
{
    buf_t *b;
    while ((b = oldest(s, from)) != NULL) set_state(b, to);
}
static void copy_str(char *dst, const char *src) { snprintf(dst, 64, "%s", src); }
/* Every simulated format is 1 byte a pixel; an HB frame has the container's header before */
static uint32_t hb_header(cam_t *c) { return c->pix & PIX_HB_FLAG ? HB_HEADER : 0; }
static uint32_t payload_of(cam_t *c) { return hb_header(c) + c->w * c->h; }

static void make_info(stream_t *s, buf_t *b, MV_FG_BUFFER_INFO *info)
{
    cam_t *c = &g_cams[s->cam];
    memset(info, 0, sizeof *info);
    info->pBuffer = b->data; info->nSize = b->size; info->nFilledSize = b->filled;
    info->nWidth = c->w; info->nHeight = c->h; info->enPixelType = c->pix;
    info->nNumChunks = b->filled ? NUM_CHUNKS : 0;
    info->nFrameID = b->frame_id; info->nDevTimeStamp = b->ts; info->pPrivate = b->priv;
}

/* ---- threads of the stand-in ---- */

typedef struct { except_cb_t cb; void *user; } except_arg;
static void *except_main(void *a)
{
    except_arg e = *(except_arg *)a;
    free(a);
    e.cb(MV_FG_EXCEPTION_DEV_DISCONNECT, e.user);
    return NULL;
}
static void raise_exception(except_cb_t cb, void *user)
{
    pthread_t t; except_arg *a;
    if (!cb || !(a = malloc(sizeof *a))) return;
    a->cb = cb; a->user = user;
    if (pthread_create(&t, NULL, except_main, a) == 0) pthread_detach(t); else free(a);
}

/* Picks the buffer for the next frame by the grab strategy; NULL drops the frame. */
static buf_t *pick_buffer(stream_t *s)
{
    buf_t *b;
    if (s->strategy == MV_FG_GrabStrategy_LatestImagesOnly) move_all(s, B_OUTPUT, B_INPUT);
    b = oldest(s, B_INPUT);
    if (!b && s->strategy == MV_FG_GrabStrategy_LatestImages) b = oldest(s, B_OUTPUT);
    return b;
}

typedef struct { stream_t *s; unsigned gen; } grab_arg;
static void *grab_main(void *a)
{
    stream_t *s = ((grab_arg *)a)->s; unsigned gen = ((grab_arg *)a)->gen;
    struct timespec next, now;
    free(a);
    clock_gettime(CLOCK_REALTIME, &next);
    LOCK();
    for (;;) {
        cam_t *c; card_t *k; buf_t *b; uint64_t n, ts; uintptr_t bh;
        MV_FG_BUFFER_INFO info; MV_FG_EVENT_INFO ev;
        event_cb_t ecb[6]; void *euser[6]; int eid[6], nev = 0;
        frame_cb_t fcb; void *fuser; int frel;

        clock_gettime(CLOCK_REALTIME, &now);
        if (next.tv_sec < now.tv_sec || (next.tv_sec == now.tv_sec && next.tv_nsec < now.tv_nsec)) next = now;
        next.tv_nsec += FRAME_PERIOD_NS;
        if (next.tv_nsec >= 1000000000L) { next.tv_sec++; next.tv_nsec -= 1000000000L; }
        while (s->acq && s->gen == gen && pthread_cond_timedwait(&g_cond, &g_lock, &next) != ETIMEDOUT) {}
        if (!s->acq || s->gen != gen) break;

        c = &g_cams[s->cam]; k = &g_cards[c->card];
        n = s->next_id++;
        clock_gettime(CLOCK_MONOTONIC, &now);
        ts = (uint64_t)now.tv_sec * 1000000000u + (uint64_t)now.tv_nsec;
        if (!(b = pick_buffer(s))) continue;
        if (hb_header(c)) {
            uint32_t hd[4] = { HB_MAGIC, c->w, c->h, c->pix & ~PIX_HB_FLAG };
            memcpy(b->data, hd, sizeof hd);
        }
        unsigned char *px = b->data + hb_header(c);
        for (uint32_t y = 0; y < c->h; y++)
            for (uint32_t x = 0; x < c->w; x++) px[y * c->w + x] = (unsigned char)(x + 2 * y + 3 * n);
        b->filled = payload_of(c); b->frame_id = n; b->ts = ts;
        for (int i = 0; i < 8; i++) {
            b->chunk[0][i] = (unsigned char)(n >> (8 * i));
            b->chunk[1][i] = (unsigned char)(ts >> (8 * i));
        }
        make_info(s, b, &info);
        for (int e = 0; e < 2; e++) {
            port_cbs *ports[3] = { &k->pc, &c->pc, &s->pc };
            for (int p = 0; p < 3; p++)
                if (ports[p]->ev[e]) { ecb[nev] = ports[p]->ev[e]; euser[nev] = ports[p]->ev_user[e]; eid[nev++] = e; }
        }
        fcb = s->fcb; fuser = s->fuser; frel = s->frelease;
        set_state(b, fcb ? B_USER : B_OUTPUT);
        bh = b->h;
        pthread_cond_broadcast(&g_cond);
        UNLOCK();

        for (int i = 0; i < nev; i++) {   /* every FrameStart, then every FrameEnd */
            uint64_t data = n;
            memset(&ev, 0, sizeof ev);
            snprintf(ev.EventName, sizeof ev.EventName, "%s", EVENT_NAMES[eid[i]]);
            ev.nEventID = (uint32_t)eid[i] + 1;
            ev.nTimestamp = ts; ev.pEventData = &data; ev.nEventDataSize = sizeof data;
            ecb[i](&ev, euser[i]);
        }
        if (fcb) fcb(&info, fuser);
        LOCK();
        if (fcb && frel && (b = find_buf(bh)) != NULL && b->state == B_USER) set_state(b, B_INPUT);
    }
    UNLOCK();
    return NULL;
}

/* ---- closing; these may drop the lock while a grab thread ends ---- */

static void stop_locked(stream_t *s)
{
    s->acq = 0; s->gen++;
    pthread_cond_broadcast(&g_cond);
    if (s->thr_on) {
        pthread_t t = s->thr;
        s->thr_on = 0;
        if (pthread_equal(t, pthread_self())) pthread_detach(t);  /* stopped from a callback */
        else { UNLOCK(); pthread_join(t, NULL); LOCK(); }
    }
}

static void free_bufs(buf_t *b)
{
    while (b) {
        buf_t *nx = b->next;
        if (b->driver) free(b->data);
        free(b);
        b = nx;
    }
}

static void close_stream_locked(stream_t *s)
{
    buf_t *list = s->bufs;
    s->bufs = NULL; s->h = 0; s->fcb = NULL;
    memset(&s->pc, 0, sizeof s->pc);
    stop_locked(s);
    free_bufs(list);
}

static void close_cam_locked(cam_t *c, int lost)
{
    except_cb_t e1 = c->pc.ex, e2 = c->st.h ? c->st.pc.ex : NULL;
    void *u1 = c->pc.ex_user, *u2 = c->st.pc.ex_user;
    c->hd = 0;
    memset(&c->pc, 0, sizeof c->pc);
    if (c->st.h) close_stream_locked(&c->st);
    if (lost) { raise_exception(e1, u1); raise_exception(e2, u2); }
}

/* ---- system, interface list ---- */

const char *MV_FG_GetSDKVersion(void) { return g_version; }

int MV_FG_UpdateInterfaceList(uint32_t nTLayerType, int *bChanged)
{
    int l[NCARDS], n = 0;
    if (!bChanged || !(nTLayerType & ALL_IF_TYPES)) return MV_FG_ERR_INVALID_PARAMETER;
    LOCK();
    for (int i = 0; i < NCARDS; i++) if (g_cards[i].type & nTLayerType) l[n++] = i;
    *bChanged = n != g_nlist || memcmp(l, g_list, n * sizeof l[0]) != 0;
    memcpy(g_list, l, n * sizeof l[0]); g_nlist = n;
    RET(MV_FG_SUCCESS);
}

int MV_FG_ReleaseTLayerResource(uint32_t nTLayerType)
{
    int n = 0;
    if (!(nTLayerType & ALL_IF_TYPES)) return MV_FG_ERR_INVALID_PARAMETER;
    LOCK();
    for (int i = 0; i < g_nlist; i++) if (!(g_cards[g_list[i]].type & nTLayerType)) g_list[n++] = g_list[i];
    g_nlist = n;
    RET(MV_FG_SUCCESS);
}

int MV_FG_GetNumInterfaces(uint32_t *pnNum)
{
    if (!pnNum) return MV_FG_ERR_INVALID_PARAMETER;
    LOCK(); *pnNum = (uint32_t)g_nlist; RET(MV_FG_SUCCESS);
}

int MV_FG_GetInterfaceInfo(uint32_t nIndex, MV_FG_INTERFACE_INFO *info)
{
    card_t *k;
    if (!info) return MV_FG_ERR_INVALID_PARAMETER;
    LOCK();
    if (nIndex >= (uint32_t)g_nlist) RET(MV_FG_ERR_INVALID_INDEX);
    k = &g_cards[g_list[nIndex]];
    memset(info, 0, sizeof *info);
    info->nTLayerType = k->type;
    copy_str(info->chInterfaceID, k->id); copy_str(info->chDisplayName, k->name); copy_str(info->chSerialNumber, k->serial);
    RET(MV_FG_SUCCESS);
}

/* ---- cards ---- */

static int open_card_locked(card_t *k, void **ph)
{
    if (k->h) return MV_FG_ERR_RESOURCE_IN_USE;
    k->h = new_handle(); k->listed = 0;
    *ph = (void *)k->h;
    return MV_FG_SUCCESS;
}

int MV_FG_OpenInterfaceWithConfig(uint32_t nIndex, const char *config, void **ph)
{
    if (!ph) return MV_FG_ERR_INVALID_PARAMETER;
    LOCK();
    if (nIndex >= (uint32_t)g_nlist) RET(MV_FG_ERR_INVALID_INDEX);
    if (config) {                       /* the file has to be readable; its content is not used */
        FILE *f = fopen(config, "rb");
        if (!f) RET(MV_FG_ERR_INVALID_PARAMETER);
        fclose(f);
    }
    RET(open_card_locked(&g_cards[g_list[nIndex]], ph));
}

int MV_FG_OpenInterface(uint32_t nIndex, void **ph) { return MV_FG_OpenInterfaceWithConfig(nIndex, NULL, ph); }

/* nAccess is accepted as given: the simulated cards have one access mode */
int MV_FG_OpenInterfaceEx(uint32_t nIndex, int nAccess, void **ph) { (void)nAccess; return MV_FG_OpenInterface(nIndex, ph); }

int MV_FG_OpenInterfaceByID(const char *id, int nAccess, void **ph)
{
    (void)nAccess;
    if (!id || !ph) return MV_FG_ERR_INVALID_PARAMETER;
    LOCK();
    for (int i = 0; i < g_nlist; i++)
        if (strcmp(g_cards[g_list[i]].id, id) == 0) RET(open_card_locked(&g_cards[g_list[i]], ph));
    RET(MV_FG_ERR_INVALID_ID);
}

int MV_FG_CloseInterface(void *h)
{
    card_t *k;
    LOCK();
    if (!(k = find_card(h))) RET(MV_FG_ERR_INVALID_HANDLE);
    k->h = 0; k->listed = 0;
    memset(&k->pc, 0, sizeof k->pc);
    for (int i = k->first_cam; i < k->first_cam + k->ncams; i++)
        if (g_cams[i].hd) close_cam_locked(&g_cams[i], 1);
    RET(MV_FG_SUCCESS);
}

/* ---- cameras ---- */

int MV_FG_UpdateDeviceList(void *hIface, int *bChanged)
{
    card_t *k;
    if (!bChanged) return MV_FG_ERR_INVALID_PARAMETER;
    LOCK();
    if (!(k = find_card(hIface))) RET(MV_FG_ERR_INVALID_HANDLE);
    *bChanged = k->listed != k->ncams;
    k->listed = k->ncams;
    RET(MV_FG_SUCCESS);
}

int MV_FG_GetNumDevices(void *hIface, uint32_t *pnNum)
{
    card_t *k;
    if (!pnNum) return MV_FG_ERR_INVALID_PARAMETER;
    LOCK();
    if (!(k = find_card(hIface))) RET(MV_FG_ERR_INVALID_HANDLE);
    *pnNum = (uint32_t)k->listed;
    RET(MV_FG_SUCCESS);
}

int MV_FG_GetDeviceInfo(void *hIface, uint32_t nIndex, MV_FG_DEVICE_INFO *info)
{
    card_t *k; cam_t *c;
    if (!info) return MV_FG_ERR_INVALID_PARAMETER;
    LOCK();
    if (!(k = find_card(hIface))) RET(MV_FG_ERR_INVALID_HANDLE);
    if (nIndex >= (uint32_t)k->listed) RET(MV_FG_ERR_INVALID_INDEX);
    c = &g_cams[k->first_cam + nIndex];
    memset(info, 0, sizeof *info);
    info->nDevType = k->devtype;
    copy_str(info->chUserDefinedName, c->user_name); copy_str(info->chModelName, c->model);
    copy_str(info->chSerialNumber, c->serial); copy_str(info->chDeviceID, c->id);
    RET(MV_FG_SUCCESS);
}

static int open_cam_locked(cam_t *c, void **ph)
{
    if (c->hd) return MV_FG_ERR_RESOURCE_IN_USE;
    c->hd = new_handle();
    *ph = (void *)c->hd;
    return MV_FG_SUCCESS;
}

int MV_FG_OpenDevice(void *hIface, uint32_t nIndex, void **ph)
{
    card_t *k;
    if (!ph) return MV_FG_ERR_INVALID_PARAMETER;
    LOCK();
    if (!(k = find_card(hIface))) RET(MV_FG_ERR_INVALID_HANDLE);
    if (nIndex >= (uint32_t)k->listed) RET(MV_FG_ERR_INVALID_INDEX);
    RET(open_cam_locked(&g_cams[k->first_cam + nIndex], ph));
}

int MV_FG_OpenDeviceByID(void *hIface, const char *id, void **ph)
{
    card_t *k;
    if (!id || !ph) return MV_FG_ERR_INVALID_PARAMETER;
    LOCK();
    if (!(k = find_card(hIface))) RET(MV_FG_ERR_INVALID_HANDLE);
    for (int i = k->first_cam; i < k->first_cam + k->listed; i++)
        if (strcmp(g_cams[i].id, id) == 0) RET(open_cam_locked(&g_cams[i], ph));
    RET(MV_FG_ERR_INVALID_ID);
}

int MV_FG_CloseDevice(void *hDev)
{
    cam_t *c;
    LOCK();
    if (!(c = find_cam(hDev))) RET(MV_FG_ERR_INVALID_HANDLE);
    close_cam_locked(c, 0);
    RET(MV_FG_SUCCESS);
}

/* ---- streams ---- */

int MV_FG_GetNumStreams(void *hDev, uint32_t *pnNum)
{
    if (!pnNum) return MV_FG_ERR_INVALID_PARAMETER;
    LOCK();
    if (!find_cam(hDev)) RET(MV_FG_ERR_INVALID_HANDLE);
    *pnNum = 1;
    RET(MV_FG_SUCCESS);
}

int MV_FG_OpenStream(void *hDev, uint32_t nIndex, void **ph)
{
    cam_t *c; stream_t *s;
    if (!ph) return MV_FG_ERR_INVALID_PARAMETER;
    LOCK();
    if (!(c = find_cam(hDev))) RET(MV_FG_ERR_INVALID_HANDLE);
    if (nIndex != 0) RET(MV_FG_ERR_INVALID_INDEX);
    s = &c->st;
    if (s->h) RET(MV_FG_ERR_RESOURCE_IN_USE);
    s->cam = (int)(c - g_cams); s->bufnum = 3; s->strategy = MV_FG_GrabStrategy_OneByOne; s->trash = 0;
    s->h = new_handle();
    *ph = (void *)s->h;
    RET(MV_FG_SUCCESS);
}

int MV_FG_CloseStream(void *hStream)
{
    stream_t *s;
    LOCK();
    if (!(s = find_stream(hStream))) RET(MV_FG_ERR_INVALID_HANDLE);
    close_stream_locked(s);
    RET(MV_FG_SUCCESS);
}

/* Count of driver buffers that StartAcquisition makes when no buffer of the caller is announced */
int MV_FG_SetBufferNum(void *hStream, uint32_t nBufferNum)
{
    stream_t *s;
    LOCK();
    if (!(s = find_stream(hStream))) RET(MV_FG_ERR_INVALID_HANDLE);
    if (nBufferNum == 0 || nBufferNum > 256) RET(MV_FG_ERR_INVALID_PARAMETER);
    if (s->acq) RET(MV_FG_ERR_CALLORDER);
    s->bufnum = nBufferNum;
    RET(MV_FG_SUCCESS);
}

/* bUseTrashBuffer is kept but changes nothing: a frame without a queued buffer is dropped anyway */
int MV_FG_SetGrabStrategy(void *hStream, int enGrabStrategy, int bUseTrashBuffer)
{
    stream_t *s;
    LOCK();
    if (!(s = find_stream(hStream))) RET(MV_FG_ERR_INVALID_HANDLE);
    if (enGrabStrategy < MV_FG_GrabStrategy_OneByOne || enGrabStrategy > MV_FG_GrabStrategy_UpcomingImage)
        RET(MV_FG_ERR_INVALID_PARAMETER);
    s->strategy = enGrabStrategy; s->trash = bUseTrashBuffer;
    RET(MV_FG_SUCCESS);
}

/* bBufferRelease nonzero: the buffer is queued again when the callback returns; zero: the
 * callee keeps it until ReleaseFrameBuffer or QueueBuffer. A NULL callback unregisters. */
int MV_FG_RegisterFrameCallBackEx(void *hStream, frame_cb_t cb, void *pUser, int bBufferRelease)
{
    stream_t *s;
    LOCK();
    if (!(s = find_stream(hStream))) RET(MV_FG_ERR_INVALID_HANDLE);
    s->fcb = cb; s->fuser = pUser; s->frelease = bBufferRelease;
    RET(MV_FG_SUCCESS);
}

int MV_FG_RegisterFrameCallBack(void *hStream, frame_cb_t cb, void *pUser)
{
    return MV_FG_RegisterFrameCallBackEx(hStream, cb, pUser, 1);
}

int MV_FG_GetPayloadSize(void *hStream, uint32_t *pnSize)
{
    stream_t *s;
    if (!pnSize) return MV_FG_ERR_INVALID_PARAMETER;
    LOCK();
    if (!(s = find_stream(hStream))) RET(MV_FG_ERR_INVALID_HANDLE);
    *pnSize = payload_of(&g_cams[s->cam]);
    RET(MV_FG_SUCCESS);
}

static buf_t *add_buf(stream_t *s, unsigned char *data, uint32_t size, void *priv, int driver)
{
    buf_t *b = calloc(1, sizeof *b), **pp = &s->bufs;
    if (!b) return NULL;
    b->h = new_handle(); b->st = s; b->data = data; b->size = size; b->priv = priv; b->driver = driver;
    set_state(b, B_IDLE);
    while (*pp) pp = &(*pp)->next;
    *pp = b;
    return b;
}

int MV_FG_AnnounceBuffer(void *hStream, void *pBuffer, uint32_t nSize, void *pPrivate, void **phBuffer)
{
    stream_t *s; buf_t *b; uint32_t payload;
    if (!pBuffer || !phBuffer) return MV_FG_ERR_INVALID_PARAMETER;
    LOCK();
    if (!(s = find_stream(hStream))) RET(MV_FG_ERR_INVALID_HANDLE);
    payload = payload_of(&g_cams[s->cam]);
    if (nSize < payload) RET(MV_FG_ERR_BUFFER_TOO_SMALL);
    if (find_buf_addr(s, pBuffer)) RET(MV_FG_ERR_INVALID_BUFFER);  /* announced already */
    if (!(b = add_buf(s, pBuffer, nSize, pPrivate, 0))) RET(MV_FG_ERR_OUT_OF_MEMORY);
    *phBuffer = (void *)b->h;
    RET(MV_FG_SUCCESS);
}

/* Works in any state, also while acquiring: the buffer leaves its queue. */
int MV_FG_RevokeBuffer(void *hStream, void *hBuffer, void **ppBuffer, void **ppPrivate)
{
    stream_t *s; buf_t **pp;
    LOCK();
    if (!(s = find_stream(hStream))) RET(MV_FG_ERR_INVALID_HANDLE);
    for (pp = &s->bufs; *pp; pp = &(*pp)->next) {
        buf_t *b = *pp;
        if (b->h != (uintptr_t)hBuffer || b->driver) continue;
        if (ppBuffer) *ppBuffer = b->data;
        if (ppPrivate) *ppPrivate = b->priv;
        *pp = b->next;
        free(b);
        RET(MV_FG_SUCCESS);
    }
    RET(MV_FG_ERR_INVALID_BUFFER);
}

int MV_FG_FlushQueue(void *hStream, int enQueueType)
{
    stream_t *s;
    LOCK();
    if (!(s = find_stream(hStream))) RET(MV_FG_ERR_INVALID_HANDLE);
    switch (enQueueType) {
    case MV_FG_BUFFER_QUEUE_INPUT_TO_OUTPUT:        /* delivered empty */
        for (buf_t *b = s->bufs; b; b = b->next) if (b->state == B_INPUT) b->filled = 0;
        move_all(s, B_INPUT, B_OUTPUT);
        pthread_cond_broadcast(&g_cond);
        break;
    case MV_FG_BUFFER_QUEUE_OUTPUT_DISCARD: move_all(s, B_OUTPUT, B_IDLE); break;
    case MV_FG_BUFFER_QUEUE_ALL_TO_INPUT: move_all(s, B_OUTPUT, B_INPUT); move_all(s, B_IDLE, B_INPUT); break;
    case MV_FG_BUFFER_QUEUE_UNQUEUED_TO_INPUT: move_all(s, B_IDLE, B_INPUT); break;
    case MV_FG_BUFFER_QUEUE_ALL_DISCARD: move_all(s, B_INPUT, B_IDLE); move_all(s, B_OUTPUT, B_IDLE); break;
    default: RET(MV_FG_ERR_INVALID_PARAMETER);
    }
    RET(MV_FG_SUCCESS);
}

/* Uses the caller's announced buffers if there are any, else makes SetBufferNum driver buffers,
 * all queued. Frames from the previous run's driver buffers are gone. */
int MV_FG_StartAcquisition(void *hStream)
{
    stream_t *s; buf_t **pp; int user = 0; uint32_t payload; grab_arg *a;
    LOCK();
    if (!(s = find_stream(hStream))) RET(MV_FG_ERR_INVALID_HANDLE);
    if (s->acq) RET(MV_FG_ERR_CALLORDER);
    for (pp = &s->bufs; *pp;) {
        buf_t *b = *pp;
        if (b->driver) { *pp = b->next; free(b->data); free(b); }
        else { user = 1; pp = &b->next; }
    }
    payload = payload_of(&g_cams[s->cam]);
    for (uint32_t i = 0; !user && i < s->bufnum; i++) {
        unsigned char *d = calloc(1, payload);
        buf_t *b = d ? add_buf(s, d, payload, NULL, 1) : NULL;
        if (!b) { free(d); RET(MV_FG_ERR_OUT_OF_MEMORY); }
        set_state(b, B_INPUT);
    }
    if (!(a = malloc(sizeof *a))) RET(MV_FG_ERR_OUT_OF_MEMORY);
    s->acq = 1; s->gen++; s->next_id = 0;
    a->s = s; a->gen = s->gen;
    if (pthread_create(&s->thr, NULL, grab_main, a) != 0) { s->acq = 0; free(a); RET(MV_FG_ERR_RESOURCE_EXHAUSTED); }
    s->thr_on = 1;
    RET(MV_FG_SUCCESS);
}

int MV_FG_StopAcquisition(void *hStream)
{
    stream_t *s;
    LOCK();
    if (!(s = find_stream(hStream))) RET(MV_FG_ERR_INVALID_HANDLE);
    if (!s->acq) RET(MV_FG_ERR_CALLORDER);
    stop_locked(s);
    RET(MV_FG_SUCCESS);
}

/* Takes the oldest filled buffer, waiting up to nTimeout ms. Filled buffers stay fetchable
 * after StopAcquisition; with none left and no acquisition the answer is MV_FG_ERR_CALLORDER. */
static int fetch_locked(void *hStream, uint32_t nTimeout, stream_t **ps, buf_t **pb)
{
    stream_t *s = find_stream(hStream); struct timespec dl; int waited = 0;
    if (!s) return MV_FG_ERR_INVALID_HANDLE;
    if (s->fcb) return MV_FG_ERR_CALLORDER;              /* frames go to the callback */
    if (s->strategy == MV_FG_GrabStrategy_UpcomingImage) move_all(s, B_OUTPUT, B_INPUT);
    clock_gettime(CLOCK_REALTIME, &dl);
    dl.tv_sec += nTimeout / 1000;
    dl.tv_nsec += (long)(nTimeout % 1000) * 1000000L;
    if (dl.tv_nsec >= 1000000000L) { dl.tv_sec++; dl.tv_nsec -= 1000000000L; }
    for (;;) {
        buf_t *b = oldest(s, B_OUTPUT);
        if (b) { set_state(b, B_USER); *ps = s; *pb = b; return MV_FG_SUCCESS; }
        if (!s->acq) return waited ? MV_FG_ERR_ABORT : MV_FG_ERR_CALLORDER;
        if (pthread_cond_timedwait(&g_cond, &g_lock, &dl) == ETIMEDOUT && !oldest(s, B_OUTPUT))
            return MV_FG_ERR_TIMEOUT;
        waited = 1;
        if (find_stream(hStream) != s) return MV_FG_ERR_ABORT;  /* closed meanwhile */
    }
}

int MV_FG_GetFrameBuffer(void *hStream, MV_FG_BUFFER_INFO *info, uint32_t nTimeout)
{
    stream_t *s; buf_t *b; int r;
    if (!info) return MV_FG_ERR_INVALID_PARAMETER;
    LOCK();
    if ((r = fetch_locked(hStream, nTimeout, &s, &b)) == MV_FG_SUCCESS) make_info(s, b, info);
    RET(r);
}

int MV_FG_GetImageBuffer(void *hStream, void **phBuffer, uint32_t nTimeout)
{
    stream_t *s; buf_t *b; int r;
    if (!phBuffer) return MV_FG_ERR_INVALID_PARAMETER;
    LOCK();
    if ((r = fetch_locked(hStream, nTimeout, &s, &b)) == MV_FG_SUCCESS) *phBuffer = (void *)b->h;
    RET(r);
}

/* Buffers are found by info->pBuffer. */
int MV_FG_ReleaseFrameBuffer(void *hStream, MV_FG_BUFFER_INFO *info)
{
    stream_t *s; buf_t *b;
    if (!info) return MV_FG_ERR_INVALID_PARAMETER;
    LOCK();
    if (!(s = find_stream(hStream))) RET(MV_FG_ERR_INVALID_HANDLE);
    if (!(b = find_buf_addr(s, info->pBuffer))) RET(MV_FG_ERR_INVALID_BUFFER);
    if (b->state != B_USER) RET(MV_FG_ERR_CALLORDER);
    set_state(b, B_INPUT);
    RET(MV_FG_SUCCESS);
}

int MV_FG_GetBufferChunkData(void *hStream, MV_FG_BUFFER_INFO *info, uint32_t nIndex, MV_FG_CHUNK_DATA_INFO *chunk)
{
    stream_t *s; buf_t *b;
    if (!info || !chunk) return MV_FG_ERR_INVALID_PARAMETER;
    LOCK();
    if (!(s = find_stream(hStream))) RET(MV_FG_ERR_INVALID_HANDLE);
    if (!(b = find_buf_addr(s, info->pBuffer))) RET(MV_FG_ERR_INVALID_BUFFER);
    if (b->state != B_USER || !b->filled) RET(MV_FG_ERR_NO_DATA);
    if (nIndex >= NUM_CHUNKS) RET(MV_FG_ERR_INVALID_INDEX);
    chunk->pChunkData = b->chunk[nIndex]; chunk->nChunkID = nIndex + 1; chunk->nChunkLen = 8;
    RET(MV_FG_SUCCESS);
}

int MV_FG_GetBufferInfo(void *hBuffer, MV_FG_BUFFER_INFO *info)
{
    buf_t *b;
    if (!info) return MV_FG_ERR_INVALID_PARAMETER;
    LOCK();
    if (!(b = find_buf((uintptr_t)hBuffer))) RET(MV_FG_ERR_INVALID_BUFFER);
    make_info(b->st, b, info);
    RET(MV_FG_SUCCESS);
}

/* Queues an announced buffer that is neither queued nor filled-and-waiting. */
int MV_FG_QueueBuffer(void *hBuffer)
{
    buf_t *b;
    LOCK();
    if (!(b = find_buf((uintptr_t)hBuffer))) RET(MV_FG_ERR_INVALID_BUFFER);
    if (b->state != B_IDLE && b->state != B_USER) RET(MV_FG_ERR_CALLORDER);
    set_state(b, B_INPUT);
    RET(MV_FG_SUCCESS);
}

/* ---- event and exception callbacks, on a card, camera or stream handle ---- */

int MV_FG_RegisterEventCallBack(void *hPort, const char *name, event_cb_t cb, void *pUser)
{
    port_cbs *p; int e;
    LOCK();
    if (!(p = find_port(hPort))) RET(MV_FG_ERR_INVALID_HANDLE);
    for (e = 0; e < 2; e++) if (name && strcmp(name, EVENT_NAMES[e]) == 0) break;
    if (e == 2) RET(MV_FG_ERR_INVALID_PARAMETER);        /* not an event the stand-in raises */
    p->ev[e] = cb; p->ev_user[e] = pUser;
    RET(MV_FG_SUCCESS);
}

/* Raised for a camera and its stream when the camera is lost (its card closed while it is open). */
int MV_FG_RegisterExceptionCallBack(void *hPort, except_cb_t cb, void *pUser)
{
    port_cbs *p;
    LOCK();
    if (!(p = find_port(hPort))) RET(MV_FG_ERR_INVALID_HANDLE);
    p->ex = cb; p->ex_user = pUser;
    RET(MV_FG_SUCCESS);
}

int fg_is_open_port(void *h)
{
    int r;
    LOCK(); r = find_port(h) != NULL; UNLOCK();
    return r;
}
