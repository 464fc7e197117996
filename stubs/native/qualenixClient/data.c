/*
 * Stand-in for the application server's client library (qualenixClient.dll); there is no real
 * server behind it. This file: classes, objects, packs, indexes, users and roles over the
 * in-memory store (QUALENIXClass_, QUALENIXObject_, QUALENIXPack_, QUALENIXIndex_, QUALENIXUser_,
 * QUALENIXRole_). Saved objects and classes keep their earlier versions as history (backup) entries. Queries
 * are evaluated as XPath 1.0 by libxml2, a form it does not evaluate by the XML library's stand-in (the client's
 * XPath 2.0 / XQuery forms); any other is an error (get_error), except the "Names" index, which is computed
 * here, and the "Grid" and "Tree" indexes (see index_xml).
 */
#define _GNU_SOURCE
#include "qc.h"
#include <dlfcn.h>
#include <stdlib.h>
#include <string.h>

/* ---------- store helpers ---------- */

xmlNodePtr class_xml(xmlNodePtr cls) { return child_el(cls, "CLASS"); }
/* An object's XML: OBJECT, or STATIC for a class's static data (the object with the class's id), which no list holds. */
xmlNodePtr obj_xml(xmlNodePtr o) { xmlNodePtr x = child_el(o, "OBJECT"); return x ? x : child_el(o, "STATIC"); }
int obj_listed(xmlNodePtr o) { return is_el(o, "O") && strcmp(attr(o, "new"), "1") && child_el(o, "OBJECT"); }

/* The object's pack: one key per pack setting of the class as the client keeps them (Class.Packets:
 * CLASS/Pack with a Field, a Name of 10 characters or more, the first of each Name; its strips skip
 * PackMode NotUse), joined by '#'. A key is the Field (a field or an expression) over the object;
 * a date pack's is its date (yyyy-MM-dd, which the client's year, month and day patterns all
 * match; with cut 7 or 4 only its month or year), an alphabetical pack's its first letter; with no
 * value it is "pack", the pack the client shows as '?'. A class with no pack setting keeps the
 * stored pack (O/@p). */
static char *obj_pack_cut(xmlNodePtr c, xmlNodePtr o, size_t cut)
{
	static const char *modes[] = { "NotUse", "Day", "Month", "Quart", "Year", "Alpha" };
	xmlNodePtr x = class_xml(c), p, q;
	xmlBufferPtr b = xmlBufferCreate();
	char *r;
	int n = 0;
	for (p = x ? x->children : NULL; p; p = p->next) {
		const char *mode = attr(p, "PackMode");
		char *err = NULL, *v = NULL;
		int m = atoi(mode), i;
		xmlXPathObjectPtr res;
		if (!is_el(p, "Pack")) continue;
		for (q = x->children; q != p && !(is_el(q, "Pack") && !strcmp(attr(q, "Name"), attr(p, "Name"))); q = q->next);
		if (q != p || !*attr(p, "Field") || xmlUTF8Strlen(BAD_CAST attr(p, "Name")) < 10) continue;
		if (*mode > '9') for (m = 6, i = 0; i < 6; i++) if (!strcmp(mode, modes[i])) m = i;
		if (!m) continue;
		if ((res = eval_xpath(g_store, obj_xml(o), attr(p, "Field"), &err))) {
			v = (char *)xmlXPathCastToString(res);
			xmlXPathFreeObject(res);
		}
		free(err);
		if (v && m <= 4 && strlen(v) > cut) v[cut] = 0;
		if (v && m == 5 && *v) v[xmlUTF8Size(BAD_CAST v)] = 0;
		if (n++) xmlBufferCCat(b, "#");
		xmlBufferCCat(b, v && *v ? v : "pack");
		xmlFree(v);
	}
	r = strdup(n ? (const char *)xmlBufferContent(b) : attr(o, "p"));
	xmlBufferFree(b);
	return r;
}

static char *obj_pack(xmlNodePtr c, xmlNodePtr o) { return obj_pack_cut(c, o, 10); }

static char *fold(const char *s);

/* Whether the object's pack is one the mask admits, both lower-cased as a search compares them
 * (the client's strips ask for their packs upper-cased); a date pack's key also answers for its
 * month and its year, which the strips' month and year buttons ask for without '*' ("2026-02"). */
static int in_pack(xmlNodePtr c, xmlNodePtr o, const char *mask)
{
	char *fm = fold(mask ? mask : "");
	int r = 0;
	size_t cut;
	for (cut = 10; !r && cut >= 4; cut -= 3) {
		char *k = obj_pack_cut(c, o, cut), *fk = fold(k);
		r = mask_match(fm, fk);
		free(k); free(fk);
	}
	free(fm);
	return r;
}

/* Whether a listed object of the class other than skip is in the pack named key. */
static int pack_used(xmlNodePtr c, xmlNodePtr skip, const char *key)
{
	xmlNodePtr o;
	for (o = c->children; o; o = o->next)
		if (o != skip && obj_listed(o)) {
			char *k = obj_pack(c, o);
			int same = !strcmp(k, key);
			free(k);
			if (same) return 1;
		}
	return 0;
}

xmlNodePtr find_object(xmlNodePtr cls, const char *oid)
{
	xmlNodePtr o = child_by(cls, "O", "i", oid ? oid : "");
	return o ? o : find_desc(cls, "O", "i", oid ? oid : "");
}

/* An item's root folder; the host's root domain's root class has the host's (the client saves a
 * host folder's files through that class, Dir.FolderToServer). */
xmlNodePtr root_folder(xmlNodePtr owner)
{
	xmlNodePtr d, h = owner && owner->parent ? owner->parent->parent : NULL;
	if (!owner) return NULL;
	if (is_el(owner, "C") && is_el(h, "H") && owner->parent == (child_by(h, "D", "i", "ROOT") ?: child_el(h, "D")))
		owner = h;
	d = child_by(owner, "DIR", "n", "");
	if (!d) xmlSetProp(d = xmlNewChild(owner, NULL, BAD_CAST "DIR", NULL), BAD_CAST "n", BAD_CAST "");
	return d;
}

xmlNodePtr new_class(xmlNodePtr parent, const char *id, const char *name)
{
	xmlNodePtr c = xmlNewChild(parent, NULL, BAD_CAST "C", NULL), x;
	xmlSetProp(c, BAD_CAST "i", BAD_CAST id);
	xmlSetProp(c, BAD_CAST "n", BAD_CAST name);
	x = xmlNewChild(c, NULL, BAD_CAST "CLASS", NULL);
	xmlSetProp(x, BAD_CAST "ClassId", BAD_CAST id);
	xmlSetProp(x, BAD_CAST "Name", BAD_CAST name);
	xmlSetProp(x, BAD_CAST "Author", BAD_CAST attr(g_user, "n"));
	xmlNewChild(x, NULL, BAD_CAST "METADATA", NULL);
	return c;
}

xmlNodePtr new_domain(xmlNodePtr parent, const char *name, const char *type)
{
	char *id = new_oid();
	xmlNodePtr d = xmlNewChild(parent, NULL, BAD_CAST "D", NULL);
	xmlSetProp(d, BAD_CAST "i", BAD_CAST id);
	xmlSetProp(d, BAD_CAST "n", BAD_CAST name);
	xmlSetProp(d, BAD_CAST "t", BAD_CAST type);
	new_class(d, id, name);
	free(id);
	return d;
}

/* A history entry of an object (O) or a class (C): a copy of its XML before a save or a removal,
 * with the kind of the change as the client's BackupItems name it (1 a removed object, 2 a saved
 * class, 4 a saved object). */
static void add_history(xmlNodePtr o, const char *kind)
{
	xmlNodePtr x = is_el(o, "C") ? class_xml(o) : obj_xml(o), hst;
	char *d = now_stamp(1), *t = now_stamp(2), *i = new_oid();
	if (!x) return;
	hst = xmlNewChild(o, NULL, BAD_CAST "HIST", NULL);
	xmlSetProp(hst, BAD_CAST "i", BAD_CAST i);
	xmlSetProp(hst, BAD_CAST "d", BAD_CAST d);
	xmlSetProp(hst, BAD_CAST "t", BAD_CAST t);
	xmlSetProp(hst, BAD_CAST "u", BAD_CAST attr(g_user, "i"));
	xmlSetProp(hst, BAD_CAST "k", BAD_CAST kind);
	xmlAddChild(hst, xmlCopyNode(x, 1));
	free(d); free(t); free(i);
}

