/*
 * Stand-in for fastxmlparser.dll, the XML DOM library that qualenixXML (006) imports: the same
 * entry points, handing all the work on to libxml2. The library itself cannot be had.
 *
 * - Strings cross the boundary as UTF-16 (uint16_t) both ways; what C# reads as bool is 0 or 1.
 * - Every node (N) and document (D) handed out is a new counted reference on a small handle;
 *   each handle holds a reference on its document, so a node keeps its document alive and
 *   finalizers may release nodes after the document has been disposed. Nodes taken out of the
 *   tree are kept until the document goes, so no handle ever points at freed memory.
 * - Queries (selectNodes, selectSingleNode, select_element, xquery, remove_nodes, compiled
 *   queries) are XPath 1.0, evaluated by libxml2, plus the XPath 2.0 / XQuery forms the client
 *   sends that are listed at "queries" below. Any other expression is an error (XQuery_error /
 *   is_validate, XMLNode_error) and gives no result.
 * - Changes fire the document's attribute, node and document callbacks; one recursive mutex
 *   guards everything, because the callbacks call back in.
 * - A node of another document is copied in; a node of the same document is moved.
 * - A document may hold several top-level elements (its root is the first). append/appendXML
 *   add the loaded top-level elements after the document's own; join/joinXML add the loaded
 *   root's children to the root, and load when the document is empty.
 */
#define _GNU_SOURCE
#include <stdint.h>
#include <ctype.h>
#include <math.h>
#include <locale.h>
#include <wctype.h>
#include <stdlib.h>
#include <string.h>
#include <stdio.h>
#include <stdarg.h>
#include <pthread.h>
#include <libxml/parser.h>
#include <libxml/tree.h>
#include <libxml/xpath.h>
#include <libxml/xpathInternals.h>
#include <libxml/parserInternals.h>
#include <libxml/xmlsave.h>

#define EXPORT __attribute__((visibility("default")))

/* Native event codes (xmlNode.NodeEventType, xmlDocument.DocumentEventType). */
enum { EV_CREATE = 0, EV_DELETE = 1, EV_CHANGE_NAME = 2, EV_CHANGE_VALUE = 3, EV_UPDATE = 4 };
enum { DOC_LOAD = 0, DOC_LOADXML = 2, DOC_APPEND = 4, DOC_APPENDXML = 6, DOC_JOIN = 8,
       DOC_JOINXML = 10, DOC_XQUERY_UPDATE = 12, DOC_DISPOSE = 13 };

typedef void (*attr_cb)(int32_t, void *, void *);
typedef void (*node_cb)(int32_t, void *);
typedef void (*doc_cb)(int32_t);

typedef struct xd {
    xmlDocPtr doc;
    int refs;
    attr_cb on_attr;
    node_cb on_node;
    doc_cb on_doc;
    void *profile;
    uint16_t *context, *error;
    xmlNodePtr *garbage;
    int ngarbage, capgarbage;
} xd;

typedef struct xn {
    xd *d;
    xmlNodePtr n;
    int refs;
    uint16_t *name, *value, *cdata, *attr;
} xn;

typedef struct { uint16_t *s; int bytes; } xb;
typedef struct { xd *d; int count; xmlNodePtr *items; } nl;
typedef struct { xmlXPathCompExprPtr comp; char *text; uint16_t *error; int valid; } xq;

static pthread_mutex_t lock_;
static char err_buf[1024];
static int err_code;          /* libxml2 code of the error in err_buf */
static xmlDocPtr probe_doc;   /* empty document compiled queries are tried on */
static locale_t utf8_locale;  /* for lower-case and upper-case */
static void *const GARBAGE = (void *)"garbage";

#define LOCK pthread_mutex_lock(&lock_)
#define UNLOCK pthread_mutex_unlock(&lock_)

static void capture_error(void *ctx, xmlErrorPtr e)
{
    (void)ctx;
    if (err_buf[0] || e == NULL || e->message == NULL) return;
    err_code = e->code;
    size_t n = strlen(e->message);
    while (n && (e->message[n - 1] == '\n' || e->message[n - 1] == ' ')) n--;
    if (e->domain == XML_FROM_XPATH && e->str1)
        snprintf(err_buf, sizeof err_buf, "XPath 1.0: %.*s in \"%s\"", (int)n, e->message, e->str1);
    else if (e->line > 0)
        snprintf(err_buf, sizeof err_buf, "%.*s (line %d)", (int)n, e->message, e->line);
    else
        snprintf(err_buf, sizeof err_buf, "%.*s", (int)n, e->message);
}

/* Some errors (a function bound to an undefined prefix) come only as generic messages. */
static void capture_generic(void *ctx, const char *fmt, ...)
{
    (void)ctx;
    if (err_buf[0]) return;
    va_list ap;
    va_start(ap, fmt);
    vsnprintf(err_buf, sizeof err_buf, fmt, ap);
    va_end(ap);
    size_t n = strlen(err_buf);
    while (n && (err_buf[n - 1] == '\n' || err_buf[n - 1] == ' ')) err_buf[--n] = 0;
}

__attribute__((constructor)) static void init(void)
{
    pthread_mutexattr_t a;
    pthread_mutexattr_init(&a);
    pthread_mutexattr_settype(&a, PTHREAD_MUTEX_RECURSIVE);
    pthread_mutex_init(&lock_, &a);
    xmlInitParser();
    probe_doc = xmlNewDoc(BAD_CAST "1.0");
    xmlDocSetRootElement(probe_doc, xmlNewDocNode(probe_doc, NULL, BAD_CAST "X", NULL));
    utf8_locale = newlocale(LC_CTYPE_MASK, "C.UTF-8", (locale_t)0);
    if (!utf8_locale) utf8_locale = duplocale(LC_GLOBAL_LOCALE);
}

/* Errors of one operation are captured from libxml2 between these two calls. */
static void begin_errors(void)
{
    err_buf[0] = 0;
    err_code = 0;
    xmlSetStructuredErrorFunc(NULL, capture_error);
    xmlSetGenericErrorFunc(NULL, capture_generic);
}

static void end_errors(void)
{
    xmlSetStructuredErrorFunc(NULL, NULL);
    xmlSetGenericErrorFunc(NULL, NULL);
}

/* ---- strings ---- */

static char *to_utf8(const uint16_t *w)
{
    if (!w) return NULL;
    size_t len = 0;
    while (w[len]) len++;
    char *s = malloc(len * 3 + 1), *p = s;
    for (size_t i = 0; i < len; i++) {
        uint32_t c = w[i];
        if (c >= 0xD800 && c < 0xDC00 && i + 1 < len && w[i + 1] >= 0xDC00 && w[i + 1] < 0xE000)
            c = 0x10000 + ((c - 0xD800) << 10) + (w[++i] - 0xDC00);
        else if (c >= 0xD800 && c < 0xE000)
            c = 0xFFFD;
        if (c < 0x80) *p++ = (char)c;
        else if (c < 0x800) { *p++ = 0xC0 | (c >> 6); *p++ = 0x80 | (c & 0x3F); }
        else if (c < 0x10000) { *p++ = 0xE0 | (c >> 12); *p++ = 0x80 | ((c >> 6) & 0x3F); *p++ = 0x80 | (c & 0x3F); }
        else { *p++ = 0xF0 | (c >> 18); *p++ = 0x80 | ((c >> 12) & 0x3F); *p++ = 0x80 | ((c >> 6) & 0x3F); *p++ = 0x80 | (c & 0x3F); }
    }
    *p = 0;
    return s;
}

static uint16_t *to_utf16(const char *s, int *bytes)
{
    if (!s) s = "";
    size_t len = strlen(s);
    uint16_t *w = malloc((len + 1) * 2), *p = w;
    const unsigned char *u = (const unsigned char *)s;
    for (size_t i = 0; i < len;) {
        uint32_t c = u[i];
        int extra = c >= 0xF0 ? 3 : c >= 0xE0 ? 2 : c >= 0xC0 ? 1 : 0;
        if (extra) c &= 0x3F >> extra;
        i++;
        for (; extra && i < len; extra--, i++) c = (c << 6) | (u[i] & 0x3F);
        if (c >= 0x10000) { c -= 0x10000; *p++ = 0xD800 + (c >> 10); *p++ = 0xDC00 + (c & 0x3FF); }
        else *p++ = (uint16_t)c;
    }
    *p++ = 0;
    if (bytes) *bytes = (int)((p - w) * 2);
    return w;
}

/* Keeps a borrowed UTF-16 copy in *slot (freed on the next call or with the owner). */
static const uint16_t *keep(uint16_t **slot, const char *s)
{
    free(*slot);
    *slot = s ? to_utf16(s, NULL) : NULL;
    return *slot;
}

static xb *new_buffer(const char *s)
{
    xb *b = malloc(sizeof *b);
    b->s = to_utf16(s, &b->bytes);
    return b;
}

/* Path from the client: backslashes become slashes on this system. */
static char *to_path(const uint16_t *w)
{
    char *s = to_utf8(w);
    for (char *p = s; p && *p; p++) if (*p == '\\') *p = '/';
    return s;
}

/* ---- documents and handles ---- */

static xd *doc_of(xmlNodePtr n) { return n && n->doc ? (xd *)n->doc->_private : NULL; }

static void set_error(xd *d, const char *msg) { if (d) keep(&d->error, msg); }

static void garbage_add(xd *d, xmlNodePtr n)
{
    if (n->_private == GARBAGE) return;
    n->_private = GARBAGE;
    if (d->ngarbage == d->capgarbage) {
        d->capgarbage = d->capgarbage ? d->capgarbage * 2 : 16;
        d->garbage = realloc(d->garbage, d->capgarbage * sizeof(xmlNodePtr));
    }
    d->garbage[d->ngarbage++] = n;
}

static void doc_unref(xd *d)
{
    if (--d->refs > 0) return;
    if (d->on_doc) d->on_doc(DOC_DISPOSE);
    /* Only nodes still out of any tree are freed here: the rest go with their tree. */
    char *loose = calloc(d->ngarbage + 1, 1);
    for (int i = 0; i < d->ngarbage; i++) loose[i] = d->garbage[i]->parent == NULL;
    for (int i = 0; i < d->ngarbage; i++) if (loose[i]) xmlFreeNode(d->garbage[i]);
    free(loose);
    free(d->garbage);
    xmlFreeDoc(d->doc);
    free(d->context);
    free(d->error);
    free(d);
}

static xn *new_handle(xd *d, xmlNodePtr n)
{
    if (!d || !n) return NULL;
    xn *h = calloc(1, sizeof *h);
    h->d = d;
    h->n = n;
    h->refs = 1;
    d->refs++;
    return h;
}

static void release_handle(xn *h)
{
    if (!h || --h->refs > 0) return;
    free(h->name); free(h->value); free(h->cdata); free(h->attr);
    xd *d = h->d;
    free(h);
    doc_unref(d);
}

static void clear_marks(xmlNodePtr n)
{
    for (; n; n = n->next) {
        n->_private = NULL;
        if (n->type == XML_ELEMENT_NODE) {
            for (xmlAttrPtr a = n->properties; a; a = a->next) a->_private = NULL;
            clear_marks(n->children);
        }
    }
}

static void fire_node(xd *d, int ev, xmlNodePtr n) { if (d->on_node) d->on_node(ev, n); }
static void fire_attr(xd *d, int ev, xmlAttrPtr a) { if (d->on_attr) d->on_attr(ev, a, a->parent); }
static void fire_doc(xd *d, int ev) { if (d->on_doc) d->on_doc(ev); }

static int is_text(xmlNodePtr n) { return n->type == XML_TEXT_NODE || n->type == XML_CDATA_SECTION_NODE; }

/* Takes a node out of its tree and keeps it until the document goes. */
static void detach(xd *d, xmlNodePtr n)
{
    if (n->type == XML_ATTRIBUTE_NODE) fire_attr(d, EV_DELETE, (xmlAttrPtr)n);
    else fire_node(d, EV_DELETE, n);
    xmlUnlinkNode(n);
    garbage_add(d, n);
}

/* Links n under parent before `before` (or last), without merging text nodes. */
static void link_node(xmlNodePtr parent, xmlNodePtr n, xmlNodePtr before)
{
    n->parent = parent;
    if (before) {
        n->next = before;
        n->prev = before->prev;
        if (before->prev) before->prev->next = n; else parent->children = n;
        before->prev = n;
    } else {
        n->next = NULL;
        n->prev = parent->last;
        if (parent->last) parent->last->next = n; else parent->children = n;
        parent->last = n;
    }
}

static xmlAttrPtr set_attribute(xd *d, xmlNodePtr el, const char *name, const char *value)
{
    xmlAttrPtr old = xmlHasProp(el, BAD_CAST name);
    xmlAttrPtr a = xmlSetProp(el, BAD_CAST name, BAD_CAST(value ? value : ""));
    if (a) fire_attr(d, old ? EV_CHANGE_VALUE : EV_CREATE, a);
    return a;
}

/* The node to link under parent for the client's node `child`: a copy from another document,
 * or the node itself moved within this one. Attributes are set on parent instead. */
static xmlNodePtr adopt(xd *d, xmlNodePtr parent, xn *child)
{
    xmlNodePtr c = child->n;
    if (c->type == XML_ATTRIBUTE_NODE) {
        if (parent->type != XML_ELEMENT_NODE) { set_error(d, "An attribute can only be added to an element"); return NULL; }
        xmlChar *v = xmlNodeGetContent(c);
        xmlAttrPtr a = set_attribute(d, parent, (const char *)c->name, (const char *)v);
        xmlFree(v);
        return (xmlNodePtr)a;
    }
    if (c->type == XML_DOCUMENT_NODE) {
        c = xmlDocGetRootElement((xmlDocPtr)c);
        if (!c) { set_error(d, "The document has no root"); return NULL; }
        if (child->d == d) { set_error(d, "A document cannot be inserted into itself"); return NULL; }
    }
    if (child->d != d) {
        xmlNodePtr copy = xmlDocCopyNode(c, d->doc, 1);
        if (copy) clear_marks(copy);
        return copy;
    }
    for (xmlNodePtr p = parent; p; p = p->parent)
        if (p == c) { set_error(d, "A node cannot be inserted into itself"); return NULL; }
    xmlUnlinkNode(c);
    return c;
}

