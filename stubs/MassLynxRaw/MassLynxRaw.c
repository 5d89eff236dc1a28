/* Stand-in for the native MassLynxRaw library (the vendor DLL cannot be had). It implements the
 * entry points that 005's providers import, over a plain text raw folder format of its own:
 * <folder>/MassLynxRaw.txt, one record a line (numbers in C locale):
 *   acquisition <MassLynxAcquisitionType>        header <key> <text>
 *   function <MassLynxFunctionType> <MassLynxIonMode> <continuum 0/1> <low mass> <high mass>
 *   mrm <precursor> <product>                     (transition of the last function)
 *   scan <rt> <n> <m1> <i1> ... <mn> <in>        (scan of the last function)
 *   flags <f1> ... <fn>    item <scan item key> <text>   (for the last scan)
 *   channel <units> <description>   point <time> <intensity>   (analog trace)
 * The writer entry points write the same format. Drift and lock-mass data are not held. */
#include <math.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>

enum { OK, E_ARG, E_OPEN, E_FUNC, E_SCAN, E_CHAN, E_NODATA, E_SIZE, E_WRITE, E_FORMAT, E_NCODES };
static const char *messages[E_NCODES] = { "OK", "Invalid handle or argument", "Raw file not found or unreadable",
    "Function index out of range", "Scan index out of range", "Channel index out of range",
    "No data of this kind", "Array sizes differ", "Raw file cannot be written", "Bad raw file format" };

typedef struct { int n, cap; int *keys; char **vals; } params_t;
typedef struct { float rt; int n; float *m, *i; unsigned char *f; params_t items; } scan_t;
typedef struct { int type, ion, cont; float lo, hi; int ns, nm; scan_t *s; float *prec, *prod; } func_t;
typedef struct { char *units, *desc; int n; float *t, *i; } chan_t;
typedef struct { int refs, acq, nf, nc; func_t *f; chan_t *c; params_t hdr; char *path; } raw_t;
typedef struct { raw_t *raw; float *t, *i; char *str; } reader_t;
typedef struct { raw_t *raw; int n; float *m, *i; params_t cent, smooth; } proc_t;
typedef struct { FILE *fp; } writer_t;
typedef struct { int n; params_t *rows; char *text; } samples_t;

#define GROW(p, n) (p = realloc(p, sizeof(*(p)) * (size_t)((n) + 1)))

static void pset(params_t *p, int key, const char *val) {
    for (int k = 0; k < p->n; k++)
        if (p->keys[k] == key) { free(p->vals[k]); p->vals[k] = strdup(val); return; }
    GROW(p->keys, p->n); GROW(p->vals, p->n);
    p->keys[p->n] = key; p->vals[p->n++] = strdup(val);
}
static const char *pget(const params_t *p, int key) {
    for (int k = 0; k < p->n; k++) if (p->keys[k] == key) return p->vals[k];
    return NULL;
}
static void pfree(params_t *p) {
    for (int k = 0; k < p->n; k++) free(p->vals[k]);
    free(p->keys); free(p->vals); memset(p, 0, sizeof *p);
}
static void pcopy(params_t *dst, const params_t *src) { for (int k = 0; k < src->n; k++) pset(dst, src->keys[k], src->vals[k]); }

static char *rest(char *s) { while (*s == ' ' || *s == '\t') s++; s[strcspn(s, "\r\n")] = 0; return s; }

static void raw_release(raw_t *r) {
    if (!r || --r->refs > 0) return;
    for (int f = 0; f < r->nf; f++) {
        for (int s = 0; s < r->f[f].ns; s++) { scan_t *sc = &r->f[f].s[s]; free(sc->m); free(sc->i); free(sc->f); pfree(&sc->items); }
        free(r->f[f].s); free(r->f[f].prec); free(r->f[f].prod);
    }
    for (int c = 0; c < r->nc; c++) { free(r->c[c].units); free(r->c[c].desc); free(r->c[c].t); free(r->c[c].i); }
    free(r->f); free(r->c); pfree(&r->hdr); free(r->path); free(r);
}

