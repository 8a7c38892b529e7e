using System;

namespace Daldarix.Common.Base.Renderer
{
    /// <summary>
    /// The render cluster connection changed; the error code tells why when it failed.
    /// </summary>
    public class ClusterStatusEventArgs : EventArgs
    {
        public ClusterStatusEventArgs(RendererErrorCodeEnum errorCode)
        {
        }
    }
}
