/*
 * Stand-in for SAT.dll, the driver of the SAT fiscal device (CF-e-SAT) that rendarix calls
 * through DllImport("SAT.dll") (belvovia/nfsecsharp.cs). Not the real driver nor a device: a plain
 * one that answers each call in the device's '|'-separated format, from what it is sent.
 *
 * Entry points (StdCall on Windows = the plain C convention on x86-64 Linux; strings arrive as
 * UTF-8 from Mono; the returned string stays valid until the next call):
 *   ConsultarSAT(sessao)                                08000
 *   ConsultarStatusOperacional(sessao, cod)             10000, serial number, date and time, last CF-e key
 *   EnviarDadosVenda(sessao, cod, dadosVenda)           06000 with the CF-e made from the sale (field 6,
 *       base64), its key (field 8, "CFe" + 44 digits), total, consumer document and QR-code signature;
 *       06010 when the sale fails a check (message in field 3)
 *   CancelarUltimaVenda(sessao, cod, chave, dadosCancelamento)
 *                                                       07000 with the CFeCanc of the sale named, which
 *       must be the last sale, not yet cancelled, and named by the request too (else 07007)
 *   ConsultarNumeroSessao(sessao, cod, sessaoConsultada)  the reply that session got, or 11003 (not kept)
 *   DesbloquearSAT(sessao, cod)                         17000
 *   TesteFimAFim(sessao, cod, dadosVenda)               09000 with a CF-e made as for a sale (field 5
 *       base64, field 8 key); it takes no number
 *   ExtrairLogs(sessao, cod)                            15000 with the log (field 5, base64): one entry
 *       "sessao N: retorno CCCCC\nyyyyMMddHHmmss" per reply given, entries joined by '|'
 *   AtualizarSoftwareSAT(sessao, cod)                   14000
 * A wrong activation code gets the call's own code for it (06001, 07001, 09001, 10001, 11001,
 * 14001, 15001, 17001). The right one is $SAT_ATIVACAO (default 12345678).
 *
 * The CF-e: key = cUF 35 + yyMM + emitter CNPJ + model 59 + serial number + CF-e number + cNF (the
 * session) + check digit. ide is filled in (number, date, time, and for assinaturaQRCODE, in place
 * of the device's signature, the base64 of key, date and time, total and consumer document). emit,
 * dest, entrega, each det (imposto included) and infAdic are the sale's own (so the taxpayer's name
 * and address, which a device keeps from its activation, come from emit as sent). Each prod gets
 * vProd = qCom x vUnCom and vItem = vProd - vDesc + vOutro; total gets ICMSTot (vProd, vDesc, vOutro;
 * taxes are not worked out: 0.00), vCFe and vCFeLei12741 (the items' vItem12741); pgto gets vTroco.
 * Checks: an emitter CNPJ of 14 digits, at least one item, each with qCom and vUnCom above zero,
 * payments that cover vCFe.
 *
 * State: each call may come from a new process, so every reply is appended to the file
 * $SAT_ESTADO (default /tmp/sat-estado) as "yyyyMMddHHmmss<TAB>reply"; CF-e numbers, the last sale,
 * the sessions and the log are read from it.
 *
 * How Mono finds it: build it as libSAT.so (build.sh) next to rendarix.dll: for DllImport("SAT.dll")
 * Mono 6.8 tries "libSAT.so" in the assembly's folder.
 */
#include <stdarg.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>

#define EXPORT __attribute__((visibility("default")))
#define SERIE "900004019"

typedef struct { char *p; size_t n, cap; } texto;

static texto r;          /* the reply */
static char agora[15];   /* yyyyMMddHHmmss of the call */

static void ap(texto *t, const char *fmt, ...)
{
    va_list a, b;
    va_start(a, fmt);
    va_copy(b, a);
    size_t n = vsnprintf(NULL, 0, fmt, a);
    va_end(a);
    if (t->n + n + 1 > t->cap) {
        t->cap = (t->n + n + 1) * 2;
        t->p = realloc(t->p, t->cap);
    }
    vsnprintf(t->p + t->n, n + 1, fmt, b);
    va_end(b);
    t->n += n;
}