static int raw_load(const char *path, raw_t **out) {
    char *name = malloc(strlen(path) + 20), *line = NULL, *p;
    size_t len = 0; int code = OK;
    sprintf(name, "%s/MassLynxRaw.txt", path);
    FILE *fp = fopen(name, "r");
    free(name);
    if (!fp) return E_OPEN;
    raw_t *r = calloc(1, sizeof *r);
    r->refs = 1; r->acq = 99; r->path = strdup(path);
    while (code == OK && getline(&line, &len, fp) > 0) {
        char word[16] = ""; int used = 0;
        if (sscanf(line, "%15s%n", word, &used) < 1) continue;
        p = line + used;
        func_t *fn = r->nf ? &r->f[r->nf - 1] : NULL;
        scan_t *sc = fn && fn->ns ? &fn->s[fn->ns - 1] : NULL;
        if (!strcmp(word, "acquisition")) r->acq = atoi(p);
        else if (!strcmp(word, "header")) { int key = (int)strtol(p, &p, 10); pset(&r->hdr, key, rest(p)); }
        else if (!strcmp(word, "function")) {
            GROW(r->f, r->nf); fn = &r->f[r->nf++]; memset(fn, 0, sizeof *fn);
            if (sscanf(p, "%d %d %d %f %f", &fn->type, &fn->ion, &fn->cont, &fn->lo, &fn->hi) != 5) code = E_FORMAT;
        } else if (!strcmp(word, "mrm") && fn) {
            GROW(fn->prec, fn->nm); GROW(fn->prod, fn->nm);
            fn->prec[fn->nm] = strtof(p, &p); fn->prod[fn->nm++] = strtof(p, &p);
        } else if (!strcmp(word, "scan") && fn) {
            GROW(fn->s, fn->ns); sc = &fn->s[fn->ns++]; memset(sc, 0, sizeof *sc);
            sc->rt = strtof(p, &p); sc->n = (int)strtol(p, &p, 10);
            sc->m = calloc(sc->n + 1, sizeof(float)); sc->i = calloc(sc->n + 1, sizeof(float)); sc->f = calloc(sc->n + 1, 1);
            for (int k = 0; k < sc->n; k++) { sc->m[k] = strtof(p, &p); sc->i[k] = strtof(p, &p); }
        } else if (!strcmp(word, "flags") && sc) { for (int k = 0; k < sc->n; k++) sc->f[k] = (unsigned char)strtol(p, &p, 10); }
        else if (!strcmp(word, "item") && sc) { int key = (int)strtol(p, &p, 10); pset(&sc->items, key, rest(p)); }
        else if (!strcmp(word, "channel")) {
            char units[64] = ""; int n = 0;
            sscanf(p, "%63s%n", units, &n);
            GROW(r->c, r->nc); chan_t *c = &r->c[r->nc++]; memset(c, 0, sizeof *c);
            c->units = strdup(units); c->desc = strdup(rest(p + n));
        } else if (!strcmp(word, "point") && r->nc) {
            chan_t *c = &r->c[r->nc - 1]; GROW(c->t, c->n); GROW(c->i, c->n);
            c->t[c->n] = strtof(p, &p); c->i[c->n++] = strtof(p, &p);
        } else code = E_FORMAT;
    }
    free(line); fclose(fp);
    if (code != OK) { raw_release(r); return code; }
    *out = r; return OK;
}

/* ---- codes and memory ---- */
int getErrorMessage(int code, char **msg) { *msg = strdup(code >= 0 && code < E_NCODES ? messages[code] : "Unknown error"); return OK; }
int releaseMemory(void *p) { free(p); return OK; }

/* ---- readers ---- */
static int reader_new(raw_t *r, reader_t **out) { reader_t *h = calloc(1, sizeof *h); h->raw = r; *out = h; return OK; }
int createRawReaderFromPath(const char *path, reader_t **out, int type) {
    raw_t *r; int code;
    if (!path || !out) return E_ARG;
    if ((code = raw_load(path, &r)) != OK) return code;
    return reader_new(r, out);
}
int createRawReaderFromReader(reader_t *src, reader_t **out, int type) {
    if (!src || !out) return E_ARG;
    src->raw->refs++;
    return reader_new(src->raw, out);
}
void destroyRawReader(reader_t *h) { if (h) { raw_release(h->raw); free(h->t); free(h->i); free(h->str); free(h); } }

