using global::System.Collections.Generic;

namespace Daldarix.Common.Interfaces.Progress
{
    /// <summary>
    /// Keeps the running progress jobs; a job leaves the list when its state is disposed.
    /// </summary>
    public class ProgressManager : IProgressManager
    {
        private readonly List<ProgressState> jobs = new List<ProgressState>();

        public IProgressState CreateJob(string description, ProgressCategories category)
        {
            var job = new ProgressState(description, category, this);
            lock (jobs)
            {
                jobs.Add(job);
            }
            return job;
        }

        internal void Remove(ProgressState job)
        {
            lock (jobs)
            {
                jobs.Remove(job);
            }
        }
    }
}
