/*
 * win32stub.c - a stand-in for the few Windows API functions the project imports, written for
 * this project (stubs/win32). Mono loads it through the <dllmap> of each assembly's .dll.config
 * (kernel32 / KERNEL32.DLL / user32 -> libwin32stub.so).
 *
 * kernel32 GetPrivateProfileString and WritePrivateProfileString (A and W forms): read and write
 * real INI files with Windows' rules. Sections and keys match case-insensitively, names and values
 * are trimmed, quotes around a value are stripped, the default is returned when the key is absent;
 * the return value is the count of characters copied without the NUL, a value is cut to nSize-1
 * and a list (NULL section: all section names; NULL key: all keys of the section) to nSize-2 with
 * two NULs. Writing a NULL value deletes the key, a NULL key deletes the section; the file and the
 * section are created when missing; the other lines of the file are kept as they are.
 * The files are in Windows-1252. The W forms take UTF-16 (uint16_t, as Mono marshals
 * CharSet.Unicode); the A forms take the process's ANSI strings, which Mono on Linux marshals
 * as UTF-8. Paths may come with backslashes and a drive letter: '\' becomes '/', "X:" is dropped,
 * and a part of the path that doesn't exist is matched case-insensitively in its directory.
 * Each call reads the file under flock() (shared to read, exclusive to write); nothing is cached.
 *
 * kernel32 GetConsoleWindow and user32 ShowWindow: Linux has no console window to hide;
 * GetConsoleWindow returns NULL and ShowWindow does nothing and returns FALSE.
 */
#define _GNU_SOURCE
#include <dirent.h>
#include <errno.h>
#include <fcntl.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <sys/file.h>
#include <unistd.h>

#define API __attribute__((visibility("default")))

enum enc { A, W };

/* Unicode of the Windows-1252 bytes 0x80..0x9F (the five undefined ones map to themselves). */
static const uint16_t cp1252[32] = {
    0x20AC, 0x0081, 0x201A, 0x0192, 0x201E, 0x2026, 0x2020, 0x2021, 0x02C6, 0x2030, 0x0160,
    0x2039, 0x0152, 0x008D, 0x017D, 0x008F, 0x0090, 0x2018, 0x2019, 0x201C, 0x201D, 0x2022,
    0x2013, 0x2014, 0x02DC, 0x2122, 0x0161, 0x203A, 0x0153, 0x009D, 0x017E, 0x0178 };

static unsigned to_unicode(unsigned char c) { return c >= 0x80 && c < 0xA0 ? cp1252[c - 0x80] : c; }

static char from_unicode(unsigned u)
{
    if (u < 0x80 || (u >= 0xA0 && u < 0x100)) return (char)u;
    for (int i = 0; i < 32; i++) if (cp1252[i] == u) return (char)(0x80 + i);
    return '?';
}

static unsigned char upper1252(unsigned char c)
{
    if ((c >= 'a' && c <= 'z') || (c >= 0xE0 && c <= 0xFE && c != 0xF7)) return c - 32;
    if (c == 0x9A || c == 0x9C || c == 0x9E) return c - 16;
    return c == 0xFF ? 0x9F : c;
}

static int blank(char c) { return c == ' ' || c == '\t' || c == '\r' || c == '\n' || c == '\v' || c == '\f' || c == 0x1A; }

/* Next code point of a UTF-16 or UTF-8 string, advancing *i; 0 at the end. */
static unsigned next_cp(const void *s, enum enc e, size_t *i)
{
    if (e == W) {
        const uint16_t *w = s; unsigned u = w[(*i)++];
        if (u >= 0xD800 && u < 0xDC00 && w[*i] >= 0xDC00 && w[*i] < 0xE000)
            u = 0x10000 + ((u - 0xD800) << 10) + (w[(*i)++] - 0xDC00);
        return u;
    }
    const unsigned char *b = s; unsigned u = b[(*i)++];
    if (u < 0x80) return u;
    int more = u >= 0xF0 ? 3 : u >= 0xE0 ? 2 : u >= 0xC0 ? 1 : 0;
    if (u >= 0x80 && !more) return 0xFFFD;
    u &= 0x3F >> more;
    while (more-- && (b[*i] & 0xC0) == 0x80) u = (u << 6) | (b[(*i)++] & 0x3F);
    return u;
}

