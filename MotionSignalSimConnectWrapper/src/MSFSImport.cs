using System;
using System.Runtime.InteropServices;

namespace Motion.Signal.SimConnectWrapper;

/// <summary>
/// Entry points use Cdecl; a calling convention that differs from the native exports would
/// unbalance the stack.
/// </summary>
internal static class MSFSImport
{
    // Name and location of the DLL
    private const string dllLocation = "Motion.Signal.SimConnectMSFS.dll";

    // Import the Start method to start the MSFS thread
    [DllImport(dllLocation, CallingConvention = CallingConvention.Cdecl)]
    public static extern int Start();

    // Import the Stop method to stop the MSFS thread
    [DllImport(dllLocation, CallingConvention = CallingConvention.Cdecl)]
    public static extern void Stop();

    // Import the GetData method to get the MSFS data
    [DllImport(dllLocation, CallingConvention = CallingConvention.Cdecl)]
    internal static extern IntPtr GetData();
}
