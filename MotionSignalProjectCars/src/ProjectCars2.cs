using System;
using System.Collections.Generic;
using System.Diagnostics;
using Motion.Signal.Common;
using Motion.Signal.Common.Algorithms;
using Motion.Signal.Common.DataStream;

namespace Motion.Signal.ProjectCars;

public class ProjectCars2 : MemoryMappedMotion, IMotionSignal
{
    public event EventHandler<MotionDataEventArgs>? Data;
    private readonly MotionDataEventArgs _motionData;
    private bool _skipMotion;
    private readonly Stopwatch _elapsedTimeStopWatch;
    private long _previousTimeMs;
    private const string MmfName = "Local\\$pcars2$";
    /// <summary>
    /// The view is 20576 bytes, and every offset read below, up to 7320 plus 4, has to fall inside
    /// it.
    /// </summary>
    private const int MmfViewSize = 20576;
    private const double GameFrequency = 60.0;
    private const double HeaveBoost = 1.75;
    private const int HighFreqDataCount = 3;

    public IDictionary<string, IAlgorithm>? Algorithms { get; set; }

    private MotionSmoothing MotionSmoothing { get; set; }
    private MotionAlgorithms MotionAlgorithms { get; set; }

    public ProjectCars2(PlatformSettings settings) : base(MmfName, MmfViewSize)
    {
        // The sample rate is forced to the game's 60 Hz, and the same constant is passed to the
        // smoothing and algorithm objects below, so all three agree on the rate.
        settings.MotionSettings.SampleRateHz = GameFrequency;

        // Pitch acc filters
        settings.SmoothingSettings.Values[0].UserValue = 0;
        settings.SmoothingSettings.Values[0].MinValueMs = 1000;
        settings.SmoothingSettings.Values[0].MaxValueMs = 2000;

        // Roll acc filters
        settings.SmoothingSettings.Values[1].UserValue = 0;
        settings.SmoothingSettings.Values[1].MinValueMs = 1000;
        settings.SmoothingSettings.Values[1].MaxValueMs = 2000;

        // Surge acc filters
        settings.SmoothingSettings.Values[2].MinValueMs = 0;
        settings.SmoothingSettings.Values[2].MaxValueMs = 300;
        settings.SmoothingSettings.Values[3].MinValueMs = 0;
        settings.SmoothingSettings.Values[3].MaxValueMs = 150;

        // Sway acc filters
        settings.SmoothingSettings.Values[4].MinValueMs = 0;
        settings.SmoothingSettings.Values[4].MaxValueMs = 300;
        settings.SmoothingSettings.Values[5].MinValueMs = 0;
        settings.SmoothingSettings.Values[5].MaxValueMs = 300;

        // Heave filters
        settings.SmoothingSettings.Values[6].MinValueMs = 0;
        settings.SmoothingSettings.Values[6].MaxValueMs = 300;
        settings.SmoothingSettings.Values[7].MinValueMs = 0;
        settings.SmoothingSettings.Values[7].MaxValueMs = 300;

        // Smoothing must be built after the settings above are written, and MotionAlgorithms needs
        // the smoothing instance, so this order has to stay.
        MotionSmoothing = new MotionSmoothing(settings.SmoothingSettings, GameFrequency);
        MotionAlgorithms = new MotionAlgorithms(settings, MotionSmoothing, GameFrequency, 0);
        // Algorithms are exposed by name for parameter tuning. The keys come from nameof, so
        // renaming a property changes its key.
        Algorithms = new AlgorithmParametersDictionary<string, IAlgorithm>
        {
            {nameof(MotionAlgorithms), MotionAlgorithms},
            {nameof(MotionSmoothing.RunningAverages), MotionSmoothing.RunningAverages}
        };
            
        // HighFreqDataCount sizes the event data here and is also the count passed to
        // AddRoadVibrationsWithFreqBoost, so the two must match.
        _motionData = new MotionDataEventArgs(HighFreqDataCount);
        Publish = settings.PublishDiagnostics;
        _skipMotion = true;
        _elapsedTimeStopWatch = new Stopwatch();
        _previousTimeMs = 0;
    }