/* The caller's string in Windows-1252 (malloc'd), trimmed when asked; NULL stays NULL. */
static char *in_text(const void *s, enum enc e, int trim)
{
    if (!s) return NULL;
    size_t n = 0, i = 0; unsigned u;
    while (e == W ? ((const uint16_t *)s)[n] : ((const char *)s)[n]) n++;
    char *r = malloc(n + 1), *p = r;
    while ((u = next_cp(s, e, &i))) *p++ = from_unicode(u);
    *p = 0;
    if (trim) {
        char *b = r;
        while (blank(*b)) b++;
        while (p > b && blank(p[-1])) *--p = 0;
        memmove(r, b, p - b + 1);
    }
    return r;
}

/* The caller's path as a Linux path (UTF-8, malloc'd). */
static char *in_path(const void *s, enum enc e)
{
    if (!s) return NULL;
    size_t n = 0, i = 0; unsigned u;
    while (e == W ? ((const uint16_t *)s)[n] : ((const char *)s)[n]) n++;
    char *r = malloc(n * 3 + 1), *p = r;
    while ((u = next_cp(s, e, &i))) {
        if (u == '\\') u = '/';
        if (u < 0x80) *p++ = (char)u;
        else if (u < 0x800) { *p++ = 0xC0 | u >> 6; *p++ = 0x80 | (u & 0x3F); }
        else if (u < 0x10000) { *p++ = 0xE0 | u >> 12; *p++ = 0x80 | (u >> 6 & 0x3F); *p++ = 0x80 | (u & 0x3F); }
        else { *p++ = 0xF0 | u >> 18; *p++ = 0x80 | (u >> 12 & 0x3F); *p++ = 0x80 | (u >> 6 & 0x3F); *p++ = 0x80 | (u & 0x3F); }
    }
    *p = 0;
    if (((r[0] | 0x20) >= 'a' && (r[0] | 0x20) <= 'z') && r[1] == ':') memmove(r, r + 2, strlen(r + 2) + 1);
    /* each part of the path that doesn't exist takes the name that matches it case-insensitively */
    for (char *c = r; *c;) {
        if (*c == '/') { c++; continue; }
        size_t len = strcspn(c, "/");
        char save = c[len]; c[len] = 0;
        if (access(r, F_OK) != 0) {
            char sep = c > r ? c[-1] : 0;
            if (c > r) c[-1] = 0;
            DIR *d = opendir(c == r ? "." : c - 1 == r ? "/" : r);
            if (c > r) c[-1] = sep;
            struct dirent *de;
            while (d && (de = readdir(d)))
                if (!strcasecmp(de->d_name, c)) { memcpy(c, de->d_name, len); break; }
            if (d) closedir(d);
        }
        c[len] = save; c += len;
    }
    return r;
}

/*
 * Copies text (Windows-1252, len bytes, NULs between the names of a list) to the caller's buffer
 * of size characters (UTF-16 for W, UTF-8 bytes for A) by Windows' rules; returns the count copied.
 */
static int out_text(void *buf, int size, enum enc e, const char *text, size_t len, int list)
{
    if (!buf || size <= 0) return 0;
    size_t n = 0, k, sz = (size_t)size;
    uint16_t *w = e == W ? malloc((len + 1) * 2) : NULL;
    unsigned char *b = e == A ? malloc(len * 3 + 1) : NULL;
    for (size_t i = 0; i < len; i++) {
        unsigned u = to_unicode((unsigned char)text[i]);
        if (w) w[n++] = (uint16_t)u;
        else if (u < 0x80) b[n++] = (unsigned char)u;
        else if (u < 0x800) { b[n++] = 0xC0 | u >> 6; b[n++] = 0x80 | (u & 0x3F); }
        else { b[n++] = 0xE0 | u >> 12; b[n++] = 0x80 | (u >> 6 & 0x3F); b[n++] = 0x80 | (u & 0x3F); }
    }
    int cut = n + 1 > sz;  /* a list holds a NUL after each name, then the final NUL */
    k = !cut ? n : list ? (sz >= 2 ? sz - 2 : 0) : sz - 1;
    if (cut && b) while (k > 0 && (b[k] & 0xC0) == 0x80) k--;  /* no half character */
    for (size_t i = 0; i < sz && (i <= k || (cut && list)); i++) {
        unsigned v = i < k ? (w ? w[i] : b[i]) : 0;
        if (w) ((uint16_t *)buf)[i] = (uint16_t)v; else ((unsigned char *)buf)[i] = (unsigned char)v;
    }
    free(w); free(b);
    return (int)(cut && list ? (sz >= 2 ? sz - 2 : 0) : k);
}

/* The lines of an INI file, without their end of line. */
typedef struct { char **line; size_t n, cap; const char *eol; } Ini;

