/* Stand-in of the Zenlano camera SDK (ZenlanoCam.dll, declared in Cameras/Zenlano's ZenlanoCamSdk): the functions
 * the driver calls. It lists one USB3 camera whose serial number is the hex number in the environment
 * variable FIGSPEC_SENSOR_SN (set by stubs/run.sh; the FS2X board stand-in reports the same one), keeps
 * its registers (ROI in sensor pixels, binning, exposure, gain, frame rate, trigger, flips, AGC, the eight
 * vertical ROI slots, slot 0 being the ROI itself) and rejects values out of range. While started,
 * ZenlanoCam_GetFrameData waits for the next frame at the frame rate and returns a 12-bit frame (2 bytes
 * a pixel) of the ROI at the binning: light proportional to exposure and gain, summed or averaged over the
 * binned pixels, saturating at 4095. Built with gcc as an ELF shared object named ZenlanoCam.dll. */
#include <math.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>

enum { WIDTH = 1024, HEIGHT = 256, SLOTS = 8, MAX_VALUE = 4095 };

typedef struct { const char *name, *id; } Device;
typedef struct { int enable; unsigned start, len; } Slot;

static int inited, opened, started, trigger_off = 1, agc, hflip, vflip, avg_mode, polarity = 4;
static int binning_list = 0x11111111, polarity_list = 0x1111;
static unsigned sx, sy, sw = WIDTH, sh = HEIGHT, hbin = 1, vbin = 1, gain = 1;
static float fps = 50, exposure = 1000;
static Slot slots[SLOTS];
static uint16_t frame[WIDTH * HEIGHT];
static double next_due;
static unsigned long frame_count, noise = 12345;

static double now_us(void)
{
    struct timespec t;
    clock_gettime(CLOCK_MONOTONIC, &t);
    return t.tv_sec * 1e6 + t.tv_nsec / 1e3;
}

int ZenlanoCam_DriverInit(void) { inited = 1; return 1; }
int ZenlanoCam_DriverUninit(void) { inited = opened = started = 0; return 1; }

int ZenlanoCam_EnumDrivers(Device *devices)
{
    if (!inited) return 0;
    devices[0].name = "Zenlano VNIR USB3";
    devices[0].id = "ZL-USB3-0";
    return 1;
}
int ZenlanoCam_OpenDriver(const char *id) { opened = inited && id && strcmp(id, "ZL-USB3-0") == 0; return opened ? 0 : -1; }
int ZenlanoCam_CloseDriver(void) { int was = opened; opened = started = 0; return was ? 0 : -1; }
int ZenlanoCam_DriverStart(void) { if (!opened) return -1; started = 1; next_due = now_us(); return 0; }
int ZenlanoCam_DriverStop(void) { if (!opened) return -1; started = 0; return 0; }

int ZenlanoCam_ReturnUSBType(void) { return 3; }
/* The maximum sizes are in binned pixels: the sensor's size over the current binning. */
int ZenlanoCam_ReturnMaxWidth(void) { return WIDTH / hbin; }
int ZenlanoCam_ReturnMaxHeight(void) { return HEIGHT / vbin; }
int ZenlanoCam_ReturnBitList(void) { return 12; }
int ZenlanoCam_ReturnBinningList(void) { return binning_list; }
int ZenlanoCam_ReturnRioList(void) { return SLOTS; }
int ZenlanoCam_ReturnTriggerPolarityList(void) { return polarity_list; }
int ZenlanoCam_ReturnTriggerPolarity(void) { return polarity; }

int ZenlanoCam_ReturnCamSN(unsigned *sn)
{
    const char *s = getenv("FIGSPEC_SENSOR_SN");
    if (!opened) return 0;
    *sn = (unsigned)strtoul(s ? s : "2024A001", 0, 16);
    return 1;
}

