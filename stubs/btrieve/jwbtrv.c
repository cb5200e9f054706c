/*
 * jwbtrv.c - a stand-in for the Btrieve engine, written for this project (stubs/btrieve).
 *
 * The practice software keeps its data in Btrieve files reached through a native engine that
 * cannot be had on Linux: InteropOW_C imports "JWBtrdll.dll" by ordinals (#1 BTRCALL,
 * #5 WBTRVINIT, #6 WBTRVSTOP; mapped here by InteropOW_C.dll.config), BtrNetLib imports
 * btrInit/btrStop/btrCall. This library exports those names and does the engine's job with a
 * file format of its own (it cannot read files made by the real Btrieve):
 *
 *   header (HDR bytes): magic, generation, record length, file flags (1 = variable length),
 *                       page size, key segments (16 bytes each, Btrieve's stat layout with the
 *                       key number in byte 14), logical end, next record id;
 *   then an append-only log of entries: 'P' (put record <id> with these bytes) or 'D' (delete <id>).
 *
 * Each process holds the whole file in memory (records ordered by id + one sorted array of
 * records per key, ordered by key value then id, so duplicates keep insertion order). Every call
 * takes flock() on the file (shared to read, exclusive to write) and first replays what other
 * processes appended since its last look, or reloads everything when the generation changed
 * (create over the file, compaction, new index). Position blocks carry a handle of this library.
 * Transactions (19/1019, 20, 21) are engine-wide in the process: changes are written at once
 * (other processes see them before the end) and an abort writes back the old records, on every
 * file touched.
 *
 * Key lengths come from the key specs, never from the keyLen argument. A zero-terminated string
 * key (type 11) is read from the caller's key buffer only up to its zero and, when it is the last
 * segment, written back only up to its zero: InteropOW_C passes names in buffers of strlen+1 bytes.
 *
 * Dup/insertion order of a record whose key changes on update is kept (real Btrieve moves it to
 * the end of its duplicates). Null keys, ACS, locks (+100..+400 biases are accepted and ignored)
 * and owner names are not supported.
 */
#define _GNU_SOURCE
#include <ctype.h>
#include <dirent.h>
#include <errno.h>
#include <fcntl.h>
#include <limits.h>
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <sys/file.h>
#include <sys/stat.h>
#include <unistd.h>

#define API __attribute__((visibility("default")))

enum { MAXSEG = 128, MAXKEYS = 119, MAXKEYLEN = 255, HDRFIX = 64, HDR = HDRFIX + MAXSEG * 16,
       ENT = 16 /* entry header: u32 len, u32 kind, u64 id */, VARMAX = 32804 /* 36 + 32768 */ };
enum { S_OK = 0, S_BADOP = 1, S_IO = 2, S_NOTOPEN = 3, S_NOTFOUND = 4, S_DUP = 5, S_BADKEY = 6,
       S_POS = 8, S_EOF = 9, S_NOTMOD = 10, S_BADNAME = 11, S_NOFILE = 12, S_DATALEN = 22,
       S_NUMKEYS = 26, S_KEYPOS = 27, S_RECLEN = 28, S_KEYLEN = 29, S_NOTBTR = 30,
       S_INTX = 37, S_NOTX = 39, S_EXISTS = 59 };
enum { F_DUP = 0x1, F_MOD = 0x2, F_BIN = 0x4, F_SEG = 0x10, F_DESC = 0x40, F_EXT = 0x100,
       F_NOCASE = 0x400 };
enum { T_STR = 0, T_INT = 1, T_LSTR = 10, T_ZSTR = 11, T_UBIN = 14, T_AUTOINC = 15 };

static const char MAGIC[8] = "JWBTRV1", PBMAGIC[8] = "JWBTRPB";

typedef struct { unsigned pos, len, flags, type, keynum; } Seg;
typedef struct Rec { uint64_t id; uint32_t len; unsigned char d[]; } Rec;
typedef struct { int num, first, nseg, len, dup, mod; Rec **ix; } Key;
typedef struct File {
    struct File *next;
    dev_t dev; ino_t ino; int fd, refs;
    uint32_t gen; uint64_t end, nextid, live;
    unsigned reclen, fflags, pagesize;
    int nseg, nkeys; Seg seg[MAXSEG]; Key key[MAXKEYS];
    Rec **recs; int n, cap;
} File;
typedef struct { File *f; uint32_t serial; int key, state /* 0 none, 1 on id, 2 after deleted id */;
                 uint64_t id; unsigned char kimg[MAXKEYLEN + 1]; } Handle;
typedef struct { File *f; uint64_t id; Rec *old; /* NULL: the record was inserted */ } Undo;

static pthread_mutex_t mu = PTHREAD_MUTEX_INITIALIZER;
static File *files;
static Handle *hs; static int nhs; static uint32_t serials;
static Undo *ul; static int nul, capul, intx;

/* ---- little-endian helpers ---- */
static unsigned rd16(const unsigned char *p) { return p[0] | p[1] << 8; }
static uint32_t rd32(const unsigned char *p) { return rd16(p) | (uint32_t)rd16(p + 2) << 16; }
static uint64_t rd64(const unsigned char *p) { return rd32(p) | (uint64_t)rd32(p + 4) << 32; }
static void wr16(unsigned char *p, unsigned v) { p[0] = v; p[1] = v >> 8; }
static void wr32(unsigned char *p, uint32_t v) { wr16(p, v); wr16(p + 2, v >> 16); }
static void wr64(unsigned char *p, uint64_t v) { wr32(p, v); wr32(p + 4, v >> 32); }

