namespace Daldarix.Common.Interfaces
{
    /// <summary>
    /// Gives the loaded plug-in of a kind, if there is one.
    /// </summary>
    public interface IMiscPluginManager<T>
    {
        bool IsPluginAvailable { get; }

        T Plugin { get; }
    }
}
