namespace Daldarix.Common.Interfaces.DsCefWrapper
{
    /// <summary>
    /// The contract of the embedded-browser plug-in.
    /// </summary>
    public interface ICefApplication
    {
    }
}