static int pread_all(int fd, void *b, size_t n, off_t o) {
    for (size_t d = 0; d < n;) {
        ssize_t r = pread(fd, (char *)b + d, n - d, o + d);
        if (r <= 0) { if (r < 0 && errno == EINTR) continue; return -1; }
        d += r;
    }
    return 0;
}
static int pwrite_all(int fd, const void *b, size_t n, off_t o) {
    for (size_t d = 0; d < n;) {
        ssize_t r = pwrite(fd, (const char *)b + d, n - d, o + d);
        if (r < 0) { if (errno == EINTR) continue; return -1; }
        d += r;
    }
    return 0;
}

/* ---- key segments: 16 bytes as Btrieve's stat/create buffers ---- */
static void seg_get(const unsigned char *p, Seg *g) {
    g->pos = rd16(p); g->len = rd16(p + 2); g->flags = rd16(p + 4);
    g->type = (g->flags & F_EXT) ? p[10] : (g->flags & F_BIN) ? T_UBIN : T_STR;
    g->keynum = p[14];
}
static void seg_put(unsigned char *p, const Seg *g, uint32_t uniq) {
    memset(p, 0, 16);
    wr16(p, g->pos); wr16(p + 2, g->len); wr16(p + 4, (g->flags | F_EXT) & ~F_BIN);
    wr32(p + 6, uniq); p[10] = g->type; p[14] = g->keynum;
}

/* ---- key images and ordering ---- */
static Key *find_key(File *f, int num) {
    for (int i = 0; i < f->nkeys; i++) if (f->key[i].num == num) return &f->key[i];
    return NULL;
}
static void key_img(const File *f, const Key *k, const Rec *r, unsigned char *out) {
    int o = 0;
    for (int s = k->first; s < k->first + k->nseg; s++) {
        const Seg *g = &f->seg[s];
        for (unsigned j = 0, p = g->pos - 1; j < g->len; j++) out[o + j] = p + j < r->len ? r->d[p + j] : 0;
        o += g->len;
    }
}
/* The caller's key buffer may be only as long as a zero-terminated string: never read past it. */
static void key_from_buf(const File *f, const Key *k, const unsigned char *kb, unsigned char *out) {
    int o = 0;
    memset(out, 0, k->len);
    if (!kb) return;
    for (int s = k->first; s < k->first + k->nseg; o += f->seg[s].len, s++) {
        const Seg *g = &f->seg[s];
        if (g->type == T_ZSTR) { for (unsigned j = 0; j < g->len && (out[o + j] = kb[o + j]); j++) ; }
        else memcpy(out + o, kb + o, g->len);
    }
}
/* A last zstring segment is written only up to its terminating zero (see key_from_buf). */
static void key_to_buf(const File *f, const Key *k, const unsigned char *img, unsigned char *kb) {
    int o = 0;
    if (!kb) return;
    for (int s = k->first; s < k->first + k->nseg; o += f->seg[s].len, s++) {
        const Seg *g = &f->seg[s];
        if (g->type == T_ZSTR && s == k->first + k->nseg - 1) {
            size_t n = strnlen((const char *)img + o, g->len);
            memcpy(kb + o, img + o, n);
            if (n < g->len) kb[o + n] = 0;
        } else memcpy(kb + o, img + o, g->len);
    }
}
static int seg_cmp(const Seg *g, const unsigned char *a, const unsigned char *b) {
    int r = 0, nc = g->flags & F_NOCASE, L = g->len;
    switch (g->type) {
    case T_INT: case T_AUTOINC: case T_UBIN:          /* little-endian numbers */
        if (g->type != T_UBIN && ((a[L - 1] ^ b[L - 1]) & 0x80)) { r = (a[L - 1] & 0x80) ? -1 : 1; break; }
        for (int i = L - 1; i >= 0 && !r; i--) if (a[i] != b[i]) r = a[i] < b[i] ? -1 : 1;
        break;
    case T_LSTR: {                                      /* length byte, then text */
        int la = a[0] < L ? a[0] : L - 1, lb = b[0] < L ? b[0] : L - 1;
        for (int i = 1; i <= la && i <= lb && !r; i++) {
            int x = nc ? toupper(a[i]) : a[i], y = nc ? toupper(b[i]) : b[i];
            if (x != y) r = x < y ? -1 : 1;
        }
        if (!r && la != lb) r = la < lb ? -1 : 1;
        break; }
    default:                                            /* string (0), zstring (11), others */
        for (int i = 0; i < L && !r; i++) {
            int x = nc ? toupper(a[i]) : a[i], y = nc ? toupper(b[i]) : b[i];
            if (x != y) r = x < y ? -1 : 1;
            else if (!x && g->type == T_ZSTR) break;
        }
    }
    return (g->flags & F_DESC) ? -r : r;
}
static int key_cmp(const File *f, const Key *k, const unsigned char *a, const unsigned char *b) {
    int o = 0, r;
    for (int s = k->first; s < k->first + k->nseg; o += f->seg[s].len, s++)
        if ((r = seg_cmp(&f->seg[s], a + o, b + o))) return r;
    return 0;
}
/* First index entry not less than (img, id). */
static int lbound(const File *f, const Key *k, const unsigned char *img, uint64_t id) {
    int lo = 0, hi = f->n;
    unsigned char t[MAXKEYLEN + 1];
    while (lo < hi) {
        int m = (lo + hi) / 2, c;
        key_img(f, k, k->ix[m], t);
        if (!(c = key_cmp(f, k, t, img))) c = k->ix[m]->id < id ? -1 : k->ix[m]->id > id;
        if (c < 0) lo = m + 1; else hi = m;
    }
    return lo;
}
static struct { const File *f; const Key *k; } sortctx;
static int ix_sort(const void *a, const void *b) {
    const Rec *x = *(Rec *const *)a, *y = *(Rec *const *)b;
    unsigned char s[MAXKEYLEN + 1], t[MAXKEYLEN + 1];
    key_img(sortctx.f, sortctx.k, x, s); key_img(sortctx.f, sortctx.k, y, t);
    int c = key_cmp(sortctx.f, sortctx.k, s, t);
    return c ? c : x->id < y->id ? -1 : x->id > y->id;
}
static void build_ix(File *f) {
    for (int i = 0; i < f->nkeys && f->n; i++) {
        Key *k = &f->key[i];
        memcpy(k->ix, f->recs, f->n * sizeof(Rec *));
        sortctx.f = f; sortctx.k = k;
        qsort(k->ix, f->n, sizeof(Rec *), ix_sort);
    }
}
/* Group segments into keys (segments are kept sorted by key number, chained by F_SEG). */
static void setup_keys(File *f) {
    for (int i = 0; i < f->nkeys; i++) free(f->key[i].ix);
    f->nkeys = 0;
    for (int s = 0; s < f->nseg;) {
        Key *k = &f->key[f->nkeys++];
        memset(k, 0, sizeof *k);
        k->num = f->seg[s].keynum; k->first = s;
        k->dup = f->seg[s].flags & F_DUP; k->mod = f->seg[s].flags & F_MOD;
        do { k->len += f->seg[s].len; k->nseg++; } while (f->seg[s++].flags & F_SEG && s < f->nseg);
        k->ix = malloc((f->cap ? f->cap : 1) * sizeof(Rec *));
    }
}

