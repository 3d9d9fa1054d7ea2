/*
 * Holds one view model's controls and sends them to a single client over a named-pipe or UDP
 * transport. ViewUpdatesServer indexes the controls by key and sorts them into typed lists before
 * they are serialized. AddControls replaces the whole set and sends it, and SendViewUpdates then
 * sends only the listed keys, but only after the client has received a full set. Start clears old
 * state and subscribes the handlers. Incoming data is parsed as a user action: a request carrying
 * the current view model id re-sends the full set, and any other action is raised through
 * UserAction.
 */
using System;
using API.ViewModelCommon;
using System.Collections.Generic;


namespace API.ViewModelServer
{
    internal class ViewModelServer
    {
        internal Action ClientConnected;
        internal Action ClientDisconnected;
        public event EventHandler<UserActionEventArgs> UserAction;
        private readonly ViewUpdatesServer _currentViewUpdates;
        private readonly ITransportServer _transportServer;
        private readonly ViewUpdatesServer _viewUpdatesForClient;
        private readonly HashSet<string> _currentViewUpdatesKeys;
        private string _viewModelId;
        public string ServerId { get; private set; }
        /// <summary>
        /// One args object is reused for every raised action, and OnData overwrites its Action each
        /// time, so a handler that keeps it sees later actions.
        /// </summary>
        private readonly UserActionEventArgs _userActionEvent;
        /// <summary>
        /// Volatile because the transport callbacks write it and SendViewUpdates reads it outside
        /// any lock.
        /// </summary>
        private volatile bool _clientControlsInitialized;
        private readonly object _statusLocker = new object();
        private Status _status;
        // Guards the view updates, which the transport thread and the view model's thread both use.
        private readonly object _viewUpdatesLocker = new object();

        internal Status Status
        {
            get { lock (_statusLocker)
                    return _status;
            }
            private set {
                lock (_statusLocker) 
                    _status = value; 
            }
        }
        
        internal ViewModelServer()
        {
            _currentViewUpdates = new ViewUpdatesServer();
            _viewUpdatesForClient = new ViewUpdatesServer();
            _currentViewUpdatesKeys = new HashSet<string>();
            _clientControlsInitialized = false;
        }

        /// <summary>
        /// The pipe name serves as both ServerId and the id carried by user action events.
        /// </summary>
        internal ViewModelServer(string viewModelPipeName) : this()
        {
            ServerId = viewModelPipeName;
            _transportServer = new NamedPipeServer(viewModelPipeName);
            _userActionEvent = new UserActionEventArgs(viewModelPipeName);
        }

        internal ViewModelServer(string serverIp, int udpPort) : this()
        {
            ServerId = serverIp;
            _transportServer = new UdpServer(serverIp, udpPort);
            _userActionEvent = new UserActionEventArgs(serverIp);
        }

        internal void Start()
        {
            // clear pre-existing viewmodel
            _viewModelId = string.Empty;
            _currentViewUpdates.Clear();
            _viewUpdatesForClient.Clear();
            _currentViewUpdatesKeys.Clear();
            _transportServer.Data += OnData;
            _transportServer.ConnectStatus += OnConnectStatus;
            _transportServer.Start();
        }

        internal void Stop()
        {
            _transportServer.Stop();
            _transportServer.Data -= OnData;
            _transportServer.ConnectStatus -= OnConnectStatus;
        }

        /// <summary>
        /// On a duplicate key it returns false at once. With keys a, b, a the set then holds a and
        /// b, the id has already been replaced, nothing is sent and the initialized flag is
        /// unchanged.
        /// </summary>
        internal bool AddControls(string viewModelId, List<ViewBasic> Controls)
        {
            lock (_viewUpdatesLocker)
            {
                _viewModelId = viewModelId;
                _currentViewUpdatesKeys.Clear();
                _currentViewUpdates.Clear();
                foreach (var viewControl in Controls)
                {
                    if (_currentViewUpdatesKeys.Contains(viewControl.Key))
                        return false;
                    _currentViewUpdatesKeys.Add(viewControl.Key);
                    _currentViewUpdates.Add(viewControl);
                }
                _transportServer.Send(_currentViewUpdates.Serialize());
                _clientControlsInitialized = true;
                return true;
            }
        }
        
        internal bool SendViewUpdates(List<string> controlKeys)
        {
            // Until the client holds a full set, partial updates are skipped but still reported as
            // success.
            if (!_clientControlsInitialized)
                return true;
            lock (_viewUpdatesLocker)
            {
                // One buffer is reused, so it is emptied on every call.
                _viewUpdatesForClient.Clear();
                foreach (var key in controlKeys)
                {
                    // Null keys are skipped, because looking up a null key in the dictionary would
                    // throw.
                    if (key is null)
                        continue;
                    var viewControl = _currentViewUpdates.Get(key);
                    // An unknown key aborts the call with false before anything is sent. With keys
                    // x, null and z, where z is unknown, x is gathered but nothing goes out.
                    if (viewControl is null)
                        return false;
                    _viewUpdatesForClient.Add(viewControl);               
                }
                _transportServer.Send(_viewUpdatesForClient.Serialize());
                return true;
            }
        }

        private void OnData(object sender, ByteArrayEventArgs e)
        {
            var action = new UserAction(e.Data);
            // A ViewModelRequest whose key does not match the current id is passed on as an
            // ordinary user action.
            if(action.Action == UserActions.ViewModelRequest && action.Key == _viewModelId)
            {
                lock (_viewUpdatesLocker)
                    _transportServer.Send(_currentViewUpdates.Serialize());
                _clientControlsInitialized = true;
            }
            else
            {
                _userActionEvent.Action = action;
                UserAction?.Invoke(this, _userActionEvent);
            }
        }

        private void OnConnectStatus(object sender, ConnectEventArgs e)
        {
            if (e.IsConnected)
            {
                Status = Status.Connected;
                ClientConnected?.Invoke();
            }
            else
            {
                Status = Status.Disconnected;
                ClientDisconnected?.Invoke();
                // After a disconnect, partial updates stop until AddControls runs or the client
                // requests the view model again.
                _clientControlsInitialized = false;
            }
        }
    }

    internal class ViewUpdatesServer : ViewUpdates
    {
        private readonly Dictionary<string, ViewBasic> _keyToViewControl;

        internal ViewUpdatesServer()
        {
            // The initial capacity of 100 is only a sizing hint and not a limit.
            _keyToViewControl = new Dictionary<string, ViewBasic>(100);
        }

        public void Add(ViewBasic control)
        {
            AddControl(control);
            // Dictionary.Add throws on a duplicate key, so callers check for duplicates first, as
            // AddControls does.
            _keyToViewControl.Add(control.Key, control);
            if (control is ViewNumerical num)
                Numerical.Add(num);
            else if (control is ViewSelection sel)
                Selection.Add(sel);
            else if (control is ViewToggle tgl)
                Toggle.Add(tgl);
            else if (control != null)
                Basic.Add(control);
        }

        internal ViewBasic Get(string key)
        {
            // Returns null for a missing key, which SendViewUpdates treats as failure.
            return _keyToViewControl.ContainsKey(key) ? _keyToViewControl[key] : null;
        }

        internal void Clear()
        {
            // The base list, the typed lists and the key index are cleared together so they stay
            // consistent.
            ClearControls();
            Basic.Clear();
            Numerical.Clear();
            Selection.Clear();
            Toggle.Clear();
            _keyToViewControl.Clear();
        }
    }
}
