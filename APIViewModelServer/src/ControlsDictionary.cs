using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using API.ViewModelCommon;

namespace API.ViewModelServer
{
    /// <summary>
    /// Implements rules for specific collection of <see cref="ControlBasic"/> objects that represent server controls view objects.
    /// Based on this set of rules <see cref="ControlBasic"/> objects can be added, removed or modified in programmatic manner.
    /// </summary>
    public class ControlsDictionary : IDictionary<string, ControlBasic>
    {
        /// <summary>
        /// This is a collection of server view objects
        /// </summary>
        private readonly Dictionary<string, ControlBasic> _controls;

        /// <summary>
        /// List of keys that are modified in the dictionary
        /// </summary>
        private readonly List<string> _modifiedKeys;

        /// <summary>
        /// Initializes a new instance of the <see cref="ControlsDictionary"/> class. 
        /// </summary>
        internal ControlsDictionary()
        {
            _controls = new Dictionary<string, ControlBasic>();
            _modifiedKeys = new List<string>();
        }

        ///<inheritdoc />
        ///  Controls dictionary where keys are unique strings representing a control
        ///  and values are objects of basic, numerical, selection or toggle controls
        public ICollection<string> Keys
        {
            get { return _controls.Keys.ToList(); }
        }

        ///<inheritdoc />
        ///  Controls dictionary where keys are unique strings representing a control
        ///  and values are objects of basic, numerical, selection or toggle controls
        public ICollection<ControlBasic> Values
        {
            get { return _controls.Values.ToList(); }
        }

        ///<inheritdoc />
        /// This number can never exceed Int32.MaxValue, which is 2,147,483,647.
        public int Count
        {
            get { return _controls.Count; }
        }

        ///<inheritdoc />
        /// The users can read controls from the collection, 
        /// and add new unique controls to it.
        /// Therefor any request to change the collection should particularly be handled.
        public bool IsReadOnly
        {
            get { return true; }
        }

        ///<inheritdoc />
        /// <exception cref="KeyNotFoundException"> The property is retrieved and key does not exist in the collection.</exception>
        public ControlBasic this[string key]
        {
            get
            {
                return _controls[key];
            }
            set
            {
                if (_controls.ContainsKey(key))
                {
                    Remove(key);
                }
                Add(key, value);
            }
        }

        /// <summary>
        /// Gets all the modified keys avaliable in the <see cref="ControlsDictionary"/> dictionary.
        /// If there is nothing new, this method will return empty list.
        /// </summary>
        /// <returns> This method will always return a new list. </returns>
        internal List<string> FlushModifiedKeys()
        {
            List<string> newList = _modifiedKeys.ToList();
            _modifiedKeys.Clear();
            return newList;
        }

        /// <summary>
        /// Collects all the <see cref="ViewBasic"/> elements from the <see cref="_controls"/> dictionary
        /// into a list and clears the list of modified keys.
        /// </summary>
        /// <returns>A new list with the elements</returns>
        internal List<ViewBasic> GetViewControls()
        {
            var newList = new List<ViewBasic>(_controls.Count);
            foreach (var item in _controls.Values)
            {
                newList.Add(item.ViewControl);
            }
            _modifiedKeys.Clear();
            return newList;
        }

        ///<inheritdoc />
        /// <exception cref="ArgumentNullException"> One of the following is true: The key value is null. </exception>
        public bool ContainsKey(string key)
        {
           return _controls.ContainsKey(key);
        }

        ///<inheritdoc />
        /// <exception cref="NotSupportedException">
        /// The dictionary is read-only, or dictionary has a fixed size.
        /// </exception>
        /// <exception cref="ArgumentNullException">
        /// One of the following is true: The key value is null.
        /// </exception>
        /// <exception cref="ArgumentException">
        /// The key already exists in the dictionary
        /// </exception>
        public void Add(string key, ControlBasic value)
        {
            _controls.Add(key, value);
            value.PropertyChanged += OnPropertyChanged;
        }

