/*
 * Mutable state of one countdown, reused by Automation across every tick and every cancellation it
 * reports.
 */
using API.RenmeZa;

namespace API.ViewModels.SimpleUI
{
    internal class AutomationEventArgs
    {
        internal int TimeRemainingSeconds { get; set; }

        internal string TimeRemaining { get; set; }
        
        internal bool IsReady { get; set; } 

        internal bool Cancel { get; set; }

        internal SystemStates State { get; set; } 
    }
}
