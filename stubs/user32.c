/*
 * Stand-in for the Windows desktop (user32 and shcore); not part of the library.
 * Built into libuser32.so and libshcore.so beside the test and example assemblies, where Mono
 * looks for DllImport("user32.dll") and ("shcore.dll"). Monitors come from STUB_MONITORS, read
 * at each call: "left,top,right,bottom,workLeft,workTop,workRight,workBottom,dpi" per monitor,
 * ';' between monitors, the first one primary. Windows are made by CreateWindowExW and held in
 * this process's memory. Failures set errno, which Mono reads as the last Win32 error.
 */
#define _GNU_SOURCE
#include <errno.h>
#include <stddef.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <unistd.h>

typedef uint16_t WCHAR;
typedef int BOOL;
typedef struct { int left, top, right, bottom; } RECT;
typedef struct { int x, y; } POINT;
typedef struct { uint32_t length, flags, showCmd; POINT minPosition, maxPosition; RECT normalPosition; } WINDOWPLACEMENT;
typedef struct { uint32_t cbSize; RECT monitor, work; uint32_t flags; WCHAR device[32]; } MONITORINFOEXW;
typedef struct { uint32_t cb; WCHAR name[32]; WCHAR string[128]; uint32_t stateFlags; WCHAR id[128]; } DISPLAY_DEVICEW;
typedef BOOL (*MONITORENUMPROC)(void *monitor, void *hdc, RECT *rect, intptr_t data);

#define MAX_MONITORS 16
#define MONITOR_BASE 0x1000
#define WINDOW_BASE 0x10000
#define ERROR_INVALID_PARAMETER 87
#define ERROR_INVALID_WINDOW_HANDLE 1400
#define ERROR_INVALID_INDEX 1413
#define WS_MAXIMIZE 0x01000000u
#define SW_SHOWNORMAL 1
#define SW_MAXIMIZE 3
#define GWL_STYLE (-16)
#define GWL_EXSTYLE (-20)
#define SM_XVIRTUALSCREEN 76
#define SM_YVIRTUALSCREEN 77
#define SM_CXVIRTUALSCREEN 78
#define SM_CYVIRTUALSCREEN 79
#define SM_CMONITORS 80

typedef struct { RECT bounds, work; unsigned dpi; } Monitor;
typedef struct { uint32_t style, exStyle, showCmd; int pid, tid; RECT normal; WCHAR *className, *text; } Window;

static Window *windows;
static int windowCount;

/* Reads STUB_MONITORS into m; unset, one 1920x1080 monitor with a 40 pixel taskbar. */
static int read_monitors(Monitor *m)
{
    const char *s = getenv("STUB_MONITORS");
    int n = 0, used = 0;
    if (s == NULL || *s == '\0') {
        m[0] = (Monitor){ { 0, 0, 1920, 1080 }, { 0, 0, 1920, 1040 }, 96 };
        return 1;
    }
    while (n < MAX_MONITORS && sscanf(s, " %d,%d,%d,%d,%d,%d,%d,%d,%u%n",
               &m[n].bounds.left, &m[n].bounds.top, &m[n].bounds.right, &m[n].bounds.bottom,
               &m[n].work.left, &m[n].work.top, &m[n].work.right, &m[n].work.bottom, &m[n].dpi, &used) == 9) {
        n++;
        s += used;
        if (*s++ != ';')
            break;
    }
    return n;
}

static int monitor_index(void *hMonitor, Monitor *m)
{
    intptr_t i = (intptr_t)hMonitor - MONITOR_BASE;
    return i >= 0 && i < read_monitors(m) ? (int)i : -1;
}

/* The monitor holding the rect's centre, else the nearest one. */
static int monitor_for(RECT r, Monitor *m)
{
    int n = read_monitors(m), best = 0;
    long cx = (r.left + r.right) / 2, cy = (r.top + r.bottom) / 2, bestDistance = -1;
    for (int i = 0; i < n; i++) {
        long dx = cx < m[i].bounds.left ? m[i].bounds.left - cx : cx >= m[i].bounds.right ? cx - m[i].bounds.right + 1 : 0;
        long dy = cy < m[i].bounds.top ? m[i].bounds.top - cy : cy >= m[i].bounds.bottom ? cy - m[i].bounds.bottom + 1 : 0;
        if (bestDistance < 0 || dx * dx + dy * dy < bestDistance) {
            bestDistance = dx * dx + dy * dy;
            best = i;
        }
    }
    return best;
}

