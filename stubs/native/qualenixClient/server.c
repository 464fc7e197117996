/*
 * Stand-in for the application server's client library (qualenixClient.dll); there is no real
 * server behind it. This file: the process-wide TalriZa_ calls (start-up, sign-in, hosts), and the
 * QUALENIXHost_ and QUALENIXDomain_ entry points over the in-memory store. Sign-in stands for a
 * sign-in service: it accepts the users of the data file; QUALENIXHost_check_license always refuses.
 */
#define _GNU_SOURCE
#include "qc.h"
#include <stdlib.h>
#include <string.h>

static uint16_t *g_current_host;
static int g_autologin;
static int g_profile;
static server_event_cb g_server_event;

/* ---------- TalriZa_ ---------- */

EXPORT void TalriZa_init(void)
{
	qc_lock();
	qc_init_store();
	qc_unlock();
}

EXPORT void TalriZa_init_2(int length, const uint16_t **args)
{
	(void)length; (void)args;
	TalriZa_init();
}

EXPORT item *TalriZa_create(void)
{
	item *h;
	qc_lock();
	qc_init_store();
	h = hnew(T_SERVER, xmlDocGetRootElement(g_store));
	qc_unlock();
	return h;
}

/* The process is signed in while one of its server handles is (progress = 1 on a server handle). */
static void recount(void)
{
	extern item *qc_first(void);
	item *h;
	g_logged_in = 0;
	for (h = qc_first(); h; h = h->next)
		if (h->type == T_SERVER && h->progress) g_logged_in = 1;
	if (!g_logged_in && g_user) set_attr(g_user, "online", NULL);
}

EXPORT void TalriZa_destroy(void)
{
	qc_lock();
	recount();
	qc_unlock();
}

static int sign_in(item *h, xmlNodePtr u)
{
	if (!u) {
		set_err(h, "Неверное имя пользователя или пароль");
		return 0;
	}
	if (g_user && g_user != u) set_attr(g_user, "online", NULL);
	g_user = u;
	h->progress = 1;
	g_logged_in = 1;
	set_attr(u, "online", "1");
	clear_err(h);
	return 1;
}

static xmlNodePtr user_by(const char *a, const char *v)
{
	return v && *v ? child_by(server_el("USERS"), "U", a, v) : NULL;
}

EXPORT int TalriZa_login_2(item *h, const uint16_t *wuser, const uint16_t *wpassword)
{
	char *user = u8(wuser), *password = u8(wpassword);
	int r = 0;
	qc_lock();
	if (hcheck(h)) {
		xmlNodePtr u = user_by("n", user);
		r = sign_in(h, u && !strcmp(attr(u, "password"), password ? password : "") ? u : NULL);
	}
	qc_unlock();
	free(user);
	free(password);
	return r;
}

/* With no password the first argument is a sign-in token: the token of a user in the data file. */
EXPORT int TalriZa_login(item *h, const uint16_t *wuser, const uint16_t *wpassword)
{
	char *token;
	int r = 0;
	if (wpassword) return TalriZa_login_2(h, wuser, wpassword);
	token = u8(wuser);
	qc_lock();
	if (hcheck(h)) r = sign_in(h, user_by("token", token));
	qc_unlock();
	free(token);
	return r;
}

/* The sign-in dialog: no dialog here; it signs in the data file's user marked autologin, else its first. */
EXPORT int TalriZa_show_login_form(item *h, int force)
{
	int r = 0;
	(void)force;
	qc_lock();
	if (hcheck(h)) {
		xmlNodePtr u = user_by("autologin", "1");
		r = sign_in(h, u ? u : child_el(server_el("USERS"), "U"));
	}
	qc_unlock();
	return r;
}

EXPORT int TalriZa_logout(item *h)
{
	qc_lock();
	if (hcheck(h)) h->progress = 0;
	recount();
	qc_unlock();
	return 1;
}

