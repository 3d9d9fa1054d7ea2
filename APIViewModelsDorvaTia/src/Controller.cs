/*
 * Drives a driving-rig screen on top of SimpleUI. It maps the driving system's state onto a main
 * button and mutes or unmutes the host volume through VolumeControl. Readback dictionaries fill
 * lap-time and IMU controls, and while driving it forwards zero-calibrated IMU values to the
 * current motion signal. Initialize switches the motion signal source to VwRc and Dispose restores
 * the saved source. Zero calibration is shared state: every pitch or roll reading is stored in
 * ZeroCalibration, and a button click turns the latest reading into the offset for later readings.
 */
using API.RenmeZa;
using API.ViewModels.SimpleUI;
using API.ViewModelServer;
using System.Runtime.InteropServices;
using System.ComponentModel.Design;
using BranelorLogger;
using System.Collections.Generic;
using Serilog;
using API.ViewModelCommon;
using Motion.Signal.Common;


namespace API.ViewModels.DorvaTia
{
    public class DorvaTia : SimpleUI.SimpleUI
    {
        /// <summary>
        /// Reused buffer of six IMU values sent to the motion signal, in the order pitch, roll,
        /// heave, surge, sway, speed, as filled by AddMotionSignalData.
        /// </summary>
        readonly double[] _imuData;
        IMotionSignalImu? _motionSignal = null;
        readonly ZeroCalibration _zeroCal;
        VolumeControl _volumeControl;
        /// <summary>
        /// Source name saved by Initialize so that Dispose can put it back.
        /// </summary>
        string _previousMotionSignalSource;

        /// <summary>
        /// Keys of the controls this class adds in CreateControls and later looks up in Controls,
        /// so a key here and its Controls.Add entry must stay in step.
        /// </summary>
        internal const string DisButtonMain = "DisButton1Main";
        internal const string DisButtonZeroCal = "DisButton2ZeroCal";
        internal const string DisState = "DisState";
        internal const string DisLabelSteeringDevice = "DisLabel1SteeringDevice";
        internal const string DisLabelPedalsDevice = "DisLabel2PedalsDevice";
        internal const string DisLabelDrivingDevices = "DisLabel3DrivingDevices";

        internal const string DisSliderSteering = "DisSlider1Steering";
        internal const string DisSliderThrottleBrakes = "DisSlider2ThrottleBrakes";
        internal const string DisSliderThrottleMax = "DisSlider3ThrottleMax";
        internal const string DisSliderBrakesMax = "DisSlider4BrakesMax";


        /// <summary>
        /// Readback display controls: each one gets its text from the readback entry of the same
        /// name without the Rb prefix.
        /// </summary>
        internal const string RbLtLapNumberCurrent = "RbLtLapNumberCurrent";
        internal const string RbLtCurrent = "RbLtCurrent";
        internal const string RbLtTotal = "RbLtTotal";
        internal const string RbLtBest = "RbLtBest";
        internal const string RbLtCurrentDone = "RbLtCurrentDone";
        internal const string RbLtTotalDone = "RbLtTotalDone";
		internal const string RbImuPitch = "RbImuPitch";
        internal const string RbImuRoll = "RbImuRoll";
		internal const string RbImuHeave = "RbImuHeave";
		internal const string RbImuSurge = "RbImuSurge";
		internal const string RbImuSway = "RbImuSway";
		internal const string RbImuSpeed = "RbImuSpeed";


 
        #region Simple Interface implementation

        /// <summary>
        /// States not listed, such as GotoReady, leave the main button as it was and only update
        /// the state label.
        /// </summary>
        protected override void EvaluateDisState(DisSystemStates state, bool publish)
        {
            switch (state)
            {
                case DisSystemStates.TurningOn:
                case DisSystemStates.TurningOff:
                case DisSystemStates.Disconnected:
				case DisSystemStates.SlowingDown:
                    Controls[DisButtonMain].IsEnabled = false;
                    break;
                case DisSystemStates.On:
                    // Volume is muted while the system is On and idle, and unmuted once it is
                    // Ready for driving.
                    _volumeControl.Mute();
                    Controls[DisButtonMain].IsEnabled = true;
                    Controls[DisButtonMain].Text = "Start driving";
                    break;
                case DisSystemStates.Ready:
                    _volumeControl.UnMute();
                    Controls[DisButtonMain].IsEnabled = true;
                    Controls[DisButtonMain].Text = "Slow down and stop driving";
                    break;
            }

            // The label carries the enum's integer value rather than its name.
            Controls[DisState].Text = $"{(int)state}";
            
            if (publish) 
            {
                PublishControlsChanged();
            }
        }