/* ---- records ---- */
static int rec_pos(const File *f, uint64_t id) {
    int lo = 0, hi = f->n;
    while (lo < hi) { int m = (lo + hi) / 2; if (f->recs[m]->id < id) lo = m + 1; else hi = m; }
    return lo;
}
static Rec *rec_get(const File *f, uint64_t id) {
    int p = rec_pos(f, id);
    return p < f->n && f->recs[p]->id == id ? f->recs[p] : NULL;
}
static Rec *rec_new(uint64_t id, const void *d, unsigned len) {
    Rec *r = malloc(sizeof *r + len);
    r->id = id; r->len = len; memcpy(r->d, d, len);
    return r;
}
static void rec_link(File *f, Rec *r, int with_ix) {
    if (f->n == f->cap) {
        f->cap = f->cap ? f->cap * 2 : 64;
        f->recs = realloc(f->recs, f->cap * sizeof(Rec *));
        for (int i = 0; i < f->nkeys; i++) f->key[i].ix = realloc(f->key[i].ix, f->cap * sizeof(Rec *));
    }
    int p = rec_pos(f, r->id);
    memmove(f->recs + p + 1, f->recs + p, (f->n - p) * sizeof(Rec *));
    f->recs[p] = r;
    for (int i = 0; with_ix && i < f->nkeys; i++) {
        Key *k = &f->key[i];
        unsigned char t[MAXKEYLEN + 1];
        key_img(f, k, r, t);
        int q = lbound(f, k, t, r->id);
        memmove(k->ix + q + 1, k->ix + q, (f->n - q) * sizeof(Rec *));
        k->ix[q] = r;
    }
    f->n++; f->live += ENT + r->len;
}
static void rec_unlink(File *f, Rec *r, int with_ix) {
    for (int i = 0; with_ix && i < f->nkeys; i++) {
        Key *k = &f->key[i];
        unsigned char t[MAXKEYLEN + 1];
        key_img(f, k, r, t);
        int q = lbound(f, k, t, r->id);
        memmove(k->ix + q, k->ix + q + 1, (f->n - q - 1) * sizeof(Rec *));
    }
    int p = rec_pos(f, r->id);
    memmove(f->recs + p, f->recs + p + 1, (f->n - p - 1) * sizeof(Rec *));
    f->n--; f->live -= ENT + r->len;
}

