/*
 * Receives and sends UDP datagrams between one local address and one server address on a single
 * port number. Start binds and connects, then runs a receive loop that raises Data with the bytes
 * of each datagram. When a receive or a send fails, _connected is cleared and the client closed,
 * and the loop tries to bind again every two seconds until it succeeds. Stop clears _receive and
 * closes the socket, which ends a pending receive with an exception and lets the loop exit.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using BranelorLogger;

namespace SRTA
{
    internal class AsyncUdpClient
    {
        private UdpClient _client;
        private UdpReceiveResult _receiveData;
        private Thread _receiveThread;
        /// <summary>
        /// Cleared by Stop on another thread; volatile so the receive loop sees the change without
        /// a lock.
        /// </summary>
        private volatile bool _receive;
        private bool _connected;

        internal event EventHandler<PayloadEventArgs> Data;

        public string ClientIp { get; set; }
        public string ServerIp { get; set; }
        public int    UdpPort  { get; set; }

        internal AsyncUdpClient()
        {
        }

        internal void Start()
        {
            BranelorLog.Log.Debug("Starting");
            BindAndConnect();
            _receive       = true;
            _receiveThread = new Thread(ReceiveAsync);
            _receiveThread.Start();
            BranelorLog.Log.Debug("Done");
        }

        /// <summary>
        /// Builds the socket by hand so it can be bound to ClientIp before connecting, and the same
        /// UdpPort serves as both the local and the remote port. When the bind throws, for example
        /// because the address is not local or the port is in use, it returns false and leaves
        /// _client unchanged.
        /// </summary>
        private bool BindAndConnect()
        {
            _connected = false;
            IPAddress clientAddress = IPAddress.Parse(ClientIp);
            IPAddress serverAddress = IPAddress.Parse(ServerIp);
            var localEndPoint = new IPEndPoint(clientAddress, UdpPort);
            var socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            try
            {
                socket.Bind(localEndPoint);
                _connected = true;
            }
            catch
            {
                BranelorLog.HighFreqLog.Debug($"Could not bind local end point: {localEndPoint.Address}, port {localEndPoint.Port}");
                return false;
            }

            _client = new UdpClient
            {
                Client = socket
            };
            // Connect fixes the default remote end point, so SendAsync in Send needs no address.
            _client.Connect(serverAddress, UdpPort);
            return true;
        }

        internal void Stop()
        {
            BranelorLog.Log.Debug("Stopping");
            _receive = false;
            _client?.Close();

            bool res = _receiveThread.Join(5000);

            BranelorLog.Log.Debug($"Done, _receiveThread.Join result: {res} ");
        }

        /// <summary>
        /// Because this method is async void, the thread started in Start ends at the first await
        /// that does not complete at once, and the loop then continues on continuation threads.
        /// </summary>
        private async void ReceiveAsync()
        {
            do
            {
                while (!_connected)
                {
                    if (!BindAndConnect()) Thread.Sleep(2000);
                    // Lets Stop end the retry loop even while binding keeps failing; the try block
                    // and the outer loop then see _receive false and fall through.
                    if (!_receive) break;
                }

                try
                {
                    while (_receive)
                    {
                        _receiveData = await _client.ReceiveAsync();
                        Data?.Invoke(this, new PayloadEventArgs(_receiveData.Buffer));
                    }
                }
                catch(Exception e)
                {
                    BranelorLog.Log.Debug(e, "Called await _client.ReceiveAsync");
                    // Forces a fresh bind and connect on the next pass of the outer loop; the old
                    // socket is closed so the same local end point can be bound again.
                    _connected = false;
                    _client?.Close();
                }
            } while (_receive);
        }

        /// <summary>
        /// Fire-and-forget: the caller is not told whether the datagram went out. A failure only
        /// marks the client disconnected, so the receive loop binds again.
        /// </summary>
        internal async void Send(byte[] bytesData)
        {
            if (_client == null) return;

            try
            {
                int bytes = await _client.SendAsync(bytesData, bytesData.Length);
                BranelorLog.HighFreqLog.Debug($"AsyncUdpClient::Send, bytes {bytes}");
            }
            catch
            {
                _connected = false;
                _client.Close();
            }
        }
    }
}
