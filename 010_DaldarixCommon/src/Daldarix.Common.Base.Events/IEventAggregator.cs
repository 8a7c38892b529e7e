namespace Daldarix.Common.Base.Events
{
    /// <summary>
    /// Hub through which loosely coupled parts exchange events.
    /// </summary>
    public interface IEventAggregator
    {
    }
}
