/* Stand-in for the two user32.dll calls of CDIntfControl.EventMonitor, which Linux lacks; built as
 * libuser32.so, which Mono loads for DllImport("user32.dll"). The X server's atom table stands for the
 * system's table of registered messages, so every library in the process gets the same number; X11
 * windows have no classes, so each window is named as its own class, from its id. */
#include <stdio.h>
#include <X11/Xlib.h>

static Display *display;

unsigned int RegisterWindowMessage(const char *name)
{
	if (!display && !(display = XOpenDisplay(NULL)))
		return 0;
	return 0xC000 + (unsigned int) XInternAtom(display, name, False);
}

int GetClassName(unsigned long hWnd, char *name, int max)
{
	return snprintf(name, max, "Window%lu", hWnd);
}