/* ---- file header, loading, replaying other processes' changes, appending ---- */
static void hdr_build(unsigned char *h, const File *f) {
    memset(h, 0, HDR);
    memcpy(h, MAGIC, 8); wr32(h + 8, f->gen);
    wr16(h + 12, f->reclen); wr16(h + 14, f->fflags); wr16(h + 16, f->pagesize); wr16(h + 18, f->nseg);
    wr64(h + 24, f->end); wr64(h + 32, f->nextid);
    for (int s = 0; s < f->nseg; s++) seg_put(h + HDRFIX + 16 * s, &f->seg[s], 0);
}
static int replay(File *f, uint64_t from, uint64_t to, int with_ix) {
    size_t n = to - from, o = 0;
    unsigned char *b = malloc(n ? n : 1);
    if (pread_all(f->fd, b, n, from)) { free(b); return S_IO; }
    while (o + ENT <= n) {
        uint32_t len = rd32(b + o), kind = rd32(b + o + 4);
        uint64_t id = rd64(b + o + 8);
        if (kind != 'P') len = 0;
        if (o + ENT + len > n) break;
        Rec *old = rec_get(f, id);
        if (old) { rec_unlink(f, old, with_ix); free(old); }
        if (kind == 'P') rec_link(f, rec_new(id, b + o + ENT, len), with_ix);
        o += ENT + len;
    }
    free(b);
    f->end = from + o;
    return 0;
}
static int full_load(File *f, const unsigned char *h) {
    unsigned char s[MAXSEG * 16];
    for (int i = 0; i < f->n; i++) free(f->recs[i]);
    f->n = 0; f->live = 0;
    f->gen = rd32(h + 8); f->reclen = rd16(h + 12); f->fflags = rd16(h + 14); f->pagesize = rd16(h + 16);
    f->nseg = rd16(h + 18);
    if (f->nseg > MAXSEG || pread_all(f->fd, s, 16 * f->nseg, HDRFIX)) { f->nseg = 0; setup_keys(f); return S_NOTBTR; }
    for (int i = 0; i < f->nseg; i++) seg_get(s + 16 * i, &f->seg[i]);
    setup_keys(f);
    int rc = replay(f, HDR, rd64(h + 24), 0);
    build_ix(f);
    return rc;
}
/* Bring the in-memory copy up to date with the file (caller holds flock). */
static int sync_file(File *f) {
    unsigned char h[HDRFIX];
    if (pread_all(f->fd, h, HDRFIX, 0) || memcmp(h, MAGIC, 8)) return S_NOTBTR;
    uint64_t end = rd64(h + 24);
    int rc = 0;
    if (rd32(h + 8) != f->gen || end < f->end) rc = full_load(f, h);
    else if (end > f->end) rc = replay(f, f->end, end, 1);
    f->nextid = rd64(h + 32);
    return rc;
}
static int lock_file(File *f, int excl) {
    while (flock(f->fd, excl ? LOCK_EX : LOCK_SH)) if (errno != EINTR) return S_IO;
    int rc = sync_file(f);
    if (rc) flock(f->fd, LOCK_UN);
    return rc;
}
static void unlock_file(File *f) { flock(f->fd, LOCK_UN); }

/* Rewrite the file with live records only; other processes reload on the new generation. */
static int compact(File *f) {
    size_t n = HDR + f->live, o = HDR;
    unsigned char *b = malloc(n);
    if (!++f->gen) f->gen = 1;
    for (int i = 0; i < f->n; i++) {
        Rec *r = f->recs[i];
        wr32(b + o, r->len); wr32(b + o + 4, 'P'); wr64(b + o + 8, r->id);
        memcpy(b + o + ENT, r->d, r->len); o += ENT + r->len;
    }
    f->end = o;
    hdr_build(b, f);
    int rc = pwrite_all(f->fd, b, o, 0) || ftruncate(f->fd, o) ? S_IO : 0;
    free(b);
    return rc;
}
static int append(File *f, int kind, const Rec *r, uint64_t id) {
    size_t len = kind == 'P' ? r->len : 0;
    unsigned char *b = malloc(ENT + len), h[16];
    wr32(b, len); wr32(b + 4, kind); wr64(b + 8, id);
    if (len) memcpy(b + ENT, r->d, len);
    int rc = pwrite_all(f->fd, b, ENT + len, f->end);
    free(b);
    if (rc) return S_IO;
    f->end += ENT + len;
    wr64(h, f->end); wr64(h + 8, f->nextid);
    if (pwrite_all(f->fd, h, 16, 24)) return S_IO;
    if (f->end - HDR > 2 * f->live + (1u << 20)) return compact(f);
    return 0;
}

/* ---- path names: '\' -> '/', drive letter dropped, each part matched case-insensitively ---- */
static int resolve(const char *in, char *out) {
    char p[PATH_MAX], *s = p, *save, *tok, *next;
    if (!in) return -S_BADNAME;
    size_t n = strnlen(in, PATH_MAX - 1);
    memcpy(p, in, n); p[n] = 0;
    while (n && isspace((unsigned char)p[n - 1])) p[--n] = 0;
    while (isspace((unsigned char)*s)) s++;
    for (char *c = s; *c; c++) if (*c == '\\') *c = '/';
    if (isalpha((unsigned char)s[0]) && s[1] == ':') s += 2;
    if (!*s) return -S_BADNAME;
    strcpy(out, *s == '/' ? "" : ".");
    for (tok = strtok_r(s, "/", &save); tok; tok = next) {
        next = strtok_r(NULL, "/", &save);
        size_t ol = strlen(out);
        struct stat sb;
        if (ol + strlen(tok) + 2 >= PATH_MAX) return -S_BADNAME;
        sprintf(out + ol, "/%s", tok);
        if (!stat(out, &sb)) continue;
        out[ol] = 0;
        DIR *d = opendir(ol ? out : "/");
        struct dirent *e = NULL;
        while (d && (e = readdir(d)) && strcasecmp(e->d_name, tok)) ;
        sprintf(out + ol, "/%s", e ? e->d_name : tok);
        if (d) closedir(d);
        if (!e) return next ? -S_NOFILE : 1;
    }
    return 0;
}

