using global::System;
using global::System.Collections.Generic;
using global::System.Linq;

namespace Daldarix.Common.Interfaces.Progress
{
    /// <summary>
    /// A running progress job: its tasks and how far they have got together.
    /// </summary>
    public class ProgressState : IProgressState, IDisposable
    {
        private readonly ProgressManager manager;
        private readonly List<ProgressTask> tasks = new List<ProgressTask>();

        internal ProgressState(string description, ProgressCategories category, ProgressManager manager)
        {
            Description = description;
            Category = category;
            this.manager = manager;
        }

        public string Description { get; }

        public ProgressCategories Category { get; }

        /// <summary>
        /// The tasks' progress weighted by their shares (0 to 1).
        /// </summary>
        public float Progress
        {
            get
            {
                lock (tasks)
                {
                    float weights = tasks.Sum(t => t.Weight);
                    return weights > 0f ? tasks.Sum(t => t.Weight * t.Progress) / weights : 0f;
                }
            }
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
            return CreateTask(1f / steps);
        }

        public void Dispose()
        {
            manager.Remove(this);
        }
    }
}
