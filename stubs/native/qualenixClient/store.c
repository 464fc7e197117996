/*
 * Stand-in for the application server's client library (qualenixClient.dll); there is no real
 * server behind it. This file holds the in-memory store: one libxml2 tree seeded at start from
 * qualenixClient.xml (found beside the library), guarded by one recursive mutex; the handles,
 * string buffers and lists handed to the client with their entry points (QUALENIXStringBuffer_,
 * QUALENIXVariantsList_); the update callbacks.
 */
#define _GNU_SOURCE
#include "qc.h"
#include <dlfcn.h>
#include <fnmatch.h>
#include <ftw.h>
#include <pthread.h>
#include <stdarg.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <time.h>
#include <unistd.h>
#include <libxml/parser.h>
#include <libxml/xpathInternals.h>

xmlDocPtr g_store;
int g_logged_in;
xmlNodePtr g_user;
static pthread_mutex_t g_mutex;
static pthread_once_t g_once = PTHREAD_ONCE_INIT;
static item *g_items;
static unsigned long long g_oid = 100000;

static void make_mutex(void)
{
	pthread_mutexattr_t a;
	pthread_mutexattr_init(&a);
	pthread_mutexattr_settype(&a, PTHREAD_MUTEX_RECURSIVE);
	pthread_mutex_init(&g_mutex, &a);
}

/* Events wait until the outermost call of this thread has let the lock go: a callback may call
 * back in, and an exception out of it then leaves no lock held. */
typedef struct event { update_cb cb; server_event_cb scb; int type; uint16_t *a, *b; struct event *next; } event;
static __thread int t_depth;
static __thread event *t_events, *t_last;

void qc_lock(void) { pthread_once(&g_once, make_mutex); pthread_mutex_lock(&g_mutex); t_depth++; }

void qc_unlock(void)
{
	pthread_mutex_unlock(&g_mutex);
	if (--t_depth > 0) return;
	while (t_events) {
		event e = *t_events;
		free(t_events);
		t_events = e.next;
		if (!t_events) t_last = NULL;
		if (e.cb) e.cb(e.type, e.a); else e.scb(e.a, e.b);
		free(e.a);
		free(e.b);
	}
}

void queue_event(update_cb cb, server_event_cb scb, int type, uint16_t *a, uint16_t *b)
{
	event *e = calloc(1, sizeof *e);
	e->cb = cb; e->scb = scb; e->type = type; e->a = a; e->b = b;
	if (t_last) t_last->next = e; else t_events = e;
	t_last = e;
}

/* ---------- strings ---------- */

char *xstrdup(const char *s) { return s ? strdup(s) : NULL; }

char *xprintf(const char *fmt, ...)
{
	va_list ap;
	char *s = NULL;
	va_start(ap, fmt);
	if (vasprintf(&s, fmt, ap) < 0) s = NULL;
	va_end(ap);
	return s;
}

char *u8(const uint16_t *ws)
{
	size_t n = 0, i, o = 0;
	char *s;
	if (!ws) return NULL;
	while (ws[n]) n++;
	s = malloc(n * 3 + 1);
	for (i = 0; i < n; i++) {
		uint32_t c = ws[i];
		if (c >= 0xD800 && c < 0xDC00 && i + 1 < n && ws[i + 1] >= 0xDC00 && ws[i + 1] < 0xE000) {
			c = 0x10000 + ((c - 0xD800) << 10) + (ws[i + 1] - 0xDC00);
			i++;
		}
		if (c < 0x80) s[o++] = (char)c;
		else if (c < 0x800) { s[o++] = 0xC0 | (c >> 6); s[o++] = 0x80 | (c & 0x3F); }
		else if (c < 0x10000) { s[o++] = 0xE0 | (c >> 12); s[o++] = 0x80 | ((c >> 6) & 0x3F); s[o++] = 0x80 | (c & 0x3F); }
		else { s[o++] = 0xF0 | (c >> 18); s[o++] = 0x80 | ((c >> 12) & 0x3F); s[o++] = 0x80 | ((c >> 6) & 0x3F); s[o++] = 0x80 | (c & 0x3F); }
	}
	s[o] = 0;
	return s;
}

