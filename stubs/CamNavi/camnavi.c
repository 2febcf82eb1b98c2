/*
 * Stand-in for the camera library CamNavi.dll (cameras and frame-grabber card). It is not the
 * maker's library: it simulates the cameras and the card that a plain-text setup file lists, so
 * that CamNaviCtrl and the programs run without the hardware. The setup file is the one that
 * CAMNAVI_CONFIG names, else camnavi.conf beside this library; CAMNAVI_UNPLUG names a file whose
 * presence unplugs the cameras; with CAMNAVI_TRACE set, node writes and commands go to stderr.
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <math.h>
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>
#include <unistd.h>

/* GC_ERROR */
enum { OK = 0, ERR_RESOURCE_IN_USE = -1004, ERR_INVALID_HANDLE = -1006, ERR_INVALID_ID = -1007,
       ERR_INVALID_PARAMETER = -1009, ERR_BUFFER_TOO_SMALL = -1016, ERR_INVALID_INDEX = -1017,
       ERR_INVALID_VALUE = -1019 };
/* EFeatureType */
enum { T_INT = 0, T_BOOL = 1, T_COMMAND = 2, T_FLOAT = 3, T_STRING = 4, T_CATEGORY = 6, T_ENUM = 7,
       T_UNKNOWN = 8 };
/* what a node does beside holding its value */
enum { R_NONE, R_PAYLOAD, R_ACQSTART, R_ACQSTOP, R_DI_INVERT };
/* listeners, in the order of EVENT_TYPE */
enum { EV_CONNECT, EV_DISCONNECT, EV_IMAGE, EV_DI, EV_COUNT };
/* image buffer states */
enum { B_FREE, B_QUEUED, B_HANDED };

#define NAMELEN 64
#define PORTS 4
#define DEFAULT_BUFFERS 16

typedef void (*Listener)(void *pEvtData, void *pUsrParam);
typedef struct Camera Camera;
typedef struct Port Port;
typedef struct Section { struct Node *nodes; int count; } Section;

typedef struct Node {
    char name[NAMELEN];
    int type, role, done, nallowed, nfeats;
    int64_t ival, imin, imax, iinc;   /* int, enum, bool; imax is a string's max length */
    double fval, fmin, fmax, finc;
    int64_t *allowed;                 /* enum */
    char *sval;                       /* string */
    char **feats;                     /* category */
    const char *owner;                /* camera ID, port or "card", for the trace */
    Section *section;                 /* where a category's features are */
    Camera *cam;
    Port *port;
} Node;

struct Port { Section s; Camera *cam; unsigned no; char label[NAMELEN + 8]; };

typedef struct Image { Camera *cam; uint8_t *data; uint32_t size; int state; uint64_t seq; } Image;

typedef struct Card {
    Section conf;
    struct { uint64_t addr; uint32_t value; } *regs;
    int nregs;
    uint8_t *info[2];
    intptr_t infolen[2];
} Card;

typedef struct Manager { Camera *cams; int ncams; Card card; } Manager;

struct Camera {
    char id[NAMELEN];
    Section conf;
    Port di[PORTS], cnt[PORTS];
    Manager *mgr;
    pthread_mutex_t lock;
    pthread_cond_t cond;
    pthread_t thread;
    int sending, running, stop, watching;
    uint64_t wanted, captured, k, seq;
    uint32_t nbuf, bufsize, nalloc, rows;
    Image *bufs;
    Listener listener[EV_COUNT];
    void *user[EV_COUNT];
};

typedef struct DiSnap { uint32_t state[PORTS], edge[PORTS]; } DiSnap;

static const char *const TYPES[] = { "int", "bool", "command", "float", "string", "", "category", "enum" };
static const char *const DI_NODES[] = { "enum Interrupt 0 0 1", "enum Invert 0 0 1",
    "enum IntTriggerEdge 1 1 2 3", "enum ToeTriggerEdge 1 1 2 3", "int Debouncer 0 0 255 1",
    "bool InputValue 0" };
static const char *const CNT_NODES[] = { "enum Mode 0 0 1 2", "enum Invert 0 0 1",
    "enum TriggerEdge 1 1 2 3", "int Delay 0 0 65535 1", "int PulseWidth 1 1 65535 1",
    "bool OutputValue 0" };