        protected override void ProcessDisReadbacks(Dictionary<string, string> readbacks)
        {
            // Each lap value is optional and copied as text only when its key is present, so a
            // partial readback keeps the earlier values of the others.
            if (readbacks.ContainsKey("LtLapNumberCurrent"))
            {
                Controls[RbLtLapNumberCurrent].Text = readbacks["LtLapNumberCurrent"];
                DisLog.HighFreqLog.Debug($"Laps completed: {readbacks["LtLapNumberCurrent"]}");
            }

            if (readbacks.ContainsKey("LtCurrent"))
            {
                Controls[RbLtCurrent].Text = readbacks["LtCurrent"];
            }
            if (readbacks.ContainsKey("LtTotal"))
            {
                Controls[RbLtTotal].Text = readbacks["LtTotal"];
            }
            if (readbacks.ContainsKey("LtBest"))
            {
                Controls[RbLtBest].Text = readbacks["LtBest"];
            }
			if (readbacks.ContainsKey("LtCurrentDone"))
			{
				Controls[RbLtCurrentDone].Text = readbacks["LtCurrentDone"];
			}
			if (readbacks.ContainsKey("LtTotalDone"))
			{
				Controls[RbLtTotalDone].Text = readbacks["LtTotalDone"];
			}
			
			//imu data
			if (readbacks.ContainsKey("ImuPitch"))
			{
				// A readback holding ImuPitch must also hold ImuRoll, ImuHeave, ImuSurge, ImuSway
				// and ImuSpeed; a missing one throws KeyNotFoundException here and in
				// AddMotionSignalData.
				AddMotionSignalData(readbacks);
				Controls[RbImuPitch].Text = FormatPitchImuData(readbacks["ImuPitch"]);
                Controls[RbImuRoll].Text = FormatRollImuData(readbacks["ImuRoll"]);
                Controls[RbImuHeave].Text = FormatImuData(readbacks["ImuHeave"]);
				Controls[RbImuSurge].Text = FormatImuData(readbacks["ImuSurge"]);
				Controls[RbImuSway].Text = FormatImuData(readbacks["ImuSway"]);
				Controls[RbImuSpeed].Text = FormatSpeedData(readbacks["ImuSpeed"]);

			}


			// Publishes once per readback, even when no key matched.
			PublishControlsChanged();
		}

        /// <summary>
        /// Text that does not parse as an integer is read as 0, so a bad IMU value shows as 0.00
        /// (minus the offset for pitch and roll).
        /// </summary>
        static int GetRawImuData(string readback)
        {
            return int.TryParse(readback, out int raw) ? raw : 0;
        }

		/// <summary>
		/// Raw values are hundredths: "1234" becomes 12.34, and with a pitch offset of 2.00 the
		/// label shows 10.34. The call also stores 12.34 as the latest pitch for calibration.
		/// </summary>
		string FormatPitchImuData(string readback)
		{
			int raw = GetRawImuData(readback);
			
			return (_zeroCal.CalculatePitch(raw/100.0)).ToString("0.00");
		}
		string FormatRollImuData(string readback)
		{
			int raw = GetRawImuData(readback);
			
			return (_zeroCal.CalculateRoll(raw/100.0)).ToString("0.00");
		}

		string FormatImuData(string readback)
		{
			int raw = GetRawImuData(readback);
			
			return (raw/100.0).ToString("0.00");
		}


        /// <summary>
        /// Speed uses a scale of ten thousand: "123456" becomes 12.3456. Unlike the IMU fields,
        /// unparsable text gives an empty label instead of zero.
        /// </summary>
        static string FormatSpeedData(string data)
        {
            if (int.TryParse(data, out int raw))
                return (raw / 10000.0).ToString("0.0000");
            else
                return string.Empty;
        }

