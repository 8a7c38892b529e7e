namespace Daldarix.Common.Interfaces.Framework
{
    /// <summary>
    /// Work done while the UI is idle.
    /// </summary>
    public interface IIdleObserver
    {
        void OnIdle();
    }
}
