/*
 * Runs batches of actions either on one dedicated worker thread fed through a bounded queue, or
 * directly on the caller's thread when async is false. In both modes batches run in the order they
 * are enqueued. Dispose stops new batches, waits for the queued ones to finish, then disposes
 * State.
 */
using LANLETRA.ProRender.Common;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;

namespace LANLETRA.ProRender.Adapter
{
    internal class RprRenderLoop : Disposable
    {
        private readonly Thread _thread;
        private readonly BlockingCollection<IEnumerable<Action>> _actions;

        public RprTransactionState State { get; }

        public RprRenderLoop(RprTransactionState state, bool async)
        {
            State = state;

            if (async)
            {
                // Holds at most 5120 batches; Add blocks the caller while the queue is full.
                _actions = new BlockingCollection<IEnumerable<Action>>(5120);
                _thread = new Thread(Loop);
                _thread.Start();
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (_thread != null)     // Thread handle is null in synchronous mode
                {
                    // CompleteAdding lets the worker's loop finish once the queue is drained, so
                    // Join returns only after every queued batch has run.
                    _actions.CompleteAdding();
                    _thread.Join();
                    _actions.Dispose();
                }

                // State is disposed only after the worker has stopped, so no queued action is
                // still using it.
                State.Dispose();
            }

            base.Dispose(disposing);
        }

        private void Loop()
        {
            // Blocks while the queue is empty and ends when adding is complete and nothing is
            // left.
            foreach (IEnumerable<Action> scene in _actions.GetConsumingEnumerable())
            {
                foreach (Action action in scene)
                {
                    action();
                }
            }
        }

        public void EnqueueAction(Action action)
        {
            EnqueueActions(new List<Action> { action });
        }

        public void EnqueueActions(IEnumerable<Action> actions)
        {
            if (_thread != null)
            {
                // The batch is stored as given, so a lazy enumerable is enumerated later on the
                // worker thread.
                _actions.Add(actions);
            }
            else
            {
                foreach(Action action in actions)
                {
                    action();       // Invoke synchronously 
                }
            }
        }
    }
}
