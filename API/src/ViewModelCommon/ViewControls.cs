/*
 * Typed wrappers, each over one protobuf ViewControl. ViewBasic holds the shared fields, and the
 * subclasses read and write their own sub-message on the same Control. Public constructors create
 * a new control tagged with its kind and, in the subclasses, an empty sub-message. Internal
 * constructors wrap a control that has already been decoded, as ViewUpdates does for received
 * data. Properties go straight to the message, except ViewSelection.Items, a separate list that
 * ViewUpdates.Serialize copies back into the message.
 */
using System.Collections.Generic;

namespace API.ViewModelCommon
{
    public class ViewBasic
    {
        public string Key
        {
            get => Control.Key;
            set => Control.Key = value;
        }

        public bool IsVisible
        {
            get => Control.IsVisible;
            set => Control.IsVisible = value;
        }

        public bool IsEnabled
        {
            get => Control.IsEnabled;
            set => Control.IsEnabled = value;
        }

        /// <summary>
        /// Inverse view of the same IsEnabled field, so setting either property changes both.
        /// </summary>
        public bool IsDisabled
        {
            get => !Control.IsEnabled;
            set => Control.IsEnabled = !value;
        }
        
        public string Tooltip
        {
            get => Control.ToolTip;
            set => Control.ToolTip = value;
        }
        
        public string Text
        {
            get => Control.Text;
            set => Control.Text = value;
        }

        /// <summary>
        /// Internal so that ViewUpdates can add and read the underlying message; it is fixed at
        /// construction.
        /// </summary>
        internal ViewModelProtobuf.ViewControl Control { get; }
        
        public ViewBasic()
        {
            Control = new ViewModelProtobuf.ViewControl
            {
                Type = ViewModelProtobuf.ViewControl.Types.ViewType.Basic
            };
        }

        /// <summary>
        /// Lets a subclass set the kind, after which each subclass creates its own sub-message in
        /// its constructor body.
        /// </summary>
        protected ViewBasic(ViewModelProtobuf.ViewControl.Types.ViewType type)
        {
            Control = new ViewModelProtobuf.ViewControl
            {
                Type = type
            };
        }

        internal ViewBasic(ViewModelProtobuf.ViewControl control)
        {
            // Wraps the given message without copying it, so changes made through this object
            // alter the caller's message.
            Control = control;
        }
    }
    
    public class ViewNumerical : ViewBasic
    {
        public double Increment
        {
            get => Control.Numerical.Increment;
            set => Control.Numerical.Increment = value;
        }
        
        public double Value
        {
            get => Control.Numerical.Value;
            set => Control.Numerical.Value = value;
        }
        
        public double Minimum
        {
            get => Control.Numerical.Minimum;
            set
            {
                Control.Numerical.Minimum = value;
                // Raising the minimum above the current value pulls Value up: with Value 3,
                // setting Minimum to 5 makes Value 5. Maximum is not checked here, so Minimum may
                // end up above it.
                if (Value < value)
                    Value = value;
            }
        }
        
        public double Maximum
        {
            get => Control.Numerical.Maximum;
            set
            {
                Control.Numerical.Maximum = value;
                // Lowering the maximum below the current value clamps Value down: with Value 8,
                // setting Maximum to 6 makes Value 6.
                if (Value > value)
                    Value = value;
            }
        }

        public ViewNumerical() : base (ViewModelProtobuf.ViewControl.Types.ViewType.Numerical)
        {
            Control.Numerical = new ViewModelProtobuf.ViewControl.Types.ViewNumerical();
        }
        
        /// <summary>
        /// No sub-message is created, so the decoded control is used as received.
        /// </summary>
        internal ViewNumerical(ViewModelProtobuf.ViewControl control) : base(control)
        {
        }
    }
    
    public class ViewSelection : ViewBasic
    {
        /// <summary>
        /// Kept apart from the message, so edits reach Control only when ViewUpdates.Serialize
        /// copies them in.
        /// </summary>
        public List<string> Items { get; }
        public string ItemSelected
        {
            get => Control.Selection.ItemSelected;
            set => Control.Selection.ItemSelected = value;
        }

        public ViewSelection() : base(ViewModelProtobuf.ViewControl.Types.ViewType.Selection)
        {
            Control.Selection = new ViewModelProtobuf.ViewControl.Types.ViewSelection();
            Items = new List<string>();
        }
        
        internal ViewSelection(ViewModelProtobuf.ViewControl control) : base(control)
        {
            // Copies the decoded items into a new list sized to their count, so later edits stay
            // local until serialized.
            Items = new List<string>(control.Selection.Items.Count);
            foreach (var value in control.Selection.Items)
            {
                Items.Add(value);
            }
        }
    }
    
    public class ViewToggle : ViewBasic
    {
        public string OnLabel
        {
            get => Control.Toggle.OnLabel;
            set => Control.Toggle.OnLabel = value;
        }
        
        public string OffLabel
        {
            get => Control.Toggle.OffLabel;
            set => Control.Toggle.OffLabel = value;
        }
        
        public bool IsOn
        {
            get => Control.Toggle.IsOn;
            set => Control.Toggle.IsOn = value;
        }

        public ViewToggle() : base(ViewModelProtobuf.ViewControl.Types.ViewType.Toggle)
        {
            Control.Toggle = new ViewModelProtobuf.ViewControl.Types.ViewToggle();
        }
        
        internal ViewToggle(ViewModelProtobuf.ViewControl control) : base(control)
        {
        }
    }
}
