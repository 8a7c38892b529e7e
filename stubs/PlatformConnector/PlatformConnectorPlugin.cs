// Stand-in for the platform connector plug-in (an outside add-in): it only implements its contract.
using Daldarix.Exchange._3DExperience;

namespace Daldarix.PlatformConnector
{
    /// <summary>
    /// The platform connector plug-in.
    /// </summary>
    public class PlatformConnectorPlugin : IPowerByConnectorPlugin
    {
    }
}
