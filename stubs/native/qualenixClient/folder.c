/*
 * Stand-in for the application server's client library (qualenixClient.dll); there is no real
 * server behind it. This file: folders and files (QUALENIXFolder_, QUALENIXAsyncResult_). Files
 * live in the store (DIR and F elements; text, or base64 with enc="b64"); loading one writes it to
 * a local cache folder and returns that path; saving reads a local file into the store. Async
 * loads and saves complete at once.
 */
#define _GNU_SOURCE
#include "qc.h"
#include <dirent.h>
#include <errno.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>

/* ---------- base64 ---------- */

static const char b64[] = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789+/";

static char *b64_enc(const unsigned char *d, size_t n)
{
	char *s = malloc(n / 3 * 4 + 5), *o = s;
	size_t i;
	for (i = 0; i + 2 < n; i += 3) {
		*o++ = b64[d[i] >> 2]; *o++ = b64[((d[i] & 3) << 4) | (d[i + 1] >> 4)];
		*o++ = b64[((d[i + 1] & 15) << 2) | (d[i + 2] >> 6)]; *o++ = b64[d[i + 2] & 63];
	}
	if (i < n) {
		*o++ = b64[d[i] >> 2];
		if (i + 1 < n) { *o++ = b64[((d[i] & 3) << 4) | (d[i + 1] >> 4)]; *o++ = b64[(d[i + 1] & 15) << 2]; }
		else { *o++ = b64[(d[i] & 3) << 4]; *o++ = '='; }
		*o++ = '=';
	}
	*o = 0;
	return s;
}

static unsigned char *b64_dec(const char *s, size_t *n)
{
	unsigned char *d = malloc(strlen(s) * 3 / 4 + 3);
	unsigned v = 0;
	int bits = 0;
	*n = 0;
	for (; *s; s++) {
		const char *p = strchr(b64, *s);
		if (!p || *s == '=') continue;
		v = (v << 6) | (unsigned)(p - b64);
		if ((bits += 6) >= 8) { bits -= 8; d[(*n)++] = (unsigned char)(v >> bits); }
	}
	return d;
}

/* ---------- store side ---------- */

static unsigned char *file_bytes(xmlNodePtr f, size_t *n)
{
	xmlChar *c = xmlNodeGetContent(f);
	unsigned char *d;
	if (!strcmp(attr(f, "enc"), "b64")) d = b64_dec((const char *)c, n);
	else { *n = strlen((const char *)c); d = (unsigned char *)strdup((const char *)c); }
	xmlFree(c);
	return d;
}

static char *dup_path(const char *p)
{
	char *s = strdup(p ? p : ""), *c;
	for (c = s; *c; c++) if (*c == '/') *c = '\\';
	return s;
}

/* The folder below dir named by a '\'-separated path; created when create is set. */
static xmlNodePtr sub_folder(xmlNodePtr dir, const char *path, int create)
{
	char *p = dup_path(path), *seg, *save = NULL;
	for (seg = strtok_r(p, "\\", &save); seg && dir; seg = strtok_r(NULL, "\\", &save)) {
		xmlNodePtr d = child_by(dir, "DIR", "n", seg);
		if (!d && create) xmlSetProp(d = xmlNewChild(dir, NULL, BAD_CAST "DIR", NULL), BAD_CAST "n", BAD_CAST seg);
		dir = d;
	}
	free(p);
	return dir;
}

xmlNodePtr open_folder(xmlNodePtr dir, const char *path) { return sub_folder(dir, path, 1); }

/* Splits "a\b\c.txt" into its folder (below dir) and the name "c.txt". */
static xmlNodePtr split(xmlNodePtr dir, const char *path, int create, char **name)
{
	char *p = dup_path(path), *s = strrchr(p, '\\');
	xmlNodePtr d = dir;
	if (s) { *s = 0; d = sub_folder(dir, p, create); *name = strdup(s + 1); }
	else *name = strdup(p);
	free(p);
	return d;
}

static xmlNodePtr find_file(xmlNodePtr dir, const char *path)
{
	char *name;
	xmlNodePtr d = split(dir, path, 0, &name), f = d ? child_by(d, "F", "n", name) : NULL;
	free(name);
	return f;
}

int folder_has_files(xmlNodePtr dir, const char *mask)
{
	xmlNodePtr c;
	for (c = dir ? dir->children : NULL; c; c = c->next)
		if (is_el(c, "F") && mask_match(mask, attr(c, "n"))) return 1;
	return 0;
}

