/* Stand-in for the SQL Server and AS400 (iSeries) database servers: an ODBC driver registered
   as "SQL Server" and "iSeries Access ODBC DRIVER". It is linked against PostgreSQL's psqlodbc,
   so every ODBC call not defined here is psqlodbc's own. Connections go to the local stand-in
   cluster named in this driver's odbcinst.ini section; statements get the few T-SQL forms the
   library sends rewritten for PostgreSQL. */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <ctype.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <sql.h>
#include <sqlext.h>
#include <odbcinst.h>

/* psqlodbc's own entry point (PSQLODBC is its full path, given at build time) */
static void *real(const char *name)
{
    static void *h;
    if (!h) h = dlopen(PSQLODBC, RTLD_NOW | RTLD_NOLOAD);
    if (!h) h = dlopen(PSQLODBC, RTLD_NOW);
    return h ? dlsym(h, name) : NULL;
}

typedef struct { char *p; size_t n, cap; } Buf;

static void put(Buf *b, const char *s, size_t n)
{
    if (b->n + n + 1 > b->cap) {
        b->cap = (b->n + n + 1) * 2;
        b->p = realloc(b->p, b->cap);
    }
    memcpy(b->p + b->n, s, n);
    b->n += n;
    b->p[b->n] = 0;
}

static void puts0(Buf *b, const char *s) { put(b, s, strlen(s)); }

/* UTF-16 <-> UTF-8 */
static char *w2u(const SQLWCHAR *w, long n)
{
    Buf b = {0};
    long i;
    if (n < 0) for (n = 0; w[n]; n++);
    put(&b, "", 0);
    for (i = 0; i < n; i++) {
        unsigned long c = w[i];
        char o[4];
        if (c >= 0xD800 && c < 0xDC00 && i + 1 < n && w[i + 1] >= 0xDC00 && w[i + 1] < 0xE000)
            c = 0x10000 + ((c - 0xD800) << 10) + (w[++i] - 0xDC00);
        if (c < 0x80) { o[0] = c; put(&b, o, 1); }
        else if (c < 0x800) { o[0] = 0xC0 | c >> 6; o[1] = 0x80 | (c & 63); put(&b, o, 2); }
        else if (c < 0x10000) {
            o[0] = 0xE0 | c >> 12; o[1] = 0x80 | (c >> 6 & 63); o[2] = 0x80 | (c & 63);
            put(&b, o, 3);
        } else {
            o[0] = 0xF0 | c >> 18; o[1] = 0x80 | (c >> 12 & 63); o[2] = 0x80 | (c >> 6 & 63);
            o[3] = 0x80 | (c & 63); put(&b, o, 4);
        }
    }
    return b.p;
}

static SQLWCHAR *u2w(const char *s)
{
    const unsigned char *u = (const unsigned char *)s;
    SQLWCHAR *w = malloc((strlen(s) + 1) * 2 * sizeof(SQLWCHAR)), *o = w;
    while (*u) {
        unsigned long c = *u++;
        int more = c >= 0xF0 ? 3 : c >= 0xE0 ? 2 : c >= 0xC0 ? 1 : 0;
        if (more) c &= 0x3F >> more;
        while (more-- && (*u & 0xC0) == 0x80) c = c << 6 | (*u++ & 63);
        if (c >= 0x10000) {
            c -= 0x10000;
            *o++ = 0xD800 + (c >> 10);
            *o++ = 0xDC00 + (c & 0x3FF);
        } else *o++ = c;
    }
    *o = 0;
    return w;
}

/* ---- connection string ---- */

/* value of key in an ODBC connection string ("k=v;k={v};"), or NULL */
static char *attr(const char *s, const char *key)
{
    while (*s) {
        const char *k = s, *eq = strchr(s, '='), *v, *e;
        if (!eq) return NULL;
        v = eq + 1;
        if (*v == '{') { v++; e = strchr(v, '}'); if (!e) e = v + strlen(v); }
        else { e = strchr(v, ';'); if (!e) e = v + strlen(v); }
        while (*k == ' ' || *k == ';') k++;
        if ((size_t)(eq - k) == strlen(key) && !strncasecmp(k, key, eq - k))
            return strndup(v, e - v);
        s = e;
        if (*s == '}') s++;
        while (*s == ';') s++;
    }
    return NULL;
}