static func_t *fnc(reader_t *h, int f) { return h && f >= 0 && f < h->raw->nf ? &h->raw->f[f] : NULL; }
static scan_t *scn(reader_t *h, int f, int s) { func_t *fn = fnc(h, f); return fn && s >= 0 && s < fn->ns ? &fn->s[s] : NULL; }
#define FUNC(h, f) func_t *fn = fnc(h, f); if (!fn) return E_FUNC
#define SCAN(h, f, s) FUNC(h, f); scan_t *sc = scn(h, f, s); if (!sc) return E_SCAN

int getFunctionCount(reader_t *h, int *n) { if (!h) return E_ARG; *n = h->raw->nf; return OK; }
int getScanCount(reader_t *h, int f, int *n) { FUNC(h, f); *n = fn->ns; return OK; }
int getMRMCount(reader_t *h, int f, int *n) { FUNC(h, f); *n = fn->nm; return OK; }
int isContinuum(reader_t *h, int f, int *b) { FUNC(h, f); *b = fn->cont != 0; return OK; }
int getFunctionType(reader_t *h, int f, int *t) { FUNC(h, f); *t = fn->type; return OK; }
int getIonMode(reader_t *h, int f, int *m) { FUNC(h, f); *m = fn->ion; return OK; }
int getAcquisitionType(reader_t *h, int *t) { if (!h) return E_ARG; *t = h->raw->acq; return OK; }
int getAcquisitionMassRange(reader_t *h, int f, int mrm, float *lo, float *hi) {
    FUNC(h, f);
    if (mrm > 0 && mrm <= fn->nm) { *lo = *hi = fn->prod[mrm - 1]; } else { *lo = fn->lo; *hi = fn->hi; }
    return OK;
}
int getAcquisitionTimeRange(reader_t *h, int f, float *start, float *end) {
    FUNC(h, f);
    *start = fn->ns ? fn->s[0].rt : 0; *end = fn->ns ? fn->s[fn->ns - 1].rt : 0;
    return OK;
}
int getRetentionTime(reader_t *h, int f, int s, float *rt) { SCAN(h, f, s); *rt = sc->rt; return OK; }
int getDriftTime(reader_t *h, int d, float *dt) { return h ? E_NODATA : E_ARG; }
int getDriftScanCount(reader_t *h, int f, int *n) { FUNC(h, f); *n = 0; return OK; }

static const char *ftypes[] = { "MS", "SIR", "DLY", "CAT", "OFF", "PAR", "DAU", "NL", "NG", "MRM", "Q1F", "MS2", "DAD", "TOF",
    "PSD", "TOFS", "TOFD", "MTOF", "TOFM", "TOFP", "ASVS", "ASMS", "ASVSIR", "ASMSIR", "QUADD", "ASBE", "ASB2E", "ASCNL",
    "ASMIKES", "ASMRM", "ASNRMS", "ASMRMQ" };
static const char *ions[] = { "EI+", "EI-", "CI+", "CI-", "FB+", "FB-", "TS+", "TS-", "ES+", "ES-", "AI+", "AI-", "LD+", "LD-" };
static int keep_str(reader_t *h, const char *s, char **out) { if (!h) return E_ARG; free(h->str); *out = h->str = strdup(s); return OK; }
int getFunctionTypeString(reader_t *h, int t, char **out) { return keep_str(h, t >= 200 && t < 232 ? ftypes[t - 200] : "", out); }
int getIonModeString(reader_t *h, int m, char **out) { return keep_str(h, m >= 100 && m < 114 ? ions[m - 100] : "", out); }