        /// <summary>
        /// Adds a specific <see cref="ControlBasic"/> object <paramref name="value"/> to dictionary. 
        /// </summary>
        /// <param name="value"> Object <see cref="ControlBasic"/> to be added.</param>
        /// <exception cref="NotSupportedException">
        /// The dictionary is read-only, or dictionary has a fixed size.
        /// </exception>
        /// <exception cref="ArgumentNullException">
        /// One of the following is true: The key value is null.
        /// </exception>
        /// <exception cref="ArgumentException">
        /// The key already exists in the dictionary
        /// </exception>
        public void Add(ControlBasic value)
        {
            _controls.Add(value.Key, value);
            value.PropertyChanged += OnPropertyChanged;
        }

        ///<inheritdoc />
        /// <exception cref="NotSupportedException">
        /// The dictionary is read-only.
        /// </exception>
        /// <exception cref="ArgumentNullException">
        /// The key value is null
        /// </exception>
        public bool Remove(string key)
        {
            ControlBasic control;
            if (!_controls.TryGetValue(key, out control))
            {
                return false;
            }
            control.PropertyChanged -= OnPropertyChanged;
            return _controls.Remove(key);
        }

        ///<inheritdoc />
        /// <exception cref="ArgumentNullException"> <paramref name="key"/> is null. </exception>
        public bool TryGetValue(string key, out ControlBasic value)
        {
            return _controls.TryGetValue(key, out value);
        }

        ///<inheritdoc />
        /// <exception cref="NotSupportedException">
        /// The dictionary is read-only, or dictionary has a fixed size.
        /// </exception>
        /// <exception cref="ArgumentNullException">
        /// The <paramref name="item" /> key value is null
        /// </exception>
        /// <exception cref="ArgumentException">
        /// The key already exists in the dictionary
        /// </exception>
        public void Add(KeyValuePair<string, ControlBasic> item)
        {
            _controls.Add(item.Key, item.Value);
            item.Value.PropertyChanged += OnPropertyChanged;
        }

        ///<inheritdoc />
        /// <exception cref="NotSupportedException">
        /// The dictionary is read-only, or dictionary has a fixed size.
        /// </exception>
        public void Clear()
        {
            foreach (var control in _controls.Values)
            {
                control.PropertyChanged -= OnPropertyChanged;
            }
            _controls.Clear();
        }

        ///<inheritdoc />
        /// <exception cref="ArgumentNullException"> <paramref name="item"/> is null. </exception>
        public bool Contains(KeyValuePair<string, ControlBasic> item)
        {
            return _controls.Contains(item);
        }

        ///<inheritdoc />
        ///  Controls dictionary where keys are unique strings representing a control
        ///  and values are objects of basic, numerical, selection or toggle controls
        ///<exception cref="ArgumentNullException"> <paramref name="array"/> is null. </exception>
        /// <exception cref="ArgumentException">
        /// The <paramref name="array"/> index is less then zero or the index(<paramref name="arrayIndex"/>) is higher than array length.
        /// </exception>
        public void CopyTo(KeyValuePair<string, ControlBasic>[] array, int arrayIndex)
        {
            ((ICollection)_controls).CopyTo(array, arrayIndex);
        }

        ///<inheritdoc />
        /// <exception cref="NotSupportedException"> The dictionary is read-only.</exception>
        /// <exception cref="ArgumentNullException"> <paramref name="item"/> is null. </exception>
        public bool Remove(KeyValuePair<string, ControlBasic> item)
        {
            _controls[item.Key].PropertyChanged -= OnPropertyChanged;
            return _controls.Remove(item.Key);
        }

        ///<inheritdoc />
        public IEnumerator<KeyValuePair<string, ControlBasic>> GetEnumerator()
        {
            return _controls.GetEnumerator();
        }

        ///<inheritdoc />
        /// IEnumerable
        IEnumerator IEnumerable.GetEnumerator()
        {
            return _controls.GetEnumerator();
        }

        /// <summary>
        /// Adds the string to the list of keys that are modified 
        /// </summary>
        /// <param name="key">Server control key</param>
        private void AddModifiedKey(string key)
        {
            if (_modifiedKeys.Contains(key))
            {
                return;
            }
            _modifiedKeys.Add(key);
        }

        /// <summary>
        /// Receives notification the control in the dictionary is modified and records its key as modified
        /// This mthod is hooked to ControlBasic.PropertyChanged event
        /// </summary>
        /// <param name="sender">The object that sends the event</param>
        /// <param name="e">The event arguments containing the name of the property that has changed</param>
        private void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            AddModifiedKey(e.PropertyName);
        }
    }
}