        private void AddMotionSignalData(Dictionary<string, string> readbacks)
        {
            // Data reaches the motion signal only while Ready or SlowingDown, so the rig does not
            // follow the car before driving has started.
            if (DisSystemState != DisSystemStates.Ready && DisSystemState != DisSystemStates.SlowingDown)
                return;

            int raw = GetRawImuData(readbacks["ImuPitch"]);
            _imuData[0] = _zeroCal.CalculatePitch(raw / 100.0);

            raw = GetRawImuData(readbacks["ImuRoll"]);
            _imuData[1] = _zeroCal.CalculateRoll(raw / 100.0);
            
            raw = GetRawImuData(readbacks["ImuHeave"]);
            _imuData[2] = raw / 100.0;

            raw = GetRawImuData(readbacks["ImuSurge"]);
            _imuData[3] = raw / 100.0;

            raw = GetRawImuData(readbacks["ImuSway"]);
            _imuData[4] = raw / 100.0;

            raw = GetRawImuData(readbacks["ImuSpeed"]);
            // Same scale as FormatSpeedData, but unparsable text becomes 0 here instead of an
            // empty string.
            _imuData[5] = raw / 10000.0;
		

            // The signal is looked up on every readback, since the motion system creates a new one
            // whenever it restarts. If it does not implement IMotionSignalImu, nothing is sent.
            _motionSignal = MotionControlSystem.Instance.MotionSignal as IMotionSignalImu;
			_motionSignal?.AddMotionData(_imuData);
		}

		/// <summary>
		/// Reads axisData[0] for steering and axisData[1] for throttle-brakes, so axisData needs at
		/// least two entries.
		/// </summary>
		protected override void ProcessDisData(int[] axisData, int[] calculatedData)
		{
			//slider steering
			((ControlNumerical)Controls[DisSliderSteering]).Value = axisData[0];

			//slider throttle-breaks
			((ControlNumerical)Controls[DisSliderThrottleBrakes]).Value = axisData[1];
	

			PublishControlsChanged();

		}



		#endregion Simple Interface implementation



		//constructor
		public DorvaTia() :
            base("DorvaTia")
        {
            // Six slots, one per IMU field written by AddMotionSignalData.
            _imuData = new double[6];
            _zeroCal = new ZeroCalibration();
            // The VolumeControl constructor sends key events at once, so constructing this class
            // already touches the host volume.
            _volumeControl = new VolumeControl();
        }

		#region Controller implementation

		public override List<ViewBasic> Initialize()
        {
            DisInstance.Start();
            // The old source is kept so that Dispose can restore it.
            _previousMotionSignalSource = SetMotionSignalSource("VwRc");
            var result = base.Initialize();
            // Called after base.Initialize because it indexes Controls entries, and with publish
            // false because nothing needs to be published yet.
            EvaluateDisState(DisInstance.State, false);

            return result;
        }

        public override void Dispose()
        {
            DisInstance.Stop();
            // Dispose restores the saved source the same way Initialize switched it, after
            // stopping the driving system.
            SetMotionSignalSource(_previousMotionSignalSource);
            base.Dispose();
        }

        /// <summary>
        /// While DorvaTia runs the rig follows the car's IMU, so the motion signal is VwRc. The
        /// signal is restarted on the new source the way a game selection does it.
        /// </summary>
        string SetMotionSignalSource(string source)
        {
            // The previous value is read before anything changes so it can be returned.
            var previous = BranelorInstance.MotionParameters.GetParameterString("MotionSignalSource", AccessLevel.Advanced);
            BranelorInstance.StopMotionAndClusterSignal();
            BranelorInstance.MotionParameters.SetParameterString("MotionSignalSource", source, AccessLevel.Advanced);
            // The signal is restarted only in the On or Off states; in any other state it stays
            // stopped after the source changes.
            if (BranelorInstance.State == SystemStates.On || BranelorInstance.State == SystemStates.Off)
                BranelorInstance.StartMotionAndClusterSignal();
            return previous;
        }
        #endregion

