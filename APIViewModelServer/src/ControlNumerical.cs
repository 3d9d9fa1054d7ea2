using System;
using API.ViewModelCommon;

namespace API.ViewModelServer
{
    /// <summary>
    /// Provides the modifiable version of the <see cref="ViewModelCommon.ViewNumerical"/> class by exposing its members
    /// </summary>
    /// <seealso cref="ViewModelCommon.ViewNumerical"/>
    public class ControlNumerical : ControlBasic
    {
        /// <summary>
        /// This class provides numerical values
        /// </summary>
        private readonly ViewNumerical _control;

        /// <summary>
        /// Initializes a new instance of the <see cref="ControlNumerical"/> class. 
        /// Creates and sets properties for control that has numerical values
        /// </summary>
        /// <param name="key">Unique string key for this config parameter, 
        /// which is used to link this config parameter between the server and the client</param>
        public ControlNumerical(string key)
        {
            _control = new ViewNumerical
            {
                Key = key,
                IsVisible = false,
                IsEnabled = false,
                Tooltip = string.Empty,
                Text = string.Empty,
                Increment = 1,
                Value = 0,
                Minimum = 0,
                Maximum = 10
            };
            SetControl(_control);
        }

        /// <summary>
        /// Gets or sets a value for increment
        /// </summary>
        public double Increment
        {
            get { return _control.Increment; }
            set
            {
                if (Math.Abs(_control.Increment - value) > double.Epsilon)
                {
                    _control.Increment = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Gets or sets value for control value
        /// </summary>
        public double Value
        {
            get { return _control.Value; }
            set
            {
                if (Math.Abs(_control.Value - value) > double.Epsilon)
                {
                    _control.Value = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating the minimum value of the control value
        /// </summary>
        public double Minimum
        {
            get { return _control.Minimum; }
            set
            {
                if (Math.Abs(_control.Minimum - value) > double.Epsilon)
                {
                    _control.Minimum = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating the maximum value of the control value
        /// </summary>
        public double Maximum
        {
            get { return _control.Maximum; }
            set
            {
                if (Math.Abs(_control.Maximum - value) > double.Epsilon)
                {
                    _control.Maximum = value;
                    OnPropertyChanged();
                }
            }
        }
    }
}
