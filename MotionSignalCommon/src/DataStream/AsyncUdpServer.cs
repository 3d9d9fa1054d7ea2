/*
 * Receives UDP datagrams on the loopback address at the configured port and hands each one to
 * subscribers of the Data event as a private copy. Start creates the socket and end point, then
 * starts a thread that runs ReceiveAsync. In ReceiveAsync, an outer loop keeps trying to bind
 * until it succeeds, and an inner loop awaits datagrams until a receive fails. After a failure the
 * bound socket is closed, and while the server is still meant to run a fresh socket replaces it so
 * the outer loop can bind again. Stop clears both flags and closes the client, which makes a
 * pending receive fail and ends both loops.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Motion.Signal.Common.DataStream
{
    public class UdpEventArgs : EventArgs
    {
        public byte[] Data;

        public UdpEventArgs(byte[] data)
        {
            // The bytes are copied into a new array, so a handler's data does not change if the
            // caller later reuses its buffer.
            Data = new byte[data.Length];
            data.CopyTo(Data, 0);
        }
    }

    public class AsyncUdpServer
    {
        private UdpReceiveResult _receiveData;
        private Socket _socket;
        private UdpClient _server;
        private IPEndPoint _endPoint;
        private Thread _receiveThread;

        /// <summary>
        /// _runServer drives the outer bind loop and _receive the inner receive loop. Both are
        /// volatile because Start and Stop write them on the caller's thread while ReceiveAsync
        /// reads them on its own.
        /// </summary>
        private volatile bool _runServer;
        private volatile bool _receive;

        public event EventHandler<UdpEventArgs> Data;

        public int Port { get; set; }

        public AsyncUdpServer(int listeningPort)
        {
            Port = listeningPort;
        }

        public void Start()
        {
            BranelorLogger.BranelorLog.Log.Debug("Starting");
            _runServer = true;
            _receive = false;
            _socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            // Only the loopback interface is bound, so senders must be on the same machine.
            _endPoint = new IPEndPoint(IPAddress.Loopback, Port);

            _receiveThread = new Thread(ReceiveAsync);
            _receiveThread.Start();
            BranelorLogger.BranelorLog.Log.Debug("Done");
        }

        public void Stop()
        {
            BranelorLogger.BranelorLog.Log.Debug("Stopping");
            _runServer = false;
            _receive = false;
            var result = false;
            if (_server != null)
            {
                _server.Close();
                _server.Dispose();
                _server = null;
            }
            BranelorLogger.BranelorLog.Log.Debug($"Done, _receiveThread.Join result: {result} ");
        }

        public async void ReceiveAsync()
        {
            while (_runServer)
            {
                // Restart wait for end-point UDP
                try
                {
                    // Bind fails when the port is not available; the catch waits a second, and the
                    // inner loop is skipped because _receive is still false.
                    _socket.Bind(_endPoint);
                    // The client wraps the already bound socket so its ReceiveAsync can be
                    // awaited.
                    _server = new UdpClient { Client = _socket };
                    _receive = true;
                }
                catch (Exception ex)
                {
                    BranelorLogger.BranelorLog.Log.Debug("DR2 UDP end-point not ready. Exception: " + ex.Message);
                    Thread.Sleep(1000);
                }

                while (_receive)
                {
                    try
                    {
                        // Code after the await resumes on thread-pool threads, so Data handlers
                        // are not called on the thread that Start created.
                        _receiveData = await _server.ReceiveAsync();
                        Data?.Invoke(this, new UdpEventArgs(_receiveData.Buffer));
                    }
                    catch (Exception ex)
                    {
                        BranelorLogger.BranelorLog.Log.Debug(ex, "Anyc receive from socket failed. Exception: " + ex.Message);
                        _receive = false;
                        // The failed socket stays bound until it is closed, so the outer loop
                        // binds a new one.
                        _server?.Close();
                        // A replacement socket is made only while running; once Stop has cleared
                        // _runServer, the outer loop exits instead.
                        if (_runServer)
                        {
                            _socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                        }
                        break;
                    }
                }
            }
        }
    }
}