/* Replaces the object's XML (its oid kept, its version counted on, update the time; a new object's
 * date, its creation date, the time unless its XML brings one); with history the version it
 * replaces is kept. */
static int obj_store(xmlNodePtr o, const char *xml, int history, char **err)
{
	xmlNodePtr n = parse_el(xml, err), old;
	char *v, *t = now_stamp(0);
	if (!n) { free(t); return 0; }
	xmlSetProp(n, BAD_CAST "oid", BAD_CAST attr(o, "i"));
	old = obj_xml(o);
	v = xprintf("%d", (old && obj_listed(o) ? atoi(attr(old, "version")) : 0) + 1);
	xmlSetProp(n, BAD_CAST "version", BAD_CAST v);
	xmlSetProp(n, BAD_CAST "update", BAD_CAST t);
	if (!old && !xmlHasProp(n, BAD_CAST "date")) xmlSetProp(n, BAD_CAST "date", BAD_CAST t);
	free(v); free(t);
	if (old && history && obj_listed(o)) add_history(o, "4");
	if (old) { xmlUnlinkNode(old); xmlFreeNode(old); }
	if (o->children) xmlAddPrevSibling(o->children, n); else xmlAddChild(o, n);
	return 1;
}

/* A new object in cls from xml (or empty), with a fresh oid, stored in the current year's pack
 * (its pack in a class with no pack setting). */
static xmlNodePtr obj_create(xmlNodePtr cls, const char *xml, int listed, char **err)
{
	char *oid = new_oid(), *year = now_stamp(1);
	xmlNodePtr o = xmlNewNode(NULL, BAD_CAST "O");
	year[4] = 0;
	xmlSetProp(o, BAD_CAST "i", BAD_CAST oid);
	xmlSetProp(o, BAD_CAST "p", BAD_CAST year);
	if (!listed) xmlSetProp(o, BAD_CAST "new", BAD_CAST "1");
	free(oid); free(year);
	xmlAddChild(cls, o);
	if (!obj_store(o, xml && *xml ? xml : "<OBJECT/>", 0, err)) { xmlUnlinkNode(o); xmlFreeNode(o); return NULL; }
	return o;
}

xmlNodePtr obj_save(item *h, xmlNodePtr cls, const char *xml)
{
	char *err = NULL;
	xmlNodePtr o = obj_create(cls, xml, 1, &err);
	if (!o) set_err(h, "%s", err ? err : "");
	free(err);
	return o;
}

/* was: the object's pack before the change (NULL for a new object). In a class with a pack setting
 * a pack the change leaves empty is deleted, one it starts is created (the client then reads the
 * class's packs again). */
static void changed_object(xmlNodePtr cls, xmlNodePtr o, int ev, const char *server_event, const char *was)
{
	char *key = obj_pack(cls, o);
	if (child_el(class_xml(cls), "Pack")) {
		if (ev == EV_DELETE) { if (!pack_used(cls, o, key)) fire_update(cls, EV_PACK_DELETE, key); }
		else if (!was || strcmp(was, key)) {
			if (!pack_used(cls, o, key)) fire_update(cls, EV_PACK_CREATE, key);
			if (was && !pack_used(cls, NULL, was)) fire_update(cls, EV_PACK_DELETE, was);
		}
	}
	free(key);
	fire_update(o, ev, attr(o, "i"));
	fire_update(cls, EV_CHANGE_DATA, attr(o, "i"));
	if (server_event) fire_server_event(o, server_event);
}

/* ---------- QUALENIXClass_ ---------- */

static xmlNodePtr cls(item *h)
{
	if (!hcheck(h) || h->type != T_CLASS) return NULL;
	if (!alive(h->node)) { set_err(h, "Класс удалён"); return NULL; }
	return h->node;
}

EXPORT vlist *QUALENIXClass_classes(item *h)
{
	vlist *l = vl_new();
	xmlNodePtr c;
	qc_lock();
	if (cls(h))
		for (c = h->node->children; c; c = c->next)
			if (is_el(c, "C")) vl_item(l, c);
	qc_unlock();
	return l;
}

/* The class it inherits from: CLASS/@Parent names its id. */
EXPORT item *QUALENIXClass_get_parent(item *h)
{
	item *r = NULL;
	qc_lock();
	if (cls(h) && *attr(class_xml(h->node), "Parent"))
		r = hwrap(find_desc(host_of(h->node), "C", "i", attr(class_xml(h->node), "Parent")));
	qc_unlock();
	return r;
}

EXPORT item *QUALENIXClass_root_folder(item *h)
{
	item *r = NULL;
	qc_lock();
	if (cls(h)) r = hwrap(root_folder(h->node));
	qc_unlock();
	return r;
}

EXPORT item *QUALENIXClass_get_folder(item *h, const uint16_t *wname)
{
	extern xmlNodePtr open_folder(xmlNodePtr dir, const char *path);
	char *name = u8(wname);
	item *r = NULL;
	qc_lock();
	if (cls(h)) r = hwrap(open_folder(root_folder(h->node), name));
	qc_unlock();
	free(name);
	return r;
}

EXPORT void *QUALENIXClass_get_xml(item *h)
{
	char *s = NULL;
	qc_lock();
	if (cls(h)) s = node_xml(class_xml(h->node));
	qc_unlock();
	return sb_own(s);
}

EXPORT void *QUALENIXClass_get_icon_file(item *h)
{
	void *r = NULL;
	qc_lock();
	if (cls(h)) r = sb(attr(class_xml(h->node), "Icon"));
	qc_unlock();
	return r;
}

static int class_flag(item *h, const char *name)
{
	int r = 0;
	qc_lock();
	if (cls(h)) r = !strcmp(attr(class_xml(h->node), name), "True");
	qc_unlock();
	return r;
}

/* Licensed classes would need a licence; the stand-in holds none. */
EXPORT int QUALENIXClass_is_licensed(item *h) { (void)h; return 0; }
EXPORT int QUALENIXClass_is_override(item *h) { return class_flag(h, "OverrideClass"); }

static int folder_has(xmlNodePtr c, const char *dir, const char *pattern)
{
	extern int folder_has_files(xmlNodePtr dir, const char *mask);
	xmlNodePtr r = child_by(c, "DIR", "n", ""), d = r ? child_by(r, "DIR", "n", dir) : NULL;
	return d && folder_has_files(d, pattern);
}

EXPORT int QUALENIXClass_has_bin(item *h)
{
	int r = 0;
	qc_lock();
	if (cls(h)) r = folder_has(h->node, "bin", "*.dll");
	qc_unlock();
	return r;
}

EXPORT int QUALENIXClass_has_modules(item *h)
{
	int r = 0;
	qc_lock();
	if (cls(h)) r = folder_has(h->node, "modules", "*");
	qc_unlock();
	return r;
}

/* AbstractLevelType: 0 None (a class with fields of its own is concrete), 1 NoFields, 3 AbstractAttrTrue. */
EXPORT int QUALENIXClass_get_abstract_level(item *h)
{
	int r = 0;
	qc_lock();
	if (cls(h)) {
		xmlNodePtr x = class_xml(h->node), m = child_el(x, "METADATA");
		if (!strcmp(attr(x, "Abstract"), "True")) r = 3;
		else r = m && child_el(m, "ATTR") ? 0 : 1;
	}
	qc_unlock();
	return r;
}

EXPORT vlist *QUALENIXClass_get_indexes(item *h)
{
	vlist *l = vl_new();
	(void)h;
	vl_str(l, "Names");
	return l;
}

/* Users that own objects of the class (OBJECT/@Author), as user items. */
EXPORT vlist *QUALENIXClass_by_users_list(item *h)
{
	vlist *l = vl_new();
	xmlNodePtr u, o;
	qc_lock();
	if (cls(h))
		for (u = server_el("USERS")->children; u; u = u->next) {
			if (!is_el(u, "U")) continue;
			for (o = h->node->children; o; o = o->next)
				if (obj_listed(o) && !strcmp(attr(obj_xml(o), "Author"), attr(u, "i"))) { vl_item(l, u); break; }
		}
	qc_unlock();
	return l;
}

static int user_mask_ok(xmlNodePtr o, const char *user_mask)
{
	const char *author = attr(obj_xml(o), "Author");
	return !user_mask || !*user_mask || mask_match(user_mask, author);
}