int getHeaderItemValue(reader_t *h, const int *items, int n, params_t *out) {
    if (!h || !out) return E_ARG;
    for (int k = 0; k < n; k++) { const char *v = pget(&h->raw->hdr, items[k]); pset(out, items[k], v ? v : ""); }
    return OK;
}
int getScanItemValue(reader_t *h, int f, int s, const int *items, int n, params_t *out) {
    SCAN(h, f, s);
    if (!out) return E_ARG;
    for (int k = 0; k < n; k++) { const char *v = pget(&sc->items, items[k]); pset(out, items[k], v ? v : ""); }
    return OK;
}
int getScanItemName(reader_t *h, const int *items, int n, params_t *out) {
    char name[32];
    if (!h || !out) return E_ARG;
    for (int k = 0; k < n; k++) { sprintf(name, "ITEM%d", items[k]); pset(out, items[k], name); }
    return OK;
}
int getScanItemsInFunction(reader_t *h, int f, params_t *out) {
    FUNC(h, f);
    if (!out) return E_ARG;
    for (int s = 0; s < fn->ns; s++) for (int k = 0; k < fn->s[s].items.n; k++) pset(out, fn->s[s].items.keys[k], "");
    return OK;
}

/* ---- scans (arrays stay owned by the file data) ---- */
int readScan(reader_t *h, int f, int s, float **m, float **i, int *n) { SCAN(h, f, s); *m = sc->m; *i = sc->i; *n = sc->n; return OK; }
int readScanFlags(reader_t *h, int f, int s, float **m, float **i, unsigned char **fl, int *n) {
    SCAN(h, f, s); *m = sc->m; *i = sc->i; *fl = sc->f; *n = sc->n; return OK;
}
int readDaughterScan(reader_t *h, int f, int s, float **m, float **i, float **prod, int *n, int *np) {
    SCAN(h, f, s); *m = sc->m; *i = sc->i; *n = sc->n; *prod = fn->prod; *np = fn->nm; return OK;
}
int readDriftScan(reader_t *h, int f, int s, int d, float **m, float **i, int *n) { SCAN(h, f, s); return E_NODATA; }
int readDriftScanIndex(reader_t *h, int f, int s, int d, int **m, float **i, int *n) { SCAN(h, f, s); return E_NODATA; }
int readDriftScanFlagsIndex(reader_t *h, int f, int s, int d, int **m, float **i, unsigned char **fl, int *n) { SCAN(h, f, s); return E_NODATA; }
int getDriftMassScale(reader_t *h, int f, int s, float **m, int *n, int *start) { SCAN(h, f, s); return E_NODATA; }
int getDriftMaxSize(reader_t *h, int f, int *n) { FUNC(h, f); *n = 0; return OK; }

/* ---- chromatograms: one time per scan, intensities trace after trace ---- */
static void chrom_alloc(reader_t *h, func_t *fn, int traces, float **t, float **i, int *n) {
    free(h->t); free(h->i);
    h->t = calloc(fn->ns + 1, sizeof(float)); h->i = calloc((size_t)fn->ns * traces + 1, sizeof(float));
    for (int s = 0; s < fn->ns; s++) h->t[s] = fn->s[s].rt;
    *t = h->t; *i = h->i; *n = fn->ns;
}
static int sum_chrom(reader_t *h, int f, float **t, float **i, int *n, int bpi) {
    FUNC(h, f);
    chrom_alloc(h, fn, 1, t, i, n);
    for (int s = 0; s < fn->ns; s++)
        for (int k = 0; k < fn->s[s].n; k++) {
            float v = fn->s[s].i[k];
            h->i[s] = bpi ? (v > h->i[s] ? v : h->i[s]) : h->i[s] + v;
        }
    return OK;
}
int readTICChromatogram(reader_t *h, int f, float **t, float **i, int *n) { return sum_chrom(h, f, t, i, n, 0); }
int readBPIChromatogram(reader_t *h, int f, float **t, float **i, int *n) { return sum_chrom(h, f, t, i, n, 1); }
int readMassChromatograms(reader_t *h, int f, const float *masses, int nm, float **t, float **i, float window, int daughters, int *n) {
    FUNC(h, f);
    float half = window > 0 ? window / 2 : 0.0005f;
    chrom_alloc(h, fn, nm, t, i, n);
    for (int c = 0; c < nm; c++)
        for (int s = 0; s < fn->ns; s++) {
            scan_t *sc = &fn->s[s];
            for (int k = 0; k < sc->n; k++) {
                float mass = daughters && k < fn->nm ? fn->prod[k] : sc->m[k];
                if (fabsf(mass - masses[c]) <= half) h->i[c * fn->ns + s] += sc->i[k];
            }
        }
    return OK;
}
int readMRMChromatograms(reader_t *h, int f, const int *mrms, int nm, float **t, float **i, int *n) {
    FUNC(h, f);
    for (int c = 0; c < nm; c++) if (mrms[c] < 0 || mrms[c] >= fn->nm) return E_NODATA;
    chrom_alloc(h, fn, nm, t, i, n);
    for (int c = 0; c < nm; c++)
        for (int s = 0; s < fn->ns; s++) h->i[c * fn->ns + s] = mrms[c] < fn->s[s].n ? fn->s[s].i[mrms[c]] : 0;
    return OK;
}
int readSonarMassChromatogram(reader_t *h, int f, float prec, float mass, float **t, float **i, float pt, float mt, int *n) {
    FUNC(h, f); return E_NODATA;
}