enum { DI_INTERRUPT, DI_INVERT, DI_INTEDGE, DI_TOEEDGE, DI_DEBOUNCER, DI_INPUT };
enum { CNT_MODE, CNT_INVERT, CNT_EDGE, CNT_DELAY, CNT_PULSE, CNT_OUTPUT };

/* ---------------------------------------------------------------- setup file */

static char *tok(char **save) { return strtok_r(NULL, " \t\r\n", save); }
static int64_t inum(char **save) { char *a = tok(save); return a ? strtoll(a, NULL, 0) : 0; }
static double fnum(char **save) { char *a = tok(save); return a ? strtod(a, NULL) : 0; }

/* Adds the node that a line "<type> <name> <values...>" describes; the line is cut up. */
static int add_node(Section *s, char *line)
{
    char *save, *kw = strtok_r(line, " \t\r\n", &save), *name = tok(&save), *a;
    int t = T_UNKNOWN;
    for (int i = 0; kw && i < (int)(sizeof TYPES / sizeof *TYPES); i++)
        if (*TYPES[i] && !strcmp(kw, TYPES[i])) t = i;
    if (t == T_UNKNOWN || !name) return -1;
    s->nodes = realloc(s->nodes, (s->count + 1) * sizeof(Node));
    Node *n = memset(&s->nodes[s->count++], 0, sizeof(Node));
    snprintf(n->name, NAMELEN, "%s", name);
    n->type = t;
    switch (t) {
    case T_INT: n->ival = inum(&save); n->imin = inum(&save); n->imax = inum(&save); n->iinc = inum(&save); break;
    case T_FLOAT: n->fval = fnum(&save); n->fmin = fnum(&save); n->fmax = fnum(&save); n->finc = fnum(&save); break;
    case T_BOOL: n->ival = inum(&save) != 0; break;
    case T_STRING: n->imax = inum(&save); a = tok(&save); n->sval = strdup(a ? a : ""); break;
    case T_ENUM:
        n->ival = inum(&save);
        while ((a = tok(&save))) {
            n->allowed = realloc(n->allowed, (n->nallowed + 1) * sizeof(int64_t));
            n->allowed[n->nallowed++] = strtoll(a, NULL, 0);
        }
        break;
    case T_CATEGORY:
        while ((a = tok(&save))) {
            n->feats = realloc(n->feats, (n->nfeats + 1) * sizeof(char *));
            n->feats[n->nfeats++] = strdup(a);
        }
        break;
    }
    return 0;
}

/* Points the nodes of a section, now at their final place, at their owner. */
static void own(Section *s, const char *owner, Camera *cam, Port *port)
{
    for (int i = 0; i < s->count; i++) {
        Node *n = &s->nodes[i];
        n->owner = owner; n->section = s; n->cam = cam; n->port = port;
        if (cam && !port && n->type == T_INT && !strcmp(n->name, "PayloadSize")) n->role = R_PAYLOAD;
        if (cam && !port && n->type == T_COMMAND && !strcmp(n->name, "AcquisitionStart")) n->role = R_ACQSTART;
        if (cam && !port && n->type == T_COMMAND && !strcmp(n->name, "AcquisitionStop")) n->role = R_ACQSTOP;
    }
}

static void make_port(Port *p, Camera *c, unsigned no, const char *kind, const char *const *lines)
{
    char line[128];
    p->cam = c; p->no = no;
    snprintf(p->label, sizeof p->label, "%s %s%u", c->id, kind, no);
    for (int i = 0; i < 6; i++) add_node(&p->s, strcpy(line, lines[i]));
    own(&p->s, p->label, c, p);
}

static void setup_path(char *out, size_t size)
{
    Dl_info info;
    const char *env = getenv("CAMNAVI_CONFIG");
    if (env && *env) { snprintf(out, size, "%s", env); return; }
    out[0] = 0;
    if (dladdr((void *)setup_path, &info) && info.dli_fname && strrchr(info.dli_fname, '/'))
        snprintf(out, size, "%.*s", (int)(strrchr(info.dli_fname, '/') - info.dli_fname + 1), info.dli_fname);
    strncat(out, "camnavi.conf", size - strlen(out) - 1);
}

