using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using API.ViewModelCommon;
using BranelorLogger;

namespace API.ViewModelServer
{
    /// <summary>
    /// UDP server which connects to a specific client
    /// <remarks>
    /// It will listen for heartbeat messages and have the client respond.
    /// Once a heartbeat message is recognized, this server will attempt to communicate with the client.
    /// If the decklink application does not respond before timeout, the server will resume listening
    /// for a new heartbeat message from a new or existing client.
    /// </remarks>
    /// </summary>
    public class UdpServer : ITransportServer
    {
        /// <summary>
        /// Byte array arguments passed via an Event
        /// </summary>
        private readonly ByteArrayEventArgs _byteArrayEventArgs;
        
        /// <summary>
        /// Connect status arguments passed via an Event
        /// </summary>
        private readonly ConnectEventArgs _connectEventArgs;       
        
        /// <summary>
        /// IP Address of this server
        /// </summary>
        private string _serverIp;
        
        /// <summary>
        /// UDP port on which packets will sent to/received by this server
        /// </summary>
        private readonly int _udpPort;

        /// <summary>
        /// Socket this server uses for communication
        /// </summary>
        private Socket _serverSocket;
        
        /// <summary>
        /// An object for lock purposes
        /// </summary>
        private object _sendLocker;
        
        /// <summary>
        /// End point where the send packets will arrive and from which the received packets were sent
        /// </summary>
        private EndPoint _remoteEndPoint;
        
        /// <summary>
        /// A temporary buffer to hold received data
        /// </summary>
        private readonly byte[] _receiveBuffer;

        /// <summary>
        /// A temporary buffer to hold acknowledgement messages
        /// </summary>
        private readonly byte[] _ackData;
        
        /// <summary>
        /// Thread this server is using to receive data
        /// </summary>
        private Thread _receiveThread;
        
        /// <summary>
        /// A flag used to stop the receive thread from executing any further
        /// </summary>
        private volatile bool _receive;
        
        /// <summary>
        /// A flag that determines whether this server is connected to a client with heartbeat
        /// </summary>
        private volatile bool _connected;
        
        /// <summary>
        /// Event notifier that is set when the server stops
        /// </summary>
        private AutoResetEvent _connectedEvent;
        
        /// <summary>
        /// The heartbeat class to determine whether the client and this server are still in touch
        /// when it sends its pulse
        /// </summary>
        private UdpHeartbeat _heartbeat;
        
        /// <summary>
        /// A flag to indicate whether the bind function was successful
        /// </summary>
        private bool _binded;

        /// <summary>
        /// Event that is raised when new data is received on the UDP server
        /// </summary>
        public event EventHandler<ByteArrayEventArgs> Data;

        /// <summary>
        /// Event that is raised when the UDP client connects or disconnects from the server
        /// </summary>
        public event EventHandler<ConnectEventArgs> ConnectStatus;

        /// <summary>
        /// Initializes a new instance of the <see cref="UdpServer"/> class. 
        /// Creates and sets properties for server with udp connection type
        /// </summary>
        /// <param name="serverIp">IP Address of this server</param>
        /// <param name="udpPort">UDP port on which packets will sent to/received by this server</param>
        public UdpServer(string serverIp, int udpPort)
        {
            _serverIp = serverIp;
            _udpPort = udpPort;
            _byteArrayEventArgs = new ByteArrayEventArgs(null);
            _connectEventArgs = new ConnectEventArgs(false);
            _receiveBuffer = new byte[65507];
            _ackData = new byte[1];
            _connectedEvent = new AutoResetEvent(false);
            _heartbeat = new UdpHeartbeat(500, 2500);
            _sendLocker = new object();
        }

        /// <summary>
        /// Starts the UDP server thread
        /// </summary>
        public void Start()
        {
            BranelorLog.Log.Debug("Starting");
            _heartbeat.Timeout += OnTimeout;
            _heartbeat.Start();
            _receive = true;
            _receiveThread = new Thread(ReceiveData);
            _connected = false;
            _binded = false;
            _receiveThread.Start();
            BranelorLog.Log.Debug("Done");
        }

        /// <summary>
        /// Stops the UDP server thread
        /// </summary>
        public void Stop()
        {
            BranelorLog.Log.Debug("Stopping started.");
            _heartbeat.Stop();
            _heartbeat.Timeout -= OnTimeout;

            if (_connected)
            {
                _connected = false;
                _ackData[0] = 111;
                try
                {
                    lock (_sendLocker)
                    {
                        _serverSocket.SendTo(_ackData, 1, SocketFlags.None, _remoteEndPoint);
                    }
                }
                catch
                {
                }
            }

            _receive = false;
            _serverSocket.Close();
            _binded = false;
            _connectedEvent.Set();
            _connectEventArgs.IsConnected = false;
            ConnectStatus?.Invoke(this, _connectEventArgs);

            bool res = _receiveThread.Join(5000);
            BranelorLog.Log.Debug($"Done, _receiveThread.Join result: {res} ");
        }       
        
        /// <summary>
        /// Kills the receive thread and closes the socket.
        /// </summary>
        public void HarshStop()
        {
            _receive = false;
            _serverSocket.Close();
            _binded = false;
            _connected = false;
            _connectEventArgs.IsConnected = false;
            ConnectStatus?.Invoke(this, _connectEventArgs);
            _receiveThread.Join(5000);
        }     
        
