using System;
using System.Collections.Generic;
using System.Windows.Threading;
using Daldarix.Common.Interfaces.Framework;

namespace Daldarix.Rendering.ApplicationLayer
{
    /// <summary>
    /// Calls each registered observer whenever the dispatcher of the thread that registered it has no
    /// work above the observer's priority, until it is unregistered.
    /// </summary>
    public class IdleManager : IIdleManager
    {
        private readonly Dictionary<(IIdleObserver, DispatcherPriority), DispatcherTimer> timers = new Dictionary<(IIdleObserver, DispatcherPriority), DispatcherTimer>();

        public void RegisterIdleObserver(IIdleObserver observer, DispatcherPriority priority)
        {
            if (!timers.ContainsKey((observer, priority)))
            {
                timers[(observer, priority)] = new DispatcherTimer(TimeSpan.Zero, priority, (sender, e) => observer.OnIdle(), Dispatcher.CurrentDispatcher);
            }
        }

        public void UnregisterIdleObserver(IIdleObserver observer, DispatcherPriority priority)
        {
            if (timers.TryGetValue((observer, priority), out var timer))
            {
                timer.Stop();
                timers.Remove((observer, priority));
            }
        }
    }
}