uint16_t *u16(const char *s)
{
	const unsigned char *p = (const unsigned char *)(s ? s : "");
	size_t n = strlen((const char *)p), o = 0;
	uint16_t *w = malloc((n + 1) * 2 * sizeof(uint16_t));
	while (*p) {
		uint32_t c = *p++;
		if (c >= 0xF0 && p[0] && p[1] && p[2]) { c = ((c & 7) << 18) | ((p[0] & 0x3F) << 12) | ((p[1] & 0x3F) << 6) | (p[2] & 0x3F); p += 3; }
		else if (c >= 0xE0 && p[0] && p[1]) { c = ((c & 0xF) << 12) | ((p[0] & 0x3F) << 6) | (p[1] & 0x3F); p += 2; }
		else if (c >= 0xC0 && p[0]) { c = ((c & 0x1F) << 6) | (p[0] & 0x3F); p += 1; }
		if (c >= 0x10000) { c -= 0x10000; w[o++] = 0xD800 + (c >> 10); w[o++] = 0xDC00 + (c & 0x3FF); }
		else w[o++] = (uint16_t)c;
	}
	w[o] = 0;
	return w;
}

/* A string buffer is a malloc'd pointer to its malloc'd UTF-8 text. */
void *sb_own(char *s)
{
	char **b;
	if (!s) return NULL;
	b = malloc(sizeof(char *));
	*b = s;
	return b;
}

void *sb(const char *s) { return s ? sb_own(strdup(s)) : NULL; }

EXPORT void QUALENIXStringBuffer_delete(void *b)
{
	if (!b) return;
	free(*(char **)b);
	free(b);
}

EXPORT const char *QUALENIXStringBuffer_get_string(void *b) { return b ? *(char **)b : NULL; }

/* Masks are ';'-separated shell patterns; empty or "*" match everything. */
int mask_match(const char *mask, const char *name)
{
	char *m, *tok, *save = NULL;
	int ok = 0;
	if (!mask || !*mask || !strcmp(mask, "*")) return 1;
	m = strdup(mask);
	for (tok = strtok_r(m, ";", &save); tok && !ok; tok = strtok_r(NULL, ";", &save))
		ok = fnmatch(tok, name ? name : "", FNM_CASEFOLD) == 0;
	free(m);
	return ok;
}

char *now_stamp(int part)
{
	char b[32];
	time_t t = time(NULL);
	struct tm tm;
	localtime_r(&t, &tm);
	strftime(b, sizeof b, part == 1 ? "%Y-%m-%d" : part == 2 ? "%H:%M:%S" : "%Y-%m-%dT%H:%M:%S", &tm);
	return strdup(b);
}

/* ---------- store ---------- */

static int remove_entry(const char *path, const struct stat *st, int flag, struct FTW *ftw)
{
	(void)st; (void)flag; (void)ftw;
	return remove(path);
}

static char g_cache[512];

/* The local copies of loaded files go when the process ends. */
static void remove_cache(void) { nftw(g_cache, remove_entry, 16, FTW_DEPTH | FTW_PHYS); }

const char *qc_cache_dir(void)
{
	if (!g_cache[0]) {
		const char *t = getenv("TMPDIR");
		snprintf(g_cache, sizeof g_cache, "%s/qualenixClient-%d", t && *t ? t : "/tmp", (int)getpid());
		mkdir(g_cache, 0700);
		atexit(remove_cache);
	}
	return g_cache;
}

static void scan_ids(xmlNodePtr n)
{
	for (; n; n = n->next) {
		if (n->type != XML_ELEMENT_NODE) continue;
		const char *i = attr(n, "i");
		if (strlen(i) == 15) {
			unsigned long long v = strtoull(i, NULL, 10);
			if (v >= g_oid) g_oid = v + 1;
		}
		scan_ids(n->children);
	}
}

/* Loads the seed data file that lies beside the library, once per process. */
void qc_init_store(void)
{
	Dl_info info;
	char path[1024] = "qualenixClient.xml";
	if (g_store) return;
	xmlInitParser();
	if (dladdr((void *)qc_init_store, &info) && info.dli_fname) {
		const char *slash = strrchr(info.dli_fname, '/');
		if (slash) snprintf(path, sizeof path, "%.*s/qualenixClient.xml", (int)(slash - info.dli_fname), info.dli_fname);
	}
	g_store = xmlReadFile(path, NULL, XML_PARSE_NOBLANKS);
	if (!g_store) {
		fprintf(stderr, "qualenixClient stand-in: cannot read %s\n", path);
		g_store = xmlNewDoc(BAD_CAST "1.0");
		xmlDocSetRootElement(g_store, xmlNewNode(NULL, BAD_CAST "SERVER"));
	}
	scan_ids(xmlDocGetRootElement(g_store));
}

