/* Stand-in for the Windows calls that give OpenGL a window and a context (opengl32.dll wgl*, user32 GetDC, gdi32
 * ChoosePixelFormat/SetPixelFormat), which do not exist off Windows. It gives Mesa's libGL a current context through
 * GLX on the control's X window (Mono's Control.Handle is the control's X window id):
 * - GetDC(hwnd): a "device context" for the window (one per window);
 * - ChoosePixelFormat: a GLX visual with the descriptor's double buffering, depth and stencil bits (its visual id);
 * - SetPixelFormat: a child X window of the control with that visual, at the control's client size; it takes no input,
 *   so the mouse and keys still reach the control, and the control's own (double-buffered) painting does not cover it;
 * - wglCreateContext, wglDeleteContext, wglMakeCurrent (which also brings the child to the control's size),
 *   wglSwapBuffers, wglGetProcAddress, wglGetCurrentContext, wglGetCurrentDC: their glX* counterparts.
 * Under xvfb-run Mesa draws in software (libgl1-mesa-dri). Mono finds it through the dllmap in CADImport.dll.config.
 * Built by .ci/run:  gcc -shared -fPIC -O2 -o stubs/wgl/build/libwgl.so stubs/wgl/wgl.c -lGL -lX11
 */
#include <stdint.h>
#include <stdlib.h>
#include <X11/Xlib.h>
#include <GL/glx.h>

typedef struct   /* PIXELFORMATDESCRIPTOR */
{
    uint16_t nSize, nVersion;
    uint32_t dwFlags;
    uint8_t iPixelType, cColorBits, cRedBits, cRedShift, cGreenBits, cGreenShift, cBlueBits, cBlueShift, cAlphaBits,
        cAlphaShift, cAccumBits, cAccumRedBits, cAccumGreenBits, cAccumBlueBits, cAccumAlphaBits, cDepthBits,
        cStencilBits, cAuxBuffers, iLayerType, bReserved;
    uint32_t dwLayerMask, dwVisibleMask, dwDamageMask;
} PixelFormatDescriptor;

#define PFD_DOUBLEBUFFER 1

typedef struct Dc   /* the control's window and the child window OpenGL draws in */
{
    Window parent, child;
    XVisualInfo *visual;
    struct Dc *next;
} Dc;

static Display *display;
static Dc *dcs, *currentDc;
static GLXContext currentContext;

/* The child window takes the size of the control's window */
static void Fit(Dc *dc)
{
    XWindowAttributes parent, child;
    if (!dc->child || !XGetWindowAttributes(display, dc->parent, &parent) || !XGetWindowAttributes(display, dc->child, &child))
        return;
    if (parent.width != child.width || parent.height != child.height)
    {
        XResizeWindow(display, dc->child, parent.width, parent.height);
        XSync(display, False);
    }
}

Dc *GetDC(Window hwnd)
{
    Dc *dc;
    if (!display && !(display = XOpenDisplay(NULL)))
        return NULL;
    for (dc = dcs; dc; dc = dc->next)
        if (dc->parent == hwnd)
            return dc;
    dc = calloc(1, sizeof(Dc));
    dc->parent = hwnd;
    dc->next = dcs;
    dcs = dc;
    return dc;
}

int ChoosePixelFormat(Dc *dc, const PixelFormatDescriptor *pfd)
{
    int attributes[16], n = 0;
    XVisualInfo *visual;
    if (!dc || !pfd)
        return 0;
    attributes[n++] = GLX_RGBA;
    if (pfd->dwFlags & PFD_DOUBLEBUFFER)
        attributes[n++] = GLX_DOUBLEBUFFER;
    attributes[n++] = GLX_RED_SIZE;
    attributes[n++] = 1;
    attributes[n++] = GLX_GREEN_SIZE;
    attributes[n++] = 1;
    attributes[n++] = GLX_BLUE_SIZE;
    attributes[n++] = 1;
    attributes[n++] = GLX_DEPTH_SIZE;
    attributes[n++] = pfd->cDepthBits;
    attributes[n++] = GLX_STENCIL_SIZE;
    attributes[n++] = pfd->cStencilBits;
    attributes[n] = None;
    if (!(visual = glXChooseVisual(display, DefaultScreen(display), attributes)))
        return 0;
    if (dc->visual)
        XFree(dc->visual);
    dc->visual = visual;
    return (int)visual->visualid;
}

int SetPixelFormat(Dc *dc, int format, const PixelFormatDescriptor *pfd)
{
    XWindowAttributes parent;
    XSetWindowAttributes attributes;
    if (!dc || !dc->visual || (int)dc->visual->visualid != format || !XGetWindowAttributes(display, dc->parent, &parent))
        return 0;
    if (dc->child)
        return 1;
    attributes.colormap = XCreateColormap(display, dc->parent, dc->visual->visual, AllocNone);
    attributes.border_pixel = 0;
    attributes.background_pixmap = None;
    attributes.event_mask = 0;
    dc->child = XCreateWindow(display, dc->parent, 0, 0, parent.width > 0 ? parent.width : 1, parent.height > 0 ? parent.height : 1,
        0, dc->visual->depth, InputOutput, dc->visual->visual, CWColormap | CWBorderPixel | CWBackPixmap | CWEventMask, &attributes);
    XMapWindow(display, dc->child);
    XSync(display, False);
    return 1;
}

GLXContext wglCreateContext(Dc *dc)
{
    return dc && dc->visual ? glXCreateContext(display, dc->visual, NULL, True) : NULL;
}

int wglDeleteContext(GLXContext context)
{
    if (!display || !context)
        return 0;
    if (context == currentContext)
    {
        glXMakeCurrent(display, None, NULL);
        currentContext = NULL;
        currentDc = NULL;
    }
    glXDestroyContext(display, context);
    return 1;
}

int wglMakeCurrent(Dc *dc, GLXContext context)
{
    if (!display)
        return 0;
    if (!dc || !context || !dc->child)
    {
        currentDc = NULL;
        currentContext = NULL;
        return glXMakeCurrent(display, None, NULL);
    }
    Fit(dc);
    if (!glXMakeCurrent(display, dc->child, context))
        return 0;
    currentDc = dc;
    currentContext = context;
    return 1;
}

int wglSwapBuffers(Dc *dc)
{
    if (!dc || !dc->child)
        return 0;
    glXSwapBuffers(display, dc->child);
    XFlush(display);
    return 1;
}

void *wglGetProcAddress(const char *name)
{
    return (void *)glXGetProcAddressARB((const GLubyte *)name);
}

GLXContext wglGetCurrentContext(void)
{
    return currentContext;
}

Dc *wglGetCurrentDC(void)
{
    return currentDc;
}
