using global::System;

namespace Daldarix.Common.Interfaces.Progress
{
    /// <summary>
    /// A progress state that no user sees: for work done without a progress job.
    /// </summary>
    public class DummyProgressState : IProgressState, IDisposable
    {
        public ProgressTask CreateTask(float weight, string description = null)
        {
            return new ProgressTask(weight, description);
        }

        public ProgressTask CreateTask(int step, int steps)
        {
            return new ProgressTask(1f / steps, null);
        }

        public void Dispose()
        {
        }
    }
}
