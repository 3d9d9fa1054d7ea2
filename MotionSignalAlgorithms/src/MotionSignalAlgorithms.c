/*
 * Motion-cueing core behind Motion.Signal.AlgorithmsWrapper (BRANELORImport). Every entry point is
 * Cdecl and works on one global session, so only one MotionAlgorithms may be open at a time.
 *
 * Motion: each degree of freedom (pitch, roll, heave) holds a list of motion components, one per
 * slot of the value arrays MotionAlgorithms fills (pitch: environment, bias, surge, brakes, shift;
 * roll: environment, bias, sway; heave: car, flight). Each component has four calibration columns
 * in CalibrationIndex order:
 *   Percent      share of the axis range this component may use,
 *   Hard         input at which the output reaches the component range,
 *   Soft         input at which the output reaches the knee,
 *   SoftPercent  knee height as a percent of the component range.
 * These follow RealTimeSliders.CalculateSettings: Soft is the knee ("intercept") over the user
 * value, and Hard carries on from there at the final slope (the user value times Slope2 / Slope1)
 * to the component maximum. So a higher slider value gives more output for the same input, 0
 * gives none, and the output stays at the component range beyond Hard.
 *
 * Vibrations: three channels (pitch and roll actuator accelerations for a 1 m lever, heave in
 * m/s²) are split into an impacts band ("Med", below SplitHz) and a road band ("High", above it).
 * Each band's peak over the last WindowMs is calibrated by offset and slope once it is above the
 * band's minimum amplitude, and the stronger band gives the channel's frequency and amplitude pair.
 */

#include <math.h>
#include <string.h>

#if defined(_WIN32)
#define EXPORT __declspec(dllexport)
#define CALL __cdecl
#else
#define EXPORT __attribute__((visibility("default")))
#define CALL
#endif

#define MaxFreedoms 3
#define MaxMotions 16

/* ParameterIndex values of ChangeValue: the four platform percentages, then a calibration cell. */
#define ParameterPitchPercent 0
#define ParameterRollPercent 1
#define ParameterPitchRollPercent 2
#define ParameterHeavePercent 3
#define ParameterCalibration 4

#define FreedomPitch 0
#define FreedomRoll 1
#define FreedomHeave 2

/* Slot of the bias-filter value in the pitch and roll arrays (MotionAlgorithms.PitchRollBias). */
#define MotionBias 1
/*
 * Slot of the flight heave in the heave array (MotionAlgorithms.HeaveFlight). The flight readers
 * take that heave in metres and turn it into the heave axis unit, inches, themselves.
 */
#define MotionFlightHeave 1
#define InchesPerMetre 39.3701

#define BiasModeRest 0
#define BiasModeBiasOnly 1

#define VibrationChannels 3
#define VibrationBuffer 1024
/* Below DriftHz a channel is body motion (or gravity), which the motion axes already carry. */
#define DriftHz 2.0
#define SplitHz 12.0
#define WindowMs 250.0

typedef struct
{
    int count;
    double max;
    double percent[MaxMotions];
    double hard[MaxMotions];
    double soft[MaxMotions];
    double softPercent[MaxMotions];
} Freedom;

typedef struct
{
    double amplitudeMin;
    double offset;
    double slope;
} Band;

typedef struct
{
    int started;
    double drift;
    double impacts;
    int next;
    int count;
    double impactsSamples[VibrationBuffer];
    double roadSamples[VibrationBuffer];
    double deltaMs[VibrationBuffer];
} Channel;

static int _degreesOfFreedom;
static double _platformPercent[4];
static Freedom _freedoms[MaxFreedoms];
static double _positions[MaxFreedoms];

static Band _med[VibrationChannels];
static Band _high[VibrationChannels];
static Channel _channels[VibrationChannels];
static double _vibrationsSampleRateHz;
static short _vibrations[VibrationChannels * 2];

/* The platform percentage that limits each axis; the pitch-roll share is applied afterwards. */
static double AxisPercent(int freedom)
{
    switch (freedom)
    {
        case FreedomPitch: return _platformPercent[ParameterPitchPercent];
        case FreedomRoll: return _platformPercent[ParameterRollPercent];
        default: return _platformPercent[ParameterHeavePercent];
    }
}