/* ---- analog channels ---- */
#define CHAN(h, c) if (!h) return E_ARG; if (c < 0 || c >= h->raw->nc) return E_CHAN; chan_t *ch = &h->raw->c[c]
int getChannelCount(reader_t *h, int *n) { if (!h) return E_ARG; *n = h->raw->nc; return OK; }
int getChannelDesciption(reader_t *h, int c, char **out) { CHAN(h, c); return keep_str(h, ch->desc, out); }
int getChannelUnits(reader_t *h, int c, char **out) { CHAN(h, c); return keep_str(h, ch->units, out); }
int readChannel(reader_t *h, int c, float **t, float **i, int *n) { CHAN(h, c); *t = ch->t; *i = ch->i; *n = ch->n; return OK; }

/* ---- parameters ---- */
int createParameters(params_t **out) { *out = calloc(1, sizeof(params_t)); return OK; }
int createParametersFromParameters(params_t *src, params_t **out) { if (!src) return E_ARG; createParameters(out); pcopy(*out, src); return OK; }
int destroyParameters(params_t *p) { if (p) { pfree(p); free(p); } return OK; }
int setParameterValue(params_t *p, int key, const char *v) { if (!p || !v) return E_ARG; pset(p, key, v); return OK; }
int getParameterValue(params_t *p, int key, const char **v) { if (!p) return E_ARG; *v = pget(p, key); if (!*v) *v = ""; return OK; }
int getParameterKeys(params_t *p, int **keys, int *n) { if (!p) return E_ARG; *keys = p->keys; *n = p->n; return OK; }

