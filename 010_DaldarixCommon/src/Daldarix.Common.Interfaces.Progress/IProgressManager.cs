namespace Daldarix.Common.Interfaces.Progress
{
    /// <summary>
    /// Starts progress jobs shown to the user; a job ends when its state is disposed.
    /// </summary>
    public interface IProgressManager
    {
        IProgressState CreateJob(string description, ProgressCategories category);
    }
}