/*
 * One component's contribution, in axis units: straight lines from 0 to the knee at an input of
 * Soft, from there to the component range at an input of Hard, and the range beyond. Example: axis
 * range 10, Percent 50 gives a component range of 5; SoftPercent 20 puts the knee at 1; Soft 2
 * gives 0.5 at an input of 1, and Hard 10 then gives 1 + (6 - 2) * 4 / 8 = 3 at an input of 6.
 */
static double ShapeComponent(const Freedom *freedom, int motion, double axisRange, double value)
{
    double range = axisRange * freedom->percent[motion] / 100.0;
    double knee = range * freedom->softPercent[motion] / 100.0;
    double soft = freedom->soft[motion];
    double hard = freedom->hard[motion];
    double input = fabs(value);
    double magnitude = range;

    if (input <= soft)
    {
        magnitude = soft > 0 ? input * knee / soft : 0.0;
    }
    else if (input < hard)
    {
        magnitude = knee + (input - soft) * (range - knee) / (hard - soft);
    }
    return value < 0 ? -magnitude : magnitude;
}

EXPORT void CALL OpenMotion(int degreesOfFreedom, double pitchPercent, double rollPercent, double pitchRollPercent, double heavePercent, double sampleRateHz)
{
    memset(_freedoms, 0, sizeof(_freedoms));
    memset(_positions, 0, sizeof(_positions));
    _degreesOfFreedom = degreesOfFreedom < MaxFreedoms ? degreesOfFreedom : MaxFreedoms;
    _platformPercent[ParameterPitchPercent] = pitchPercent;
    _platformPercent[ParameterRollPercent] = rollPercent;
    _platformPercent[ParameterPitchRollPercent] = pitchRollPercent;
    _platformPercent[ParameterHeavePercent] = heavePercent;
    // Each Calculate call is one frame of already smoothed values, so the rate is not needed.
    (void)sampleRateHz;
}

EXPORT void CALL AddMotion(int freedomIndex, int numberOfMotion, double max, double *percent, double *hard, double *soft, double *softPercent)
{
    if (freedomIndex < 0 || freedomIndex >= _degreesOfFreedom)
    {
        return;
    }

    Freedom *freedom = &_freedoms[freedomIndex];
    freedom->count = numberOfMotion < MaxMotions ? numberOfMotion : MaxMotions;
    freedom->max = max;
    for (int m = 0; m < freedom->count; ++m)
    {
        freedom->percent[m] = percent[m];
        freedom->hard[m] = hard[m];
        freedom->soft[m] = soft[m];
        freedom->softPercent[m] = softPercent[m];
    }
}

EXPORT void CALL ChangeValue(int parameterIndex, int freedomIndex, int motionIndex, int calibrationIndex, double value)
{
    if (parameterIndex >= ParameterPitchPercent && parameterIndex <= ParameterHeavePercent)
    {
        _platformPercent[parameterIndex] = value;
        return;
    }

    if (parameterIndex != ParameterCalibration || freedomIndex < 0 || freedomIndex >= _degreesOfFreedom
        || motionIndex < 0 || motionIndex >= _freedoms[freedomIndex].count)
    {
        return;
    }

    Freedom *freedom = &_freedoms[freedomIndex];
    switch (calibrationIndex)
    {
        case 0: freedom->percent[motionIndex] = value; break;
        case 1: freedom->hard[motionIndex] = value; break;
        case 2: freedom->soft[motionIndex] = value; break;
        case 3: freedom->softPercent[motionIndex] = value; break;
    }
}

/*
 * Bias mode 0 holds the rig at rest, 1 moves it by the pitch and roll bias components only (the
 * start filter is holding), 2 uses every component. Each array holds at least count values; the
 * extra raw-environment slot after them is not read. The result is in axis units (degrees, heave
 * travel; flight heave in metres) within +-max * axis percent, and pitch and roll together use at
 * most PitchRollPercent of the travel. currentGear is not needed: the shift pitch arrives as its
 * own component.
 */