    /// <summary>
    /// The stopwatch starts after the base class begins reading shared memory. Any sample that
    /// arrives earlier sees an elapsed time of zero.
    /// </summary>
    public override void Start()
    {
        base.Start();
        _elapsedTimeStopWatch.Start();
    }

    public override void Stop()
    {
        BranelorLogger.BranelorLog.Log.Debug("Stopping");
        base.Stop();
        // The algorithms shut down only after base.Stop has returned, so an AddMotionData call
        // still running could touch them during shutdown.
        MotionAlgorithms.Shutdown();
        _elapsedTimeStopWatch.Stop();
        BranelorLogger.BranelorLog.Log.Debug("Done");
    }

    protected override void AddMotionData(byte[] buffer, int idIncrement)
    {
        // half samples to not overload the computer
        _skipMotion = !_skipMotion;
        // Every call flips the flag and only the second of each pair continues, so with the game
        // at 60 Hz roughly 30 samples per second reach the algorithms. _skipMotion starts true, so
        // the very first call is processed.
        if (_skipMotion)
        {
            return;
        }
        
        var currentTimeMs = _elapsedTimeStopWatch.ElapsedMilliseconds;
        if (IsFirstMotionData)
        {
            _previousTimeMs = currentTimeMs;
            // The first sample after the skip filter only seeds _previousTimeMs, so no delta is
            // computed against the stopwatch origin and nothing is published or raised for it.
            return;
        }
        // The delta covers two game frames because of the skip, about 33 ms at 60 Hz. Its base is
        // the stopwatch started in Start, so a call before Start gives zero deltas.
        var deltaTimeMs = currentTimeMs - _previousTimeMs;
        _previousTimeMs = currentTimeMs;
            
            
        // variables:
        // - speed
        // - pitch
        // - roll
        // - forward
        // - surge
        // - yaw
        // - heave

            
        // m_aeroData            2734    c m_localTransform.worldPosition.x;         World Position X                        -32768..32767 cm
        // m_aeroData            2738    c m_localTransform.worldPosition.y;         World Position Y                        -32768..32767 cm
        // m_aeroData            2736    c m_localTransform.worldPosition.z;         World Position Z                        -32768..32767 cm
        // m_aeroData            2740    c m_localTransform.orientation[0];          Orientation                             -32768..32767 cm?             
        // m_aeroData            2744    c m_localTransform.orientation[1];          Orientation                             -32768..32767 cm?
        // m_aeroData            2748    c m_localTransform.orientation[2];          Yaw                                     -32768..32767 rad
        // m_aeroData            2752    c m_localTransform.velocity[0];             Aerodynamics World Velocity             -327..327 m/s
        // m_aeroData            2756    c m_localTransform.velocity[1];             Aerodynamics World Velocity             -327..327 m/s
        // m_aeroData            2754    c m_localTransform.velocity[2];             Aerodynamics World Velocity             -327..327 m/s
        // m_aeroData            2764    c m_localTransform.angularVelocity[0];      Yaw                                     -327..327 radians/s       
        // m_aeroData            2768    c m_localTransform.angularVelocity[1];      Roll                                    -327..327 radians/s
        // m_aeroData            2766    c m_localTransform.angularVelocity[2];      Pitch                                   -327..327 radians/s
        // m_aeroData            2776    c m_localTransform.acceleration[0];         Aerodynamics Acceleration               -327..327 m/s2
        // m_aeroData            2780    c m_localTransform.acceleration[1];         Aerodynamics Acceleration               -327..327 m/s2
        // m_aeroData            2778    c m_localTransform.acceleration[2];         Aerodynamics Acceleration               -327..327 m/s2
        // m_jointTransform      2801    c m_jointTransform[0].worldPosition.x;     0 World Position X                      -32768..32767 cm
        // m_jointTransform      2805    c m_jointTransform[0].worldPosition.y;     0 World Position Y                      -32768..32767 cm
        // m_jointTransform      2803    c m_jointTransform[0].worldPosition.z;     0 World Position Z                      -32768..32767 cm
        // m_jointTransform      2807    c m_jointTransform[0].orientation[0];      0 Orientation                           -32768..32767
        // m_jointTransform      2811    c m_jointTransform[0].orientation[1];      0 Orientation                           -32768..32767
        // m_jointTransform      2815    c m_jointTransform[0].orientation[2];      0 Yaw                                   -32768..32767 rad
        // m_jointTransform      2819    c m_jointTransform[0].velocity[0];         0 Aerodynamics World Velocity           -327..327 m/s
        // m_jointTransform      2821    c m_jointTransform[0].velocity[1];         0 Aerodynamics World Velocity           -327..327 m/s
        // m_jointTransform      2823    c m_jointTransform[0].velocity[2];         0 Aerodynamics World Velocity           -327..327 m/s
        // m_jointTransform      2829    c m_jointTransform[0].angularVelocity[0];  0 Yaw                                   -327..327rad/s  
        // m_jointTransform      2833    c m_jointTransform[0].angularVelocity[1];  0 Roll                                  -327..327 rad/s 
        // m_jointTransform      2831    c m_jointTransform[0].angularVelocity[2];  0 Pitch                                 -327..327 rad/s 
        // m_jointTransform      2843    c m_jointTransform[0].acceleration[0];     0 Aerodynamics Acceleration             -327..327 m/s       
        // m_jointTransform      2847    c m_jointTransform[0].acceleration[1];     0 Aerodynamics Acceleration             -327..327 m/s       
        // m_jointTransform      2845    c m_jointTransform[0].acceleration[2];     0 Aerodynamics Acceleration             -327..327 m/s       


            
        //mSuspensionTravel[4]  3066    f 4 m_suspensionTravelMeters               Raw Suspension Travel                   0..0.3   meters
            
        // sSpeed                6848    f m_speed                                  Speed : Metres/s                        0..135   m/s
        // sPitch                6908    f m_oriPitch                               Pitch                                   -4..4  Radians
        // sPitchUpdate          6912    f m_oriPitchUpdate                         Pitch (smoothed)                        -4..4  Radians
        // sPitchVelocity        6916    f m_oriPitchVelocity                       Pitch Velocity                          -37..37  Radians per second
        // sYaw              6920    f m_oriYaw                                 Yaw                                     -3.142..3.142 Radians
        // sYawUpdate        6924    f m_oriYawUpdate                           Yaw (smoothed)                          -3.142..3.142 Radians
        // sYawVelocity          6928    f m_oriYawVelocity                         Yaw Velocity  
        // sRoll                 6904    f m_oriRoll                                Roll                                    -4..4   Radians
        // sRollUpdate           6436    f m_oriRollUpdate                          Roll (smoothed)                         -1..1   Rad
        // sRollVelocity         6936    f m_oriRollVelocity                        Roll Velocity                           -37..37 Rad/s

        // sSuspensionPosition   6944    fv m_suspensionPosition[4]                 Suspension Position                     0..0.3       Meters
        // sSuspensionVelocity   6960    fv m_suspensionVelocity[4]                 Raw Suspension Velocity                 -15..15  meters per second
        // sSuspensionAcceleration 6976  fv m_suspensionAcceleration[4]             Raw Suspension Acceleration             -300..300    meters per second Square

        //                      6764    f m_tyreG
        //4..8   m_tyreGv[0]
        //6900    f m_totalZAcceleration 
        // m_positionAndMotionData.m_worldSpaceAccelerationextern float    m_worldSpaceAcceleration[3]                 Raw 3D Acceleration


        // Linear Velocity
        // 2752 	float    m_localTransform.velocity[0]   	Aerodynamics World Velocity 	-327..327 m/s
        // 2754 	float    m_localTransform.velocity[2]   	Aerodynamics World Velocity     	-327..327 m/s
        // 2756 	float    m_localTransform.velocity[1]  	Aerodynamics World Velocity     	-327..327 m/s
        // 6908  	float    m_oriPitch   	Pitch   	-4..4   Radians
        // 6916  	float    m_oriPitchVelocity   	Pitch Velocity   	-37..37   Radians per second
        // 6904    	float    m_oriRoll	Roll   	-4..4   Radians
        // 6936    	float    m_oriRollVelocity   	Roll Velocity   	-37..37   Rad/s

        // This is the mapping of the ordering in the sMotionData buffer:
        //
        //  0 = left front suspension 
        //  1 = right front suspension 
        //  2 = left rear suspension 
        //  3 = right rear suspension 
        //  4 = left front ride height
        //  5 = right front ride height
        //  6 = left rear ride height
        //  7 = right rear ride height
        //
        //  Because these are ordered so it's easy to calculate relevant forward/backward/left/right differentials,
        //  sway, and heave from them.  Some examples:
        //  
        //  result = ( sMotionData[0] + sMotionData[1] ) - ( sMotionData[2] + sMotionData[3] )   // vertical acceleration (heave)
        //  result = ( sMotionData[2] + sMotionData[3] ) - ( sMotionData[0] + sMotionData[1] )   // pitch
        //  result = ( sMotionData[2] + sMotionData[0] ) - ( sMotionData[3] + sMotionData[1] )   // roll

        double speed = BitConverter.ToSingle(buffer, 6848);
        // The offsets read here do not match the field names in the layout table above. Surge and
        // sway are negated to match the sign the algorithms expect.
        double surge = -BitConverter.ToSingle(buffer, 6964);    // velocity, trust in value over acceleration as it is not as noisy
        double sway = -BitConverter.ToSingle(buffer, 6956);     // velocity, trust in value over acceleration as it is not as noisy
        // The heave input is scaled by 1.75. A raw 0.4 reaches the algorithms as 0.7.
        double heave = BitConverter.ToSingle(buffer, 6960) * HeaveBoost;
        // these are better to calc pitch and roll from as they seem to be noisy when the wheels are not moving on the ground
        double pitchRad = BitConverter.ToSingle(buffer, 6908);
        double rollRad = -BitConverter.ToSingle(buffer, 6916);
        double engineRpm = BitConverter.ToSingle(buffer, 6852);
        // The gear is read as a 32-bit integer, while every other field here is a 4-byte float.
        int gear = BitConverter.ToInt32(buffer, 6876);

        // The body angles feed the angle path, and surge and sway the acceleration path.
        MotionAlgorithms.AddPitchRollRadians(pitchRad, rollRad);
        MotionAlgorithms.AddSurgeSwayAccSI(surge, sway);
        MotionAlgorithms.AddHeaveAccSI(heave);
        MotionAlgorithms.AddGear(gear);
        MotionAlgorithms.AddSpeedMps(speed);
        // Every Add call must run before Calculate, because Calculate works from the values added
        // for this sample. IsFirstMotionData is passed again here even though its earlier branch
        // has already returned.
        MotionAlgorithms.Calculate(deltaTimeMs, IsFirstMotionData);

        // The delta is cast to ushort, so a gap longer than 65535 ms wraps around instead of
        // saturating.
        _motionData.SetData((ushort) deltaTimeMs, MotionAlgorithms.Heave, MotionAlgorithms.Pitch, MotionAlgorithms.Roll,
            MotionAlgorithms.PitchBias, MotionAlgorithms.RollBias, engineRpm, 0, 0);
            
        // The road vibration data is added after SetData and before the sample is published, so
        // both consumers receive the filled-in values.
        _motionData.AddRoadVibrationsWithFreqBoost(HighFreqDataCount, MotionAlgorithms.RoadVibrations);

        // Diagnostics are published first, then subscribers get the same _motionData instance,
        // which is reused for every sample.
        PublishDataAndMeasureTime(_motionData, idIncrement);
        Data?.Invoke(this, _motionData);
    }

    protected override int GetId(byte[] buffer)
    {
        // The sample id is the 32-bit integer at byte 7320 of the view. The base class uses it to
        // decide whether a buffer is a new sample.
        return BitConverter.ToInt32(buffer, 7320);
    }
}
