/* Stand-in for Windows' user32.dll over Xlib: the calls LV2CSharp makes; a window handle is an X window id. */
#include <string.h>
#include <X11/Xlib.h>
#include <X11/Xatom.h>

static Display *display;
static XErrorHandler previous;
static int failed;

static int ignore(Display *d, XErrorEvent *e) { failed = 1; return 0; }

/* X errors are ignored while a call works (Xlib's default one ends the process); a call that met one returns 0. */
static Display *begin(void)
{
    if (!display) display = XOpenDisplay(NULL);
    previous = XSetErrorHandler(ignore);
    failed = 0;
    return display;
}

static long end(long result)
{
    XSync(display, False);
    XSetErrorHandler(previous);
    return failed ? 0 : result;
}

int FindWindow(const char *className, const char *windowName)
{
    Window root, parent, *children, found = 0;
    unsigned int count, i;
    char *name;
    Display *d = begin();
    if (XQueryTree(d, DefaultRootWindow(d), &root, &parent, &children, &count)) {
        for (i = 0; i < count && !found; i++)
            if (XFetchName(d, children[i], &name)) {
                if (strcmp(name, windowName) == 0) found = children[i];
                XFree(name);
            }
        XFree(children);
    }
    return end(found);
}

int IsWindow(Window w)
{
    XWindowAttributes a;
    return end(XGetWindowAttributes(begin(), w, &a) != 0);
}

int IsWindowVisible(Window w)
{
    XWindowAttributes a;
    return end(XGetWindowAttributes(begin(), w, &a) && a.map_state == IsViewable);
}

int IsWindowEnabled(Window w) { return IsWindow(w); }

Window SetParent(Window child, Window parent)
{
    Window root, old = 0, *children = NULL;
    unsigned int count;
    Display *d = begin();
    XQueryTree(d, child, &root, &old, &children, &count);
    if (children) XFree(children);
    XReparentWindow(d, child, parent, 0, 0);
    return end(old);
}

int MoveWindow(Window w, int x, int y, int cx, int cy, int repaint)
{
    XMoveResizeWindow(begin(), w, x, y, cx, cy);
    return end(1);
}

/* X has no window styles: the style (GWL_STYLE, the only index used) is kept in a property, WS_OVERLAPPEDWINDOW until set. */
int GetWindowLong(Window w, int index)
{
    Atom type;
    int format;
    unsigned long count, left;
    unsigned char *data = NULL;
    long style = 0x00CF0000;
    Display *d = begin();
    XGetWindowProperty(d, w, XInternAtom(d, "_WIN32_STYLE", False), 0, 1, False, XA_CARDINAL, &type, &format, &count, &left, &data);
    if (data) {
        style = *(long *)data;
        XFree(data);
    }
    return end(style);
}

int SetWindowLong(Window w, int index, int value)
{
    int old = GetWindowLong(w, index);
    long style = value;
    Display *d = begin();
    XChangeProperty(d, w, XInternAtom(d, "_WIN32_STYLE", False), XA_CARDINAL, 32, PropModeReplace, (unsigned char *)&style, 1);
    return end(old);
}

int UpdateWindow(Window w)
{
    XClearArea(begin(), w, 0, 0, 0, 0, True);
    return end(1);
}

/* WM_CLOSE (0x0010) becomes X's request to close: WM_PROTOCOLS with WM_DELETE_WINDOW. */
int PostMessage(Window w, unsigned int message, long wParam, long lParam)
{
    Display *d = begin();
    XEvent e = { .xclient = { .type = ClientMessage, .window = w, .format = 32 } };
    if (message != 0x0010) return end(0);
    e.xclient.message_type = XInternAtom(d, "WM_PROTOCOLS", False);
    e.xclient.data.l[0] = XInternAtom(d, "WM_DELETE_WINDOW", False);
    return end(XSendEvent(d, w, False, NoEventMask, &e) != 0);
}