#define GET(v) if (!opened) return 0; *value = (v); return 1
int ZenlanoCam_ReturnFpsInf(float *value) { GET(fps); }
int ZenlanoCam_ReturnMinFpsInf(float *value) { GET(1); }
int ZenlanoCam_ReturnMaxFpsInf(float *value) { GET(300); }
int ZenlanoCam_ReturnExposureInf(float *value) { GET(exposure); }
int ZenlanoCam_ReturnMinExposureInf(float *value) { GET(10); }
int ZenlanoCam_ReturnGainInf(unsigned *value) { GET(gain); }
int ZenlanoCam_ReturnMaxGainInf(unsigned *value) { GET(16); }
int ZenlanoCam_ReturnMinGainInf(unsigned *value) { GET(1); }
int ZenlanoCam_ReturnBinningHSizeInf(unsigned *value) { GET(hbin); }
int ZenlanoCam_ReturnBinningVSizeInf(unsigned *value) { GET(vbin); }
int ZenlanoCam_ReturnBinningModeInf(int *value) { GET(avg_mode); }
int ZenlanoCam_ReturnTriggerInf(int *value) { GET(trigger_off); }
int ZenlanoCam_ReturnAgcInf(int *value) { GET(agc); }
int ZenlanoCam_ReturnHFlipInf(int *value) { GET(hflip); }
int ZenlanoCam_ReturnVFlipInf(int *value) { GET(vflip); }

#define SET(cond, stmt) if (!opened || !(cond)) return 0; stmt; return 1
/* A frame period must hold the exposure. */
int ZenlanoCam_SendFps(float v) { SET(v >= 1 && v <= 300 && v <= 1e6f / exposure * 1.0001f, fps = v); }
int ZenlanoCam_SendExposure(float v) { SET(v >= 10 && v <= 1e6f / fps * 1.0001f, exposure = v); }
int ZenlanoCam_SendGain(unsigned v) { SET(v >= 1 && v <= 16, gain = v); }
int ZenlanoCam_SendBinningMode(int enable) { SET(1, avg_mode = enable != 0); }
int ZenlanoCam_SendTrigger(int off) { SET(1, trigger_off = off != 0); }
int ZenlanoCam_SendTriggerPolarity(int v) { SET(v >= 1 && v <= 4, polarity = v); }
int ZenlanoCam_SendAgc(int enable) { SET(1, agc = enable != 0); }
int ZenlanoCam_SendHFlip(int enable) { SET(1, hflip = enable != 0); }
int ZenlanoCam_SendVFlip(int enable) { SET(1, vflip = enable != 0); }

/* Binning factors the list mask offers: each hex digit one mode, vertical x horizontal. */
static const unsigned modes[8][2] = { {2, 1}, {1, 2}, {2, 2}, {4, 1}, {1, 4}, {4, 2}, {2, 4}, {4, 4} };
static int offered(unsigned v, unsigned h)
{
    for (int i = 0; i < 8; i++)
        if ((binning_list >> (4 * i) & 1) && (modes[i][0] == v || v == 1) && (modes[i][1] == h || h == 1)) return 1;
    return v == 1 && h == 1;
}
int ZenlanoCam_SendBinningHSize(unsigned v) { SET((v == 1 || v == 2 || v == 4) && offered(1, v) && sw % v == 0, hbin = v); }
int ZenlanoCam_SendBinningVSize(unsigned v) { SET((v == 1 || v == 2 || v == 4) && offered(v, 1) && sh % v == 0, vbin = v); }

static int fits(unsigned start, unsigned len, unsigned max, unsigned bin) { return len >= 4 && len % bin == 0 && start + len <= max; }
int ZenlanoCam_SendHRoi(unsigned start, unsigned len) { SET(fits(start, len, WIDTH, hbin), (sx = start, sw = len)); }
int ZenlanoCam_SendVRoi(unsigned start, unsigned len) { SET(fits(start, len, HEIGHT, vbin), (sy = start, sh = len)); }
int ZenlanoCam_SendRoi(unsigned s, unsigned b, unsigned sl, unsigned bl)
{
    SET(fits(s, sl, WIDTH, hbin) && fits(b, bl, HEIGHT, vbin), (sx = s, sy = b, sw = sl, sh = bl));
}
int ZenlanoCam_ReturnRoiInf(unsigned *s, unsigned *b, unsigned *sl, unsigned *bl)
{
    if (!opened) return 0;
    *s = sx; *b = sy; *sl = sw; *bl = sh;
    return 1;
}