/* Inserts the client's node under parent before `before` (NULL: last); returns the new handle. */
static xn *insert(xd *d, xmlNodePtr parent, xn *child, xmlNodePtr before)
{
    if (!parent || !child) return NULL;
    if (parent->type != XML_ELEMENT_NODE && parent->type != XML_DOCUMENT_NODE) {
        set_error(d, "Only elements and documents hold children");
        return NULL;
    }
    if (child->n == before) before = before->next;
    xmlNodePtr n = adopt(d, parent, child);
    if (!n) return NULL;
    if (n->type != XML_ATTRIBUTE_NODE) {
        if (before == n) before = n->next;
        link_node(parent, n, before);
        fire_node(d, EV_CREATE, n);
    }
    return new_handle(d, n);
}

static nl *new_list(xd *d, int cap)
{
    nl *l = calloc(1, sizeof *l);
    l->d = d;
    d->refs++;
    l->items = malloc((cap + 1) * sizeof(xmlNodePtr));
    return l;
}

static nl *list_children(xd *d, xmlNodePtr n, int elements_only)
{
    if (n->type == XML_ATTRIBUTE_NODE) return new_list(d, 0);
    int cnt = 0;
    for (xmlNodePtr c = n->children; c; c = c->next) cnt++;
    nl *l = new_list(d, cnt);
    for (xmlNodePtr c = n->children; c; c = c->next)
        if (!elements_only || c->type == XML_ELEMENT_NODE) l->items[l->count++] = c;
    return l;
}

static int node_type(xmlNodePtr n)
{
    switch (n->type) {
    case XML_DOCUMENT_NODE: case XML_HTML_DOCUMENT_NODE: return 0;
    case XML_ELEMENT_NODE: return 1;
    case XML_TEXT_NODE: return 2;
    case XML_CDATA_SECTION_NODE: return 3;
    case XML_COMMENT_NODE: return 4;
    case XML_DTD_NODE: return 6;
    case XML_PI_NODE: return 7;
    case XML_ATTRIBUTE_NODE: return 8;
    default: return 9;
    }
}

/* ---- serialising and hashing ---- */

static void dump(xmlBufferPtr buf, xmlDocPtr doc, xmlNodePtr n, int indent)
{
    if (n->type == XML_DOCUMENT_NODE) {
        for (xmlNodePtr c = n->children; c; c = c->next) {
            dump(buf, doc, c, indent);
            if (indent > 0 && c->next) xmlBufferCCat(buf, "\n");
        }
    } else if (n->type == XML_ATTRIBUTE_NODE) {
        xmlChar *v = xmlNodeGetContent(n);
        xmlBufferCat(buf, v);
        xmlFree(v);
    } else {
        xmlNodeDump(buf, doc, n, 0, indent > 0);
    }
}

static char *node_xml(xmlNodePtr n, int indent)
{
    xmlBufferPtr buf = xmlBufferCreate();
    char spaces[33];
    const char *saved = xmlTreeIndentString;
    if (indent > 0) {
        if (indent > 32) indent = 32;
        memset(spaces, ' ', indent);
        spaces[indent] = 0;
        xmlTreeIndentString = spaces;
    }
    dump(buf, n->doc, n, indent);
    xmlTreeIndentString = saved;
    char *s = strdup((const char *)xmlBufferContent(buf));
    xmlBufferFree(buf);
    return s;
}

static uint64_t fnv(uint64_t h, const void *p, size_t len)
{
    const unsigned char *u = p;
    for (size_t i = 0; i < len; i++) { h ^= u[i]; h *= 0x100000001b3ULL; }
    return h;
}

static uint64_t fnv_s(uint64_t h, const xmlChar *s) { return s ? fnv(h, s, strlen((const char *)s) + 1) : fnv(h, "", 1); }

/* ---- queries ----
 * A query libxml2 compiles is evaluated as XPath 1.0. Otherwise these XPath 2.0 / XQuery forms
 * of the client's queries are evaluated here, their XPath 1.0 parts by libxml2:
 *   a, b                          a sequence: the items of a, then those of b
 *   P/(a, b)[p]/R, (a, b)[p]      a sequence as a step: per node of P its members in order, then
 *                                 the predicates on each member, then the rest of the path
 *   P/f(...)                      a function as a step: one value per node of P
 *   P/s[p]                        a step whose predicates hold one of these forms
 *   f(..., a, ...)                a sequence (or another of these forms) passed to a function
 *   for $v in S [let $k := K group by $k | group by K] [order by K [ascending|descending]] return R
 *   for $v [at $i] in S, let $v := E, where C ... return R    (without group by / order by)
 *   if (C) then A else B, and /$v[p] (the items of $v that p holds for)
 *   A < B, A <= B, A > B, A >= B  as strings where neither side is a number (a numeric literal or a
 *                                 numeric function's result), as XQuery compares untyped values
 *   element N { E }, element { N } { E }, attribute N { E }   (new nodes, in the atoms document)
 *   delete node(s) T, replace value of node T with E, insert node(s) S into T   (updates of the
 *                                 queried document, applied once all of the query is evaluated)
 * Atomic values in a sequence are text nodes of a scratch document (`atoms`), so every sequence
 * is a libxml2 node set, kept in sequence order. Functions added: string-join, exists,
 * distinct-values, subsequence, max, lower-case, upper-case, ends-with, xs:string, and qualenix:first,
 * last (an item of a sequence), left (the first n characters), num (a number) and select (the
 * elements whose attribute named by the second argument has one of the values of the third,
 * split at the fourth). @p:n with a prefix of no known namespace is the attribute named "p:n".
 * A literal may hold its quote twice ('it''s'). Any other form (direct constructors, the other
 * updates and insert positions) is an error. */

static xmlXPathContextPtr qctx;   /* context of the query being evaluated */
static xmlDocPtr atoms;           /* atomic values and new nodes of its sequences */
static int nvars;                 /* variables bound to sequences passed to functions */

static xmlXPathObjectPtr seq(const char *e, xmlNodePtr n);
static int put_text(xd *d, xmlNodePtr n, const char *v, int cdata);

static void *fail(const char *msg, const char *e)
{
    if (!err_buf[0]) snprintf(err_buf, sizeof err_buf, "%s: \"%s\"", msg, e);
    return NULL;
}

static int is_atom(xmlNodePtr n) { return n->doc == atoms && n->type == XML_TEXT_NODE; }

static xmlNodePtr atom(const xmlChar *s)
{
    xmlNodePtr holder = xmlNewDocNode(atoms, NULL, BAD_CAST "a", NULL);
    xmlAddChild(xmlDocGetRootElement(atoms), holder);
    return xmlAddChild(holder, xmlNewDocText(atoms, s));
}

/* Adds the items of r to s and frees r; in a path a node already in s is not added again. */
static void add_items(xmlNodeSetPtr s, xmlXPathObjectPtr r, int path)
{
    if (r->type == XPATH_NODESET) {
        for (int i = 0; r->nodesetval && i < r->nodesetval->nodeNr; i++)
            if (path) xmlXPathNodeSetAdd(s, r->nodesetval->nodeTab[i]);
            else xmlXPathNodeSetAddUnique(s, r->nodesetval->nodeTab[i]);
    } else {
        xmlChar *v = xmlXPathCastToString(r);
        xmlXPathNodeSetAddUnique(s, atom(v));
        xmlFree(v);
    }
    xmlXPathFreeObject(r);
}

static xmlXPathObjectPtr as_seq(xmlXPathObjectPtr r)
{
    if (r && r->type == XPATH_NODESET && !r->nodesetval) r->nodesetval = xmlXPathNodeSetCreate(NULL);
    if (!r || r->type == XPATH_NODESET) return r;
    xmlXPathObjectPtr s = xmlXPathNewNodeSet(NULL);
    add_items(s->nodesetval, r, 0);
    return s;
}

/* ---- reading the query text ---- */

/* Trimmed copy of s[a, b). */
static char *cut(const char *s, int a, int b)
{
    while (a < b && isspace((unsigned char)s[a])) a++;
    while (b > a && isspace((unsigned char)s[b - 1])) b--;
    char *r = malloc(b - a + 1);
    memcpy(r, s + a, b - a);
    r[b - a] = 0;
    return r;
}

/* Index of the end of the literal or bracket opening at s[i] (i itself for anything else). */
static int skip(const char *s, int i)
{
    char c = s[i];
    if (c == '\'' || c == '"') { const char *q = strchr(s + i + 1, c); return q ? (int)(q - s) : (int)strlen(s) - 1; }
    if (c != '(' && c != '[' && c != '{') return i;
    for (int j = i + 1; s[j]; j++) {
        if (s[j] == ')' || s[j] == ']' || s[j] == '}') return j;
        j = skip(s, j);
    }
    return (int)strlen(s) - 1;
}

/* Positions of ch outside brackets and literals (at most max); returns their count. */
static int top_level(const char *s, char ch, int *pos, int max)
{
    int n = 0;
    for (int i = 0; s[i] && n < max; i = skip(s, i) + 1)
        if (s[i] == ch) pos[n++] = i;
    return n;
}

static int word_char(char c) { return isalnum((unsigned char)c) || (c & 0x80) || strchr("_-.:$@/", c); }

/* Position of the keyword kw outside brackets and literals from `from`, or -1. */
static int keyword(const char *s, int from, const char *kw)
{
    size_t n = strlen(kw);
    for (int i = from; s[i]; i = skip(s, i) + 1)
        if (!strncmp(s + i, kw, n) && (i == 0 || !word_char(s[i - 1])) && !word_char(s[i + n])) return i;
    return -1;
}

static const char *const not_calls[] = { "node", "text", "comment", "processing-instruction", "and", "or",
    "div", "mod", "if", "in", "return", "then", "else", "to", "union", "intersect", "except", NULL };

/* When s starts with a function call "name(", the index of its '(', else -1. */
static int call_open(const char *s)
{
    int i = 0;
    if (isdigit((unsigned char)s[0])) return -1;
    while (s[i] && s[i] != '/' && s[i] != '$' && s[i] != '@' && word_char(s[i])) i++;
    int j = i;
    while (isspace((unsigned char)s[j])) j++;
    if (!i || s[j] != '(') return -1;
    for (int k = 0; k + 1 < i; k++) if (s[k] == ':' && s[k + 1] == ':') return -1;
    for (int k = 0; not_calls[k]; k++)
        if ((size_t)i == strlen(not_calls[k]) && !strncmp(s, not_calls[k], i)) return -1;
    return j;
}

/* Whether e holds an operator outside brackets (then it is not one path). */
static int has_operator(const char *e)
{
    static const char *const words[] = { "and", "or", "div", "mod", "eq", "ne", "lt", "le", "gt", "ge",
        "to", "is", "union", "intersect", "except", NULL };
    for (int i = 0; e[i]; i = skip(e, i) + 1) {
        if (strchr("=<>+|!", e[i])) return 1;
        if (i == 0 || !isspace((unsigned char)e[i - 1])) continue;
        if (e[i] == '-') return 1;
        for (int k = 0; words[k]; k++) {
            size_t n = strlen(words[k]);
            if (!strncmp(e + i, words[k], n) && (isspace((unsigned char)e[i + n]) || e[i + n] == '(')) return 1;
        }
    }
    return 0;
}

/* An attribute test @p:n whose prefix names no known namespace is written as the attribute
 * literally named "p:n": the client's documents hold such attributes (sys:id, sys:link). */
static char *literal_prefixes(const char *e)
{
    char *r = malloc(strlen(e) * 8 + 16), *o = r;
    for (int i = 0; e[i];) {
        if (e[i] == '\'' || e[i] == '"') {
            int j = skip(e, i);
            if (e[j + 1] != e[i]) { memcpy(o, e + i, j - i + 1); o += j - i + 1; i = j + 1; continue; }
            /* XQuery writes a quote inside a literal twice: 'it''s' is read as concat('it', "'", 's') */
            int a = i;
            o += sprintf(o, "concat(");
            for (; e[j + 1] == e[i]; a = j + 1, j = skip(e, a))
                o += sprintf(o, "%.*s, %s, ", j - a + 1, e + a, e[i] == '\'' ? "\"'\"" : "'\"'");
            o += sprintf(o, "%.*s)", j - a + 1, e + a);
            i = j + 1;
            continue;
        }
        int p = i + 1, c, m;
        while (e[i] == '@' && e[p] && word_char(e[p]) && !strchr("$@/:", e[p])) p++;
        for (m = p + 1; e[i] == '@' && p > i + 1 && e[p] == ':' && e[m] && word_char(e[m]) && !strchr("$@/:", e[m]); m++) ;
        c = m > p + 1 && strncmp(e + i + 1, "xml:", 4);
        for (int k = 0; c && k < 2; k++) c = strncmp(e + i + 1, k ? "xs:" : "qualenix:", k ? 3 : 9) != 0;
        if (!c) { *o++ = e[i++]; continue; }
        o += sprintf(o, "@*[name()='%.*s']", m - i - 1, e + i + 1);
        i = m;
    }
    *o = 0;
    return r;
}

/* The length of the token at s[j] that ends an operand of a comparison: a comma, = != := < >, or
 * a keyword that ends an expression (0 for anything else). */
static int operand_end(const char *s, int j)
{
    static const char *const words[] = { "and", "or", "return", "then", "else", "where", "in", "order",
        "group", "let", "for", "satisfies", NULL };
    if (strchr(",=!<>", s[j])) return 1;
    if (s[j] == ':' && s[j + 1] == '=') return 2;
    for (int k = 0; words[k] && (j == 0 || !word_char(s[j - 1])); k++)
        if (!strncmp(s + j, words[k], strlen(words[k])) && !word_char(s[j + strlen(words[k])])) return (int)strlen(words[k]);
    return 0;
}

/* A < B (and <=, >, >=) is written as __compare(A, B, '<'), which compares as XQuery's general
 * comparison does (f_compare); e is freed. */
static char *comparisons(char *e)
{
    for (;;) {
        int open[64], d = 0, p, a, b, l, r, n;
        for (p = 0; e[p] && e[p] != '<' && e[p] != '>'; p++) {
            if (e[p] == '\'' || e[p] == '"') p = skip(e, p);
            else if (strchr("([{", e[p]) && d < 64) open[d++] = p;
            else if (strchr(")]}", e[p]) && d) d--;
        }
        if (!e[p]) return e;
        a = d ? open[d - 1] + 1 : 0;
        b = d ? skip(e, open[d - 1]) : (int)strlen(e);
        n = e[p + 1] == '=' ? 2 : 1;
        for (l = a, r = a; r < p; r = skip(e, r) + 1)
            if (operand_end(e, r)) l = r + operand_end(e, r);
        for (r = p + n; r < b && !operand_end(e, r); r = skip(e, r) + 1) ;
        if (r > b) r = b;
        char *w = malloc(strlen(e) + 32);
        sprintf(w, "%.*s__compare(%.*s, %.*s, '%.*s')%s", l, e, p - l, e + l, r - p - n, e + p + n, n, e + p, e + r);
        free(e);
        e = w;
    }
}