static void base64(texto *t, const char *s, size_t n)
{
    static const char a[] = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789+/";
    for (size_t i = 0; i < n; i += 3) {
        unsigned v = (unsigned char)s[i] << 16 | (i + 1 < n ? (unsigned char)s[i + 1] << 8 : 0) | (i + 2 < n ? (unsigned char)s[i + 2] : 0);
        ap(t, "%c%c%c%c", a[v >> 18 & 63], a[v >> 12 & 63], i + 1 < n ? a[v >> 6 & 63] : '=', i + 2 < n ? a[v & 63] : '=');
    }
}

/* Start of the first element <tag> in s, or NULL. */
static const char *abre(const char *s, const char *tag)
{
    size_t n = strlen(tag);
    for (const char *p = s ? strchr(s, '<') : NULL; p; p = strchr(p + 1, '<'))
        if (!strncmp(p + 1, tag, n) && strchr(" />", p[n + 1]))
            return p;
    return NULL;
}

/* Just past the end of the element <tag> that starts at p. */
static const char *fecha(const char *p, const char *tag)
{
    char f[32];
    const char *gt = strchr(p, '>');
    if (gt && gt[-1] == '/')
        return gt + 1;
    snprintf(f, sizeof f, "</%s>", tag);
    const char *e = strstr(p, f);
    return e ? e + strlen(f) : p + strlen(p);
}

/* Copy of the first element <tag> of s, or NULL. */
static char *elemento(const char *s, const char *tag)
{
    const char *p = abre(s, tag);
    return p ? strndup(p, fecha(p, tag) - p) : NULL;
}

/* Text of the first element <tag> of s ("" when there is none). */
static char *val(const char *s, const char *tag, char *out, size_t n)
{
    const char *p = abre(s, tag), *e;
    out[0] = 0;
    if (p && (p = strchr(p, '>')) && p[-1] != '/' && (e = strchr(++p, '<')))
        snprintf(out, n, "%.*s", (int)(e - p), p);
    return out;
}

/* The same as a number with a decimal point (whatever the locale), 0 when absent. */
static double num(const char *s, const char *tag)
{
    char v[64];
    double x = 0, f = 0;
    for (const char *c = val(s, tag, v, sizeof v); *c; c++)
        if (*c == '.')
            f = 0.1;
        else if (*c >= '0' && *c <= '9')
            f ? (x += (*c - '0') * f, f /= 10) : (x = x * 10 + (*c - '0'));
    return x;
}

/* An amount with two decimals, in one of a few buffers that take turns. */
static const char *rs(double v)
{
    static char b[8][24];
    static int i;
    long c = (long)(v * 100 + 0.5);
    i = (i + 1) % 8;
    snprintf(b[i], sizeof b[i], "%ld.%02ld", c / 100, c % 100);
    return b[i];
}

static const char *arquivo(void)
{
    const char *e = getenv("SAT_ESTADO");
    return e && *e ? e : "/tmp/sat-estado";
}

/* The whole state file ("" when there is none). Caller frees. */
static char *estado(void)
{
    texto t = {0};
    char b[4096];
    size_t n;
    FILE *f = fopen(arquivo(), "r");
    ap(&t, "");
    while (f && (n = fread(b, 1, sizeof b, f)) > 0)
        ap(&t, "%.*s", (int)n, b);
    if (f)
        fclose(f);
    return t.p;
}

/* Fields of the last sale or cancellation reply in the state e (split in place); their count. */
static int ultima(char *e, char **f)
{
    char *l = NULL, *c;
    int n = 0;
    for (char *p = strtok(e, "\n"); p; p = strtok(NULL, "\n"))
        if (strstr(p, "|06000|") || strstr(p, "|07000|"))
            l = p;
    for (c = l ? strchr(l, '\t') : NULL; c && n < 12; c = strchr(c, '|'))
        *c++ = 0, f[n++] = c;
    return n;
}

/* Number of the next CF-e: one more than the sales and cancellations made. */
static int proximo(void)
{
    char *e = estado();
    int n = 1;
    for (char *p = strtok(e, "\n"); p; p = strtok(NULL, "\n"))
        n += strstr(p, "|06000|") || strstr(p, "|07000|");
    free(e);
    return n;
}

