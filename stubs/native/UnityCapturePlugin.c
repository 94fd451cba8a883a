// Stand-in for UnityCapturePlugin (the virtual webcam's native plugin) as UnityCapture calls it: an instance per device keeps the last frame it is sent and answers SUCCESS.
#include <stdint.h>
#include <stdlib.h>

typedef struct
{
    int32_t device;
    void *texture;
    int32_t timeout, double_buffering, resize_mode, mirror_mode, linear;
    int64_t frames;
} capture_t;

void *CaptureCreateInstance(int32_t device)
{
    capture_t *capture = calloc(1, sizeof(capture_t));
    capture->device = device;
    return capture;
}

void CaptureDeleteInstance(void *instance) { free(instance); }

int32_t CaptureSendTexture(void *instance, void *texture, int32_t timeout, int32_t double_buffering, int32_t resize_mode, int32_t mirror_mode, int32_t linear)
{
    capture_t *capture = instance;
    capture->texture = texture;
    capture->timeout = timeout;
    capture->double_buffering = double_buffering;
    capture->resize_mode = resize_mode;
    capture->mirror_mode = mirror_mode;
    capture->linear = linear;
    capture->frames++;
    return 0;
}
