using System.ComponentModel;
using API.ViewModelCommon;

namespace API.ViewModelServer
{
    /// <summary>
    /// Provides the modifiable version of the <see cref="ViewModelCommon.ViewBasic"/> class by exposing its members
    /// </summary>
    /// <seealso cref="ViewModelCommon.ViewBasic"/>
    public class ControlBasic
    {
        /// <summary>
        /// Holds the primary part of the complete visual element text
        /// </summary>
        private string _primaryText;

        /// <summary>
        /// Holds the secondary part of the complete visual element text
        /// </summary>
        private string _secondaryText;

        internal ViewBasic ViewControl { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ControlBasic"/> class. 
        /// Creates and sets properties for a control with basic properties
        /// </summary>
        /// <param name="key">Unique string key for this control, 
        /// which is used to link this control between the server and the client</param>
        public ControlBasic(string key)
        {
            ViewControl = new ViewBasic { Key = key, IsVisible = false, IsEnabled = false, Tooltip = string.Empty, Text = string.Empty };
            _primaryText = string.Empty;
            _secondaryText = string.Empty;
        }

        /// <summary>
        /// This constructor is meant to be used with support of the class derivatives only. It does not define <see cref="ViewControl"/> property.
        /// </summary>
        protected ControlBasic()
        {
            
        }

        /// <summary>
        /// Allows special derived classes to set the underlying control type to something more derived, when needed for serialization
        /// </summary>
        /// <param name="control">Underlying control to be set</param>
        protected void SetControl(ViewBasic control)
        {
            this.ViewControl = control;
        }

        /// <summary>
        /// A event to notifiy when the properties value is changed
        /// </summary>
        internal event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Notify server consumer that the property (config parameter) value changed.
        /// </summary>
        internal void OnPropertyChanged()
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(ViewControl.Key));
        }

        /// <summary>
        /// Gets a unique string key for this control, used to link this control with spesific UI widget
        /// </summary>
        internal string Key
        {
            get { return ViewControl.Key; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the control is visible or not
        /// </summary>
        public bool IsVisible
        {
            get { return ViewControl.IsVisible; }
            set
            {
                if (ViewControl.IsVisible != value)
                {
                    ViewControl.IsVisible = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the control is enabled or not
        /// </summary>
        public bool IsEnabled
        {
            get { return ViewControl.IsEnabled; }
            set
            {
                if (ViewControl.IsEnabled != value)
                {
                    ViewControl.IsEnabled = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Gets or sets a value for the tool tip, a descriptive text over the control, that helps users understand what that control is for
        /// </summary>
        public string ToolTip
        {
            get { return ViewControl.Tooltip; }
            set
            {
                if (ViewControl.Tooltip != value)
                {
                    ViewControl.Tooltip = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Gets or sets a primary value for the control text
        /// </summary>
        /// <remarks>
        /// The reason behind this change was needed 'cause needed to break up into two string variables for visual purposes.
        /// </remarks>
        public string Text
        {
            get { return _primaryText ?? ViewControl.Text; }
            set
            {
                if (_primaryText != value)
                {
                    _primaryText = value;
                    ViewControl.Text = value + _secondaryText;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Gets or sets a value in the control text complements the text set in the Text property.
        /// Property concatenates this to end of property Text.
        /// </summary>
        /// <remarks>
        /// The reason behind this change was needed 'cause needed to break up into two string variables for visual purposes.
        /// </remarks>
        public string SecondaryText
        {
            set
            {
                if (_secondaryText != value)
                {
                    _secondaryText = value;
                    ViewControl.Text = _primaryText + value;
                    OnPropertyChanged();
                }
            }
        }
    }
}
