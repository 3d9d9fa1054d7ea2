/*
 * Connects to a local named pipe on a background thread and exchanges length-prefixed byte
 * messages. The thread creates a stream, tries to connect for one second, and then reads frames
 * until the pipe ends or fails. It repeats this while the flag set by Start stays set. A frame is
 * a four-byte length in machine byte order followed by the payload, and Send writes the same
 * layout under a lock.
 */
using System.IO.Pipes;
using API.ViewModelCommon;

namespace API.ViewModelClient;

public class NamedPipeClient : ITransportClient
{
    /// <summary>
    /// One args instance is reused for every Data event, so a handler that keeps it sees later
    /// messages.
    /// </summary>
    private readonly ByteArrayEventArgs _byteArrayEventArgs;
    private readonly ConnectEventArgs _connectEventArgs;
    private Thread _connectReceiveThread;
    private string _viewModelPipeName;
    private const string DefaultPipeName = "_DortanexViewModelPipe";
    private NamedPipeClientStream _pipeClientStream;
    /// <summary>
    /// Volatile because Start and Stop set it on the caller's thread while the connect loop reads
    /// it.
    /// </summary>
    private volatile bool _connectToServer;

    private object _sendLocker;

    public event EventHandler<ByteArrayEventArgs> Data;
    public event EventHandler<ConnectEventArgs> ConnectStatus;

    public NamedPipeClient(string pipeName = DefaultPipeName)
    {
        _viewModelPipeName = pipeName;
        _byteArrayEventArgs = new ByteArrayEventArgs(null);
        _connectEventArgs = new ConnectEventArgs(false);
        _sendLocker = new object();
    }

    public void Start()
    {
        _connectToServer = true;
        _connectReceiveThread = new Thread(ConnectToServer);
        _connectReceiveThread.Start();
    }

    public void Stop()
    {
        _connectToServer = false;
        if (_pipeClientStream != null)
        {
            if (_pipeClientStream.IsConnected)
            {
                try
                {
                    // Waits until the server has read what was written; failures are ignored so
                    // Close still runs.
                    _pipeClientStream.WaitForPipeDrain();
                }
                catch (Exception)
                {
                }
            }

            _pipeClientStream.Close();
            _pipeClientStream.Dispose();
        }

        // The join waits at most three seconds for the connect loop to notice the cleared flag.
        _connectReceiveThread.Join(3000);
    }

    public void Send(byte[] data)
    {
        // Messages sent while not connected are dropped silently.
        if (_pipeClientStream?.IsConnected != true) return;

        // Example: a 3-byte payload becomes a 7-byte buffer, four length bytes then the payload.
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
            // The lock keeps frames from concurrent callers from interleaving on the pipe.
            lock (_sendLocker)
            {
                _pipeClientStream.Write(buffer, 0, buffer.Length);
            }
        }
        catch
        {
            // ignored
        }
    }

    private void ConnectToServer()
    {
        while (_connectToServer)
        {
            if (_pipeClientStream != null)
                _pipeClientStream.Dispose();

            _pipeClientStream = new NamedPipeClientStream(".",
                _viewModelPipeName, PipeDirection.InOut, PipeOptions.Asynchronous);

            // A timeout or failure retries at once, and the one-second timeout paces the loop.
            try { _pipeClientStream.Connect(1000); }
            catch
            {
                continue;
            }

            _connectEventArgs.IsConnected = true;
            ConnectStatus?.Invoke(this, _connectEventArgs);
            // Blocks until this session ends, then the loop reconnects if Stop has not been
            // called.
            ReceiveData();
        }
    }

    private void ReceiveData()
    {
        var lenSize = sizeof(int);
        var lenArray = new byte[lenSize];

        while (true)
        {
            try
            {
                int size = _pipeClientStream.Read(lenArray, 0, lenSize);
                if (size == 0) break;

                var length = BitConverter.ToInt32(lenArray, 0);
                // A zero or negative length is treated as a broken stream and ends the session.
                if (length <= 0) break;
                var data = ReadMessage(length);
                if (data == null) break;

                _byteArrayEventArgs.Data = data;
                Data?.Invoke(this, _byteArrayEventArgs);
            }
            catch
            {
                break;
            }
        }
        _connectEventArgs.IsConnected = false;
        ConnectStatus?.Invoke(this, _connectEventArgs);
    }

    private byte[] ReadMessage(int length)
    {
        using var message = new MemoryStream();
        // Reads at most 81920 bytes per call; for length 200000 that is reads of 81920, 81920 and
        // 36160, more if Read returns less.
        var chunk = new byte[Math.Min(length, 81920)];
        while (message.Length < length)
        {
            var read = _pipeClientStream.Read(chunk, 0, (int)Math.Min(chunk.Length, length - message.Length));
            // The pipe ended mid-message, so the caller ends the session.
            if (read == 0) return null;
            message.Write(chunk, 0, read);
        }

        return message.ToArray();
    }
}
