namespace Daldarix.Common.Interfaces.Progress
{
    /// <summary>
    /// The kind of work a progress job reports.
    /// </summary>
    public enum ProgressCategories
    {
        Network
    }
}
