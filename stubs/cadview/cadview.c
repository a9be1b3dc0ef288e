/* Stand-in for the vendor's cadview.dll: the native Windows CAD engine behind WebCAD.Engines.CADView, which
 * cannot be had here. It has only the exports CADView reaches. Per opened file it keeps a handle with the
 * layouts ("Model"), the layers ("0", plus those of merged drawings as "name|layer"), the drawing matrix
 * (4 rows of 3: X, Y, Z axis, offset; CAD point [x,y,z,1] x matrix = screen pixel), the view rotation and
 * the extents ($EXTMIN/$EXTMAX of a DXF header, else a unit box). It draws and exports nothing; its licence
 * export StRgW always refuses.
 * Strings are UTF-16 (CharSet.Unicode on the C# side), calls use the platform's C convention (Winapi under
 * Mono). ProcessXML answers in a VARIANT holding a BSTR allocated as Mono allocates BSTRs off Windows
 * (malloc'd, 4-byte byte-length prefix), so Mono's marshaller can read and free it.
 * Mono finds it through the dllmap in WebCAD.dll.config. Built by .ci/run and 001_WebCAD/run.sh:
 *   gcc -shared -fPIC -O2 -o stubs/cadview/build/libcadview.so stubs/cadview/cadview.c -lm
 */
#define _GNU_SOURCE
#include <locale.h>
#include <math.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

typedef uint16_t wchar16;
typedef struct { double x, y, z; } FPoint;
typedef struct { double left, top, z1, right, bottom, z2; } FRect;
typedef struct { int left, top, right, bottom; } Rect;
typedef struct { int x, y; } IntPoint;
typedef struct { uint8_t flags; int color; const wchar16 *text; } CADData;   /* flags: 1 on, 2 frozen */
typedef struct { unsigned snapType; FPoint pointInUCS; } SnapData;          /* snapType 9: no snap */
typedef struct { uint16_t vt, reserved[3]; void *value, *record; } Variant;

#define MAX_LAYERS 64
#define NAME_LEN 128
#define ERROR_FILE_NOT_FOUND 1003
#define VT_BSTR 8

typedef struct { uint8_t flags; int color; wchar16 name[NAME_LEN]; } Layer;
typedef struct
{
    Layer layers[MAX_LAYERS];
    int layerCount, layout;
    double m[12], rot[9];
    FRect ext;
} Drawing;

static __thread int lastError;
static const char *layoutNames[] = { "Model" };

