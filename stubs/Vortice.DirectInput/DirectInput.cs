// Stand-in for the Vortice.DirectInput library (DirectInput is a Windows API for wheels, pedals and
// keyboards, not obtainable here). Only the members that Controls.Common, Controls.Pedals and
// Controls.Steering call are present.
// The attached devices come from a plain text file whose path the environment variable
// DIRECTINPUT_DEVICES names, one device a line:
//     name|X|Y|Z|RotationX|RotationY|RotationZ
// e.g. "Simucube 2 Pro|32768|0|0|0|0|0". Axis values are 0..65535; missing values are 0; every
// device is a driving device; empty lines and lines starting with '#' are skipped.
// The file is read again on every call, so editing it moves the axes, adding a line plugs a device
// in and removing it unplugs it. No variable or no file means no devices.
using System.Security.Cryptography;
using System.Text;

namespace Vortice.DirectInput;

public readonly struct Result
{
    public Result(bool success)
    {
        Success = success;
    }

    public bool Success { get; }
    public bool Failure => !Success;
}

[Flags]
public enum CooperativeLevel
{
    NonExclusive = 2,
    Foreground = 4,
    Background = 8
}

public enum DeviceAxisMode
{
    Absolute = 1
}

public enum DeviceClass
{
    All = 0
}

[Flags]
public enum DeviceEnumerationFlags
{
    AttachedOnly = 1
}

public enum DeviceType
{
    Driving = 22
}

public struct RawJoystickState
{
}

public struct RawKeyboardState
{
}

public struct KeyboardUpdate
{
    public override string ToString() => string.Empty;
}

public class JoystickState
{
    public int X { get; set; }
    public int Y { get; set; }
    public int Z { get; set; }
    public int RotationX { get; set; }
    public int RotationY { get; set; }
    public int RotationZ { get; set; }
}

public class DeviceInstance
{
    public Guid InstanceGuid { get; set; }
    public string InstanceName { get; set; }
    public DeviceType Type { get; set; }
    internal JoystickState State { get; set; }
}

public class ObjectProperties
{
    public int BufferSize { get; set; }
    public DeviceAxisMode AxisMode { get; set; }
}

public class IDirectInputDevice8
{
    private readonly Guid _guid;

    internal IDirectInputDevice8(Guid guid)
    {
        _guid = guid;
    }

    public ObjectProperties Properties { get; } = new ObjectProperties();

    public Result SetCooperativeLevel(IntPtr windowHandle, CooperativeLevel level) => new Result(true);

    public Result SetDataFormat<TRaw>() where TRaw : struct => new Result(true);

    public Result Poll() => new Result(DeviceFile.Find(_guid) != null);

    public Result Acquire() => new Result(DeviceFile.Find(_guid) != null);

    public JoystickState GetCurrentJoystickState()
    {
        return DeviceFile.Find(_guid)?.State ?? throw new InvalidOperationException("Device not attached.");
    }

    public KeyboardUpdate[] GetBufferedKeyboardData() => Array.Empty<KeyboardUpdate>();
}

public class IDirectInput8
{
    public IDirectInputDevice8 CreateDevice(Guid guid) => new IDirectInputDevice8(guid);

    public bool IsDeviceAttached(Guid guid) => DeviceFile.Find(guid) != null;

    public IList<DeviceInstance> GetDevices(DeviceClass deviceClass, DeviceEnumerationFlags flags)
    {
        return DeviceFile.Read();
    }
}

public static class DInput
{
    public static IDirectInput8 DirectInput8Create() => new IDirectInput8();
}

internal static class DeviceFile
{
    public const string Variable = "DIRECTINPUT_DEVICES";

    public static DeviceInstance Find(Guid guid) => Read().FirstOrDefault(d => d.InstanceGuid == guid);

    public static List<DeviceInstance> Read()
    {
        var devices = new List<DeviceInstance>();
        var path = Environment.GetEnvironmentVariable(Variable);
        string[] lines;

        try
        {
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
            {
                return devices;
            }

            lines = File.ReadAllLines(path);
        }
        catch (IOException)
        {
            // The file is being written; no devices this time.
            return devices;
        }

        foreach (var line in lines)
        {
            if (line.Trim().Length == 0 || line.TrimStart().StartsWith('#'))
            {
                continue;
            }

            var fields = line.Split('|');
            var axes = new int[6];
            for (var i = 0; i < axes.Length && i + 1 < fields.Length; i++)
            {
                int.TryParse(fields[i + 1].Trim(), out axes[i]);
            }

            var name = fields[0].Trim();

            devices.Add(new DeviceInstance
            {
                // The Guid comes from the name, so a device keeps it across reads.
                InstanceGuid = new Guid(MD5.HashData(Encoding.UTF8.GetBytes(name))),
                InstanceName = name,
                Type = DeviceType.Driving,
                State = new JoystickState
                {
                    X = axes[0], Y = axes[1], Z = axes[2], RotationX = axes[3], RotationY = axes[4], RotationZ = axes[5]
                }
            });
        }

        return devices;
    }
}