/* ---- scan processor: holds one current scan ---- */
int createRawProcessor(proc_t **out, int type, void *cb, void *caller) { *out = calloc(1, sizeof(proc_t)); return OK; }
int destroyRawProcessor(proc_t *p) {
    if (p) { raw_release(p->raw); free(p->m); free(p->i); pfree(&p->cent); pfree(&p->smooth); free(p); }
    return OK;
}
int setRawReader(proc_t *p, reader_t *h) { if (!p || !h) return E_ARG; raw_release(p->raw); p->raw = h->raw; h->raw->refs++; return OK; }
int setRawPath(proc_t *p, const char *path) {
    raw_t *r; int code;
    if (!p || !path) return E_ARG;
    if ((code = raw_load(path, &r)) != OK) return code;
    raw_release(p->raw); p->raw = r; return OK;
}
static void proc_set(proc_t *p, const float *m, const float *i, int n) {
    free(p->m); free(p->i);
    p->m = malloc(sizeof(float) * (n + 1)); p->i = malloc(sizeof(float) * (n + 1)); p->n = n;
    memcpy(p->m, m, sizeof(float) * n); memcpy(p->i, i, sizeof(float) * n);
}
int setScan(proc_t *p, const float *m, const float *i, int nm, int ni) {
    if (!p || nm < 0) return E_ARG;
    if (nm != ni) return E_SIZE;
    proc_set(p, m, i, nm); return OK;
}
int getScan(proc_t *p, float **m, float **i, int *n) { if (!p) return E_ARG; *m = p->m; *i = p->i; *n = p->n; return OK; }
/* Sums the scans; points of equal mass add up, the result is in ascending mass. */
int combineScan(proc_t *p, int f, const int *scans, int ns) {
    if (!p || !p->raw) return E_ARG;
    if (f < 0 || f >= p->raw->nf) return E_FUNC;
    func_t *fn = &p->raw->f[f];
    int total = 0, n = 0;
    for (int k = 0; k < ns; k++) { if (scans[k] < 0 || scans[k] >= fn->ns) return E_SCAN; total += fn->s[scans[k]].n; }
    float *m = malloc(sizeof(float) * (total + 1)), *i = malloc(sizeof(float) * (total + 1));
    for (int k = 0; k < ns; k++) {
        scan_t *sc = &fn->s[scans[k]];
        for (int q = 0; q < sc->n; q++) {
            int at = 0;
            while (at < n && m[at] < sc->m[q]) at++;
            if (at < n && m[at] == sc->m[q]) { i[at] += sc->i[q]; continue; }
            memmove(m + at + 1, m + at, sizeof(float) * (n - at)); memmove(i + at + 1, i + at, sizeof(float) * (n - at));
            m[at] = sc->m[q]; i[at] = sc->i[q]; n++;
        }
    }
    proc_set(p, m, i, n); free(m); free(i); return OK;
}
/* Each local maximum becomes one peak: intensity-weighted mass of it and its neighbours, summed intensity. */
int centroidScan(proc_t *p) {
    if (!p) return E_ARG;
    float *m = malloc(sizeof(float) * (p->n + 1)), *i = malloc(sizeof(float) * (p->n + 1));
    int n = 0;
    for (int k = 0; k < p->n; k++) {
        float left = k > 0 ? p->i[k - 1] : 0, right = k + 1 < p->n ? p->i[k + 1] : 0;
        if (p->i[k] <= 0 || p->i[k] < left || p->i[k] <= right) continue;
        double sw = 0, sm = 0;
        for (int q = k - 1; q <= k + 1; q++) if (q >= 0 && q < p->n) { sw += p->i[q]; sm += (double)p->i[q] * p->m[q]; }
        m[n] = (float)(sm / sw); i[n++] = (float)sw;
    }
    proc_set(p, m, i, n); free(m); free(i); return OK;
}
/* Three-point moving average. */
int smoothScan(proc_t *p) {
    if (!p) return E_ARG;
    float *i = malloc(sizeof(float) * (p->n + 1));
    for (int k = 0; k < p->n; k++) {
        float s = 0; int c = 0;
        for (int q = k - 1; q <= k + 1; q++) if (q >= 0 && q < p->n) { s += p->i[q]; c++; }
        i[k] = s / c;
    }
    memcpy(p->i, i, sizeof(float) * p->n); free(i); return OK;
}
int setCentroidParameter(proc_t *p, params_t *v) { if (!p || !v) return E_ARG; pcopy(&p->cent, v); return OK; }
int getCentroidParameter(proc_t *p, params_t *v) { if (!p || !v) return E_ARG; pcopy(v, &p->cent); return OK; }
int setSmoothParameter(proc_t *p, params_t *v) { if (!p || !v) return E_ARG; pcopy(&p->smooth, v); return OK; }
int getSmoothParameter(proc_t *p, params_t *v) { if (!p || !v) return E_ARG; pcopy(v, &p->smooth); return OK; }