/* --- helpers --- */
static size_t wlen(const wchar16 *s)
{
    size_t n = 0;
    while (s[n])
        n++;
    return n;
}
static void put(wchar16 *dst, int size, const char *ascii)
{
    int i = 0;
    for (; ascii[i] && i < size - 1; i++)
        dst[i] = (unsigned char)ascii[i];
    dst[i] = 0;
}
static char *utf8(const wchar16 *s)
{
    char *res = malloc(wlen(s) * 3 + 1), *o = res;
    for (; *s; s++)
    {
        unsigned c = *s;
        if (c >= 0xD800 && c < 0xDC00 && s[1] >= 0xDC00 && s[1] < 0xE000)
            c = 0x10000 + ((c - 0xD800) << 10) + (*++s - 0xDC00);
        if (c < 0x80)
            *o++ = c;
        else if (c < 0x800)
            *o++ = 0xC0 | c >> 6, *o++ = 0x80 | (c & 0x3F);
        else if (c < 0x10000)
            *o++ = 0xE0 | c >> 12, *o++ = 0x80 | (c >> 6 & 0x3F), *o++ = 0x80 | (c & 0x3F);
        else
            *o++ = 0xF0 | c >> 18, *o++ = 0x80 | (c >> 12 & 0x3F), *o++ = 0x80 | (c >> 6 & 0x3F), *o++ = 0x80 | (c & 0x3F);
    }
    *o = 0;
    return res;
}
static locale_t cLocale(void)
{
    static locale_t c;
    if (!c)
        c = newlocale(LC_NUMERIC_MASK, "C", (locale_t)0);
    return c;
}
/* $EXTMIN/$EXTMAX of an ASCII DXF header; 0 when the file has none */
static int readExtents(FILE *f, FRect *r)
{
    char code[256], value[256];
    double v[6];
    int found = 0, at = -1;
    while (fgets(code, sizeof code, f) && fgets(value, sizeof value, f))
    {
        int c = atoi(code);
        value[strcspn(value, "\r\n")] = 0;
        char *s = value + strspn(value, " ");
        if (c == 0 && !strcmp(s, "ENDSEC"))
            break;
        if (c == 9)
            at = !strcmp(s, "$EXTMIN") ? 0 : !strcmp(s, "$EXTMAX") ? 3 : -1;
        else if (at >= 0 && (c == 10 || c == 20 || c == 30))
        {
            v[at + c / 10 - 1] = strtod_l(s, NULL, cLocale());
            found |= 1 << (at + c / 10 - 1);
        }
    }
    if (found != 63 || v[3] < v[0] || v[4] < v[1])
        return 0;
    *r = (FRect){ v[0], v[4], v[2], v[3], v[1], v[5] };
    return 1;
}
static Drawing *newDrawing(FILE *f)
{
    static const double flipY[12] = { 1, 0, 0, 0, -1, 0, 0, 0, 1, 0, 0, 0 }, identity[9] = { 1, 0, 0, 0, 1, 0, 0, 0, 1 };
    Drawing *d = calloc(1, sizeof *d);
    if (!f || !readExtents(f, &d->ext))
        d->ext = (FRect){ 0, 1, 0, 1, 0, 0 };
    d->layerCount = 1;
    d->layers[0].flags = 1;
    put(d->layers[0].name, NAME_LEN, "0");
    memcpy(d->m, flipY, sizeof flipY);
    memcpy(d->rot, identity, sizeof identity);
    lastError = 0;
    return d;
}
/* Keeps the current view direction (the matrix rows' directions) and scales and moves it so that the extents fill the rectangle x, y, w, h (centred) */
static int fit(Drawing *d, double x, double y, double w, double h)
{
    double r[9], lo[2] = { HUGE_VAL, HUGE_VAL }, hi[2] = { -HUGE_VAL, -HUGE_VAL };
    for (int i = 0; i < 9; i++)
    {
        const double *row = d->m + i / 3 * 3;
        double len = sqrt(row[0] * row[0] + row[1] * row[1] + row[2] * row[2]);
        r[i] = len > 0 ? d->m[i] / len : i % 4 ? 0 : i == 4 ? -1 : 1;
    }
    for (int c = 0; c < 8; c++)
    {
        double p[3] = { c & 1 ? d->ext.right : d->ext.left, c & 2 ? d->ext.top : d->ext.bottom, c & 4 ? d->ext.z2 : d->ext.z1 };
        for (int k = 0; k < 2; k++)
        {
            double v = p[0] * r[k] + p[1] * r[3 + k] + p[2] * r[6 + k];
            lo[k] = fmin(lo[k], v);
            hi[k] = fmax(hi[k], v);
        }
    }
    double sw = hi[0] - lo[0], sh = hi[1] - lo[1];
    double s = fmin(sw > 0 ? w / sw : HUGE_VAL, sh > 0 ? h / sh : HUGE_VAL);
    if (!isfinite(s) || s <= 0)
        s = 1;
    for (int i = 0; i < 9; i++)
        d->m[i] = r[i] * s;
    d->m[9] = x + (w - sw * s) / 2 - lo[0] * s;
    d->m[10] = y + (h - sh * s) / 2 - lo[1] * s;
    d->m[11] = 0;
    return 1;
}

