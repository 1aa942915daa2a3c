/*
 * Stand-in for Signal Hound's sa_api library: a simulated spectrum analyzer with no hardware.
 * It holds one device and answers only the calls that wrapper/sa_api.cs makes, so that the
 * program and its bridge run without a Signal Hound. Status 0 is no error, errors are negative.
 * The sweep is a -100 dBm floor with one tone at the configured center frequency.
 * Build: gcc -shared -fPIC -o src/DLL/SignalHound/Bridge_signalhound/libs/sa_api.dll stubs/sa_api/sa_api.c -lm
 */
#include <math.h>

#define NO_ERROR 0
#define ERROR_NOT_OPEN -1
#define ERROR_ALREADY_OPEN -2
#define ERROR_BAD_PARAMETER -3

#define FLOOR_DBM -100.0
#define TONE_DBM -30.0

static int isOpen = 0;
static double center = 100e6;
static double span = 10e6;
static double rbw = 100e3;

static double BinSize(void)
{
    return rbw / 2;
}

static int SweepLength(void)
{
    return (int)(span / BinSize() + 0.5) + 1;
}

int saOpenDevice(int *device)
{
    if (isOpen)
        return ERROR_ALREADY_OPEN;
    isOpen = 1;
    *device = 0;
    return NO_ERROR;
}

int saCloseDevice(int device)
{
    if (!isOpen || device != 0)
        return ERROR_NOT_OPEN;
    isOpen = 0;
    return NO_ERROR;
}

int saConfigLevel(int device, double ref)
{
    return NO_ERROR;
}

int saConfigAcquisition(int device, int detector, int scale)
{
    return NO_ERROR;
}

int saInitiate(int device, int mode, unsigned int flag)
{
    return NO_ERROR;
}

int saConfigCenterSpan(int device, double newCenter, double newSpan)
{
    center = newCenter;
    span = newSpan;
    return NO_ERROR;
}

int saConfigSweepCoupling(int device, double newRbw, double vbw, int reject)
{
    if (newRbw <= 0)
        return ERROR_BAD_PARAMETER;
    rbw = newRbw;
    return NO_ERROR;
}

int saQuerySweepInfo(int device, int *sweepLength, double *startFreq, double *binSize)
{
    *sweepLength = SweepLength();
    *startFreq = center - span / 2;
    *binSize = BinSize();
    return NO_ERROR;
}

/* The tone falls 12 dB per RBW squared off the center, down to the floor within three RBWs. */
int saGetSweep_32f(int device, float *min, float *max)
{
    double start = center - span / 2;
    for (int i = 0; i < SweepLength(); i++)
    {
        double offset = (start + i * BinSize() - center) / rbw;
        float level = (float)fmax(FLOOR_DBM, TONE_DBM - 12.0 * offset * offset);
        min[i] = level;
        max[i] = level;
    }
    return NO_ERROR;
}