/* Opens a call: its time, an empty reply; 0 (and the reply) when the activation code is wrong. */
static int inicio(int sessao, const char *cod, const char *erro)
{
    time_t t = time(NULL);
    const char *certo = getenv("SAT_ATIVACAO");
    strftime(agora, sizeof agora, "%Y%m%d%H%M%S", localtime(&t));
    r.n = 0;
    ap(&r, "");
    if (cod && strcmp(cod, certo && *certo ? certo : "12345678")) {
        ap(&r, "%d|%s|Código de ativação inválido.|||", sessao, erro);
        return 0;
    }
    return 1;
}

/* Closes a call: keeps its reply in the state. */
static char *fim(void)
{
    FILE *f = fopen(arquivo(), "a");
    if (f) {
        fprintf(f, "%s\t%s\n", agora, r.p);
        fclose(f);
    }
    return r.p;
}

/* Key "35" yyMM CNPJ "59" serial number, CF-e number, cNF, check digit (modulo 11). */
static void chave(char *k, const char *cnpj, int ncf, int cnf)
{
    int soma = 0, peso = 2, dv;
    snprintf(k, 48, "35%.4s%.14s59%s%06u%06u", agora + 2, cnpj, SERIE, (unsigned)ncf % 1000000, (unsigned)cnf % 1000000);
    for (int i = 42; i >= 0; i--, peso = peso == 9 ? 2 : peso + 1)
        soma += (k[i] - '0') * peso;
    dv = 11 - soma % 11;
    k[43] = dv >= 10 ? '0' : '0' + dv;
    k[44] = 0;
}

/* assinaturaQRCODE, in place of the device's signature: base64 of key, date and time, total and document. */
static void assinatura(texto *qr, const char *k, const char *total, const char *doc)
{
    char s[128];
    snprintf(s, sizeof s, "CFe%s%s%s%s", k, agora, total, doc);
    qr->n = 0;
    ap(qr, "");
    base64(qr, s, strlen(s));
}

/* ide of a CF-e or CFeCanc: the device's fields and the CNPJ, signAC and numeroCaixa of the request. */
static void ide(texto *x, const char *pedido, const char *k, const char *qr)
{
    char *i = elemento(pedido, "ide"), a[32], b[1024], c[16];
    ap(x, "<ide><cUF>35</cUF><cNF>%.6s</cNF><mod>59</mod><nserieSAT>%s</nserieSAT><nCFe>%.6s</nCFe><dEmi>%.8s</dEmi><hEmi>%s</hEmi>"
          "<cDV>%c</cDV><tpAmb>2</tpAmb><CNPJ>%s</CNPJ><signAC>%s</signAC><assinaturaQRCODE>%s</assinaturaQRCODE><numeroCaixa>%s</numeroCaixa></ide>",
       k + 37, SERIE, k + 31, agora, agora + 8, k[43], val(i, "CNPJ", a, sizeof a), val(i, "signAC", b, sizeof b), qr,
       val(i, "numeroCaixa", c, sizeof c));
    free(i);
}