/* --- licence and drawings --- */
int StRgW(const wchar16 *user, const wchar16 *email, const wchar16 *key)
{
    return 0;   /* the stand-in checks no key: every registration is refused */
}
int CADSetSHXOptions(const wchar16 *search, const wchar16 *defPath, const wchar16 *defFont, int useSHX, int useACADPaths)
{
    return 1;   /* draws no text, so no fonts are needed */
}
Drawing *CreateCAD(void *hWnd, const wchar16 *fileName)
{
    char *name = utf8(fileName);
    FILE *f = fopen(name, "rb");
    free(name);
    if (!f)
    {
        lastError = ERROR_FILE_NOT_FOUND;
        return NULL;
    }
    Drawing *d = newDrawing(f);
    fclose(f);
    return d;
}
Drawing *CreateCADEx(void *hWnd, const void *data, const wchar16 *name)
{
    if (!data)   /* no length comes with the data, so it is not read */
    {
        lastError = ERROR_FILE_NOT_FOUND;
        return NULL;
    }
    return newDrawing(NULL);
}
int CloseCAD(Drawing *d)
{
    free(d);
    return 1;
}
int GetLastErrorCAD(wchar16 *buf, int size)
{
    if (lastError)
        put(buf, size, "File not found");
    return lastError;
}

/* --- settings of drawing and snapping: accepted; the stand-in draws nothing and snaps to nothing, so none changes anything --- */
int SetCADBorderType(Drawing *d, int type) { return 1; }
int SetCADBorderSize(Drawing *d, double size) { return 1; }
int CADSetViewPort(Drawing *d, int left, int top, int width, int height) { return 1; }
int SetDefaultColor(Drawing *d, int color) { return 1; }
int SetBlackWhite(Drawing *d, int mode) { return 1; }
int SetObjectSnap(Drawing *d, unsigned flags) { return 1; }
int SetShowLineWeightCAD(Drawing *d, int show) { return 1; }
int SetCADXRefTransparency(Drawing *d, float t) { return 1; }

/* --- layouts and layers --- */
int CADLayoutsCount(Drawing *d) { return sizeof layoutNames / sizeof *layoutNames; }
int DefaultLayoutIndex(Drawing *d) { return d->layout; }
int CADLayoutName(Drawing *d, int index, wchar16 *buf, int size)
{
    if (index < 0 || index >= CADLayoutsCount(d))
        return 0;
    put(buf, size, layoutNames[index]);
    return 1;
}
void *CurrentLayoutCAD(Drawing *d, int index, int change)
{
    if (index < 0 || index >= CADLayoutsCount(d))
        return NULL;
    if (change)
        d->layout = index;
    return (void *)layoutNames[index];
}
int CADLayerCount(Drawing *d) { return d->layerCount; }
Layer *CADLayer(Drawing *d, int index, CADData *data)
{
    if (index < 0 || index >= d->layerCount)
        return NULL;
    Layer *l = &d->layers[index];
    *data = (CADData){ l->flags, l->color, l->name };
    return l;
}
int CADLayerVisible(Layer *l, int visible)
{
    if (!l)
        return 0;
    l->flags = visible ? l->flags | 1 : l->flags & ~1;
    return 1;
}
int SetCADLayerColor(Layer *l, int color)
{
    if (!l)
        return 0;
    l->color = color;
    return 1;
}

