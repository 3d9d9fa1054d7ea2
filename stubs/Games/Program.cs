// Stand-in for the games (host programs writing telemetry) that the MotionSignal* game readers and the MSFS
// class listen to. It plays one chosen game: a simple car drives a loop (cruise, brake, a
// right corner, accelerate, a left corner; a plane for XPlane, DCS and MSFS: level, nose down, bank
// right, nose up, bank left) and its state goes out in that game's layout:
// - UDP to 127.0.0.1:<port>: DR2, WRCG, F1_2021, F1_22, F1_23, WRC, FH4, FH5, FM8, BeamNG (two ports:
//   MotionSim and OutGauge);
// - a shared-memory block with its frame id advancing: RF2, XPlane, DCS, R3E, AMS2/PCars2/PCars3, AC,
//   ACC, ATS, ETS, iRacing, and MSFS (the values the SimConnect bridge stand-in serves). On Windows
//   it is the named block; elsewhere the file /dev/shm/<name without "Local\">.
// Layouts are the ones the readers decode. Usage:
//     Games <key> [port] [port2] [--seconds N] [--timescale F]
// --timescale F runs the game clock F times faster than the wall clock (default 1); --seconds ends
// the run (default: until Ctrl+C).
using System.Diagnostics;
using System.IO.MemoryMappedFiles;
using System.Net.Sockets;
using System.Text;

namespace GameStandIn;

/// <summary>For the plane, Brake and Accelerate are the nose going down and up, Right and Left its banks.</summary>
public enum Phase { Cruise, Brake, Right, Accelerate, Left }

/// <summary>
/// The vehicle every game reports. Signs: pitch nose up +, roll left side down +, surge (ALon)
/// forward +, sway (ALat) toward the right +, heave (AVert) up +, yaw counter-clockwise +.
/// </summary>
public class Vehicle
{
    private const double G = 9.80665;
    public readonly bool IsPlane;
    public double Time, Speed, ALon, ALat, AVert, VVert, Pitch, Roll, PitchRate, RollRate, Yaw, X, Y, Z, Rpm;
    public int Gear;
    public Phase Phase;
    public double Progress;

    public Vehicle(bool isPlane)
    {
        IsPlane = isPlane;
        Speed = isPlane ? 60 : 20;
        Z = isPlane ? 1000 : 0;
    }

    /// <summary>Phases of a 9 s loop: 2 s cruise, then 1.5 s each of brake, right corner, accelerate, left corner, and 1 s cruise.</summary>
    private static (Phase, double) PhaseAt(double t)
    {
        var c = t % 9.0;
        if (c < 2) return (Phase.Cruise, c / 2);
        if (c < 8) return ((Phase)(1 + (int)((c - 2) / 1.5)), (c - 2) % 1.5 / 1.5);
        return (Phase.Cruise, c - 8);
    }

    public void Step(double dt)
    {
        Time += dt;
        (Phase, Progress) = PhaseAt(Time);
        var previousPitch = Pitch;
        var previousRoll = Roll;
        if (IsPlane)
        {
            // Attitude follows its target with a 0.3 s lag; a pull-up loads the plane upwards.
            var targetPitch = Phase == Phase.Brake ? -5 : Phase == Phase.Accelerate ? 5 : 0;
            var targetRoll = Phase == Phase.Right ? -15 : Phase == Phase.Left ? 15 : 0;
            Pitch += (targetPitch * Math.PI / 180 - Pitch) * dt / 0.3;
            Roll += (targetRoll * Math.PI / 180 - Roll) * dt / 0.3;
            ALon = -G * Math.Sin(Pitch) * 0.2;
            ALat = 0;
            AVert = (Pitch - previousPitch) / dt * Speed;
            Yaw -= G * Math.Tan(-Roll) / Speed * dt;
            Z += Speed * Math.Sin(Pitch) * dt;
        }
        else
        {
            ALon = Phase == Phase.Brake ? -4 : Phase == Phase.Accelerate ? 4 : 0;
            ALat = Phase == Phase.Right ? 6 : Phase == Phase.Left ? -6 : 0;
            // Road bumps at 5 Hz.
            AVert = 0.8 * Math.Sin(2 * Math.PI * 5 * Time);
            VVert = -0.8 / (2 * Math.PI * 5) * Math.Cos(2 * Math.PI * 5 * Time);
            // The body squats, dives and leans out of the corner.
            Pitch = 0.004 * ALon;
            Roll = 0.005 * ALat;
            Yaw -= ALat / Speed * dt;
        }
        Speed += ALon * dt;
        X += Speed * Math.Cos(Yaw) * dt;
        Y += Speed * Math.Sin(Yaw) * dt;
        PitchRate = (Pitch - previousPitch) / dt;
        RollRate = (Roll - previousRoll) / dt;
        Gear = IsPlane ? 0 : 1 + (int)(Speed / 8);
        Rpm = IsPlane ? 2400 : 2000 + Speed % 8 * 600;
    }

