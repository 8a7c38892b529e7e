using global::System;

namespace Daldarix.Common.Interfaces.Asset
{
    /// <summary>
    /// A failure that spoils one result (a thumbnail, a preview) but not the application.
    /// </summary>
    public class MinorApplicationException : Exception
    {
        public MinorApplicationException(string message)
            : base(message)
        {
        }
    }
}
