/* Stand-in for BAL_DSP500.dll, the maker's native ECG filter chain that ECG.BAL.DSP500 calls.
 * Written from its callers: 500 samples/s, one filter state per channel (the channel number is
 * the caller's array index), each stage taking and returning one 16-bit sample.
 *   baseline: first-order high-pass, mode 1/2/3 = 0.5/1/2 Hz (DspBaseFilterEnum)
 *   AC:       notch, mode 1/2 = 50/60 Hz (DspACFilterEnum)
 *   low-pass: second-order Butterworth, mode 1/2/3 = 40/100/150 Hz (DspLowPassFilterEnum)
 *   muscle:   second-order Butterworth low-pass at 35 Hz when mode is 1
 * Mode 0 passes the sample through. DSP500_FilterInitialize resets every channel's state. */
#include <math.h>
#include <string.h>

#define FS 500.0
#define CHANNELS 16

typedef struct { double x1, x2, y1, y2; } biquad_state;
typedef struct { double b0, b1, b2, a1, a2; } biquad;

static double hp_x1[CHANNELS], hp_y1[CHANNELS];
static int hp_primed[CHANNELS];
static biquad_state ac_s[CHANNELS], lpf_s[CHANNELS], mus_s[CHANNELS];

void DSP500_FilterInitialize(void)
{
    memset(hp_x1, 0, sizeof hp_x1);
    memset(hp_y1, 0, sizeof hp_y1);
    memset(hp_primed, 0, sizeof hp_primed);
    memset(ac_s, 0, sizeof ac_s);
    memset(lpf_s, 0, sizeof lpf_s);
    memset(mus_s, 0, sizeof mus_s);
}

static short clamp(double v)
{
    if (v > 32767.0) return 32767;
    if (v < -32768.0) return -32768;
    return (short)lround(v);
}

static double run(const biquad *f, biquad_state *s, double x)
{
    double y = f->b0 * x + f->b1 * s->x1 + f->b2 * s->x2 - f->a1 * s->y1 - f->a2 * s->y2;
    s->x2 = s->x1; s->x1 = x;
    s->y2 = s->y1; s->y1 = y;
    return y;
}

static biquad lowpass(double fc)
{
    double k = tan(M_PI * fc / FS), q = M_SQRT1_2, n = 1.0 / (1.0 + k / q + k * k);
    biquad f = { k * k * n, 2.0 * k * k * n, k * k * n, 2.0 * (k * k - 1.0) * n, (1.0 - k / q + k * k) * n };
    return f;
}

static biquad notch(double fc)
{
    double w = 2.0 * M_PI * fc / FS, alpha = sin(w) / (2.0 * 30.0), a0 = 1.0 + alpha;
    biquad f = { 1.0 / a0, -2.0 * cos(w) / a0, 1.0 / a0, -2.0 * cos(w) / a0, (1.0 - alpha) / a0 };
    return f;
}

short DSP500_FilterDC_Rejection_ECG(short input, unsigned ch, unsigned mode)
{
    static const double fc[] = { 0.0, 0.5, 1.0, 2.0 };
    if (ch >= CHANNELS || mode == 0 || mode > 3) return input;
    if (!hp_primed[ch]) { hp_primed[ch] = 1; hp_x1[ch] = input; hp_y1[ch] = 0.0; return 0; }
    double rc = 1.0 / (2.0 * M_PI * fc[mode]), a = rc / (rc + 1.0 / FS);
    double y = a * (hp_y1[ch] + input - hp_x1[ch]);
    hp_x1[ch] = input; hp_y1[ch] = y;
    return clamp(y);
}

short DSP500_FilterDC_ACF(short input, unsigned ch, unsigned mode)
{
    if (ch >= CHANNELS || mode == 0 || mode > 2) return input;
    biquad f = notch(mode == 1 ? 50.0 : 60.0);
    return clamp(run(&f, &ac_s[ch], input));
}

short DSP500_FilterDC_LPF(short input, unsigned ch, unsigned mode)
{
    static const double fc[] = { 0.0, 40.0, 100.0, 150.0 };
    if (ch >= CHANNELS || mode == 0 || mode > 3) return input;
    biquad f = lowpass(fc[mode]);
    return clamp(run(&f, &lpf_s[ch], input));
}

short DSP500_FilterDC_MUS(short input, unsigned ch, unsigned mode)
{
    if (ch >= CHANNELS || mode != 1) return input;
    biquad f = lowpass(35.0);
    return clamp(run(&f, &mus_s[ch], input));
}