const char *attr(xmlNodePtr n, const char *name)
{
	xmlAttrPtr a;
	if (!n) return "";
	for (a = n->properties; a; a = a->next)
		if (!strcmp((const char *)a->name, name) && a->children && a->children->content)
			return (const char *)a->children->content;
	return "";
}

void set_attr(xmlNodePtr n, const char *name, const char *v)
{
	if (!n) return;
	if (v) xmlSetProp(n, BAD_CAST name, BAD_CAST v);
	else xmlUnsetProp(n, BAD_CAST name);
}

int is_el(xmlNodePtr n, const char *name)
{
	return n && n->type == XML_ELEMENT_NODE && !strcmp((const char *)n->name, name);
}

xmlNodePtr child_el(xmlNodePtr n, const char *name)
{
	for (n = n ? n->children : NULL; n; n = n->next)
		if (is_el(n, name)) return n;
	return NULL;
}

xmlNodePtr child_by(xmlNodePtr n, const char *name, const char *a, const char *v)
{
	for (n = n ? n->children : NULL; n; n = n->next)
		if (is_el(n, name) && !strcmp(attr(n, a), v)) return n;
	return NULL;
}

/* Depth-first search below n for a NAME element with @a = v; objects' and classes' content is skipped. */
xmlNodePtr find_desc(xmlNodePtr n, const char *name, const char *a, const char *v)
{
	xmlNodePtr c, r;
	for (c = n ? n->children : NULL; c; c = c->next) {
		if (c->type != XML_ELEMENT_NODE || is_el(c, "OBJECT") || is_el(c, "CLASS") || is_el(c, "TRASH")) continue;
		if (is_el(c, name) && (!a || !strcmp(attr(c, a), v))) return c;
		if ((r = find_desc(c, name, a, v))) return r;
	}
	return NULL;
}

xmlNodePtr up_to(xmlNodePtr n, const char *name)
{
	for (; n && n->type == XML_ELEMENT_NODE; n = n->parent)
		if (is_el(n, name)) return n;
	return NULL;
}

xmlNodePtr host_of(xmlNodePtr n) { return up_to(n, "H"); }

xmlNodePtr local_host(void)
{
	xmlNodePtr h;
	for (h = xmlDocGetRootElement(g_store)->children; h; h = h->next)
		if (is_el(h, "H") && !strcmp(attr(h, "local"), "1")) return h;
	return child_el(xmlDocGetRootElement(g_store), "H");
}

xmlNodePtr server_el(const char *name)
{
	xmlNodePtr root = xmlDocGetRootElement(g_store), n = child_el(root, name);
	return n ? n : xmlNewChild(root, NULL, BAD_CAST name, NULL);
}

int alive(xmlNodePtr n)
{
	if (!n) return 0;
	for (; n && n->type == XML_ELEMENT_NODE; n = n->parent)
		if (is_el(n, "TRASH")) return 0;
	return n && n->type == XML_DOCUMENT_NODE;
}

/* Removed items go to SERVER/TRASH, so handles that still name them stay valid (and report it). */
void trash(xmlNodePtr n)
{
	xmlUnlinkNode(n);
	xmlAddChild(server_el("TRASH"), n);
}

int type_of(xmlNodePtr n)
{
	if (!n) return T_UNKNOWN;
	if (is_el(n, "SERVER")) return T_SERVER;
	if (is_el(n, "H")) return T_HOST;
	if (is_el(n, "D")) return T_DOMAIN;
	if (is_el(n, "C")) return T_CLASS;
	if (is_el(n, "DIR")) return T_FOLDER;
	if (is_el(n, "O")) return T_OBJECT;
	if (is_el(n, "R")) return T_ROLE;
	if (is_el(n, "U")) return T_USER;
	return T_UNKNOWN;
}

char *new_oid(void) { return xprintf("%015llu", g_oid++); }