/* Whether e holds an XQuery Update expression (insert, delete, replace, rename), at any depth. */
static int updates(const char *e)
{
    static const char *const kws[] = { "insert node", "delete node", "replace node", "replace value of node",
        "rename node", NULL };
    for (int i = 0; e[i]; i++) {
        if (e[i] == '\'' || e[i] == '"') { i = skip(e, i); continue; }
        for (int k = 0; kws[k] && (i == 0 || !word_char(e[i - 1])); k++)
            if (!strncmp(e + i, kws[k], strlen(kws[k]))) return 1;
    }
    return 0;
}

/* ---- evaluating ---- */

/* Evaluates e as XPath 1.0 at n; *compiled tells whether libxml2 could read it. */
static xmlXPathObjectPtr xpath1(const char *e, xmlNodePtr n, int *compiled)
{
    xmlXPathCompExprPtr c = xmlXPathCtxtCompile(qctx, BAD_CAST e);
    *compiled = c != NULL;
    if (!c) return NULL;
    qctx->node = n;
    xmlXPathObjectPtr r = xmlXPathCompiledEval(c, qctx);
    xmlXPathFreeCompExpr(c);
    return r;
}

/* Keeps the items of s the predicate holds for (a number: the item at that position). */
static int filter(xmlNodeSetPtr s, const char *pred)
{
    int kept = 0, size = s->nodeNr;
    for (int i = 0; i < size; i++) {
        qctx->contextSize = size;
        qctx->proximityPosition = i + 1;
        xmlXPathObjectPtr r = seq(pred, s->nodeTab[i]);
        if (!r) return 0;
        int keep = r->type == XPATH_NUMBER ? r->floatval == i + 1 : xmlXPathCastToBoolean(r);
        xmlXPathFreeObject(r);
        if (keep) s->nodeTab[kept++] = s->nodeTab[i];
    }
    s->nodeNr = kept;
    return 1;
}

/* A path whose step `special` (of k+1 steps, starting at start[]) is a sequence, a function or a
 * step with such predicates: its prefix gives the context nodes, the step is evaluated at each,
 * its predicates filter the step's items, the rest of the path continues from each item. */
static xmlXPathObjectPtr path(const char *e, xmlNodePtr n, int *pos, int k, int special)
{
    int a = special ? pos[special - 1] + 1 : 0, end = special < k ? pos[special] : (int)strlen(e);
    while (isspace((unsigned char)e[a])) a++;
    int open = e[a] == '(' ? a : call_open(e + a) >= 0 ? a + call_open(e + a) : -1;
    int close = open >= 0 ? skip(e, open) : a;
    if (open < 0) while (close < end && e[close] != '[') close++;
    char *body = open == a ? cut(e, a + 1, close) : open >= 0 ? cut(e, a, close + 1) : cut(e, a, close);
    if (open < 0 && (strstr(body, "ancestor") || strstr(body, "preceding"))) {
        free(body);
        return fail("Predicates on a reverse axis are not supported here", e);
    }
    char *preds[16];
    int np = 0, i = open >= 0 ? close + 1 : close;
    for (;;) {
        while (isspace((unsigned char)e[i])) i++;
        if (e[i] != '[' || np == 16) break;
        int j = skip(e, i);
        preds[np++] = cut(e, i + 1, j);
        i = j + 1;
    }
    char *rest = NULL;
    if (special < k) {
        char *r = cut(e, pos[special] + 1, (int)strlen(e));
        rest = malloc(strlen(r) + 32);
        sprintf(rest, "%s%s", r[0] == '/' ? "descendant-or-self::node()" : "", r);
        free(r);
    }
    xmlXPathObjectPtr ctxs = NULL, out = NULL;
    int bad = 0;    /* a predicate is tried once at n: one that does not parse is an error though no item comes to it */
    for (int p = 0; !bad && p < np; p++) {
        xmlXPathObjectPtr t = seq(preds[p], n);
        bad = !t;
        xmlXPathFreeObject(t);
    }
    if (bad) ;
    else if (i < end) fail("Unsupported step", e);
    else if (!special) ctxs = xmlXPathNewNodeSet(n);
    else {
        char *p = cut(e, 0, pos[special - 1]), *pp = malloc(strlen(p) + 32);
        sprintf(pp, "%s%s", p, !p[0] ? "/" : p[strlen(p) - 1] == '/' ? "descendant-or-self::node()" : "");
        ctxs = seq(pp, n);
        free(p);
        free(pp);
        if (ctxs && ctxs->type != XPATH_NODESET) { xmlXPathFreeObject(ctxs); ctxs = fail("A path step over a value", e); }
    }
    if (ctxs) out = xmlXPathNewNodeSet(NULL);
    for (int c = 0; out && ctxs->nodesetval && c < ctxs->nodesetval->nodeNr; c++) {
        xmlXPathObjectPtr s = as_seq(body[0] ? seq(body, ctxs->nodesetval->nodeTab[c]) : xmlXPathNewNodeSet(NULL));
        for (int p = 0; s && p < np; p++)
            if (!filter(s->nodesetval, preds[p])) { xmlXPathFreeObject(s); s = NULL; }
        if (!s) { xmlXPathFreeObject(out); out = NULL; break; }
        if (!rest) { add_items(out->nodesetval, s, special > 0); continue; }
        for (int m = 0; out && m < s->nodesetval->nodeNr; m++) {
            xmlXPathObjectPtr r = seq(rest, s->nodesetval->nodeTab[m]);
            if (r) add_items(out->nodesetval, r, 1);
            else { xmlXPathFreeObject(out); out = NULL; }
        }
        xmlXPathFreeObject(s);
    }
    xmlXPathFreeObject(ctxs);
    for (int p = 0; p < np; p++) free(preds[p]);
    free(body);
    free(rest);
    return out;
}

typedef struct { int tuple; int num; double d; xmlChar *s; } sort_key;

/* The one atomic value of r (empty string for the empty sequence); frees r. */
static xmlChar *single(xmlXPathObjectPtr r, int *num, double *d)
{
    *num = r->type == XPATH_NUMBER;
    *d = r->floatval;
    xmlChar *s = r->type != XPATH_NODESET ? xmlXPathCastToString(r)
        : r->nodesetval && r->nodesetval->nodeNr ? xmlXPathCastNodeToString(r->nodesetval->nodeTab[0])
        : xmlStrdup(BAD_CAST "");
    if (r->type == XPATH_NODESET && r->nodesetval && r->nodesetval->nodeNr > 1) { xmlFree(s); s = NULL; }
    xmlXPathFreeObject(r);
    return s;
}

/* The variable name ($name) at e[*i]; *i moves past it. */
static char *var_name(const char *e, int *i)
{
    while (isspace((unsigned char)e[*i])) (*i)++;
    if (e[*i] != '$') return NULL;
    int a = ++(*i);
    while (e[*i] && word_char(e[*i]) && !strchr("$@/:", e[*i])) (*i)++;
    return *i > a ? cut(e, a, *i) : NULL;
}

/* for $v in S [let $k := K group by $k | group by K] [order by K [ascending|descending]] return R */
static xmlXPathObjectPtr flwor(const char *e, xmlNodePtr n)
{
    int in = keyword(e, 3, "in"), g = keyword(e, 3, "group by"), o = keyword(e, 3, "order by"), r = keyword(e, 3, "return");
    int l = keyword(e, 3, "let"), li = l + 3;
    char *var = in > 0 ? cut(e, 3, in) : NULL, *lv = l > in && l < g ? var_name(e, &li) : NULL, *G = NULL;
    /* for $v in S let $k := K group by $k: the groups of the key K, $k the key in the return */
    if (lv) {
        while (isspace((unsigned char)e[li])) li++;
        char *key = cut(e, g + 8, o >= 0 ? o : r);
        if (!strncmp(e + li, ":=", 2) && key[0] == '$' && !strcmp(key + 1, lv)) G = cut(e, li + 2, g);
        free(key);
    }
    if (!var || var[0] != '$' || r < 0 || (l >= 0 && !G) || keyword(e, 3, "where") >= 0 || (g >= 0 && (g > r || (o >= 0 && o < g))) || (o >= 0 && o > r)) {
        free(var); free(lv); free(G);
        return fail("Unsupported FLWOR form", e);
    }
    for (int i = 1; var[i]; i++) if (!word_char(var[i]) || strchr("$@/", var[i])) { free(var); return fail("Unsupported FLWOR form", e); }
    const xmlChar *name = BAD_CAST(var + 1);
    char *S = cut(e, in + 2, l >= 0 ? l : g >= 0 ? g : o >= 0 ? o : r), *R = cut(e, r + 6, (int)strlen(e));
    char *O = o >= 0 ? cut(e, o + 8, r) : NULL;
    if (!G && g >= 0) G = cut(e, g + 8, o >= 0 ? o : r);
    int desc = 0;
    if (O && strlen(O) > 11 && !strcmp(O + strlen(O) - 11, " descending")) { desc = 1; O[strlen(O) - 11] = 0; }
    else if (O && strlen(O) > 10 && !strcmp(O + strlen(O) - 10, " ascending")) O[strlen(O) - 10] = 0;

    xmlXPathObjectPtr items = as_seq(seq(S, n)), out = NULL;
    int nt = 0, ok = items != NULL;
    xmlXPathObjectPtr *tuples = items ? calloc(items->nodesetval->nodeNr + 1, sizeof *tuples) : NULL;
    xmlChar **keys = items ? calloc(items->nodesetval->nodeNr + 1, sizeof *keys) : NULL;
    for (int i = 0; ok && i < items->nodesetval->nodeNr; i++) {
        xmlNodePtr it = items->nodesetval->nodeTab[i];
        int t = nt, num;
        double d;
        if (G) {
            xmlXPathRegisterVariable(qctx, name, xmlXPathNewNodeSet(it));
            xmlXPathObjectPtr kv = seq(G, n);
            xmlChar *key = kv ? single(kv, &num, &d) : NULL;
            if (!key) { ok = 0; fail("A grouping key is not one value", e); break; }
            for (t = 0; t < nt && !xmlStrEqual(keys[t], key); t++) ;
            if (t < nt) xmlFree(key); else keys[t] = key;
        }
        if (t == nt) tuples[nt++] = xmlXPathNewNodeSet(NULL);
        xmlXPathNodeSetAddUnique(tuples[t]->nodesetval, it);
    }
    sort_key *sk = calloc(nt + 1, sizeof *sk);
    for (int t = 0; ok && t < nt; t++) {
        sk[t].tuple = t;
        if (!O) continue;
        xmlXPathRegisterVariable(qctx, name, xmlXPathObjectCopy(tuples[t]));
        xmlXPathObjectPtr kv = seq(O, n);
        if (!kv || !(sk[t].s = single(kv, &sk[t].num, &sk[t].d))) { ok = 0; fail("An ordering key is not one value", e); }
    }
    for (int t = 1; ok && O && t < nt; t++) {          /* stable insertion sort */
        sort_key x = sk[t];
        int j = t;
        for (; j > 0; j--) {
            double a = x.d, b = sk[j - 1].d;   /* NaN orders first, as an empty key */
            double c = !x.num || !sk[j - 1].num ? xmlStrcmp(x.s, sk[j - 1].s)
                     : a != a || b != b ? (b != b) - (a != a) : a - b;
            if (desc ? c <= 0 : c >= 0) break;
            sk[j] = sk[j - 1];
        }
        sk[j] = x;
    }
    if (ok) out = xmlXPathNewNodeSet(NULL);
    for (int t = 0; out && t < nt; t++) {
        xmlXPathRegisterVariable(qctx, name, xmlXPathObjectCopy(tuples[sk[t].tuple]));
        if (lv) xmlXPathRegisterVariable(qctx, BAD_CAST lv, xmlXPathNewNodeSet(atom(keys[sk[t].tuple])));
        xmlXPathObjectPtr v = seq(R, n);
        if (v) add_items(out->nodesetval, v, 0);
        else { xmlXPathFreeObject(out); out = NULL; }
    }
    xmlXPathRegisterVariable(qctx, name, NULL);
    for (int t = 0; t < nt; t++) { xmlXPathFreeObject(tuples[t]); xmlFree(keys ? keys[t] : NULL); xmlFree(sk[t].s); }
    free(tuples); free(keys); free(sk);
    xmlXPathFreeObject(items);
    free(var); free(lv); free(S); free(R); free(G); free(O);
    return out;
}

/* The call w[i, close] (its '(' at open) evaluated here, each argument by seq: libxml2 would sort
 * a sequence passed to a function into document order. */
static xmlXPathObjectPtr call(const char *w, int i, int open, int close, xmlNodePtr n)
{
    char *name = cut(w, i, open), *local = strchr(name, ':'), *inner = cut(w, open + 1, close);
    if (local) *local++ = 0;
    xmlXPathFunction f = xmlXPathFunctionLookupNS(qctx, BAD_CAST(local ? local : name),
                                                      local ? xmlXPathNsLookup(qctx, BAD_CAST name) : NULL);
    int pos[64], na = inner[0] ? top_level(inner, ',', pos, 64) + 1 : 0;
    xmlXPathParserContextPtr pc = f ? xmlXPathNewParserContext(BAD_CAST w, qctx) : NULL;
    xmlXPathObjectPtr r = NULL;
    if (pc) {
        pc->valueMax = na + 1;
        pc->valueTab = xmlMalloc(pc->valueMax * sizeof(xmlXPathObjectPtr));
    }
    for (int j = 0, a = 0; pc && j < na; j++) {
        int b = j < na - 1 ? pos[j] : (int)strlen(inner);
        char *arg = cut(inner, a, b);
        xmlXPathObjectPtr v = seq(arg, n);
        free(arg);
        if (!v) break;
        valuePush(pc, v);
        a = b + 1;
    }
    if (pc && pc->valueNr == na) {
        qctx->node = n;
        f(pc, na);
        if (pc->error == XPATH_EXPRESSION_OK) r = valuePop(pc);
    }
    if (!f && !err_buf[0])
        snprintf(err_buf, sizeof err_buf, "Unknown function: \"%s%s%s\"", name, local ? ":" : "", local ? local : "");
    while (pc && pc->valueNr > 0) xmlXPathFreeObject(valuePop(pc));
    if (pc) xmlXPathFreeParserContext(pc);
    free(name);
    free(inner);
    return r;
}

