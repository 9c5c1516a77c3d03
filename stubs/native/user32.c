/* Stand-in for Windows' User32.dll, as libUser32.so, on the X11 display: FindWindow finds a
 * window by its title, and SendMessage with WM_CLOSE asks that window to close. */
#include <string.h>
#include <X11/Xlib.h>
#include <X11/Xutil.h>

#define WM_CLOSE 0x0010

static Window find_titled(Display *display, Window window, const char *title)
{
    Window root, parent, *children = NULL, found = 0;
    unsigned int count, i;
    char *name = NULL;

    if (XFetchName(display, window, &name) && name != NULL) {
        int match = strcmp(name, title) == 0;
        XFree(name);
        if (match)
            return window;
    }
    if (!XQueryTree(display, window, &root, &parent, &children, &count))
        return 0;
    for (i = 0; i < count && !found; i++)
        found = find_titled(display, children[i], title);
    if (children != NULL)
        XFree(children);
    return found;
}

unsigned int FindWindow(const char *className, const char *windowName)
{
    Display *display;
    Window found;

    (void)className;
    if (windowName == NULL || (display = XOpenDisplay(NULL)) == NULL)
        return 0;
    found = find_titled(display, DefaultRootWindow(display), windowName);
    XCloseDisplay(display);
    return (unsigned int)found;
}

long SendMessage(unsigned int hwnd, unsigned int msg, void *wParam, void *lParam)
{
    Display *display;
    XEvent event;

    (void)wParam;
    (void)lParam;
    if (msg != WM_CLOSE || hwnd == 0 || (display = XOpenDisplay(NULL)) == NULL)
        return 0;
    memset(&event, 0, sizeof(event));
    event.xclient.type = ClientMessage;
    event.xclient.window = hwnd;
    event.xclient.message_type = XInternAtom(display, "WM_PROTOCOLS", False);
    event.xclient.format = 32;
    event.xclient.data.l[0] = XInternAtom(display, "WM_DELETE_WINDOW", False);
    event.xclient.data.l[1] = CurrentTime;
    XSendEvent(display, hwnd, False, NoEventMask, &event);
    XCloseDisplay(display);
    return 0;
}