        #region CreateControls method
        protected override void CreateControls()
        {
            // The base controls come first, because Selection1Game is changed right below.
            base.CreateControls();

            //disable selection change
            Controls["Selection1Game"].IsEnabled = false;
            ((ControlSelection)Controls["Selection1Game"]).ItemSelected =
                "DorvaTia";

            Controls.Add(new ControlBasic(DisButtonMain)
            {
                IsVisible = true
            });

            Controls.Add(new ControlBasic(DisButtonZeroCal)
            {
                IsVisible = true,
                IsEnabled = true,
                Text = "Zero Calibration"
            });

            Controls.Add(new ControlBasic(DisLabelSteeringDevice)
            {
                IsVisible = true,
                Text = DisInstance.SteeringDeviceName
            });
            Controls.Add(new ControlBasic(DisLabelPedalsDevice)
            {
                IsVisible = true,
                Text = DisInstance.PedalsDeviceName
            });
            var drivingDevices = string.Empty;
            foreach (var device in DisInstance.DrivingDevices)
            {
                // Every device name is followed by a newline, the last one included, so an empty
                // device list gives an empty label.
                drivingDevices = $"{drivingDevices}{device}\n";
            }

            Controls.Add(new ControlBasic(DisLabelDrivingDevices)
            {
                IsVisible = true,
                Text = drivingDevices
            });

            Controls.Add(new ControlBasic(DisState)
            {
                IsVisible = true
            });

            // The readback controls are created with default settings; only their Text is set
            // later by ProcessDisReadbacks.
            Controls.Add(new ControlBasic(RbLtLapNumberCurrent));
            Controls.Add(new ControlBasic(RbLtCurrent));
            Controls.Add(new ControlBasic(RbLtTotal));
            Controls.Add(new ControlBasic(RbLtBest));
            Controls.Add(new ControlBasic(RbLtCurrentDone));
            Controls.Add(new ControlBasic(RbLtTotalDone));
            Controls.Add(new ControlBasic(RbImuPitch));
            Controls.Add(new ControlBasic(RbImuRoll));
            Controls.Add(new ControlBasic(RbImuHeave));
            Controls.Add(new ControlBasic(RbImuSurge));
            Controls.Add(new ControlBasic(RbImuSway));
            Controls.Add(new ControlBasic(RbImuSpeed));
           

            // Add steering slider controls
            Controls.Add(new ControlNumerical(DisSliderSteering)
            {
                IsVisible = true,
                IsEnabled = true,
                Increment = 1,
                Minimum = 0,
                Maximum = 65525,
                Value = 0
            });

            // Add throttle-brakes slider controls
            Controls.Add(new ControlNumerical(DisSliderThrottleBrakes)
            {
                IsVisible = true,
                IsEnabled = true,
                Increment = 1,
                Minimum = -65535,
                Maximum = 65535,
                Value = 0
            });

            // Add throttle-max slider controls
            BranelorInstance.MotionParameters.GetLimits("DisThrottleMax", out var min, out var max, AccessLevel.Service);
            // The max sliders start from the stored parameter value and its limits, so the UI
            // opens showing the device's current setting.
            var current = BranelorInstance.MotionParameters.GetParameterDouble("DisThrottleMax", AccessLevel.Service);
            Controls.Add(new ControlNumerical(DisSliderThrottleMax)
            {
                IsVisible = true,
                IsEnabled = true,
                Increment = 0.1,
                Minimum = min,
                Maximum = max,
                Value = current
            });

            // Add brakes-max slider controls
            BranelorInstance.MotionParameters.GetLimits("DisBrakesMax", out min, out max, AccessLevel.Service);
            current = BranelorInstance.MotionParameters.GetParameterDouble("DisBrakesMax", AccessLevel.Service);
            Controls.Add(new ControlNumerical(DisSliderBrakesMax)
            {
                IsVisible = true,
                IsEnabled = true,
                Increment = 0.1,
                Minimum = min,
                Maximum = max,
                Value = current
            });
        }


