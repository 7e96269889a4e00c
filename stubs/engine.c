/* Stand-in for the native game engine editor, which can't be had here. It is not the engine: it
 * exports by name every function that the managed bridge (Mark) binds, and does their plain work on
 * a small in-memory model: a few types, the instances it creates, strings, type and property
 * caches, views, web views, and the responses that the bridge registers. The Engine_ exports are
 * its own, for the host example (stubs/Host) and the tests. */
#include <stddef.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

typedef intptr_t ptr;
typedef struct { char *s; } Str;                 /* string: owned UTF-8 */
typedef struct { const char *s; } Name;          /* name: interned UTF-8 */
typedef struct { uint16_t *s; } WStr;            /* wstring: owned UTF-16 */
typedef struct { uint32_t n; int *v; Str *k; } Coll; /* vector of int, or string-keyed map of int */

enum Kind { K_INT, K_FLOAT, K_BOOL, K_STRING, K_WSTRING, K_NAME, K_VECTOR, K_MAP, K_CLASS, K_FUNC };
typedef struct { const char *name; int kind; uint32_t size; ptr tag; } Type;
typedef struct { const char *name; Type *type; size_t offset; ptr tag; } Property;
typedef struct { Str name; int count; Coll values, tags; } Item; /* a ResourceItem's data */
typedef struct { Type *type; char data[]; } Obj;                  /* an instance */

enum { T_INT, T_FLOAT, T_BOOL, T_STRING, T_WSTRING, T_NAME, T_VECTOR, T_MAP, T_ITEM, T_RENAME, T_COUNT };
static Type types[T_COUNT] = {
    {"int", K_INT, sizeof(int)}, {"float", K_FLOAT, sizeof(float)}, {"bool", K_BOOL, 1},
    {"string", K_STRING, sizeof(Str)}, {"wstring", K_WSTRING, sizeof(WStr)}, {"name", K_NAME, sizeof(Name)},
    {"vector<int>", K_VECTOR, sizeof(Coll)}, {"map<string,int>", K_MAP, sizeof(Coll)},
    {"ResourceItem", K_CLASS, sizeof(Item)},
    {"ResourceItem.Rename", K_FUNC, sizeof(Str)}, /* its arguments: the new name */
};
#define PROPERTIES 4
static Property props[PROPERTIES] = {
    {"Name", &types[T_STRING], offsetof(Item, name)}, {"Count", &types[T_INT], offsetof(Item, count)},
    {"Values", &types[T_VECTOR], offsetof(Item, values)}, {"Tags", &types[T_MAP], offsetof(Item, tags)},
};
/* VERSION and BRANCH, as Library_QueryInfo gives them */
static const char *settings[][2] = {{"VERSION", "0.1.0"}, {"BRANCH", "stand-in"}};

static Obj *objs[256];
static int nobjs;
static struct { char *name; void *fn; } responses[64];
static int nresponses;

static void *response(const char *name)
{
    for (int i = 0; i < nresponses; ++i)
        if (!strcmp(responses[i].name, name)) return responses[i].fn;
    return NULL;
}

void Library_RegisterDelegate(const char *name, void *fn)
{
    responses[nresponses].name = strdup(name);
    responses[nresponses++].fn = fn;
}

void Library_QueryInfo(const char *key, const char **val)
{
    *val = NULL;
    for (size_t i = 0; i < sizeof settings / sizeof *settings; ++i)
        if (!strcmp(key, settings[i][0])) *val = settings[i][1];
}

/* ---- strings ---- */
static const char *intern(const char *s)
{
    static char *names[256];
    static int n;
    for (int i = 0; i < n; ++i)
        if (!strcmp(names[i], s)) return names[i];
    return names[n++] = strdup(s);
}
static uint16_t *wdup(const uint16_t *s)
{
    size_t n = 0;
    while (s[n]) ++n;
    return memcpy(malloc((n + 1) * 2), s, (n + 1) * 2);
}
ptr String_DataFromNative(ptr n) { Str *s = (Str *)n; return (ptr)(s->s ? s->s : ""); }
void String_DataToNative(ptr n, const char *d) { Str *s = (Str *)n; free(s->s); s->s = strdup(d); }
ptr Name_DataFromNative(ptr n) { Name *s = (Name *)n; return (ptr)(s->s ? s->s : ""); }
void Name_DataToNative(ptr n, const char *d) { ((Name *)n)->s = intern(d); }
ptr WString_DataFromNative(ptr n)
{
    static const uint16_t empty[1];
    WStr *s = (WStr *)n;
    return (ptr)(s->s ? s->s : empty);
}
void WString_DataToNative(ptr n, const uint16_t *d) { WStr *s = (WStr *)n; free(s->s); s->s = wdup(d); }

