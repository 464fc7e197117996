/*
 * Stand-in for the application server's client library (qualenixClient.dll); there is no real
 * server behind it. This file: the QUALENIXItem_ entry points every handle answers (ids and
 * FullIds, owner, find_item by path, config items, users and roles, commands, update callbacks).
 */
#define _GNU_SOURCE
#include "qc.h"
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

EXPORT void QUALENIXItem_add(item *h)
{
	qc_lock();
	if (hcheck(h)) h->refs++;
	qc_unlock();
}

EXPORT void QUALENIXItem_release(item *h)
{
	qc_lock();
	if (hcheck(h) && --h->refs <= 0) {
		qc_unlink(h);
		free(h->error); free(h->s1); free(h->s2); free(h->s3); free(h->s4);
		free(h);
	}
	qc_unlock();
}

static const char *obj_name(xmlNodePtr o)
{
	const char *n = attr(obj_xml(o), "name");
	return *n ? n : attr(o, "i");
}

EXPORT void *QUALENIXItem_get_id(item *h)
{
	void *r = NULL;
	qc_lock();
	if (hcheck(h)) {
		if (h->type == T_INDEX) r = sb(h->s1);
		else if (h->type == T_PACK) r = sb(h->s1);
		else if (h->type == T_SERVER) r = sb(attr(g_user, "i"));
		else if (h->type == T_FOLDER) r = sb(attr(h->node, "n"));
		else if (h->type != T_ASYNC) r = sb(attr(h->node, "i"));
	}
	qc_unlock();
	return r;
}

EXPORT void *QUALENIXItem_get_fullid(item *h)
{
	void *r = NULL;
	qc_lock();
	if (hcheck(h)) {
		char *f = full_id(h->node);
		if (h->type == T_INDEX) r = sb_own(xprintf("%s/I:%s", f, h->s1));
		else if (h->type == T_PACK) r = sb_own(xprintf("%s/P:%s", f, h->s1));
		else if (h->type != T_ASYNC) r = sb(f);
		free(f);
	}
	qc_unlock();
	return r;
}

EXPORT void *QUALENIXItem_get_name(item *h)
{
	void *r = NULL;
	qc_lock();
	if (hcheck(h)) {
		if (h->type == T_OBJECT) r = sb(obj_name(h->node));
		else if (h->type == T_INDEX || h->type == T_PACK) r = sb(h->s1);
		else if (h->type == T_SERVER) r = sb(attr(g_user, "n"));
		else if (h->type != T_ASYNC) r = sb(attr(h->node, "n"));
	}
	qc_unlock();
	return r;
}

EXPORT void *QUALENIXItem_get_label(item *h)
{
	void *r = NULL;
	qc_lock();
	if (hcheck(h)) {
		if (h->type == T_OBJECT) r = sb(attr(obj_xml(h->node), "label"));
		else if (h->type != T_INDEX && h->type != T_PACK && h->type != T_ASYNC && h->type != T_SERVER)
			r = sb(attr(h->node, "l"));
	}
	qc_unlock();
	return r;
}

EXPORT void *QUALENIXItem_get_subtype(item *h)
{
	void *r = NULL;
	qc_lock();
	if (hcheck(h)) {
		if (h->type == T_DOMAIN) r = sb(attr(h->node, "t"));
		else if (h->type == T_CLASS) r = sb(attr(class_xml(h->node), "Type"));
	}
	qc_unlock();
	return r;
}

EXPORT const uint16_t *QUALENIXItem_get_error(item *h)
{
	const uint16_t *r = NULL;
	qc_lock();
	if (hcheck(h)) {
		if (!h->error && h->type != T_SERVER && !alive(h->node)) set_err(h, "Элемент удалён");
		r = h->error;
	}
	qc_unlock();
	return r;
}

EXPORT int QUALENIXItem_get_validate(item *h)
{
	int r = 0;
	qc_lock();
	if (hcheck(h)) r = h->type == T_SERVER ? h->progress : alive(h->node);
	qc_unlock();
	return r;
}

EXPORT int QUALENIXItem_get_type(item *h)
{
	int r;
	qc_lock();
	r = hcheck(h) ? h->type : 0;
	qc_unlock();
	return r;
}

/* Access level (AccessLevel: 0 None ... 6 Admin): administrators get 6; others the best level
 * a role of theirs holds on the class or its owners (RA elements), else read (2). */