EXPORT int TalriZa_change_password(item *h, const uint16_t *wold, const uint16_t *wnew)
{
	char *o = u8(wold), *n = u8(wnew);
	int r = 0;
	qc_lock();
	if (hcheck(h)) {
		if (!h->progress || !g_user) set_err(h, "Вход не выполнен");
		else if (strcmp(attr(g_user, "password"), o ? o : "")) set_err(h, "Неверный пароль");
		else { set_attr(g_user, "password", n ? n : ""); r = 1; }
	}
	qc_unlock();
	free(o);
	free(n);
	return r;
}

EXPORT int TalriZa_get_autologin(item *h) { (void)h; return g_autologin; }
EXPORT void TalriZa_set_autologin(item *h, int v) { (void)h; g_autologin = v ? 1 : 0; }
EXPORT item *TalriZa_start_transaction(item *h) { (void)h; return NULL; }

EXPORT item *TalriZa_get_host(item *h, const uint16_t *wid)
{
	char *id = u8(wid);
	item *r = NULL;
	qc_lock();
	if (hcheck(h)) {
		xmlNodePtr n = id ? resolve_path(xmlDocGetRootElement(g_store), !strncmp(id, "H:", 2) ? id : NULL) : NULL;
		if (!n && id) n = child_by(xmlDocGetRootElement(g_store), "H", "i", id);
		if (is_el(n, "H")) r = hwrap(n); else set_err(h, "Хост '%s' не найден", id ? id : "");
	}
	qc_unlock();
	free(id);
	return r;
}

EXPORT vlist *TalriZa_hosts(item *h)
{
	vlist *l = vl_new();
	xmlNodePtr n;
	(void)h;
	qc_lock();
	for (n = xmlDocGetRootElement(g_store)->children; n; n = n->next)
		if (is_el(n, "H")) vl_item(l, n);
	qc_unlock();
	return l;
}

EXPORT void TalriZa_set_current_host(item *h, const uint16_t *wid)
{
	char *id = u8(wid);
	(void)h;
	qc_lock();
	free(g_current_host);
	g_current_host = u16(id ? id : "");
	qc_unlock();
	free(id);
}

EXPORT const uint16_t *TalriZa_get_current_host(item *h)
{
	(void)h;
	qc_lock();
	if (!g_current_host) g_current_host = u16(attr(local_host(), "i"));
	qc_unlock();
	return g_current_host;
}

EXPORT void *TalriZa_find_servers(item *h)
{
	xmlNodePtr n, x = xmlNewNode(NULL, BAD_CAST "SERVERS");
	char *s;
	(void)h;
	qc_lock();
	for (n = xmlDocGetRootElement(g_store)->children; n; n = n->next)
		if (is_el(n, "H")) {
			xmlNodePtr e = xmlNewChild(x, NULL, BAD_CAST "H", NULL);
			xmlSetProp(e, BAD_CAST "i", BAD_CAST attr(n, "i"));
			xmlSetProp(e, BAD_CAST "n", BAD_CAST attr(n, "n"));
			xmlSetProp(e, BAD_CAST "address", BAD_CAST attr(n, "address"));
		}
	s = node_xml(x);
	xmlFreeNode(x);
	qc_unlock();
	return sb_own(s);
}

EXPORT void *TalriZa_get_host_owner_id(item *h)
{
	void *r;
	(void)h;
	qc_lock();
	r = sb(attr(local_host(), "i"));
	qc_unlock();
	return r;
}

EXPORT item *TalriZa_get_app_folder(item *h)
{
	item *r;
	(void)h;
	qc_lock();
	r = hwrap(root_folder(xmlDocGetRootElement(g_store)));
	qc_unlock();
	return r;
}

EXPORT void *TalriZa_get_user_appdir(void) { return sb(qc_cache_dir()); }
EXPORT void *TalriZa_get_shared_dir(void) { return sb(qc_cache_dir()); }

