/*
 * Coordinates a single shared view model with several view-model servers and the UI processes that
 * connect to them. Start loads the motion profile and starts the motion system, launches the
 * desktop UI and optionally the web UI, reads the configuration flags, and then starts every
 * server, including an optional network server. User actions from any server go through
 * OnUserAction: a ViewModelRequest builds or switches the view model and registers its controls
 * with the requesting server, and any other action is forwarded to the view model. The view
 * model's ControlsChanged sends the changed keys to every server that is not disconnected. The
 * _isStopping flag, set when the motion system stops, keeps a UI disconnect from relaunching that
 * UI.
 */
using System;
using API.ViewModelCommon;
using System.Collections.Generic;
using System.Diagnostics;
using API.RenmeZa;
using BranelorLogger;


namespace API.ViewModelServer
{
    public class ViewModelManager
    {
        private const string ViewModelPipeNameOne = "_DortanexViewModelPipe";
        private const string ViewModelPipeNameTwo = "_IntegraleViewModelPipe";
        /// <summary>
        /// Positions in _servers: the web server is at 0 and the desktop server at 1. An optional
        /// network server is appended after them.
        /// </summary>
        private const int WebViewModelIndex = 0;
        private const int DesktopViewModelIndex = 1;
        private readonly List<ViewModelServer> _servers;
        private readonly ViewModelProvider _viewModelProvider;
        /// <summary>
        /// One view model serves all servers at once; it is replaced only when a request names a
        /// different one.
        /// </summary>
        private ViewModelBase _viewModel;
        /// <summary>
        /// Serialises OnUserAction, so actions arriving from different servers are handled one at a
        /// time.
        /// </summary>
        private readonly object _userActionLocker;
        /// <summary>
        /// Kept only so OnControlsChanged can report the last action when a send fails.
        /// </summary>
        private UserActions _lastUserAction;
        private string _lastUserActionKey;
        private List<ViewBasic> _controls;
        private bool _isNetworkServerAdded;
        private readonly ProcessLauncher _webUi;
        private readonly ProcessLauncher _desktopUi;
        /// <summary>
        /// Set by OnStopping and read by the disconnect handlers to decide whether to relaunch a
        /// UI.
        /// </summary>
        private volatile bool _isStopping;
        /// <summary>
        /// When true, OnStopping does not raise Stopping.
        /// </summary>
        private bool _isServiceMode;
        private bool _isWebUiEnabled;
        /// <summary>
        /// Raised by OnStopping unless service mode is on.
        /// </summary>
        public Action Stopping;

        /// <summary>
        /// Creates the two fixed servers and the UI launchers, but starts nothing.
        /// </summary>
        public ViewModelManager()
        {
            _servers = new List<ViewModelServer>{
                new ViewModelServer(ViewModelPipeNameOne),
                new ViewModelServer(ViewModelPipeNameTwo),
            };
            _isNetworkServerAdded = false;
            _viewModelProvider = new ViewModelProvider();;
            _userActionLocker = new object();
            
            _webUi = new ProcessLauncher("DortanexWebUI", "D:\\Sandbox\\DortanexBRANELOR\\NewSource\\WapRenmeZa\\DortanexWebUI");
            _desktopUi = new ProcessLauncher("DortanexUI", "D:\\Sandbox\\DortanexBRANELOR\\NewSource\\UserInterface\\DortanexUI\\bin\\x64\\Debug\\net7.0-windows10.0.19041.0");
        }

