// Stand-in for the agent's timer wrapper and its factory: an ISystemThreadingTimer over
// System.Threading.Timer, created disabled, whose callback raises FireHandler.
using System;
using System.Threading;

namespace Torritix.Remediation.Agent.Common.MicrosoftWrappers
{
    public class SystemThreadingTimer : ISystemThreadingTimer
    {
        private readonly Timer _timer;

        public SystemThreadingTimer()
        {
            _timer = new Timer(state => FireHandler?.Invoke(state, new SystemThreadingTimerEventArgs()),
                null, Timeout.InfiniteTimeSpan, Timeout.InfiniteTimeSpan);
        }

        public event EventHandler<SystemThreadingTimerEventArgs> FireHandler;

        public bool Change(TimeSpan dueTime, TimeSpan period)
        {
            return _timer.Change(dueTime, period);
        }
    }

    public class SystemThreadingTimerFactory : ISystemThreadingTimerFactory
    {
        public ISystemThreadingTimer Create()
        {
            return new SystemThreadingTimer();
        }
    }
}