static int count_by_mask(item *h, const uint16_t *wmask, const char *user)
{
	char *mask = u8(wmask);
	int n = 0;
	xmlNodePtr o;
	qc_lock();
	if (cls(h))
		for (o = h->node->children; o; o = o->next)
			if (obj_listed(o) && in_pack(h->node, o, mask) && user_mask_ok(o, user)) n++;
	qc_unlock();
	free(mask);
	return n;
}

EXPORT int QUALENIXClass_get_object_count_by_mask(item *h, const uint16_t *wmask) { return count_by_mask(h, wmask, NULL); }

/* Not all users: the objects of the signed-in user (OBJECT/@Author). */
EXPORT int QUALENIXClass_get_object_count_by_mask_2(item *h, const uint16_t *wmask, int all_users)
{
	return count_by_mask(h, wmask, all_users ? NULL : attr(g_user, "i"));
}

EXPORT int QUALENIXClass_get_object_count_by_mask_3(item *h, const uint16_t *wmask, const uint16_t *wuser)
{
	char *user = u8(wuser);
	int n = count_by_mask(h, wmask, user);
	free(user);
	return n;
}

/* Lower case for Latin and Cyrillic letters, so searches ignore case. */
static char *fold(const char *s)
{
	uint16_t *w = u16(s), *c;
	char *r;
	for (c = w; *c; c++) {
		if (*c >= 'A' && *c <= 'Z') *c += 0x20;
		else if (*c >= 0x410 && *c <= 0x42F) *c += 0x20;
		else if (*c >= 0x400 && *c <= 0x40F) *c += 0x50;
	}
	r = u8(w);
	free(w);
	return r;
}

/* Text of an object: its attribute values and text, lower-case compared. */
static int obj_matches(xmlNodePtr x, char **words, int nw, int all)
{
	int i, hit = 0;
	char *text;
	xmlBufferPtr b = xmlBufferCreate();
	xmlNodePtr n = x;
	xmlAttrPtr a;
	while (n) {
		if (n->type == XML_ELEMENT_NODE)
			for (a = n->properties; a; a = a->next)
				if (a->children && a->children->content) { xmlBufferCat(b, a->children->content); xmlBufferCCat(b, " "); }
		if (n->type == XML_TEXT_NODE && n->content) { xmlBufferCat(b, n->content); xmlBufferCCat(b, " "); }
		if (n->children) n = n->children;
		else {
			while (n && n != x && !n->next) n = n->parent;
			n = n && n != x ? n->next : NULL;
		}
	}
	text = fold((char *)xmlBufferContent(b));
	for (i = 0; i < nw; i++) {
		int c = strstr(text, words[i]) != NULL;
		if (all && !c) { hit = 0; break; }
		if (c) hit = 1;
	}
	xmlBufferFree(b);
	free(text);
	return hit;
}

static char *search(xmlNodePtr c, const char *phrase, const char *pack, int all)
{
	char *p = fold(phrase ? phrase : ""), *words[64], *tok, *save = NULL;
	int nw = 0;
	xmlNodePtr o;
	xmlBufferPtr b = xmlBufferCreate();
	char *r;
	/* words are parted by blanks; the brackets the client puts round a search group part them too */
	for (tok = strtok_r(p, " \t()", &save); tok && nw < 64; tok = strtok_r(NULL, " \t()", &save)) words[nw++] = tok;
	if (nw)
		for (o = c->children; o; o = o->next)
			if (obj_listed(o) && in_pack(c, o, pack) && obj_matches(obj_xml(o), words, nw, all)) {
				if (xmlBufferLength(b)) xmlBufferCCat(b, " ");
				xmlBufferCCat(b, attr(o, "i"));
			}
	r = strdup((const char *)xmlBufferContent(b));
	xmlBufferFree(b);
	free(p);
	return r;
}

EXPORT void *QUALENIXClass_search(item *h, const uint16_t *wtext, const uint16_t *wpack, int all)
{
	char *text = u8(wtext), *pack = u8(wpack), *r = NULL;
	qc_lock();
	if (cls(h)) r = search(h->node, text, pack, all);
	qc_unlock();
	free(text);
	free(pack);
	return sb_own(r);
}

/* Objects whose OBJECT element satisfies the XPath filter. */
EXPORT vlist *QUALENIXClass_find_oids(item *h, const uint16_t *wfilter)
{
	char *filter = u8(wfilter), *expr, *err = NULL;
	vlist *l = NULL;
	xmlNodePtr o;
	qc_lock();
	if (cls(h)) {
		l = vl_new();
		expr = xprintf("boolean(self::node()[%s])", filter && *filter ? filter : "true()");
		for (o = h->node->children; o; o = o->next) {
			xmlXPathObjectPtr r;
			if (!obj_listed(o)) continue;
			r = eval_xpath(g_store, obj_xml(o), expr, &err);
			if (!r) { set_err(h, "%s", err); QUALENIXVariantsList_release(l); l = NULL; free(err); break; }
			if (xmlXPathCastToBoolean(r)) vl_str(l, attr(o, "i"));
			xmlXPathFreeObject(r);
		}
		free(expr);
	}
	qc_unlock();
	free(filter);
	return l;
}

EXPORT item *QUALENIXClass_create_object(item *h)
{
	item *r = NULL;
	char *err = NULL;
	qc_lock();
	if (cls(h)) {
		xmlNodePtr o = obj_create(h->node, NULL, 0, &err);
		if (o) r = hwrap(o); else set_err(h, "%s", err);
	}
	qc_unlock();
	free(err);
	return r;
}

EXPORT item *QUALENIXClass_create_object_by_xml(item *h, const uint16_t *wxml)
{
	char *xml = u8(wxml), *err = NULL;
	item *r = NULL;
	qc_lock();
	if (cls(h)) {
		xmlNodePtr o = obj_create(h->node, xml, 0, &err);
		if (o) r = hwrap(o); else set_err(h, "%s", err);
	}
	qc_unlock();
	free(xml);
	free(err);
	return r;
}

/* Saves every OBJECT of the XML by its oid; unknown oids become new objects. */
EXPORT int QUALENIXClass_save_objects_2(item *h, const uint16_t *wxml, int force, int async)
{
	char *xml = u8(wxml), *err = NULL;
	int ok = 0;
	(void)force; (void)async;
	qc_lock();
	if (cls(h)) {
		xmlNodePtr root = parse_el(xml, &err), n;
		if (!root) set_err(h, "%s", err);
		else {
			xmlNodePtr first = is_el(root, "OBJECT") ? root : root->children;
			ok = 1;
			for (n = first; n; n = n == root ? NULL : n->next) {
				xmlNodePtr o;
				char *s;
				if (!is_el(n, "OBJECT")) continue;
				o = *attr(n, "oid") ? find_object(h->node, attr(n, "oid")) : NULL;
				s = node_xml(n);
				if (o) {
					char *was = obj_listed(o) ? obj_pack(h->node, o) : NULL;
					obj_store(o, s, 1, &err);
					set_attr(o, "new", NULL);
					changed_object(h->node, o, EV_UPDATE, "OnAfterSave", was);
					free(was);
				}
				else if ((o = obj_create(h->node, s, 1, &err))) {
					if (*attr(n, "oid") && !find_desc(host_of(h->node), "O", "i", attr(n, "oid"))) {
						set_attr(o, "i", attr(n, "oid"));
						set_attr(obj_xml(o), "oid", attr(n, "oid"));
					}
					changed_object(h->node, o, EV_CREATE, "OnAfterCreate", NULL);
				}
				free(s);
			}
			xmlFreeNode(root);
		}
	}
	qc_unlock();
	free(xml);
	free(err);
	return ok;
}

EXPORT int QUALENIXClass_save_objects(item *h, const uint16_t *wxml, int force)
{
	return QUALENIXClass_save_objects_2(h, wxml, force, 0);
}

/* The objects named by a space- or ';'-separated oid list, as <X><OBJECT/>...</X>. */
EXPORT void *QUALENIXClass_get_objects_list(item *h, const uint16_t *wtext)
{
	char *text = u8(wtext), *tok, *save = NULL, *r = NULL;
	qc_lock();
	if (cls(h)) {
		xmlNodePtr x = xmlNewNode(NULL, BAD_CAST "X");
		for (tok = strtok_r(text ? text : (char *)"", " ;,\r\n", &save); tok; tok = strtok_r(NULL, " ;,\r\n", &save)) {
			xmlNodePtr o = find_object(h->node, tok);
			if (o && obj_listed(o)) xmlAddChild(x, xmlCopyNode(obj_xml(o), 1));
		}
		r = node_xml(x);
		xmlFreeNode(x);
	}
	qc_unlock();
	free(text);
	return sb_own(r);
}

