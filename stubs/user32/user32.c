/*
 * Stand-in for Windows' user32.dll, for running Dalsadex.WinForms under Mono on Linux.
 * It exports only the four functions the library imports:
 *   GetKeyState    reads the keyboard of the X server named by DISPLAY (XQueryKeymap);
 *   GetWindowLong, SetWindowLong and EnableWindow keep each window's style bits in a table
 *                  of their own, as no real window styles exist here.
 * Mono finds it as libuser32.so in the application's folder; user32.targets builds it there.
 */
#include <stdlib.h>
#include <X11/Xlib.h>
#include <X11/keysym.h>

#define GWL_STYLE (-16)
#define WS_DISABLED 0x08000000

static Display *display;

static int key_down(const char *keys, KeySym sym)
{
	KeyCode code = XKeysymToKeycode(display, sym);
	return code != 0 && (keys[code / 8] & (1 << (code % 8))) != 0;
}

/* Negative while the key is down, 0 otherwise; only Shift, Control and Alt are known. */
short GetKeyState(int vk)
{
	KeySym left, right;
	char keys[32];
	int down;

	switch (vk) {
	case 0x10: case 0xA0: case 0xA1: left = XK_Shift_L; right = XK_Shift_R; break;
	case 0x11: case 0xA2: case 0xA3: left = XK_Control_L; right = XK_Control_R; break;
	case 0x12: case 0xA4: case 0xA5: left = XK_Alt_L; right = XK_Alt_R; break;
	default: return 0;
	}
	if (display == NULL && (display = XOpenDisplay(NULL)) == NULL)
		return 0;
	XQueryKeymap(display, keys);
	/* 0xA0..0xA5 are the left (even) and right (odd) keys; the others are either one. */
	down = (vk < 0xA0 || vk % 2 == 0) && key_down(keys, left);
	down = down || ((vk < 0xA0 || vk % 2 == 1) && key_down(keys, right));
	return down ? (short)0x8000 : 0;
}

struct entry {
	void *hwnd;
	int index;
	int value;
};

static struct entry *table;
static int count, capacity;

static struct entry *find(void *hwnd, int index)
{
	int i;

	for (i = 0; i < count; i++)
		if (table[i].hwnd == hwnd && table[i].index == index)
			return &table[i];
	if (count == capacity) {
		int grown_capacity = capacity ? capacity * 2 : 64;
		struct entry *grown = realloc(table, grown_capacity * sizeof *table);
		if (grown == NULL)
			return NULL;
		table = grown;
		capacity = grown_capacity;
	}
	table[count].hwnd = hwnd;
	table[count].index = index;
	table[count].value = 0;
	return &table[count++];
}

int GetWindowLong(void *hwnd, int index)
{
	struct entry *e = find(hwnd, index);
	return e ? e->value : 0;
}

/* Returns the previous value. */
int SetWindowLong(void *hwnd, int index, int value)
{
	struct entry *e = find(hwnd, index);
	int old;

	if (e == NULL)
		return 0;
	old = e->value;
	e->value = value;
	return old;
}

/* Returns nonzero if the window was disabled before. */
int EnableWindow(void *hwnd, int enable)
{
	int old = GetWindowLong(hwnd, GWL_STYLE);

	SetWindowLong(hwnd, GWL_STYLE, enable ? old & ~WS_DISABLED : old | WS_DISABLED);
	return (old & WS_DISABLED) != 0;
}
