// Stand-in for user32 (the Windows window API) as TransparentWindow calls it: one window and the desktop, keeping what they are given.
#include <stdint.h>

typedef struct { int32_t left, top, right, bottom; } rect_t;

static rect_t desktop = { 0, 0, 1920, 1080 };
static rect_t window = { 0, 0, 1280, 720 };
static int32_t styles[32];
static int32_t layered_key, layered_flags;
static uint8_t layered_alpha;
static void *insert_after;

void *GetActiveWindow(void) { return (void *)1; }

void *GetDesktopWindow(void) { return (void *)2; }

int64_t GetWindowRect(void *hwnd, rect_t *rect)
{
    *rect = hwnd == (void *)2 ? desktop : window;
    return 1;
}

int32_t GetWindowLong(void *hwnd, int32_t index) { return styles[-index]; }

int32_t SetWindowLong(void *hwnd, int32_t index, int32_t value)
{
    int32_t previous = styles[-index];
    styles[-index] = value;
    return previous == 0 ? 1 : previous;
}

int32_t ShowWindowAsync(void *hwnd, int32_t show) { return 1; }

int32_t SetLayeredWindowAttributes(void *hwnd, int32_t key, uint8_t alpha, int32_t flags)
{
    layered_key = key;
    layered_alpha = alpha;
    layered_flags = flags;
    return 1;
}

int32_t SetWindowPos(void *hwnd, int32_t after, int32_t x, int32_t y, int32_t cx, int32_t cy, int32_t flags)
{
    insert_after = (void *)(intptr_t)after;
    window.left = x;
    window.top = y;
    window.right = x + cx;
    window.bottom = y + cy;
    return 1;
}