EXPORT double *CALL Calculate(int biasMode, double *pitchValues, double *rollValues, double *heaveValues, int currentGear)
{
    double *values[MaxFreedoms] = { pitchValues, rollValues, heaveValues };
    (void)currentGear;

    for (int d = 0; d < MaxFreedoms; ++d)
    {
        _positions[d] = 0.0;
        if (d >= _degreesOfFreedom || biasMode == BiasModeRest)
        {
            continue;
        }

        const Freedom *freedom = &_freedoms[d];
        double axisRange = freedom->max * AxisPercent(d) / 100.0;
        double sum = 0.0;
        for (int m = 0; m < freedom->count; ++m)
        {
            if (biasMode == BiasModeBiasOnly && (d == FreedomHeave || m != MotionBias))
            {
                continue;
            }
            double component = ShapeComponent(freedom, m, axisRange, values[d][m]);
            sum += d == FreedomHeave && m == MotionFlightHeave ? component / InchesPerMetre : component;
        }

        if (sum > axisRange)
        {
            sum = axisRange;
        }
        else if (sum < -axisRange)
        {
            sum = -axisRange;
        }
        _positions[d] = sum;
    }

    // Pitch and roll tilt the same actuators, so their shares of the full travel add up; e.g.
    // half of max pitch and half of max roll use 100 percent, and a PitchRollPercent of 80 scales
    // both by 0.8.
    if (_degreesOfFreedom > FreedomRoll && _freedoms[FreedomPitch].max > 0 && _freedoms[FreedomRoll].max > 0)
    {
        double used = fabs(_positions[FreedomPitch]) / _freedoms[FreedomPitch].max
                    + fabs(_positions[FreedomRoll]) / _freedoms[FreedomRoll].max;
        double allowed = _platformPercent[ParameterPitchRollPercent] / 100.0;
        if (used > allowed)
        {
            _positions[FreedomPitch] *= allowed / used;
            _positions[FreedomRoll] *= allowed / used;
        }
    }

    return _positions;
}

EXPORT void CALL CloseMotion(void)
{
    memset(_freedoms, 0, sizeof(_freedoms));
    memset(_positions, 0, sizeof(_positions));
    _degreesOfFreedom = 0;
}

EXPORT void CALL OpenVibrations(double *amplitudeMinMed, double *amplitudeMinHigh,
    double *calOffsetMed, double *calOffsetHigh, double *calSlopeMed, double *calSlopeHigh, double sampleRateHz)
{
    memset(_channels, 0, sizeof(_channels));
    memset(_vibrations, 0, sizeof(_vibrations));
    for (int i = 0; i < VibrationChannels; ++i)
    {
        _med[i].amplitudeMin = amplitudeMinMed[i];
        _med[i].offset = calOffsetMed[i];
        _med[i].slope = calSlopeMed[i];
        _high[i].amplitudeMin = amplitudeMinHigh[i];
        _high[i].offset = calOffsetHigh[i];
        _high[i].slope = calSlopeHigh[i];
    }
    _vibrationsSampleRateHz = sampleRateHz;
}

/* First-order low-pass step; the weight grows with the sample's share of the time constant. */
static double LowPass(double state, double value, double deltaTimeMs, double cutoffHz)
{
    double rcMs = 1000.0 / (2.0 * M_PI * cutoffHz);
    return state + (value - state) * deltaTimeMs / (rcMs + deltaTimeMs);
}