static void ins_line(Ini *f, size_t at, char *s)
{
    if (f->n == f->cap) f->line = realloc(f->line, (f->cap = f->cap * 2 + 16) * sizeof(char *));
    memmove(f->line + at + 1, f->line + at, (f->n - at) * sizeof(char *));
    f->line[at] = s; f->n++;
}

static void del_lines(Ini *f, size_t from, size_t to)
{
    for (size_t i = from; i < to; i++) free(f->line[i]);
    memmove(f->line + from, f->line + to, (f->n - to) * sizeof(char *));
    f->n -= to - from;
}

static void load(int fd, Ini *f)
{
    size_t len = 0, cap = 4096; ssize_t r;
    char *d = malloc(cap);
    f->n = 0; f->eol = "\r\n";
    if (fd >= 0)
        while ((r = pread(fd, d + len, cap - len, len)) > 0)
            if ((len += r) == cap) d = realloc(d, cap *= 2);
    if (len && memchr(d, '\n', len) && !memmem(d, len, "\r\n", 2)) f->eol = "\n";
    for (size_t i = 0; i < len;) {
        size_t e = i; while (e < len && d[e] != '\n') e++;
        size_t l = e > i && d[e - 1] == '\r' ? e - 1 - i : e - i;
        char *s = malloc(l + 1); memcpy(s, d + i, l); s[l] = 0;
        for (size_t j = 0; j < l; j++) if (!s[j]) s[j] = ' ';
        ins_line(f, f->n, s);
        i = e + 1;
    }
    free(d);
}

static void free_ini(Ini *f) { del_lines(f, 0, f->n); free(f->line); }

/* Kind of a line: 1 section header, 2 key (value NULL when there is no '='), 0 blank/comment. */
static int parse(const char *l, const char **name, size_t *nlen, const char **val, size_t *vlen)
{
    while (blank(*l)) l++;
    if (!*l || *l == ';') return 0;
    const char *end = l + strlen(l), *q;
    int kind = 2;
    *val = NULL; *vlen = 0;
    if (*l == '[' && (q = strchr(l, ']'))) { l++; end = q; kind = 1; }
    else if ((q = strchr(l, '='))) {
        const char *v = q + 1, *ve = end;
        while (blank(*v)) v++;
        while (ve > v && blank(ve[-1])) ve--;
        *val = v; *vlen = ve - v; end = q;
    }
    while (l < end && blank(*l)) l++;
    while (end > l && blank(end[-1])) end--;
    *name = l; *nlen = end - l;
    return kind;
}

static int same(const char *a, size_t alen, const char *b)
{
    if (strlen(b) != alen) return 0;
    for (size_t i = 0; i < alen; i++)
        if (upper1252((unsigned char)a[i]) != upper1252((unsigned char)b[i])) return 0;
    return 1;
}

/* Index of the header of section sec (or of the first key line of it with key), else -1. */
static long find(Ini *f, const char *sec, const char *key, size_t *end)
{
    const char *nm, *v; size_t nl, vl; long hdr = -1;
    for (size_t i = 0; i < f->n; i++) {
        int k = parse(f->line[i], &nm, &nl, &v, &vl);
        if (k == 1 && hdr >= 0) { if (end) *end = i; return key ? -1 : hdr; }
        if (k == 1 && same(nm, nl, sec)) hdr = i;
        if (k == 2 && hdr >= 0 && key && same(nm, nl, key)) return i;
    }
    if (end) *end = f->n;
    return key ? -1 : hdr;
}

static int get_profile(const void *app, const void *key, const void *def, void *buf, int size,
                       const void *file, enum enc e)
{
    char *sec = in_text(app, e, 1), *k = in_text(key, e, 1), *d = in_text(def, e, 0);
    char *path = in_path(file, e), *out = NULL;
    const char *nm, *v; size_t nl, vl, len = 0, end; int ret;
    int fd = path ? open(path, O_RDONLY) : -1;
    Ini f = { 0 };
    if (fd >= 0) flock(fd, LOCK_SH);
    load(fd, &f);
    if (fd >= 0) close(fd);
    if (!sec || !k) {  /* the list of the section names, or of the keys of the section */
        long hdr = sec ? find(&f, sec, NULL, &end) : -1;
        out = malloc(1);
        for (size_t i = sec ? (size_t)hdr + 1 : 0; (sec ? hdr >= 0 && i < end : i < f.n); i++)
            if (parse(f.line[i], &nm, &nl, &v, &vl) == (sec ? 2 : 1) && nl) {
                out = realloc(out, len + nl + 1);
                memcpy(out + len, nm, nl); out[len + nl] = 0; len += nl + 1;
            }
        ret = out_text(buf, size, e, out, len, 1);
    } else {
        long i = *k ? find(&f, sec, k, NULL) : -1;
        if (i >= 0 && (parse(f.line[i], &nm, &nl, &v, &vl), v)) {
            if (vl >= 2 && (*v == '"' || *v == '\'') && v[vl - 1] == *v) v++, vl -= 2;
            ret = out_text(buf, size, e, v, vl, 0);
        } else {
            size_t dl = d ? strlen(d) : 0;
            while (dl && d[dl - 1] == ' ') dl--;
            ret = out_text(buf, size, e, d ? d : "", dl, 0);
        }
    }
    free_ini(&f); free(out); free(sec); free(k); free(d); free(path);
    return ret;
}