/* H:<host>/D:<domain>/C:<class>/O:<oid>; the local host itself is its bare id. */
char *full_id(xmlNodePtr n)
{
	xmlNodePtr h = host_of(n), d, c;
	char *s, *r;
	if (!n) return strdup("");
	if (is_el(n, "SERVER")) return strdup("qualenix:/");
	if (is_el(n, "H")) return !strcmp(attr(n, "local"), "1") ? strdup(attr(n, "i")) : xprintf("H:%s", attr(n, "i"));
	if (is_el(n, "U")) return xprintf("U:%s", attr(n, "i"));
	if (is_el(n, "R")) return xprintf("R:%s", attr(n, "i"));
	if (is_el(n, "DIR")) {
		xmlNodePtr o = item_owner(n);
		s = o ? full_id(o) : strdup("");
		r = xprintf("%s/F:%s", s, attr(n, "n"));
		free(s);
		return r;
	}
	if (is_el(n, "D")) return xprintf("H:%s/D:%s", attr(h, "i"), attr(n, "i"));
	d = up_to(n, "D");
	if (is_el(n, "C")) return xprintf("H:%s/D:%s/C:%s", attr(h, "i"), attr(d, "i"), attr(n, "i"));
	c = up_to(n, "C");
	if (is_el(n, "O")) return xprintf("H:%s/D:%s/C:%s/O:%s", attr(h, "i"), attr(d, "i"), attr(c, "i"), attr(n, "i"));
	return strdup("");
}

/* The item a folder belongs to (host, class or object), or the parent folder. */
xmlNodePtr item_owner(xmlNodePtr n)
{
	if (!n || !n->parent || n->parent->type != XML_ELEMENT_NODE) return NULL;
	if (is_el(n, "O")) return n->parent;
	if (is_el(n, "C")) return n->parent; /* a root class belongs to its domain */
	if (is_el(n, "D")) return strcmp(attr(n, "t"), "PART") ? n->parent : host_of(n); /* parts belong to their host */
	if (is_el(n, "DIR")) return n->parent;
	return NULL;
}

char *node_xml(xmlNodePtr n)
{
	xmlBufferPtr b = xmlBufferCreate();
	char *s;
	if (n && !n->doc) xmlSetTreeDoc(n, g_store);
	xmlNodeDump(b, n ? n->doc : g_store, n, 0, 0);
	s = strdup((const char *)xmlBufferContent(b));
	xmlBufferFree(b);
	return s;
}

static void collect_err(void *ctx, const char *msg, ...)
{
	char **err = ctx, *m = NULL;
	va_list ap;
	va_start(ap, msg);
	if (vasprintf(&m, msg, ap) < 0) m = NULL;
	va_end(ap);
	if (m && !*err) *err = m; else free(m);
}

xmlNodePtr parse_el(const char *xml, char **err)
{
	xmlDocPtr d;
	xmlNodePtr r;
	*err = NULL;
	if (!xml || !*xml) { *err = strdup("пустой XML"); return NULL; }
	xmlSetGenericErrorFunc(err, collect_err);
	d = xmlReadMemory(xml, (int)strlen(xml), NULL, "UTF-8", XML_PARSE_NOBLANKS | XML_PARSE_NONET);
	xmlSetGenericErrorFunc(NULL, NULL);
	if (!d || !xmlDocGetRootElement(d)) {
		if (d) xmlFreeDoc(d);
		if (!*err) *err = strdup("ошибка разбора XML");
		return NULL;
	}
	free(*err);
	*err = NULL;
	r = xmlDocCopyNode(xmlDocGetRootElement(d), g_store, 1);
	xmlFreeDoc(d);
	return r;
}

xmlXPathObjectPtr eval_xpath(xmlDocPtr doc, xmlNodePtr ctx, const char *expr, char **err)
{
	xmlXPathContextPtr c = xmlXPathNewContext(doc);
	xmlXPathObjectPtr r;
	*err = NULL;
	c->node = ctx ? ctx : xmlDocGetRootElement(doc);
	xmlSetGenericErrorFunc(err, collect_err);
	xmlSetStructuredErrorFunc(NULL, NULL);
	r = xmlXPathEvalExpression(BAD_CAST (expr ? expr : ""), c);
	xmlSetGenericErrorFunc(NULL, NULL);
	xmlXPathFreeContext(c);
	if (!r) {
		char *m = xprintf("выражение не поддерживается: %s", expr ? expr : "");
		free(*err);
		*err = m;
	}
	else { free(*err); *err = NULL; }
	return r;
}

