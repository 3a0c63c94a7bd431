/*
 * Stand-in for nfedel.dll, the native DANFE printing library that nfec calls through
 * DllImport("nfedel.dll") (nfecsharp.cs). Not the real library: a plain renderer that writes a
 * one-page PDF naming the document and its access key, so callers get a file and a result.
 *
 * Entry points (StdCall on Windows = the plain C convention on x86-64 Linux; ANSI strings;
 * the managed bool arrives as a 4-byte BOOL, and a returned BOOL is read as an int):
 *   int ImprimeDanfe(xml, pdf, tipoImp, formSeguranca, nProtDpec)  DANFE of an NF-e
 *   int ImprimeDPEC (xml, pdf, tipoImp, nProtDpec)                  DANFE in DPEC/EPEC contingency
 *   int ImprimeCCe  (cce, pdf, imp)                                 CC-e (correction letter)
 *   int CarregaFCI  (xml, file)                                     FCI numbers of an XML to a file
 * Each returns 1 on success and 0 on failure: the input file is missing or unreadable, holds no
 * 44-digit access key (no nFCI number for CarregaFCI), the output path is empty or cannot be
 * written. tipoImp, imp and formSeguranca are only shown on the page: this stand-in never prints,
 * it always renders to the pdf path.
 *
 * Paths: a '\' is turned into '/', as MONO_IOMAP=all does for managed code, so Windows-style
 * paths built by the caller work here. CarregaFCI's caller (NFeFCI) puts an "x" in front of both
 * paths; the stand-in drops that one leading 'x' and uses the rest as the path.
 *
 * How Mono finds it: build it as libnfedel.so (build.sh) and put it in the folder of the
 * assembly that declares the DllImport (e.g. next to nfec.dll) or on LD_LIBRARY_PATH. For
 * DllImport("nfedel.dll") Mono 6.8 strips the ".dll" and tries "libnfedel.so" there; no
 * <dllmap> is needed.
 */
#include <ctype.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define EXPORT __attribute__((visibility("default")))

/* Copy of a path with '\' turned into '/'; drop_x removes one leading 'x'. Caller frees. */
static char *norm_path(const char *p, int drop_x)
{
    if (p == NULL) return NULL;
    if (drop_x && p[0] == 'x') p++;
    if (p[0] == '\0') return NULL;
    char *r = strdup(p);
    if (r == NULL) return NULL;
    for (char *c = r; *c; c++)
        if (*c == '\\') *c = '/';
    return r;
}

/* Whole file as a NUL-terminated string, or NULL. Caller frees. */
static char *read_file(const char *path)
{
    char *p = norm_path(path, 0);
    if (p == NULL) return NULL;
    FILE *f = fopen(p, "rb");
    free(p);
    if (f == NULL) return NULL;
    char *buf = NULL;
    size_t len = 0, cap = 0, n;
    char chunk[8192];
    while ((n = fread(chunk, 1, sizeof chunk, f)) > 0) {
        if (len + n + 1 > cap) {
            cap = (len + n + 1) * 2;
            char *nb = realloc(buf, cap);
            if (nb == NULL) { free(buf); fclose(f); return NULL; }
            buf = nb;
        }
        memcpy(buf + len, chunk, n);
        len += n;
    }
    int err = ferror(f);
    fclose(f);
    if (err || buf == NULL) { free(buf); return NULL; }
    buf[len] = '\0';
    return buf;
}

static int digits_at(const char *s, int n)
{
    for (int i = 0; i < n; i++)
        if (!isdigit((unsigned char)s[i])) return 0;
    return 1;
}

/* Text of the first <tag>...</tag> (no attributes on the tag) into out, or 0. */
static int tag_text(const char *xml, const char *tag, char *out, size_t outsz)
{
    char open[64], close[64];
    snprintf(open, sizeof open, "<%s>", tag);
    snprintf(close, sizeof close, "</%s>", tag);
    const char *a = strstr(xml, open);
    if (a == NULL) return 0;
    a += strlen(open);
    const char *b = strstr(a, close);
    if (b == NULL) return 0;
    size_t n = (size_t)(b - a);
    if (n >= outsz) n = outsz - 1;
    memcpy(out, a, n);
    out[n] = '\0';
    return 1;
}