static Window *find_window(void *hWnd)
{
    intptr_t i = (intptr_t)hWnd - WINDOW_BASE;
    if (i < 0 || i >= windowCount) {
        errno = ERROR_INVALID_WINDOW_HANDLE;
        return NULL;
    }
    errno = 0;
    return &windows[i];
}

static size_t wlen(const WCHAR *s)
{
    size_t n = 0;
    while (s != NULL && s[n] != 0)
        n++;
    return n;
}

/* Copies src into dst of max characters, cut to fit; returns the characters copied. */
static int wcopy(WCHAR *dst, int max, const WCHAR *src)
{
    int n = (int)wlen(src);
    if (max <= 0)
        return 0;
    if (n > max - 1)
        n = max - 1;
    memcpy(dst, src, n * sizeof(WCHAR));
    dst[n] = 0;
    return n;
}

static void wput(WCHAR *dst, int max, const char *src)
{
    int i = 0;
    for (; src[i] != '\0' && i < max - 1; i++)
        dst[i] = (WCHAR)src[i];
    dst[i] = 0;
}

static WCHAR *wdup(const WCHAR *s)
{
    /* A class given as an atom is a number below 0x10000, not a string. */
    size_t n = (uintptr_t)s < 0x10000 ? 0 : wlen(s);
    WCHAR *d = calloc(n + 1, sizeof(WCHAR));
    if (n > 0)
        memcpy(d, s, n * sizeof(WCHAR));
    return d;
}

int GetSystemMetrics(int index)
{
    Monitor m[MAX_MONITORS];
    int n = read_monitors(m);
    RECT box = m[0].bounds;
    for (int i = 1; i < n; i++) {
        if (m[i].bounds.left < box.left) box.left = m[i].bounds.left;
        if (m[i].bounds.top < box.top) box.top = m[i].bounds.top;
        if (m[i].bounds.right > box.right) box.right = m[i].bounds.right;
        if (m[i].bounds.bottom > box.bottom) box.bottom = m[i].bounds.bottom;
    }
    switch (index) {
    case SM_CMONITORS: return n;
    case SM_XVIRTUALSCREEN: return box.left;
    case SM_YVIRTUALSCREEN: return box.top;
    case SM_CXVIRTUALSCREEN: return box.right - box.left;
    case SM_CYVIRTUALSCREEN: return box.bottom - box.top;
    default: return 0;
    }
}

BOOL EnumDisplayMonitors(void *hdc, const RECT *clip, MONITORENUMPROC proc, intptr_t data)
{
    Monitor m[MAX_MONITORS];
    int n = read_monitors(m);
    for (int i = 0; i < n; i++) {
        /* Room past the RECT: the library's callback takes a larger managed Rect. */
        struct { RECT rect; char room[16]; } box = { m[i].bounds };
        if (!proc((void *)(intptr_t)(MONITOR_BASE + i), hdc, &box.rect, data))
            break;
    }
    return 1;
}

BOOL GetMonitorInfoW(void *hMonitor, MONITORINFOEXW *info)
{
    Monitor m[MAX_MONITORS];
    int i = monitor_index(hMonitor, m);
    char name[32];
    if (i < 0)
        return 0;
    info->monitor = m[i].bounds;
    info->work = m[i].work;
    info->flags = i == 0 ? 1 : 0;
    if (info->cbSize >= sizeof(MONITORINFOEXW)) {
        snprintf(name, sizeof name, "\\\\.\\DISPLAY%d", i + 1);
        wput(info->device, 32, name);
    }
    return 1;
}

/* The one monitor attached to the display named by device, "\\.\DISPLAYn". */
BOOL EnumDisplayDevicesW(const WCHAR *device, uint32_t devNum, DISPLAY_DEVICEW *dd, uint32_t flags)
{
    Monitor m[MAX_MONITORS];
    char name[32], text[128];
    int n = read_monitors(m);
    for (int i = 0; i < n && devNum == 0 && dd->cb >= sizeof(DISPLAY_DEVICEW); i++) {
        WCHAR wide[32];
        snprintf(name, sizeof name, "\\\\.\\DISPLAY%d", i + 1);
        wput(wide, 32, name);
        if (device == NULL || wlen(device) != wlen(wide) || memcmp(device, wide, wlen(wide) * sizeof(WCHAR)) != 0)
            continue;
        snprintf(text, sizeof text, "%s\\Monitor0", name);
        wput(dd->name, 32, text);
        wput(dd->string, 128, "Stand-in monitor");
        dd->stateFlags = 1;
        snprintf(text, sizeof text, "\\\\?\\DISPLAY#STUB%04d#%d", i + 1, flags);
        wput(dd->id, 128, text);
        return 1;
    }
    return 0;
}