/* ---------------------------------------------------------------- manager */

void *CN_CreateCamManager(void)
{
    char path[4096], line[1024], copy[1024];
    setup_path(path, sizeof path);
    FILE *f = fopen(path, "r");
    if (!f) { fprintf(stderr, "CamNavi stand-in: cannot read the setup file %s\n", path); return NULL; }
    Manager *m = calloc(1, sizeof *m);
    Section *cur = NULL;
    int lineno = 0;
    while (fgets(line, sizeof line, f)) {
        char *save, *kw = strtok_r(strcpy(copy, line), " \t\r\n", &save), *id;
        lineno++;
        if (!kw || *kw == '#') continue;
        if (!strcmp(kw, "camera") && (id = tok(&save))) {
            m->cams = realloc(m->cams, (m->ncams + 1) * sizeof(Camera));
            Camera *c = memset(&m->cams[m->ncams++], 0, sizeof(Camera));
            snprintf(c->id, NAMELEN, "%s", id);
            cur = &c->conf;
        } else if (!strcmp(kw, "card")) {
            cur = &m->card.conf;
        } else if (!cur || add_node(cur, line) != 0) {
            fprintf(stderr, "CamNavi stand-in: %s:%d: not understood\n", path, lineno);
        }
    }
    fclose(f);
    for (int i = 0; i < m->ncams; i++) {
        Camera *c = &m->cams[i];
        c->mgr = m;
        c->nbuf = DEFAULT_BUFFERS;
        pthread_mutex_init(&c->lock, NULL);
        pthread_cond_init(&c->cond, NULL);
        own(&c->conf, c->id, c, NULL);
        for (unsigned p = 0; p < PORTS; p++) {
            make_port(&c->di[p], c, p, "DI", DI_NODES);
            c->di[p].s.nodes[DI_INVERT].role = R_DI_INVERT;
            make_port(&c->cnt[p], c, p, "Counter", CNT_NODES);
        }
    }
    own(&m->card.conf, "card", NULL, NULL);
    return m;
}

uint32_t CN_GetNumCameras(Manager *m) { return m ? (uint32_t)m->ncams : 0; }

int CN_GetCameraID(Manager *m, uint32_t index, char *id, uint32_t *size)
{
    if (!m || index >= (uint32_t)m->ncams) {
        if (id) id[0] = 0;
        if (size) *size = 0;
        return ERR_INVALID_INDEX;
    }
    if (id) strcpy(id, m->cams[index].id);
    if (size) *size = (uint32_t)strlen(m->cams[index].id) + 1;
    return OK;
}

static Camera *find_camera(Manager *m, const char *id)
{
    for (int i = 0; m && id && i < m->ncams; i++)
        if (!strcmp(m->cams[i].id, id)) return &m->cams[i];
    return NULL;
}

void *CN_GetCamera(Manager *m, const char *id) { return find_camera(m, id); }

int CN_StopAcq(Camera *c);

int CN_ReleaseCamera(Manager *m, const char *id)
{
    Camera *c = find_camera(m, id);
    if (!c) return ERR_INVALID_ID;
    return CN_StopAcq(c);
}

/* ---------------------------------------------------------------- events */

static void fire(Camera *c, int ev, void *data)
{
    pthread_mutex_lock(&c->lock);
    Listener fn = c->listener[ev];
    void *user = c->user[ev];
    pthread_mutex_unlock(&c->lock);
    if (fn) fn(data, user);
}

/* Looks every 100 ms for the file that CAMNAVI_UNPLUG names: while it exists the camera is out. */
static void *watch_plug(void *arg)
{
    Camera *c = arg;
    const char *path = getenv("CAMNAVI_UNPLUG");
    int unplugged = access(path, F_OK) == 0;
    for (;;) {
        usleep(100000);
        int now = access(path, F_OK) == 0;
        if (now != unplugged) fire(c, (unplugged = now) ? EV_DISCONNECT : EV_CONNECT, NULL);
    }
    return NULL;
}