static int remove_object(item *h, xmlNodePtr c, xmlNodePtr o)
{
	if (!o || !alive(o)) { set_err(h, "Объект не найден"); return 0; }
	add_history(o, "1");
	set_attr(o, "c", attr(c, "i"));
	trash(o);
	changed_object(c, o, EV_DELETE, "OnAfterDelete", NULL);
	return 1;
}

EXPORT int QUALENIXClass_delete_object(item *h, const uint16_t *woids, int force)
{
	char *oids = u8(woids), *tok, *save = NULL;
	int ok = 0;
	(void)force;
	qc_lock();
	if (cls(h)) {
		ok = 1;
		for (tok = strtok_r(oids ? oids : (char *)"", " ;", &save); tok; tok = strtok_r(NULL, " ;", &save))
			ok &= remove_object(h, h->node, find_object(h->node, tok));
	}
	qc_unlock();
	free(oids);
	return ok;
}

EXPORT int QUALENIXClass_delete_object_by(item *h, const uint16_t *wxq, int force)
{
	vlist *l = QUALENIXClass_find_oids(h, wxq);
	int i, ok;
	if (!l) return 0;
	qc_lock();
	ok = 1;
	for (i = 0; i < l->n; i++) {
		char *oid = u8(l->strs[i]);
		ok &= remove_object(h, h->node, find_object(h->node, oid));
		free(oid);
	}
	qc_unlock();
	QUALENIXVariantsList_release(l);
	(void)force;
	return ok;
}

EXPORT item *QUALENIXClass_create_class(item *h, const uint16_t *wname)
{
	char *name = u8(wname), *id;
	item *r = NULL;
	qc_lock();
	if (cls(h)) {
		if (!name || !*name) set_err(h, "Не задано имя класса");
		else {
			id = new_oid();
			r = hwrap(new_class(h->node, id, name));
			free(id);
			fire_update(h->node, EV_CREATE, "");
		}
	}
	qc_unlock();
	free(name);
	return r;
}

static void sync_class(xmlNodePtr c)
{
	xmlNodePtr x = class_xml(c);
	xmlSetProp(x, BAD_CAST "ClassId", BAD_CAST attr(c, "i"));
	if (*attr(x, "Name")) set_attr(c, "n", attr(x, "Name"));
	set_attr(c, "l", *attr(x, "Label") ? attr(x, "Label") : NULL);
	/* A domain's root class names the domain (renaming a domain saves its root class). */
	if (is_el(c->parent, "D") && strcmp(attr(c->parent, "t"), "PART")) {
		set_attr(c->parent, "n", attr(c, "n"));
		set_attr(c->parent, "l", *attr(c, "l") ? attr(c, "l") : NULL);
	}
}

/* With history the definition it replaces is kept; Update is the time of the change. */
static int put_class_xml(item *h, xmlNodePtr c, const char *xml, int history)
{
	char *err = NULL, *t;
	xmlNodePtr n = parse_el(xml, &err), old = class_xml(c);
	if (!n) { set_err(h, "%s", err); free(err); return 0; }
	if (!is_el(n, "CLASS")) { set_err(h, "Ожидается элемент CLASS"); xmlFreeNode(n); return 0; }
	xmlSetProp(n, BAD_CAST "Update", BAD_CAST(t = now_stamp(0)));
	free(t);
	if (old && history) add_history(c, "2");
	if (old) { xmlUnlinkNode(old); xmlFreeNode(old); }
	if (c->children) xmlAddPrevSibling(c->children, n); else xmlAddChild(c, n);
	sync_class(c);
	return 1;
}

/* The class keeps the definition's ClassId (a class inherited or cloned into another domain keeps its
 * source's id); without one it gets a new id. */
EXPORT item *QUALENIXClass_create_class_by_xml(item *h, const uint16_t *wxml)
{
	char *xml = u8(wxml), *id, *err = NULL;
	item *r = NULL;
	qc_lock();
	if (cls(h)) {
		xmlNodePtr d = parse_el(xml, &err);
		id = d && *attr(d, "ClassId") ? strdup(attr(d, "ClassId")) : new_oid();
		if (d) xmlFreeNode(d);
		free(err);
		xmlNodePtr c = new_class(h->node, id, "");
		free(id);
		if (put_class_xml(h, c, xml, 0)) { r = hwrap(c); fire_update(h->node, EV_CREATE, ""); }
		else { xmlUnlinkNode(c); xmlFreeNode(c); }
	}
	qc_unlock();
	free(xml);
	return r;
}

EXPORT int QUALENIXClass_save(item *h, const uint16_t *wxml)
{
	char *xml = u8(wxml);
	int r = 0;
	qc_lock();
	if (cls(h) && (r = put_class_xml(h, h->node, xml, 1))) fire_update(h->node, EV_UPDATE, "");
	qc_unlock();
	free(xml);
	return r;
}

/* A domain's root class goes only with its domain. */
EXPORT int QUALENIXClass_remove(item *h)
{
	int r = 0;
	qc_lock();
	if (cls(h)) {
		if (is_el(h->node->parent, "D")) set_err(h, "Корневой класс домена удалить нельзя");
		else {
			xmlNodePtr owner = h->node->parent;
			trash(h->node);
			fire_update(h->node, EV_DELETE, "");
			fire_update(owner, EV_CREATE, "");
			r = 1;
		}
	}
	qc_unlock();
	return r;
}

/* Moves the class under another class (or a domain's root class) named by FullId. */
EXPORT int QUALENIXClass_change_owner(item *h, const uint16_t *wid)
{
	char *id = u8(wid);
	int r = 0;
	qc_lock();
	if (cls(h)) {
		xmlNodePtr to = resolve_path(xmlDocGetRootElement(g_store), id), from = h->node->parent, p;
		if (is_el(to, "D")) to = child_el(to, "C");
		for (p = to; p && p != h->node; p = p->parent);
		if (!is_el(to, "C") || !alive(to)) set_err(h, "Класс '%s' не найден", id ? id : "");
		else if (p == h->node) set_err(h, "Класс нельзя перенести в самого себя");
		else if (is_el(from, "D")) set_err(h, "Корневой класс домена перенести нельзя");
		else {
			xmlUnlinkNode(h->node);
			xmlAddChild(to, h->node);
			fire_update(h->node, EV_UPDATE, "");
			fire_update(from, EV_CREATE, "");
			fire_update(to, EV_CREATE, "");
			r = 1;
		}
	}
	qc_unlock();
	free(id);
	return r;
}

static item *pack_new(xmlNodePtr c, const char *mask)
{
	item *p = hnew(T_PACK, c);
	p->s1 = strdup(mask && *mask ? mask : "*");
	return p;
}

EXPORT item *QUALENIXClass_get_pack(item *h, const uint16_t *wmask)
{
	char *mask = u8(wmask);
	item *r = NULL;
	qc_lock();
	if (cls(h)) r = pack_new(h->node, mask);
	qc_unlock();
	free(mask);
	return r;
}

/* The class's packs, <PACKS><P Name=""/>...</PACKS>, of the objects the user mask admits. */
EXPORT void *QUALENIXClass_get_packs(item *h, const uint16_t *wuser)
{
	char *user = u8(wuser), *r = NULL;
	qc_lock();
	if (cls(h)) {
		xmlNodePtr x = xmlNewNode(NULL, BAD_CAST "PACKS"), o;
		for (o = h->node->children; o; o = o->next)
			if (obj_listed(o) && user_mask_ok(o, user)) {
				char *k = obj_pack(h->node, o);
				if (!child_by(x, "P", "Name", k)) xmlSetProp(xmlNewChild(x, NULL, BAD_CAST "P", NULL), BAD_CAST "Name", BAD_CAST k);
				free(k);
			}
		r = node_xml(x);
		xmlFreeNode(x);
	}
	qc_unlock();
	free(user);
	return sb_own(r);
}

static item *index_new(xmlNodePtr c, const char *name, const char *xq, const char *pack, const char *user)
{
	item *i = hnew(T_INDEX, c);
	i->s1 = strdup(name ? name : "");
	i->s2 = strdup(xq ? xq : "");
	i->s3 = strdup(pack && *pack ? pack : "*");
	i->s4 = strdup(user ? user : "");
	return i;
}

