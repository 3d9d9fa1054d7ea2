/*
 * Holds the per-device joystick states that the reader thread sends to its Data event subscribers.
 */
using System;
using System.Collections.Generic;
using Vortice.DirectInput;

namespace Controls.Common
{
    public class ControlsDataEventArgs : EventArgs
    {
        public Dictionary<string, JoystickState> Data { get; private set; }

        public void AddData(Dictionary<string, JoystickState> data)
        {
            Data = data;
        }
    }
}