        /// <summary>
        /// Issues a request to send data via the UDP server
        /// </summary>
        /// <param name="data">Array of bytes to be sent via UDP socket</param>
        public void Send(byte[] data)
        {
            if (_serverSocket == null)
            {
                return;
            }

            try
            {
                lock (_sendLocker)
                {
                    int sentSize = _serverSocket.SendTo(data, data.Length, SocketFlags.None, _remoteEndPoint);
                    BranelorLog.HighFreqLog.Debug($"UdpServer::Send, bytes {sentSize}");
                }
            }
            catch (Exception ex)
            {
                BranelorLog.Log.Debug(ex, "Called _serverSocket.SendTo");
                _serverSocket.Close();
                _binded = false;
            }
        }

        /// <summary>
        /// Binds the local endpoint to the server socket
        /// </summary>
        /// <returns>True if bind worked, otherwise false</returns>
        private bool Bind()
        {
            var localIp = new IPEndPoint(IPAddress.Parse(_serverIp), _udpPort);            

            _serverSocket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            _serverSocket.ExclusiveAddressUse = false;
            _serverSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.IpTimeToLive, true);
            _serverSocket.ExclusiveAddressUse = false;

            BranelorLog.Log.Debug($"Server IP: {_serverIp} at port: {_udpPort}");

            try
            {
                _serverSocket.Bind(localIp);
            }
            catch
            {
                BranelorLog.HighFreqLog.Debug($"Could not bind local end point: {localIp.Address}, port {localIp.Port}");
                return false;
            }

            _remoteEndPoint = new IPEndPoint(IPAddress.Any, _udpPort);
            _binded = true;
            return true;
        }

        /// <summary>
        /// Handles the heartbeat timeout event (notification) by resuming the listener loop
        /// </summary>
        private void OnTimeout()
        {
            //  Resume the listening thread to accept the next heart beat
            _heartbeat.PauseListen();                         
            _connected = false;
            _connectEventArgs.IsConnected = false;
            ConnectStatus?.Invoke(this, _connectEventArgs);
        }

        /// <summary>
        /// Proceseses the receive thread and raises events for incoming data
        /// </summary>
        private void ReceiveData()
        {
            int size = 0;
            int messageSize = 0;

            do
            {
                //  You may need to wait here if you initialize this class when the IP address and/or gateway is (are) not known (yet)
                while (!_binded)
                { 
                    if (!Bind())
                    {
                        Thread.Sleep(2000);                    
                    }

                    if (!_receive)
                    {
                        break;
                    }
                }

                try
                {
                    while (_receive)
                    {                   
                        //  This loop will block until we receive a message
                        size = _serverSocket.ReceiveFrom(_receiveBuffer, ref _remoteEndPoint);
                        if (size == 0)
                        {
                            continue;
                        }

                        if (size == 1)
                        {
                            //  Is this a heartbeat message?  This just tells us the client is there and (if not connected)
                            //  we need to connect.
                            if (_receiveBuffer[0] == 222)
                            {
                                BranelorLog.HighFreqLog.Debug($"UDP heartbeat, got heartbeat pulse, sending pulse back.");
                                //  The first time we care about the client.  The remote end point is calulated from the received
                                //  data packet.
                                _ackData[0] = 222;
                                lock (_sendLocker)
                                {
                                    _serverSocket.SendTo(_ackData, 1, SocketFlags.None, _remoteEndPoint);
                                }
                                if (!_connected)
                                {
                                    _connected = true;
                                    _connectEventArgs.IsConnected = true;
                                    ConnectStatus?.Invoke(this, _connectEventArgs);                                
                                    _heartbeat.ResumeListen();                                
                                }
                                else
                                {
                                    //  Next heartbeat
                                    _heartbeat.PokeListener();
                                }

                                continue;
                            }

                            //  This is a close message
                            if (_receiveBuffer[0] == 111)
                            {
                                break;
                            }
                        }

                        //  Build a message and pass it back for processing
                        if (size < sizeof(int))
                        {
                            BranelorLog.HighFreqLog.Debug($"UdpServer::ReceiveData, packet of {size} bytes is too short, ignored.");
                            continue;
                        }

                        messageSize = BitConverter.ToInt32(_receiveBuffer, 0);
                        if (messageSize < 0 || messageSize > size - sizeof(int))
                        {
                            BranelorLog.HighFreqLog.Debug($"UdpServer::ReceiveData, message size {messageSize} does not match packet of {size} bytes, ignored.");
                            continue;
                        }

                        byte[] data = new byte[messageSize];
                        for (int i = 0; i < messageSize; i++)
                        {
                            data[i] = _receiveBuffer[i + sizeof(int)];
                        }
                        _byteArrayEventArgs.Data = data;
                        Data?.Invoke(this, _byteArrayEventArgs);
                    }
                }
                catch (Exception ex)
                {
                    BranelorLog.Log.Debug(ex, "Called _serverSocket.ReceiveFrom");
                }

                _connected = false;
                _connectEventArgs.IsConnected = false;
                ConnectStatus?.Invoke(this, _connectEventArgs);

                //  We're here because we cannot connect to the decklink process.  We need to go back to the receive data
                //  loop, where we will wait for a new heartbeat to arrive.
            }
            while (_receive);
        }
    }
}
