using System;
using System.IO.Pipes;
using System.Threading;
using API.ViewModelCommon;
using BranelorLogger;

namespace API.ViewModelServer
{
    /// <summary>
    /// Server side class to connect to a client.  Client side uses a NamedPipeClient to connect.
    /// </summary>
    public class NamedPipeServer : ITransportServer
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
        /// Thread that asynchronously receives data
        /// </summary>
        private Thread _receiveDataThread;

        /// <summary>
        /// Name in the local operating system of the pipe the server is using
        /// </summary>
        private readonly string _viewModelPipeName;

        /// <summary>
        /// Pipe stream that provides byte-by-byte data transfer
        /// </summary>
        private NamedPipeServerStream _pipeServerStream;

        /// <summary>
        /// Flag specifying whether it is time to stop the reception loop on the server
        /// </summary>
        private bool _stopReceiveData;

        /// <summary>
        /// Defines the amount of data that can be transferred via pipe server
        /// </summary>
        private const int MaxDataSize = 10000;

        /// <summary>
        /// Event that is raised when new data is received on the pipe server
        /// </summary>
        public event EventHandler<ByteArrayEventArgs> Data;

        /// <summary>
        /// Event that is raised when the pipe server connects to the pipe client or is disconnected from it
        /// </summary>
        public event EventHandler<ConnectEventArgs> ConnectStatus;

        /// <summary>
        /// Initializes a new instance of the <see cref="NamedPipeServer"/> class. 
        /// Creates and sets properties for server with named pipe connection type
        /// </summary>
        /// <param name="viewModelPipeName">Name of the pipe</param>
        public NamedPipeServer(string viewModelPipeName)
        {
            _viewModelPipeName = viewModelPipeName;
            _byteArrayEventArgs = new ByteArrayEventArgs(null);
            _connectEventArgs = new ConnectEventArgs(false);
        }

        /// <summary>
        /// Executes a new attempt to connect this server to the pipe client
        /// </summary>
        public void Start()
        {
            _stopReceiveData = false;

            WaitForClient();
        }

        /// <summary>
        /// Cloes the connection between the pipe server and the client
        /// </summary>
        public void Stop()
        {
            BranelorLog.Log.Debug("Stopping started.");

            _stopReceiveData = true;
            if (_pipeServerStream != null)
            {
                try
                {
                    if (_pipeServerStream.IsConnected && OperatingSystem.IsWindows())
                    {
                        _pipeServerStream.WaitForPipeDrain();
                    }
                    _pipeServerStream.Close();
                    _pipeServerStream.Dispose();
                }
                catch (Exception ex)
                {
                    BranelorLog.Log.Debug("Exception: " + ex.Message);
                }
            }

            _connectEventArgs.IsConnected = false;
            ConnectStatus?.Invoke(this, _connectEventArgs);
            // Wait for the receive data thread to stop.
            if (_receiveDataThread != null)
            {
                if (!_receiveDataThread.Join(3000))
                {
                    BranelorLog.Log.Error("Stop, Named pipe server did not stop properly.");
                }
            }

            BranelorLog.Log.Debug("Stopping finished.");
        }

        /// <summary>
        /// Issues a request to send data to the pipe client
        /// </summary>
        /// <param name="data">Array of bytes to be sent via named pipe</param>
        public void Send(byte[] data)
        {
            if (!_pipeServerStream.IsConnected)
            {
                return;
            }

            // Write out how big the message is
            byte[] messageSize = BitConverter.GetBytes(data.Length);
            var sendData = new byte[messageSize.Length + data.Length];

            for (int i = 0; i < messageSize.Length; i++)
            {
                sendData[i] = messageSize[i];
            }

            for (int i = 0; i < data.Length; i++)
            {
                sendData[i + messageSize.Length] = data[i];
            }

            try
            {
                // Write out the data in the message
                _pipeServerStream.WriteAsync(sendData, 0, sendData.Length);
            }
            catch (Exception ex)
            {
                BranelorLog.Log.Error("Exception: " + ex.Message);
            }
        }

