/*
 * Exchanges byte messages with a server over a UDP socket bound to a fixed local address and
 * connected to the server on the same port number. A background loop binds the socket, retrying
 * every two seconds, and then receives datagrams. Single bytes are control signals, and anything
 * longer is raised as Data. Each heartbeat pulse sends a one-byte 222, incoming 222 marks the link
 * connected or pokes the heartbeat listener, and 111 announces the end of a connection. Send
 * prefixes a four-byte length to each payload.
 */
using System.Net;
using System.Net.Sockets;
using API.ViewModelCommon;
using BranelorLogger;

namespace API.ViewModelClient;

public class UdpClientTransport : ITransportClient
{
    /// <summary>
    /// Both args objects are reused for every event, so handlers must not keep them.
    /// </summary>
    private readonly ByteArrayEventArgs _byteArrayEventArgs;
    private readonly ConnectEventArgs _connectEventArgs;
    private UdpClient _client;
    private readonly byte[] _ackData;
    private readonly string _serverIp;
    private readonly string _clientIp;
    private readonly int _udpPort;
    private UdpReceiveResult _receiveData;
    private Thread _receiveThread;
    private volatile bool _receive;
    private volatile bool _connected;
    /// <summary>
    /// Set once BindAndConnect succeeds and cleared on send failure, which makes the receive loop
    /// create a new socket.
    /// </summary>
    private volatile bool _binded;
    private readonly UdpHeartbeat _heartbeat;
    private readonly object _sendLocker;

    public event EventHandler<ByteArrayEventArgs> Data;
    public event EventHandler<ConnectEventArgs> ConnectStatus;

    public UdpClientTransport(string serverIp, string clientIp, int udpPort)
    {
        _serverIp = serverIp;
        _clientIp = clientIp;
        _udpPort = udpPort;
        _byteArrayEventArgs = new ByteArrayEventArgs(null);
        _connectEventArgs = new ConnectEventArgs(false);
        _ackData = new byte[1];
        _heartbeat = new UdpHeartbeat(500, 1500);
        _sendLocker = new object();
    }

    public void Start()
    {
        _receive = true;
        _receiveThread = new Thread(ReceiveAsync);
        _connected = false;
        _binded = false;
        _receiveThread.Start();
        _heartbeat.Timeout += OnTimeout;
        _heartbeat.HeartbeatPulse += OnPulse;
        _heartbeat.Start();
    }

    public void Stop()
    {
        _heartbeat.Stop();
        _heartbeat.Timeout -= OnTimeout;
        _heartbeat.HeartbeatPulse -= OnPulse;
        
        // Only a connected peer is told, with the single byte 111, that the connection ends; send
        // errors are ignored.
        if (_connected)
        {
            _connected = false;
            _ackData[0] = 111;
            try
            {
                _client.Send(_ackData, 1);
            }
            catch
            {
                // ignored
            }
        }
        _receive = false;
        // Closing the socket ends the pending receive with an exception, which lets the receive
        // loop see the cleared flag.
        _client.Close();
        _connected = false;
        _binded = false;
        _receiveThread.Join(5000);
    }
    
    public void HarshStop()
    {
        // Tears down the socket and receive loop like Stop, but sends no end notice and does not
        // touch the heartbeat.
        _receive = false;
        _client.Close();
        _connected = false;
        _binded = false;
        _receiveThread.Join(5000);
    }

    public void Send(byte[] data)
    {
        // Only a missing socket blocks sending; the connection state is not checked.
        if (_client == null) return;
        var lenArray = BitConverter.GetBytes(data.Length);
        var buffer = new byte[lenArray.Length + data.Length];
        for (int i = 0; i < lenArray.Length; i++)
        {
            buffer[i] = lenArray[i];
        }

        for (int i = 0; i < data.Length; i++)
        {
            buffer[i + lenArray.Length] = data[i];
        }

        try
        {
            lock (_sendLocker)
            {
                _client.Send(buffer, buffer.Length);
            }
        }
        catch (Exception e)
        {
            // A failed send drops the socket; the receive loop then fails on it and, with the
            // bound flag cleared, binds a new one.
            _connected = false;
            _binded = false;
            _client.Close();
            Console.WriteLine(e.Message);
        }
    }

