using System;

namespace Daldarix.Common.Base.Events
{
    /// <summary>
    /// Event data naming the item the event is about.
    /// </summary>
    public class ItemEventArgs<T> : EventArgs
    {
        public T Item { get; set; }
    }
}