/* ---- writer: writes the format read above ---- */
int createRawWriter(writer_t **out, const char *path) {
    if (!out || !path) return E_ARG;
    mkdir(path, 0777);
    char *name = malloc(strlen(path) + 20);
    sprintf(name, "%s/MassLynxRaw.txt", path);
    FILE *fp = fopen(name, "w");
    free(name);
    if (!fp) return E_WRITE;
    *out = calloc(1, sizeof(writer_t)); (*out)->fp = fp; return OK;
}
int closeRawWriter(writer_t *w) { if (!w || !w->fp) return E_ARG; int bad = fclose(w->fp); w->fp = NULL; return bad ? E_WRITE : OK; }
int destroyRawWriter(writer_t *w) { if (w) { if (w->fp) fclose(w->fp); free(w); } return OK; }
static const char *val(params_t *p, int key, const char *dflt) { const char *v = p ? pget(p, key) : NULL; return v ? v : dflt; }
int appendRawFunction(writer_t *w, params_t *def) {
    if (!w || !w->fp) return E_ARG;
    fprintf(w->fp, "function %s %s %s %s %s\n", val(def, 1102, "200"), val(def, 1101, "108"), val(def, 1100, "0"),
        val(def, 1103, "0"), val(def, 1104, "0"));
    return OK;
}
int appendRawFunctionWithStats(writer_t *w, params_t *def, const int *stats, int n) { return appendRawFunction(w, def); }
int appendRawScanWithStats(writer_t *w, const float *m, const float *i, int n, float rt, params_t *stats) {
    if (!w || !w->fp) return E_ARG;
    fprintf(w->fp, "scan %.9g %d", rt, n);
    for (int k = 0; k < n; k++) fprintf(w->fp, " %.9g %.9g", m[k], i[k]);
    fputc('\n', w->fp);
    for (int k = 0; stats && k < stats->n; k++) fprintf(w->fp, "item %d %s\n", stats->keys[k], stats->vals[k]);
    return OK;
}
int appendRawScan(writer_t *w, const float *m, const float *i, int n, float rt) { return appendRawScanWithStats(w, m, i, n, rt, NULL); }
int appendCDTScan(writer_t *w, const float *m, const float *i, int n, const int *scans, int ns, float rt) { return appendRawScan(w, m, i, n, rt); }
int setRawHeaderItems(writer_t *w, params_t *items) {
    if (!w || !w->fp || !items) return E_ARG;
    for (int k = 0; k < items->n; k++) fprintf(w->fp, "header %d %s\n", items->keys[k], items->vals[k]);
    return OK;
}
int appendRawTrace(writer_t *w, params_t *def, const float *t, const float *i, int n) {
    if (!w || !w->fp) return E_ARG;
    fprintf(w->fp, "channel %s %s\n", val(def, 1203, "-"), val(def, 1201, ""));
    for (int k = 0; k < n; k++) fprintf(w->fp, "point %.9g %.9g\n", t[k], i[k]);
    return OK;
}

/* ---- sample list: one line a row, "key=value" fields joined by tabs ---- */
int createSampleList(samples_t **out) { *out = calloc(1, sizeof(samples_t)); return OK; }
int destroySampleList(samples_t *l) {
    if (l) { for (int r = 0; r < l->n; r++) pfree(&l->rows[r]); free(l->rows); free(l->text); free(l); }
    return OK;
}
int addSampleListRow(samples_t *l, params_t *row) {
    if (!l || !row) return E_ARG;
    GROW(l->rows, l->n); memset(&l->rows[l->n], 0, sizeof(params_t)); pcopy(&l->rows[l->n++], row);
    return OK;
}
int sampleListToString(samples_t *l, char **out) {
    if (!l) return E_ARG;
    size_t size = 1;
    for (int r = 0; r < l->n; r++) for (int k = 0; k < l->rows[r].n; k++) size += strlen(l->rows[r].vals[k]) + 16;
    free(l->text); l->text = calloc(size + l->n, 1);
    char *at = l->text;
    for (int r = 0; r < l->n; r++) {
        for (int k = 0; k < l->rows[r].n; k++) at += sprintf(at, "%s%d=%s", k ? "\t" : "", l->rows[r].keys[k], l->rows[r].vals[k]);
        *at++ = '\n';
    }
    *out = l->text; return OK;
}

/* ---- acquisition: no instrument is attached, so nothing is queued or acquiring ---- */
int createAcquisition(int **out) { *out = calloc(1, sizeof(int)); return OK; }
int destroyAcquisition(int *a) { free(a); return OK; }
int getSampleListStatus(int *a, const char *name, int *status) { if (!a) return E_ARG; *status = 1320; return OK; }
int getAutoLynxSettings(int *a, params_t *p) { return a && p ? OK : E_ARG; }
int readCurrentSample(int *a, params_t *p) { return a && p ? OK : E_ARG; }
int monitorCurrentSample(int *a, int enable) { if (!a) return E_ARG; *a = enable; return OK; }
