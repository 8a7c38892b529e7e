using Daldarix.Common.Base.Collections;
using Daldarix.Common.Base.Diagnostics;
using Daldarix.Common.Base.Extensions;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Graphics.Extension;
using Daldarix.Common.Interfaces.Raytrace.Data;
using Daldarix.Components._3D.Primitives.Extensions;
using Daldarix.Raytrace.Stellar.Adapter.Utilities;
using Daldarix.Raytrace.Stellar.Helpers;
using Daldarix.UDrive.Common.Raytrace.Extension;
using ITransform = Daldarix.Common.Base.Types.ITransform;

namespace Daldarix.Raytrace.Stellar.Adapter.Data;

/// <summary>
/// Instances keyed by name; the shared log is handed to the collection's Add, which can report
/// there on that name.
/// </summary>
public class StellarVizInstances : VizCollection<StellarVizInstance>
{
    private static readonly ILog log = LogManager.GetLogger("Stellar");

    public void AddInstance(StellarVizInstance instance)
    {
        // An instance without a name cannot be keyed, so it is dropped silently and nothing is
        // logged.
        if (instance.Name == null)
        {
            return;
        }

        Add(instance.Name, instance, log);
    }
}
