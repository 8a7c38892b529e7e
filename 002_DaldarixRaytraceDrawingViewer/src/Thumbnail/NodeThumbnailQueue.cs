/*
 * Collects data models that need thumbnails and builds them one at a time when the application is
 * idle, then stores each result and raises a completion or failure event. Each model passed in is
 * first mapped from its animation form to its document form, and a model already in the queue is
 * not added again. The first item to enter an empty queue registers this object with the idle
 * manager, and the dequeue that empties the queue unregisters it. On idle, the queue either starts
 * a one-shot timer that builds one thumbnail off the UI thread, or builds thumbnails inline within
 * a small time budget. Results are always handed back to the WPF dispatcher, where the thumbnail
 * store is updated and the events are raised.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Timers;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Daldarix.Common.Base;
using Daldarix.Common.Base.Diagnostics;
using Daldarix.Common.Base.Events;
using Daldarix.Common.Base.ExtensionMethods;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.DataProvider;
using Daldarix.Common.DataModel.Interfaces;
using Daldarix.Common.Interfaces.Framework;
using Daldarix.Common.Interfaces.Progress;
using Daldarix.Common.Interfaces.Thumbnail;
using Daldarix.Presentation.BasicControls;

namespace Daldarix.Raytrace.Drawing.Viewer.Thumbnail
{
    public class NodeThumbnailQueue : IThumbnailQueue<IBaseDataModel>, IIdleObserver, IDisposable
    {
        private static readonly ILog log = LogManager.GetLogger();
        private readonly IThumbnailBuilder<IBaseDataModel> nodeThumbnailBuilder;
        private readonly IProjectPackageDataStoreProvider projectDataStoreProvider;
        private readonly IProgressManager progressManager;

        /// <summary>
        /// Pending models, already mapped to their document form; items leave in the order they
        /// were added.
        /// </summary>
        private readonly ConcurrentQueue<IBaseDataModel> queue = new ConcurrentQueue<IBaseDataModel>();

        private readonly IIdleManager idleManager;
        private readonly IAnimationDataProvider animationDataProvider;
        /// <summary>
        /// Held for the whole of one build, so only one thumbnail is built at a time, whether the
        /// call comes from the timer thread or from the idle loop.
        /// </summary>
        private readonly object _lock = new object();
        /// <summary>
        /// Covers each enqueue or dequeue together with the idle registration that goes with it, so
        /// the count check and the register or unregister call see the same queue state.
        /// </summary>
        private readonly object _queueLock = new object();
        /// <summary>
        /// The timer also acts as the mode flag: when it is null, thumbnails are built
        /// synchronously on idle.
        /// </summary>
        private Timer timer;

        public NodeThumbnailQueue(
            IProgressManager progressManager,
            IIdleManager idleManager,
            IProjectPackageDataStoreProvider projectDataStoreProvider,
            IThumbnailBuilder<IBaseDataModel> nodeThumbnailBuilder,
            IAnimationDataProvider animationDataProvider)
        {
            this.idleManager = idleManager;
            this.animationDataProvider = animationDataProvider;
            this.projectDataStoreProvider = projectDataStoreProvider;
            this.nodeThumbnailBuilder = nodeThumbnailBuilder;
            this.progressManager = progressManager;
            UseBackgroundRender = true;
        }

        public event EventHandler<ItemEventArgs<IBaseDataModel>> ThumbnailBuildComplete;

        public event EventHandler<ItemEventArgs<IBaseDataModel>> ThumbnailBuildFailed;

        public bool IsQueued(IBaseDataModel baseDataModel)
        {
            // Falls back to the model itself when the provider has no mapping, so animation and
            // document forms of the same model are treated as one entry.
            var dm = animationDataProvider.GetMappedDataModelAnimationToDocument(baseDataModel) ?? baseDataModel;
            return queue.Contains(dm);
        }

        public bool QueueThumbnail(IBaseDataModel baseDataModel)
        {
            var dm = animationDataProvider.GetMappedDataModelAnimationToDocument(baseDataModel) ?? baseDataModel;

            // The check runs outside _queueLock, so the duplicate test and the enqueue are
            // separate steps.
            if (IsQueued(dm))
            {
                return false;
            }

            lock (_queueLock)
            {
                queue.Enqueue(dm);

                // A count of 1 means the queue was empty just before, so idle notifications are
                // requested once per non-empty period instead of on every add.
                if (queue.Count == 1)
                {
                    idleManager.RegisterIdleObserver(this, UseBackgroundRender ? DispatcherPriority.ApplicationIdle : DispatcherPriority.ContextIdle);
                }
            }

            return true;
        }

        private void DoNextThumbnail()
        {
            // While a drag-and-drop is in progress, nothing is dequeued and the item waits for a
            // later idle or timer call.
            if (DragDropController.Instance.DragDropInProgress)
            {
                return;
            }

            // This does not wait. A caller that finds a build already running returns at once and
            // leaves the queue untouched.
            if (!System.Threading.Monitor.TryEnter(_lock))
            {
                return;
            }

            IBaseDataModel dataModel = null;

            lock (_queueLock)
            {
                // If the queue is empty, dataModel stays null and the early exit below releases
                // _lock.
                if (queue.TryPeek(out var _tempDataModel))
                {
                    queue.TryDequeue(out dataModel);

                    // Mirrors the registration in QueueThumbnail and uses the same priority
                    // choice, so the observer is removed from the same list it joined.
                    if (queue.IsEmpty)
                    {
                        idleManager.UnregisterIdleObserver(this, UseBackgroundRender ? DispatcherPriority.ApplicationIdle : DispatcherPriority.ContextIdle);
                    }
                }
            }

            if (dataModel == null)
            {
                System.Threading.Monitor.Exit(_lock);
                return;
            }

            try
            {
                var image = BuildThumbnail(dataModel);

                // A null image counts as a failure just like an exception, and both are reported
                // through the dispatcher because this may run on a timer thread.
                if (image == null)
                {
                    Application.Current.Dispatcher.BeginInvoke(new Action<IBaseDataModel>(DoThumbnailFail), dataModel);
                }
                else
                {
                    Application.Current.Dispatcher.BeginInvoke(new Action<IBaseDataModel, BitmapSource>(DoThumbnailComplete), dataModel, image);
                }
            }
            catch (Exception e)
            {
                Log.Debug(e.ToString());
                Application.Current.Dispatcher.BeginInvoke(new Action<IBaseDataModel>(DoThumbnailFail), dataModel);
            }
            finally
            {
                System.Threading.Monitor.Exit(_lock);
            }
        }

        /// <summary>
        ///     Whether thumbnails are built on a background timer instead of synchronously on idle.
        /// </summary>
        /// <value>
        ///     The use background rendering.
        /// </value>
        public bool UseBackgroundRender
        {
            // Background mode is on by default because the constructor sets this property to true.
            get => timer != null;
            set
            {
                if (value)
                {
                    if (timer != null)
                    {
                        return;
                    }

                    timer = new Timer();
                    timer.Elapsed += OnTimer;
                    // One-shot. After Elapsed fires, the timer stops, and OnIdle restarts it on
                    // the next idle notification if work remains.
                    timer.AutoReset = false;
                    timer.Interval = 1;
                }
                else
                {
                    if (timer == null)
                    {
                        return;
                    }

                    timer.Stop();
                    timer.Dispose();
                    timer = null;
                }
            }
        }

        private void OnTimer(object sender, EventArgs e)
        {
            log.DebugFormat("Generating thumbnail...");

            DoNextThumbnail();

            // In background mode, each timer tick builds at most one thumbnail.
            if (queue.IsEmpty)
            {
                timer.Stop();
            }
        }

        #region IIdleObserver Members

        public void OnIdle()
        {
            if (queue.IsEmpty)
            {
                return;
            }

            if (UseBackgroundRender)
            {
                // If the timer is already enabled, a tick is pending and is not restarted.
                if (!timer.Enabled)
                {
                    log.DebugFormat("Beginning background thread");
                    timer.Interval = 1;
                    timer.Start();
                }
            }
            else
            {
                // In synchronous mode, builds run for roughly 25 ms per idle call. If each build
                // takes 10 ms, builds start at 0, 10 and 20 ms, and the loop stops at 30 ms.
                var now = DateTime.Now;

                while ((DateTime.Now - now).TotalMilliseconds < 25 && !queue.IsEmpty)
                {
                    DoNextThumbnail();
                }
            }
        }

        #endregion

        public void Flush()
        {
            if (!queue.IsEmpty)
            {
                idleManager.UnregisterIdleObserver(this, UseBackgroundRender ? DispatcherPriority.ApplicationIdle : DispatcherPriority.ContextIdle);
            }

            // One item is dequeued per enumerated element. Any build already in progress still
            // finishes and reports its result.
            queue.ForEach(q => queue.TryDequeue(out var _tempDataModel));
        }

        private BitmapSource BuildThumbnail(
            IBaseDataModel dataModel)
        {
            return nodeThumbnailBuilder.BuildThumbnail(
                dataModel,
                new DummyProgressState());
        }

        public void DoThumbnailComplete(
            IBaseDataModel baseDataModel,
            BitmapSource result)
        {
            // Without a thumbnail store, the result is dropped and ThumbnailBuildComplete is not
            // raised.
            if (projectDataStoreProvider.ProjectDataStore.ThumbnailStore == null)
            {
                return;
            }

            projectDataStoreProvider.ProjectDataStore.ThumbnailStore.UpdateValue(baseDataModel, result);

            ThumbnailBuildComplete?.Invoke(
                    this,
                    new ItemEventArgs<IBaseDataModel> { Item = baseDataModel });
        }

        public void DoThumbnailFail(
            IBaseDataModel baseDataModel)
        {
            ThumbnailBuildFailed?.Invoke(
                    this,
                    new ItemEventArgs<IBaseDataModel> { Item = baseDataModel });
        }

        #region IDisposable Support

        private bool _disposedValue = false;
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposedValue)
            {
                if (disposing)
                {
                    // Only the timer is released here. The idle registration is left as it was.
                    timer?.Dispose();
                }

                _disposedValue = true;
            }
        }
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
