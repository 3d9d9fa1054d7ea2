/*
 * Contract for a byte transport that starts, stops, sends raw bytes, and raises received-data and
 * connection-status events.
 */
using System;
using API.ViewModelCommon;



namespace API.ViewModelServer
{
    public interface ITransportServer
    {
        event EventHandler<ByteArrayEventArgs> Data;
        event EventHandler<ConnectEventArgs> ConnectStatus;
        void Start();
        void Stop();
        void Send(byte[] data);
    }
}