/* Node sets give their serialised nodes; other results their string value. */
char *xpath_result_string(xmlXPathObjectPtr r)
{
	if (r->type == XPATH_NODESET) {
		xmlBufferPtr b = xmlBufferCreate();
		char *s;
		int i;
		for (i = 0; r->nodesetval && i < r->nodesetval->nodeNr; i++) {
			xmlNodePtr n = r->nodesetval->nodeTab[i];
			if (n->type == XML_ATTRIBUTE_NODE || n->type == XML_TEXT_NODE) {
				xmlChar *v = xmlNodeGetContent(n);
				if (i) xmlBufferCCat(b, " ");
				xmlBufferCat(b, v);
				xmlFree(v);
			}
			else xmlNodeDump(b, n->doc, n, 0, 0);
		}
		s = strdup((const char *)xmlBufferContent(b));
		xmlBufferFree(b);
		return s;
	}
	{
		xmlChar *v = xmlXPathCastToString(r);
		char *s = strdup((const char *)v);
		xmlFree(v);
		return s;
	}
}

/* ---------- handles ---------- */

item *hnew(int type, xmlNodePtr node)
{
	item *h = calloc(1, sizeof(item));
	h->type = type;
	h->refs = 1;
	h->node = node;
	h->next = g_items;
	if (g_items) g_items->prev = h;
	g_items = h;
	return h;
}

item *qc_first(void) { return g_items; }

void qc_unlink(item *h)
{
	if (h->prev) h->prev->next = h->next; else g_items = h->next;
	if (h->next) h->next->prev = h->prev;
}

item *hwrap(xmlNodePtr node)
{
	int t = type_of(node);
	if (!node || t == T_UNKNOWN || t == T_SERVER) return NULL;
	return hnew(t, node);
}

item *hcheck(void *p)
{
	item *h;
	for (h = g_items; h; h = h->next)
		if (h == p) return h;
	return NULL;
}

void set_err(item *h, const char *fmt, ...)
{
	va_list ap;
	char *m = NULL;
	if (!h) return;
	va_start(ap, fmt);
	if (vasprintf(&m, fmt, ap) < 0) m = NULL;
	va_end(ap);
	free(h->error);
	h->error = u16(m ? m : "");
	free(m);
}

void clear_err(item *h)
{
	if (!h) return;
	free(h->error);
	h->error = NULL;
}

/* Calls the update callback of the item's oldest handle that has one: the client keeps one item
 * per FullId, and that item holds the first handle it got; later handles of the same item are
 * short-lived wrappers (a finalizable wrapper's callback must not be called). */
void fire_update(xmlNodePtr node, int type, const char *params)
{
	item *h;
	update_cb cb = NULL;
	uint16_t *w;
	for (h = g_items; h; h = h->next)
		if (h->node == node && h->on_update && h->type != T_INDEX && h->type != T_PACK && h->type != T_ASYNC)
			cb = h->on_update;
	if (!cb) return;
	w = u16(params ? params : "");
	queue_event(cb, NULL, type, w, NULL);
}

/* ---------- lists ---------- */

vlist *vl_new(void) { return calloc(1, sizeof(vlist)); }

static void vl_grow(vlist *l)
{
	if (l->n < l->cap) return;
	l->cap = l->cap ? l->cap * 2 : 8;
	l->types = realloc(l->types, l->cap * sizeof(int));
	l->nodes = realloc(l->nodes, l->cap * sizeof(xmlNodePtr));
	l->strs = realloc(l->strs, l->cap * sizeof(uint16_t *));
}

void vl_item(vlist *l, xmlNodePtr node)
{
	int t = type_of(node);
	if (!node || t == T_UNKNOWN || t == T_SERVER) return;
	vl_grow(l);
	l->types[l->n] = t;
	l->nodes[l->n] = node;
	l->strs[l->n++] = NULL;
}

void vl_str(vlist *l, const char *s)
{
	vl_grow(l);
	l->types[l->n] = 0;
	l->nodes[l->n] = NULL;
	l->strs[l->n++] = u16(s);
}

EXPORT void QUALENIXVariantsList_release(vlist *l)
{
	int i;
	if (!l) return;
	for (i = 0; i < l->n; i++) free(l->strs[i]);
	free(l->strs); free(l->nodes); free(l->types); free(l);
}

EXPORT int QUALENIXVariantsList_get_length(vlist *l) { return l ? l->n : 0; }

EXPORT const uint16_t *QUALENIXVariantsList_get_string(vlist *l, int i)
{
	return l && i >= 0 && i < l->n ? l->strs[i] : NULL;
}

EXPORT item *QUALENIXVariantsList_get_item(vlist *l, int i)
{
	item *h;
	if (!l || i < 0 || i >= l->n || !l->nodes[i]) return NULL;
	qc_lock();
	h = hnew(l->types[i], l->nodes[i]);
	qc_unlock();
	return h;
}
