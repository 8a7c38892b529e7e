/*
 * Collects scene instances keyed by their name, passing the shared "Stellar" logger to the
 * collection's Add.
 */
using Daldarix.Common.Base.Collections;
using Daldarix.Common.Base.Diagnostics;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Interfaces.Raytrace.Data;
using Daldarix.Raytrace.Stellar.Adapter.Utilities;

namespace Daldarix.Raytrace.Stellar.Adapter.Data;

public class StellarVizInstances : VizCollection<StellarVizInstance>
{
    private static readonly ILog log = LogManager.GetLogger("Stellar");

    public void AddInstance(StellarVizInstance instance)
    {
        // An instance without a name is skipped silently and never stored.
        if (instance.Name == null)
        {
            return;
        }

        Add(instance.Name, instance, log);
    }
}
