using API.ViewModelCommon;

namespace API.ViewModelServer
{
    /// <summary>
    /// Provides the modifiable version of the <see cref="API.ViewModelCommon.ViewToggle"/> class by exposing its members
    /// </summary>
    /// <seealso cref="API.ViewModelCommon.ViewToggle"/>
    public class ControlToggle : ControlBasic
    {
        /// <summary>
        /// Correponding view model for the ControlToggle instance
        /// </summary>
        private readonly ViewToggle _control;

        /// <summary>
        /// Initializes a new instance of the <see cref="ControlToggle"/> class. 
        /// Creates and sets properties for control that has a option to be on or off
        /// </summary>
        /// <param name="key">Unique string key for this config parameter, 
        /// which is used to link this config parameter between the server and the client</param>
        public ControlToggle(string key)
        {
            _control = new ViewToggle
            {
                Key = key,
                IsVisible = false,
                IsEnabled = false,
                Tooltip = string.Empty,
                Text = string.Empty,
                OnLabel = "On",
                OffLabel = "Off",
                IsOn = false
            };
            SetControl(_control);
        }

        /// <summary>
        /// Gets or sets a condition on how the ON label will be displayed.
        /// </summary>
        public string OnLabel
        {
            get { return _control.OnLabel; }
            set
            {
                if (_control.OnLabel != value)
                {
                    _control.OnLabel = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Gets or sets a condition on how the OFF label will be displayed.
        /// </summary>
        public string OffLabel
        {
            get { return _control.OffLabel; }
            set
            {
                if (_control.OffLabel != value)
                {
                    _control.OffLabel = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Gets or sets a state on control whether if it's turned on or off.
        /// </summary>
        public bool IsOn
        {
            get { return _control.IsOn; }
            set
            {
                if (_control.IsOn != value)
                {
                    _control.IsOn = value;
                    OnPropertyChanged();
                }
            }
        }
    }
}
