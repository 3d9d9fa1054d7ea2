/*
 * Lays out an activity flag followed by eleven parameter doubles for native marshaling.
 */
using System.Runtime.InteropServices;

namespace Motion.Signal.SimConnectWrapper;

[StructLayout(LayoutKind.Sequential)]
internal struct StructSimData
{
    // If simulator is active
    public bool IsUpdated;

    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 11)]
    public double[] Parameters;
}