int CN_RegEventListener(Camera *c, uint32_t type, Listener fn, void *user)
{
    int ev = type == 2001 ? EV_CONNECT : type == 2002 ? EV_DISCONNECT : type == 2003 ? EV_IMAGE
           : type == 3001 ? EV_DI : -1;
    if (!c) return ERR_INVALID_HANDLE;
    if (ev < 0) return ERR_INVALID_PARAMETER;
    pthread_mutex_lock(&c->lock);
    c->listener[ev] = fn;
    c->user[ev] = user;
    int watch = (ev == EV_CONNECT || ev == EV_DISCONNECT) && !c->watching && getenv("CAMNAVI_UNPLUG");
    if (watch) c->watching = 1;
    pthread_mutex_unlock(&c->lock);
    if (watch) {
        pthread_t t;
        pthread_create(&t, NULL, watch_plug, c);
        pthread_detach(t);
    }
    return OK;
}

/* ---------------------------------------------------------------- nodes */

static Node *find(Section *s, const char *name, int type)
{
    for (int i = 0; s && name && i < s->count; i++)
        if (!strcmp(s->nodes[i].name, name) && (type < 0 || s->nodes[i].type == type)) return &s->nodes[i];
    return NULL;
}

static Node *typed(Node *n, int type) { return n && n->type == type ? n : NULL; }

static void trace(const Node *n)
{
    if (!getenv("CAMNAVI_TRACE")) return;
    switch (n->type) {
    case T_COMMAND: fprintf(stderr, "%s: %s executed\n", n->owner, n->name); break;
    case T_FLOAT: fprintf(stderr, "%s: %s = %g\n", n->owner, n->name, n->fval); break;
    case T_STRING: fprintf(stderr, "%s: %s = %s\n", n->owner, n->name, n->sval); break;
    case T_BOOL: fprintf(stderr, "%s: %s = %s\n", n->owner, n->name, n->ival ? "true" : "false"); break;
    default: fprintf(stderr, "%s: %s = %lld\n", n->owner, n->name, (long long)n->ival);
    }
}

/* A DI's level is low, so its InputValue is its Invert; a flip raises the interrupt it is set for. */
static void invert_changed(Port *p)
{
    Node *in = &p->s.nodes[DI_INPUT];
    int64_t now = p->s.nodes[DI_INVERT].ival != 0;
    if (in->ival == now) return;
    in->ival = now;
    uint32_t edge = now ? 1 : 2;
    if (p->s.nodes[DI_INTERRUPT].ival != 1 || !(p->s.nodes[DI_INTEDGE].ival & edge)) return;
    DiSnap snap;
    for (unsigned i = 0; i < PORTS; i++) {
        snap.state[i] = (uint32_t)p->cam->di[i].s.nodes[DI_INPUT].ival;
        snap.edge[i] = i == p->no ? edge : 0;
    }
    fire(p->cam, EV_DI, &snap);
}

static int64_t payload(Camera *c)
{
    Node *w = find(&c->conf, "Width", T_INT), *h = find(&c->conf, "Height", T_INT);
    Node *pf = find(&c->conf, "PixelFormat", T_ENUM);
    int64_t bytes = pf ? (((pf->ival >> 16) & 0xff) + 7) / 8 : 1;
    return (w ? w->ival : 0) * (h ? h->ival : 0) * bytes;
}

void *CN_GetCameraConfigure(Camera *c) { return c ? &c->conf : NULL; }
void *CN_GetCardConfigure(Camera *c) { return c ? &c->mgr->card.conf : NULL; }

void *CN_GetCameraWidth(Section *s) { return find(s, "Width", T_INT); }
void *CN_GetCameraHeight(Section *s) { return find(s, "Height", T_INT); }
void *CN_GetCameraPayloadSize(Section *s) { return find(s, "PayloadSize", T_INT); }
void *CN_GetCameraSCPPacketSize(Section *s) { return find(s, "GevSCPSPacketSize", T_INT); }
void *CN_GetCameraTLParamsLocked(Section *s) { return find(s, "TLParamsLocked", T_INT); }
void *CN_GetCameraPixelFormat(Section *s) { return find(s, "PixelFormat", T_ENUM); }
void *CN_GetCameraAcquisitionMode(Section *s) { return find(s, "AcquisitionMode", T_ENUM); }
void *CN_GetCameraAcquisitionStart(Section *s) { return find(s, "AcquisitionStart", T_COMMAND); }
void *CN_GetCameraAcquisitionStop(Section *s) { return find(s, "AcquisitionStop", T_COMMAND); }

