/*
 * Stand-in for the application server's client library (qualenixClient.dll); there is no real
 * server behind it. Shared declarations of the stand-in: the in-memory store (one libxml2 tree,
 * seeded from qualenixClient.xml), item handles, string buffers, lists and the helpers the entry
 * point files share.
 */
#ifndef QC_H
#define QC_H

#include <stdint.h>
#include <stddef.h>
#include <libxml/tree.h>
#include <libxml/xpath.h>

#define EXPORT __attribute__((visibility("default")))

/* Item type codes, as talriZa.QUALENIXItem.ItemType numbers them. */
enum {
	T_UNKNOWN = 0, T_SERVER, T_HOST, T_DOMAIN, T_CLASS, T_FOLDER, T_INDEX, T_OBJECT, T_PACK,
	T_ASYNC, T_TRANSACTION, T_SERVICE, T_ROLE, T_USER, T_SOLUTION
};

/* Class update events (Class.ClassEventMode) sent through the update callback. */
enum { EV_CREATE = 1, EV_UPDATE = 2, EV_DELETE = 3, EV_PACK_CREATE = 4, EV_PACK_DELETE = 5, EV_CHANGE_DATA = 6 };

typedef void (*update_cb)(int32_t type, const uint16_t *params);
typedef void (*server_event_cb)(const uint16_t *item_id, const uint16_t *event);

/* One handle handed to the client; released once by QUALENIXItem_release. */
typedef struct item {
	int type;
	int refs;
	xmlNodePtr node;        /* the store element the handle names */
	update_cb on_update;
	uint16_t *error;        /* borrowed by QUALENIXItem_get_error until the next error */
	char *s1, *s2, *s3, *s4; /* index: name, query, pack mask, user mask; pack: mask; async: result */
	int progress;
	struct item *prev, *next;
} item;

/* A variants list: items (type + node) or strings. */
typedef struct vlist {
	int n, cap;
	int *types;
	xmlNodePtr *nodes;
	uint16_t **strs;
} vlist;

/* Store and lock */
extern xmlDocPtr g_store;
extern int g_logged_in;
extern xmlNodePtr g_user;
void qc_lock(void);
void qc_unlock(void);
void qc_init_store(void);
const char *qc_cache_dir(void);

/* Strings */
char *u8(const uint16_t *ws);
uint16_t *u16(const char *s);
void *sb(const char *s);                 /* new string buffer (copy), NULL for NULL */
void *sb_own(char *s);                   /* new string buffer owning s */
char *xstrdup(const char *s);
char *xprintf(const char *fmt, ...);
int mask_match(const char *mask, const char *name);
char *now_stamp(int part);              /* 0: date+time ISO, 1: date, 2: time */

/* Handles */
item *hnew(int type, xmlNodePtr node);
item *hwrap(xmlNodePtr node);          /* handle with the type the element stands for */
void set_err(item *h, const char *fmt, ...);
void clear_err(item *h);
int alive(xmlNodePtr n);
void fire_update(xmlNodePtr node, int type, const char *params);
void fire_server_event(xmlNodePtr node, const char *event);
item *hcheck(void *p);
void qc_unlink(item *h);
void queue_event(update_cb cb, server_event_cb scb, int type, uint16_t *a, uint16_t *b);
int access_of(xmlNodePtr n);
void QUALENIXVariantsList_release(vlist *l);
xmlNodePtr resolve_path(xmlNodePtr from, const char *path);                   /* NULL if p is not a live handle */

/* Lists */
vlist *vl_new(void);
void vl_item(vlist *l, xmlNodePtr node);
void vl_str(vlist *l, const char *s);

/* Store navigation */
const char *attr(xmlNodePtr n, const char *name);  /* "" when absent; valid until changed */
void set_attr(xmlNodePtr n, const char *name, const char *v);
int is_el(xmlNodePtr n, const char *name);
xmlNodePtr child_el(xmlNodePtr n, const char *name);
xmlNodePtr child_by(xmlNodePtr n, const char *name, const char *a, const char *v);
xmlNodePtr find_desc(xmlNodePtr n, const char *name, const char *a, const char *v);
xmlNodePtr up_to(xmlNodePtr n, const char *name);
xmlNodePtr host_of(xmlNodePtr n);
xmlNodePtr local_host(void);
xmlNodePtr server_el(const char *name);  /* SERVER/<name>, created when absent */
int type_of(xmlNodePtr n);
char *full_id(xmlNodePtr n);
char *new_oid(void);
void trash(xmlNodePtr n);
char *node_xml(xmlNodePtr n);           /* serialised element, malloc'd */
xmlNodePtr parse_el(const char *xml, char **err);  /* parsed element (unlinked copy), NULL on error */
xmlNodePtr item_owner(xmlNodePtr n);

/* Classes and objects */
xmlNodePtr class_xml(xmlNodePtr cls);   /* the CLASS definition element */
xmlNodePtr obj_xml(xmlNodePtr o);       /* the OBJECT element of an object */
int obj_listed(xmlNodePtr o);
xmlNodePtr new_class(xmlNodePtr parent, const char *id, const char *name);
xmlNodePtr new_domain(xmlNodePtr parent, const char *name, const char *type);
xmlNodePtr obj_save(item *h, xmlNodePtr cls, const char *xml);  /* a new saved object in cls */
xmlNodePtr find_object(xmlNodePtr cls, const char *oid);
xmlNodePtr root_folder(xmlNodePtr owner);
char *config_xml(xmlNodePtr n);
xmlXPathObjectPtr eval_xpath(xmlDocPtr doc, xmlNodePtr ctx, const char *expr, char **err);
char *xpath_result_string(xmlXPathObjectPtr r);

#endif
