/* Stand-in for the Bruker timsdata native library, which cannot be had. Only the entry points the
 * TIMS plug-in (part 014) calls. It reads a plain binary file of its own, "timsdata.bin", in the
 * analysis folder (beside analysis.tdf / analysis.tsf), little endian:
 *   header: double mz0, double mzStep, double k0Start, double k0Step
 *   frames to the end: int64 id, uint32 scanCount, then per scan uint32 n, uint32 index[n],
 *   uint32 intensity[n]; then uint32 profileCount, uint32 profile[profileCount].
 * An index i is at m/z mz0 + i * mzStep; scan s is at 1/K0 k0Start + s * k0Step.
 * A TSF frame has one scan: its line spectrum. */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

typedef struct { int64_t id; uint32_t scans; uint32_t *counts; uint32_t **index; uint32_t **intensity; uint32_t profileCount; uint32_t *profile; } frame_t;
typedef struct { double mz0, mzStep, k0Start, k0Step; int count; frame_t *frames; } data_t;

static int read_u32(FILE *f, uint32_t *v) { return fread(v, 4, 1, f) == 1; }

static uint64_t open_data(const char *dir)
{
    char path[4096];
    snprintf(path, sizeof path, "%s/timsdata.bin", dir);
    FILE *f = fopen(path, "rb");
    if (!f) return 0;
    data_t *d = calloc(1, sizeof *d);
    if (fread(&d->mz0, 8, 1, f) != 1 || fread(&d->mzStep, 8, 1, f) != 1 || fread(&d->k0Start, 8, 1, f) != 1 || fread(&d->k0Step, 8, 1, f) != 1) { fclose(f); free(d); return 0; }
    int64_t id;
    while (fread(&id, 8, 1, f) == 1) {
        d->frames = realloc(d->frames, (d->count + 1) * sizeof(frame_t));
        frame_t *fr = &d->frames[d->count++];
        memset(fr, 0, sizeof *fr);
        fr->id = id;
        read_u32(f, &fr->scans);
        fr->counts = calloc(fr->scans + 1, 4);
        fr->index = calloc(fr->scans + 1, sizeof(uint32_t *));
        fr->intensity = calloc(fr->scans + 1, sizeof(uint32_t *));
        for (uint32_t s = 0; s < fr->scans; s++) {
            read_u32(f, &fr->counts[s]);
            fr->index[s] = malloc(fr->counts[s] * 4 + 4);
            fr->intensity[s] = malloc(fr->counts[s] * 4 + 4);
            if (fread(fr->index[s], 4, fr->counts[s], f) != fr->counts[s] || fread(fr->intensity[s], 4, fr->counts[s], f) != fr->counts[s]) break;
        }
        read_u32(f, &fr->profileCount);
        fr->profile = malloc(fr->profileCount * 4 + 4);
        if (fread(fr->profile, 4, fr->profileCount, f) != fr->profileCount) break;
    }
    fclose(f);
    return (uint64_t)(uintptr_t)d;
}

static void close_data(uint64_t handle)
{
    data_t *d = (data_t *)(uintptr_t)handle;
    if (!d) return;
    for (int i = 0; i < d->count; i++) {
        frame_t *fr = &d->frames[i];
        for (uint32_t s = 0; s < fr->scans; s++) { free(fr->index[s]); free(fr->intensity[s]); }
        free(fr->counts); free(fr->index); free(fr->intensity); free(fr->profile);
    }
    free(d->frames);
    free(d);
}

static frame_t *find(uint64_t handle, int64_t id)
{
    data_t *d = (data_t *)(uintptr_t)handle;
    for (int i = 0; d && i < d->count; i++) if (d->frames[i].id == id) return &d->frames[i];
    return NULL;
}

static uint32_t linear(uint64_t handle, int64_t frame, const double *in, double *out, uint32_t len, int mobility)
{
    data_t *d = (data_t *)(uintptr_t)handle;
    if (!d || !find(handle, frame)) return 0;
    for (uint32_t i = 0; i < len; i++) out[i] = mobility ? d->k0Start + in[i] * d->k0Step : d->mz0 + in[i] * d->mzStep;
    return 1;
}

uint64_t tims_open(const char *dir, uint32_t recalibrated) { return open_data(dir); }
void tims_close(uint64_t handle) { close_data(handle); }
uint64_t tsf_open(const char *dir, uint32_t recalibrated) { return open_data(dir); }
void tsf_close(uint64_t handle) { close_data(handle); }

/* Fills buf with the peak count of each scan in [begin, end), then per scan its indices and its
 * intensities; returns the number of values needed (0 for an unknown frame). */
uint32_t tims_read_scans_v2(uint64_t handle, int64_t frame, uint32_t begin, uint32_t end, uint32_t *buf, uint32_t len)
{
    frame_t *fr = find(handle, frame);
    if (!fr || end < begin) return 0;
    uint32_t need = end - begin;
    for (uint32_t s = begin; s < end; s++) need += s < fr->scans ? 2 * fr->counts[s] : 0;
    if (need > len) return need;
    uint32_t offset = end - begin;
    for (uint32_t s = begin; s < end; s++) {
        uint32_t n = s < fr->scans ? fr->counts[s] : 0;
        buf[s - begin] = n;
        if (n) { memcpy(buf + offset, fr->index[s], n * 4); memcpy(buf + offset + n, fr->intensity[s], n * 4); }
        offset += 2 * n;
    }
    return need;
}

uint32_t tims_index_to_mz(uint64_t handle, int64_t frame, const double *in, double *out, uint32_t len) { return linear(handle, frame, in, out, len, 0); }
uint32_t tims_scannum_to_oneoverk0(uint64_t handle, int64_t frame, const double *in, double *out, uint32_t len) { return linear(handle, frame, in, out, len, 1); }
uint32_t tsf_index_to_mz(uint64_t handle, int64_t frame, const double *in, double *out, uint32_t len) { return linear(handle, frame, in, out, len, 0); }

/* The line spectrum of a frame (its first scan): indices and intensities; returns the peak count. */
int32_t tsf_read_line_spectrum_v2(uint64_t handle, int64_t frame, double *index, float *intensity, int32_t len)
{
    frame_t *fr = find(handle, frame);
    if (!fr) return -1;
    int32_t n = fr->scans ? (int32_t)fr->counts[0] : 0;
    for (int32_t i = 0; i < n && i < len; i++) { index[i] = fr->index[0][i]; intensity[i] = (float)fr->intensity[0][i]; }
    return n;
}

/* The profile of a frame; returns its length. */
int32_t tsf_read_profile_spectrum_v2(uint64_t handle, int64_t frame, uint32_t *profile, int32_t len)
{
    frame_t *fr = find(handle, frame);
    if (!fr) return -1;
    for (int32_t i = 0; i < (int32_t)fr->profileCount && i < len; i++) profile[i] = fr->profile[i];
    return (int32_t)fr->profileCount;
}