void *CN_GetCameraCategoryNode(Section *s, const char *name) { return find(s, name, T_CATEGORY); }
void *CN_GetCameraBoolNode(Section *s, const char *name) { return find(s, name, T_BOOL); }
void *CN_GetCameraEnumNode(Section *s, const char *name) { return find(s, name, T_ENUM); }
void *CN_GetCameraIntNode(Section *s, const char *name) { return find(s, name, T_INT); }
void *CN_GetCameraFloatNode(Section *s, const char *name) { return find(s, name, T_FLOAT); }
void *CN_GetCameraComdNode(Section *s, const char *name) { return find(s, name, T_COMMAND); }
void *CN_GetCameraStringNode(Section *s, const char *name) { return find(s, name, T_STRING); }
void *CN_GetCardCategoryNode(Section *s, const char *name) { return find(s, name, T_CATEGORY); }
void *CN_GetCardBoolNode(Section *s, const char *name) { return find(s, name, T_BOOL); }
void *CN_GetCardEnumNode(Section *s, const char *name) { return find(s, name, T_ENUM); }
void *CN_GetCardIntNode(Section *s, const char *name) { return find(s, name, T_INT); }
void *CN_GetCardFloatNode(Section *s, const char *name) { return find(s, name, T_FLOAT); }
void *CN_GetCardComdNode(Section *s, const char *name) { return find(s, name, T_COMMAND); }
void *CN_GetCardStringNode(Section *s, const char *name) { return find(s, name, T_STRING); }

static Port *port(Port *ports, uint32_t no) { return no < PORTS ? &ports[no] : NULL; }
void *CN_GetDigitalInput(Camera *c, uint32_t no) { return c ? port(c->di, no) : NULL; }
void *CN_GetCounter(Camera *c, uint32_t no) { return c ? port(c->cnt, no) : NULL; }
static Node *port_node(Port *p, int i) { return p ? &p->s.nodes[i] : NULL; }
void *CN_GetDiInterrupt(Port *p) { return port_node(p, DI_INTERRUPT); }
void *CN_GetDiInvert(Port *p) { return port_node(p, DI_INVERT); }
void *CN_GetDiIntTriggerEdge(Port *p) { return port_node(p, DI_INTEDGE); }
void *CN_GetDiToeTriggerEdge(Port *p) { return port_node(p, DI_TOEEDGE); }
void *CN_GetDiDebouncer(Port *p) { return port_node(p, DI_DEBOUNCER); }
void *CN_GetDiInputValue(Port *p) { return port_node(p, DI_INPUT); }
void *CN_GetCntMode(Port *p) { return port_node(p, CNT_MODE); }
void *CN_GetCntInvert(Port *p) { return port_node(p, CNT_INVERT); }
void *CN_GetCntTriggerEdge(Port *p) { return port_node(p, CNT_EDGE); }
void *CN_GetCntDelay(Port *p) { return port_node(p, CNT_DELAY); }
void *CN_GetCntPulseWidth(Port *p) { return port_node(p, CNT_PULSE); }
void *CN_GetCntOutputValue(Port *p) { return port_node(p, CNT_OUTPUT); }

uint32_t CN_GetDiSnapState(DiSnap *s, uint32_t no) { return s && no < PORTS ? s->state[no] : 0; }
uint32_t CN_GetDiSnapTriggerEdge(DiSnap *s, uint32_t no) { return s && no < PORTS ? s->edge[no] : 0; }

uint32_t CN_GetNumFeatures(Node *n) { return (n = typed(n, T_CATEGORY)) ? (uint32_t)n->nfeats : 0; }

int CN_GetFeatureName(Node *n, uint32_t index, char *name, uint32_t size)
{
    if (!(n = typed(n, T_CATEGORY))) return ERR_INVALID_HANDLE;
    if (index >= (uint32_t)n->nfeats) return ERR_INVALID_INDEX;
    if (!name || strlen(n->feats[index]) >= size) return ERR_BUFFER_TOO_SMALL;
    strcpy(name, n->feats[index]);
    return OK;
}