    /// <summary>Body axes in a world with z up: forward, left and up unit vectors.</summary>
    public (double[] Forward, double[] Left, double[] Up) Axes()
    {
        double cp = Math.Cos(Pitch), sp = Math.Sin(Pitch), cr = Math.Cos(Roll), sr = Math.Sin(Roll);
        double cy = Math.Cos(Yaw), sy = Math.Sin(Yaw);
        double[] Turn(double x, double y, double z) => new[] { x * cy - y * sy, x * sy + y * cy, z };
        return (Turn(cp, 0, sp), Turn(sr * sp, cr, -sr * cp), Turn(-cr * sp, sr, cr * cp));
    }
}

public class GamePlayer : IDisposable
{
    private const double G = 9.80665;
    private readonly string _key;
    private readonly int[] _ports;
    private readonly double _timeScale;
    private readonly UdpClient _udp = new();
    private MemoryMappedFile _map;
    private MemoryMappedViewAccessor _view;
    private long _id;
    private double _idFraction;
    private readonly double _rateHz;

    public Vehicle Vehicle { get; }

    public GamePlayer(string key, int[] ports, double timeScale = 1)
    {
        _key = key;
        _ports = ports;
        _timeScale = timeScale;
        Vehicle = new Vehicle(key is "XPlane" or "DCS" or "MSFS");
        _rateHz = key switch { "RF2" or "XPlane" or "R3E" or "AC" or "ACC" or "ATS" or "ETS" => 100, "DCS" => 70, _ => 60 };
        var (name, size) = key switch
        {
            "RF2" => (@"Local\sigmarfactor2", 56),
            "XPlane" => (@"Local\sigmaxplane", 60),
            "DCS" => (@"Local\sigmadcs", 56),
            "R3E" => (@"Local\$R3E", 39320),
            "AMS2" or "PCars2" or "PCars3" => (@"Local\$pcars2$", 20576),
            "AC" or "ACC" => (@"Local\acpmf_physics", 568),
            "ATS" or "ETS" => (@"Local\DortanexMotionCSC", 226),
            "iRacing" => (@"Local\IRSDKMemMapFileName", 8192),
            "MSFS" => ("SimConnectMSFS", 96),
            _ => (null, 0)
        };
        if (name != null)
        {
            _map = OperatingSystem.IsWindows() ? MemoryMappedFile.CreateOrOpen(name, size)
                : MemoryMappedFile.CreateFromFile("/dev/shm/" + name.Replace(@"Local\", ""), FileMode.OpenOrCreate, null, size);
            _view = _map.CreateViewAccessor(0, size);
            if (key == "iRacing") WriteIRacingHeaders();
        }
    }

    /// <summary>Plays until the time is up or the token is cancelled.</summary>
    public void Run(double seconds, CancellationToken token)
    {
        var dt = 1.0 / _rateHz;
        var clock = Stopwatch.StartNew();
        for (long frame = 1; !token.IsCancellationRequested && frame * dt < seconds * _timeScale; frame++)
        {
            Vehicle.Step(dt);
            Send(dt);
            var waitMs = frame * dt * 1000 / _timeScale - clock.Elapsed.TotalMilliseconds;
            if (waitMs > 0) Thread.Sleep(TimeSpan.FromMilliseconds(waitMs));
        }
    }

    /// <summary>Advances the frame id by the game's physics steps in dt.</summary>
    private int NextId(double dt, double stepMs)
    {
        _idFraction += dt * 1000 / stepMs;
        var steps = (long)_idFraction;
        _idFraction -= steps;
        _id += steps;
        return (int)_id;
    }

    private void Send(double dt)
    {
        var v = Vehicle;
        switch (_key)
        {
            case "DR2": case "WRCG": SendUdp(_ports[0], Codemasters(v, _key == "WRCG")); break;
            case "F1_2021": F1(v, 2021); break;
            case "F1_22": F1(v, 2022); break;
            case "F1_23": F1(v, 2023); break;
            case "WRC": SendUdp(_ports[0], EaWrc(v)); break;
            case "FH4": case "FH5": SendUdp(_ports[0], Forza(v, 12)); break;
            case "FM8": SendUdp(_ports[0], Forza(v, 0)); break;
            case "BeamNG": BeamNG(v); break;
            case "RF2":
                Put(8, v.Pitch); Put(12, -v.Roll); Put(16, -v.ALon); Put(20, -v.ALat); Put(24, v.AVert);
                Put(48, v.Speed); _view.Write(52, v.Gear); _view.Write(0, NextId(dt, 10));
                break;
            case "XPlane":
                Put(4, v.Time); Put(8, v.Pitch * 180 / Math.PI); Put(12, -v.Roll * 180 / Math.PI);
                Put(28, v.AVert + G); Put(32, 0); Put(36, v.Speed); Put(56, v.Speed); _view.Write(0, NextId(dt, 10));
                break;
            case "DCS":
                Put(4, v.Time); Put(8, v.Pitch); Put(12, -v.Roll); Put(28, 1 + v.AVert / G); Put(32, 0.1); Put(52, v.Speed);
                _view.Write(0, NextId(dt, 1000.0 / 70));
                break;
            case "R3E":
                _view.Write(144, -v.ALat); _view.Write(152, v.AVert); _view.Write(160, -v.ALon);
                _view.Write(168, v.Pitch); _view.Write(176, v.Yaw); _view.Write(184, v.Roll);
                Put(1336, v.Speed); Put(1340, v.Rpm * 2 * Math.PI / 60); _view.Write(1352, v.Gear);
                _view.Write(36, NextId(dt, 2.5));
                break;
            case "AMS2": case "PCars2": case "PCars3":
                Put(6848, v.Speed); Put(6852, v.Rpm); _view.Write(6876, v.Gear); Put(6908, v.Pitch); Put(6916, -v.Roll);
                Put(6956, -v.ALat); Put(6960, v.AVert / 1.75); Put(6964, -v.ALon); _view.Write(7320, NextId(dt, 1000.0 / 60));
                break;
            case "AC": case "ACC":
                _view.Write(16, v.Gear); _view.Write(20, (int)v.Rpm); Put(28, v.Speed * 3.6);
                Put(44, -v.ALat / G); Put(48, v.AVert / G); Put(52, v.ALon / G); Put(212, v.Pitch); Put(216, v.Roll);
                _view.Write(0, NextId(dt, _key == "AC" ? 1000.0 / 333 : 2.5));
                break;
            case "ATS": case "ETS":
                // The truck games' plug-in has no frame id: the reader counts the flag at byte 0.
                Put(29, v.Pitch * 180 / Math.PI / 360); Put(33, v.Roll * 180 / Math.PI / 360); Put(45, v.Rpm);
                _view.Write(49, v.Gear); Put(69, v.ALat / G); Put(97, v.AVert / G); Put(101, -v.ALon / G); _view.Write(0, (byte)1);
                break;
            case "iRacing": IRacing(v); break;
            case "MSFS":
                // SimDataIndex order after the frame counter: Category, Speed, Surge, Sway, Heave, Pitch, Roll, Engine1, Engine2, Rotor, Tail.
                var values = new[] { 0, v.Speed, v.ALon, v.ALat, v.AVert, v.Pitch, v.Roll, v.Rpm, v.Rpm, 0, 0 };
                for (var i = 0; i < values.Length; i++) _view.Write(8 * (i + 1), values[i]);
                _view.Write(0, (double)NextId(dt, 1000.0 / 60));
                break;
            default: throw new ArgumentException($"Unknown game key {_key}");
        }
    }

    private void Put(int offset, double value) => _view.Write(offset, (float)value);

    private static void Put(byte[] b, int offset, double value) => BitConverter.TryWriteBytes(b.AsSpan(offset), (float)value);

    private static void Put(byte[] b, int offset, double[] vector)
    {
        for (var i = 0; i < 3; i++) Put(b, offset + 4 * i, vector[i]);
    }

    private void SendUdp(int port, byte[] packet) => _udp.Send(packet, packet.Length, "127.0.0.1", port);

    /// <summary>Codemasters "extradata" packet (264 bytes). WRCG's reader takes z as up, the velocities in ft/s
    /// and the longitudinal acceleration in m/s² with the opposite sign.</summary>
    private static byte[] Codemasters(Vehicle v, bool wrcg)
    {
        var b = new byte[264];
        var (forward, left, _) = v.Axes();
        Put(b, 0, v.Time); Put(b, 4, v.Time % 60); Put(b, 16, v.X); Put(b, 20, v.Z); Put(b, 24, v.Y);
        Put(b, 28, v.Speed); Put(b, 132, v.Gear); Put(b, 148, v.Speed * 3.6 / 10);
        if (wrcg)
        {
            const double ftPerM = 1 / 0.3048000097536;
            Put(b, 32, v.Speed * Math.Cos(v.Yaw) * ftPerM); Put(b, 36, v.Speed * Math.Sin(v.Yaw) * ftPerM);
            Put(b, 40, v.VVert * ftPerM);
            Put(b, 44, left); Put(b, 56, new[] { -forward[0], -forward[1], -forward[2] });
            Put(b, 136, 0); Put(b, 140, -v.ALon);
        }
        else
        {
            Put(b, 32, v.Speed * Math.Cos(v.Yaw)); Put(b, 36, v.VVert); Put(b, 40, v.Speed * Math.Sin(v.Yaw));
            // y is up: the right vector gives roll, the forward vector pitch.
            Put(b, 44, new[] { -left[0], -left[2], -left[1] }); Put(b, 56, new[] { forward[0], forward[2], forward[1] });
            Put(b, 136, -v.ALat / G); Put(b, 140, v.ALon / G);
        }
        return b;
    }

    /// <summary>F1 motion and car-telemetry packets; 2021 and 2022 use the 24-byte header, 2023 the
    /// 29-byte one. The player is car 3; car 0 drives the mirror image, so a wrong index shows.</summary>
    private void F1(Vehicle v, int format)
    {
        var header = format == 2023 ? 29 : 24;
        var motion = new byte[format == 2023 ? header + 22 * 60 : header + 22 * 60 + 120];
        var telemetry = new byte[header + 22 * 60 + 3];
        const int player = 3;
        foreach (var (packet, id) in new[] { (motion, 0), (telemetry, 6) })
        {
            BitConverter.TryWriteBytes(packet.AsSpan(0), (ushort)format);
            packet[header == 29 ? 6 : 5] = (byte)id;
            Put(packet, header == 29 ? 15 : 14, v.Time);
            BitConverter.TryWriteBytes(packet.AsSpan(header == 29 ? 19 : 18), (uint)(v.Time * 60));
            packet[header - 2] = player;
            packet[header - 1] = 255;
        }
        foreach (var (car, sign) in new[] { (player, 1), (0, -1) })
        {
            var m = header + car * 60;
            Put(motion, m, v.X); Put(motion, m + 4, v.Z); Put(motion, m + 8, v.Y);
            Put(motion, m + 36, -sign * v.ALat / G); Put(motion, m + 40, sign * v.ALon / G); Put(motion, m + 44, v.AVert / G);
            Put(motion, m + 48, v.Yaw); Put(motion, m + 52, -sign * v.Pitch); Put(motion, m + 56, -sign * v.Roll);
            BitConverter.TryWriteBytes(telemetry.AsSpan(m), (ushort)(v.Speed * 3.6));
            telemetry[m + 15] = (byte)v.Gear;
            BitConverter.TryWriteBytes(telemetry.AsSpan(m + 16), (ushort)v.Rpm);
        }
        SendUdp(_ports[0], motion);
        SendUdp(_ports[0], telemetry);
    }

    /// <summary>EA WRC's custom packet as the reader decodes it: the vectors are in a world with y up,
    /// the vector at 17 is the world velocity.</summary>
    private static byte[] EaWrc(Vehicle v)
    {
        var b = new byte[69];
        var (forward, left, up) = v.Axes();
        double[] YUp(double[] a) => new[] { a[0], a[2], a[1] };
        var velocity = new[] { v.Speed * Math.Cos(v.Yaw), v.Speed * Math.Sin(v.Yaw), v.VVert };
        BitConverter.TryWriteBytes(b.AsSpan(0), (ulong)(v.Time * 60));
        Put(b, 8, v.Time); b[12] = (byte)v.Gear; Put(b, 13, v.Speed);
        Put(b, 17, YUp(velocity)); Put(b, 29, YUp(left)); Put(b, 41, YUp(forward)); Put(b, 53, YUp(up));
        Put(b, 65, v.Rpm);
        return b;
    }

    /// <summary>Forza "Data Out" (dash format); FH4/FH5 carry 12 more bytes before the dash fields.</summary>
    private static byte[] Forza(Vehicle v, int shift)
    {
        var b = new byte[shift == 0 ? 331 : 324];
        BitConverter.TryWriteBytes(b.AsSpan(0), 1);
        BitConverter.TryWriteBytes(b.AsSpan(4), (uint)(v.Time * 1000));
        Put(b, 8, 8000); Put(b, 12, 900); Put(b, 16, v.Rpm);
        Put(b, 20, v.ALat); Put(b, 24, v.AVert); Put(b, 28, v.ALon);
        Put(b, 56, v.Yaw); Put(b, 60, -v.Pitch); Put(b, 64, v.Roll);
        Put(b, 244 + shift, v.Speed); Put(b, 296 + shift, v.Time);
        b[307 + shift] = (byte)v.Gear;
        return b;
    }

    /// <summary>BeamNG's MotionSim packet on the first port and its OutGauge packet on the second.</summary>
    private void BeamNG(Vehicle v)
    {
        var motion = new byte[88];
        Encoding.ASCII.GetBytes("BNG1").CopyTo(motion, 0);
        Put(motion, 4, v.X); Put(motion, 8, v.Y); Put(motion, 12, v.Z);
        Put(motion, 28, v.ALat); Put(motion, 32, v.ALon); Put(motion, 36, v.AVert);
        Put(motion, 52, -v.Roll); Put(motion, 56, v.Pitch); Put(motion, 60, v.Yaw);
        SendUdp(_ports[0], motion);
        var gauges = new byte[96];
        BitConverter.TryWriteBytes(gauges.AsSpan(0), (uint)(v.Time * 1000));
        Encoding.ASCII.GetBytes("beam").CopyTo(gauges, 4);
        gauges[10] = (byte)(v.Gear + 1); // 0 reverse, 1 neutral, 2 first
        Put(gauges, 12, v.Speed); Put(gauges, 16, v.Rpm);
        SendUdp(_ports[1], gauges);
    }

    // iRacing SDK block: header, variable headers, then three rotating data buffers.
    private const int IrVarHeaders = 112, IrBuffers = 2048, IrBufferLength = 256;
    private static readonly (string Name, int Type, int Count)[] IrVars =
    {
        ("Pitch", 4, 1), ("Roll", 4, 1), ("PitchRate_ST", 4, 6), ("RollRate_ST", 4, 6), ("LongAccel_ST", 4, 6),
        ("LatAccel_ST", 4, 6), ("VertAccel_ST", 4, 6), ("RPM", 4, 1), ("Speed", 4, 1), ("Gear", 2, 1), ("IsOnTrack", 1, 1)
    };

    private int IrOffset(string name)
    {
        var offset = 0;
        foreach (var (n, type, count) in IrVars)
        {
            if (n == name) return offset;
            offset += (type == 1 ? 4 : 4 * count);
        }
        throw new KeyNotFoundException(name);
    }

    private void WriteIRacingHeaders()
    {
        _view.Write(0, 2); _view.Write(8, 60); _view.Write(0x18, IrVars.Length); _view.Write(0x1C, IrVarHeaders);
        _view.Write(0x20, 3); _view.Write(0x24, IrBufferLength);
        for (var i = 0; i < IrVars.Length; i++)
        {
            var h = IrVarHeaders + i * 144;
            _view.Write(h, IrVars[i].Type); _view.Write(h + 4, IrOffset(IrVars[i].Name)); _view.Write(h + 8, IrVars[i].Count);
            var name = new byte[32];
            Encoding.ASCII.GetBytes(IrVars[i].Name).CopyTo(name, 0);
            _view.WriteArray(h + 16, name, 0, 32);
        }
        for (var i = 0; i < 3; i++)
        {
            _view.Write(0x30 + 16 * i, 0);
            _view.Write(0x30 + 16 * i + 4, IrBuffers + i * IrBufferLength);
        }
        _view.Write(4, 1); // connected
    }

    private void IRacing(Vehicle v)
    {
        var tick = NextId(1.0 / 60, 1000.0 / 60);
        var buffer = IrBuffers + tick % 3 * IrBufferLength;
        void Array(string name, double value) { for (var i = 0; i < 6; i++) _view.Write(buffer + IrOffset(name) + 4 * i, (float)value); }
        _view.Write(buffer + IrOffset("Pitch"), (float)-v.Pitch);
        _view.Write(buffer + IrOffset("Roll"), (float)-v.Roll);
        Array("PitchRate_ST", -v.PitchRate); Array("RollRate_ST", -v.RollRate);
        Array("LongAccel_ST", v.ALon); Array("LatAccel_ST", -v.ALat); Array("VertAccel_ST", v.AVert + G);
        _view.Write(buffer + IrOffset("RPM"), (float)v.Rpm);
        _view.Write(buffer + IrOffset("Speed"), (float)v.Speed);
        _view.Write(buffer + IrOffset("Gear"), v.Gear);
        _view.Write(buffer + IrOffset("IsOnTrack"), true);
        _view.Write(0x30 + tick % 3 * 16, tick);
    }

    public void Dispose()
    {
        _udp.Dispose();
        _view?.Dispose();
        _map?.Dispose();
    }
}

public static class Program
{
    public static int Main(string[] args)
    {
        if (args.Length == 0)
        {
            Console.WriteLine("Usage: Games <key> [port] [port2] [--seconds N] [--timescale F]");
            return 1;
        }
        var ports = new List<int>();
        double seconds = double.MaxValue, timeScale = 1;
        for (var i = 1; i < args.Length; i++)
        {
            if (args[i] == "--seconds") seconds = double.Parse(args[++i]);
            else if (args[i] == "--timescale") timeScale = double.Parse(args[++i]);
            else ports.Add(int.Parse(args[i]));
        }
        using var cancel = new CancellationTokenSource();
        Console.CancelKeyPress += (_, e) => { e.Cancel = true; cancel.Cancel(); };
        using var player = new GamePlayer(args[0], ports.ToArray(), timeScale);
        Console.WriteLine($"Playing {args[0]}; Ctrl+C ends.");
        var reporter = new Thread(() =>
        {
            while (!cancel.Token.WaitHandle.WaitOne(1000))
            {
                var v = player.Vehicle;
                Console.WriteLine($"t={v.Time:F1}s {v.Phase} speed={v.Speed:F1} pitch={v.Pitch * 180 / Math.PI:F1} roll={v.Roll * 180 / Math.PI:F1}");
            }
        }) { IsBackground = true };
        reporter.Start();
        player.Run(seconds, cancel.Token);
        cancel.Cancel();
        return 0;
    }
}