        protected override bool ProcessButtonClick(string controlKey)
        {
            // The click is treated as handled in every state, but the state changes only from On
            // or Ready; in any other state nothing happens.
            if (controlKey == DisButtonMain)
            {

                //depending on the the current state, one of the following functions is executed:
                switch (DisInstance.State)
                {
                    case DisSystemStates.On:     // => DisStartDriving()
                        // On goes to GotoReady rather than Ready; the Ready label and unmute
                        // follow once EvaluateDisState sees Ready.
                        DisInstance.State = DisSystemStates.GotoReady;
                        break;
                    case DisSystemStates.Ready:          // => DisSlowDownAndStop()
                        DisInstance.State = DisSystemStates.SlowingDown;
                        break;
                }
                return true;
            }
            else if (controlKey == DisButtonZeroCal)
            {
                // The click is handled here; the base handler does not know this key.
                _zeroCal.Calibrate();
                return true;

            }



            // Keys not handled above, including the base controls, go to the base class.
            return base.ProcessButtonClick(controlKey);
        }


        protected override bool ProcessNumericalUpdate(string controlKey, double value)
        {
            // Only the two max sliders are sent to the device; steering and throttle-brakes are
            // display sliders filled by ProcessDisData, so their updates fall through to the base
            // handler.
            bool result = true;
			
            switch (controlKey)
			{
				case DisSliderThrottleMax:
                    DisInstance.UpdateDeviceParameter("ThrottleMax", value);
                    break;

                case DisSliderBrakesMax:
                    DisInstance.UpdateDeviceParameter("BrakesMax", value);
                    break;

				default:
					result = false;
                    break;
            }
			
            if (result)
				return true;
			
            return base.ProcessNumericalUpdate(controlKey, value);
        }
        #endregion
    }



    /// <summary>
    /// Sends media key events to the host through user32's keybd_event. The calls run only on
    /// Windows, but the mute flag changes on every platform.
    /// </summary>
    class VolumeControl
    {
        [DllImport("user32.dll")]
        static extern void keybd_event(byte bVk, byte bScan, uint dwFlags,
                                       int dwExtraInfo);

        /// <summary>
        /// Tracks mute as this class last set it, so repeated Mute or UnMute calls send no key
        /// events.
        /// </summary>
        bool _isMute;

        internal static void ToggleMute() { if (OperatingSystem.IsWindows()) keybd_event(0xAD, 0, 0, 0); }
        internal static void VolumeDown() { if (OperatingSystem.IsWindows()) keybd_event(0xAE, 0, 0, 0); }
        internal static void VolumeUp() { if (OperatingSystem.IsWindows()) keybd_event(0xAF, 0, 0, 0); }

        internal VolumeControl()
        {
            _isMute = false;
            // The constructor sends the same down-then-up pair that UnMute uses, so the starting
            // value of false matches the state that pair leaves.
            VolumeDown();
            VolumeUp();
        }

        internal void Mute()
        {
            if(!_isMute)
            {
                // Mute uses the toggle key, so it relies on _isMute to avoid unmuting by toggling
                // twice.
                ToggleMute();
                _isMute = true;
            }
        }
        internal void UnMute()
        {
            if (_isMute)
            {
                // UnMute does not reuse the toggle key; it sends the volume-down and volume-up
                // pair instead.
                VolumeDown();
                VolumeUp();
                _isMute = false;
            }
        }
    }

    /// <summary>
    /// Holds pitch and roll offsets plus the most recent raw readings. For example, latest pitch
    /// 2.5 and Calibrate set the offset to 2.5, so a later reading of 3.0 gives 0.5.
    /// </summary>
    class ZeroCalibration
    {
        internal double _pitchCal;
        internal double _rollCal;
        internal double _latestPitch;
        internal double _latestRoll;

        internal ZeroCalibration()
        {
            _pitchCal = 0.0;
            _rollCal = 0.0;
            _latestPitch = 0.0;
            _latestRoll = 0.0;
        }

        /// <summary>
        /// Every call records the value as the latest reading, including calls made only to format
        /// a label.
        /// </summary>
        internal double CalculatePitch(double value )
        {
            _latestPitch = value;
            return value - _pitchCal;
		}

		internal double CalculateRoll(double value)
		{
			_latestRoll = value;
			return value - _rollCal;
		}


		/// <summary>
		/// Takes the readings from the most recent Calculate calls as the new zero; before any
		/// reading both offsets are 0.
		/// </summary>
		internal void Calibrate()
        {
            _pitchCal = _latestPitch;
            _rollCal = _latestRoll;
        }
    }

}