EXPORT item *TalriZa_get_system(item *h)
{
	item *r;
	(void)h;
	qc_lock();
	r = hwrap(find_desc(local_host(), "D", "i", "SYSTEM"));
	qc_unlock();
	return r;
}

/* The signed-in user's object: the object whose oid is the user's @o. */
EXPORT item *TalriZa_get_owner_object(item *h)
{
	item *r = NULL;
	(void)h;
	qc_lock();
	if (g_logged_in && g_user) r = hwrap(find_desc(local_host(), "O", "i", attr(g_user, "o")));
	qc_unlock();
	return r;
}

EXPORT void *TalriZa_get_IODAProfile(item *h) { (void)h; return &g_profile; }

EXPORT void *TalriZa_get_config(item *h)
{
	char *s;
	(void)h;
	qc_lock();
	s = config_xml(xmlDocGetRootElement(g_store));
	qc_unlock();
	return sb_own(s);
}

EXPORT void *TalriZa_get_status(item *h) { (void)h; return sb(g_logged_in ? "online" : "offline"); }
EXPORT void *TalriZa_get_traffic(item *h) { (void)h; return sb("0"); }

EXPORT void TalriZa_set_on_server_event(item *h, server_event_cb cb)
{
	(void)h;
	qc_lock();
	g_server_event = cb;
	qc_unlock();
}

/* Object events for the server-event mode: the item's FullId and the event name. */
void fire_server_event(xmlNodePtr node, const char *event)
{
	char *id;
	if (!g_server_event) return;
	id = full_id(node);
	queue_event(NULL, g_server_event, 0, u16(id), u16(event));
	free(id);
}

/* A source is an entry of the connections class (SYSTEM/000000000000010): an object with name and path. */
EXPORT int TalriZa_create_source(const uint16_t *wname, const uint16_t *wpath)
{
	char *name = u8(wname), *path = u8(wpath);
	int r = 0;
	qc_lock();
	{
		xmlNodePtr cls = find_desc(local_host(), "C", "i", "000000000000010");
		if (cls && name && *name) {
			char *xml = xprintf("<OBJECT name=\"\" path=\"\"/>");
			xmlNodePtr o = obj_save(NULL, cls, xml);
			free(xml);
			if (o) {
				set_attr(obj_xml(o), "name", name);
				set_attr(obj_xml(o), "path", path ? path : "");
				fire_update(cls, EV_CHANGE_DATA, attr(o, "i"));
				r = 1;
			}
		}
	}
	qc_unlock();
	free(name);
	free(path);
	return r;
}

/* ---------- QUALENIXHost_ ---------- */

static xmlNodePtr host(item *h) { return hcheck(h) && h->type == T_HOST ? h->node : NULL; }

EXPORT void *QUALENIXHost_get_config(item *h)
{
	char *s = NULL;
	qc_lock();
	if (host(h)) s = config_xml(h->node);
	qc_unlock();
	return sb_own(s);
}

EXPORT void *QUALENIXHost_get_status(item *h)
{
	void *r = NULL;
	qc_lock();
	if (host(h)) r = sb(!strcmp(attr(h->node, "active"), "1") ? "active" : "inactive");
	qc_unlock();
	return r;
}

EXPORT void *QUALENIXHost_get_traffic(item *h) { (void)h; return sb("0"); }
EXPORT uint64_t QUALENIXHost_get_traffic_in(item *h) { (void)h; return 0; }
EXPORT uint64_t QUALENIXHost_get_traffic_out(item *h) { (void)h; return 0; }

static item *host_find(item *h, const char *what, xmlNodePtr n)
{
	if (n && alive(n)) return hwrap(n);
	set_err(h, "%s не найден", what);
	return NULL;
}

EXPORT item *QUALENIXHost_get_domain(item *h, const uint16_t *wid)
{
	char *id = u8(wid);
	item *r = NULL;
	qc_lock();
	if (host(h)) r = host_find(h, "Домен", id ? find_desc(h->node, "D", "i", !strncmp(id, "D:", 2) ? id + 2 : id) : NULL);
	qc_unlock();
	free(id);
	return r;
}