    private bool BindAndConnect()
    {
        if (!_binded)
        {
            _client = new UdpClient
            {
                ExclusiveAddressUse = false
            };
            _client.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress,
                true);
            _client.ExclusiveAddressUse = false;

            IPEndPoint localEndPoint = new IPEndPoint(IPAddress.Parse(_clientIp), _udpPort);
            try
            {
                _client.Client.Bind(localEndPoint);
            }
            catch
            {
                return false;
            }

            IPAddress serverAddress = IPAddress.Parse(_serverIp);
            // Connect fixes the default remote endpoint, so Send needs no address and receives
            // come only from that server.
            _client.Connect(serverAddress, _udpPort);

            _binded = true;
        }

        return true;
    }

    private void OnTimeout()
    {
        // Listening stays paused until ReceiveAsync sees the next 222 while disconnected and
        // resumes it.
        _heartbeat.PauseListen();
        _connected = false;
        _connectEventArgs.IsConnected = false;
        ConnectStatus?.Invoke(this, _connectEventArgs);
        RemoteLog.HighFreqLog.Debug($"UdpClient, Heartbeat timeout, disconnected");
    }

    private void OnPulse()
    {
        // Pulses before the first successful bind are skipped, since the socket may not exist yet.
        if (!_binded)
            return;
        _ackData[0] = 222;
        try
        {
            lock (_sendLocker)
            {
                _client.Send(_ackData, 1);
            }
        }
        catch (Exception e)
        {
            Console.WriteLine(e.Message);
        }
    }

    /// <summary>
    /// Runs on its own thread as async void, so after the first await it continues on thread-pool
    /// threads.
    /// </summary>
    private async void ReceiveAsync()
    {
        do
        {
            while (!_binded)
            {
                // A bind failure waits two seconds, and the flag check lets Stop end this wait.
                if (!BindAndConnect()) Thread.Sleep(2000);
                if (!_receive) break;
            }

            try
            {
                while (_receive)
                {
                    _receiveData = await _client.ReceiveAsync();
                    RemoteLog.HighFreqLog.Debug($"UdpClient, size:{_receiveData.Buffer.Length}");
                    // Any one-byte datagram is a control signal and is never raised as Data.
                    if (_receiveData.Buffer.Length == 1)
                    {
                        var ackNum = _receiveData.Buffer[0];
                        // The first 222 after a disconnect raises the connected event and resumes
                        // heartbeat listening; later ones only poke the listener.
                        if (ackNum == 222)
                        {
                            if (!_connected)
                            {
                                _connected = true;
                                _connectEventArgs.IsConnected = true;
                                ConnectStatus?.Invoke(this, _connectEventArgs);
                                _heartbeat.ResumeListen();
                                RemoteLog.HighFreqLog.Debug($"UdpClient, connected");
                            }
                            else
                            {
                                _heartbeat.PokeListener();
                                RemoteLog.HighFreqLog.Debug($"UdpClient, poke");
                            }

                            continue;
                        }
                        
                        if (ackNum == 111)
                        {
                            RemoteLog.HighFreqLog.Debug($"UdpClient, end connection");
                            // Leaving the inner loop reports a disconnect, and the outer loop then
                            // keeps receiving on the same socket because it is still bound.
                            break;
                        }
                        
                        RemoteLog.HighFreqLog.Debug($"UdpClient, FATAL ERROR");
                        continue;
                    }

                    _byteArrayEventArgs.Data = _receiveData.Buffer;
                    Data?.Invoke(this, _byteArrayEventArgs);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }

            // Reported after every exit from the inner loop, whether by 111, an exception or Stop.
            _connected = false;
            _connectEventArgs.IsConnected = false;
            ConnectStatus?.Invoke(this, _connectEventArgs);
            RemoteLog.HighFreqLog.Debug($"UdpClient, disconnected");
        } while (_receive);
    }
}
