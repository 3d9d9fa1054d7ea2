using System;
using System.Runtime.InteropServices;

namespace Motion.Signal.SimConnectWrapper;

/// <summary>
/// Wraps the native bridge: constructing an instance starts it, and the static Shutdown stops it
/// for every instance.
/// </summary>
public class SimConnectMSFS
{
    private const int NumberOfParameters = 12;

    private readonly double[] _simData;
    private readonly int _size;

    // pointer to element data
    private IntPtr _intPtr = IntPtr.Zero;

    public SimConnectMSFS()
    {
        _size = MSFSImport.Start();
        _simData = new double[NumberOfParameters];
    }

    public static void Shutdown()
    {
        MSFSImport.Stop();
    }

    /// <summary>
    /// Returns the same buffer on every call, so callers see it overwritten by the next poll; null
    /// while the simulator is inactive.
    /// </summary>
    public double[]? GetData()
    {
        // Call and wait for the method to return a fixed-size array of double values.
        _intPtr = MSFSImport.GetData();

        // Copy the data from unmanaged memory to a managed memory array
        Marshal.Copy(_intPtr, _simData, 0, NumberOfParameters);

        // first parameter indicates if simulator is active
        return _simData[0] > 0 ? _simData : null;
    }
}