int CN_GetFeatureType(Node *n, uint32_t index)
{
    Node *f = (n = typed(n, T_CATEGORY)) && index < (uint32_t)n->nfeats ? find(n->section, n->feats[index], -1) : NULL;
    return f ? f->type : T_UNKNOWN;
}

int CN_SetBoolValue(Node *n, int value)
{
    if (!(n = typed(n, T_BOOL))) return ERR_INVALID_HANDLE;
    n->ival = value != 0;
    trace(n);
    return OK;
}

int CN_GetBoolValue(Node *n) { return (n = typed(n, T_BOOL)) ? n->ival != 0 : 0; }

int CN_SetEnumValue(Node *n, int64_t value)
{
    if (!(n = typed(n, T_ENUM))) return ERR_INVALID_HANDLE;
    int i = 0;
    while (i < n->nallowed && n->allowed[i] != value) i++;
    if (i == n->nallowed) return ERR_INVALID_VALUE;
    n->ival = value;
    trace(n);
    if (n->role == R_DI_INVERT) invert_changed(n->port);
    return OK;
}

int64_t CN_GetEnumValue(Node *n) { return (n = typed(n, T_ENUM)) ? n->ival : 0; }

int CN_SetIntValue(Node *n, int64_t value)
{
    if (!(n = typed(n, T_INT))) return ERR_INVALID_HANDLE;
    if (value < n->imin || value > n->imax || (n->iinc > 0 && (value - n->imin) % n->iinc))
        return ERR_INVALID_VALUE;
    n->ival = value;
    trace(n);
    return OK;
}

int64_t CN_GetIntValue(Node *n)
{
    if (!(n = typed(n, T_INT))) return 0;
    return n->role == R_PAYLOAD ? payload(n->cam) : n->ival;
}

int64_t CN_GetIntMax(Node *n) { return (n = typed(n, T_INT)) ? n->imax : 0; }
int64_t CN_GetIntMin(Node *n) { return (n = typed(n, T_INT)) ? n->imin : 0; }
int64_t CN_GetIntInc(Node *n) { return (n = typed(n, T_INT)) ? n->iinc : 0; }

int CN_SetFloatValue(Node *n, double value)
{
    if (!(n = typed(n, T_FLOAT))) return ERR_INVALID_HANDLE;
    double steps = n->finc > 0 ? (value - n->fmin) / n->finc : 0;
    if (value < n->fmin || value > n->fmax || fabs(steps - round(steps)) > 1e-9) return ERR_INVALID_VALUE;
    n->fval = value;
    trace(n);
    return OK;
}

double CN_GetFloatValue(Node *n) { return (n = typed(n, T_FLOAT)) ? n->fval : 0; }
double CN_GetFloatMax(Node *n) { return (n = typed(n, T_FLOAT)) ? n->fmax : 0; }
double CN_GetFloatMin(Node *n) { return (n = typed(n, T_FLOAT)) ? n->fmin : 0; }
double CN_GetFloatInc(Node *n) { return (n = typed(n, T_FLOAT)) ? n->finc : 0; }

int CN_SetComdExecute(Node *n)
{
    if (!(n = typed(n, T_COMMAND))) return ERR_INVALID_HANDLE;
    if (n->role == R_ACQSTART || n->role == R_ACQSTOP) {
        pthread_mutex_lock(&n->cam->lock);
        n->cam->sending = n->role == R_ACQSTART;
        pthread_mutex_unlock(&n->cam->lock);
    }
    n->done = 1;
    trace(n);
    return OK;
}

int CN_GetComdIsDone(Node *n) { return (n = typed(n, T_COMMAND)) ? n->done : 0; }

int CN_SetStringValue(Node *n, const char *value, uint64_t size)
{
    if (!(n = typed(n, T_STRING)) || !value) return ERR_INVALID_HANDLE;
    size_t len = strnlen(value, size);
    if ((int64_t)len > n->imax) return ERR_INVALID_VALUE;
    free(n->sval);
    n->sval = strndup(value, len);
    trace(n);
    return OK;
}