        /// <summary>
        /// Waits for a client to connect to this named pipe.
        /// </summary>
        private void WaitForClient()
        {
            if (_pipeServerStream != null)
            {
                _pipeServerStream.Dispose();
            }

            _pipeServerStream = new NamedPipeServerStream(_viewModelPipeName, PipeDirection.InOut, 1,
                                                          PipeTransmissionMode.Byte, PipeOptions.Asynchronous,
                                                          MaxDataSize, MaxDataSize);

            BranelorLog.Log.Debug("NamedPipeServer::WaitForClient, Waiting for client to connect.");
            try
            {
                _pipeServerStream.BeginWaitForConnection(ConnectionComplete, null);
            }
            catch (Exception ex)
            {
                BranelorLog.Log.Error("NamedPipeServer::WaitForClient, " + ex.Message);
            }
        }

        /// <summary>
        /// Completes the client connection and starts the thread that receives incoming data packets.
        /// </summary>
        private void ConnectionComplete(IAsyncResult result)
        {
            try
            {
                _pipeServerStream.EndWaitForConnection(result);
            }
            catch (ObjectDisposedException ex)
            {
                BranelorLog.Log.Debug($"NamedPipeServer::ConnectionComplete, No client connected. Exception: " + ex.Message);
                return;
            }
            catch (Exception ex)
            {
                BranelorLog.Log.Error($"NamedPipeServer::ConnectionComplete, Exception: " + ex.Message);
                return;
            }

            _connectEventArgs.IsConnected = true;
            ConnectStatus?.Invoke(this, _connectEventArgs);

            BranelorLog.Log.Debug("NamedPipeServer::ConnectionComplete, Client connected.");
            if (_receiveDataThread == null || !_receiveDataThread.IsAlive)
            {
                _receiveDataThread = new Thread(ReceiveData);
                _receiveDataThread.Start();
            }
        }

        /// <summary>
        /// Once a client has been connected, this method will run on a thread and wait for incoming data packets.
        /// </summary>
        private void ReceiveData()
        {
            BranelorLog.Log.Debug("NamedPipeServer::ReceiveData, Client successfully connected.");

            // Create a temporary receive buffer
            const int size = sizeof(int);
            byte[] receiveBuffer = new byte[size];

            //Continuously run and process data that is incoming on the pipe
            while (true)
            {
                try
                {
                    // Read the first byte size from the message
                    if (_pipeServerStream.Read(receiveBuffer, 0, size) == 0)
                    {
                        BranelorLog.Log.Debug($"NamedPipeServer::ReceiveData, Bytes read is zero.");
                        break;
                    }

                    int messageSize = BitConverter.ToInt32(receiveBuffer, 0);
                    byte[] data = new byte[messageSize];

                    // Get the rest of the message using the messageSize
                    int totalRead = 0;
                    int bytesRead;
                    do
                    {
                        bytesRead = _pipeServerStream.Read(data, totalRead, messageSize - totalRead);
                        totalRead += bytesRead;
                    } while (bytesRead > 0 && totalRead < messageSize);

                    if (bytesRead == 0)
                    {
                        BranelorLog.Log.Debug($"NamedPipeServer::ReceiveData, Bytes read is zero.");
                        break;
                    }

                    _byteArrayEventArgs.Data = data;
                    Data?.Invoke(this, _byteArrayEventArgs);
                }
                catch (Exception ex)
                {                    
                    BranelorLog.Log.Error("NamedPipeServer::ReceiveData, Exception: " + ex.Message);
                    break;
                }
            }

            _connectEventArgs.IsConnected = false;
            ConnectStatus?.Invoke(this, _connectEventArgs);

            // If we are not done receiving data from the user, then we need to wait for another connection from the user.
            if (!_stopReceiveData)
            {
                WaitForClient();
            }
        }
    }
}
