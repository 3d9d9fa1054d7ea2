/*
 * Holds a batch of view controls both as typed lists and as one protobuf ViewUpdates message. The
 * byte constructor parses the message and sorts each control into the list for its kind, and the
 * default constructor starts empty. Serialize writes only the message, so new controls reach the
 * output through the protected AddControl; the public lists feed into the output only through the
 * selection items it syncs.
 */
using System.IO;
using System.Collections.Generic;
using Google.Protobuf;

namespace API.ViewModelCommon
{
    public class ViewUpdates
    {
        private readonly ViewModelProtobuf.ViewUpdates _viewUpdates;
        public List<ViewBasic> Basic { get; set; }
        public List<ViewNumerical> Numerical { get; set; }
        public List<ViewSelection> Selection { get; set; }
        public List<ViewToggle> Toggle { get; set; }

        public ViewUpdates()
        {
            Basic = new List<ViewBasic>();
            Numerical = new List<ViewNumerical>();
            Selection = new List<ViewSelection>();
            Toggle = new List<ViewToggle>();
            
            _viewUpdates = new ViewModelProtobuf.ViewUpdates();
        }

        public ViewUpdates(byte[] data)
        {
            _viewUpdates = ViewModelProtobuf.ViewUpdates.Parser.ParseFrom(data);

            Basic = new List<ViewBasic>();
            Numerical = new List<ViewNumerical>();
            Selection = new List<ViewSelection>();
            Toggle = new List<ViewToggle>();
            
            // A control of an unknown kind matches no case and is left out of the lists, though it
            // stays in the message and Serialize writes it back.
            foreach (var control in _viewUpdates.Controls)
            {
                switch (control.Type)
                {
                    case ViewModelProtobuf.ViewControl.Types.ViewType.Basic:
                        Basic.Add(new ViewBasic(control));
                        break;
                    case ViewModelProtobuf.ViewControl.Types.ViewType.Numerical:
                        Numerical.Add(new ViewNumerical(control));
                        break;
                    case ViewModelProtobuf.ViewControl.Types.ViewType.Selection:
                        Selection.Add(new ViewSelection(control));
                        break;
                    case ViewModelProtobuf.ViewControl.Types.ViewType.Toggle:
                        Toggle.Add(new ViewToggle(control));
                        break;
                }
            }
        }

        protected void AddControl(ViewBasic control)
        {
            // Adds the wrapper's own message by reference, so property changes made on the wrapper
            // later still appear in the Serialize output.
            _viewUpdates.Controls.Add(control.Control);
        }

        protected void ClearControls()
        {
            _viewUpdates.Controls.Clear();
        }
        
        public byte[] Serialize()
        {
            using var stream = new MemoryStream();

            // Copies each selection's Items into its message first, replacing the old entries,
            // because Items is kept outside the message. Only views in the Selection list are
            // synced this way.
            foreach (var view in Selection)
            {
                view.Control.Selection.Items.Clear();
                foreach (var item in view.Items)
                {
                    view.Control.Selection.Items.Add(item);
                }
            }
            
            _viewUpdates.WriteTo(stream);
            return stream.ToArray();
        }
    }
}
