/*
 * Byte transport with start, stop, send, and events for data and connection state.
 */
using API.ViewModelCommon;

namespace API.ViewModelClient;

public interface ITransportClient
{
    event EventHandler<ByteArrayEventArgs> Data;
    event EventHandler<ConnectEventArgs> ConnectStatus;

    void Start();

    void Stop();

    void Send(byte[] data);
}