/* --- view --- */
int GetExtentsCAD(Drawing *d, FRect *r) { *r = d->ext; return 1; }
int GetBoxCAD(Drawing *d, FRect *r) { *r = d->ext; return 1; }
int GetDrawingMatrix(Drawing *d, double *m) { memcpy(m, d->m, sizeof d->m); return 1; }
int SetDrawingMatrix(Drawing *d, const double *m) { memcpy(d->m, m, sizeof d->m); return 1; }
int CADFitTo(Drawing *d, float x, float y, float w, float h) { return fit(d, x, y, w, h); }
int CADApplyScale(Drawing *d, const Rect *r) { return fit(d, r->left, r->top, r->right - r->left, r->bottom - r->top); }
int CADShowObject(Drawing *d, void *entity, float x, float y, float w, float h, FRect *r)
{
    *r = d->ext;
    return 1;   /* not 2: the caller fits the view itself */
}
int GetScreenPoint(Drawing *d, const FPoint *p, IntPoint *sp)
{
    sp->x = (int)lround(p->x * d->m[0] + p->y * d->m[3] + p->z * d->m[6] + d->m[9]);
    sp->y = (int)lround(p->x * d->m[1] + p->y * d->m[4] + p->z * d->m[7] + d->m[10]);
    return 1;
}
int GetPointCAD(Drawing *d, FPoint *p)
{
    const double *r = d->rot;
    *p = (FPoint){ p->x * r[0] + p->y * r[3] + p->z * r[6], p->x * r[1] + p->y * r[4] + p->z * r[7], p->x * r[2] + p->y * r[5] + p->z * r[8] };
    return 1;
}
/* 0 default, 1 axonometric, 2 front, 3 back, 4 left, 5 right, 6 top, 7 bottom, 8-10 isometric: turn about Z, then tilt about X */
int RotToViewCAD(Drawing *d, int direction)
{
    static const double views[][2] = { { 0, 0 }, { -45, -54.7356 }, { 0, -90 }, { 180, -90 }, { 90, -90 }, { -90, -90 },
                                       { 0, 0 }, { 0, 180 }, { 45, -54.7356 }, { 135, -54.7356 }, { -135, -54.7356 } };
    if (direction < 0 || direction >= (int)(sizeof views / sizeof *views))
        return 0;
    double z = views[direction][0] * M_PI / 180, x = views[direction][1] * M_PI / 180, cz = cos(z), sz = sin(z), cx = cos(x), sx = sin(x);
    double r[9] = { cz, sz * cx, sz * sx, -sz, cz * cx, cz * sx, 0, -sx, cx };
    memcpy(d->rot, r, sizeof r);
    return 1;
}
int DrawCAD(Drawing *d, void *hDC, const Rect *r) { return 1; }     /* draws nothing: the picture stays blank */
int DrawCADEx(Drawing *d, void *cadDraw) { return 0; }
void *CADWrapInstance(Drawing *d, void *typeInfo) { return NULL; }   /* no COM document */
int GetSnapPoint(Drawing *d, int x, int y, FPoint *pointInUCS, SnapData *data)
{
    data->snapType = 9;   /* no entities to snap to */
    return 0;
}
int GetEntityBox(Drawing *d, void *entity, FRect *r) { return 0; }   /* keeps no entities */

/* --- XML API, merge, export --- */
typedef struct { wchar16 *s; size_t n, cap; } Out;
static void outw(Out *o, const wchar16 *s, size_t n)
{
    if (o->n + n + 1 > o->cap)
        o->s = realloc(o->s, (o->cap = (o->n + n + 1) * 2) * sizeof *o->s);
    memcpy(o->s + o->n, s, n * sizeof *s);
    o->n += n;
}
static void out(Out *o, const char *ascii)
{
    for (; *ascii; ascii++)
    {
        wchar16 c = (unsigned char)*ascii;
        outw(o, &c, 1);
    }
}
static int named(const wchar16 *name, size_t n, const char *ascii)
{
    size_t i = 0;
    while (i < n && ascii[i] && name[i] == (unsigned char)ascii[i])
        i++;
    return i == n && !ascii[i];
}
/* Answers <bradedor version="2"><Results><Result Instruction="..."><Output .../></Result>...</Results></bradedor>, one
   Result per element inside the request's root (getbox gives the box); a request to save is not answered */