/* ---- values ---- */
static void destruct(Type *t, void *d)
{
    Coll *c = d;
    switch (t->kind) {
    case K_STRING: case K_FUNC: free(((Str *)d)->s); break;
    case K_WSTRING: free(((WStr *)d)->s); break;
    case K_MAP: for (uint32_t i = 0; i < c->n; ++i) free(c->k[i].s); free(c->k); /* fall through */
    case K_VECTOR: free(c->v); break;
    case K_CLASS: for (int i = 0; i < PROPERTIES; ++i) destruct(props[i].type, (char *)d + props[i].offset); break;
    }
    memset(d, 0, t->size);
}
/* copies a value of a value type; collections and classes are not copied */
static void copy(Type *t, void *dst, const void *src)
{
    if (t->kind > K_NAME || dst == src) return;
    destruct(t, dst);
    memcpy(dst, src, t->size);
    if (t->kind == K_STRING && ((Str *)src)->s) ((Str *)dst)->s = strdup(((Str *)src)->s);
    if (t->kind == K_WSTRING && ((WStr *)src)->s) ((WStr *)dst)->s = wdup(((WStr *)src)->s);
}
#define PUT(...) (k += snprintf(b + k, k < n ? n - k : 0, __VA_ARGS__))
/* the value as text; returns its length */
static size_t text(Type *t, const void *d, char *b, size_t n)
{
    const Coll *c = d;
    size_t k = 0;
    switch (t->kind) {
    case K_INT: PUT("%d", *(int *)d); break;
    case K_FLOAT: PUT("%g", *(float *)d); break;
    case K_BOOL: PUT("%s", *(char *)d ? "true" : "false"); break;
    case K_STRING: case K_NAME: PUT("%s", *(char **)d ? *(char **)d : ""); break;
    case K_VECTOR: PUT("["); for (uint32_t i = 0; i < c->n; ++i) PUT(i ? ",%d" : "%d", c->v[i]); PUT("]"); break;
    case K_MAP: PUT("{"); for (uint32_t i = 0; i < c->n; ++i) PUT("%s%s:%d", i ? "," : "", c->k[i].s, c->v[i]); PUT("}"); break;
    case K_CLASS:
        for (int i = 0; i < PROPERTIES; ++i) {
            PUT("%s%s=", i ? ";" : "", props[i].name);
            k += text(props[i].type, (char *)d + props[i].offset, b + k, k < n ? n - k : 0);
        }
        break;
    }
    return k;
}

/* ---- types, properties and caches ---- */
uint32_t Type_Size(ptr t) { return ((Type *)t)->size; }
uint8_t Type_IsClass(ptr t) { return ((Type *)t)->kind == K_CLASS; }
ptr Type_GetType(const char *name)
{
    for (int i = 0; i < T_COUNT; ++i)
        if (!strcmp(types[i].name, name)) return (ptr)&types[i];
    return 0;
}
ptr Type_GetProperty(ptr t, const char *name)
{
    for (int i = 0; t == (ptr)&types[T_ITEM] && i < PROPERTIES; ++i)
        if (!strcmp(props[i].name, name)) return (ptr)&props[i];
    return 0;
}
void Type_CacheType(ptr t, ptr cache) { ((Type *)t)->tag = cache; }
ptr Type_Cache(ptr t) { return ((Type *)t)->tag; }
void Property_CacheProperty(ptr p, ptr cache) { ((Property *)p)->tag = cache; }
ptr Property_Cache(ptr p) { return ((Property *)p)->tag; }

/* the library drops its caches: each tag goes back to the bridge */
void Engine_DropCaches(void)
{
    void (*finalize)(ptr, ptr) = response("Helium.FinalizeType");
    for (int i = 0; i < T_COUNT; ++i) {
        ptr tag = types[i].tag;
        types[i].tag = 0;
        if (tag && finalize) finalize((ptr)&types[i], tag);
    }
    finalize = response("Helium.FinalizeProperty");
    for (int i = 0; i < PROPERTIES; ++i) {
        ptr tag = props[i].tag;
        props[i].tag = 0;
        if (tag && finalize) finalize((ptr)&props[i], tag);
    }
}