/* The CF-e made from the sale v, number ncf, in x; its key, total and consumer document; NULL, or the check it fails. */
static const char *cfe(texto *x, int sessao, const char *v, int ncf, char *k, char *total, char *doc)
{
    static char erro[160];
    char *emit = elemento(v, "emit"), *dest = elemento(v, "dest"), *entrega = elemento(v, "entrega"), *pgto = elemento(v, "pgto");
    char *adic = elemento(v, "infAdic"), cnpj[32] = "", *d;
    texto itens = {0}, qr = {0};
    double prod = 0, desc = 0, outro = 0, lei = 0, pago = 0;
    int n = 0;
    const char *p, *e, *falha = NULL;

    ap(&itens, "");
    val(emit, "CNPJ", cnpj, sizeof cnpj);
    if (strlen(cnpj) != 14 || strspn(cnpj, "0123456789") != 14)
        falha = "Rejeição: CNPJ do emitente inválido.";
    for (p = v; !falha && (p = abre(p, "det")); p = e) {
        e = fecha(p, "det");
        d = strndup(p, e - p);
        double q = num(d, "qCom"), u = num(d, "vUnCom"), vp = (long)(q * u * 100 + 0.5) / 100.0;
        const char *fu = strstr(d, "</vUnCom>"), *fp = strstr(d, "</prod>");
        if (q <= 0 || u <= 0 || !fu || !fp)
            snprintf(erro, sizeof erro, "Rejeição: item %d sem quantidade ou valor unitário.", n + 1), falha = erro;
        else
            ap(&itens, "%.*s<vProd>%s</vProd>%.*s<vItem>%s</vItem>%s", (int)(fu + 9 - d), d, rs(vp), (int)(fp - fu - 9), fu + 9,
               rs(vp - num(d, "vDesc") + num(d, "vOutro")), fp);
        prod += vp, desc += num(d, "vDesc"), outro += num(d, "vOutro"), lei += num(d, "vItem12741"), n++;
        free(d);
    }
    for (p = pgto; (p = abre(p, "MP")); p = fecha(p, "MP"))
        pago += num(p, "vMP");
    if (!falha && n == 0)
        falha = "Rejeição: CF-e sem itens.";
    if (!falha && pago + 0.005 < prod - desc + outro)
        snprintf(erro, sizeof erro, "Rejeição: pagamentos (%s) menores que o total do CF-e (%s).", rs(pago), rs(prod - desc + outro)), falha = erro;
    if (!falha) {
        strcpy(total, rs(prod - desc + outro));
        if (!*val(dest, "CPF", doc, 16))
            val(dest, "CNPJ", doc, 16);
        chave(k, cnpj, ncf, sessao);
        assinatura(&qr, k, total, doc);
        ap(x, "<CFe><infCFe Id=\"CFe%s\" versao=\"0.07\" versaoDadosEnt=\"0.07\" versaoSB=\"010000\">", k);
        ide(x, v, k, qr.p);
        ap(x, "%s%s%s%s<total><ICMSTot><vICMS>0.00</vICMS><vProd>%s</vProd><vDesc>%s</vDesc><vPIS>0.00</vPIS><vCOFINS>0.00</vCOFINS>"
              "<vPISST>0.00</vPISST><vCOFINSST>0.00</vCOFINSST><vOutro>%s</vOutro></ICMSTot><vCFe>%s</vCFe><vCFeLei12741>%s</vCFeLei12741></total>"
              "%.*s<vTroco>%s</vTroco></pgto>%s</infCFe></CFe>",
           emit, dest ? dest : "<dest/>", entrega ? entrega : "", itens.p, rs(prod), rs(desc), rs(outro), total, rs(lei),
           (int)strlen(pgto) - 7, pgto, rs(pago - (prod - desc + outro)), adic ? adic : "");
    }
    free(emit), free(dest), free(entrega), free(pgto), free(adic), free(itens.p), free(qr.p);
    return falha;
}

EXPORT char *ConsultarSAT(int sessao)
{
    inicio(sessao, NULL, NULL);
    ap(&r, "%d|08000|SAT em operação.|||", sessao);
    return fim();
}

EXPORT char *ConsultarStatusOperacional(int sessao, const char *cod)
{
    char *e = estado(), *f[12];
    if (inicio(sessao, cod, "10001"))
        ap(&r, "%d|10000|Resposta com Sucesso.|||%s|%s|%s", sessao, SERIE, agora, ultima(e, f) > 8 ? f[8] : "");
    free(e);
    return fim();
}

EXPORT char *EnviarDadosVenda(int sessao, const char *cod, const char *dadosVenda)
{
    texto x = {0}, b = {0}, qr = {0};
    char k[48], total[24], doc[16];
    const char *falha;
    if (!inicio(sessao, cod, "06001|"))
        ;
    else if ((falha = cfe(&x, sessao, dadosVenda, proximo(), k, total, doc)))
        ap(&r, "%d|06010||%s||", sessao, falha);
    else {
        base64(&b, x.p, x.n);
        assinatura(&qr, k, total, doc);
        ap(&r, "%d|06000|0000|Emitido com sucesso + conteúdo notas.|||%s|%s|CFe%s|%s|%s|%s", sessao, b.p, agora, k, total, doc, qr.p);
    }
    free(x.p), free(b.p), free(qr.p);
    return fim();
}

