/* Stand-in for the usage log sender (MmDesignPartner.exe), which is not part of this project: it
 * opens a window with the sender's title (Constants.LogSenderWindowTitle) and exits when that
 * window is asked to close. */
#include <X11/Xlib.h>

#define LOG_SENDER_WINDOW_TITLE "MindManager DesignPartner Application"

int main(void)
{
    Display *display = XOpenDisplay(NULL);
    Window window;
    Atom deleteWindow;
    XEvent event;

    if (display == NULL)
        return 1;
    window = XCreateSimpleWindow(display, DefaultRootWindow(display), 0, 0, 200, 50, 0, 0, 0);
    XStoreName(display, window, LOG_SENDER_WINDOW_TITLE);
    deleteWindow = XInternAtom(display, "WM_DELETE_WINDOW", False);
    XSetWMProtocols(display, window, &deleteWindow, 1);
    XMapWindow(display, window);
    for (;;) {
        XNextEvent(display, &event);
        if (event.type == ClientMessage && (Atom)event.xclient.data.l[0] == deleteWindow)
            break;
    }
    XCloseDisplay(display);
    return 0;
}
