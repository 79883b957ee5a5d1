// Stand-in for the agent's System.Threading.Timer wrapper types
// (Torritix.Remediation.Agent.Common.MicrosoftWrappers), which can't be had here: only the members
// this library calls.
using System;

namespace Torritix.Remediation.Agent.Common.MicrosoftWrappers
{
    public class SystemThreadingTimerEventArgs : EventArgs
    {
    }

    public interface ISystemThreadingTimer
    {
        event EventHandler<SystemThreadingTimerEventArgs> FireHandler;
        bool Change(TimeSpan dueTime, TimeSpan period);
    }

    public interface ISystemThreadingTimerFactory
    {
        ISystemThreadingTimer Create();
    }
}