EXPORT char *CancelarUltimaVenda(int sessao, const char *cod, const char *cfeChave, const char *cancelMotivo)
{
    char *e = estado(), *f[12], k[48], cnpj[15];
    texto x = {0}, b = {0}, qr = {0};
    if (!inicio(sessao, cod, "07001|"))
        ;
    else if (ultima(e, f) < 12 || strcmp(f[1], "06000") || strcmp(f[8], cfeChave ? cfeChave : ""))
        ap(&r, "%d|07007||Rejeição: %s não é a última venda deste SAT, ou já foi cancelado.||", sessao, cfeChave);
    else if (!cancelMotivo || !strstr(cancelMotivo, cfeChave))
        ap(&r, "%d|07007||Rejeição: o pedido de cancelamento não nomeia o CF-e %s.||", sessao, cfeChave);
    else {
        snprintf(cnpj, sizeof cnpj, "%s", f[8] + 9);
        chave(k, cnpj, proximo(), sessao);
        assinatura(&qr, k, f[9], f[10]);
        ap(&x, "<CFeCanc><infCFe Id=\"CFe%s\" chCanc=\"%s\" versao=\"0.07\"><dEmi>%.8s</dEmi><hEmi>%s</hEmi>", k, f[8], f[7], f[7] + 8);
        ide(&x, cancelMotivo, k, qr.p);
        ap(&x, "<emit><CNPJ>%s</CNPJ></emit><dest>", cnpj);
        if (*f[10])
            ap(&x, strlen(f[10]) == 11 ? "<CPF>%s</CPF>" : "<CNPJ>%s</CNPJ>", f[10]);
        ap(&x, "</dest><total><vCFe>%s</vCFe></total></infCFe></CFeCanc>", f[9]);
        base64(&b, x.p, x.n);
        ap(&r, "%d|07000|0000|Cupom cancelado com sucesso + conteúdo CF-eSAT cancelado.|||%s|%s|CFe%s|%s|%s|%s", sessao, b.p, agora, k, f[9], f[10], qr.p);
    }
    free(e), free(x.p), free(b.p), free(qr.p);
    return fim();
}

EXPORT char *ConsultarNumeroSessao(int sessao, const char *cod, int sessaoConsultada)
{
    char *e = estado(), *achada = NULL, s[16];
    snprintf(s, sizeof s, "\t%d|", sessaoConsultada);
    for (char *p = strstr(e, s); p; p = strstr(p + 1, s))
        achada = p + 1;
    if (inicio(sessao, cod, "11001")) {
        if (achada)
            ap(&r, "%.*s", (int)strcspn(achada, "\n"), achada);
        else
            ap(&r, "%d|11003|Sessão %d não existe.|||", sessao, sessaoConsultada);
    }
    free(e);
    return r.p; /* a query: not kept, as its reply may be another session's */
}

EXPORT char *DesbloquearSAT(int sessao, const char *cod)
{
    if (inicio(sessao, cod, "17001"))
        ap(&r, "%d|17000|Equipamento SAT desbloqueado com sucesso.|||", sessao);
    return fim();
}

EXPORT char *TesteFimAFim(int sessao, const char *cod, const char *dados)
{
    texto x = {0}, b = {0};
    char k[48], total[24], doc[16];
    const char *falha;
    int n = proximo();
    if (!inicio(sessao, cod, "09001"))
        ;
    else if ((falha = cfe(&x, sessao, dados, n, k, total, doc)))
        ap(&r, "%d|09099|%s|||", sessao, falha);
    else {
        base64(&b, x.p, x.n);
        ap(&r, "%d|09000|Emitido com sucesso|||%s|%s|%06d|CFe%s", sessao, b.p, agora, n, k);
    }
    free(x.p), free(b.p);
    return fim();
}

EXPORT char *ExtrairLogs(int sessao, const char *cod)
{
    char *e = estado();
    texto log = {0};
    ap(&log, "");
    if (inicio(sessao, cod, "15001")) {
        for (char *p = strtok(e, "\n"), *t; p; p = strtok(NULL, "\n"))
            if ((t = strchr(p, '\t')) && strchr(t, '|'))
                ap(&log, "%ssessao %.*s: retorno %.5s\n%.14s", log.n ? "|" : "", (int)(strchr(t, '|') - t - 1), t + 1, strchr(t, '|') + 1, p);
        ap(&r, "%d|15000|Transferência completa|||", sessao);
        base64(&r, log.p, log.n);
    }
    free(e), free(log.p);
    return fim();
}

EXPORT char *AtualizarSoftwareSAT(int sessao, const char *cod)
{
    if (inicio(sessao, cod, "14001"))
        ap(&r, "%d|14000|Software atualizado com sucesso.|||", sessao);
    return fim();
}