/* element N { E }, element { N } { E }, attribute N { E }: a new node in the atoms document. */
static xmlXPathObjectPtr construct(const char *e, xmlNodePtr n, int attr)
{
    int i = attr ? 9 : 7, len = (int)strlen(e), num;
    double d;
    xmlChar *name = NULL;
    while (isspace((unsigned char)e[i])) i++;
    if (e[i] == '{') {
        int j = skip(e, i);
        char *ne = cut(e, i + 1, j);
        xmlXPathObjectPtr v = seq(ne, n);
        free(ne);
        name = v ? single(v, &num, &d) : NULL;
        i = j + 1;
    } else {
        int j = i;
        while (e[j] && !isspace((unsigned char)e[j]) && e[j] != '{') j++;
        name = xmlStrndup(BAD_CAST(e + i), j - i);
        i = j;
    }
    while (isspace((unsigned char)e[i])) i++;
    char *body = e[i] == '{' && skip(e, i) == len - 1 ? cut(e, i + 1, len - 1) : NULL;
    xmlXPathObjectPtr c = body && name && name[0] ? as_seq(body[0] ? seq(body, n) : xmlXPathNewNodeSet(NULL)) : NULL, r = NULL;
    if (!c && !err_buf[0]) fail("Unsupported constructor", e);
    if (c) {
        xmlNodePtr el = xmlNewDocNode(atoms, NULL, attr ? BAD_CAST "a" : name, NULL), prev = NULL;
        xmlAddChild(xmlDocGetRootElement(atoms), el);
        xmlBufferPtr buf = xmlBufferCreate();
        for (int k = 0; k < c->nodesetval->nodeNr; k++) {
            xmlNodePtr it = c->nodesetval->nodeTab[k];
            xmlChar *v = xmlXPathCastNodeToString(it);
            if (attr || is_atom(it)) {
                if (attr ? k > 0 : prev && is_atom(prev)) xmlBufferCCat(buf, " ");
                xmlBufferCat(buf, v);
            }
            if (!attr && (!is_atom(it) || k + 1 == c->nodesetval->nodeNr || !is_atom(c->nodesetval->nodeTab[k + 1]))) {
                if (xmlBufferLength(buf)) xmlAddChild(el, xmlNewDocText(atoms, xmlBufferContent(buf)));
                xmlBufferEmpty(buf);
                if (it->type == XML_ATTRIBUTE_NODE) xmlSetProp(el, it->name, v);
                else if (it->type == XML_DOCUMENT_NODE) xmlAddChildList(el, xmlDocCopyNodeList(atoms, it->children));
                else if (!is_atom(it)) xmlAddChild(el, xmlDocCopyNode(it, atoms, 1));
            }
            prev = it;
            xmlFree(v);
        }
        r = xmlXPathNewNodeSet(attr ? (xmlNodePtr)xmlNewProp(el, name, xmlBufferContent(buf)) : el);
        xmlBufferFree(buf);
        xmlXPathFreeObject(c);
    }
    xmlFree(name);
    free(body);
    return r;
}

/* ---- let, where, if and updates ---- */

/* Where the expression starting at `from` ends: at the next for, let, where, order by, group by
 * or return of the FLWOR around it (those of a FLWOR nested in it are skipped), or the end. */
static int clause_end(const char *e, int from)
{
    static const char *const ends[] = { "let", "for", "where", "order by", "group by", NULL };
    int depth = 0, start = 1;
    for (int i = from; e[i]; i = skip(e, i) + 1) {
        if (isspace((unsigned char)e[i])) continue;
        if (i > 0 && word_char(e[i - 1])) { start = 0; continue; }
        if (keyword(e + i, 0, "return") == 0) {
            if (!depth) return i;
            depth--;
            start = 1;
            i += 5;
            continue;
        }
        if (keyword(e + i, 0, "then") == 0 || keyword(e + i, 0, "else") == 0) { start = 1; i += 3; continue; }
        for (int k = 0; ends[k]; k++)
            if (keyword(e + i, 0, ends[k]) == 0) {
                if (start && k < 2) { depth++; break; }
                if (!depth) return i;
            }
        start = 0;
    }
    return (int)strlen(e);
}

/* The clauses for $v [at $i] in S, let $v := E, where C, then return R, evaluated in turn. */
static xmlXPathObjectPtr clauses(const char *e, xmlNodePtr n)
{
    int i, len = (int)strlen(e), end;
    xmlXPathObjectPtr r = NULL;
    if (keyword(e, 0, "return") == 0) {
        char *R = cut(e, 6, len);
        r = seq(R, n);
        free(R);
        return r;
    }
    if (keyword(e, 0, "where") == 0) {
        end = clause_end(e, 5);
        char *C = cut(e, 5, end);
        xmlXPathObjectPtr c = seq(C, n);
        free(C);
        if (!c) return NULL;
        int hold = xmlXPathCastToBoolean(c);
        xmlXPathFreeObject(c);
        return hold ? clauses(e + end, n) : xmlXPathNewNodeSet(NULL);
    }
    int let = keyword(e, 0, "let") == 0;
    if (!let && keyword(e, 0, "for") != 0) return fail("Unsupported FLWOR form", e);
    i = 3;
    char *v = var_name(e, &i), *at = NULL;
    while (isspace((unsigned char)e[i])) i++;
    if (!let && keyword(e + i, 0, "at") == 0) { i += 2; at = var_name(e, &i); while (isspace((unsigned char)e[i])) i++; }
    if (!v || (let ? strncmp(e + i, ":=", 2) : keyword(e + i, 0, "in")) || (!let && keyword(e + i, 0, "at") == 0)) {
        free(v); free(at);
        return fail("Unsupported FLWOR form", e);
    }
    i += 2;
    end = clause_end(e, i);
    char *S = cut(e, i, end);
    xmlXPathObjectPtr items = seq(S, n);
    free(S);
    if (let && items) {
        xmlXPathRegisterVariable(qctx, BAD_CAST v, items);
        r = clauses(e + end, n);
    } else if ((items = as_seq(items)) != NULL) {
        r = xmlXPathNewNodeSet(NULL);
        for (int k = 0; r && k < items->nodesetval->nodeNr; k++) {
            xmlXPathRegisterVariable(qctx, BAD_CAST v, xmlXPathNewNodeSet(items->nodesetval->nodeTab[k]));
            if (at) xmlXPathRegisterVariable(qctx, BAD_CAST at, xmlXPathNewFloat(k + 1));
            xmlXPathObjectPtr x = clauses(e + end, n);
            if (x) add_items(r->nodesetval, x, 0);
            else { xmlXPathFreeObject(r); r = NULL; }
        }
        xmlXPathFreeObject(items);
    }
    free(v); free(at);
    return r;
}

/* if (C) then A else B */
static xmlXPathObjectPtr conditional(const char *e, xmlNodePtr n)
{
    int i = 2, len = (int)strlen(e), depth = 0, t = -1, el = -1;
    while (isspace((unsigned char)e[i])) i++;
    int close = e[i] == '(' ? skip(e, i) : -1;
    if (close > 0) t = keyword(e, close + 1, "then");
    for (int j = t + 4; t > 0 && e[j] && el < 0; j = skip(e, j) + 1)
        if (keyword(e + j, 0, "if") == 0 && !word_char(e[j - 1])) depth++;
        else if (keyword(e + j, 0, "else") == 0 && !word_char(e[j - 1]) && depth-- == 0) el = j;
    if (el < 0) return fail("Unsupported conditional", e);
    char *C = cut(e, i + 1, close);
    xmlXPathObjectPtr c = seq(C, n), r = NULL;
    free(C);
    if (c) {
        int hold = xmlXPathCastToBoolean(c);
        xmlXPathFreeObject(c);
        char *X = hold ? cut(e, t + 4, el) : cut(e, el + 4, len);
        r = seq(X, n);
        free(X);
    }
    return r;
}

/* Pending updates of the query being evaluated, applied when all of it has been evaluated
 * (inserts first, then new values, deletes last), as XQuery Update does. */
enum { UP_INSERT, UP_VALUE, UP_DELETE };
typedef struct { int kind; xmlNodePtr target, content; xmlChar *name, *value; } upd;
static upd *pend;
static int npend, cappend;

static void pending(int kind, xmlNodePtr target, xmlNodePtr content, const xmlChar *name, xmlChar *value)
{
    if (npend == cappend) pend = realloc(pend, (cappend = cappend ? cappend * 2 : 16) * sizeof *pend);
    upd u = { kind, target, content, name ? xmlStrdup(name) : NULL, value };
    pend[npend++] = u;
}

/* The length of the words p (one space in p stands for any white space) at the start of e, or 0. */
static int phrase(const char *e, const char *p)
{
    int i = 0;
    for (; *p; p++) {
        if (*p != ' ') { if (e[i++] != *p) return 0; continue; }
        if (!isspace((unsigned char)e[i])) return 0;
        while (isspace((unsigned char)e[i])) i++;
    }
    return word_char(e[i]) ? 0 : i;
}

static int in_document(xmlNodePtr t) { return t->doc != atoms; }

/* delete node(s) T, replace value of node T with E, insert node(s) S into T */
static xmlXPathObjectPtr update(const char *e, xmlNodePtr n)
{
    int m, w = -1, len = (int)strlen(e), kind;
    char *T = NULL, *S = NULL;
    if ((m = phrase(e, "delete nodes")) || (m = phrase(e, "delete node"))) { kind = UP_DELETE; T = cut(e, m, len); }
    else if ((m = phrase(e, "replace value of node")) && (w = keyword(e, m, "with")) > 0) {
        kind = UP_VALUE; T = cut(e, m, w); S = cut(e, w + 4, len);
    } else if (((m = phrase(e, "insert nodes")) || (m = phrase(e, "insert node"))) && (w = keyword(e, m, "into")) > 0
               && keyword(e, m, "as") < 0) {
        kind = UP_INSERT; S = cut(e, m, w); T = cut(e, w + 4, len);
    }
    if (!T) return fail("Unsupported update form", e);
    xmlXPathObjectPtr t = seq(T, n), s = S ? as_seq(seq(S, n)) : NULL, r = NULL;
    xmlNodeSetPtr ts = t && t->type == XPATH_NODESET ? t->nodesetval : NULL;
    int nt = ts ? ts->nodeNr : 0, ok = t && (!S || s) && (kind == UP_DELETE || nt == 1);
    for (int k = 0; ok && k < nt; k++) ok = in_document(ts->nodeTab[k]) && ts->nodeTab[k]->type != XML_NAMESPACE_DECL;
    if (ok && kind == UP_INSERT) ok = ts->nodeTab[0]->type == XML_ELEMENT_NODE;
    if (!ok && t && (!S || s)) fail(kind == UP_DELETE ? "The nodes to delete are not nodes of the document"
                                                      : "The target is not one node of the document", e);
    if (ok) {
        r = xmlXPathNewNodeSet(NULL);
        xmlNodePtr target = nt ? ts->nodeTab[0] : NULL;
        if (kind == UP_DELETE) for (int k = 0; k < nt; k++) pending(UP_DELETE, ts->nodeTab[k], NULL, NULL, NULL);
        if (kind == UP_VALUE) {
            xmlBufferPtr buf = xmlBufferCreate();
            for (int k = 0; k < s->nodesetval->nodeNr; k++) {
                xmlChar *v = xmlXPathCastNodeToString(s->nodesetval->nodeTab[k]);
                if (k) xmlBufferCCat(buf, " ");
                xmlBufferCat(buf, v);
                xmlFree(v);
            }
            pending(UP_VALUE, target, NULL, NULL, xmlStrdup(xmlBufferContent(buf)));
            xmlBufferFree(buf);
        }
        for (int k = 0; kind == UP_INSERT && k < s->nodesetval->nodeNr; k++) {
            xmlNodePtr it = s->nodesetval->nodeTab[k];
            if (it->type == XML_ATTRIBUTE_NODE) pending(UP_INSERT, target, NULL, it->name, xmlXPathCastNodeToString(it));
            else if (it->type == XML_DOCUMENT_NODE)
                for (xmlNodePtr c = it->children; c; c = c->next) pending(UP_INSERT, target, xmlDocCopyNode(c, target->doc, 1), NULL, NULL);
            else pending(UP_INSERT, target, xmlDocCopyNode(it, target->doc, 1), NULL, NULL);
        }
    }
    xmlXPathFreeObject(t);
    xmlXPathFreeObject(s);
    free(T);
    free(S);
    return r;
}

static int attached(xmlNodePtr t)
{
    while (t->parent) t = t->parent;
    return t->type == XML_DOCUMENT_NODE;
}

/* Applies the updates u to d (firing its callbacks) when apply is set; frees u. */
static void apply_updates(xd *d, upd *u, int nu, int apply)
{
    for (int kind = UP_INSERT; apply && kind <= UP_DELETE; kind++)
        for (int i = 0; i < nu; i++) {
            xmlNodePtr t = u[i].target;
            if (u[i].kind != kind || !attached(t)) continue;
            if (kind == UP_DELETE) detach(d, t);
            else if (kind == UP_VALUE) {
                while (t->type == XML_ELEMENT_NODE && t->children) detach(d, t->children);   /* all its children give way */
                put_text(d, t, (const char *)u[i].value, 0);
            }
            else if (u[i].name) set_attribute(d, t, (const char *)u[i].name, (const char *)u[i].value);
            else {
                clear_marks(u[i].content);
                link_node(t, u[i].content, NULL);
                fire_node(d, EV_CREATE, u[i].content);
                u[i].content = NULL;
            }
        }
    if (apply && nu) fire_doc(d, DOC_XQUERY_UPDATE);
    for (int i = 0; i < nu; i++) { if (u[i].content) xmlFreeNode(u[i].content); xmlFree(u[i].name); xmlFree(u[i].value); }
    free(u);
}

/* Function calls outside brackets whose arguments libxml2 cannot read are evaluated by call;
 * each result is bound to a variable the rest of the query then reads. */
static xmlXPathObjectPtr calls(const char *e, xmlNodePtr n)
{
    char *w = strdup(e);
    int changed = 0, bad = 0;
    for (int i = 0; w[i] && !bad; i = skip(w, i) + 1) {
        int open = (i == 0 || !word_char(w[i - 1])) ? call_open(w + i) : -1;
        if (open < 0) continue;
        open += i;
        int close = skip(w, open), pos[64], na, readable = 1;
        char *inner = cut(w, open + 1, close);
        na = inner[0] ? top_level(inner, ',', pos, 64) + 1 : 0;
        for (int j = 0, a = 0; j < na && readable; j++) {
            int b = j < na - 1 ? pos[j] : (int)strlen(inner);
            char *arg = cut(inner, a, b);
            xmlXPathCompExprPtr c = xmlXPathCtxtCompile(qctx, BAD_CAST arg);
            readable = c != NULL;
            xmlXPathFreeCompExpr(c);
            free(arg);
            a = b + 1;
        }
        free(inner);
        err_buf[0] = 0;
        if (readable) { i = close; continue; }
        xmlXPathObjectPtr v = call(w, i, open, close, n);
        if (!v) { bad = 1; break; }
        if (i == 0 && !w[close + 1 + strspn(w + close + 1, " \t\r\n")]) { free(w); return v; }
        char var[16];
        snprintf(var, sizeof var, "$__s%d", ++nvars);
        xmlXPathRegisterVariable(qctx, BAD_CAST(var + 1), v);
        char *nw = malloc(strlen(w) + sizeof var);
        sprintf(nw, "%.*s%s%s", i, w, var, w + close + 1);
        free(w);
        w = nw;
        i += (int)strlen(var) - 1;
        changed = 1;
    }
    xmlXPathObjectPtr r = NULL;
    int compiled = 0;
    if (!bad && changed) r = xpath1(w, n, &compiled);
    free(w);
    return bad || !changed || !compiled ? NULL : r;
}