/* ---- open files and handles ---- */
static void file_free(File *f) {
    close(f->fd);
    for (int i = 0; i < f->n; i++) free(f->recs[i]);
    for (int i = 0; i < f->nkeys; i++) free(f->key[i].ix);
    free(f->recs); free(f);
}
static File *file_get(const char *path, int *st) {
    struct stat sb;
    if (stat(path, &sb)) { *st = S_NOFILE; return NULL; }
    if (S_ISDIR(sb.st_mode)) { *st = S_BADNAME; return NULL; }
    for (File *f = files; f; f = f->next)
        if (f->dev == sb.st_dev && f->ino == sb.st_ino) { f->refs++; return f; }
    int fd = open(path, O_RDWR | O_CLOEXEC);
    if (fd < 0) fd = open(path, O_RDONLY | O_CLOEXEC);
    if (fd < 0) { *st = S_IO; return NULL; }
    File *f = calloc(1, sizeof *f);
    f->fd = fd; f->dev = sb.st_dev; f->ino = sb.st_ino; f->refs = 1;
    if ((*st = lock_file(f, 0))) { file_free(f); return NULL; }
    unlock_file(f);
    f->next = files; files = f;
    return f;
}
static void file_release(File *f) {
    if (--f->refs) return;
    for (File **p = &files; *p; p = &(*p)->next) if (*p == f) { *p = f->next; break; }
    file_free(f);
}
static Handle *handle_of(void *pb) {
    unsigned char *p = pb;
    if (!p || memcmp(p, PBMAGIC, 8)) return NULL;
    uint32_t i = rd32(p + 8);
    return i < (uint32_t)nhs && hs[i].f && hs[i].serial == rd32(p + 12) ? &hs[i] : NULL;
}
static void handle_close(Handle *h, void *pb) {
    file_release(h->f);
    h->f = NULL;
    if (pb) memset(pb, 0, 16);
}
static void set_pos(Handle *h, Key *k, const Rec *r) {
    h->state = 1; h->id = r->id;
    if (k) h->key = k->num;
    if ((k = find_key(h->f, h->key))) key_img(h->f, k, r, h->kimg);
}

/* ---- transactions ---- */
static void undo_push(File *f, uint64_t id, Rec *old) {
    if (!intx) { free(old); return; }
    if (nul == capul) ul = realloc(ul, (capul = capul ? capul * 2 : 64) * sizeof *ul);
    ul[nul++] = (Undo){ f, id, old };
    f->refs++;
}
static void tx_finish(int abort) {
    for (int i = nul - 1; i >= 0; i--) {
        Undo *u = &ul[i];
        if (abort && !lock_file(u->f, 1)) {
            Rec *cur = rec_get(u->f, u->id);
            if (cur) { rec_unlink(u->f, cur, 1); free(cur); }
            if (u->old) { rec_link(u->f, u->old, 1); append(u->f, 'P', u->old, u->id); u->old = NULL; }
            else if (cur) append(u->f, 'D', NULL, u->id);
            unlock_file(u->f);
        }
        free(u->old);
        file_release(u->f);
    }
    nul = 0; intx = 0;
}

/* ---- operations ---- */
static int op_open(void *pb, const unsigned char *kb) {
    char path[PATH_MAX];
    int rc = resolve((const char *)kb, path), st;
    if (rc) return rc < 0 ? -rc : S_NOFILE;
    if (!pb) return S_BADOP;
    Handle *old = handle_of(pb);
    if (old) handle_close(old, NULL);
    File *f = file_get(path, &st);
    if (!f) return st;
    int i = 0;
    while (i < nhs && hs[i].f) i++;
    if (i == nhs) { hs = realloc(hs, (nhs = nhs ? nhs * 2 : 32) * sizeof *hs); memset(hs + i, 0, (nhs - i) * sizeof *hs); }
    Handle *h = &hs[i];
    memset(h, 0, sizeof *h);
    h->f = f; h->serial = ++serials; h->key = -1;
    memcpy(pb, PBMAGIC, 8); wr32((unsigned char *)pb + 8, i); wr32((unsigned char *)pb + 12, h->serial);
    return 0;
}

/* Parse nkeys keys of a create buffer (nkeys < 0: one key, for op 31) into segs; a key goes on
 * while its segment has the 0x10 "segmented" flag (op 31: or until the buffer ends). */