int GetDpiForMonitor(void *hMonitor, int dpiType, unsigned *dpiX, unsigned *dpiY)
{
    Monitor m[MAX_MONITORS];
    int i = monitor_index(hMonitor, m);
    if (i < 0)
        return (int)0x80070057; /* E_INVALIDARG */
    *dpiX = *dpiY = m[i].dpi;
    return 0;
}

void *CreateWindowExW(uint32_t exStyle, const WCHAR *className, const WCHAR *windowName, uint32_t style,
    int x, int y, int width, int height, void *parent, void *menu, void *instance, void *param)
{
    Window *grown = realloc(windows, (windowCount + 1) * sizeof(Window));
    if (grown == NULL)
        return NULL;
    windows = grown;
    windows[windowCount] = (Window){ style & ~WS_MAXIMIZE, exStyle, style & WS_MAXIMIZE ? SW_MAXIMIZE : SW_SHOWNORMAL,
        getpid(), gettid(), { x, y, x + width, y + height }, wdup(className), wdup(windowName) };
    return (void *)(intptr_t)(WINDOW_BASE + windowCount++);
}

void *MonitorFromWindow(void *hWnd, uint32_t flags)
{
    Monitor m[MAX_MONITORS];
    Window *w = find_window(hWnd);
    return w == NULL ? NULL : (void *)(intptr_t)(MONITOR_BASE + monitor_for(w->normal, m));
}

/* The normal position, or the monitor's work area while the window is shown maximized. */
BOOL GetWindowRect(void *hWnd, RECT *rect)
{
    Monitor m[MAX_MONITORS];
    Window *w = find_window(hWnd);
    if (w == NULL)
        return 0;
    *rect = w->showCmd == SW_MAXIMIZE ? m[monitor_for(w->normal, m)].work : w->normal;
    return 1;
}

BOOL GetWindowPlacement(void *hWnd, WINDOWPLACEMENT *wp)
{
    Window *w = find_window(hWnd);
    if (w == NULL)
        return 0;
    *wp = (WINDOWPLACEMENT){ sizeof(WINDOWPLACEMENT), 0, w->showCmd, { -1, -1 }, { -1, -1 }, w->normal };
    return 1;
}

BOOL SetWindowPlacement(void *hWnd, const WINDOWPLACEMENT *wp)
{
    Window *w = find_window(hWnd);
    if (w == NULL)
        return 0;
    if (wp->length != sizeof(WINDOWPLACEMENT)) {
        errno = ERROR_INVALID_PARAMETER;
        return 0;
    }
    w->showCmd = wp->showCmd;
    w->normal = wp->normalPosition;
    return 1;
}

int GetWindowTextLengthW(void *hWnd)
{
    Window *w = find_window(hWnd);
    return w == NULL ? 0 : (int)wlen(w->text);
}

int GetWindowTextW(void *hWnd, WCHAR *buffer, int max)
{
    Window *w = find_window(hWnd);
    if (w == NULL) {
        if (max > 0)
            buffer[0] = 0;
        return 0;
    }
    return wcopy(buffer, max, w->text);
}

int GetClassNameW(void *hWnd, WCHAR *buffer, int max)
{
    Window *w = find_window(hWnd);
    return w == NULL ? 0 : wcopy(buffer, max, w->className);
}

int32_t GetWindowLongW(void *hWnd, int index)
{
    Window *w = find_window(hWnd);
    if (w == NULL)
        return 0;
    if (index == GWL_STYLE)
        return (int32_t)(w->style | (w->showCmd == SW_MAXIMIZE ? WS_MAXIMIZE : 0));
    if (index == GWL_EXSTYLE)
        return (int32_t)w->exStyle;
    errno = ERROR_INVALID_INDEX;
    return 0;
}

uint32_t GetWindowThreadProcessId(void *hWnd, uint32_t *processId)
{
    Window *w = find_window(hWnd);
    if (processId != NULL)
        *processId = w == NULL ? 0 : (uint32_t)w->pid;
    return w == NULL ? 0 : (uint32_t)w->tid;
}