/* psqlodbc's connection string for the caller's one */
static char *connstr(const char *in)
{
    char *drv = attr(in, "Driver"), *db = attr(in, "Database"), *p;
    char host[256], port[32], user[128];
    const char *sec = drv ? drv : "SQL Server";
    Buf b = {0};
    if (!db) db = attr(in, "DSN");
    if (!db) db = strdup("postgres");
    for (p = db; *p; p++) *p = tolower((unsigned char)*p);
    SQLGetPrivateProfileString(sec, "Servername", "127.0.0.1", host, sizeof host, "ODBCINST.INI");
    SQLGetPrivateProfileString(sec, "Port", "5432", port, sizeof port, "ODBCINST.INI");
    SQLGetPrivateProfileString(sec, "Username", "postgres", user, sizeof user, "ODBCINST.INI");
    puts0(&b, "Servername="); puts0(&b, host);
    puts0(&b, ";Port="); puts0(&b, port);
    puts0(&b, ";Username="); puts0(&b, user);
    puts0(&b, ";Database="); puts0(&b, db);
    puts0(&b, ";BoolsAsChar=0;");
    free(drv);
    free(db);
    return b.p;
}

typedef SQLRETURN (SQL_API *DrvConnA)(SQLHDBC, SQLHWND, SQLCHAR *, SQLSMALLINT, SQLCHAR *,
                                      SQLSMALLINT, SQLSMALLINT *, SQLUSMALLINT);
typedef SQLRETURN (SQL_API *DrvConnW)(SQLHDBC, SQLHWND, SQLWCHAR *, SQLSMALLINT, SQLWCHAR *,
                                      SQLSMALLINT, SQLSMALLINT *, SQLUSMALLINT);

SQLRETURN SQL_API SQLDriverConnect(SQLHDBC dbc, SQLHWND wnd, SQLCHAR *in, SQLSMALLINT inLen,
                                   SQLCHAR *out, SQLSMALLINT outMax, SQLSMALLINT *outLen,
                                   SQLUSMALLINT completion)
{
    char *s = inLen == SQL_NTS ? strdup((char *)in) : strndup((char *)in, inLen);
    char *c = connstr(s);
    SQLRETURN r = ((DrvConnA)real("SQLDriverConnect"))(dbc, wnd, (SQLCHAR *)c, SQL_NTS, out,
                                                      outMax, outLen, completion);
    free(s);
    free(c);
    return r;
}

SQLRETURN SQL_API SQLDriverConnectW(SQLHDBC dbc, SQLHWND wnd, SQLWCHAR *in, SQLSMALLINT inLen,
                                    SQLWCHAR *out, SQLSMALLINT outMax, SQLSMALLINT *outLen,
                                    SQLUSMALLINT completion)
{
    char *s = w2u(in, inLen == SQL_NTS ? -1 : inLen), *c = connstr(s);
    SQLWCHAR *w = u2w(c);
    SQLRETURN r = ((DrvConnW)real("SQLDriverConnectW"))(dbc, wnd, w, SQL_NTS, out, outMax,
                                                       outLen, completion);
    free(s);
    free(c);
    free(w);
    return r;
}

/* ---- T-SQL rewrites ---- */

static int idch(char c) { return isalnum((unsigned char)c) || c == '_'; }

static size_t ws(const char *s, size_t i)
{
    while (isspace((unsigned char)s[i])) i++;
    return i;
}

/* end of keyword w at s+i (not followed by a name character), or 0 */
static size_t kw(const char *s, size_t i, const char *w)
{
    size_t n = strlen(w);
    return !strncasecmp(s + i, w, n) && !idch(s[i + n]) ? i + n : 0;
}