void Type_ConstructInstance(ptr t, ptr d) { memset((void *)d, 0, ((Type *)t)->size); }
void Type_DestructInstance(ptr t, ptr d) { destruct((Type *)t, (void *)d); }
ptr Dynamic_GetType(ptr e) { return (ptr)((Obj *)e)->type; }
ptr Dynamic_GetData(ptr e) { return (ptr)((Obj *)e)->data; }

ptr Engine_NewInstance(const char *type)
{
    Type *t = (Type *)Type_GetType(type);
    if (!t) return 0;
    Obj *o = calloc(1, sizeof(Obj) + t->size);
    o->type = t;
    return (ptr)(objs[nobjs++] = o);
}

/* a function's context holds its arguments */
ptr Type_BeginInvoke(ptr f) { return (ptr)calloc(1, ((Type *)f)->size); }
void Type_Invoke(ptr f, ptr context, ptr obj)
{
    if (f == (ptr)&types[T_RENAME] && ((Obj *)obj)->type == &types[T_ITEM])
        copy(&types[T_STRING], &((Item *)((Obj *)obj)->data)->name, (void *)context);
}
void Type_EndInvoke(ptr f, ptr context) { destruct((Type *)f, (void *)context); free((void *)context); }

ptr Type_BeginSerialize(ptr e)
{
    Obj *o = (Obj *)e;
    Str *result = calloc(1, sizeof(Str));
    size_t n = text(o->type, o->data, NULL, 0) + 1;
    text(o->type, o->data, result->s = malloc(n), n);
    return (ptr)result;
}
void Type_EndSerialize(ptr result) { free(((Str *)result)->s); free((void *)result); }

/* ---- property values ---- */
static void *field(ptr e, ptr p) { return ((Obj *)e)->data + ((Property *)p)->offset; }
static Type *ptype(ptr p) { return ((Property *)p)->type; }

/* the buffer is the caller's 64 bytes; a string is handed back as it is stored */
ptr Property_GetValueString(ptr e, ptr p, ptr buffer)
{
    if (ptype(p)->kind == K_STRING) return String_DataFromNative((ptr)field(e, p));
    text(ptype(p), field(e, p), (char *)buffer, 64);
    return buffer;
}
void Property_GetValueStringCleanup(ptr buffer) { memset((void *)buffer, 0, 64); }
void Property_SetValueString(ptr e, ptr p, const char *data)
{
    void *d = field(e, p);
    switch (ptype(p)->kind) {
    case K_INT: *(int *)d = atoi(data); break;
    case K_FLOAT: *(float *)d = strtof(data, NULL); break;
    case K_BOOL: *(char *)d = !strcmp(data, "true"); break;
    case K_STRING: String_DataToNative((ptr)d, data); break;
    case K_NAME: Name_DataToNative((ptr)d, data); break;
    }
}
void Property_GetValueIndirect(ptr e, ptr p, ptr address) { copy(ptype(p), (void *)address, field(e, p)); }
void Property_GetValueCopy(ptr e, ptr p, ptr address) { Property_GetValueIndirect(e, p, address); }
void Property_SetValueIndirect(ptr e, ptr p, ptr address) { copy(ptype(p), field(e, p), (void *)address); }