        /// <summary>
        /// A profile that fails to load is only logged: the UIs still launch and the servers still
        /// start, so a client that connects gets the Error view model. An exception inside the try
        /// skips the remaining steps in it, but the network-server setup and the server starts
        /// below still run.
        /// </summary>
        public void Start(string motionProfile)
        {
            try
            {
                var isMotionProfileLoaded = API.RenmeZa.MotionControlSystem.Instance.LoadMotionProfile(motionProfile);
                var loadingStatus = isMotionProfileLoaded ? "succeded" : "failed";
                var loadingMessage = $"Loading of motion profile '{motionProfile}' {loadingStatus}.";
                if (isMotionProfileLoaded)
                {
                    BranelorLog.Log.Debug(loadingMessage);
                    API.RenmeZa.MotionControlSystem.Instance.Start();
                    // The Stopping handler is attached only when the profile loaded and the system
                    // was started.
                    API.RenmeZa.MotionControlSystem.Instance.Stopping += OnStopping;
                }
                else
                {
                    BranelorLog.Log.Error(loadingMessage);
                }

                _servers[WebViewModelIndex].ClientConnected += OnClientConnectedWeb;
                _servers[WebViewModelIndex].ClientDisconnected += OnClientDisconnectedWeb;
                _servers[DesktopViewModelIndex].ClientConnected += OnClientConnectedDesktop;
                _servers[DesktopViewModelIndex].ClientDisconnected += OnClientDisconnectedDesktop;

                // The AutomationIsAutoMinimize flag chooses a minimized or normal window for the
                // desktop UI.
                var desktopProcessState = API.RenmeZa.MotionControlSystem.Instance.MotionParameters.GetParameterBoolean("AutomationIsAutoMinimize", AccessLevel.Configuration)
                    ? ProcessWindowStyle.Minimized
                    : ProcessWindowStyle.Normal;
                _desktopUi.Start(desktopProcessState);
                    
                _isWebUiEnabled = API.RenmeZa.MotionControlSystem.Instance.MotionParameters.GetParameterBoolean("WebUiEnabled", AccessLevel.Configuration);
                if(_isWebUiEnabled)
                    _webUi.Start(ProcessWindowStyle.Hidden);

                _isServiceMode =
                    API.RenmeZa.MotionControlSystem.Instance.MotionParameters.GetParameterBoolean("AutomationIsService", AccessLevel.Configuration); 
            }
            catch (Exception e)
            {
                BranelorLog.Log.Error($"Loading of motion profile '{motionProfile}' failed. Exception: " + e.Message);
            }

            // The guard adds the network server at most once, even if Start runs again. The port
            // is read as a double and cast to int, which truncates: 5000.0 becomes 5000.
            if (!_isNetworkServerAdded && API.RenmeZa.MotionControlSystem.Instance.MotionParameters.GetParameterBoolean("RemoteUiIsEnabled", AccessLevel.Configuration))
            {
                _isNetworkServerAdded = true;
                var srtaClientIp =
                    API.RenmeZa.MotionControlSystem.Instance.MotionParameters.GetParameterString("SrtaClientIp", AccessLevel.Configuration);
                var udpPort =
                    (int)API.RenmeZa.MotionControlSystem.Instance.MotionParameters.GetParameterDouble("RemoteUiUdpPort", AccessLevel.Configuration);
                _servers.Add(new ViewModelServer(srtaClientIp, udpPort));
            }
            // Every server, including the optional network one, gets the action handler before it
            // starts.
            foreach (var server in _servers)
            {
                server.UserAction += OnUserAction;
                server.Start();
            }
        }

        /// <summary>
        /// The flag is set first so that the UI disconnects caused by shutdown do not relaunch
        /// anything. Only the web UI is stopped here.
        /// </summary>
        private void OnStopping()
        {
            _isStopping = true;
            if(_isWebUiEnabled)
                _webUi.Stop();
            if (!_isServiceMode)
            {
                Stopping?.Invoke();
            }
        }

        /// <summary>
        /// Detaches the connect handlers by the fixed indices, stops and detaches every server, and
        /// disposes the view model before stopping the motion system.
        /// </summary>
        public void Stop()
        {
            _servers[0].ClientConnected -= OnClientConnectedWeb;
            _servers[0].ClientDisconnected -= OnClientDisconnectedWeb;
            _servers[1].ClientConnected -= OnClientConnectedDesktop;
            _servers[1].ClientDisconnected -= OnClientDisconnectedDesktop;
            foreach (var server in _servers)
            {
                server.Stop();
                server.UserAction -= OnUserAction;
            }

            CleanUpViewModel();
            API.RenmeZa.MotionControlSystem.Instance.Stop();
            API.RenmeZa.MotionControlSystem.Instance.Stopping -= OnStopping;
        }

        private void SetupViewModel()
        {
            _viewModel.ControlsChanged += OnControlsChanged;
        }

        /// <summary>
        /// Disposing also detaches the view model from the system events; the field is cleared even
        /// when it was already null.
        /// </summary>
        private void CleanUpViewModel()
        {
            if (_viewModel != null)
            {
                _viewModel.ControlsChanged -= OnControlsChanged;
                _viewModel.Dispose();
            }
            _viewModel = null;
        }