EXPORT item *QUALENIXClass_get_index(item *h, const uint16_t *wname, const uint16_t *wxq, const uint16_t *wpack, const uint16_t *wuser)
{
	char *name = u8(wname), *xq = u8(wxq), *pack = u8(wpack), *user = u8(wuser);
	item *r = NULL;
	qc_lock();
	if (cls(h)) r = index_new(h->node, name, xq, pack, user);
	qc_unlock();
	free(name); free(xq); free(pack); free(user);
	return r;
}

/* Not all users: the index covers the signed-in user's objects. */
EXPORT item *QUALENIXClass_get_index_2(item *h, const uint16_t *wname, const uint16_t *wxq, const uint16_t *wpack, int all_users)
{
	char *name = u8(wname), *xq = u8(wxq), *pack = u8(wpack);
	item *r = NULL;
	qc_lock();
	if (cls(h)) r = index_new(h->node, name, xq, pack, all_users ? "" : attr(g_user, "i"));
	qc_unlock();
	free(name); free(xq); free(pack);
	return r;
}

EXPORT int QUALENIXClass_set_access(item *h, const uint16_t *wrole, int level)
{
	char *role = u8(wrole);
	int r = 0;
	qc_lock();
	if (cls(h)) {
		if (!role || !child_by(server_el("ROLES"), "R", "i", role)) set_err(h, "Роль '%s' не найдена", role ? role : "");
		else {
			xmlNodePtr ra = child_by(h->node, "RA", "r", role);
			char *v = xprintf("%d", level);
			if (!ra) xmlSetProp(ra = xmlNewChild(h->node, NULL, BAD_CAST "RA", NULL), BAD_CAST "r", BAD_CAST role);
			xmlSetProp(ra, BAD_CAST "a", BAD_CAST v);
			free(v);
			r = 1;
		}
	}
	qc_unlock();
	free(role);
	return r;
}

/* For a role id: the level set on the class (-1 when none is); for a user id: what the user gets. */
EXPORT int QUALENIXClass_get_access(item *h, const uint16_t *wid)
{
	char *id = u8(wid);
	int r = -1;
	qc_lock();
	if (cls(h) && id) {
		xmlNodePtr u = child_by(server_el("USERS"), "U", "i", id), ra = child_by(h->node, "RA", "r", id);
		if (ra) r = atoi(attr(ra, "a"));
		else if (u) {
			xmlNodePtr saved = g_user;
			g_user = u;
			r = access_of(h->node);
			g_user = saved;
		}
	}
	qc_unlock();
	free(id);
	return r;
}

/* Backup: every saved or removed object and every saved class keeps its earlier version as a HIST
 * entry (d, t, u, k). */
static void each_hist(xmlNodePtr c, void (*fn)(xmlNodePtr o, xmlNodePtr hst, void *ctx), void *ctx)
{
	xmlNodePtr o, hst;
	for (o = c->children; o; o = o->next)
		if (is_el(o, "HIST")) fn(c, o, ctx);
		else if (is_el(o, "O"))
			for (hst = o->children; hst; hst = hst->next)
				if (is_el(hst, "HIST")) fn(o, hst, ctx);
	for (hst = server_el("TRASH")->children; hst; hst = hst->next)
		if (is_el(hst, "O") && !strcmp(attr(hst, "c"), attr(c, "i"))) {
			xmlNodePtr e;
			for (e = hst->children; e; e = e->next)
				if (is_el(e, "HIST")) fn(hst, e, ctx);
		}
}

static void add_folder(xmlNodePtr o, xmlNodePtr hst, void *ctx)
{
	xmlNodePtr x = ctx;
	(void)o;
	if (!child_by(x, "DIR", "Name", attr(hst, "d")))
		xmlSetProp(xmlNewChild(x, NULL, BAD_CAST "DIR", NULL), BAD_CAST "Name", BAD_CAST attr(hst, "d"));
}

EXPORT void *QUALENIXClass_get_backup_folders(item *h)
{
	char *r = NULL;
	qc_lock();
	if (cls(h)) {
		xmlNodePtr x = xmlNewNode(NULL, BAD_CAST "X");
		each_hist(h->node, add_folder, x);
		r = node_xml(x);
		xmlFreeNode(x);
	}
	qc_unlock();
	return sb_own(r);
}

struct info_ctx { xmlNodePtr data; const char *mask; int types; };

static void add_info(xmlNodePtr o, xmlNodePtr hst, void *p)
{
	struct info_ctx *c = p;
	xmlNodePtr r;
	if (!mask_match(c->mask, attr(hst, "d")) || (c->types && !(c->types & atoi(attr(hst, "k"))))) return;
	r = xmlNewChild(c->data, NULL, BAD_CAST "R", NULL);
	xmlSetProp(r, BAD_CAST "k", BAD_CAST attr(hst, "k"));
	xmlSetProp(r, BAD_CAST "o", BAD_CAST attr(o, "i"));
	xmlSetProp(r, BAD_CAST "i", BAD_CAST attr(hst, "i"));
	xmlSetProp(r, BAD_CAST "d", BAD_CAST attr(hst, "d"));
	xmlSetProp(r, BAD_CAST "t", BAD_CAST attr(hst, "t"));
	xmlSetProp(r, BAD_CAST "u", BAD_CAST attr(hst, "u"));
}

/* <DATASET><METADATA>ATTR per column</METADATA><DATA><R k o i d t u/></DATA></DATASET>: k is the kind
 * (see add_history), o the object's or the class's id; the client reads a data set's columns from METADATA. */
EXPORT void *QUALENIXClass_get_backup_info(item *h, const uint16_t *wmask, int types)
{
	static const char *const cols[][2] = { { "d", "Дата" }, { "t", "Время" }, { "u", "Пользователь" },
		{ "o", "Объект" }, { "i", "Изменение" }, { "k", "Вид" } };
	char *mask = u8(wmask), *r = NULL;
	size_t n;
	qc_lock();
	if (cls(h)) {
		xmlNodePtr x = xmlNewNode(NULL, BAD_CAST "DATASET"), m = xmlNewChild(x, NULL, BAD_CAST "METADATA", NULL);
		for (n = 0; n < sizeof cols / sizeof cols[0]; n++) {
			xmlNodePtr a = xmlNewChild(m, NULL, BAD_CAST "ATTR", NULL);
			xmlSetProp(a, BAD_CAST "Name", BAD_CAST cols[n][0]);
			xmlSetProp(a, BAD_CAST "Label", BAD_CAST cols[n][1]);
			xmlSetProp(a, BAD_CAST "Type", BAD_CAST "string");
		}
		struct info_ctx c = { xmlNewChild(x, NULL, BAD_CAST "DATA", NULL), mask, types };
		each_hist(h->node, add_info, &c);
		r = node_xml(x);
		xmlFreeNode(x);
	}
	qc_unlock();
	free(mask);
	return sb_own(r);
}

struct find_ctx { const char *dir, *id; xmlNodePtr found; };

static void find_hist(xmlNodePtr o, xmlNodePtr hst, void *p)
{
	struct find_ctx *c = p;
	(void)o;
	if (!strcmp(attr(hst, "i"), c->id) && (!c->dir || !*c->dir || !strcmp(attr(hst, "d"), c->dir))) c->found = hst;
}

static xmlNodePtr hist(xmlNodePtr cl, const char *dir, const char *id)
{
	struct find_ctx c = { dir, id, NULL };
	each_hist(cl, find_hist, &c);
	return c.found;
}

/* One entry's object XML; several ids (separated by ';' or spaces) give <X>...</X>. */
EXPORT void *QUALENIXClass_get_backup_item_xml(item *h, const uint16_t *wdir, int type, const uint16_t *wids)
{
	char *dir = u8(wdir), *ids = u8(wids), *r = NULL, *tok, *save = NULL;
	(void)type;
	qc_lock();
	if (cls(h) && ids) {
		xmlNodePtr x = xmlNewNode(NULL, BAD_CAST "X");
		int n = 0;
		for (tok = strtok_r(ids, " ;", &save); tok; tok = strtok_r(NULL, " ;", &save)) {
			xmlNodePtr e = hist(h->node, dir, tok);
			xmlNodePtr v = e ? (obj_xml(e) ? obj_xml(e) : class_xml(e)) : NULL;
			if (v) { xmlAddChild(x, xmlCopyNode(v, 1)); n++; }
		}
		if (n == 1) r = node_xml(x->children);
		else if (n > 1) r = node_xml(x);
		else set_err(h, "Изменение не найдено");
		xmlFreeNode(x);
	}
	qc_unlock();
	free(dir);
	free(ids);
	return sb_own(r);
}