static char *folder_path(xmlNodePtr dir)
{
	char *p = strdup(""), *q;
	for (; is_el(dir, "DIR") && *attr(dir, "n"); dir = dir->parent) {
		q = *p ? xprintf("%s\\%s", attr(dir, "n"), p) : strdup(attr(dir, "n"));
		free(p);
		p = q;
	}
	return p;
}

static xmlNodePtr folder_root(xmlNodePtr dir)
{
	while (is_el(dir, "DIR") && *attr(dir, "n") && is_el(dir->parent, "DIR")) dir = dir->parent;
	return dir;
}

/* Local copy of a file: <cache>/<owner FullId>/<path>, with ':' and '/' made safe. */
static char *cache_path(xmlNodePtr dir, const char *rel)
{
	xmlNodePtr root = folder_root(dir);
	char *owner = full_id(item_owner(root) ? item_owner(root) : root), *fp = folder_path(dir), *r, *c;
	for (c = owner; *c; c++) if (*c == ':' || *c == '/') *c = '_';
	r = xprintf("%s/%s/%s%s%s", qc_cache_dir(), *owner ? owner : "app", fp, *fp && rel && *rel ? "/" : "", rel ? rel : "");
	for (c = r + strlen(qc_cache_dir()); *c; c++) if (*c == '\\') *c = '/';
	free(owner);
	free(fp);
	return r;
}

static void make_dirs(const char *path)
{
	char *p = strdup(path), *c;
	for (c = p + 1; *c; c++)
		if (*c == '/') { *c = 0; mkdir(p, 0700); *c = '/'; }
	free(p);
}

static char *write_local(xmlNodePtr dir, xmlNodePtr f)
{
	char *rel = xprintf("%s", attr(f, "n")), *path = cache_path(f->parent, rel);
	size_t n;
	unsigned char *d = file_bytes(f, &n);
	FILE *fp;
	(void)dir;
	make_dirs(path);
	fp = fopen(path, "wb");
	if (fp) { fwrite(d, 1, n, fp); fclose(fp); }
	free(d);
	free(rel);
	if (!fp) { free(path); return NULL; }
	return path;
}

static void stamp(xmlNodePtr f, size_t size)
{
	char *t = now_stamp(0), *v = xprintf("%d", atoi(attr(f, "ver")) + 1), *s = xprintf("%zu", size);
	set_attr(f, "time", t);
	set_attr(f, "ver", v);
	set_attr(f, "size", s);
	free(t); free(v); free(s);
}

static int store_file(xmlNodePtr dir, const char *remote, const unsigned char *d, size_t n)
{
	char *name, *enc;
	xmlNodePtr fd = split(dir, remote, 1, &name), f;
	if (!*name) { free(name); return 0; }
	f = child_by(fd, "F", "n", name);
	if (!f) xmlSetProp(f = xmlNewChild(fd, NULL, BAD_CAST "F", NULL), BAD_CAST "n", BAD_CAST name);
	enc = b64_enc(d, n);
	xmlNodeSetContent(f, BAD_CAST enc);
	set_attr(f, "enc", "b64");
	stamp(f, n);
	free(enc);
	free(name);
	return 1;
}

static unsigned char *read_local(const char *path, size_t *n)
{
	FILE *fp = fopen(path, "rb");
	unsigned char *d;
	long len;
	if (!fp) return NULL;
	fseek(fp, 0, SEEK_END);
	len = ftell(fp);
	fseek(fp, 0, SEEK_SET);
	d = malloc(len > 0 ? len : 1);
	*n = fread(d, 1, len > 0 ? len : 0, fp);
	fclose(fp);
	return d;
}

/* ---------- QUALENIXFolder_ ---------- */

static xmlNodePtr folder(item *h)
{
	if (!hcheck(h) || h->type != T_FOLDER) return NULL;
	if (!alive(h->node)) { set_err(h, "Папка удалена"); return NULL; }
	return h->node;
}

EXPORT item *QUALENIXFolder_get_folder(item *h, const uint16_t *wname)
{
	char *name = u8(wname);
	item *r = NULL;
	qc_lock();
	if (folder(h)) r = hwrap(open_folder(h->node, name));
	qc_unlock();
	free(name);
	return r;
}

