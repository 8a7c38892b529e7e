namespace Daldarix.Common.Base.Events
{
    /// <summary>
    /// The default event hub.
    /// </summary>
    public class EventAggregator : IEventAggregator
    {
    }
}