int CN_GetStringValue(Node *n, char *buffer, uint64_t *size)
{
    if (!(n = typed(n, T_STRING)) || !size) return ERR_INVALID_HANDLE;
    size_t need = strlen(n->sval) + 1;
    if (!buffer) { *size = need; return OK; }
    if (*size == 0) return ERR_BUFFER_TOO_SMALL;
    size_t len = need <= *size ? need - 1 : *size - 1;
    memcpy(buffer, n->sval, len);
    buffer[len] = 0;
    *size = len + 1;
    return OK;
}

int64_t CN_GetStringMaxLength(Node *n) { return (n = typed(n, T_STRING)) ? n->imax : 0; }

/* ---------------------------------------------------------------- card */

/* The index of the register at this address, or nregs when none was written there. */
static int reg_index(const Card *card, uint64_t addr)
{
    int i = 0;
    while (i < card->nregs && card->regs[i].addr != addr) i++;
    return i;
}

int CN_WriteRegData(Card *card, uint64_t addr, uint32_t *buffer, uint64_t *size)
{
    if (!card || !buffer) return ERR_INVALID_PARAMETER;
    int i = reg_index(card, addr);
    if (i == card->nregs) {
        card->regs = realloc(card->regs, (card->nregs + 1) * sizeof *card->regs);
        card->regs[card->nregs++].addr = addr;
    }
    card->regs[i].value = *buffer;
    if (size) *size = 4;
    return OK;
}

int CN_ReadRegData(Card *card, uint64_t addr, uint32_t *buffer, uint64_t *size)
{
    if (!card || !buffer) return ERR_INVALID_PARAMETER;
    int i = reg_index(card, addr);
    *buffer = i < card->nregs ? card->regs[i].value : 0;
    if (size) *size = 4;
    return OK;
}

static int info_index(int cmd) { return cmd == 1005 ? 0 : cmd == 1006 ? 1 : -1; }

int CN_WriteFrameGrabber(Camera *c, int cmd, int *type, const void *buffer, intptr_t *size)
{
    int i = info_index(cmd);
    if (!c) return ERR_INVALID_HANDLE;
    if (i < 0 || !buffer || !size || *size < 0) return ERR_INVALID_PARAMETER;
    Card *card = &c->mgr->card;
    card->info[i] = realloc(card->info[i], *size ? (size_t)*size : 1);
    memcpy(card->info[i], buffer, (size_t)*size);
    card->infolen[i] = *size;
    if (type) *type = 1;
    return OK;
}

int CN_ReadFrameGrabber(Camera *c, int cmd, int *type, void *buffer, intptr_t *size)
{
    int i = info_index(cmd);
    if (!c) return ERR_INVALID_HANDLE;
    if (i < 0 || !size) return ERR_INVALID_PARAMETER;
    Card *card = &c->mgr->card;
    if (!buffer || *size < card->infolen[i]) return ERR_BUFFER_TOO_SMALL;
    if (card->infolen[i]) memcpy(buffer, card->info[i], (size_t)card->infolen[i]);
    *size = card->infolen[i];
    if (type) *type = 1;
    return OK;
}

/* ---------------------------------------------------------------- acquisition */

static void deadline(struct timespec *t, uint64_t ms)
{
    clock_gettime(CLOCK_REALTIME, t);
    t->tv_sec += (time_t)(ms / 1000);
    t->tv_nsec += (long)(ms % 1000) * 1000000L;
    if (t->tv_nsec >= 1000000000L) { t->tv_sec++; t->tv_nsec -= 1000000000L; }
}