/* The 44-digit access key: <chNFe> first, then an Id="NFe<44 digits>" attribute. */
static int find_key(const char *xml, char key[45])
{
    char buf[64];
    if (tag_text(xml, "chNFe", buf, sizeof buf) && strlen(buf) == 44 && digits_at(buf, 44)) {
        memcpy(key, buf, 45);
        return 1;
    }
    for (const char *p = strstr(xml, "Id="); p != NULL; p = strstr(p + 3, "Id=")) {
        const char *v = p + 3;
        if ((*v == '"' || *v == '\'') && strncmp(v + 1, "NFe", 3) == 0 && digits_at(v + 4, 44)) {
            memcpy(key, v + 4, 44);
            key[44] = '\0';
            return 1;
        }
    }
    return 0;
}

/* PDF text (WinAnsi/Latin-1): UTF-8 letters up to U+00FF become one byte, others '?',
 * and ( ) \ are escaped. */
static void pdf_text(FILE *f, const char *s)
{
    const unsigned char *u = (const unsigned char *)s;
    while (*u) {
        unsigned c = *u++;
        if (c >= 0x80) {
            if ((c & 0xE0) == 0xC0 && (*u & 0xC0) == 0x80) {
                c = ((c & 0x1F) << 6) | (*u++ & 0x3F);
                if (c > 0xFF) c = '?';
            } else {
                while ((*u & 0xC0) == 0x80) u++;
                c = '?';
            }
        }
        if (c < 0x20) c = ' ';
        if (c == '(' || c == ')' || c == '\\') fputc('\\', f);
        fputc((int)c, f);
    }
}

#define MAX_LINES 40

/* Writes a one-page A4 PDF with the lines given; 1 on success. */
static int write_pdf(const char *path, const char **lines, int nlines)
{
    char *p = norm_path(path, 0);
    if (p == NULL) return 0;

    /* The content stream first, into memory, so its length is known. */
    char *content = NULL;
    size_t clen = 0;
    FILE *cs = open_memstream(&content, &clen);
    if (cs == NULL) { free(p); return 0; }
    fputs("BT /F1 11 Tf 14 TL 50 790 Td\n", cs);
    for (int i = 0; i < nlines; i++) {
        fputc('(', cs);
        pdf_text(cs, lines[i]);
        fputs(") Tj T*\n", cs);
    }
    fputs("ET\n", cs);
    fclose(cs);

    FILE *f = fopen(p, "wb");
    free(p);
    if (f == NULL) { free(content); return 0; }

    long off[6];
    fputs("%PDF-1.4\n%\xE2\xE3\xCF\xD3\n", f);
    off[1] = ftell(f);
    fputs("1 0 obj\n<< /Type /Catalog /Pages 2 0 R >>\nendobj\n", f);
    off[2] = ftell(f);
    fputs("2 0 obj\n<< /Type /Pages /Kids [3 0 R] /Count 1 >>\nendobj\n", f);
    off[3] = ftell(f);
    fputs("3 0 obj\n<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] "
          "/Resources << /Font << /F1 4 0 R >> >> /Contents 5 0 R >>\nendobj\n", f);
    off[4] = ftell(f);
    fputs("4 0 obj\n<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica "
          "/Encoding /WinAnsiEncoding >>\nendobj\n", f);
    off[5] = ftell(f);
    fprintf(f, "5 0 obj\n<< /Length %lu >>\nstream\n", (unsigned long)clen);
    fwrite(content, 1, clen, f);
    fputs("endstream\nendobj\n", f);
    free(content);
    long xref = ftell(f);
    fputs("xref\n0 6\n0000000000 65535 f \n", f);
    for (int i = 1; i <= 5; i++)
        fprintf(f, "%010ld 00000 n \n", off[i]);
    fprintf(f, "trailer\n<< /Size 6 /Root 1 0 R >>\nstartxref\n%ld\n%%%%EOF\n", xref);
    int ok = !ferror(f);
    if (fclose(f) != 0) ok = 0;
    return ok;
}

/* Splits text into lines of at most width bytes (at spaces where it can) into store. */
static int wrap(const char *text, char store[][100], int max, int width)
{
    int n = 0;
    size_t len = strlen(text);
    size_t i = 0;
    while (i < len && n < max) {
        size_t take = len - i;
        if (take > (size_t)width) {
            take = (size_t)width;
            size_t sp = take;
            while (sp > 0 && text[i + sp] != ' ') sp--;
            if (sp > 0) take = sp;
        }
        memcpy(store[n], text + i, take);
        store[n][take] = '\0';
        n++;
        i += take;
        while (text[i] == ' ') i++;
    }
    return n;
}