EXPORT item *QUALENIXHost_get_root_folder(item *h)
{
	item *r = NULL;
	qc_lock();
	if (host(h)) r = hwrap(root_folder(h->node));
	qc_unlock();
	return r;
}

EXPORT item *QUALENIXHost_get_host(item *h, const uint16_t *wid)
{
	char *id = u8(wid);
	item *r = NULL;
	qc_lock();
	if (host(h)) r = host_find(h, "Хост", id ? child_by(xmlDocGetRootElement(g_store), "H", "i", id) : NULL);
	qc_unlock();
	free(id);
	return r;
}

EXPORT int QUALENIXHost_get_active(item *h)
{
	int r = 0;
	qc_lock();
	if (host(h)) r = !strcmp(attr(h->node, "active"), "1");
	qc_unlock();
	return r;
}

EXPORT void QUALENIXHost_set_active(item *h, int v)
{
	qc_lock();
	if (host(h)) set_attr(h->node, "active", v ? "1" : "0");
	qc_unlock();
}

/* Nothing to restart: the hosts' handles get the reconnect event (HostEventMode.Reconnect, 0). */
EXPORT int QUALENIXHost_restart(item *h, int force)
{
	(void)force;
	qc_lock();
	if (host(h)) fire_update(h->node, 0, "");
	qc_unlock();
	return host(h) != NULL;
}

EXPORT void *QUALENIXHost_generate_oid(item *h) { (void)h; void *r; qc_lock(); r = sb_own(new_oid()); qc_unlock(); return r; }

EXPORT vlist *QUALENIXHost_generate_id_list(item *h, int count)
{
	vlist *l = vl_new();
	int i;
	(void)h;
	qc_lock();
	for (i = 0; i < count; i++) { char *s = new_oid(); vl_str(l, s); free(s); }
	qc_unlock();
	return l;
}

EXPORT vlist *QUALENIXHost_hosts(item *h) { return TalriZa_hosts(h); }

EXPORT item *QUALENIXHost_domain(item *h)
{
	item *r = NULL;
	qc_lock();
	if (host(h)) r = hwrap(child_by(h->node, "D", "i", "ROOT") ?: child_el(h->node, "D"));
	qc_unlock();
	return r;
}

EXPORT int QUALENIXHost_get_connected(item *h)
{
	int r = 0;
	qc_lock();
	if (host(h)) r = !strcmp(attr(h->node, "connected"), "1");
	qc_unlock();
	return r;
}

EXPORT int QUALENIXHost_get_authorisation(item *h) { (void)h; return g_logged_in; }

EXPORT item *QUALENIXHost_get_system(item *h)
{
	item *r = NULL;
	qc_lock();
	if (host(h)) r = hwrap(find_desc(h->node, "D", "i", "SYSTEM"));
	qc_unlock();
	return r;
}

EXPORT int QUALENIXHost_is_local(item *h)
{
	int r = 0;
	qc_lock();
	if (host(h)) r = !strcmp(attr(h->node, "local"), "1");
	qc_unlock();
	return r;
}

EXPORT int QUALENIXHost_is_support(item *h)
{
	int r = 0;
	qc_lock();
	if (host(h)) r = !strcmp(attr(h->node, "support"), "1");
	qc_unlock();
	return r;
}

EXPORT void QUALENIXHost_set_is_support(item *h, int v)
{
	qc_lock();
	if (host(h)) set_attr(h->node, "support", v ? "1" : "0");
	qc_unlock();
}

EXPORT item *QUALENIXHost_get_host_object(item *h) { (void)h; return NULL; }

