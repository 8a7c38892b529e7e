namespace Daldarix.Common.Interfaces
{
    /// <summary>
    /// Hands out names that no one else has been given.
    /// </summary>
    public interface IUniqueNamer
    {
        /// <summary>
        /// The name, made unique (for example with a number appended).
        /// </summary>
        string MakeUnique(string name);
    }
}