/* Evaluates the query e at n: a libxml2 node set in sequence order, another XPath 1.0 value,
 * or NULL on error (err_buf says why). */
static xmlXPathObjectPtr seq(const char *e, xmlNodePtr n)
{
    int compiled, pos[64], k, br, len = (int)strlen(e);
    xmlXPathObjectPtr r = xpath1(e, n, &compiled);
    if (compiled || !e[0]) return compiled ? r : fail("Empty query", e);
    char why[sizeof err_buf - 64];
    snprintf(why, sizeof why, "%.900s", err_buf);
    err_buf[0] = 0;

    if ((k = top_level(e, ',', pos, 64)) > 0) {                    /* a, b */
        xmlXPathObjectPtr s = xmlXPathNewNodeSet(NULL);
        for (int i = 0, a = 0; i <= k; i++) {
            int b = i < k ? pos[i] : len;
            char *part = cut(e, a, b);
            xmlXPathObjectPtr p = seq(part, n);
            free(part);
            if (!p) { xmlXPathFreeObject(s); return NULL; }
            add_items(s->nodesetval, p, 0);
            a = b + 1;
        }
        return s;
    }
    if (e[0] == '(' && skip(e, 0) == len - 1) {                   /* (e) */
        char *in = cut(e, 1, len - 1);
        r = in[0] ? seq(in, n) : xmlXPathNewNodeSet(NULL);
        free(in);
        return r;
    }
    if (keyword(e, 0, "for") == 0 && (keyword(e, 3, "group by") >= 0 || keyword(e, 3, "order by") >= 0)) return flwor(e, n);
    if (keyword(e, 0, "for") == 0 || keyword(e, 0, "let") == 0) return clauses(e, n);
    if (keyword(e, 0, "if") == 0 || !strncmp(e, "if(", 3)) return conditional(e, n);
    if (updates(e) && (!strncmp(e, "delete", 6) || !strncmp(e, "replace", 7) || !strncmp(e, "insert", 6))) return update(e, n);
    if (!strncmp(e, "element", 7) && (isspace((unsigned char)e[7]) || e[7] == '{')) return construct(e, n, 0);
    if (!strncmp(e, "attribute", 9) && (isspace((unsigned char)e[9]) || e[9] == '{')) return construct(e, n, 1);

    k = top_level(e, '/', pos, 63);
    for (int i = 0; i <= k && !has_operator(e); i++) {           /* paths */
        int a = i ? pos[i - 1] + 1 : 0, b = i < k ? pos[i] : len;
        while (isspace((unsigned char)e[a])) a++;
        int special = e[a] == '(' || (k > 0 && call_open(e + a) >= 0) || (i > 0 && e[a] == '$');
        char *step = special ? NULL : cut(e, a, b);
        if (step && top_level(step, '[', &br, 1)) {
            xmlXPathCompExprPtr c = xmlXPathCtxtCompile(qctx, BAD_CAST step);
            special = c == NULL;
            xmlXPathFreeCompExpr(c);
            err_buf[0] = 0;
        }
        free(step);
        if (special) return path(e, n, pos, k, i);
    }
    if ((r = calls(e, n)) != NULL || err_buf[0]) return r;        /* f(..., a, ...) */
    if (why[0]) snprintf(err_buf, sizeof err_buf, "Unsupported query form (%s)", why);
    return fail("Unsupported query form", e);
}

/* ---- functions ---- */

#define QUALENIX_NS BAD_CAST "urn:qualenix"
#define XS_NS BAD_CAST "http://www.w3.org/2001/XMLSchema"

static xmlXPathObjectPtr pop_seq(xmlXPathParserContextPtr ctxt) { return as_seq(valuePop(ctxt)); }

static void f_string_join(xmlXPathParserContextPtr ctxt, int nargs)
{
    if (nargs != 1 && nargs != 2) { xmlXPathErr(ctxt, XPATH_INVALID_ARITY); return; }
    xmlChar *sep = nargs == 2 ? xmlXPathPopString(ctxt) : xmlStrdup(BAD_CAST "");
    xmlXPathObjectPtr s = pop_seq(ctxt);
    xmlBufferPtr buf = xmlBufferCreate();
    for (int i = 0; s && s->nodesetval && i < s->nodesetval->nodeNr; i++) {
        xmlChar *v = xmlXPathCastNodeToString(s->nodesetval->nodeTab[i]);
        if (i) xmlBufferCat(buf, sep);
        xmlBufferCat(buf, v);
        xmlFree(v);
    }
    valuePush(ctxt, xmlXPathNewString(xmlBufferContent(buf)));
    xmlBufferFree(buf);
    xmlXPathFreeObject(s);
    xmlFree(sep);
}

static void f_exists(xmlXPathParserContextPtr ctxt, int nargs)
{
    CHECK_ARITY(1);
    xmlXPathObjectPtr s = pop_seq(ctxt);
    valuePush(ctxt, xmlXPathNewBoolean(s && s->nodesetval && s->nodesetval->nodeNr > 0));
    xmlXPathFreeObject(s);
}

/* max(S): of strings (values such as string(@t)) the last in code point order, else of numbers. */
static void f_max(xmlXPathParserContextPtr ctxt, int nargs)
{
    CHECK_ARITY(1);
    xmlXPathObjectPtr s = pop_seq(ctxt), r = NULL;
    int strings = 1;
    for (int i = 0; s && s->nodesetval && i < s->nodesetval->nodeNr; i++) strings &= is_atom(s->nodesetval->nodeTab[i]);
    for (int i = 0; s && s->nodesetval && i < s->nodesetval->nodeNr; i++) {
        xmlNodePtr it = s->nodesetval->nodeTab[i];
        if (strings && (!r || xmlStrcmp(it->content, BAD_CAST r->stringval) > 0)) {
            xmlXPathFreeObject(r);
            r = xmlXPathNewString(it->content);
        } else if (!strings) {
            double d = xmlXPathCastNodeToNumber(it);
            if (!r || d != d || d > r->floatval) { xmlXPathFreeObject(r); r = xmlXPathNewFloat(d); }
            if (d != d) break;
        }
    }
    xmlXPathFreeObject(s);
    valuePush(ctxt, r ? r : xmlXPathNewNodeSet(NULL));
}

static void f_distinct_values(xmlXPathParserContextPtr ctxt, int nargs)
{
    CHECK_ARITY(1);
    xmlXPathObjectPtr s = pop_seq(ctxt), r = xmlXPathNewNodeSet(NULL);
    for (int i = 0; s && s->nodesetval && i < s->nodesetval->nodeNr; i++) {
        xmlChar *v = xmlXPathCastNodeToString(s->nodesetval->nodeTab[i]);
        int seen = 0;
        for (int j = 0; j < r->nodesetval->nodeNr && !seen; j++) seen = xmlStrEqual(r->nodesetval->nodeTab[j]->content, v);
        if (!seen) xmlXPathNodeSetAddUnique(r->nodesetval, atom(v));
        xmlFree(v);
    }
    xmlXPathFreeObject(s);
    valuePush(ctxt, r);
}

static void f_subsequence(xmlXPathParserContextPtr ctxt, int nargs)
{
    if (nargs != 2 && nargs != 3) { xmlXPathErr(ctxt, XPATH_INVALID_ARITY); return; }
    double len = nargs == 3 ? xmlXPathPopNumber(ctxt) : 1e300, from = xmlXPathPopNumber(ctxt);
    xmlXPathObjectPtr s = pop_seq(ctxt), r = xmlXPathNewNodeSet(NULL);
    from = floor(from + 0.5);
    len = floor(len + 0.5);
    for (int i = 0; s && s->nodesetval && i < s->nodesetval->nodeNr; i++)
        if (i + 1 >= from && i + 1 < from + len) xmlXPathNodeSetAddUnique(r->nodesetval, s->nodesetval->nodeTab[i]);
    xmlXPathFreeObject(s);
    valuePush(ctxt, r);
}

static void change_case(xmlXPathParserContextPtr ctxt, int nargs, int upper)
{
    CHECK_ARITY(1);
    xmlChar *s = xmlXPathPopString(ctxt), *out = malloc(xmlStrlen(s) * 2 + 8);
    int o = 0;
    for (const xmlChar *p = s; *p;) {
        int len = 4, c = xmlGetUTF8Char(p, &len);
        if (c < 0) break;
        p += len;
        c = upper ? (int)towupper_l(c, utf8_locale) : (int)towlower_l(c, utf8_locale);
        o += xmlCopyCharMultiByte(out + o, c);
    }
    out[o] = 0;
    valuePush(ctxt, xmlXPathNewString(out));
    free(out);
    xmlFree(s);
}
static void f_lower_case(xmlXPathParserContextPtr ctxt, int nargs) { change_case(ctxt, nargs, 0); }
static void f_upper_case(xmlXPathParserContextPtr ctxt, int nargs) { change_case(ctxt, nargs, 1); }

static void f_ends_with(xmlXPathParserContextPtr ctxt, int nargs)
{
    CHECK_ARITY(2);
    xmlChar *t = xmlXPathPopString(ctxt), *s = xmlXPathPopString(ctxt);
    int ls = xmlStrlen(s), lt = xmlStrlen(t);
    valuePush(ctxt, xmlXPathNewBoolean(lt <= ls && !memcmp(s + ls - lt, t, lt)));
    xmlFree(s);
    xmlFree(t);
}

static void f_xs_string(xmlXPathParserContextPtr ctxt, int nargs)
{
    CHECK_ARITY(1);
    int num;
    double d;
    xmlChar *s = single(valuePop(ctxt), &num, &d);
    if (!s) { fail("xs:string over more than one item", "xs:string"); xmlXPathErr(ctxt, XPATH_INVALID_TYPE); return; }
    valuePush(ctxt, xmlXPathNewString(s));
    xmlFree(s);
}

static void first_or_last(xmlXPathParserContextPtr ctxt, int nargs, int last)
{
    CHECK_ARITY(1);
    xmlXPathObjectPtr s = pop_seq(ctxt), r = xmlXPathNewNodeSet(NULL);
    int nr = s && s->nodesetval ? s->nodesetval->nodeNr : 0;
    if (nr) xmlXPathNodeSetAddUnique(r->nodesetval, s->nodesetval->nodeTab[last ? nr - 1 : 0]);
    xmlXPathFreeObject(s);
    valuePush(ctxt, r);
}
static void f_first(xmlXPathParserContextPtr ctxt, int nargs) { first_or_last(ctxt, nargs, 0); }
static void f_last(xmlXPathParserContextPtr ctxt, int nargs) { first_or_last(ctxt, nargs, 1); }

static void f_left(xmlXPathParserContextPtr ctxt, int nargs)
{
    CHECK_ARITY(2);
    double n = xmlXPathPopNumber(ctxt);
    xmlChar *s = xmlXPathPopString(ctxt);
    int len = xmlUTF8Strlen(s), cnt = n != n || n < 0 ? 0 : n > len ? len : (int)n;
    xmlChar *r = xmlUTF8Strsub(s, 0, cnt);
    valuePush(ctxt, xmlXPathNewString(r ? r : BAD_CAST ""));
    xmlFree(r);
    xmlFree(s);
}

static void f_num(xmlXPathParserContextPtr ctxt, int nargs)
{
    CHECK_ARITY(1);
    valuePush(ctxt, xmlXPathNewFloat(xmlXPathPopNumber(ctxt)));
}

static void f_select(xmlXPathParserContextPtr ctxt, int nargs)
{
    if (nargs != 3 && nargs != 4) { fail("qualenix:select takes 3 or 4 arguments", "qualenix:select"); xmlXPathErr(ctxt, XPATH_INVALID_ARITY); return; }
    xmlChar *sep = nargs == 4 ? xmlXPathPopString(ctxt) : xmlStrdup(BAD_CAST "");
    xmlXPathObjectPtr vals = pop_seq(ctxt);
    xmlChar *attr = xmlXPathPopString(ctxt);
    xmlXPathObjectPtr s = pop_seq(ctxt), r = xmlXPathNewNodeSet(NULL);
    if (xmlStrEqual(attr, BAD_CAST "*")) {
        fail("qualenix:select over every attribute is not supported", "qualenix:select");
        xmlXPathErr(ctxt, XPATH_EXPR_ERROR);
        xmlXPathFreeObject(r);
        r = NULL;
    }
    for (int i = 0; r && s && s->nodesetval && i < s->nodesetval->nodeNr; i++) {
        xmlNodePtr el = s->nodesetval->nodeTab[i];
        xmlChar *v = el->type == XML_ELEMENT_NODE ? xmlGetProp(el, attr) : NULL;
        int hit = 0;
        for (int j = 0; v && vals && vals->nodesetval && j < vals->nodesetval->nodeNr && !hit; j++) {
            xmlChar *list = xmlXPathCastNodeToString(vals->nodesetval->nodeTab[j]);
            int ls = xmlStrlen(sep), lv = xmlStrlen(v);
            for (const xmlChar *p = list; p && !hit;) {
                const xmlChar *q = ls ? xmlStrstr(p, sep) : NULL;
                int lp = q ? (int)(q - p) : xmlStrlen(p);
                hit = lp == lv && !memcmp(p, v, lv);
                p = q ? q + ls : NULL;
            }
            xmlFree(list);
        }
        if (hit) xmlXPathNodeSetAddUnique(r->nodesetval, el);
        xmlFree(v);
    }
    if (r) valuePush(ctxt, r);
    xmlXPathFreeObject(s);
    xmlXPathFreeObject(vals);
    xmlFree(attr);
    xmlFree(sep);
}

/* __compare(A, B, op): A op B (op < <= > >=) as XQuery's general comparison of untyped values:
 * as numbers (XPath 1.0) where a side is a number, else as strings in code point order, true when
 * an item of A and an item of B compare so. */
