using System;

namespace Daldarix.Common.Asset.Asset
{
    /// <summary>
    /// An image asset loaded from a URI (usually a file).
    /// </summary>
    public class UriImageHandle : ImageHandle
    {
        public UriImageHandle()
        {
        }

        public UriImageHandle(Uri uri)
        {
            Uri = uri;
        }

        public Uri Uri { get; set; }
    }
}
