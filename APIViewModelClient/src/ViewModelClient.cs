/*
 * Turns a byte transport, the named pipe or UDP one depending on the constructor, into a
 * view-model session. Start subscribes to the transport, and each connect sends a Connection
 * action carrying the view model id. Each received message is decoded into ViewUpdates and raised
 * again. Status mirrors the transport's connection state and gates SendToServer.
 */
using API.ViewModelCommon;

namespace API.ViewModelClient;

public class ViewModelClient
{
    public const string ModalMessageBoxKey = "ModalMessageBox";
    public const string EmulationModeKey = "Toggle0EmulationMode";

    public event EventHandler<ViewUpdatesEventArgs> ViewUpdates;

    private readonly ITransportClient _transportClient;
    /// <summary>
    /// Reused for every ViewUpdates event, so handlers should copy what they need.
    /// </summary>
    private readonly ViewUpdatesEventArgs _viewUpdatesEvent;
    private string _viewModelId;

    private readonly StatusEventArgs _statusEvent;
    
    private readonly object _statusLocker = new object();

    public event EventHandler<StatusEventArgs> StatusChanged;

    public Status Status
    {
        get
        {
            lock (_statusLocker)
            {
                return _statusEvent.Status;
            }
        }
        private set
        {
            // The event is raised outside the lock and only when the value actually changes, so
            // repeated disconnect reports raise it once.
            bool call = false;
            lock (_statusLocker)
            {
                if (_statusEvent.Status != value)
                {
                    _statusEvent.Status = value;
                    call = true;
                }
            }

            if (call) StatusChanged?.Invoke(this, _statusEvent);
        }
    }

    public ViewModelClient(string pipeName = "")
    {
        _transportClient = new NamedPipeClient(pipeName);
        _viewUpdatesEvent = new ViewUpdatesEventArgs(null);
        _statusEvent = new StatusEventArgs(Status.Disconnected);
    }

    public ViewModelClient(string serverIp, string clientIp, int udpPort)
    {
        _transportClient = new UdpClientTransport(serverIp, clientIp, udpPort);
        _viewUpdatesEvent = new ViewUpdatesEventArgs(null);
        _statusEvent = new StatusEventArgs(Status.Disconnected);
    }

    public void Start(string viewModelId)
    {
        _viewModelId = viewModelId;
        _transportClient.Data += OnData;
        _transportClient.ConnectStatus += OnConnectStatus;
        _transportClient.Start();
    }

    public void Stop()
    {
        _transportClient.Stop();
        _transportClient.Data -= OnData;
        _transportClient.ConnectStatus -= OnConnectStatus;
    }

    public void SendToServer(UserAction userAction)
    {
        // Actions sent while disconnected are dropped.
        if (Status == Status.Disconnected) return;
        _transportClient.Send(userAction.Serialize());
    }

    private void OnData(object sender, ByteArrayEventArgs e)
    {
        // Runs on the transport's receive thread, as do all events raised from here.
        _viewUpdatesEvent.Updates = new ViewUpdates(e.Data);
        ViewUpdates?.Invoke(this, _viewUpdatesEvent);
    }

    private void OnConnectStatus(object sender, ConnectEventArgs e)
    {
        if (e.IsConnected)
        {
            UserAction userAction = new UserAction()
            {
                Key = _viewModelId,
                Action = UserActions.Connection
            };
            // Sent directly through the transport because Status is still Disconnected here and
            // SendToServer would drop it.
            _transportClient.Send(userAction.Serialize());
            Status = Status.Connected;
            return;
        }
        // Any transport disconnect report sets Disconnected.
        Status = Status.Disconnected;
    }
}