int access_of(xmlNodePtr n)
{
	xmlNodePtr roles, r, c;
	int best = -1;
	if (!g_logged_in || !g_user) return 0;
	if (atoi(attr(g_user, "type")) > 0) return 6;
	roles = server_el("ROLES");
	for (c = n; c && c->type == XML_ELEMENT_NODE && best < 0; c = c->parent)
		for (r = roles->children; r; r = r->next)
			if (child_by(r, "M", "u", attr(g_user, "i"))) {
				xmlNodePtr ra = child_by(c, "RA", "r", attr(r, "i"));
				if (ra && atoi(attr(ra, "a")) > best) best = atoi(attr(ra, "a"));
			}
	return best < 0 ? 2 : best;
}

EXPORT int QUALENIXItem_get_access(item *h)
{
	int r = 0;
	qc_lock();
	if (hcheck(h)) r = access_of(h->node);
	qc_unlock();
	return r;
}

EXPORT int QUALENIXItem_is_has_childs(item *h)
{
	int r = 0;
	xmlNodePtr c;
	qc_lock();
	if (hcheck(h) && h->node) {
		xmlNodePtr n = h->node;
		if (h->type == T_DOMAIN) {
			xmlNodePtr rc = child_el(n, "C");
			r = child_el(n, "D") || (rc && child_el(rc, "C"));
		}
		else if (h->type == T_CLASS) r = child_el(n, "C") != NULL;
		else if (h->type == T_HOST) r = child_el(n, "D") != NULL;
		else if (h->type == T_FOLDER) {
			for (c = n->children; c; c = c->next)
				if (is_el(c, "DIR") || is_el(c, "F")) r = 1;
		}
	}
	qc_unlock();
	return r;
}

EXPORT item *QUALENIXItem_get_owner(item *h)
{
	item *r = NULL;
	qc_lock();
	if (hcheck(h) && h->node) {
		if (h->type == T_INDEX || h->type == T_PACK) r = hwrap(h->node);
		else if (h->type != T_HOST && h->type != T_SERVER && h->type != T_USER && h->type != T_ROLE)
			r = hwrap(item_owner(h->node));
	}
	qc_unlock();
	return r;
}

/* Resolves one "X:id" step from ctx. Hosts match by id or name ("*" is the local host); domains
 * and classes anywhere below the context's host; objects in the class and its subclasses. */
static xmlNodePtr step(xmlNodePtr ctx, const char *seg)
{
	xmlNodePtr root = xmlDocGetRootElement(g_store), base, r;
	const char *id = seg + 2;
	if (strlen(seg) < 2 || seg[1] != ':') return NULL;
	base = host_of(ctx);
	switch (seg[0]) {
	case 'H':
		if (!strcmp(id, "*")) return local_host();
		r = child_by(root, "H", "i", id);
		return r ? r : child_by(root, "H", "n", id);
	case 'D':
		if (!strcmp(id, "*")) return ctx;
		if (!base) base = local_host();
		return find_desc(is_el(ctx, "D") ? ctx : base, "D", "i", id) ?: find_desc(base, "D", "i", id);
	case 'C':
		if (!base) base = local_host();
		if (is_el(ctx, "D") || is_el(ctx, "C")) {
			xmlNodePtr dom = up_to(ctx, "D");
			if (is_el(ctx, "D") && (r = child_by(ctx, "C", "i", id))) return r;
			if ((r = find_desc(dom, "C", "i", id))) return r;
		}
		return find_desc(base, "C", "i", id) ?: find_desc(base, "C", "n", id);
	case 'O':
		if (is_el(ctx, "C")) return find_object(ctx, id);
		if (is_el(ctx, "O")) return find_object(ctx->parent, id);
		return NULL;
	case 'U':
		return child_by(server_el("USERS"), "U", "i", id);
	case 'R':
		return child_by(server_el("ROLES"), "R", "i", id);
	case 'F':
		return child_by(is_el(ctx, "DIR") ? ctx : root_folder(ctx), "DIR", "n", id);
	}
	return NULL;
}

xmlNodePtr resolve_path(xmlNodePtr from, const char *path)
{
	char *p, *seg, *save = NULL;
	xmlNodePtr ctx = from;
	if (!path) return NULL;
	if (!strncmp(path, "qualenix://", 11)) path += 11;
	if (*path == '/' || !strncmp(path, "H:", 2)) ctx = xmlDocGetRootElement(g_store);
	if (!strcmp(path, "localhost") || !strcmp(path, "/")) return !strcmp(path, "/") ? ctx : local_host();
	p = strdup(path);
	for (seg = strtok_r(p, "/", &save); seg && ctx; seg = strtok_r(NULL, "/", &save))
		ctx = step(ctx, seg);
	free(p);
	return strchr(path, ':') ? ctx : NULL;
}

