/* Stand-in of CameraLinkCmd.dll, the serial command library of the CameraLink camera (Cameras/RalsavelCameraLink,
 * RalsavelCameraCmd). Only the CamL_ functions the driver calls. It keeps the camera's registers (ROI,
 * exposure and its read mode, gain, frame rate, trigger, flips, auto exposure, denoise) in one camera
 * that answers on any serial port at 115200 baud, and adjusts or ignores values out of range as the
 * camera does. Built with gcc as an ELF shared object named CameraLinkCmd.dll (see Cameras.csproj). */
#include <stdbool.h>
#include <string.h>

enum { WIDTH = 640, HEIGHT = 512, EXPO_MIN = 20, EXPO_MAX = 100000, EXPO_DEF = 1000, CG_MAX = 2, CG_DEF = 2 };

typedef struct {
    int x, y, w, h, expo, expo_mode, cg, frame_rate, trigger_source, activation;
    bool auto_expo, denoise, trigger, vflip, hflip;
} Camera;

static Camera cam = { 0, 0, WIDTH, HEIGHT, EXPO_DEF, 0, CG_DEF, 100, 0, 1, false, false, false, false, false };
static bool expo_mode_supported = true;

#define CAM(h, fail) if ((h) != &cam) return fail

void *CamL_Init(int portNum, int baudRate) { return portNum >= 0 && baudRate == 115200 ? &cam : 0; }
void CamL_UnInit(void *h) { (void)h; }

bool CamL_GetFpgaVersion(void *h, char *ver, char *date)
{
    CAM(h, false);
    strcpy(ver, "1.2.0");
    strcpy(date, "2024-03-18");
    return true;
}
void CamL_GetPN(void *h, char *pn) { CAM(h, ); strncpy(pn, "LN640-CL", 16); }
void CamL_GetSN(void *h, char *sn) { CAM(h, ); strcpy(sn, "LN640CL0001"); }

void CamL_EnableAutoExposure(void *h, bool enable) { CAM(h, ); cam.auto_expo = enable; }
bool CamL_IsAutoExposureEnabled(void *h) { CAM(h, false); return cam.auto_expo; }
void CamL_EnableDenoise(void *h, bool enable) { CAM(h, ); cam.denoise = enable; }

void CamL_SetCG(void *h, int gain) { CAM(h, ); if (gain >= 0 && gain <= CG_MAX) cam.cg = gain; }
int CamL_GetCG(void *h) { CAM(h, -1); return cam.cg; }
void CamL_GetCGRange(void *h, int *min, int *max, int *def) { CAM(h, ); *min = 0; *max = CG_MAX; *def = CG_DEF; }

bool CamL_IsSupportExpoReadMode(void *h) { CAM(h, false); return expo_mode_supported; }
void CamL_SetExpoReadMode(void *h, int mode) { CAM(h, ); if (expo_mode_supported && (mode == 0 || mode == 1)) cam.expo_mode = mode; }
int CamL_GetExpoReadMode(void *h) { CAM(h, -1); return expo_mode_supported ? cam.expo_mode : 0; }

void CamL_SetExpoTime(void *h, int time) { CAM(h, ); if (time >= EXPO_MIN && time <= EXPO_MAX) cam.expo = time; }
int CamL_GetExpoTime(void *h) { CAM(h, -1); return cam.expo; }
void CamL_GetExpoTimeRange(void *h, int *min, int *max, int *def) { CAM(h, ); *min = EXPO_MIN; *max = EXPO_MAX; *def = EXPO_DEF; }

/* The readout limits the frame rate: 700 fps at the full height, more for fewer rows. */
int CamL_GetMaxFrameRate(void *h) { CAM(h, -1); int m = 700 * HEIGHT / cam.h; return m > 2000 ? 2000 : m; }
void CamL_SetFrameRate(void *h, int rate) { CAM(h, ); if (rate >= 1) cam.frame_rate = rate < CamL_GetMaxFrameRate(h) ? rate : CamL_GetMaxFrameRate(h); }
int CamL_GetFrameRate(void *h) { CAM(h, -1); return cam.frame_rate; }

void CamL_GetSize(void *h, int *w, int *hh) { CAM(h, ); *w = WIDTH; *hh = HEIGHT; }

/* Even offsets and sizes, at least 8, inside the sensor; a size of 0 means the full sensor. */
static void fit(int *off, int *len, int max)
{
    *len = *len <= 0 || *len > max ? max : (*len < 8 ? 8 : *len & ~1);
    *off = *off < 0 ? 0 : *off & ~1;
    if (*off + *len > max) *off = max - *len;
}
void CamL_SetRoi(void *h, int x, int y, int w, int hh)
{
    CAM(h, );
    fit(&x, &w, WIDTH);
    fit(&y, &hh, HEIGHT);
    cam.x = x; cam.y = y; cam.w = w; cam.h = hh;
    if (cam.frame_rate > CamL_GetMaxFrameRate(h)) cam.frame_rate = CamL_GetMaxFrameRate(h);
}
void CamL_GetRoi(void *h, int *x, int *y, int *w, int *hh) { CAM(h, ); *x = cam.x; *y = cam.y; *w = cam.w; *hh = cam.h; }

void CamL_EnableTrigger(void *h, bool enable) { CAM(h, ); cam.trigger = enable; }
bool CamL_IsTriggerEnabled(void *h) { CAM(h, false); return cam.trigger; }
void CamL_SetTriggerSource(void *h, int source) { CAM(h, ); if (source >= 0 && source <= 1) cam.trigger_source = source; }
int CamL_GetTriggerSource(void *h) { CAM(h, -1); return cam.trigger_source; }
/* 0 falling edge, 1 rising edge, 2 any edge, 3 level high */
void CamL_SetInputActivation(void *h, int val) { CAM(h, ); if (val >= 0 && val <= 3) cam.activation = val; }
int CamL_GetInputActivation(void *h) { CAM(h, -1); return cam.activation; }

bool CamL_IsVFlip(void *h) { CAM(h, false); return cam.vflip; }
void CamL_SetVFlip(void *h, bool flip) { CAM(h, ); cam.vflip = flip; }
bool CamL_IsHFlip(void *h) { CAM(h, false); return cam.hflip; }
void CamL_SetHFlip(void *h, bool flip) { CAM(h, ); cam.hflip = flip; }

/* Not in the library: lets a test stand in a camera whose firmware lacks the exposure read mode. */
void CamLSim_SetExpoReadModeSupport(bool supported) { expo_mode_supported = supported; }