/* ---- collections ---- */
static int find(Coll *c, const char *key)
{
    for (uint32_t i = 0; c->k && i < c->n; ++i)
        if (!strcmp(c->k[i].s, key)) return (int)i;
    return -1;
}
static void put(Coll *c, const char *key, const int *value)
{
    int i = find(c, key);
    if (i < 0) {
        c->k = realloc(c->k, (c->n + 1) * sizeof(Str));
        c->v = realloc(c->v, (c->n + 1) * sizeof(int));
        c->k[i = (int)c->n++].s = strdup(key);
    }
    c->v[i] = *value;
}
void Property_VectorResize(ptr e, ptr p, uint32_t count)
{
    Coll *c = field(e, p);
    if (ptype(p)->kind != K_VECTOR) return;
    c->v = realloc(c->v, count * sizeof(int));
    if (count > c->n) memset(c->v + c->n, 0, (count - c->n) * sizeof(int));
    c->n = count;
}
uint32_t Property_CollectionGetCount(ptr e, ptr p) { return ((Coll *)field(e, p))->n; }
ptr Property_CollectionGetItemType(ptr e, ptr p) { return (ptr)&types[T_INT]; }
ptr Property_CollectionGetKeyType(ptr e, ptr p) { return (ptr)&types[ptype(p)->kind == K_MAP ? T_STRING : T_INT]; }
ptr Property_CollectionGetValueByIndex(ptr e, ptr p, uint32_t i)
{
    Coll *c = field(e, p);
    return i < c->n ? (ptr)&c->v[i] : 0;
}
void Property_CollectionSetValueByIndex(ptr e, ptr p, ptr data, uint32_t i)
{
    Coll *c = field(e, p);
    if (i < c->n) c->v[i] = *(int *)data;
}
ptr Property_CollectionGetValueByStringKey(ptr e, ptr p, const char *key)
{
    Coll *c = field(e, p);
    int i = find(c, key);
    return i < 0 ? 0 : (ptr)&c->v[i];
}
uint8_t Property_CollectionContainsStringKey(ptr e, ptr p, const char *key) { return find(field(e, p), key) >= 0; }
void Property_CollectionUpdateValueByStringKey(ptr e, ptr p, ptr data, const char *key) { put(field(e, p), key, (int *)data); }
int Property_CollectionRemoveValueByStringKey(ptr e, ptr p, const char *key)
{
    Coll *c = field(e, p);
    int i = find(c, key);
    if (i < 0) return 0;
    free(c->k[i].s);
    c->k[i] = c->k[--c->n];
    c->v[i] = c->v[c->n];
    return 1;
}
/* a key given by pointer is a native string */
uint8_t Property_CollectionContainsKey(ptr e, ptr p, ptr key) { return Property_CollectionContainsStringKey(e, p, ((Str *)key)->s); }
ptr Property_CollectionGetValueByKey(ptr e, ptr p, ptr key) { return Property_CollectionGetValueByStringKey(e, p, ((Str *)key)->s); }
void Property_CollectionSetValueByKey(ptr e, ptr p, ptr data, ptr key) { put(field(e, p), ((Str *)key)->s, (int *)data); }

typedef struct { Coll *c; int map; uint32_t i; } Iter;
ptr Property_CollectionIteratorBegin(ptr e, ptr p)
{
    Iter *it = malloc(sizeof(Iter));
    *it = (Iter){field(e, p), ptype(p)->kind == K_MAP, 0};
    return (ptr)it;
}
uint8_t Property_CollectionIteratorIsValid(ptr it) { return ((Iter *)it)->i < ((Iter *)it)->c->n; }
uint8_t Property_CollectionIteratorNext(ptr it) { ++((Iter *)it)->i; return Property_CollectionIteratorIsValid(it); }
ptr Property_CollectionIteratorKey(ptr it)
{
    Iter *i = (Iter *)it;
    return i->map ? (ptr)&i->c->k[i->i] : (ptr)&i->i;
}
ptr Property_CollectionIteratorKeyType(ptr it) { return (ptr)&types[((Iter *)it)->map ? T_STRING : T_INT]; }
ptr Property_CollectionIteratorValue(ptr it) { return (ptr)&((Iter *)it)->c->v[((Iter *)it)->i]; }
ptr Property_CollectionIteratorValueType(ptr it) { return (ptr)&types[T_INT]; }
ptr Property_CollectionIteratorIndirect(ptr it) { return Property_CollectionIteratorValue(it); }
void Property_CollectionIteratorEnd(ptr it) { free((void *)it); }

/* ---- views: views[0] is the main view, the others are numbered by their slot ---- */
typedef struct {
    ptr id, context;
    Obj *item;
    int cursor, width, height, alive, updates;
    float x, y;
    void *callbacks[4]; /* web views: title, loading, error, popup */
    char *url;
} View;
static View views[64];
static int nviews = 1;
static ptr focus;
static double focus_stamp;
static View *thumbnail, *live;

static View *view(ptr id) { return id >= 0 && id < nviews ? &views[id] : NULL; }
static View *view_of(ptr handle)
{
    for (int i = 0; i < nviews; ++i)
        if (views[i].context == handle) return &views[i];
    return NULL;
}
static View *new_view(Obj *item)
{
    View *v = &views[nviews];
    v->id = nviews;
    v->context = 0x10000 + nviews++;
    v->item = item;
    v->alive = 1;
    return v;
}
static int known_item(ptr item)
{
    for (int i = 0; i < nobjs; ++i)
        if ((ptr)objs[i] == item) return objs[i]->type == &types[T_ITEM];
    return 0;
}