int ProcessXML(Drawing *d, const wchar16 *xml, Variant *res)
{
    Out o = { 0 };
    int depth = 0;
    out(&o, "<bradedor version=\"2\"><Results>");
    for (const wchar16 *p = xml; *p; )
    {
        if (*p++ != '<')
            continue;
        int closing = *p == '/';
        const wchar16 *name = p += closing;
        while (*p && *p != '>' && *p != '/' && *p != ' ' && *p != '\t' && *p != '\r' && *p != '\n')
            p++;
        size_t n = p - name;
        for (wchar16 q = 0; *p && (q || *p != '>'); p++)
            if (*p == '"' || *p == '\'')
                q = q == *p ? 0 : q ? q : *p;
        depth -= closing;
        if (closing || *name == '?' || *name == '!' || !n)
            continue;
        if (depth == 1)
        {
            if (named(name, n, "save"))
            {
                free(o.s);
                return 0;
            }
            out(&o, "<Result Instruction=\"");
            outw(&o, name, n);
            out(&o, "\"><Output");
            if (named(name, n, "getbox"))
            {
                char box[160];
                locale_t old = uselocale(cLocale());
                snprintf(box, sizeof box, " Box=\"%.17g,%.17g,%.17g,%.17g,%.17g,%.17g\"", d->ext.left, d->ext.top, d->ext.z1, d->ext.right, d->ext.bottom, d->ext.z2);
                uselocale(old);
                out(&o, box);
            }
            out(&o, "/></Result>");
        }
        if (p[-1] != '/')
            depth++;
    }
    out(&o, "</Results></bradedor>");
    if (res->vt == VT_BSTR && res->value)
        free((char *)res->value - 4);
    uint32_t *bstr = malloc(4 + (o.n + 1) * sizeof(wchar16));
    *bstr = (uint32_t)(o.n * sizeof(wchar16));
    memcpy(bstr + 1, o.s, o.n * sizeof(wchar16));
    ((wchar16 *)(bstr + 1))[o.n] = 0;
    res->vt = VT_BSTR;
    res->value = bstr + 1;
    free(o.s);
    return 1;
}
/* Overlays the drawing xref: its extents, placed by pos, scale and rotation (degrees), widen the extents, and
   its layers join as "name|layer" */
int CADAddXRef(Drawing *d, Drawing *xref, const wchar16 *name, const FPoint *pos, const FPoint *scale, double rotation, void *resInsert)
{
    if (!xref)
        return 0;
    double a = rotation * M_PI / 180, c = cos(a), s = sin(a);
    for (int i = 0; i < 8; i++)
    {
        double x = (i & 1 ? xref->ext.right : xref->ext.left) * scale->x, y = (i & 2 ? xref->ext.top : xref->ext.bottom) * scale->y;
        double X = pos->x + x * c - y * s, Y = pos->y + x * s + y * c, Z = pos->z + (i & 4 ? xref->ext.z2 : xref->ext.z1) * scale->z;
        d->ext = (FRect){ fmin(d->ext.left, X), fmax(d->ext.top, Y), fmin(d->ext.z1, Z), fmax(d->ext.right, X), fmin(d->ext.bottom, Y), fmax(d->ext.z2, Z) };
    }
    size_t n = wlen(name);
    for (int i = 0; i < xref->layerCount && d->layerCount < MAX_LAYERS; i++)
    {
        Layer *l = &d->layers[d->layerCount++];
        *l = xref->layers[i];
        Out o = { 0 };
        outw(&o, name, n);
        out(&o, "|");
        outw(&o, xref->layers[i].name, wlen(xref->layers[i].name));
        size_t k = o.n < NAME_LEN - 1 ? o.n : NAME_LEN - 1;
        memcpy(l->name, o.s, k * sizeof(wchar16));
        l->name[k] = 0;
        free(o.s);
    }
    return 1;
}
int SaveCADWithXMLParametrs(Drawing *d, const wchar16 *xmlParams)
{
    return 1;   /* writes no file (0 would mean saved) */
}
