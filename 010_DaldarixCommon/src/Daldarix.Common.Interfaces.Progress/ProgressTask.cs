using global::System;

namespace Daldarix.Common.Interfaces.Progress
{
    /// <summary>
    /// One task of a progress job: its share of the job and how far it has got (0 to 1). Disposing
    /// it completes it.
    /// </summary>
    public class ProgressTask : IDisposable
    {
        public ProgressTask(float weight, string description)
        {
        }

        public float Progress { get; private set; }

        public bool IsCompleted { get; private set; }

        /// <summary>
        /// When set, the descriptions of the task's own sub-steps are not shown, only its own.
        /// </summary>
        public bool SuppressSubtaskDescriptions { get; set; }

        /// <summary>
        /// Sets the fraction done, clamped to 0..1.
        /// </summary>
        public void SetProgress(float progress)
        {
            Progress = Math.Max(0f, Math.Min(1f, progress));
        }

        public void Dispose()
        {
            Progress = 1f;
            IsCompleted = true;
        }
    }
}