/* An entry as an object handle (read-only: its node is the HIST entry). */
EXPORT item *QUALENIXClass_get_backup_object(item *h, const uint16_t *wdir, int type, const uint16_t *wid)
{
	char *dir = u8(wdir), *id = u8(wid);
	item *r = NULL;
	(void)type;
	qc_lock();
	if (cls(h) && id) {
		xmlNodePtr e = hist(h->node, dir, id);
		if (e) r = hnew(T_OBJECT, e); else set_err(h, "Изменение не найдено");
	}
	qc_unlock();
	free(dir);
	free(id);
	return r;
}

/* ---------- QUALENIXObject_ ---------- */

static xmlNodePtr obj(item *h)
{
	if (!hcheck(h) || h->type != T_OBJECT) return NULL;
	if (!alive(h->node)) { set_err(h, "Объект удалён"); return NULL; }
	return h->node;
}

static int save(item *h, const uint16_t *wxml)
{
	char *xml = u8(wxml), *err = NULL;
	int r = 0;
	qc_lock();
	if (obj(h)) {
		char *was = is_el(h->node, "O") && obj_listed(h->node) ? obj_pack(h->node->parent, h->node) : NULL;
		if (!is_el(h->node, "O")) set_err(h, "Версию из истории сохранить нельзя");
		else if ((r = obj_store(h->node, xml, 1, &err))) {
			int was_new = !strcmp(attr(h->node, "new"), "1");
			set_attr(h->node, "new", NULL);
			clear_err(h);
			changed_object(h->node->parent, h->node, was_new ? EV_CREATE : EV_UPDATE, was_new ? "OnAfterCreate" : "OnAfterSave", was);
		}
		else set_err(h, "%s", err);
		free(was);
	}
	qc_unlock();
	free(xml);
	free(err);
	return r;
}

EXPORT int QUALENIXObject_save(item *h, const uint16_t *xml) { return save(h, xml); }
EXPORT int QUALENIXObject_save_2(item *h, const uint16_t *xml, int version) { (void)version; return save(h, xml); }

EXPORT void *QUALENIXObject_get_xml(item *h)
{
	char *s = NULL;
	qc_lock();
	if (obj(h) && obj_xml(h->node)) s = node_xml(obj_xml(h->node));
	qc_unlock();
	return sb_own(s);
}

EXPORT int QUALENIXObject_remove_2(item *h, int force)
{
	int r = 0;
	(void)force;
	qc_lock();
	if (obj(h)) r = is_el(h->node, "O") ? remove_object(h, h->node->parent, h->node) : 0;
	qc_unlock();
	return r;
}

EXPORT void *QUALENIXObject_get_status(item *h) { (void)h; return sb(""); }

EXPORT item *QUALENIXObject_root_folder(item *h)
{
	item *r = NULL;
	qc_lock();
	if (obj(h) && is_el(h->node, "O")) r = hwrap(root_folder(h->node));
	qc_unlock();
	return r;
}

/* The object's history: <X><U i d t u k/>...</X>. */
EXPORT void *QUALENIXObject_get_updates(item *h)
{
	char *r = NULL;
	qc_lock();
	if (obj(h)) {
		xmlNodePtr x = xmlNewNode(NULL, BAD_CAST "X"), e;
		for (e = h->node->children; e; e = e->next)
			if (is_el(e, "HIST")) {
				xmlNodePtr u = xmlNewChild(x, NULL, BAD_CAST "U", NULL);
				const char *names[] = { "i", "d", "t", "u", "k", NULL };
				int k;
				for (k = 0; names[k]; k++) xmlSetProp(u, BAD_CAST names[k], BAD_CAST attr(e, names[k]));
			}
		r = node_xml(x);
		xmlFreeNode(x);
	}
	qc_unlock();
	return sb_own(r);
}

static item *move_copy(item *h, item *to, int copy)
{
	item *r = NULL;
	qc_lock();
	if (obj(h) && is_el(h->node, "O")) {
		if (!hcheck(to) || to->type != T_CLASS || !alive(to->node)) set_err(h, "Класс назначения не найден");
		else {
			xmlNodePtr from = h->node->parent, o;
			if (copy) {
				char *err = NULL, *xml = node_xml(obj_xml(h->node));
				o = obj_create(to->node, xml, 1, &err);
				if (!o) set_err(h, "%s", err);
				free(err);
				free(xml);
			}
			else {
				o = h->node;
				xmlUnlinkNode(o);
				xmlAddChild(to->node, o);
				fire_update(from, EV_CHANGE_DATA, attr(o, "i"));
			}
			if (o) {
				fire_update(to->node, EV_CHANGE_DATA, attr(o, "i"));
				r = hwrap(o);
			}
		}
	}
	qc_unlock();
	return r;
}

EXPORT item *QUALENIXObject_move_to(item *h, item *to) { return move_copy(h, to, 0); }
EXPORT item *QUALENIXObject_copy_to(item *h, item *to) { return move_copy(h, to, 1); }

/* Per-user access to an object: UA children naming the user's id (looked up by name or id). */
static int user_access(item *h, const uint16_t *wname, int op)
{
	char *name = u8(wname);
	int r = 0;
	qc_lock();
	if (obj(h) && name) {
		xmlNodePtr u = child_by(server_el("USERS"), "U", "n", name);
		if (!u) u = child_by(server_el("USERS"), "U", "i", name);
		if (!u) set_err(h, "Пользователь '%s' не найден", name);
		else {
			xmlNodePtr ua = child_by(h->node, "UA", "u", attr(u, "i"));
			if (op == 0) r = ua != NULL || atoi(attr(u, "type")) > 0;
			else if (op == 1) { if (!ua) xmlSetProp(xmlNewChild(h->node, NULL, BAD_CAST "UA", NULL), BAD_CAST "u", BAD_CAST attr(u, "i")); r = 1; }
			else { if (ua) { xmlUnlinkNode(ua); xmlFreeNode(ua); } r = 1; }
		}
	}
	qc_unlock();
	free(name);
	return r;
}

EXPORT int QUALENIXObject_check_user_access(item *h, const uint16_t *n) { return user_access(h, n, 0); }
EXPORT int QUALENIXObject_add_user_access(item *h, const uint16_t *n) { return user_access(h, n, 1); }
EXPORT int QUALENIXObject_remove_user_access(item *h, const uint16_t *n) { return user_access(h, n, 2); }

EXPORT int QUALENIXObject_is_readonly(item *h)
{
	int r = 0;
	qc_lock();
	if (obj(h)) r = !is_el(h->node, "O") || access_of(h->node) < 3;
	qc_unlock();
	return r;
}

EXPORT int QUALENIXObject_is_inbase(item *h)
{
	int r = 0;
	qc_lock();
	if (obj(h)) r = obj_listed(h->node);
	qc_unlock();
	return r;
}

/* ---------- packs and indexes ---------- */

/* Whether the object passes the class's filter (an XPath predicate on its OBJECT; none: all pass). */
static int passes(xmlNodePtr o, const char *f)
{
	char *err = NULL, *e;
	xmlXPathObjectPtr r;
	int ok;
	if (!f) return 1;
	e = xprintf("self::*[%s]", f);
	r = eval_xpath(g_store, obj_xml(o), e, &err);
	ok = r && r->type == XPATH_NODESET && r->nodesetval && r->nodesetval->nodeNr > 0;
	if (r) xmlXPathFreeObject(r);
	free(err);
	free(e);
	return ok;
}

/* The objects of the class in the packs the mask admits that pass the filter f, as one <PACK Name=mask> document. */
static xmlDocPtr pack_doc(xmlNodePtr c, const char *mask, const char *user, const char *f)
{
	xmlDocPtr d = xmlNewDoc(BAD_CAST "1.0");
	xmlNodePtr p = xmlNewNode(NULL, BAD_CAST "PACK"), o;
	d->encoding = xmlStrdup(BAD_CAST "UTF-8");
	xmlDocSetRootElement(d, p);
	xmlSetProp(p, BAD_CAST "Name", BAD_CAST (mask ? mask : "*"));
	xmlSetProp(p, BAD_CAST "cid", BAD_CAST attr(c, "i"));
	for (o = c->children; o; o = o->next)
		if (obj_listed(o) && in_pack(c, o, mask) && user_mask_ok(o, user) && passes(o, f))
			xmlAddChild(p, xmlDocCopyNode(obj_xml(o), d, 1));
	return d;
}

/* A query libxml2 does not evaluate goes to the XML library's stand-in (libfastxmlparser.so, beside this library),
 * which evaluates the client's XPath 2.0 / XQuery forms, over a copy of the document; NULL where it fails too. */
