using System.Collections.Generic;
using API.ViewModelCommon;

namespace API.ViewModelServer
{
    /// <summary>
    /// Provides the modifiable version of the <see cref="ViewModelCommon.ViewSelection"/> class by exposing its members
    /// </summary>
    /// <seealso cref="ViewModelCommon.ViewSelection"/>
    public class ControlSelection : ControlBasic
    {
        /// <summary>
        /// Provides selection from provided options, might not be in the list
        /// </summary>
        private readonly ViewSelection _control;

        /// <summary>
        /// Initializes a new instance of the <see cref="ControlSelection"/> class. 
        /// Creates and sets properties for control that has a selection of posible values
        /// </summary>
        /// <param name="key">Unique string key for this config parameter, 
        /// which is used to link this config parameter between the server and the client</param>
        public ControlSelection(string key)
        {
            _control = new ViewSelection
            {
                Key = key,
                IsVisible = false,
                IsEnabled = false,
                Tooltip = string.Empty,
                Text = string.Empty,
                ItemSelected = string.Empty
            };
            SetControl(_control);
        }

        /// <summary>
        /// Gets a list of items for selection
        /// </summary>
        public List<string> Items
        {
            get { return _control.Items; }
        }

        /// <summary>
        /// Gets or sets a value for a selected items in the item list
        /// </summary>
        public string ItemSelected
        {
            get { return _control.ItemSelected; }
            set
            {
                if (_control.ItemSelected != value)
                {
                    _control.ItemSelected = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Gets a value of items count in the item list
        /// </summary>
        public double ItemsCount
        {
            get { return _control.Items.Count; }
        }

        /// <summary>
        ///  Clears the entire data of item list, the Clear() method itself will reduce the Count property to zero.
        /// </summary>
        public void ClearItems()
        {
            _control.Items.Clear();
            OnPropertyChanged();
        }

        /// <summary>
        /// Adds an item to the item list
        /// </summary>
        /// <param name="item">Item string to be added to the list</param>
        public void AddItem(string item)
        {
            _control.Items.Add(item);
            OnPropertyChanged();
        }

        /// <summary>
        /// Replaces the content of the item list with the items from the given list
        /// </summary>
        /// <param name="newItems">New item list to be added to the item list</param>
        public void AddItems(List<string> newItems)
        {
            _control.Items.Clear();
            foreach (var item in newItems)
            {
                _control.Items.Add(item);
            }
            OnPropertyChanged();
        }
    }
}