static char *load(item *h, const char *name)
{
	xmlNodePtr f = find_file(h->node, name);
	char *p;
	if (!f) { set_err(h, "Файл '%s' не найден", name ? name : ""); return NULL; }
	p = write_local(h->node, f);
	if (!p) set_err(h, "Не удалось записать локальную копию '%s': %s", name, strerror(errno));
	return p;
}

EXPORT void *QUALENIXFolder_load_file(item *h, const uint16_t *wname)
{
	char *name = u8(wname), *r = NULL;
	qc_lock();
	if (folder(h)) r = load(h, name);
	qc_unlock();
	free(name);
	return sb_own(r);
}

EXPORT int QUALENIXFolder_is_cached_file(item *h, const uint16_t *wname)
{
	char *name = u8(wname), *p;
	struct stat st;
	int r = 0;
	qc_lock();
	if (folder(h) && find_file(h->node, name)) {
		char *n2, *rel;
		xmlNodePtr d = split(h->node, name, 0, &n2);
		rel = n2;
		p = cache_path(d, rel);
		r = stat(p, &st) == 0;
		free(p);
		free(rel);
	}
	qc_unlock();
	free(name);
	return r;
}

static int save_file(item *h, const char *local, const char *remote)
{
	size_t n = 0;
	unsigned char *d = read_local(local ? local : "", &n);
	int r;
	if (!d) { set_err(h, "Не удалось прочитать '%s'", local ? local : ""); return 0; }
	r = store_file(h->node, remote && *remote ? remote : strrchr(local, '/') ? strrchr(local, '/') + 1 : local, d, n);
	free(d);
	if (!r) set_err(h, "Не задано имя файла");
	return r;
}

EXPORT int QUALENIXFolder_save_file(item *h, const uint16_t *wlocal, const uint16_t *wremote, int force)
{
	char *local = u8(wlocal), *remote = u8(wremote);
	int r = 0;
	(void)force;
	qc_lock();
	if (folder(h)) r = save_file(h, local, remote);
	qc_unlock();
	free(local);
	free(remote);
	return r;
}

EXPORT int QUALENIXFolder_rename(item *h, const uint16_t *wold, const uint16_t *wnew)
{
	char *o = u8(wold), *n = u8(wnew), *name;
	int r = 0;
	qc_lock();
	if (folder(h) && o && n && *n) {
		xmlNodePtr d = split(h->node, o, 0, &name), e = d ? child_by(d, "F", "n", name) : NULL;
		if (!e && d) e = child_by(d, "DIR", "n", name);
		if (!e) set_err(h, "'%s' не найден", o);
		else if (child_by(d, (const char *)e->name, "n", n)) set_err(h, "'%s' уже есть", n);
		else { set_attr(e, "n", n); r = 1; }
		free(name);
	}
	qc_unlock();
	free(o);
	free(n);
	return r;
}

EXPORT int QUALENIXFolder_remove(item *h)
{
	int r = 0;
	qc_lock();
	if (folder(h)) {
		if (!*attr(h->node, "n")) set_err(h, "Корневую папку удалить нельзя");
		else { trash(h->node); r = 1; }
	}
	qc_unlock();
	return r;
}

/* The mask may lead with a sub-folder's path ("a\tmp.tmp", as CreateFolder removes its placeholder). */
static int delete_children(item *h, const uint16_t *wmask, const char *kind)
{
	char *mask = u8(wmask), *name = NULL;
	xmlNodePtr c, next, d;
	int r = 0;
	qc_lock();
	if (folder(h)) {
		r = 1;
		d = split(h->node, mask, 0, &name);
		for (c = d ? d->children : NULL; c; c = next) {
			next = c->next;
			if (!is_el(c, kind) || !mask_match(name, attr(c, "n"))) continue;
			if (is_el(c, "DIR")) trash(c); /* folder handles may still name it */
			else { xmlUnlinkNode(c); xmlFreeNode(c); }
		}
	}
	qc_unlock();
	free(mask);
	free(name);
	return r;
}

EXPORT int QUALENIXFolder_delete_folders(item *h, const uint16_t *mask) { return delete_children(h, mask, "DIR"); }
EXPORT int QUALENIXFolder_delete_files(item *h, const uint16_t *mask) { return delete_children(h, mask, "F"); }