        /// <summary>
        /// A new view model is built only when there is none or the requested name differs;
        /// otherwise the cached _controls are reused. If the profile is not loaded, the Error view
        /// model is forced with a profile message. If the provider returns null, the Error view
        /// model is used with a loading message that replaces the earlier one. The message is
        /// requested before Initialize, so it is already part of the returned controls. When no
        /// message applies, the null request is ignored.
        /// </summary>
        private void HandleViewModelRequest(string viewModelId, string serverId)
        {
            if (_viewModel == null || _viewModel.Name != viewModelId)
            {
                ModalMessageRequest invalidMotionProfileMessage = null;
                // clean the view model during a change for both web connections.
                CleanUpViewModel();
                if (!API.RenmeZa.MotionControlSystem.Instance.IsMotionProfileLoaded)
                {
                    viewModelId = "Error";
                    invalidMotionProfileMessage = new ModalMessageRequest
                    {
                        Title = "Motion Profile Error",
                        Message = "There was an error loading the motion profile.",
                        Style = ModalMessageStyle.Affirmative,
                        Affirmative = "OK"
                    };
                }
                _viewModel = _viewModelProvider.GetViewModel(viewModelId);
                if (_viewModel == null)
                {
                    BranelorLog.Log.Error($"Client connected successfully but could not initialize the view model. Server Id: {serverId}");
                    invalidMotionProfileMessage = new ModalMessageRequest
                    {
                        Title = "User Interface Loading Error",
                        Message = "There was an error loading the requested user interface.",
                        Style = ModalMessageStyle.Affirmative,
                        Affirmative = "OK"
                    };
                    _viewModel = _viewModelProvider.GetViewModel("Error");
                    if (_viewModel == null)
                    {
                        BranelorLog.Log.Error($"Failed to load error view model. Server Id: {serverId}");
                        return;
                    }
                }
                SetupViewModel();
                _viewModel.RequestModalMessage(invalidMotionProfileMessage);
                
                _controls = _viewModel.Initialize();
                if (_controls is null || _controls.Count == 0)
                {
                    BranelorLog.Log.Error($"Client connected successfully but the view model object initialization failed. Server Id: {serverId}");
                    return;
                }
            }

            // Only the server whose id matches the requester receives the controls; other servers
            // keep what they already had.
            foreach (var server in _servers)
            {
                if (server.ServerId != serverId)
                    continue;
                
                if (server.AddControls(viewModelId, _controls))
                    break;
                
                BranelorLog.Log.Error($"Client connected successfully but the view model server initialization failed. Server Id: {serverId}");
                return;
            }
        }

        /// <summary>
        /// A ViewModelRequest first sets up the view model and is then passed to it as an action,
        /// which ValidateAction accepts. Other actions are dropped while no view model exists. The
        /// last action is recorded only for non-request actions.
        /// </summary>
        private void OnUserAction(object sender, UserActionEventArgs e)
        {
            lock (_userActionLocker)
            {
                if (e.Action.Action == UserActions.ViewModelRequest)
                {
                    HandleViewModelRequest(e.Action.Key, e.ServerId);
                    _viewModel.ExecuteUserAction(e.Action);
                }
                else if (_viewModel != null)
                {
                    _viewModel.ExecuteUserAction(e.Action);
                    _lastUserAction = e.Action.Action;
                    _lastUserActionKey = e.Action.Key;
                }
                BranelorLog.Log.Debug($"User action: {e.Action.Action}");
            }
        }

        /// <summary>
        /// An empty key list is ignored. Each server that is not disconnected is sent the same
        /// keys, and a failed send is logged together with the last user action.
        /// </summary>
        private void OnControlsChanged(object sender, ControlsChangedEventArg e)
        {
            if (e.ControlKeys.Count == 0)
                return;
            
            BranelorLog.HighFreqLog.Debug($"ControlKeys.Count: {e.ControlKeys.Count}");
            foreach (var server in _servers)
            {
                if (server.Status == Status.Disconnected)
                    continue;
                if(!server.SendViewUpdates(e.ControlKeys))
                    BranelorLog.Log.Error($"Sending to client failed. Last user action was '{_lastUserAction}' with ID '{_lastUserActionKey}'."); 
            }
        }

        private void OnClientConnectedWeb() => BranelorLog.Log.Debug("Web UI connected");

        /// <summary>
        /// Unless the system is stopping, waits 500 ms and relaunches the web UI hidden.
        /// </summary>
        private void OnClientDisconnectedWeb()
        {
            if (_isStopping)
            {
                BranelorLog.Log.Debug("Web UI disconnected because it was closed by RenmeZa.");
                return;
            }
            
            BranelorLog.Log.Debug("Web UI disconnected. Relaunching.");
            System.Threading.Thread.Sleep(500);
            _webUi.Start(ProcessWindowStyle.Hidden, true);
        }

        private void OnClientConnectedDesktop() => BranelorLog.Log.Debug("Desktop UI connected");

        /// <summary>
        /// Unless the system is stopping, relaunches the desktop UI minimized, whatever window
        /// style it started with.
        /// </summary>
        private void OnClientDisconnectedDesktop()
        {
            if (_isStopping)
            {
                BranelorLog.Log.Debug("Desktop UI disconnected because it was closed intentionally.");
                return;
            }
            
            BranelorLog.Log.Debug("Desktop UI disconnected. Relaunching.");
            _desktopUi.Start(ProcessWindowStyle.Minimized, true);
        }
    }
}