static int parse_keys(const unsigned char *b, unsigned len, int nkeys, unsigned reclen, Seg *segs, int *nseg) {
    int ns = 0, want = nkeys < 0 ? 1 : nkeys, first[MAXKEYS + 1], distinct = 1;
    unsigned o = 0;
    if (want > MAXKEYS) return S_NUMKEYS;
    for (int k = 0; k < want; k++) {
        unsigned klen = 0, more;
        first[k] = ns;
        do {
            if (o + 16 > len) { if (nkeys < 0 && ns > 0) break; return S_DATALEN; }
            if (ns == MAXSEG) return S_NUMKEYS;
            Seg *g = &segs[ns++];
            seg_get(b + o, g);
            o += 16;
            more = g->flags & F_SEG;
            if (!g->len) return S_KEYLEN;
            if (!g->pos || g->pos + g->len - 1 > reclen) return S_KEYPOS;
            if ((g->type == T_INT || g->type == T_AUTOINC) && g->len > 8) return S_KEYLEN;
            if ((klen += g->len) > MAXKEYLEN) return S_KEYLEN;
            /* duplicates/modifiable are key attributes: take them from the first segment */
            g->flags = (g->flags & ~(F_DUP | F_MOD)) | (segs[first[k]].flags & (F_DUP | F_MOD)) | F_SEG;
        } while (more);
        segs[ns - 1].flags &= ~F_SEG;
        for (int j = 0; j < k; j++) if (segs[first[j]].keynum == segs[first[k]].keynum) distinct = 0;
        if (segs[first[k]].keynum >= MAXKEYS) distinct = 0;
    }
    first[want] = ns;
    /* key numbers from byte 14 when they are distinct (e.g. a clone of a stat), else 0, 1, 2... */
    for (int k = 0; k < want; k++)
        for (int s = first[k]; s < first[k + 1]; s++) segs[s].keynum = distinct ? segs[first[k]].keynum : (unsigned)k;
    *nseg = ns;
    return 0;
}
/* Keep segments grouped per key and sorted by key number. */
static void sort_segs(Seg *segs, int ns) {
    Seg t[MAXSEG];
    int o = 0;
    for (int num = 0; num < MAXKEYS; num++)
        for (int s = 0; s < ns; s++) if ((int)segs[s].keynum == num) t[o++] = segs[s];
    memcpy(segs, t, o * sizeof *t);
}

static int op_create(const unsigned char *db, const uint16_t *dl, const unsigned char *kb, int kn) {
    File f;
    char path[PATH_MAX];
    int rc;
    if (!db || !dl || *dl < 16) return S_DATALEN;
    memset(&f, 0, sizeof f);
    f.reclen = rd16(db); f.pagesize = rd16(db + 2) ? rd16(db + 2) : 4096; f.fflags = rd16(db + 10) & 1;
    if (f.reclen < 1) return S_RECLEN;
    if ((rc = parse_keys(db + 16, *dl - 16, db[4], f.reclen, f.seg, &f.nseg))) return rc;
    sort_segs(f.seg, f.nseg);
    if ((rc = resolve((const char *)kb, path)) < 0) return -rc;
    if (rc == 0 && kn == -1) return S_EXISTS;
    int fd = open(path, O_RDWR | O_CREAT | O_CLOEXEC, 0666);
    if (fd < 0) return S_IO;
    unsigned char h[HDR];
    while (flock(fd, LOCK_EX) && errno == EINTR) ;
    f.gen = !pread_all(fd, h, HDRFIX, 0) && !memcmp(h, MAGIC, 8) ? rd32(h + 8) + 1 : 1;
    if (!f.gen) f.gen = 1;
    f.end = HDR; f.nextid = 1;
    hdr_build(h, &f);
    rc = ftruncate(fd, 0) || pwrite_all(fd, h, HDR, 0) ? S_IO : 0;
    flock(fd, LOCK_UN);
    close(fd);
    return rc;
}

static int op_stat(Handle *h, unsigned char *db, uint16_t *dl) {
    File *f = h->f;
    if (!db || !dl || *dl < 16) return S_DATALEN;
    int rc = lock_file(f, 0), o = 16;
    if (rc) return rc;
    memset(db, 0, 16);
    wr16(db, f->reclen); wr16(db + 2, f->pagesize); db[4] = f->nkeys; wr32(db + 6, f->n); wr16(db + 10, f->fflags);
    for (int i = 0; i < f->nkeys; i++) {
        Key *k = &f->key[i];
        uint32_t uniq = 0;
        unsigned char a[MAXKEYLEN + 1], b[MAXKEYLEN + 1];
        for (int j = 0; j < f->n; j++) {
            key_img(f, k, k->ix[j], j & 1 ? b : a);
            if (!j || key_cmp(f, k, a, b)) uniq++;
        }
        for (int s = k->first; s < k->first + k->nseg && o + 16 <= *dl; s++, o += 16) seg_put(db + o, &f->seg[s], uniq);
    }
    *dl = o;      /* the key buffer is left alone: callers pass the path there, only strlen+1 long */
    unlock_file(f);
    return 0;
}