EXPORT item *QUALENIXItem_find_item(item *h, const uint16_t *wpath)
{
	item *r = NULL;
	char *path = u8(wpath);
	qc_lock();
	if (hcheck(h)) {
		xmlNodePtr from = h->type == T_SERVER ? xmlDocGetRootElement(g_store) : h->node;
		xmlNodePtr n = alive(from) ? resolve_path(from, path) : NULL;
		if (n && alive(n) && type_of(n) != T_SERVER) { r = hwrap(n); clear_err(h); }
		else set_err(h, "Элемент '%s' не найден", path ? path : "");
	}
	qc_unlock();
	free(path);
	return r;
}

static int config_node(xmlNodePtr n)
{
	xmlNodePtr p;
	if (!(is_el(n, "H") || is_el(n, "D") || is_el(n, "C"))) return 0;
	for (p = n->parent; p && p->type == XML_ELEMENT_NODE; p = p->parent)
		if (!(is_el(p, "H") || is_el(p, "D") || is_el(p, "C") || is_el(p, "SERVER"))) return 0;
	return 1;
}

/* The client's sequence step "P/(A, B)R" (XPath 2.0) as the XPath 1.0 union "(P/A | P/B)R";
 * other forms are left as they are. */
static char *seq_step(const char *xq)
{
	const char *open = xq ? strstr(xq, "/(") : NULL, *p, *start;
	char *r;
	int depth = 0;
	size_t n;
	if (!open) return xstrdup(xq);
	n = strlen(xq) * 2 + 8;
	r = malloc(n);
	snprintf(r, n, "(");
	for (p = start = open + 2; *p; p++) {
		if (*p == '(' || *p == '[') depth++;
		else if ((*p == ')' || *p == ']') && depth) depth--;
		else if ((*p == ',' || *p == ')') && !depth) {
			const char *b = start;
			while (*b == ' ') b++;
			snprintf(r + strlen(r), n - strlen(r), "%s%.*s/%.*s", start == open + 2 ? "" : " | ",
				(int)(open - xq), xq, (int)(p - b), b);
			start = p + 1;
			if (*p == ')') break;
		}
	}
	if (!*p) { free(r); return xstrdup(xq); }
	snprintf(r + strlen(r), n - strlen(r), ")%s", p + 1);
	return r;
}

EXPORT vlist *QUALENIXItem_find_config_items(item *h, const uint16_t *wxq)
{
	vlist *l = NULL;
	char *xq = u8(wxq), *err, *q = seq_step(xq);
	free(xq);
	xq = q;
	qc_lock();
	if (hcheck(h)) {
		xmlNodePtr ctx = h->type == T_SERVER ? xmlDocGetRootElement(g_store) : h->node;
		xmlXPathObjectPtr r = eval_xpath(g_store, ctx, xq, &err);
		if (!r || r->type != XPATH_NODESET) set_err(h, "%s", err ? err : "результат не является списком элементов");
		else {
			int i;
			l = vl_new();
			for (i = 0; r->nodesetval && i < r->nodesetval->nodeNr; i++)
				if (config_node(r->nodesetval->nodeTab[i])) vl_item(l, r->nodesetval->nodeTab[i]);
		}
		if (r) xmlXPathFreeObject(r);
		free(err);
	}
	qc_unlock();
	free(xq);
	return l;
}

static void config_copy(xmlNodePtr src, xmlNodePtr dst)
{
	xmlNodePtr c;
	const char *names[] = { "i", "n", "l", "t", NULL };
	int k;
	for (k = 0; names[k]; k++)
		if (*attr(src, names[k])) xmlSetProp(dst, BAD_CAST names[k], BAD_CAST attr(src, names[k]));
	for (c = src->children; c; c = c->next)
		if (is_el(c, "H") || is_el(c, "D") || is_el(c, "C"))
			config_copy(c, xmlNewChild(dst, NULL, c->name, NULL));
}

/* The structure below an item: <H>, <D i t> and <C i> elements, as the client's queries expect. */
char *config_xml(xmlNodePtr n)
{
	xmlNodePtr copy = xmlNewNode(NULL, n->name);
	char *s;
	config_copy(n, copy);
	s = node_xml(copy);
	xmlFreeNode(copy);
	return s;
}

EXPORT vlist *QUALENIXItem_roles(item *h)
{
	vlist *l = vl_new();
	xmlNodePtr r;
	qc_lock();
	for (r = server_el("ROLES")->children; r; r = r->next)
		if (is_el(r, "R")) vl_item(l, r);
	qc_unlock();
	(void)h;
	return l;
}

