using System;

namespace Motion.Signal.Common;

/// <summary>
/// Carries one processed motion frame plus a block of road-vibration samples, each row holding
/// three frequency and amplitude pairs.
/// </summary>
public class MotionDataEventArgs : EventArgs
{
    public ushort DeltaTimeMs { get; private set; }
    /// <summary>
    /// Column offsets inside a frequency and amplitude pair of RoadVibrations.
    /// </summary>
    public const int FrequencyIndex = 0;
    public const int AmplitudeIndex = 1;

    public double Heave { get; set; }

    /// <summary>
    /// Pitch motion.
    /// This value is from -1 to 1, and that represents the motion ratio the simulator is processing. 
    /// </summary>
    public double PitchPosition { get; private set; }

    /// <summary>
    /// Roll motion.
    /// This value is from -1 to 1, and that represents the motion ratio the simulator is processing. 
    /// </summary>
    public double RollPosition { get; private set; }

    /// <summary>
    /// Pitch bias vector position.
    /// This value is from -1 to 1, and that represents the rotation vector ratio the simulator is processing. 
    /// </summary>
    public double PitchBias { get; private set; }

    /// <summary>
    /// Roll bias vector position.
    /// This value is from -1 to 1, and that represents the rotation vector ratio the simulator is processing. 
    /// </summary>
    public double RollBias { get; private set; }
    
    public double EngineRpm { get; private set; }
    public double SpeedMph { get; private set; }
    public int Gear { get; private set; }
    public const int RoadVibrationDataSize = 6;
    /// <summary>
    /// Rows are sized by the constructor argument; only the (ushort) constructor allocates it, so
    /// the other constructor leaves it null.
    /// </summary>
    public short[,] RoadVibrations { get; private set; }
    public double ProcessingTimeMs { get; set; }

    public MotionDataEventArgs(ushort roadVibrationsBufferSize)
    {
        RoadVibrations = new short[roadVibrationsBufferSize, RoadVibrationDataSize];
    }
    
    public MotionDataEventArgs(ushort deltaTimeMs, 
        double heave, double pitchPosition, double rollPosition, double pitchBias, double rollBias) 
    {
        DeltaTimeMs = deltaTimeMs;
        Heave = heave;
        PitchPosition = pitchPosition;
        RollPosition = rollPosition;
        PitchBias = pitchBias;
        RollBias = rollBias;
        EngineRpm = 0;
    }

    public void SetData(ushort deltaTimeMs, double heave, double pitchPosition, 
        double rollPosition, double pitchBias, double rollBias, double engineRpm, 
        double speedMph = 0, int gear = 0)
    {
        DeltaTimeMs = deltaTimeMs;
        Heave = heave;
        PitchPosition = pitchPosition;
        RollPosition = rollPosition;
        PitchBias = pitchBias;
        RollBias = rollBias;
        EngineRpm = engineRpm;
        SpeedMph = speedMph;
        Gear = gear;
    }
    
    /// <summary>
    /// Copies exactly six values into one row; data shorter than six throws and bufferIndex must be
    /// below the row count.
    /// </summary>
    public void AddRoadVibrations(int bufferIndex, short[] data)
    {
        for (var index = 0; index < RoadVibrationDataSize; index++)
        {
            RoadVibrations[bufferIndex, index] = data[index];
        }
    }

    /// <summary>
    /// Zeroes only the first dataCount rows, so rows beyond that keep earlier values.
    /// </summary>
    public void Clear(int dataCount)
    {
        for (var bufferIndex = 0; bufferIndex < dataCount; bufferIndex++)
        {
            for (var frequencyIndex = 0; frequencyIndex < RoadVibrationDataSize; frequencyIndex++)
            {
                RoadVibrations[bufferIndex, frequencyIndex] = 0;
            }
        }
    }
    
    /// <summary>
    /// For each of the three pairs, a frequency above 1000 is spread over every row with its
    /// amplitude alternating in sign by row; otherwise the pair is placed in row 0 only.
    /// </summary>
    public void AddRoadVibrationsWithFreqBoost(int dataCount, short[] data)
    {
        Clear(dataCount);

        if (data[0] > 1000)
        {
            for (var i = 0; i < dataCount; i++)
            {
                var valueMultiplier = (short)1;
                if (i % 2 == 1)
                {
                    valueMultiplier = -1;
                }

                // The frequency is scaled by dataCount and held at short.MaxValue, so it can't wrap.
                // Example: 1200 * 30 = 36000 becomes 32767.
                RoadVibrations[i, 0] = (short)Math.Min(data[0] * dataCount, short.MaxValue);
                RoadVibrations[i, 1] = (short)(valueMultiplier * data[1]);
            }
        }
        else
        {
            RoadVibrations[0, 0] = data[0];
            RoadVibrations[0, 1] = data[1];
        }

        if (data[2] > 1000)
        {
            for (var i = 0; i < dataCount; i++)
            {
                var valueMultiplier = (short)1;
                if (i % 2 == 1)
                {
                    valueMultiplier = -1;
                }

                RoadVibrations[i, 2] = (short)Math.Min(data[2] * dataCount, short.MaxValue);
                RoadVibrations[i, 3] = (short)(valueMultiplier * data[3]);
            }
        }
        else
        {
            RoadVibrations[0, 2] = data[2];
            RoadVibrations[0, 3] = data[3];
        }

        if (data[4] > 1000)
        {
            for (var i = 0; i < dataCount; i++)
            {
                var valueMultiplier = (short)1;
                if (i % 2 == 1)
                {
                    valueMultiplier = -1;
                }

                RoadVibrations[i, 4] = (short)Math.Min(data[4] * dataCount, short.MaxValue);
                RoadVibrations[i, 5] = (short)(valueMultiplier * data[5]);
            }
        }
        else
        {
            RoadVibrations[0, 4] = data[4];
            RoadVibrations[0, 5] = data[5];
        }
    }
}