static int op_create_index(Handle *h, const unsigned char *db, const uint16_t *dl) {
    File *f = h->f;
    Seg segs[MAXSEG];
    int ns, rc;
    if (!db || !dl || *dl < 16) return S_DATALEN;
    if ((rc = lock_file(f, 1))) return rc;
    if ((rc = parse_keys(db, *dl, -1, f->reclen, segs, &ns))) goto out;
    int num = segs[0].keynum;
    if (num >= MAXKEYS || find_key(f, num)) for (num = 0; find_key(f, num); num++) ;
    if (f->nseg + ns > MAXSEG || f->nkeys >= MAXKEYS) { rc = S_NUMKEYS; goto out; }
    for (int s = 0; s < ns; s++) f->seg[f->nseg + s] = segs[s], f->seg[f->nseg + s].keynum = num;
    f->nseg += ns;
    sort_segs(f->seg, f->nseg);
    setup_keys(f);
    build_ix(f);
    Key *k = find_key(f, num);
    unsigned char a[MAXKEYLEN + 1], b[MAXKEYLEN + 1];
    for (int j = 1; !k->dup && j < f->n && !rc; j++) {
        key_img(f, k, k->ix[j - 1], a); key_img(f, k, k->ix[j], b);
        if (!key_cmp(f, k, a, b)) rc = S_DUP;
    }
    if (rc) {                                       /* take the key out again */
        int o = 0;
        for (int s = 0; s < f->nseg; s++) if ((int)f->seg[s].keynum != num) f->seg[o++] = f->seg[s];
        f->nseg = o;
        setup_keys(f); build_ix(f);
        goto out;
    }
    if (!++f->gen) f->gen = 1;
    unsigned char hb[HDR];
    hdr_build(hb, f);
    rc = pwrite_all(f->fd, hb, HDR, 0) ? S_IO : 0;
out:
    unlock_file(f);
    return rc;
}

/* Length to store for insert/update: at least the fixed length; fixed files store exactly it. */
static int write_len(const File *f, const uint16_t *dl, unsigned *len) {
    if (!dl || *dl < f->reclen) return S_DATALEN;
    *len = !(f->fflags & 1) ? f->reclen : *dl > VARMAX ? VARMAX : *dl;
    return 0;
}
static int key_clash(File *f, Key *k, const Rec *r, const Rec *self) {
    unsigned char img[MAXKEYLEN + 1], t[MAXKEYLEN + 1];
    key_img(f, k, r, img);
    for (int i = lbound(f, k, img, 0); i < f->n; i++) {
        key_img(f, k, k->ix[i], t);
        if (key_cmp(f, k, t, img)) break;
        if (k->ix[i] != self) return 1;
    }
    return 0;
}

static int op_insert(Handle *h, const unsigned char *db, const uint16_t *dl, unsigned char *kb, int kn) {
    File *f = h->f;
    Key *k = find_key(f, kn);
    unsigned len;
    int rc;
    if (!k && f->nkeys) return S_BADKEY;
    if (!db) return S_DATALEN;
    if ((rc = lock_file(f, 1))) return rc;
    if ((rc = write_len(f, dl, &len))) goto out;
    Rec *r = rec_new(f->nextid ? f->nextid : 1, db, len);
    for (int i = 0; i < f->nkeys; i++)
        if (!f->key[i].dup && key_clash(f, &f->key[i], r, NULL)) { free(r); rc = S_DUP; goto out; }
    f->nextid = r->id + 1;
    rec_link(f, r, 1);
    if ((rc = append(f, 'P', r, r->id))) { rec_unlink(f, r, 1); free(r); goto out; }
    undo_push(f, r->id, NULL);
    set_pos(h, k, r);
    if (k) key_to_buf(f, k, h->kimg, kb);
out:
    unlock_file(f);
    return rc;
}

static int op_update(Handle *h, const unsigned char *db, const uint16_t *dl, int kn) {
    File *f = h->f;
    Key *k = find_key(f, kn);
    Rec *old, *r;
    unsigned len;
    int rc;
    if (!k && f->nkeys) return S_BADKEY;
    if (h->state != 1) return S_POS;
    if (!db) return S_DATALEN;
    if ((rc = lock_file(f, 1))) return rc;
    if (!(old = rec_get(f, h->id))) { rc = S_POS; goto out; }
    if ((rc = write_len(f, dl, &len))) goto out;
    r = rec_new(old->id, db, len);
    for (int i = 0; i < f->nkeys && !rc; i++) {
        Key *x = &f->key[i];
        unsigned char a[MAXKEYLEN + 1], b[MAXKEYLEN + 1];
        key_img(f, x, old, a); key_img(f, x, r, b);
        if (!memcmp(a, b, x->len)) continue;
        if (!x->mod) rc = S_NOTMOD;
        else if (!x->dup && key_clash(f, x, r, old)) rc = S_DUP;
    }
    if (rc) { free(r); goto out; }
    rec_unlink(f, old, 1);
    rec_link(f, r, 1);
    if ((rc = append(f, 'P', r, r->id))) { rec_unlink(f, r, 1); free(r); rec_link(f, old, 1); goto out; }
    undo_push(f, old->id, old);
    set_pos(h, k, r);
out:
    unlock_file(f);
    return rc;
}

static int op_delete(Handle *h, int kn) {
    File *f = h->f;
    Rec *old;
    int rc;
    if (h->state != 1) return S_POS;
    if ((rc = lock_file(f, 1))) return rc;
    if (!(old = rec_get(f, h->id))) { rc = S_POS; goto out; }
    rec_unlink(f, old, 1);
    if ((rc = append(f, 'D', NULL, old->id))) { rec_link(f, old, 1); goto out; }
    Key *k = find_key(f, h->key >= 0 ? h->key : kn);
    if (k) { key_img(f, k, old, h->kimg); h->key = k->num; h->state = 2; }   /* next/prev go on from here */
    else h->state = 0;
    undo_push(f, old->id, old);
out:
    unlock_file(f);
    return rc;
}

