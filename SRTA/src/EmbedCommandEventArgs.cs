/*
 * Event data carrying one SrtaCommands value, fixed at construction.
 */
using System;

namespace SRTA
{
    public class EmbedCommandEventArgs : EventArgs
    {
        public SrtaCommands Command { get; }

        public EmbedCommandEventArgs(SrtaCommands command) => Command = command;
    }
}