ptr Editor_CreateResourceView(ptr item, const char *editor) { return known_item(item) ? new_view((Obj *)item)->id : 0; }
ptr Editor_ViewGetContext(ptr id) { View *v = view(id); return v ? v->context : 0; }
void Editor_UpdateView(ptr id) { View *v = view(id); if (v) ++v->updates; }
void Editor_DestroyView(ptr id) { View *v = view(id); if (v) v->alive = 0; }
void Windows_SetCursor(ptr id, int cursor) { View *v = view(id); if (v) v->cursor = cursor; }
double Windows_SetFocus(ptr hwnd, double stamp)
{
    double previous = focus_stamp;
    focus = hwnd;
    focus_stamp = stamp;
    return previous;
}
void View_SetFocus(ptr handle) { focus = handle; }
void View_SetSize(ptr handle, int width, int height)
{
    View *v = view_of(handle);
    if (v) { v->width = width; v->height = height; }
}
void View_GetMouseScreenPoint(ptr handle, float *x, float *y)
{
    View *v = view_of(handle);
    if (v) { *x = v->x; *y = v->y; }
}

static ptr begin_render(View **render, ptr item, int width, int height)
{
    *render = new_view((Obj *)item);
    (*render)->width = width;
    (*render)->height = height;
    return (*render)->context;
}
static void end_render(View **render) { if (*render) (*render)->alive = 0; *render = NULL; }
ptr Editor_BeginThumbnailRender(ptr item, int width, int height) { return begin_render(&thumbnail, item, width, height); }
void Editor_EndThumbnailRender(void) { end_render(&thumbnail); }
ptr Editor_BeginShaderGraphLive(ptr item, int width, int height) { return begin_render(&live, item, width, height); }
void Editor_EndShaderGraphLive(void) { end_render(&live); }
/* the resources are the instances Helium.Run was handed; there is nothing more to walk here */
void Editor_IterateResources(void) {}
void Editor_ShutDown(void) { Engine_DropCaches(); }

/* ---- web views ---- */
ptr WebView_Create(ptr parent, void **behavior)
{
    View *v = new_view(NULL);
    memcpy(v->callbacks, behavior, sizeof v->callbacks);
    return v->id;
}
ptr WebView_Destroy(ptr id)
{
    View *v = view(id);
    if (!v) return 0;
    v->alive = 0;
    memset(v->callbacks, 0, sizeof v->callbacks);
    return id;
}
ptr WebView_GetHandle(ptr id) { return Editor_ViewGetContext(id); }
void WebView_NavigateUrl(ptr id, const char *url)
{
    View *v = view(id);
    if (v) { free(v->url); v->url = strdup(url); }
}

/* ---- the engine's own calls ---- */
/* calls a web view's callback (0 title, 1 loading, 2 error, 3 popup); 0 when it has none */
int Engine_WebViewRaise(ptr id, int which, ptr arg)
{
    View *v = view(id);
    if (!v || !v->callbacks[which]) return 0;
    ((void (*)(ptr))v->callbacks[which])(arg);
    return 1;
}
View *Engine_View(ptr id) { return view(id); }
ptr Engine_Focus(void) { return focus; }
void *Engine_Response(const char *name) { return response(name); }
const char *Engine_ResponseName(int i) { return i < nresponses ? responses[i].name : NULL; }
int Engine_RaiseEvent(const char *type, ptr context, uint32_t size, int key)
{
    int (*raise)(ptr, ptr, uint32_t, int) = response("Helium.RaiseEvent");
    return raise ? raise(Type_GetType(type), context, size, key) : 0;
}

/* hands Helium.Run the main view, this library, its type, function and event names, and items */
int Engine_RunHelium(ptr library, ptr main_view, ptr *items, ptr count)
{
    static const char *type_names[] = {"int", "float", "bool", "string", "wstring", "name", "ResourceItem"};
    static const char *func_names[] = {"ResourceItem.Rename"};
    static const char *event_names[] = {"Loaded", "Changed"};
    struct { ptr main, handle; const char **types; ptr ntypes; const char **funcs; ptr nfuncs;
             const char **events; ptr nevents; ptr *resources; ptr nresources; } args = {
        main_view, library, type_names, 7, func_names, 1, event_names, 2, items, count};
    void (*run)(void *) = response("Helium.Run");
    if (!run) return 0;
    views[0].context = main_view;
    views[0].alive = 1;
    run(&args);
    return 1;
}