/* end of the quoted literal or name starting at s+i */
static size_t lit(const char *s, size_t n, size_t i)
{
    char q = s[i];
    for (i++; i < n; i++)
        if (s[i] == q) {
            if (i + 1 < n && s[i + 1] == q) i++;
            else return i + 1;
        }
    return n;
}

/* index of the ')' closing the '(' at s+i, or 0 */
static size_t closing(const char *s, size_t n, size_t i)
{
    int depth = 0;
    while (i < n) {
        if (s[i] == '\'' || s[i] == '"') { i = lit(s, n, i); continue; }
        if (s[i] == '(') depth++;
        else if (s[i] == ')' && --depth == 0) return i;
        i++;
    }
    return 0;
}

static void rw(Buf *o, const char *s, size_t n);

static void trimmed(Buf *o, const char *s, size_t a, size_t e)
{
    while (a < e && isspace((unsigned char)s[a])) a++;
    while (e > a && isspace((unsigned char)s[e - 1])) e--;
    rw(o, s + a, e - a);
}

/* CONVERT(type, x, 120) -> CAST(convert120(x) AS type); returns the end, or 0 */
static size_t convert(Buf *o, const char *s, size_t n, size_t i)
{
    size_t j = kw(s, i, "CONVERT"), k, c1 = 0, c2 = 0, a;
    int depth = 0;
    if (!j || s[j = ws(s, j)] != '(' || !(k = closing(s, n, j))) return 0;
    for (a = j + 1; a < k;) {
        if (s[a] == '\'' || s[a] == '"') { a = lit(s, n, a); continue; }
        if (s[a] == '(') depth++;
        else if (s[a] == ')') depth--;
        else if (s[a] == ',' && !depth) { if (!c1) c1 = a; c2 = a; }
        a++;
    }
    a = ws(s, c2 + 1);
    if (!c1 || c1 == c2 || strncmp(s + a, "120", 3) || ws(s, a + 3) != k) return 0;
    puts0(o, "CAST(convert120(");
    trimmed(o, s, c1 + 1, c2);
    puts0(o, ") AS ");
    trimmed(o, s, j + 1, c1);
    puts0(o, ")");
    return k + 1;
}

/* DATEADD(unit, / DATEDIFF(unit, -> DATEADD('unit', */
static size_t dateunit(Buf *o, const char *s, size_t n, size_t i)
{
    size_t j = kw(s, i, "DATEADD"), u, e;
    (void)n;
    if (!j) j = kw(s, i, "DATEDIFF");
    if (!j || s[j = ws(s, j)] != '(') return 0;
    for (e = u = ws(s, j + 1); idch(s[e]); e++);
    if (e == u || s[ws(s, e)] != ',') return 0;
    put(o, s + i, u - i);
    puts0(o, "'");
    put(o, s + u, e - u);
    puts0(o, "'");
    return e;
}

/* AS nchar) -> AS varchar) */
static size_t nchar(Buf *o, const char *s, size_t n, size_t i)
{
    size_t j = kw(s, i, "AS"), e;
    (void)n;
    if (!j || ws(s, j) == j || !(e = kw(s, ws(s, j), "nchar")) || s[ws(s, e)] != ')') return 0;
    puts0(o, "AS varchar");
    return e;
}

/* DELETE table (at the start of a statement) -> DELETE FROM table */
static size_t delete(Buf *o, const char *s, size_t n, size_t i)
{
    size_t j = kw(s, i, "DELETE"), b = i;
    (void)n;
    while (b > 0 && isspace((unsigned char)s[b - 1])) b--;
    if (!j || (b > 0 && s[b - 1] != ';') || kw(s, ws(s, j), "FROM")) return 0;
    if (!idch(s[ws(s, j)]) && s[ws(s, j)] != '"') return 0;
    puts0(o, "DELETE FROM");
    return j;
}

