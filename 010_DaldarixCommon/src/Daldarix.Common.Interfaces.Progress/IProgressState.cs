namespace Daldarix.Common.Interfaces.Progress
{
    /// <summary>
    /// The progress of one job, split into tasks; a task counts as done when it is disposed.
    /// </summary>
    public interface IProgressState
    {
        /// <summary>
        /// A task that takes the given share of the job.
        /// </summary>
        ProgressTask CreateTask(float weight, string description = null);

        /// <summary>
        /// A task that is step <paramref name="step"/> of <paramref name="steps"/> equal steps.
        /// </summary>
        ProgressTask CreateTask(int step, int steps);
    }
}
