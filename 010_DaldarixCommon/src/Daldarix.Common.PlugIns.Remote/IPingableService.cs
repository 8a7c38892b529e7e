using System.ServiceModel;

namespace Daldarix.Common.PlugIns.Remote
{
    /// <summary>
    /// A service of the plug-in host that a client can check for life.
    /// </summary>
    [ServiceContract]
    public interface IPingableService
    {
        /// <summary>
        /// Answers with the service's own tick count.
        /// </summary>
        [OperationContract]
        long Ping(long tickCount);
    }
}