/* <X><DIR Name=""/><F Name Size Time Ver Ver64/></X> for the children the mask admits. */
EXPORT void *QUALENIXFolder_info(item *h, const uint16_t *wmask)
{
	char *mask = u8(wmask), *r = NULL;
	qc_lock();
	if (folder(h)) {
		xmlNodePtr x = xmlNewNode(NULL, BAD_CAST "X"), c;
		for (c = h->node->children; c; c = c->next) {
			xmlNodePtr e;
			if (!(is_el(c, "DIR") || is_el(c, "F")) || !mask_match(mask, attr(c, "n"))) continue;
			e = xmlNewChild(x, NULL, c->name, NULL);
			xmlSetProp(e, BAD_CAST "Name", BAD_CAST attr(c, "n"));
			if (is_el(c, "F")) {
				xmlSetProp(e, BAD_CAST "Size", BAD_CAST attr(c, "size"));
				xmlSetProp(e, BAD_CAST "Time", BAD_CAST attr(c, "time"));
				xmlSetProp(e, BAD_CAST "Ver", BAD_CAST attr(c, "ver"));
				xmlSetProp(e, BAD_CAST "Ver64", BAD_CAST attr(c, "ver"));
			}
		}
		r = node_xml(x);
		xmlFreeNode(x);
	}
	qc_unlock();
	free(mask);
	return sb_own(r);
}

EXPORT void *QUALENIXFolder_get_path(item *h)
{
	char *r = NULL;
	qc_lock();
	if (folder(h)) r = folder_path(h->node);
	qc_unlock();
	return sb_own(r);
}

static void load_all(xmlNodePtr dir)
{
	xmlNodePtr c;
	for (c = dir->children; c; c = c->next) {
		if (is_el(c, "F")) free(write_local(dir, c));
		else if (is_el(c, "DIR")) load_all(c);
	}
}

EXPORT void *QUALENIXFolder_load_folder(item *h)
{
	char *r = NULL;
	qc_lock();
	if (folder(h)) {
		load_all(h->node);
		r = cache_path(h->node, "");
		make_dirs(r);
		mkdir(r, 0700);
	}
	qc_unlock();
	return sb_own(r);
}

static int save_dir(item *h, xmlNodePtr dir, const char *local)
{
	DIR *d = opendir(local);
	struct dirent *e;
	int ok = 1;
	if (!d) { set_err(h, "Папка '%s' не найдена", local); return 0; }
	while ((e = readdir(d))) {
		char *p;
		struct stat st;
		if (!strcmp(e->d_name, ".") || !strcmp(e->d_name, "..")) continue;
		p = xprintf("%s/%s", local, e->d_name);
		if (stat(p, &st) == 0) {
			if (S_ISDIR(st.st_mode)) ok &= save_dir(h, open_folder(dir, e->d_name), p);
			else {
				size_t n = 0;
				unsigned char *b = read_local(p, &n);
				if (b) { store_file(dir, e->d_name, b, n); free(b); } else ok = 0;
			}
		}
		free(p);
	}
	closedir(d);
	return ok;
}

EXPORT int QUALENIXFolder_save_folder(item *h, const uint16_t *wlocal)
{
	char *local = u8(wlocal);
	int r = 0;
	qc_lock();
	if (folder(h) && local) r = save_dir(h, h->node, local);
	qc_unlock();
	free(local);
	return r;
}

EXPORT int QUALENIXFolder_file_exist(item *h, const uint16_t *wmask)
{
	char *mask = u8(wmask), *name;
	int r = 0;
	qc_lock();
	if (folder(h) && mask) {
		xmlNodePtr d = split(h->node, mask, 0, &name);
		r = d && folder_has_files(d, name);
		free(name);
	}
	qc_unlock();
	free(mask);
	return r;
}

static int copy_move(item *h, const uint16_t *wsrc, const uint16_t *wdst, int move)
{
	char *src = u8(wsrc), *dst = u8(wdst);
	int r = 0;
	qc_lock();
	if (folder(h)) {
		xmlNodePtr f = find_file(h->node, src);
		if (!f || !dst) set_err(h, "Файл '%s' не найден", src ? src : "");
		else {
			size_t n;
			unsigned char *d = file_bytes(f, &n);
			if ((r = store_file(h->node, dst, d, n)) && move && find_file(h->node, dst) != f) { xmlUnlinkNode(f); xmlFreeNode(f); }
			free(d);
		}
	}
	qc_unlock();
	free(src);
	free(dst);
	return r;
}