/* Common part: reads the XML, finds the key, writes the page. */
static int render(const char *title, const char *xml_path, const char *pdf_path,
                  const char *extra1, const char *extra2, const char *text_tag)
{
    if (pdf_path == NULL || pdf_path[0] == '\0') return 0;
    char *xml = read_file(xml_path);
    if (xml == NULL) return 0;
    char key[45];
    if (!find_key(xml, key)) { free(xml); return 0; }

    char keyline[80], fileline[600], text[1200] = "";
    char wrapped[8][100];
    const char *lines[MAX_LINES];
    int n = 0;
    lines[n++] = title;
    lines[n++] = "Stand-in do nfedel.dll (pagina simples, nao e o DANFE real)";
    lines[n++] = "";
    snprintf(keyline, sizeof keyline, "Chave de acesso: %s", key);
    lines[n++] = keyline;
    snprintf(fileline, sizeof fileline, "Arquivo: %s", xml_path);
    lines[n++] = fileline;
    if (extra1 != NULL) lines[n++] = extra1;
    if (extra2 != NULL) lines[n++] = extra2;
    if (text_tag != NULL && tag_text(xml, text_tag, text, sizeof text)) {
        lines[n++] = "";
        int w = wrap(text, wrapped, 8, 90);
        for (int i = 0; i < w; i++) lines[n++] = wrapped[i];
    }
    int ok = write_pdf(pdf_path, lines, n);
    free(xml);
    return ok;
}

EXPORT int ImprimeDanfe(const char *xml, const char *pdf, int tipoImp, int formSeguranca,
                        const char *nProtDpec)
{
    char l1[80], l2[200];
    snprintf(l1, sizeof l1, "tipoImp: %d  formSeguranca: %s", tipoImp, formSeguranca ? "sim" : "nao");
    const char *p2 = NULL;
    if (nProtDpec != NULL && nProtDpec[0] != '\0') {
        snprintf(l2, sizeof l2, "Protocolo DPEC: %s", nProtDpec);
        p2 = l2;
    }
    return render("DANFE - Documento Auxiliar da Nota Fiscal Eletronica", xml, pdf, l1, p2, NULL);
}

EXPORT int ImprimeDPEC(const char *xml, const char *pdf, int tipoImp, const char *nProtDpec)
{
    char l1[80], l2[200];
    snprintf(l1, sizeof l1, "tipoImp: %d", tipoImp);
    snprintf(l2, sizeof l2, "Protocolo DPEC: %s", nProtDpec != NULL ? nProtDpec : "");
    return render("DANFE em contingencia DPEC", xml, pdf, l1, l2, NULL);
}

EXPORT int ImprimeCCe(const char *cce, const char *pdf, int imp)
{
    char l1[80];
    snprintf(l1, sizeof l1, "imp: %d", imp);
    return render("CC-e - Carta de Correcao Eletronica", cce, pdf, l1, NULL, "xCorrecao");
}

/* The next "<det>" or "<det nItem=...>" element (not <detPag> or <detEvento>), or NULL. */
static const char *find_det(const char *p)
{
    for (p = strstr(p, "<det"); p != NULL; p = strstr(p + 4, "<det"))
        if (p[4] == ' ' || p[4] == '>') return p;
    return NULL;
}

/* Writes one line "cProd;nFCI" for each <det> item of the XML that has an <nFCI>. */
EXPORT int CarregaFCI(const char *xml_path, const char *file_path)
{
    char *out = norm_path(file_path, 1);
    if (out == NULL) return 0;
    char *in = norm_path(xml_path, 1);
    char *xml = in != NULL ? read_file(in) : NULL;
    free(in);
    if (xml == NULL) { free(out); return 0; }

    char *lines = NULL;
    size_t len = 0;
    FILE *m = open_memstream(&lines, &len);
    int count = 0;
    if (m != NULL) {
        /* Each item: the text from one "<det" to the next (or the end). */
        const char *p = find_det(xml);
        while (p != NULL) {
            const char *next = find_det(p + 4);
            size_t n = next != NULL ? (size_t)(next - p) : strlen(p);
            char *item = strndup(p, n);
            char cprod[128] = "", nfci[128];
            if (item != NULL && tag_text(item, "nFCI", nfci, sizeof nfci) && nfci[0] != '\0') {
                tag_text(item, "cProd", cprod, sizeof cprod);
                fprintf(m, "%s;%s\n", cprod, nfci);
                count++;
            }
            free(item);
            p = next;
        }
        fclose(m);
    }
    free(xml);

    int ok = 0;
    if (count > 0) {
        FILE *f = fopen(out, "wb");
        if (f != NULL) {
            ok = fwrite(lines, 1, len, f) == len;
            if (fclose(f) != 0) ok = 0;
        }
    }
    free(lines);
    free(out);
    return ok;
}
