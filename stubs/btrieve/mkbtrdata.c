/*
 * mkbtrdata.c - makes an empty data folder for the stand-in for the Btrieve engine written for
 * this project (stubs/btrieve, libjwbtrv.so).
 *
 *   mkbtrdata [-f] [-s schema.txt] <folder> [agenda-count]
 *
 * Creates <folder> if needed, then every file of schema.txt (by default the one beside this
 * program) through the engine's own Create operation (op 14), "##" in a name standing for
 * 01..agenda-count (default 3), and the flat files CONST_W.DAT (5632 zero bytes) and CONST_W2.DAT
 * (8192 zero bytes), which are read with FileStream, not through the engine. Files already there
 * are kept, unless -f is given.
 */
#include <errno.h>
#include <limits.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <unistd.h>

int BTRCALL(short op, void *posBlock, void *dataBuf, unsigned short *dataLen, void *keyBuf,
            unsigned char keyLen, signed char keyNum);

static int force, failed;

static void wr16(unsigned char *p, unsigned v) { p[0] = v; p[1] = v >> 8; }

static int mkdirs(const char *dir) {
    char p[PATH_MAX];
    snprintf(p, sizeof p, "%s", dir);
    for (char *c = p + 1; *c; c++)
        if (*c == '/') { *c = 0; if (mkdir(p, 0777) && errno != EEXIST) return -1; *c = '/'; }
    return mkdir(p, 0777) && errno != EEXIST ? -1 : 0;
}

/* A file of the schema, kept as the create buffer: 16-byte header + 16 bytes per segment. */
static char name[256];
static unsigned char spec[16 + 16 * 128];
static int nseg, lastkey, have;

static void create(const char *dir, int agendas) {
    int n = strstr(name, "##") ? agendas : 1;
    if (!have) return;
    for (int i = 1; i <= n; i++) {
        char fname[256], path[PATH_MAX], *hash = strstr(name, "##");
        unsigned char pos[128] = { 0 }, buf[sizeof spec];
        unsigned short len = 16 + 16 * nseg;
        snprintf(fname, sizeof fname, "%s", name);
        if (hash) { char t[3]; snprintf(t, sizeof t, "%02d", i % 100); memcpy(fname + (hash - name), t, 2); }
        snprintf(path, sizeof path, "%s/%s", dir, fname);
        memcpy(buf, spec, len);
        int rc = BTRCALL(14, pos, buf, &len, path, 255, force ? 0 : -1);
        if (rc == 59) printf("kept     %s\n", path);
        else if (rc) { fprintf(stderr, "mkbtrdata: create %s: Btrieve status %d\n", path, rc); failed = 1; }
        else printf("created  %s\n", path);
    }
}

static void flat(const char *dir, const char *fname, size_t size) {
    char path[PATH_MAX];
    snprintf(path, sizeof path, "%s/%s", dir, fname);
    if (!force && access(path, F_OK) == 0) { printf("kept     %s\n", path); return; }
    FILE *f = fopen(path, "wb");
    char *z = calloc(1, size);
    if (!f || fwrite(z, 1, size, f) != size || fclose(f)) { fprintf(stderr, "mkbtrdata: cannot write %s\n", path); failed = 1; }
    else printf("created  %s\n", path);
    free(z);
}

static int parse_flags(char *tok, unsigned *flags) {
    for (; tok; tok = strtok(NULL, " \t\r\n")) {
        if (!strcmp(tok, "dup")) *flags |= 0x1;
        else if (!strcmp(tok, "mod")) *flags |= 0x2;
        else if (!strcmp(tok, "desc")) *flags |= 0x40;
        else if (!strcmp(tok, "nocase")) *flags |= 0x400;
        else if (tok[0] == '#') break;
        else return -1;
    }
    return 0;
}
static int type_of(const char *t) {
    static const struct { const char *n; int v; } T[] = {
        { "str", 0 }, { "int", 1 }, { "lstr", 10 }, { "zstr", 11 }, { "ubin", 14 }, { "autoinc", 15 } };
    for (size_t i = 0; i < sizeof T / sizeof *T; i++) if (!strcmp(t, T[i].n)) return T[i].v;
    return -1;
}

int main(int argc, char **argv) {
    char schema[PATH_MAX] = "", line[512];
    int opt, agendas = 3, ln = 0;
    while ((opt = getopt(argc, argv, "fs:")) != -1) {
        if (opt == 'f') force = 1;
        else if (opt == 's') snprintf(schema, sizeof schema, "%s", optarg);
        else goto usage;
    }
    if (optind >= argc || argc - optind > 2) goto usage;
    const char *dir = argv[optind];
    if (argc - optind == 2 && (agendas = atoi(argv[optind + 1])) < 1) goto usage;
    if (!*schema) {                                   /* schema.txt beside this program */
        ssize_t n = readlink("/proc/self/exe", schema, sizeof schema - 16);
        char *slash;
        if (n < 0) n = 0;
        schema[n] = 0;
        if ((slash = strrchr(schema, '/'))) strcpy(slash + 1, "schema.txt");
        else strcpy(schema, "schema.txt");
    }
    FILE *in = fopen(schema, "r");
    if (!in) { fprintf(stderr, "mkbtrdata: cannot read %s\n", schema); return 1; }
    if (mkdirs(dir)) { fprintf(stderr, "mkbtrdata: cannot create folder %s\n", dir); return 1; }

    while (fgets(line, sizeof line, in)) {
        char *tok = strtok(line, " \t\r\n");
        ln++;
        if (!tok || tok[0] == '#') continue;
        if (!strcmp(tok, "file")) {
            char *n = strtok(NULL, " \t\r\n"), *l = strtok(NULL, " \t\r\n"), *v = strtok(NULL, " \t\r\n");
            if (!n || !l || !v || (strcmp(v, "fixed") && strcmp(v, "var"))) goto bad;
            create(dir, agendas);
            snprintf(name, sizeof name, "%s", n);
            memset(spec, 0, sizeof spec);
            wr16(spec, atoi(l)); wr16(spec + 2, 4096); wr16(spec + 10, !strcmp(v, "var"));
            nseg = 0; lastkey = -1; have = 1;
        } else if (!strcmp(tok, "key") && have) {
            char *k = strtok(NULL, " \t\r\n"), *p = strtok(NULL, " \t\r\n"), *l = strtok(NULL, " \t\r\n"),
                 *t = strtok(NULL, " \t\r\n");
            unsigned flags = 0x100;                   /* extended key type */
            if (!k || !p || !l || !t || type_of(t) < 0 || parse_flags(strtok(NULL, " \t\r\n"), &flags) || nseg == 128) goto bad;
            unsigned char *s = spec + 16 + 16 * nseg;
            if (atoi(k) == lastkey) s[-16 + 4] |= 0x10;   /* previous segment goes on in this one */
            else spec[4]++;                               /* a new key */
            wr16(s, atoi(p)); wr16(s + 2, atoi(l)); wr16(s + 4, flags); s[10] = type_of(t); s[14] = atoi(k);
            lastkey = atoi(k); nseg++;
        } else goto bad;
    }
    fclose(in);
    create(dir, agendas);
    flat(dir, "CONST_W.DAT", 5632);
    flat(dir, "CONST_W2.DAT", 8192);
    return failed;
bad:
    fprintf(stderr, "mkbtrdata: %s:%d: cannot read this line\n", schema, ln);
    return 1;
usage:
    fprintf(stderr, "usage: mkbtrdata [-f] [-s schema.txt] <folder> [agenda-count]\n");
    return 2;
}