static char *xml_lib_query(xmlDocPtr d, const char *xq)
{
	static void *lib;
	Dl_info info;
	char *r = NULL;
	if (!lib && dladdr((void *)xml_lib_query, &info) && info.dli_fname && strrchr(info.dli_fname, '/')) {
		char *path = xprintf("%.*s/libfastxmlparser.so", (int)(strrchr(info.dli_fname, '/') - info.dli_fname), info.dli_fname);
		lib = dlopen(path, RTLD_NOW);
		free(path);
	}
	if (lib) {
		void *(*create)(void) = dlsym(lib, "XMLDocument_create");
		int32_t (*load)(void *, const uint16_t *) = dlsym(lib, "XMLDocument_loadXML");
		void *(*xquery)(void *, void *, const uint16_t *) = dlsym(lib, "XMLNode_xquery");
		const uint16_t *(*text)(void *) = dlsym(lib, "XMLBuffer_c_str");
		void (*release_text)(void *) = dlsym(lib, "XMLBuffer_release");
		void (*release)(void *, void *) = dlsym(lib, "XMLNode_release");
		char *xml = node_xml(xmlDocGetRootElement(d));
		uint16_t *wxml = u16(xml), *wxq = u16(xq);
		void *doc = create(), *b = load(doc, wxml) ? xquery(NULL, doc, wxq) : NULL;
		r = b ? u8(text(b)) : NULL;
		if (b) release_text(b);
		release(NULL, doc);
		free(xml); free(wxml); free(wxq);
	}
	return r;
}

static char *query_doc(item *h, xmlDocPtr d, const char *xq)
{
	char *err = NULL, *r = NULL;
	xmlXPathObjectPtr res = eval_xpath(d, (xmlNodePtr)d, xq, &err);
	if (res) { r = xpath_result_string(res); xmlXPathFreeObject(res); }
	else r = xml_lib_query(d, xq);
	if (r) clear_err(h);
	else set_err(h, "%s", err);
	free(err);
	return r;
}

EXPORT void *QUALENIXPack_xquery(item *h, const uint16_t *wxq)
{
	char *xq = u8(wxq), *r = NULL;
	qc_lock();
	if (hcheck(h) && h->type == T_PACK && alive(h->node)) {
		xmlDocPtr d = pack_doc(h->node, h->s1, NULL, NULL);
		r = query_doc(h, d, xq);
		xmlFreeDoc(d);
	}
	qc_unlock();
	free(xq);
	return sb_own(r);
}

EXPORT void *QUALENIXPack_get_xml(item *h)
{
	char *r = NULL;
	qc_lock();
	if (hcheck(h) && h->type == T_PACK && alive(h->node)) {
		xmlDocPtr d = pack_doc(h->node, h->s1, NULL, NULL);
		r = node_xml(xmlDocGetRootElement(d));
		xmlFreeDoc(d);
	}
	qc_unlock();
	return sb_own(r);
}

EXPORT void *QUALENIXPack_get_status(item *h) { (void)h; return sb(""); }

static int by_name(const void *a, const void *b)
{
	xmlNodePtr x = *(xmlNodePtr *)a, y = *(xmlNodePtr *)b;
	return strcmp(attr(x, "name"), attr(y, "name"));
}

/* The "Names" index: <X cid><V name oid/>...</X>, sorted by name; a name is @name, else the
 * class's name expression (the query's "else (...)") when libxml2 can evaluate it. */
static char *names_index(xmlNodePtr c, const char *mask, const char *user, const char *xq, const char *f)
{
	xmlNodePtr x = xmlNewNode(NULL, BAD_CAST "X"), o, *vs = NULL;
	char *xname = NULL, *r;
	const char *e = xq ? strstr(xq, "else (") : NULL;
	int n = 0, i;
	if (e) {
		const char *end = strstr(e, "))");
		if (end) xname = strndup(e + 6, end - e - 6);
	}
	xmlSetProp(x, BAD_CAST "cid", BAD_CAST attr(c, "i"));
	for (o = c->children; o; o = o->next) {
		xmlNodePtr v, ox;
		const char *nm;
		char *calc = NULL;
		if (!obj_listed(o) || !in_pack(c, o, mask) || !user_mask_ok(o, user) || !passes(o, f)) continue;
		ox = obj_xml(o);
		nm = attr(ox, "name");
		if (!*nm && xname) {
			char *err = NULL;
			xmlXPathObjectPtr res = eval_xpath(g_store, ox, xname, &err);
			if (res) { xmlChar *s = xmlXPathCastToString(res); calc = strdup((char *)s); xmlFree(s); xmlXPathFreeObject(res); }
			free(err);
		}
		v = xmlNewNode(NULL, BAD_CAST "V");
		xmlSetProp(v, BAD_CAST "name", BAD_CAST (calc ? calc : nm));
		xmlSetProp(v, BAD_CAST "oid", BAD_CAST attr(o, "i"));
		free(calc);
		vs = realloc(vs, (n + 1) * sizeof *vs);
		vs[n++] = v;
	}
	qsort(vs, n, sizeof *vs, by_name);
	for (i = 0; i < n; i++) xmlAddChild(x, vs[i]);
	free(vs);
	free(xname);
	r = node_xml(x);
	xmlFreeNode(x);
	return r;
}

static const char *base_name(const char *name)
{
	const char *s = name ? strrchr(name, '\\') : NULL;
	if (!s && name) s = strrchr(name, '/');
	return s ? s + 1 : (name ? name : "");
}

/* The class's filter, which the client puts on every PACK/OBJECT of an index's query (Class.GetIndex): the query
 * without it, the filter in *f; a query with no such filter (or one libxml2 can't compile) stays, *f NULL. */
static char *unfilter(const char *xq, char **f)
{
	const char *s = strstr(xq, "PACK/OBJECT["), *e, *p;
	char *pat, *r, *w, q = 0;
	int depth = 0, all = 0, with = 0;
	xmlXPathCompExprPtr c;
	*f = NULL;
	if (!s) return xstrdup(xq);
	for (e = s += 11; *e; e++)
		if (q) { if (*e == q) q = 0; }
		else if (*e == '\'' || *e == '"') q = *e;
		else if (*e == '[') depth++;
		else if (*e == ']' && !--depth) break;
	if (!*e) return xstrdup(xq);
	pat = xprintf("PACK/OBJECT%.*s", (int)(e + 1 - s), s);
	for (p = xq; (p = strstr(p, "PACK/OBJECT")); p += 11) all++;
	for (p = xq; (p = strstr(p, pat)); p += strlen(pat)) with++;
	r = xprintf("self::*%.*s", (int)(e + 1 - s), s);
	c = all == with ? xmlXPathCompile(BAD_CAST r) : NULL;
	free(r);
	if (!c) { free(pat); return xstrdup(xq); }
	xmlXPathFreeCompExpr(c);
	*f = strndup(s + 1, e - s - 1);
	w = r = malloc(strlen(xq) + 1);
	for (p = xq; *p; )
		if (!strncmp(p, pat, strlen(pat))) { memcpy(w, "PACK/OBJECT", 11); w += 11; p += strlen(pat); }
		else *w++ = *p++;
	*w = 0;
	free(pat);
	return r;
}

/* An index's XML: its query over its pack document (a union or cascade index: over its source
 * index's XML, kept in s4 of the handle that made it); the objects are those that pass the class's filter. */
static char *index_xml(item *h)
{
	xmlDocPtr d;
	char *f, *xq = unfilter(h->s2, &f), *r;
	if (!strcmp(base_name(h->s1), "Names") && (!xq[0] || strstr(xq, "//PACK/OBJECT")))
		r = names_index(h->node, h->s3, h->s4, xq[0] ? xq : NULL, f);
	/* The Grid and Tree queries (element x { for $a in //PACK/OBJECT group by $a/@oid return
	 * element O {...} }) get the objects with their stored values: computed fields are not evaluated. */
	else if (!xq[0] || !strcmp(xq, "*") || ((!strcmp(base_name(h->s1), "Grid") || !strcmp(base_name(h->s1), "Tree"))
	                                          && strstr(xq, "for $a in //PACK/OBJECT group by $a/@oid"))) {
		d = pack_doc(h->node, h->s3, h->s4, f);
		r = node_xml(xmlDocGetRootElement(d));
		xmlFreeDoc(d);
	}
	else {
		d = pack_doc(h->node, h->s3, h->s4, f);
		r = query_doc(h, d, xq);
		xmlFreeDoc(d);
		if (r && *r != '<') {
			char *w = xprintf("<X>%s</X>", r);
			free(r);
			r = w;
		}
	}
	free(xq);
	free(f);
	return r;
}

