/*
 * Tracks one progress job made by ProgressManager.CreateJob. Tasks made on it are kept in a list
 * under a lock. Disposing the job removes it from its manager's job list, under the manager's own
 * lock.
 */
using global::System;
using global::System.Collections.Generic;

namespace Daldarix.Common.Interfaces.Progress
{
    /// <summary>
    /// A running progress job and its tasks.
    /// </summary>
    public class ProgressState : IProgressState, IDisposable
    {
        private readonly ProgressManager manager;
        private readonly List<ProgressTask> tasks = new List<ProgressTask>();

        internal ProgressState(string description, ProgressCategories category, ProgressManager manager)
        {
            this.manager = manager;
        }

        public ProgressTask CreateTask(float weight, string description = null)
        {
            var task = new ProgressTask(weight, description);
            lock (tasks)
            {
                tasks.Add(task);
            }
            return task;
        }

        public ProgressTask CreateTask(int step, int steps)
        {
            // Each step gets an equal share of 1/steps, so 4 steps give 0.25 each; the step number
            // does not change the weight, and steps of 0 gives an infinite weight because float
            // division does not throw.
            return CreateTask(1f / steps);
        }

        public void Dispose()
        {
            manager.Remove(this);
        }
    }
}