/* Public domains: the domains of the PUBLIC part, by FullId. */
EXPORT vlist *QUALENIXHost_get_publics(item *h)
{
	vlist *l = vl_new();
	qc_lock();
	if (host(h)) {
		xmlNodePtr p = find_desc(h->node, "D", "i", "PUBLIC"), d;
		for (d = p ? p->children : NULL; d; d = d->next)
			if (is_el(d, "D")) { char *f = full_id(d); vl_str(l, f); free(f); }
	}
	qc_unlock();
	return l;
}

static void starts(vlist *l, xmlNodePtr n)
{
	for (n = n->children; n; n = n->next) {
		if (is_el(n, "C") && !strcmp(attr(class_xml(n), "Start"), "True")) { char *f = full_id(n); vl_str(l, f); free(f); }
		if (is_el(n, "C") || is_el(n, "D")) starts(l, n);
	}
}

/* Classes that start with the host: those whose class XML has Start="True". */
EXPORT vlist *QUALENIXHost_get_starts(item *h)
{
	vlist *l = vl_new();
	qc_lock();
	if (host(h)) starts(l, h->node);
	qc_unlock();
	return l;
}

EXPORT int QUALENIXHost_check_license(item *h, const uint16_t *cls)
{
	(void)cls;
	qc_lock();
	if (hcheck(h)) set_err(h, "Лицензия не найдена");
	qc_unlock();
	return 0;
}

EXPORT void *QUALENIXHost_get_host_address(item *h)
{
	void *r = NULL;
	qc_lock();
	if (host(h)) r = sb(attr(h->node, "address"));
	qc_unlock();
	return r;
}

EXPORT void *QUALENIXHost_get_support_id(item *h)
{
	void *r = NULL;
	qc_lock();
	if (host(h)) r = sb(attr(h->node, "support_id"));
	qc_unlock();
	return r;
}

EXPORT int QUALENIXHost_get_web_port(item *h)
{
	int r = 0;
	qc_lock();
	if (host(h)) r = atoi(attr(h->node, "webport"));
	qc_unlock();
	return r;
}

EXPORT void *QUALENIXHost_get_ssid(item *h)
{
	void *r = NULL;
	qc_lock();
	if (host(h) && g_logged_in) r = sb_own(xprintf("%s-%s", attr(h->node, "i"), attr(g_user, "i")));
	qc_unlock();
	return r;
}

EXPORT vlist *QUALENIXHost_get_parts(item *h)
{
	vlist *l = vl_new();
	static const char *parts[] = { "ROOT", "WORK", "DEVELOPE", "ARCHIVE", "SYSTEM", "USERS", "NET", "PUBLIC", NULL };
	int i;
	qc_lock();
	if (host(h))
		for (i = 0; parts[i]; i++) {
			xmlNodePtr p = find_desc(h->node, "D", "i", parts[i]);
			if (p) vl_item(l, p);
		}
	qc_unlock();
	return l;
}

/* ---------- QUALENIXDomain_ ---------- */

static xmlNodePtr dom(item *h) { return hcheck(h) && h->type == T_DOMAIN && alive(h->node) ? h->node : NULL; }

EXPORT void *QUALENIXDomain_get_service(item *h) { (void)h; return sb(""); }
EXPORT void *QUALENIXDomain_get_status(item *h) { (void)h; return sb(""); }

EXPORT item *QUALENIXDomain_get_class(item *h, const uint16_t *wid)
{
	char *id = u8(wid);
	item *r = NULL;
	qc_lock();
	if (dom(h)) {
		const char *i = id && !strncmp(id, "C:", 2) ? id + 2 : id;
		xmlNodePtr c = i ? (child_by(h->node, "C", "i", i) ?: find_desc(h->node, "C", "i", i)) : NULL;
		if (!c && i) c = find_desc(child_el(h->node, "C"), "C", "n", i);
		r = host_find(h, "Класс", c);
	}
	qc_unlock();
	free(id);
	return r;
}

EXPORT item *QUALENIXDomain_get_root_class(item *h)
{
	item *r = NULL;
	qc_lock();
	if (dom(h)) r = hwrap(child_el(h->node, "C"));
	qc_unlock();
	return r;
}

