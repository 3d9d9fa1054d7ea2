/*
 * Polls running processes once a second and reports through GameDetected which known game, if any,
 * is running. Each tick scans the process-name table and raises the event with the first match, or
 * Games.None, even when the result has not changed. System.Timers.Timer raises Elapsed on a thread
 * pool thread, so handlers run off the caller's thread. Start and Stop attach and detach the
 * handler, while Pause and Resume only stop and restart the timer. Calling Start twice attaches
 * the handler twice.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Timers;
using Timer = System.Timers.Timer;

namespace API.Profiles
{
	public class GameDetectEventArgs : EventArgs
	{
		public Games Game { get; set; }

		public GameDetectEventArgs()
		{
			Game = Games.None;
		}
	}

	internal class GameDetect
	{
		// ProcessName values.
		// AC -> "acs"
		// ACC -> "AC2-Win64-Shipping"
		// AMS2 -> "AMS2AVX"
		// ATS -> "amtrucks"
		// ETS -> "eurotrucks2"
		// BeamNG -> "BeamNG.drive"
		// DCS -> "DCS"
		// DR2 -> "dirtrally2"
		// F1_2021 -> "F1_2021_dx12"
		// F1_22 -> "F1_22"
		// F1_23 -> "F1_23"
		// FH4 -> "ForzaHorizon4"
		// FH5 -> "ForzaHorizon5"
		// FM8 -> "forza_steamworks_release_final"
		// iRacing -> "iRacingSim64DX11"
		// KartKraft -> "project_k-Win64-Shipping"
		// MSFS -> "FlightSimulator"
		// PCars2 -> "pCARS2AVX"
		// PCars3 -> "pCARS3"
		// R3E -> "RRRE64"
		// RF2 -> "rFactor2"
		// WRC -> "WRC"
		// WRCG -> "WRCG"
		// XPlane -> "X-Plane"
		private readonly Dictionary<Games, string> _gameProcessNames = new Dictionary<Games, string>
		{
			{ Games.AC, "acs" },
			{ Games.ACC, "AC2-Win64-Shipping" },
			{ Games.AMS2, "AMS2AVX" },
			{ Games.ATS, "amtrucks" },
			{ Games.ETS, "eurotrucks2" },
			{ Games.BeamNG, "BeamNG.drive" },
			{ Games.DCS, "DCS" },
			{ Games.DR2, "dirtrally2" },
			{ Games.F1_2021, "F1_2021_dx12" },
			{ Games.F1_22, "F1_22" },
			{ Games.F1_23, "F1_23" },
			{ Games.FH4, "ForzaHorizon4" },
			{ Games.FH5, "ForzaHorizon5" },
			{ Games.FM8, "forza_steamworks_release_final" },
			{ Games.iRacing, "iRacingSim64DX11" },
			{ Games.KartKraft, "project_k-Win64-Shipping" },
			{ Games.MSFS, "FlightSimulator" },
			{ Games.PCars2, "pCARS2AVX" },
			{ Games.PCars3, "pCARS3" },
			{ Games.R3E, "RRRE64" },
			{ Games.RF2, "rFactor2" },
			{ Games.WRC, "WRC" },
			{ Games.WRCG, "WRCG" },
			{ Games.XPlane, "X-Plane" },
		};

		#region Events
		internal event EventHandler<GameDetectEventArgs>? GameDetected;
		#endregion

		/// <summary>
		/// One instance is reused and overwritten on every tick, so a handler that keeps the args
		/// sees Game change on the next tick.
		/// </summary>
		private readonly GameDetectEventArgs _gameDetectEventArgs;

		private const double UpdateIntervalMs = 1000; // 1000 = 1sec.

		private readonly Timer _detectTimer;

		internal GameDetect()
		{
			_gameDetectEventArgs = new GameDetectEventArgs();
			_detectTimer = new Timer(UpdateIntervalMs);
		}

		internal void Start()
		{
			_detectTimer.Elapsed += OnElapsed;
			_detectTimer.Start();
		}

		internal void Stop()
		{
			_detectTimer.Stop();
			_detectTimer.Elapsed -= OnElapsed;
		}

		internal void Pause()
		{
			_detectTimer.Stop();
		}

		internal void Resume()
		{
			_detectTimer.Start();
		}

		private void OnElapsed(object? sender, ElapsedEventArgs e)
		{
			var detect = false;
			foreach (var item in _gameProcessNames)
			{
				// Names are matched without the .exe extension. When several games run, only the
				// first in enumeration order is reported.
				if (Process.GetProcessesByName(item.Value).Length > 0)
				{
					_gameDetectEventArgs.Game = item.Key;
					detect = true;
					break;
				}
			}

			if (!detect)
			{
				_gameDetectEventArgs.Game = Games.None;
			}

			GameDetected?.Invoke(this, _gameDetectEventArgs);
		}
	}
}
