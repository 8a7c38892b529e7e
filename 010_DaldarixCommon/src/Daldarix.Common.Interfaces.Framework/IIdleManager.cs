using global::System.Windows.Threading;

namespace Daldarix.Common.Interfaces.Framework
{
    /// <summary>
    /// Calls the registered observers whenever the UI dispatcher is idle at their priority.
    /// </summary>
    public interface IIdleManager
    {
        void RegisterIdleObserver(IIdleObserver observer, DispatcherPriority priority);

        /// <summary>
        /// The priority must be the one the observer was registered with.
        /// </summary>
        void UnregisterIdleObserver(IIdleObserver observer, DispatcherPriority priority);
    }
}