static int deliver(Handle *h, Key *k, Rec *r, int keyonly, unsigned char *db, uint16_t *dl, unsigned char *kb) {
    set_pos(h, k, r);
    if (k) key_to_buf(h->f, k, h->kimg, kb);
    if (keyonly) return 0;
    if (!db || !dl) return S_DATALEN;
    if (*dl < r->len) { memcpy(db, r->d, *dl); return S_DATALEN; }   /* copy what fits */
    memcpy(db, r->d, r->len);
    *dl = r->len;
    return 0;
}

static int op_get(Handle *h, int op, int keyonly, unsigned char *db, uint16_t *dl, unsigned char *kb, int kn) {
    File *f = h->f;
    Key *k = find_key(f, kn);
    unsigned char img[MAXKEYLEN + 1], t[MAXKEYLEN + 1];
    int rc, i = -1;
    if (!k) return S_BADKEY;
    if ((rc = lock_file(f, 0))) return rc;
    if ((op >= 8 && op <= 11) || op == 5) key_from_buf(f, k, kb, img);
    switch (op) {
    case 5:  i = lbound(f, k, img, 0);
             if (i < f->n) key_img(f, k, k->ix[i], t);
             if (i >= f->n || key_cmp(f, k, t, img)) rc = S_NOTFOUND;
             break;
    case 8:  i = lbound(f, k, img, UINT64_MAX); break;
    case 9:  i = lbound(f, k, img, 0); break;
    case 10: i = lbound(f, k, img, 0) - 1; break;
    case 11: i = lbound(f, k, img, UINT64_MAX) - 1; break;
    case 12: i = 0; break;
    case 13: i = f->n - 1; break;
    case 6: case 7: {
        Rec *cur = h->state == 1 ? rec_get(f, h->id) : NULL;
        if (cur) { key_img(f, k, cur, t); i = lbound(f, k, t, cur->id) + (op == 6 ? 1 : -1); }
        else if (h->state && h->key == k->num) i = lbound(f, k, h->kimg, op == 6 ? h->id + 1 : h->id) - (op == 7);
        else rc = S_POS;
        break; }
    }
    if (!rc && (i < 0 || i >= f->n)) rc = S_EOF;
    if (!rc) rc = deliver(h, k, k->ix[i], keyonly, db, dl, kb);
    unlock_file(f);
    return rc;
}

static int stop_engine(void) {
    if (intx) tx_finish(1);
    for (int i = 0; i < nhs; i++) if (hs[i].f) handle_close(&hs[i], NULL);
    return 0;
}

static int dispatch(int op, void *pb, unsigned char *db, uint16_t *dl, unsigned char *kb, int kn) {
    int keyonly = 0;
    if (op < 0) return S_BADOP;
    op %= 100;                          /* +1000: concurrent transaction; +100..+400: lock biases */
    if (op >= 55 && op <= 63) { keyonly = 1; op -= 50; }
    switch (op) {
    case 0:  return op_open(pb, kb);
    case 14: return op_create(db, dl, kb, kn);
    case 19: if (intx) return S_INTX; intx = 1; return 0;
    case 20: case 21: if (!intx) return S_NOTX; tx_finish(op == 21); return 0;
    case 25: return stop_engine();
    }
    Handle *h = handle_of(pb);
    if (!h) return S_NOTOPEN;
    switch (op) {
    case 1:  handle_close(h, pb); return 0;
    case 2:  return op_insert(h, db, dl, kb, kn);
    case 3:  return op_update(h, db, dl, kn);
    case 4:  return op_delete(h, kn);
    case 5: case 6: case 7: case 8: case 9: case 10: case 11: case 12: case 13:
             return op_get(h, op, keyonly, db, dl, kb, kn);
    case 15: return op_stat(h, db, dl);
    case 31: return op_create_index(h, db, dl);
    }
    return S_BADOP;
}

/* ---- exported entry points ---- */
API int BTRCALL(short op, void *posBlock, void *dataBuf, unsigned short *dataLen, void *keyBuf,
                unsigned char keyLen, signed char keyNum) {
    (void)keyLen;                       /* key lengths come from the key definitions */
    pthread_mutex_lock(&mu);
    int rc = dispatch(op, posBlock, dataBuf, dataLen, keyBuf, keyNum);
    pthread_mutex_unlock(&mu);
    return rc;
}
API int WBTRVINIT(const char *initString) { (void)initString; return 0; }
API int WBTRVSTOP(void) {
    pthread_mutex_lock(&mu);
    int rc = stop_engine();
    pthread_mutex_unlock(&mu);
    return rc;
}
/* BtrNetLib's names; its length cell is 4 bytes, read and written here as its low 2 bytes. */
API short btrInit(const char *initString) { return (short)WBTRVINIT(initString); }
API short btrStop(void) { return (short)WBTRVSTOP(); }
API int btrCall(short op, void *pos, void *data, unsigned short *len, void *key, unsigned char keyLen, signed char keyNum) {
    return BTRCALL(op, pos, data, len, key, keyLen, keyNum);
}