static void f_compare(xmlXPathParserContextPtr ctxt, int nargs)
{
    CHECK_ARITY(3);
    xmlChar *op = xmlXPathPopString(ctxt);
    xmlXPathObjectPtr b = valuePop(ctxt), a = valuePop(ctxt);
    int less = op[0] == '<', strict = op[1] != '=', hit = 0;
    if (a->type == XPATH_NUMBER || b->type == XPATH_NUMBER || a->type == XPATH_BOOLEAN || b->type == XPATH_BOOLEAN) {
        valuePush(ctxt, a);
        valuePush(ctxt, b);
        hit = xmlXPathCompareValues(ctxt, less, strict);
    } else {
        a = as_seq(a);
        b = as_seq(b);
        for (int i = 0; i < a->nodesetval->nodeNr && !hit; i++)
            for (int j = 0; j < b->nodesetval->nodeNr && !hit; j++) {
                xmlChar *x = xmlXPathCastNodeToString(a->nodesetval->nodeTab[i]), *y = xmlXPathCastNodeToString(b->nodesetval->nodeTab[j]);
                int c = xmlStrcmp(x, y);
                hit = less ? c < 0 || (!strict && !c) : c > 0 || (!strict && !c);
                xmlFree(x);
                xmlFree(y);
            }
        xmlXPathFreeObject(a);
        xmlXPathFreeObject(b);
    }
    xmlFree(op);
    valuePush(ctxt, xmlXPathNewBoolean(hit));
}

static xmlXPathContextPtr new_context(xmlDocPtr doc)
{
    static const struct { const char *ns, *name; xmlXPathFunction f; } fns[] = {
        { NULL, "string-join", f_string_join }, { NULL, "exists", f_exists }, { NULL, "max", f_max },
        { NULL, "distinct-values", f_distinct_values }, { NULL, "subsequence", f_subsequence },
        { NULL, "lower-case", f_lower_case }, { NULL, "upper-case", f_upper_case },
        { NULL, "ends-with", f_ends_with }, { "xs", "string", f_xs_string },
        { "qualenix", "first", f_first }, { "qualenix", "last", f_last }, { "qualenix", "left", f_left },
        { "qualenix", "num", f_num }, { "qualenix", "select", f_select }, { NULL, "__compare", f_compare } };
    xmlXPathContextPtr c = xmlXPathNewContext(doc);
    xmlXPathRegisterNs(c, BAD_CAST "qualenix", QUALENIX_NS);
    xmlXPathRegisterNs(c, BAD_CAST "xs", XS_NS);
    for (size_t i = 0; i < sizeof fns / sizeof fns[0]; i++)
        xmlXPathRegisterFuncNS(c, BAD_CAST fns[i].name, !fns[i].ns ? NULL : fns[i].ns[0] == 'x' ? XS_NS : QUALENIX_NS, fns[i].f);
    return c;
}

/* Evaluates a compiled query or a query text with n as the context node; NULL on error, with
 * err_buf saying why. The result's atomic values live until the next query. */
static xmlXPathObjectPtr evaluate(xmlNodePtr n, xmlXPathCompExprPtr comp, const char *text)
{
    if (atoms) xmlFreeDoc(atoms);
    atoms = xmlNewDoc(BAD_CAST "1.0");
    atoms->encoding = xmlStrdup(BAD_CAST "UTF-8");
    xmlDocSetRootElement(atoms, xmlNewDocNode(atoms, NULL, BAD_CAST "atoms", NULL));
    qctx = new_context(n->doc);
    nvars = 0;
    begin_errors();
    xmlXPathObjectPtr r;
    if (comp) { qctx->node = n; r = xmlXPathCompiledEval(comp, qctx); }
    else { char *e = comparisons(literal_prefixes(text)), *t = cut(e, 0, (int)strlen(e)); r = seq(t, n); free(t); free(e); }
    if (r && npend && (r->type != XPATH_NODESET || (r->nodesetval && r->nodesetval->nodeNr))) {
        xmlXPathFreeObject(r);
        r = fail("A query that updates the document gives no values", text);
    }
    end_errors();
    xmlXPathFreeContext(qctx);
    qctx = NULL;
    /* the updates go to the queried document (a compiled query is only tried on probe_doc) */
    upd *u = pend;
    int nu = npend;
    pend = NULL;
    npend = cappend = 0;
    apply_updates(doc_of(n), u, nu, r && n->doc != probe_doc);
    return r;
}

/* Evaluates a compiled query or a query text with n as the context node; NULL on error (error set). */
static xmlXPathObjectPtr eval(xd *d, xmlNodePtr n, xq *q, const uint16_t *text)
{
    if (!q && !text) { set_error(d, "No query"); return NULL; }
    char *s = text ? to_utf8(text) : NULL;
    xmlXPathObjectPtr r = evaluate(n, q ? q->comp : NULL, q ? q->text : s);
    free(s);
    if (!r) set_error(d, err_buf[0] ? err_buf : "The query cannot be evaluated");
    else set_error(d, NULL);
    return r;
}

static xmlNodeSetPtr nodes_of(xd *d, xmlXPathObjectPtr r)
{
    int values = r && r->type == XPATH_NODESET && r->nodesetval;
    for (int i = 0; values && i < r->nodesetval->nodeNr; i++) if (r->nodesetval->nodeTab[i]->doc == atoms) values = 2;
    if (r && (r->type != XPATH_NODESET || values == 2)) {
        set_error(d, "The query gives values or new nodes, not nodes of the document");
        return NULL;
    }
    return r ? r->nodesetval : NULL;
}

static int selectable(xmlNodePtr n) { return n->type != XML_NAMESPACE_DECL; }

static xn *first_node(xd *d, xmlXPathObjectPtr r, int elements_only)
{
    xmlNodeSetPtr s = nodes_of(d, r);
    xn *h = NULL;
    for (int i = 0; s && i < s->nodeNr && !h; i++)
        if (selectable(s->nodeTab[i]) && (!elements_only || s->nodeTab[i]->type == XML_ELEMENT_NODE))
            h = new_handle(d, s->nodeTab[i]);
    xmlXPathFreeObject(r);
    return h;
}

static nl *all_nodes(xd *d, xmlXPathObjectPtr r)
{
    xmlNodeSetPtr s = nodes_of(d, r);
    if (!s && (!r || r->type != XPATH_NODESET || r->nodesetval)) { xmlXPathFreeObject(r); return NULL; }
    nl *l = new_list(d, s ? s->nodeNr : 0);
    for (int i = 0; s && i < s->nodeNr; i++)
        if (selectable(s->nodeTab[i])) l->items[l->count++] = s->nodeTab[i];
    xmlXPathFreeObject(r);
    return l;
}

static xb *result_text(xmlXPathObjectPtr r)
{
    if (!r) return NULL;
    xb *b;
    if (r->type == XPATH_NODESET) {
        /* nodes are serialised, atomic values written with a space between neighbours */
        xmlBufferPtr buf = xmlBufferCreate();
        for (int i = 0, value = 0; r->nodesetval && i < r->nodesetval->nodeNr; i++) {
            xmlNodePtr n = r->nodesetval->nodeTab[i];
            if (is_atom(n)) {
                if (value) xmlBufferCCat(buf, " ");
                xmlBufferCat(buf, n->content);
            } else if (selectable(n)) dump(buf, n->doc, n, 0);
            value = is_atom(n);
        }
        b = new_buffer((const char *)xmlBufferContent(buf));
        xmlBufferFree(buf);
    } else {
        xmlChar *s = xmlXPathCastToString(r);
        b = new_buffer((const char *)s);
        xmlFree(s);
    }
    xmlXPathFreeObject(r);
    return b;
}

/* ---- loading ---- */

/* Documents of this library may hold several top-level elements: text that a strict parse
 * finds extra content in is read again inside a wrapper, whose children become top-level. */
static xmlDocPtr parse_forest(const char *text, int opts)
{
    if (!strncmp(text, "<?xml", 5) && strstr(text, "?>")) text = strstr(text, "?>") + 2;
    size_t len = strlen(text);
    char *w = malloc(len + 8);
    memcpy(w, "<X>", 3);
    memcpy(w + 3, text, len);
    memcpy(w + 3 + len, "</X>", 5);
    xmlDocPtr doc = xmlReadMemory(w, (int)len + 7, NULL, "UTF-8", opts);
    free(w);
    if (!doc) return NULL;
    xmlNodePtr x = xmlDocGetRootElement(doc);
    xmlUnlinkNode(x);
    int stray = 0;
    for (xmlNodePtr c = x->children, next; c; c = next) {
        next = c->next;
        if (is_text(c) && !xmlIsBlankNode(c)) stray = 1;
        else if (c->type != XML_TEXT_NODE) { xmlUnlinkNode(c); link_node((xmlNodePtr)doc, c, NULL); }
    }
    xmlFreeNode(x);
    if (stray) { xmlFreeDoc(doc); return NULL; }
    return doc;
}

static char *read_file(const char *path)
{
    FILE *f = fopen(path, "rb");
    if (!f) return NULL;
    fseek(f, 0, SEEK_END);
    long n = ftell(f);
    fseek(f, 0, SEEK_SET);
    char *s = malloc(n + 1);
    s[fread(s, 1, n, f)] = 0;
    fclose(f);
    return s;
}

static xmlDocPtr parse(xd *d, const uint16_t *src, int is_file)
{
    char *s = is_file ? to_path(src) : to_utf8(src);
    int opts = XML_PARSE_NODICT | XML_PARSE_NONET | XML_PARSE_NOBLANKS | XML_PARSE_NOERROR | XML_PARSE_NOWARNING;
    begin_errors();
    xmlDocPtr doc = !s ? NULL : is_file ? xmlReadFile(s, NULL, opts) : xmlReadMemory(s, (int)strlen(s), NULL, "UTF-8", opts);
    if (!doc && err_code == XML_ERR_DOCUMENT_END) {
        char *text = is_file ? read_file(s) : s;
        if (text) doc = parse_forest(text, opts);
        if (text != s) free(text);
    }
    end_errors();
    if (!doc) set_error(d, err_buf[0] ? err_buf : "The XML cannot be read");
    else if (!xmlDocGetRootElement(doc)) { set_error(d, "The XML has no root element"); xmlFreeDoc(doc); doc = NULL; }
    else set_error(d, NULL);
    free(s);
    return doc;
}

/* mode 0 load, 1 append (the loaded top-level nodes after the document's own), 2 join (the
 * loaded root's children into the root; on an empty document a load). */
static int load_into(xd *d, const uint16_t *src, int is_file, int mode, int event)
{
    xmlDocPtr tmp = parse(d, src, is_file);
    if (!tmp) { fire_doc(d, event + 1); return 0; }
    xmlNodePtr root = xmlDocGetRootElement(d->doc);
    if (mode == 2 && root) {
        for (xmlNodePtr c = xmlDocGetRootElement(tmp)->children; c; c = c->next)
            link_node(root, xmlDocCopyNode(c, d->doc, 1), NULL);
    } else {
        while (mode == 0 && d->doc->children) {
            xmlNodePtr c = d->doc->children;
            xmlUnlinkNode(c);
            garbage_add(d, c);
        }
        for (xmlNodePtr c = tmp->children; c; c = c->next)
            if (c->type != XML_DTD_NODE) link_node((xmlNodePtr)d->doc, xmlDocCopyNode(c, d->doc, 1), NULL);
    }
    xmlFreeDoc(tmp);
    fire_doc(d, event);
    return 1;
}

/* ---- structure summary: <S><E n= c=><A n=>first value</A>...</E></S> ---- */

static xmlNodePtr struct_child(xmlNodePtr parent, const char *kind, const xmlChar *name)
{
    for (xmlNodePtr c = parent->children; c; c = c->next) {
        if (c->type != XML_ELEMENT_NODE || strcmp((const char *)c->name, kind)) continue;
        xmlChar *n = xmlGetProp(c, BAD_CAST "n");
        int same = n && xmlStrEqual(n, name);
        xmlFree(n);
        if (same) return c;
    }
    xmlNodePtr c = xmlNewChild(parent, NULL, BAD_CAST kind, NULL);
    xmlSetProp(c, BAD_CAST "n", name);
    return c;
}

static void struct_of(xmlNodePtr out, xmlNodePtr in)
{
    for (xmlNodePtr c = in->children; c; c = c->next) {
        if (c->type != XML_ELEMENT_NODE) continue;
        xmlNodePtr e = struct_child(out, "E", c->name);
        int count = 0;
        for (xmlNodePtr s = in->children; s; s = s->next)
            if (s->type == XML_ELEMENT_NODE && xmlStrEqual(s->name, c->name)) count++;
        xmlChar *old = xmlGetProp(e, BAD_CAST "c");
        if (!old || atoi((const char *)old) < count) {
            char num[16];
            snprintf(num, sizeof num, "%d", count);
            xmlSetProp(e, BAD_CAST "c", BAD_CAST num);
        }
        xmlFree(old);
        for (xmlAttrPtr a = c->properties; a; a = a->next) {
            xmlNodePtr an = struct_child(e, "A", a->name);
            if (!an->children) {
                xmlChar *v = xmlNodeGetContent((xmlNodePtr)a);
                xmlNodeAddContent(an, v);
                xmlFree(v);
            }
        }
        struct_of(e, c);
    }
}

/* ================= exports: XMLDocument_ ================= */

EXPORT void *XMLDocument_create_2(int32_t allocator)
{
    (void)allocator; /* libxml2 has one allocator */
    LOCK;
    xd *d = calloc(1, sizeof *d);
    d->doc = xmlNewDoc(BAD_CAST "1.0");
    d->doc->encoding = xmlStrdup(BAD_CAST "UTF-8");   /* else attribute values are written as &#x..; */
    d->doc->_private = d;
    xn *h = new_handle(d, (xmlNodePtr)d->doc);
    UNLOCK;
    return h;
}

EXPORT void *XMLDocument_create(void) { return XMLDocument_create_2(1); }

EXPORT void *XMLDocument_root(xn *dh)
{
    if (!dh) return NULL;
    LOCK;
    xn *h = new_handle(dh->d, xmlDocGetRootElement(dh->d->doc));
    UNLOCK;
    return h;
}

static int32_t doc_load(xn *dh, const uint16_t *src, int is_file, int mode, int event)
{
    if (!dh || !src) return 0;
    LOCK;
    int r = load_into(dh->d, src, is_file, mode, event);
    UNLOCK;
    return r;
}