/* Host capture: every 100 ms that the camera sends, frame k fills a free buffer. */
static void *acquire(void *arg)
{
    Camera *c = arg;
    struct timespec t;
    pthread_mutex_lock(&c->lock);
    while (!c->stop && (c->wanted == 0 || c->captured < c->wanted)) {
        deadline(&t, 100);
        while (!c->stop && pthread_cond_timedwait(&c->cond, &c->lock, &t) != ETIMEDOUT) {}
        if (c->stop || !c->sending) continue;
        uint64_t k = c->k++;
        Image *img = NULL;
        for (uint32_t i = 0; !img && i < c->nalloc; i++)
            if (c->bufs[i].state == B_FREE) img = &c->bufs[i];
        if (!img) continue;
        uint32_t row = c->rows ? img->size / c->rows : 0;
        for (uint32_t y = 0; y < c->rows; y++)
            for (uint32_t i = 0; i < row; i++) img->data[y * row + i] = (uint8_t)(i + y + k);
        c->captured++;
        Listener fn = c->listener[EV_IMAGE];
        void *user = c->user[EV_IMAGE];
        if (fn) {
            img->state = B_HANDED;
            pthread_mutex_unlock(&c->lock);
            fn(img, user);
            pthread_mutex_lock(&c->lock);
        } else {
            img->state = B_QUEUED;
            img->seq = c->seq++;
            pthread_cond_broadcast(&c->cond);
        }
    }
    pthread_mutex_unlock(&c->lock);
    return NULL;
}

int CN_SetBuffer(Camera *c, uint32_t count, uint32_t size)
{
    if (!c) return ERR_INVALID_HANDLE;
    pthread_mutex_lock(&c->lock);
    int busy = c->running;
    if (!busy) { c->nbuf = count; c->bufsize = size; }
    pthread_mutex_unlock(&c->lock);
    return busy ? ERR_RESOURCE_IN_USE : OK;
}

int CN_StartAcq(Camera *c, uint64_t frames)
{
    if (!c) return ERR_INVALID_HANDLE;
    pthread_mutex_lock(&c->lock);
    if (c->running) { pthread_mutex_unlock(&c->lock); return ERR_RESOURCE_IN_USE; }
    uint32_t size = (uint32_t)payload(c);
    Node *h = find(&c->conf, "Height", T_INT);
    c->rows = h && h->ival > 0 ? (uint32_t)h->ival : 0;
    c->bufs = calloc(c->nbuf ? c->nbuf : 1, sizeof(Image));
    for (c->nalloc = 0; c->nalloc < c->nbuf; c->nalloc++) {
        Image *img = &c->bufs[c->nalloc];
        img->cam = c;
        img->size = size;
        img->data = malloc(c->bufsize > size ? c->bufsize : size ? size : 1);
    }
    c->wanted = frames == 0xFFFFFFFFu ? 0 : frames;
    c->captured = c->k = 0;
    c->stop = 0;
    c->running = 1;
    pthread_create(&c->thread, NULL, acquire, c);
    pthread_mutex_unlock(&c->lock);
    return OK;
}

int CN_StopAcq(Camera *c)
{
    if (!c) return ERR_INVALID_HANDLE;
    pthread_mutex_lock(&c->lock);
    int running = c->running;
    c->stop = 1;
    pthread_cond_broadcast(&c->cond);
    pthread_mutex_unlock(&c->lock);
    if (!running) return OK;
    pthread_join(c->thread, NULL);
    pthread_mutex_lock(&c->lock);
    for (uint32_t i = 0; i < c->nalloc; i++) free(c->bufs[i].data);
    free(c->bufs);
    c->bufs = NULL;
    c->nalloc = 0;
    c->running = 0;
    pthread_mutex_unlock(&c->lock);
    return OK;
}

void *CN_GetImage(Camera *c, uint64_t timeout)
{
    struct timespec t;
    Image *img = NULL;
    if (!c) return NULL;
    deadline(&t, timeout);
    pthread_mutex_lock(&c->lock);
    for (;;) {
        for (uint32_t i = 0; i < c->nalloc; i++)
            if (c->bufs[i].state == B_QUEUED && (!img || c->bufs[i].seq < img->seq)) img = &c->bufs[i];
        if (img || pthread_cond_timedwait(&c->cond, &c->lock, &t) == ETIMEDOUT) break;
    }
    if (img) img->state = B_HANDED;
    pthread_mutex_unlock(&c->lock);
    return img;
}

uint32_t CN_GetImageSize(Image *img) { return img ? img->size : 0; }
void *CN_GetImageBase(Image *img) { return img ? img->data : NULL; }

int CN_ReleaseImage(Image *img)
{
    if (!img) return ERR_INVALID_HANDLE;
    pthread_mutex_lock(&img->cam->lock);
    img->state = B_FREE;
    pthread_mutex_unlock(&img->cam->lock);
    return OK;
}