/* Mode 3: several vertical ROIs (a slot other than 0 enabled); 0: one ROI. */
int ZenlanoCam_ReturnFidRoiInf(unsigned *value)
{
    int multi = 0;
    for (int i = 1; i < SLOTS; i++) multi |= slots[i].enable;
    GET(multi ? 3 : 0);
}
static int send_slot(int i, int enable, unsigned start, unsigned len)
{
    if (i == 0) return ZenlanoCam_SendVRoi(start, len);
    SET(fits(start, len, HEIGHT, vbin), (slots[i] = (Slot){ enable != 0, start, len }));
}
static int return_slot(int i, int *enable, unsigned *start, unsigned *len)
{
    if (!opened) return 0;
    if (i == 0) { *enable = 1; *start = sy; *len = sh; }
    else { *enable = slots[i].enable; *start = slots[i].start; *len = slots[i].len; }
    return 1;
}
#define SLOT(n) \
    int ZenlanoCam_SendFid##n##VRoi(int e, unsigned s, unsigned l) { return send_slot(n, e, s, l); } \
    int ZenlanoCam_ReturnFid##n##VRoiInf(int *e, unsigned *s, unsigned *l) { return return_slot(n, e, s, l); }
SLOT(0) SLOT(1) SLOT(2) SLOT(3) SLOT(4) SLOT(5) SLOT(6) SLOT(7)

/* Light on sensor pixel (row r, column c) in counts per microsecond at gain 1: a spectrum along the rows
 * times a slowly moving scene along the columns, with a little noise. */
static double spectrum[HEIGHT], scene[WIDTH];
static double light(unsigned r, unsigned c)
{
    noise = noise * 1103515245 + 12345;
    return spectrum[r] * scene[c] * (1 + ((int)((noise >> 16) % 100) - 50) * 1e-4);
}

void *ZenlanoCam_GetFrameData(void)
{
    struct timespec pause = { 0, 1000000 };
    if (!started) { nanosleep(&pause, 0); return 0; }
    while (started && now_us() < next_due) nanosleep(&pause, 0);
    if (!started) return 0;
    next_due = (now_us() - next_due > 1e6 / fps ? now_us() : next_due) + 1e6 / fps;

    unsigned w = sw / hbin, h = sh / vbin;
    for (unsigned r = 0; r < HEIGHT; r++) spectrum[r] = 0.2 + 0.8 * exp(-pow((r - 110.0) / 60.0, 2));
    for (unsigned c = 0; c < WIDTH; c++) scene[c] = 2.0 * (0.7 + 0.3 * sin((c + frame_count * 4.0) / 40.0));
    frame_count++;
    double scale = exposure * gain / (avg_mode ? hbin * vbin : 1);
    for (unsigned i = 0; i < h; i++)
        for (unsigned j = 0; j < w; j++) {
            double sum = 0;
            for (unsigned a = 0; a < vbin; a++)
                for (unsigned b = 0; b < hbin; b++) sum += light(sy + i * vbin + a, sx + j * hbin + b);
            double v = sum * scale;
            frame[(vflip ? h - 1 - i : i) * w + (hflip ? w - 1 - j : j)] = v > MAX_VALUE ? MAX_VALUE : (uint16_t)v;
        }
    return frame;
}

/* Not in the SDK: lets a test stand in a camera offering other binning modes. */
void ZenlanoSim_SetBinningList(int mask) { binning_list = mask; }
