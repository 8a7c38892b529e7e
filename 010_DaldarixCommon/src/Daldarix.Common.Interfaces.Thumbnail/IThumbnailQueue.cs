using global::System;
using Daldarix.Common.Base.Events;

namespace Daldarix.Common.Interfaces.Thumbnail
{
    /// <summary>
    /// Builds the previews of queued items in the background, one at a time.
    /// </summary>
    public interface IThumbnailQueue<T>
    {
        event EventHandler<ItemEventArgs<T>> ThumbnailBuildComplete;

        event EventHandler<ItemEventArgs<T>> ThumbnailBuildFailed;

        /// <summary>
        /// Builds on a background timer instead of in idle time on the UI thread.
        /// </summary>
        bool UseBackgroundRender { get; set; }

        /// <summary>
        /// False when the item is already queued.
        /// </summary>
        bool QueueThumbnail(T item);

        bool IsQueued(T item);

        /// <summary>
        /// Drops every queued item.
        /// </summary>
        void Flush();
    }
}