EXPORT vlist *QUALENIXItem_users(item *h)
{
	vlist *l = vl_new();
	xmlNodePtr u;
	qc_lock();
	for (u = server_el("USERS")->children; u; u = u->next)
		if (is_el(u, "U")) vl_item(l, u);
	qc_unlock();
	(void)h;
	return l;
}

/* Users assigned to an item are its UA children; type 1 lists them, type 0 the others. */
EXPORT vlist *QUALENIXItem_get_typed_users(item *h, int type)
{
	vlist *l = vl_new();
	xmlNodePtr u;
	qc_lock();
	if (hcheck(h) && h->node)
		for (u = server_el("USERS")->children; u; u = u->next)
			if (is_el(u, "U") && (child_by(h->node, "UA", "u", attr(u, "i")) != NULL) == (type == 1))
				vl_item(l, u);
	qc_unlock();
	return l;
}

static int change_users(item *h, const uint16_t *wids, int add)
{
	char *ids = u8(wids), *tok, *save = NULL;
	int ok = 0;
	qc_lock();
	if (hcheck(h) && h->node && ids) {
		ok = 1;
		for (tok = strtok_r(ids, ";", &save); tok; tok = strtok_r(NULL, ";", &save)) {
			xmlNodePtr ua = child_by(h->node, "UA", "u", tok);
			if (!child_by(server_el("USERS"), "U", "i", tok)) { set_err(h, "Пользователь '%s' не найден", tok); ok = 0; continue; }
			if (add && !ua) xmlSetProp(xmlNewChild(h->node, NULL, BAD_CAST "UA", NULL), BAD_CAST "u", BAD_CAST tok);
			if (!add && ua) { xmlUnlinkNode(ua); xmlFreeNode(ua); }
		}
	}
	qc_unlock();
	free(ids);
	return ok;
}

EXPORT int QUALENIXItem_add_users(item *h, const uint16_t *ids) { return change_users(h, ids, 1); }
EXPORT int QUALENIXItem_remove_users(item *h, const uint16_t *ids) { return change_users(h, ids, 0); }

EXPORT void QUALENIXItem_set_on_update(item *h, update_cb cb)
{
	qc_lock();
	if (hcheck(h)) h->on_update = cb;
	qc_unlock();
}

static char *g_time_log;

static char *run_command(item *h, const char *cmd, const char *param)
{
	xmlNodePtr n = h->type == T_SERVER ? xmlDocGetRootElement(g_store) : h->node;
	(void)param;
	if (!cmd) cmd = "";
	if (!strcmp(cmd, "get_config") && (h->type == T_SERVER || h->type == T_HOST || h->type == T_DOMAIN || h->type == T_CLASS))
		return config_xml(n);
	if (!strcmp(cmd, "get_ability_extension"))
		return strdup("8"); /* HistorySupport: saved objects keep their earlier versions */
	if (!strcmp(cmd, "start_time_log")) {
		free(g_time_log);
		g_time_log = now_stamp(0);
		return strdup("");
	}
	if (!strcmp(cmd, "stop_time_log")) {
		char *now = now_stamp(0), *r = xprintf("<TIMELOG start=\"%s\" stop=\"%s\"/>", g_time_log ? g_time_log : now, now);
		free(now);
		free(g_time_log);
		g_time_log = NULL;
		return r;
	}
	set_err(h, "Команда '%s' не поддерживается", cmd);
	return NULL;
}

EXPORT void *QUALENIXItem_command(item *h, const uint16_t *wcmd)
{
	char *cmd = u8(wcmd), *r = NULL;
	qc_lock();
	if (hcheck(h)) r = run_command(h, cmd, NULL);
	qc_unlock();
	free(cmd);
	return sb_own(r);
}

EXPORT void *QUALENIXItem_command2(item *h, const uint16_t *wcmd, const uint16_t *wparam)
{
	char *cmd = u8(wcmd), *param = u8(wparam), *r = NULL;
	qc_lock();
	if (hcheck(h)) r = run_command(h, cmd, param);
	qc_unlock();
	free(cmd);
	free(param);
	return sb_own(r);
}

EXPORT int QUALENIXItem_run_server_method(item *h, const uint16_t *wmethod)
{
	char *m = u8(wmethod);
	qc_lock();
	if (hcheck(h)) set_err(h, "Метод '%s' не может быть выполнен: серверных методов здесь нет", m ? m : "");
	qc_unlock();
	free(m);
	return 0;
}
