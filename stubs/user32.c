/*
 * Stand-in for Windows' user32.dll and gdi32.dll, so that the program runs under Mono on Linux.
 * It is no rebuild of either: it serves only the calls the program makes.
 *  - SetWindowsHookEx starts, for a low-level mouse or keyboard hook, a thread that polls the X
 *    display (the pointer's position, the two Ctrl keys) and calls the hook procedure with the
 *    Windows message (WM_MOUSEMOVE, WM_KEYDOWN, WM_KEYUP) and struct, as Windows would;
 *    UnhookWindowsHookEx stops it; CallNextHookEx returns 0.
 *  - UpdateLayeredWindow prints one line a call on stderr (size, position, alpha); where the
 *    environment variable USER32_STUB_PICTURE names a file, it writes there, as PNG, the picture
 *    it was handed. No compositor is rebuilt.
 *  - The DC and bitmap calls hand back handles; a bitmap handle is the libgdiplus bitmap that
 *    Mono's Bitmap.GetHbitmap makes, which DeleteObject disposes. SendMessage prints and returns 0.
 * Mono finds this library as libuser32.so for user32.dll; stubs/mono.config maps gdi32 to it.
 */
#include <X11/Xlib.h>
#include <X11/keysym.h>
#include <dlfcn.h>
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <unistd.h>

#define WH_KEYBOARD_LL 13
#define WH_MOUSE_LL 14
#define WM_KEYDOWN 0x0100
#define WM_KEYUP 0x0101
#define WM_MOUSEMOVE 0x0200
#define VK_LCONTROL 0xA2
#define VK_RCONTROL 0xA3
#define MAX_HOOKS 8

typedef int (*HOOKPROC)(int code, int wParam, void *lParam);
typedef struct { int x, y; } POINT;
typedef struct { int cx, cy; } SIZE;
typedef struct { unsigned char op, flags, alpha, format; } BLENDFUNCTION;
typedef struct { POINT pt; uint32_t mouseData, flags, time; uintptr_t extra; } MSLLHOOKSTRUCT;
typedef struct { uint32_t vkCode, scanCode, flags, time; uintptr_t extra; } KBDLLHOOKSTRUCT;
typedef struct { uint32_t d1; uint16_t d2, d3; unsigned char d4[8]; } GUID;
typedef struct { void *selected; } DC;

struct hook {
	int type;
	HOOKPROC proc;
	volatile int running;
	pthread_t thread;
};

/* A hook's id is its index here plus one. */
static struct hook hooks[MAX_HOOKS];
static DC screen;

static void *gdiplus(const char *name)
{
	void *library = dlopen("libgdiplus.so.0", RTLD_LAZY);
	return library ? dlsym(library, name) : NULL;
}

static void *poll_display(void *arg)
{
	struct hook *h = arg;
	Display *display = XOpenDisplay(NULL);
	if (!display)
		return NULL;
	KeyCode keys[2] = { XKeysymToKeycode(display, XK_Control_L), XKeysymToKeycode(display, XK_Control_R) };
	uint32_t vks[2] = { VK_LCONTROL, VK_RCONTROL };
	int down[2] = { 0, 0 };
	int lastx = 0, lasty = 0;
	/* As on Windows, only a change is reported: the first poll takes the state as it is. */
	int first = 1;
	while (h->running) {
		if (h->type == WH_MOUSE_LL) {
			Window root, child;
			int x, y, wx, wy;
			unsigned int mask;
			if (XQueryPointer(display, DefaultRootWindow(display), &root, &child, &x, &y, &wx, &wy, &mask)) {
				if (!first && (x != lastx || y != lasty)) {
					MSLLHOOKSTRUCT s = { { x, y }, 0, 0, 0, 0 };
					h->proc(0, WM_MOUSEMOVE, &s);
				}
				lastx = x;
				lasty = y;
			}
		} else {
			char keymap[32];
			XQueryKeymap(display, keymap);
			for (int i = 0; i < 2; i++) {
				int now = (keymap[keys[i] / 8] >> (keys[i] % 8)) & 1;
				if (!first && now != down[i]) {
					KBDLLHOOKSTRUCT s = { vks[i], keys[i], 0, 0, 0 };
					h->proc(0, now ? WM_KEYDOWN : WM_KEYUP, &s);
				}
				down[i] = now;
			}
		}
		first = 0;
		usleep(20000);
	}
	XCloseDisplay(display);
	return NULL;
}

int SetWindowsHookEx(int type, HOOKPROC proc, void *module, int thread)
{
	if (type != WH_MOUSE_LL && type != WH_KEYBOARD_LL)
		return 0;
	for (int i = 0; i < MAX_HOOKS; i++) {
		if (hooks[i].proc == NULL) {
			hooks[i].type = type;
			hooks[i].proc = proc;
			hooks[i].running = 1;
			if (pthread_create(&hooks[i].thread, NULL, poll_display, &hooks[i]) != 0) {
				hooks[i].proc = NULL;
				return 0;
			}
			return i + 1;
		}
	}
	return 0;
}

int CallNextHookEx(int hook, int code, int wParam, void *lParam)
{
	return 0;
}

int UnhookWindowsHookEx(int hook)
{
	if (hook < 1 || hook > MAX_HOOKS || hooks[hook - 1].proc == NULL)
		return 0;
	hooks[hook - 1].running = 0;
	pthread_join(hooks[hook - 1].thread, NULL);
	hooks[hook - 1].proc = NULL;
	return 1;
}

intptr_t SendMessage(void *hwnd, unsigned int msg, intptr_t wParam, int lParam)
{
	fprintf(stderr, "SendMessage: message 0x%X wParam %ld\n", msg, (long) wParam);
	return 0;
}

void *GetDC(void *hwnd)
{
	return &screen;
}

int ReleaseDC(void *hwnd, void *dc)
{
	return 1;
}

void *CreateCompatibleDC(void *dc)
{
	return calloc(1, sizeof(DC));
}

int DeleteDC(void *dc)
{
	free(dc);
	return 1;
}

void *SelectObject(void *dc, void *object)
{
	void *old = ((DC *) dc)->selected;
	((DC *) dc)->selected = object;
	return old;
}

int DeleteObject(void *object)
{
	int (*dispose)(void *) = gdiplus("GdipDisposeImage");
	return dispose && object && dispose(object) == 0;
}

int UpdateLayeredWindow(void *hwnd, void *dst, POINT *position, SIZE *size, void *src, POINT *source,
                        uint32_t key, BLENDFUNCTION *blend, uint32_t flags)
{
	fprintf(stderr, "UpdateLayeredWindow: size %dx%d position %d,%d alpha %d\n",
	        size->cx, size->cy, position->x, position->y, blend->alpha);
	const char *file = getenv("USER32_STUB_PICTURE");
	int (*save)(void *, const uint16_t *, const GUID *, void *) = gdiplus("GdipSaveImageToFile");
	if (file && save && src && ((DC *) src)->selected) {
		static const GUID png = { 0x557CF406, 0x1A04, 0x11D3, { 0x9A, 0x73, 0x00, 0x00, 0xF8, 0x1E, 0xF3, 0x2E } };
		uint16_t name[4096];
		size_t n = strlen(file) < 4095 ? strlen(file) : 4095;
		for (size_t i = 0; i <= n; i++)
			name[i] = i < n ? (unsigned char) file[i] : 0;
		save(((DC *) src)->selected, name, &png, NULL);
	}
	return 1;
}
