// Stand-in for the embedded-browser plug-in (an outside wrapper of a browser engine): it only implements
// its contract.
using Daldarix.Common.Interfaces.DsCefWrapper;

namespace DsCefWrapper
{
    /// <summary>
    /// The embedded-browser plug-in.
    /// </summary>
    public class CefApplication : ICefApplication
    {
    }
}