EXPORT int32_t XMLDocument_load(xn *d, const uint16_t *f) { return doc_load(d, f, 1, 0, DOC_LOAD); }
EXPORT int32_t XMLDocument_loadXML(xn *d, const uint16_t *s) { return doc_load(d, s, 0, 0, DOC_LOADXML); }
EXPORT int32_t XMLDocument_append(xn *d, const uint16_t *f) { return doc_load(d, f, 1, 1, DOC_APPEND); }
EXPORT int32_t XMLDocument_appendXML(xn *d, const uint16_t *s) { return doc_load(d, s, 0, 1, DOC_APPENDXML); }
EXPORT int32_t XMLDocument_join(xn *d, const uint16_t *f) { return doc_load(d, f, 1, 2, DOC_JOIN); }
EXPORT int32_t XMLDocument_joinXML(xn *d, const uint16_t *s) { return doc_load(d, s, 0, 2, DOC_JOINXML); }

EXPORT int32_t XMLDocument_save(xn *dh, const uint16_t *file)
{
    if (!dh || !file) return 0;
    LOCK;
    char *path = to_path(file);
    begin_errors();
    int r = xmlSaveFormatFileEnc(path, dh->d->doc, "UTF-8", 1) >= 0;
    end_errors();
    set_error(dh->d, r ? NULL : err_buf[0] ? err_buf : "The document cannot be saved");
    free(path);
    UNLOCK;
    return r;
}

EXPORT int32_t XMLDocument_save_binary(xn *dh, const uint16_t *file)
{
    /* The library's binary format is not known: the stand-in refuses rather than write another. */
    (void)file;
    if (!dh) return 0;
    LOCK;
    set_error(dh->d, "The binary format is not supported by this XML library");
    UNLOCK;
    return 0;
}

EXPORT int32_t XMLDocument_setOnAttributeChanged(xn *dh, attr_cb f) { if (!dh) return 0; LOCK; dh->d->on_attr = f; UNLOCK; return 1; }
EXPORT int32_t XMLDocument_setOnNodeChanged(xn *dh, node_cb f) { if (!dh) return 0; LOCK; dh->d->on_node = f; UNLOCK; return 1; }
EXPORT int32_t XMLDocument_setOnDocumentChanged(xn *dh, doc_cb f) { if (!dh) return 0; LOCK; dh->d->on_doc = f; UNLOCK; return 1; }
EXPORT int32_t XMLDocument_set_profile(xn *dh, void *p) { if (!dh) return 0; LOCK; dh->d->profile = p; UNLOCK; return 1; }

EXPORT const uint16_t *XMLDocument_get_doc_context(xn *dh) { return dh ? dh->d->context : NULL; }

EXPORT void XMLDocument_set_doc_context(xn *dh, const uint16_t *ctx)
{
    if (!dh) return;
    LOCK;
    char *s = to_utf8(ctx);
    keep(&dh->d->context, s);
    free(s);
    UNLOCK;
}

EXPORT void *XMLDocument_get_struct_xml(xn *dh)
{
    if (!dh) return NULL;
    LOCK;
    xmlDocPtr s = xmlNewDoc(BAD_CAST "1.0");
    xmlNodePtr root = xmlNewDocNode(s, NULL, BAD_CAST "S", NULL);
    xmlDocSetRootElement(s, root);
    struct_of(root, (xmlNodePtr)dh->d->doc);
    char *x = node_xml(root, 0);
    xb *b = new_buffer(x);
    free(x);
    xmlFreeDoc(s);
    UNLOCK;
    return b;
}

EXPORT void *XMLNode_create(xmlNodePtr raw)
{
    LOCK;
    xn *h = new_handle(doc_of(raw), raw);
    UNLOCK;
    return h;
}

EXPORT void *XMLAttribute_create(xmlNodePtr raw_attr, xmlNodePtr raw_node)
{
    (void)raw_node;
    return XMLNode_create(raw_attr);
}

/* ================= exports: XMLNode_ ================= */

EXPORT void XMLNode_add(void *d, xn *h) { (void)d; if (!h) return; LOCK; h->refs++; UNLOCK; }
EXPORT void XMLNode_release(void *d, xn *h) { (void)d; if (!h) return; LOCK; release_handle(h); UNLOCK; }

EXPORT void *XMLNode_xml(void *d, xn *h)
{
    (void)d;
    if (!h) return NULL;
    LOCK;
    char *s = node_xml(h->n, 0);
    xb *b = new_buffer(s);
    free(s);
    UNLOCK;
    return b;
}

EXPORT void *XMLNode_xml_indent(void *d, xn *h, int32_t indent)
{
    (void)d;
    if (!h) return NULL;
    LOCK;
    char *s = node_xml(h->n, indent);
    xb *b = new_buffer(s);
    free(s);
    UNLOCK;
    return b;
}

EXPORT int64_t XMLNode_xml_size(void *d, xn *h)
{
    (void)d;
    if (!h) return 0;
    LOCK;
    char *s = node_xml(h->n, 0);
    int64_t n = (int64_t)strlen(s);
    free(s);
    UNLOCK;
    return n;
}

EXPORT void *XMLNode_xquery(void *d, xn *h, const uint16_t *q)
{
    (void)d;
    if (!h) return NULL;
    LOCK;
    xb *b = result_text(eval(h->d, h->n, NULL, q));
    UNLOCK;
    return b;
}

EXPORT void *XMLNode_xquery_timeout(void *d, xn *h, const uint16_t *q, uint32_t timeout)
{
    (void)timeout; /* an XPath 1.0 evaluation is not interrupted */
    return XMLNode_xquery(d, h, q);
}

EXPORT void *XMLNode_xquery_compiled(void *d, xn *h, xq *q)
{
    (void)d;
    if (!h || !q || !q->valid) return NULL;
    LOCK;
    xb *b = result_text(eval(h->d, h->n, q, NULL));
    UNLOCK;
    return b;
}

EXPORT void *XMLNode_xquery_compiled_timeout(void *d, xn *h, xq *q, uint32_t timeout)
{
    (void)timeout;
    return XMLNode_xquery_compiled(d, h, q);
}

EXPORT int32_t XMLNode_type(void *d, xn *h) { (void)d; return h ? node_type(h->n) : 9; }

EXPORT void *XMLNode_parent(void *d, xn *h)
{
    (void)d;
    if (!h) return NULL;
    LOCK;
    xn *r = new_handle(h->d, h->n->parent);
    UNLOCK;
    return r;
}

EXPORT void *XMLNode_selectSingleNode(void *d, xn *h, const uint16_t *q)
{
    (void)d;
    if (!h) return NULL;
    LOCK;
    xn *r = first_node(h->d, eval(h->d, h->n, NULL, q), 0);
    UNLOCK;
    return r;
}

EXPORT void *XMLNode_selectSingleNode_compiled(void *d, xn *h, xq *q)
{
    (void)d;
    if (!h || !q || !q->valid) return NULL;
    LOCK;
    xn *r = first_node(h->d, eval(h->d, h->n, q, NULL), 0);
    UNLOCK;
    return r;
}

EXPORT void *XMLNode_select_element(void *d, xn *h, const uint16_t *q)
{
    (void)d;
    if (!h) return NULL;
    LOCK;
    xn *r = first_node(h->d, eval(h->d, h->n, NULL, q), 1);
    UNLOCK;
    return r;
}

EXPORT void *XMLNode_selectNodes(void *d, xn *h, const uint16_t *q)
{
    (void)d;
    if (!h) return NULL;
    LOCK;
    nl *r = all_nodes(h->d, eval(h->d, h->n, NULL, q));
    UNLOCK;
    return r;
}

EXPORT void *XMLNode_selectNodes_compiled(void *d, xn *h, xq *q)
{
    (void)d;
    if (!h || !q || !q->valid) return NULL;
    LOCK;
    nl *r = all_nodes(h->d, eval(h->d, h->n, q, NULL));
    UNLOCK;
    return r;
}

EXPORT int32_t XMLNode_remove_nodes(void *d, xn *h, const uint16_t *q)
{
    (void)d;
    if (!h) return 0;
    LOCK;
    nl *l = all_nodes(h->d, eval(h->d, h->n, NULL, q));
    int r = l != NULL;
    for (int i = 0; l && i < l->count; i++)
        if (l->items[i]->type != XML_DOCUMENT_NODE && l->items[i]->parent) detach(h->d, l->items[i]);
    if (l) { doc_unref(l->d); free(l->items); free(l); }
    UNLOCK;
    return r;
}

EXPORT void *XMLNode_childs(void *d, xn *h) { (void)d; if (!h) return NULL; LOCK; nl *l = list_children(h->d, h->n, 0); UNLOCK; return l; }
EXPORT void *XMLNode_childs_elements(void *d, xn *h) { (void)d; if (!h) return NULL; LOCK; nl *l = list_children(h->d, h->n, 1); UNLOCK; return l; }

EXPORT void *XMLNode_attributes(void *d, xn *h)
{
    (void)d;
    if (!h) return NULL;
    LOCK;
    int cnt = 0;
    xmlAttrPtr first = h->n->type == XML_ELEMENT_NODE ? h->n->properties : NULL;
    for (xmlAttrPtr a = first; a; a = a->next) cnt++;
    nl *l = new_list(h->d, cnt);
    for (xmlAttrPtr a = first; a; a = a->next) l->items[l->count++] = (xmlNodePtr)a;
    UNLOCK;
    return l;
}

EXPORT void *XMLNode_append_child(void *d, xn *h, xn *child)
{
    (void)d;
    if (!h || !child) return NULL;
    LOCK;
    xn *r = insert(h->d, h->n, child, NULL);
    UNLOCK;
    return r;
}

EXPORT void *XMLNode_append_list_2(void *d, xn *h, xn **children)
{
    (void)d;
    if (!h || !children) return NULL;
    LOCK;
    int cnt = 0;
    while (children[cnt]) cnt++;
    nl *l = new_list(h->d, cnt);
    for (int i = 0; i < cnt; i++) {
        xn *c = insert(h->d, h->n, children[i], NULL);
        if (c) { l->items[l->count++] = c->n; release_handle(c); }
    }
    UNLOCK;
    return l;
}

/* Each child (matched by name and @oid, else by name and @id) replaces this node's like child,
 * or is added when there is none. */
EXPORT void *XMLNode_update_child_objects_2(void *d, xn *h, xn **children)
{
    (void)d;
    if (!h || !children) return NULL;
    LOCK;
    for (int i = 0; children[i]; i++) {
        xmlNodePtr c = children[i]->n, old = NULL;
        if (c->type != XML_ELEMENT_NODE) continue;
        const char *key = xmlHasProp(c, BAD_CAST "oid") ? "oid" : xmlHasProp(c, BAD_CAST "id") ? "id" : NULL;
        xmlChar *v = key ? xmlGetProp(c, BAD_CAST key) : NULL;
        for (xmlNodePtr o = h->n->children; o && v && !old; o = o->next) {
            if (o == c || o->type != XML_ELEMENT_NODE || !xmlStrEqual(o->name, c->name)) continue;
            xmlChar *ov = xmlGetProp(o, BAD_CAST key);
            if (ov && xmlStrEqual(ov, v)) old = o;
            xmlFree(ov);
        }
        xmlFree(v);
        xn *r = insert(h->d, h->n, children[i], old);
        if (r && old) detach(h->d, old);
        release_handle(r);
    }
    fire_node(h->d, EV_UPDATE, h->n);
    UNLOCK;
    return NULL;
}

EXPORT uint64_t XMLNode_xml_hash(void *d, xn *h)
{
    (void)d;
    if (!h) return 0;
    LOCK;
    xmlNodePtr n = h->n;
    uint64_t x = 0xcbf29ce484222325ULL;
    int t = node_type(n);
    x = fnv(x, &t, sizeof t);
    x = fnv_s(x, n->type == XML_ELEMENT_NODE || n->type == XML_ATTRIBUTE_NODE || n->type == XML_PI_NODE ? n->name : NULL);
    if (n->type == XML_ELEMENT_NODE)
        for (xmlAttrPtr a = n->properties; a; a = a->next) {
            xmlChar *v = xmlNodeGetContent((xmlNodePtr)a);
            x = fnv_s(fnv_s(x, a->name), v);
            xmlFree(v);
        }
    else if (n->type != XML_DOCUMENT_NODE) {
        xmlChar *v = xmlNodeGetContent(n);
        x = fnv_s(x, v);
        xmlFree(v);
    }
    UNLOCK;
    return x ? x : 1;
}

EXPORT void XMLNode_xml_hash_128(void *d, xn *h, uint64_t *hi, uint64_t *lo)
{
    (void)d;
    if (!h || !hi || !lo) return;
    LOCK;
    char *s = node_xml(h->n, 0);
    size_t len = strlen(s);
    int t = node_type(h->n);
    *hi = fnv(fnv(0xcbf29ce484222325ULL, &t, sizeof t), s, len);
    *lo = fnv(fnv(0x84222325cbf29ce4ULL, s, len), &t, sizeof t);
    if (!*hi && !*lo) *lo = 1;
    free(s);
    UNLOCK;
}

EXPORT void *XMLNode_create_child(void *d, xn *h, int32_t type, const uint16_t *wname, const uint16_t *wvalue)
{
    (void)d;
    if (!h) return NULL;
    LOCK;
    xd *x = h->d;
    xmlNodePtr p = h->n, n = NULL;
    char *name = to_utf8(wname), *value = to_utf8(wvalue);
    int named = type == 1 || type == 7 || type == 8;
    xn *r = NULL;
    if (p->type != XML_ELEMENT_NODE && p->type != XML_DOCUMENT_NODE)
        set_error(x, "Only elements and documents hold children");
    else if (named && (!name || xmlValidateName(BAD_CAST name, 0) != 0))
        set_error(x, "Invalid node name");
    else if (type == 8) {
        if (p->type != XML_ELEMENT_NODE) set_error(x, "An attribute can only be added to an element");
        else r = new_handle(x, (xmlNodePtr)set_attribute(x, p, name, value));
    } else {
        switch (type) {
        case 1:
            n = xmlNewDocNode(x->doc, NULL, BAD_CAST name, NULL);
            if (value && *value) xmlAddChild(n, xmlNewDocText(x->doc, BAD_CAST value));
            break;
        case 2: n = xmlNewDocText(x->doc, BAD_CAST(value ? value : "")); break;
        case 3: n = xmlNewCDataBlock(x->doc, BAD_CAST(value ? value : ""), value ? (int)strlen(value) : 0); break;
        case 4: n = xmlNewDocComment(x->doc, BAD_CAST(value ? value : "")); break;
        case 7: n = xmlNewDocPI(x->doc, BAD_CAST name, BAD_CAST value); break;
        default: set_error(x, "This node type cannot be created");
        }
        if (n) {
            link_node(p, n, NULL);
            fire_node(x, EV_CREATE, n);
            r = new_handle(x, n);
        }
    }
    free(name);
    free(value);
    UNLOCK;
    return r;
}

