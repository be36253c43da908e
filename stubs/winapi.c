/*
 * Stand-in for the Windows window manager (user32.dll and gdi32.dll) on hosts that have none.
 * It exports only the seven entry points that src/Form/WinAPI.cs declares, with the same
 * signatures, and answers with the values Windows gives on success: no window is moved,
 * maximized, captured or clipped. Systems.dll.config maps "user32.dll", "user32" and
 * "gdi32.dll" to this library on non-Windows hosts; the build compiles it with gcc.
 */
#include <stdint.h>

static int32_t next_region = 0;

/* Windows' LRESULT for a handled WM_SYSCOMMAND is 0. */
void *SendMessage(void *hWnd, int32_t msg, int32_t wparam, int32_t lparam)
{
    return (void *)0;
}

int32_t ReleaseCapture(void)
{
    return 1;
}

/* Returns the window that had the capture before, and none had it. */
void *SetCapture(void *hWnd)
{
    return (void *)0;
}

int32_t LockWindowUpdate(void *hwndLock)
{
    return 1;
}

/* Each call gives a new non-zero region handle, as Windows does. */
int32_t CreateRoundRectRgn(int32_t left, int32_t top, int32_t right, int32_t bottom, int32_t ellipseWidth, int32_t ellipseHeight)
{
    return __sync_add_and_fetch(&next_region, 1);
}

int32_t SetWindowRgn(void *hWnd, int32_t hRgn, int32_t redraw)
{
    return 1;
}

int32_t DeleteObject(int32_t hObject)
{
    return 1;
}