/* Parts cannot be removed; other domains go with all their classes and objects. */
EXPORT int QUALENIXDomain_remove(item *h)
{
	int r = 0;
	qc_lock();
	if (dom(h)) {
		if (!strcmp(attr(h->node, "t"), "PART")) set_err(h, "Раздел удалить нельзя");
		else { trash(h->node); fire_update(h->node, EV_DELETE, ""); r = 1; }
	}
	else if (hcheck(h)) set_err(h, "Домен уже удалён");
	qc_unlock();
	return r;
}

EXPORT item *QUALENIXDomain_get_domain(item *h, const uint16_t *wid)
{
	char *id = u8(wid);
	item *r = NULL;
	qc_lock();
	if (dom(h)) r = host_find(h, "Домен", id ? find_desc(h->node, "D", "i", !strncmp(id, "D:", 2) ? id + 2 : id) : NULL);
	qc_unlock();
	free(id);
	return r;
}

EXPORT vlist *QUALENIXDomain_domains(item *h)
{
	vlist *l = vl_new();
	xmlNodePtr d;
	qc_lock();
	if (dom(h))
		for (d = h->node->children; d; d = d->next)
			if (is_el(d, "D")) vl_item(l, d);
	qc_unlock();
	return l;
}

/* The domain's classes: the children of its root class. */
EXPORT vlist *QUALENIXDomain_classes(item *h)
{
	vlist *l = vl_new();
	xmlNodePtr c;
	qc_lock();
	if (dom(h) && child_el(h->node, "C"))
		for (c = child_el(h->node, "C")->children; c; c = c->next)
			if (is_el(c, "C")) vl_item(l, c);
	qc_unlock();
	return l;
}

EXPORT item *QUALENIXDomain_create_domain2(item *h, const uint16_t *wname, const uint16_t *wtype)
{
	char *name = u8(wname), *type = u8(wtype);
	item *r = NULL;
	qc_lock();
	if (dom(h)) {
		if (!name || !*name) set_err(h, "Не задано имя домена");
		else r = hwrap(new_domain(h->node, name, type ? type : ""));
	}
	qc_unlock();
	free(name);
	free(type);
	return r;
}

EXPORT vlist *QUALENIXDomain_services(item *h) { (void)h; return vl_new(); }
EXPORT int QUALENIXDomain_has_services(item *h) { (void)h; return 0; }

EXPORT item *QUALENIXDomain_get_domain_parent(item *h)
{
	item *r = NULL;
	qc_lock();
	if (dom(h) && is_el(h->node->parent, "D")) r = hwrap(h->node->parent);
	qc_unlock();
	return r;
}

EXPORT int QUALENIXDomain_get_domain_view_state(item *h) { (void)h; return 0; }

static int has_classes(xmlNodePtr d)
{
	xmlNodePtr rc = child_el(d, "C");
	return rc && child_el(rc, "C");
}

static int child_with_classes(xmlNodePtr d)
{
	xmlNodePtr c;
	for (c = d->children; c; c = c->next)
		if (is_el(c, "D") && (has_classes(c) || child_with_classes(c))) return 1;
	return 0;
}

/* DomainState flags: HasClasses 0x4, HasChildWithClasses 0x10, HasAdmin 0x20. */
EXPORT int QUALENIXDomain_get_domain_state(item *h)
{
	int r = 0;
	qc_lock();
	if (dom(h)) {
		if (has_classes(h->node)) r |= 0x4;
		if (child_with_classes(h->node)) r |= 0x10;
		if (access_of(h->node) >= 6) r |= 0x20;
	}
	qc_unlock();
	return r;
}

EXPORT void *QUALENIXDomain_get_parent_host(item *h)
{
	void *r = NULL;
	qc_lock();
	if (dom(h)) r = sb(attr(host_of(h->node), "i"));
	qc_unlock();
	return r;
}