EXPORT void CALL AddDataVibrations(int index, double deltaTimeMs, double value)
{
    if (index < 0 || index >= VibrationChannels || !isfinite(value))
    {
        return;
    }

    // A missing time step (the first frame) falls back to the configured sample period.
    if (!(deltaTimeMs > 0) && _vibrationsSampleRateHz > 0)
    {
        deltaTimeMs = 1000.0 / _vibrationsSampleRateHz;
    }

    Channel *channel = &_channels[index];
    if (!channel->started)
    {
        channel->drift = value;
        channel->started = 1;
    }

    channel->drift = LowPass(channel->drift, value, deltaTimeMs, DriftHz);
    double vibration = value - channel->drift;
    channel->impacts = LowPass(channel->impacts, vibration, deltaTimeMs, SplitHz);

    channel->impactsSamples[channel->next] = channel->impacts;
    channel->roadSamples[channel->next] = vibration - channel->impacts;
    channel->deltaMs[channel->next] = deltaTimeMs;
    channel->next = (channel->next + 1) % VibrationBuffer;
    if (channel->count < VibrationBuffer)
    {
        channel->count++;
    }
}

static void SetBand(Band *bands, int index, double offset, double slope)
{
    if (index >= 0 && index < VibrationChannels)
    {
        bands[index].offset = offset;
        bands[index].slope = slope;
    }
}

EXPORT void CALL SetMedCalibrationVibrations(int index, double offset, double slope)
{
    SetBand(_med, index, offset, slope);
}

EXPORT void CALL SetHighCalibrationVibrations(int index, double offset, double slope)
{
    SetBand(_high, index, offset, slope);
}

EXPORT void CALL SetAmplitudeMinMedVibrations(int index, double value)
{
    if (index >= 0 && index < VibrationChannels)
    {
        _med[index].amplitudeMin = value;
    }
}

EXPORT void CALL SetAmplitudeMinHighVibrations(int index, double value)
{
    if (index >= 0 && index < VibrationChannels)
    {
        _high[index].amplitudeMin = value;
    }
}

/* Peak and zero-crossing frequency of one band over the newest WindowMs of samples. */
static void MeasureBand(const Channel *channel, const double *samples, double *peak, double *frequencyHz)
{
    double durationMs = 0.0;
    int crossings = 0;
    double previous = 0.0;

    *peak = 0.0;
    for (int n = 0; n < channel->count && durationMs < WindowMs; ++n)
    {
        int i = (channel->next - 1 - n + VibrationBuffer) % VibrationBuffer;
        double sample = samples[i];
        if (fabs(sample) > *peak)
        {
            *peak = fabs(sample);
        }
        if (n > 0 && ((sample < 0 && previous >= 0) || (sample >= 0 && previous < 0)))
        {
            crossings++;
        }
        previous = sample;
        durationMs += channel->deltaMs[i];
    }

    // Two crossings per period.
    *frequencyHz = durationMs > 0 ? crossings * 1000.0 / (2.0 * durationMs) : 0.0;
}

/* Nothing below the minimum amplitude; above it, offset plus slope per unit past the minimum. */
static double Calibrate(const Band *band, double peak)
{
    if (peak <= band->amplitudeMin)
    {
        return 0.0;
    }
    double amplitude = band->offset + band->slope * (peak - band->amplitudeMin);
    return amplitude < 0 ? 0.0 : (amplitude > 32767.0 ? 32767.0 : amplitude);
}

/* Six shorts: frequency (Hz) and amplitude for pitch, roll and heave, in that order. */
EXPORT short *CALL CalculateVibrations(void)
{
    for (int c = 0; c < VibrationChannels; ++c)
    {
        double impactsPeak, impactsHz, roadPeak, roadHz;
        MeasureBand(&_channels[c], _channels[c].impactsSamples, &impactsPeak, &impactsHz);
        MeasureBand(&_channels[c], _channels[c].roadSamples, &roadPeak, &roadHz);

        double impacts = Calibrate(&_med[c], impactsPeak);
        double road = Calibrate(&_high[c], roadPeak);
        double amplitude = impacts >= road ? impacts : road;
        double frequency = amplitude <= 0 ? 0.0 : (impacts >= road ? impactsHz : roadHz);

        _vibrations[c * 2] = (short)lround(frequency);
        _vibrations[c * 2 + 1] = (short)lround(amplitude);
    }
    return _vibrations;
}

EXPORT void CALL CloseVibrations(void)
{
    memset(_channels, 0, sizeof(_channels));
    memset(_vibrations, 0, sizeof(_vibrations));
}