static item *index_of(item *h) { return hcheck(h) && h->type == T_INDEX && alive(h->node) ? h : NULL; }

EXPORT void *QUALENIXIndex_get_xml(item *h)
{
	char *r = NULL;
	qc_lock();
	if (index_of(h)) r = index_xml(h);
	qc_unlock();
	return sb_own(r);
}

EXPORT void *QUALENIXIndex_get_xml_files(item *h) { return QUALENIXIndex_get_xml(h); }

/* The index's XML as a document; NULL when there is none, with the error set when it does not parse. */
static xmlDocPtr index_doc(item *h)
{
	char *src = index_xml(h);
	xmlDocPtr d = src ? xmlReadMemory(src, (int)strlen(src), NULL, "UTF-8", XML_PARSE_NOBLANKS) : NULL;
	if (src && !d) set_err(h, "Индекс не является XML");
	free(src);
	return d;
}

static char *index_query(item *h, const char *xq)
{
	char *r = NULL;
	xmlDocPtr d = index_doc(h);
	if (d) { r = query_doc(h, d, xq); xmlFreeDoc(d); }
	return r;
}

EXPORT void *QUALENIXIndex_xquery(item *h, const uint16_t *wxq)
{
	char *xq = u8(wxq), *r = NULL;
	qc_lock();
	if (index_of(h)) r = index_query(h, xq);
	qc_unlock();
	free(xq);
	return sb_own(r);
}

EXPORT void *QUALENIXIndex_xquery_2(item *h, const uint16_t *wxq, uint32_t timeout)
{
	(void)timeout;
	return QUALENIXIndex_xquery(h, wxq);
}

EXPORT int QUALENIXIndex_refresh(item *h, int force) { (void)force; return index_of(h) != NULL; }
EXPORT void *QUALENIXIndex_status(item *h) { (void)h; return sb(""); }

EXPORT item *QUALENIXIndex_get_index(item *h, const uint16_t *wname, const uint16_t *wxq, const uint16_t *wmask)
{
	char *name = u8(wname), *xq = u8(wxq), *mask = u8(wmask), *full;
	item *r = NULL;
	qc_lock();
	if (index_of(h)) {
		full = xprintf("%s\\%s", h->s1, name ? name : "");
		r = index_new(h->node, full, xq, mask && *mask ? mask : h->s3, h->s4);
		free(full);
	}
	qc_unlock();
	free(name); free(xq); free(mask);
	return r;
}

EXPORT vlist *QUALENIXIndex_get_indexes(item *h) { (void)h; return vl_new(); }

/* The index's rows (its root's children) whose oid is among ids: the found rows the client loads. */
static char *index_rows(item *h, char *ids)
{
	char *r;
	xmlDocPtr d = index_doc(h);
	xmlBufferPtr b = xmlBufferCreate();
	xmlNodePtr n;
	if (d && xmlDocGetRootElement(d))
		for (n = xmlDocGetRootElement(d)->children; n; n = n->next)
			if (n->type == XML_ELEMENT_NODE && *attr(n, "oid") && strstr(ids, attr(n, "oid"))) xmlNodeDump(b, d, n, 0, 0);
	r = strdup((const char *)xmlBufferContent(b));
	xmlBufferFree(b);
	if (d) xmlFreeDoc(d);
	free(ids);
	return r;
}

EXPORT void *QUALENIXIndex_search_2(item *h, const uint16_t *wphrase, int all)
{
	char *phrase = u8(wphrase), *r = NULL;
	qc_lock();
	if (index_of(h)) r = index_rows(h, search(h->node, phrase, h->s3, all));
	qc_unlock();
	free(phrase);
	return sb_own(r);
}

/* A union or cascade index runs its query over this index's XML (evaluated as query_doc does). */
static item *derived_index(item *h, const char *name, const char *xq, const char *mask)
{
	item *r;
	char *res;
	xmlDocPtr d = index_doc(h);
	if (!d) return NULL;
	res = query_doc(h, d, xq);
	xmlFreeDoc(d);
	if (!res) return NULL;
	free(res);
	r = index_new(h->node, name, "", mask ? mask : h->s3, h->s4);
	free(r->s2);
	r->s2 = xstrdup(xq);
	return r;
}

EXPORT item *QUALENIXIndex_get_index_union(item *h, const uint16_t *wname, const uint16_t *wxq)
{
	char *name = u8(wname), *xq = u8(wxq);
	item *r = NULL;
	qc_lock();
	if (index_of(h)) r = derived_index(h, name, xq, NULL);
	qc_unlock();
	free(name); free(xq);
	return r;
}

EXPORT item *QUALENIXIndex_get_index_cascade(item *h, const uint16_t *wname, const uint16_t *wxq, const uint16_t *wmask)
{
	char *name = u8(wname), *xq = u8(wxq), *mask = u8(wmask);
	item *r = NULL;
	qc_lock();
	if (index_of(h)) r = derived_index(h, name, xq, mask);
	qc_unlock();
	free(name); free(xq); free(mask);
	return r;
}

EXPORT int QUALENIXIndex_get_refresh_delay(item *h)
{
	int r = 0;
	qc_lock();
	if (index_of(h)) r = h->progress;
	qc_unlock();
	return r;
}

EXPORT int QUALENIXIndex_set_refresh_delay(item *h, uint32_t delay)
{
	qc_lock();
	if (index_of(h)) h->progress = (int)delay;
	qc_unlock();
	return index_of(h) != NULL;
}

/* ---------- users and roles ---------- */

static xmlNodePtr who(item *h) { return hcheck(h) && (h->type == T_USER || h->type == T_ROLE) ? h->node : NULL; }

EXPORT int QUALENIXUser_get_online(item *h)
{
	int r = 0;
	qc_lock();
	if (who(h)) r = !strcmp(attr(h->node, "online"), "1");
	qc_unlock();
	return r;
}

static item *object_of(xmlNodePtr n)
{
	return *attr(n, "o") ? hwrap(find_desc(local_host(), "O", "i", attr(n, "o"))) : NULL;
}

EXPORT item *QUALENIXUser_get_object(item *h)
{
	item *r = NULL;
	qc_lock();
	if (who(h)) r = object_of(h->node);
	qc_unlock();
	return r;
}

EXPORT uint32_t QUALENIXUser_get_type(item *h)
{
	uint32_t r = 0;
	qc_lock();
	if (who(h)) r = (uint32_t)atoi(attr(h->node, "type"));
	qc_unlock();
	return r;
}

EXPORT void *QUALENIXUser_get_email(item *h)
{
	void *r = NULL;
	qc_lock();
	if (who(h)) r = sb(attr(h->node, "email"));
	qc_unlock();
	return r;
}

EXPORT void *QUALENIXUser_get_category(item *h)
{
	void *r = NULL;
	qc_lock();
	if (who(h)) r = sb(attr(h->node, "category"));
	qc_unlock();
	return r;
}

EXPORT item *QUALENIXRole_get_object(item *h) { return QUALENIXUser_get_object(h); }

EXPORT int QUALENIXRole_is_readonly(item *h)
{
	int r = 0;
	qc_lock();
	if (who(h)) r = !strcmp(attr(h->node, "readonly"), "1");
	qc_unlock();
	return r;
}

EXPORT int QUALENIXRole_user_count(item *h)
{
	int r = 0;
	xmlNodePtr m;
	qc_lock();
	if (who(h))
		for (m = h->node->children; m; m = m->next)
			if (is_el(m, "M")) r++;
	qc_unlock();
	return r;
}

EXPORT void QUALENIXRole_add_user(item *h, item *user)
{
	qc_lock();
	if (who(h) && hcheck(user) && user->type == T_USER && !child_by(h->node, "M", "u", attr(user->node, "i")))
		xmlSetProp(xmlNewChild(h->node, NULL, BAD_CAST "M", NULL), BAD_CAST "u", BAD_CAST attr(user->node, "i"));
	qc_unlock();
}

EXPORT void QUALENIXRole_remove_user(item *h, item *user)
{
	qc_lock();
	if (who(h) && hcheck(user)) {
		xmlNodePtr m = child_by(h->node, "M", "u", attr(user->node, "i"));
		if (m) { xmlUnlinkNode(m); xmlFreeNode(m); }
	}
	qc_unlock();
}