EXPORT int32_t XMLNode_erase_2(void *d, xn *h)
{
    (void)d;
    if (!h) return 0;
    LOCK;
    int r = h->n->type != XML_DOCUMENT_NODE;
    if (!r) set_error(h->d, "The document cannot be erased");
    else if (h->n->parent) detach(h->d, h->n);
    UNLOCK;
    return r;
}

EXPORT const uint16_t *XMLNode_error(void *d, xn *h) { (void)d; return h ? h->d->error : NULL; }

EXPORT const uint16_t *XMLNode_name(void *d, xn *h)
{
    (void)d;
    if (!h) return NULL;
    LOCK;
    xmlNodePtr n = h->n;
    int named = n->type == XML_ELEMENT_NODE || n->type == XML_ATTRIBUTE_NODE || n->type == XML_PI_NODE;
    const uint16_t *r = keep(&h->name, named ? (const char *)n->name : NULL);
    UNLOCK;
    return r;
}

EXPORT int32_t XMLNode_set_name(void *d, xn *h, const uint16_t *wname)
{
    (void)d;
    if (!h) return 0;
    LOCK;
    xmlNodePtr n = h->n;
    char *name = to_utf8(wname);
    int r = (n->type == XML_ELEMENT_NODE || n->type == XML_ATTRIBUTE_NODE || n->type == XML_PI_NODE)
        && name && xmlValidateName(BAD_CAST name, 0) == 0;
    if (!r) set_error(h->d, "Invalid node name");
    else {
        xmlNodeSetName(n, BAD_CAST name);
        if (n->type == XML_ATTRIBUTE_NODE) fire_attr(h->d, EV_CHANGE_NAME, (xmlAttrPtr)n);
        else fire_node(h->d, EV_CHANGE_NAME, n);
    }
    free(name);
    UNLOCK;
    return r;
}

/* The text of an element is that of its own text (or CDATA) children. */
static char *own_text(xmlNodePtr n, int cdata_only)
{
    if (n->type != XML_ELEMENT_NODE) return n->type == XML_DOCUMENT_NODE ? NULL : (char *)xmlNodeGetContent(n);
    xmlBufferPtr buf = xmlBufferCreate();
    for (xmlNodePtr c = n->children; c; c = c->next)
        if (cdata_only ? c->type == XML_CDATA_SECTION_NODE : is_text(c)) xmlBufferCat(buf, c->content);
    char *s = strdup((const char *)xmlBufferContent(buf));
    xmlBufferFree(buf);
    return s;
}

/* Sets the text of n (of an element: its text or CDATA children give way to one new node). */
static int put_text(xd *d, xmlNodePtr n, const char *v, int cdata)
{
    int r = 1;
    if (n->type == XML_ELEMENT_NODE) {
        xmlNodePtr c = n->children, next;
        for (; c; c = next) {
            next = c->next;
            if (cdata ? c->type == XML_CDATA_SECTION_NODE : is_text(c)) { xmlUnlinkNode(c); garbage_add(d, c); }
        }
        xmlNodePtr t = cdata ? xmlNewCDataBlock(n->doc, BAD_CAST v, (int)strlen(v)) : xmlNewDocText(n->doc, BAD_CAST v);
        link_node(n, t, n->children);
        fire_node(d, EV_CHANGE_VALUE, n);
    } else if (n->type == XML_ATTRIBUTE_NODE) {
        xmlNodeSetContent(n, BAD_CAST v);
        fire_attr(d, EV_CHANGE_VALUE, (xmlAttrPtr)n);
    } else if (n->type != XML_DOCUMENT_NODE) {
        xmlNodeSetContent(n, BAD_CAST v);
        fire_node(d, EV_CHANGE_VALUE, n);
    } else {
        set_error(d, "The document has no value");
        r = 0;
    }
    return r;
}

static int set_text(xn *h, const uint16_t *wvalue, int cdata)
{
    char *value = to_utf8(wvalue);
    int r = put_text(h->d, h->n, value ? value : "", cdata);
    free(value);
    return r;
}

EXPORT const uint16_t *XMLNode_value(void *d, xn *h)
{
    (void)d;
    if (!h) return NULL;
    LOCK;
    char *s = own_text(h->n, 0);
    const uint16_t *r = keep(&h->value, s);
    free(s);
    UNLOCK;
    return r;
}

EXPORT const uint16_t *XMLNode_cdata(void *d, xn *h)
{
    (void)d;
    if (!h) return NULL;
    LOCK;
    char *s = own_text(h->n, 1);
    const uint16_t *r = keep(&h->cdata, s);
    free(s);
    UNLOCK;
    return r;
}

EXPORT int32_t XMLNode_set_value(void *d, xn *h, const uint16_t *v) { (void)d; if (!h) return 0; LOCK; int r = set_text(h, v, 0); UNLOCK; return r; }
EXPORT int32_t XMLNode_set_cdata(void *d, xn *h, const uint16_t *v) { (void)d; if (!h) return 0; LOCK; int r = set_text(h, v, 1); UNLOCK; return r; }

/* `parent` is this node; new goes after/before ref, a child of this node. */
static void *insert_at(xn *h, xn *newn, xn *ref, int after)
{
    if (!h || !newn || !ref) return NULL;
    LOCK;
    xn *r = NULL;
    if (ref->d != h->d || ref->n->parent != h->n) set_error(h->d, "The reference node is not a child of this node");
    else if (newn->n != ref->n) r = insert(h->d, h->n, newn, after ? ref->n->next : ref->n);
    else r = new_handle(h->d, newn->n);
    UNLOCK;
    return r;
}

EXPORT void *XMLNode_insert_after(void *d, xn *h, xn *newn, xn *ref) { (void)d; return insert_at(h, newn, ref, 1); }
EXPORT void *XMLNode_insert_before(void *d, xn *h, xn *newn, xn *ref) { (void)d; return insert_at(h, newn, ref, 0); }

/* This node goes after/before ref, in ref's parent. */
static void *insert_beside(xn *h, xn *ref, int after)
{
    if (!h || !ref) return NULL;
    LOCK;
    xn *r = NULL;
    xmlNodePtr parent = ref->n->parent;
    if (!parent || ref->n->type == XML_ATTRIBUTE_NODE) set_error(ref->d, "The reference node has no parent");
    else if (h->n == ref->n) r = new_handle(ref->d, h->n);
    else r = insert(ref->d, parent, h, after ? ref->n->next : ref->n);
    UNLOCK;
    return r;
}

EXPORT void *XMLNode_insert_after_2(void *d, xn *h, xn *ref) { (void)d; return insert_beside(h, ref, 1); }
EXPORT void *XMLNode_insert_before_2(void *d, xn *h, xn *ref) { (void)d; return insert_beside(h, ref, 0); }

EXPORT void *XMLNode_replace_child(void *d, xn *h, xn *newn, xn *old)
{
    (void)d;
    if (!h || !newn || !old) return NULL;
    LOCK;
    xn *r = NULL;
    if (old->d != h->d || old->n->parent != h->n || old->n->type == XML_ATTRIBUTE_NODE)
        set_error(h->d, "The node to replace is not a child of this node");
    else if (newn->n == old->n) r = new_handle(h->d, old->n);
    else if ((r = insert(h->d, h->n, newn, old->n)) != NULL) detach(h->d, old->n);
    UNLOCK;
    return r;
}

static xmlNodePtr sibling(xmlNodePtr n, int next)
{
    if (n->type == XML_ATTRIBUTE_NODE) return NULL;
    for (xmlNodePtr s = next ? n->next : n->prev; s; s = next ? s->next : s->prev)
        if (s->type == n->type) return s;
    return NULL;
}

EXPORT void *XMLNode_next_sibling(void *d, xn *h) { (void)d; if (!h) return NULL; LOCK; xn *r = new_handle(h->d, sibling(h->n, 1)); UNLOCK; return r; }
EXPORT void *XMLNode_previous_sibling(void *d, xn *h) { (void)d; if (!h) return NULL; LOCK; xn *r = new_handle(h->d, sibling(h->n, 0)); UNLOCK; return r; }

EXPORT uint64_t XMLNode_getID_2(xn *h) { return h ? (uint64_t)(uintptr_t)h->n : 0; }

EXPORT void *XMLNode_clone_node(void *d, xn *h)
{
    (void)d;
    if (!h || h->n->type == XML_DOCUMENT_NODE) return NULL;
    LOCK;
    xmlNodePtr c = xmlDocCopyNode(h->n, h->d->doc, 1);
    xn *r = NULL;
    if (c) {
        clear_marks(c);
        garbage_add(h->d, c);
        r = new_handle(h->d, c);
    }
    UNLOCK;
    return r;
}

/* Position among the preceding siblings of the same kind and name (0 for the first). */
EXPORT int64_t XMLNode_index(void *d, xn *h)
{
    (void)d;
    if (!h) return -1;
    LOCK;
    int64_t i = 0;
    xmlNodePtr n = h->n;
    if (n->type == XML_ATTRIBUTE_NODE) {
        for (xmlAttrPtr a = ((xmlAttrPtr)n)->prev; a; a = a->prev) i++;
    } else {
        for (xmlNodePtr s = n->prev; s; s = s->prev)
            if (s->type == n->type && (n->type != XML_ELEMENT_NODE || xmlStrEqual(s->name, n->name))) i++;
    }
    UNLOCK;
    return i;
}

/* ---- element attributes ---- */

EXPORT int32_t XMLNode_remove_attribute_2(void *d, xn *h, const uint16_t *wname)
{
    (void)d;
    if (!h || !wname) return 0;
    LOCK;
    char *name = to_utf8(wname);
    xmlAttrPtr a = h->n->type == XML_ELEMENT_NODE ? xmlHasProp(h->n, BAD_CAST name) : NULL;
    if (a && a->type == XML_ATTRIBUTE_NODE) detach(h->d, (xmlNodePtr)a);
    free(name);
    UNLOCK;
    return a != NULL;
}

EXPORT int32_t XMLNode_set_attribute(void *d, xn *h, const uint16_t *wname, const uint16_t *wvalue)
{
    (void)d;
    if (!h || !wname) return 0;
    LOCK;
    char *name = to_utf8(wname), *value = to_utf8(wvalue);
    int r = 0;
    if (h->n->type != XML_ELEMENT_NODE) set_error(h->d, "Only an element has attributes");
    else if (xmlValidateName(BAD_CAST name, 0) != 0) set_error(h->d, "Invalid attribute name");
    else r = set_attribute(h->d, h->n, name, value) != NULL;
    free(name);
    free(value);
    UNLOCK;
    return r;
}

EXPORT const uint16_t *XMLNode_get_attribute(void *d, xn *h, const uint16_t *wname)
{
    (void)d;
    if (!h || !wname) return NULL;
    LOCK;
    char *name = to_utf8(wname);
    xmlChar *v = h->n->type == XML_ELEMENT_NODE && xmlHasProp(h->n, BAD_CAST name) ? xmlGetProp(h->n, BAD_CAST name) : NULL;
    const uint16_t *r = keep(&h->attr, (const char *)v);
    xmlFree(v);
    free(name);
    UNLOCK;
    return r;
}

EXPORT void *XMLNode_first_child(void *d, xn *h)
{
    (void)d;
    if (!h) return NULL;
    LOCK;
    xmlNodePtr c = h->n->type == XML_ATTRIBUTE_NODE ? NULL : h->n->children;
    while (c && c->type != XML_ELEMENT_NODE) c = c->next;
    xn *r = new_handle(h->d, c);
    UNLOCK;
    return r;
}

EXPORT int32_t XMLNode_is_has_childs(void *d, xn *h)
{
    (void)d;
    if (!h || h->n->type == XML_ATTRIBUTE_NODE) return 0;
    LOCK;
    int r = 0;
    for (xmlNodePtr c = h->n->children; c && !r; c = c->next) r = c->type == XML_ELEMENT_NODE;
    UNLOCK;
    return r;
}

/* ================= exports: XMLBuffer_, XMLNodesList_ ================= */

EXPORT void XMLBuffer_release(xb *b) { if (b) { free(b->s); free(b); } }
EXPORT const uint16_t *XMLBuffer_c_str(xb *b) { return b ? b->s : NULL; }
EXPORT int32_t XMLBuffer_get_bytes_allocated(xb *b) { return b ? b->bytes : 0; }

EXPORT void XMLNodesList_release(nl *l)
{
    if (!l) return;
    LOCK;
    doc_unref(l->d);
    free(l->items);
    free(l);
    UNLOCK;
}

EXPORT int32_t XMLNodesList_count(nl *l) { return l ? l->count : 0; }

EXPORT void *XMLNodesList_item(nl *l, int32_t i)
{
    if (!l || i < 0 || i >= l->count) return NULL;
    LOCK;
    xn *h = new_handle(l->d, l->items[i]);
    UNLOCK;
    return h;
}

/* ================= exports: XQuery_ ================= */

/* Compiles the query (as XPath 1.0 when libxml2 reads it, else keeps its text for the forms
 * above) and tries it once on an empty document, so a form, function, prefix or variable that
 * is not known is an error here, not a wrong result later. */
EXPORT void *XQuery_create(const uint16_t *text, int32_t flags)
{
    (void)flags;
    LOCK;
    xq *q = calloc(1, sizeof *q);
    char *s = to_utf8(text);
    q->text = s ? comparisons(literal_prefixes(s)) : NULL;
    free(s);
    xmlXPathContextPtr ctx = new_context(probe_doc);
    begin_errors();
    q->comp = q->text ? xmlXPathCtxtCompile(ctx, BAD_CAST q->text) : NULL;
    end_errors();
    xmlXPathFreeContext(ctx);
    xmlXPathObjectPtr r = q->text ? evaluate(xmlDocGetRootElement(probe_doc), q->comp, q->text) : NULL;
    q->valid = r != NULL;
    if (!q->valid) keep(&q->error, err_buf[0] ? err_buf : "The query cannot be evaluated");
    xmlXPathFreeObject(r);
    UNLOCK;
    return q;
}

EXPORT void XQuery_release(xq *q)
{
    if (!q) return;
    LOCK;
    if (q->comp) xmlXPathFreeCompExpr(q->comp);
    free(q->text);
    free(q->error);
    free(q);
    UNLOCK;
}

EXPORT const uint16_t *XQuery_error(xq *q) { return q ? q->error : NULL; }
EXPORT int32_t XQuery_is_validate(xq *q) { return q && q->valid ? 1 : 0; }
EXPORT int32_t XQuery_is_use_xquery_update(xq *q) { return q && q->text && updates(q->text) ? 1 : 0; }
