/*
 * Plugins report their status to listeners through the PluginStatus event.
 */
using System;

namespace Motion.Signal.Common.Plugins
{
    public interface IPlugin
    {
        event EventHandler<PluginStatusEventArgs> PluginStatus;
    }
}
