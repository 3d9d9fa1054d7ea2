/*
 * Four EventArgs carriers, each holding one value for event handlers: decoded view updates, a
 * connection Status, raw bytes or a connected flag. Each value is set by the constructor and stays
 * settable afterwards.
 */
using System;

namespace API.ViewModelCommon
{
    public class ViewUpdatesEventArgs : EventArgs
    {
        public ViewUpdates Updates { get; set; }

        public ViewUpdatesEventArgs(ViewUpdates updates)
        {
            Updates = updates;
        }
    }
    
    public class StatusEventArgs : EventArgs
    {
        public Status Status { get; set; }

        public StatusEventArgs(Status status)
        {
            Status = status;
        }
    }
        
    public class ByteArrayEventArgs : EventArgs
    {
        /// <summary>
        /// The array reference is stored as given, so the sender and every handler share one array.
        /// </summary>
        public byte[] Data { get; set; }

        public ByteArrayEventArgs(byte[] data)
        {
            Data = data;
        }
    }
        
    public class ConnectEventArgs : EventArgs
    {
        public bool IsConnected { get; set; }

        public ConnectEventArgs(bool isConnected)
        {
            IsConnected = isConnected;
        }
    }
}
