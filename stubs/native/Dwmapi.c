// Stand-in for Dwmapi (the Windows desktop window manager) as TransparentWindow calls it: it keeps the frame margins and answers S_OK.
#include <stdint.h>

typedef struct { int32_t left, right, top, bottom; } margins_t;

static margins_t frame;

uint32_t DwmExtendFrameIntoClientArea(void *hwnd, const margins_t *margins)
{
    frame = *margins;
    return 0;
}