EXPORT int QUALENIXFolder_copy_file(item *h, const uint16_t *s, const uint16_t *d) { return copy_move(h, s, d, 0); }
EXPORT int QUALENIXFolder_move_file(item *h, const uint16_t *s, const uint16_t *d) { return copy_move(h, s, d, 1); }

/* Async results complete at once: s1 holds the result text. */
static item *async_done(item *h, char *result)
{
	item *a = hnew(T_ASYNC, h->node);
	a->s1 = result ? result : strdup("");
	a->progress = 100;
	return a;
}

EXPORT item *QUALENIXFolder_async_load_file(item *h, const uint16_t *wname)
{
	char *name = u8(wname);
	item *r = NULL;
	qc_lock();
	if (folder(h)) r = async_done(h, load(h, name));
	qc_unlock();
	free(name);
	return r;
}

EXPORT item *QUALENIXFolder_async_save_file(item *h, const uint16_t *wlocal, const uint16_t *wremote, int force)
{
	char *local = u8(wlocal), *remote = u8(wremote);
	item *r = NULL;
	(void)force;
	qc_lock();
	if (folder(h)) r = async_done(h, strdup(save_file(h, local, remote) ? "1" : ""));
	qc_unlock();
	free(local);
	free(remote);
	return r;
}

/* Base 0: the owner's FullId and the file; 1 (root), 2 (domain), 3 (class): the path below the root folder. */
EXPORT void *QUALENIXFolder_get_file_path(item *h, const uint16_t *wname, int base)
{
	char *name = u8(wname), *r = NULL;
	qc_lock();
	if (folder(h)) {
		char *fp = folder_path(h->node), *rel = *fp ? xprintf("%s\\%s", fp, name ? name : "") : strdup(name ? name : "");
		if (base == 0) {
			xmlNodePtr root = folder_root(h->node);
			char *owner = full_id(item_owner(root) ? item_owner(root) : root);
			r = xprintf("%s/F:%s", owner, rel);
			free(owner);
			free(rel);
		}
		else r = rel;
		free(fp);
	}
	qc_unlock();
	free(name);
	return sb_own(r);
}

/* No scaling here: the preview is the image file itself. */
EXPORT void *QUALENIXFolder_load_image_preview(item *h, const uint16_t *wname, int max_size)
{
	(void)max_size;
	return QUALENIXFolder_load_file(h, wname);
}

EXPORT item *QUALENIXFolder_async_load_image_preview(item *h, const uint16_t *wname, int max_size)
{
	(void)max_size;
	return QUALENIXFolder_async_load_file(h, wname);
}

EXPORT void *QUALENIXFolder_xquery_file(item *h, const uint16_t *wname, const uint16_t *wxq)
{
	char *name = u8(wname), *xq = u8(wxq), *r = NULL;
	qc_lock();
	if (folder(h)) {
		xmlNodePtr f = find_file(h->node, name);
		if (!f) set_err(h, "Файл '%s' не найден", name ? name : "");
		else {
			size_t n;
			unsigned char *d = file_bytes(f, &n);
			xmlDocPtr doc = xmlReadMemory((const char *)d, (int)n, NULL, NULL, XML_PARSE_NOBLANKS | XML_PARSE_NONET);
			char *err = NULL;
			if (!doc) set_err(h, "Файл '%s' не является XML", name);
			else {
				xmlXPathObjectPtr res = eval_xpath(doc, (xmlNodePtr)doc, xq, &err);
				if (res) { r = xpath_result_string(res); xmlXPathFreeObject(res); }
				else set_err(h, "%s", err);
				xmlFreeDoc(doc);
			}
			free(err);
			free(d);
		}
	}
	qc_unlock();
	free(name);
	free(xq);
	return sb_own(r);
}

/* ---------- QUALENIXAsyncResult_ ---------- */

EXPORT int QUALENIXAsyncResult_start(item *h) { return hcheck(h) != NULL; }
EXPORT int QUALENIXAsyncResult_is_completed(item *h) { return hcheck(h) != NULL; }

EXPORT int QUALENIXAsyncResult_progress(item *h)
{
	int r;
	qc_lock();
	r = hcheck(h) ? h->progress : 100;
	qc_unlock();
	return r;
}

EXPORT void *QUALENIXAsyncResult_result(item *h)
{
	void *r = NULL;
	qc_lock();
	if (hcheck(h)) r = sb(h->s1);
	qc_unlock();
	return r;
}