/* OUTPUT INSERTED.col VALUES (...) -> VALUES (...) RETURNING col */
static size_t output(Buf *o, const char *s, size_t n, size_t i)
{
    size_t j = kw(s, i, "OUTPUT"), c, e, v, k;
    if (!j || !(j = kw(s, ws(s, j), "INSERTED")) || s[j] != '.') return 0;
    for (c = e = j + 1; idch(s[e]); e++);
    if (e == c || !(v = kw(s, ws(s, e), "VALUES"))) return 0;
    for (k = ws(s, v); s[k] == '(';) {
        size_t m = closing(s, n, k);
        if (!m) return 0;
        v = m + 1;
        k = ws(s, v);
        if (s[k] != ',') break;
        k = ws(s, k + 1);
    }
    if (s[v - 1] != ')') return 0;
    rw(o, s + ws(s, e), v - ws(s, e));
    puts0(o, " RETURNING ");
    put(o, s + c, e - c);
    return v;
}

static size_t (*const rules[])(Buf *, const char *, size_t, size_t) = {
    convert, dateunit, nchar, delete, output
};

/* appends s[0..n) to o, rewritten (on a terminated copy, so scans stop at its end) */
static void rw(Buf *o, const char *str, size_t n)
{
    size_t i = 0, r;
    char *s = strndup(str, n);
    put(o, "", 0);
    while (i < n) {
        size_t e = 0;
        if (s[i] == '\'' || s[i] == '"') e = lit(s, n, i), put(o, s + i, e - i), i = e;
        else if (isalpha((unsigned char)s[i]) && (i == 0 || !idch(s[i - 1]))) {
            for (r = 0; r < sizeof rules / sizeof *rules && !e; r++) e = rules[r](o, s, n, i);
            if (!e) { for (e = i; e < n && idch(s[e]); e++); put(o, s + i, e - i); }
            i = e;
        } else put(o, s + i++, 1);
    }
    free(s);
}

/* the rewritten statement, or NULL when nothing changed */
static char *rewrite(const char *s, size_t n)
{
    Buf o = {0};
    rw(&o, s, n);
    if (o.n == n && !memcmp(o.p, s, n)) { free(o.p); return NULL; }
    return o.p;
}

typedef SQLRETURN (SQL_API *StmtA)(SQLHSTMT, SQLCHAR *, SQLINTEGER);
typedef SQLRETURN (SQL_API *StmtW)(SQLHSTMT, SQLWCHAR *, SQLINTEGER);

static SQLRETURN callA(const char *name, SQLHSTMT st, SQLCHAR *sql, SQLINTEGER len)
{
    char *t = sql ? rewrite((char *)sql, len == SQL_NTS ? strlen((char *)sql) : (size_t)len) : 0;
    SQLRETURN r = ((StmtA)real(name))(st, t ? (SQLCHAR *)t : sql, t ? SQL_NTS : len);
    free(t);
    return r;
}

static SQLRETURN callW(const char *name, SQLHSTMT st, SQLWCHAR *sql, SQLINTEGER len)
{
    char *u = sql ? w2u(sql, len == SQL_NTS ? -1 : len) : 0, *t = u ? rewrite(u, strlen(u)) : 0;
    SQLWCHAR *w = t ? u2w(t) : 0;
    SQLRETURN r = ((StmtW)real(name))(st, w ? w : sql, w ? SQL_NTS : len);
    free(u);
    free(t);
    free(w);
    return r;
}

SQLRETURN SQL_API SQLExecDirect(SQLHSTMT st, SQLCHAR *sql, SQLINTEGER len)
{
    return callA("SQLExecDirect", st, sql, len);
}

SQLRETURN SQL_API SQLPrepare(SQLHSTMT st, SQLCHAR *sql, SQLINTEGER len)
{
    return callA("SQLPrepare", st, sql, len);
}

SQLRETURN SQL_API SQLExecDirectW(SQLHSTMT st, SQLWCHAR *sql, SQLINTEGER len)
{
    return callW("SQLExecDirectW", st, sql, len);
}

SQLRETURN SQL_API SQLPrepareW(SQLHSTMT st, SQLWCHAR *sql, SQLINTEGER len)
{
    return callW("SQLPrepareW", st, sql, len);
}