static long write_profile(const void *app, const void *key, const void *val, const void *file, enum enc e)
{
    char *sec = in_text(app, e, 1), *k = in_text(key, e, 1), *v = in_text(val, e, 1), *path = in_path(file, e);
    long ret = 0; int changed = 0;
    int fd = sec && path ? open(path, O_RDWR | (k && v ? O_CREAT : 0), 0666) : -1;
    Ini f = { 0 };
    if (fd < 0) ret = sec && path && !(k && v) && errno == ENOENT;  /* nothing to delete */
    else {
        const char *nm, *vv; size_t nl, vl, end;
        flock(fd, LOCK_EX);
        load(fd, &f);
        long hdr = find(&f, sec, NULL, &end), at = hdr >= 0 && k ? find(&f, sec, k, NULL) : -1;
        if (hdr >= 0 && !k) { del_lines(&f, hdr, end); changed = 1; }
        else if (at >= 0 && !v) { del_lines(&f, at, at + 1); changed = 1; }
        else if (k && v) {
            char *s = malloc(strlen(k) + strlen(v) + 2);
            if (at >= 0) {  /* the key keeps its name as written in the file */
                parse(f.line[at], &nm, &nl, &vv, &vl);
                memcpy(s, nm, nl); s[nl] = '='; strcpy(s + nl + 1, v);
                free(f.line[at]); f.line[at] = s;
            } else {
                strcpy(s, k); strcat(s, "="); strcat(s, v);
                if (hdr < 0) {  /* a new section at the end, after a blank line */
                    char *h = malloc(strlen(sec) + 3);
                    strcpy(h, "["); strcat(h, sec); strcat(h, "]");
                    if (f.n && f.line[f.n - 1][strspn(f.line[f.n - 1], " \t\x1a")])
                        ins_line(&f, f.n, strdup(""));
                    ins_line(&f, f.n, h);
                    ins_line(&f, f.n, s);
                } else {  /* after the last key of the section */
                    size_t pos = hdr + 1;
                    for (size_t i = pos; i < end; i++)
                        if (parse(f.line[i], &nm, &nl, &vv, &vl) == 2) pos = i + 1;
                    ins_line(&f, pos, s);
                }
            }
            changed = 1;
        }
        ret = 1;
        if (changed) {
            size_t len = 0, el = strlen(f.eol);
            for (size_t i = 0; i < f.n; i++) len += strlen(f.line[i]) + el;
            char *d = malloc(len + 1), *p = d;
            for (size_t i = 0; i < f.n; i++) p = stpcpy(stpcpy(p, f.line[i]), f.eol);
            ret = ftruncate(fd, 0) == 0 && pwrite(fd, d, len, 0) == (ssize_t)len;
            free(d);
        }
        close(fd);
        free_ini(&f);
    }
    free(sec); free(k); free(v); free(path);
    return ret;
}

API int GetPrivateProfileStringA(const char *app, const char *key, const char *def, char *buf, int size, const char *file)
{ return get_profile(app, key, def, buf, size, file, A); }

API int GetPrivateProfileStringW(const uint16_t *app, const uint16_t *key, const uint16_t *def, uint16_t *buf, int size, const uint16_t *file)
{ return get_profile(app, key, def, buf, size, file, W); }

/* BOOL on Windows; Cyvelix.Core and ManagerDAL declare it returning Int64, so all of the register is set. */
API long WritePrivateProfileStringA(const char *app, const char *key, const char *val, const char *file)
{ return write_profile(app, key, val, file, A); }

API long WritePrivateProfileStringW(const uint16_t *app, const uint16_t *key, const uint16_t *val, const uint16_t *file)
{ return write_profile(app, key, val, file, W); }

API void *GetConsoleWindow(void) { return NULL; }

API int ShowWindow(void *hwnd, int cmd) { return 0; }
