/*
 * Collection of groups keyed by name; a group with a null name is skipped rather than added.
 */
using Daldarix.Common.Base.Collections;
using Daldarix.Common.Base.Diagnostics;

namespace Daldarix.Raytrace.Stellar.Adapter.Data;

public class StellarVizGroups : VizCollection<StellarVizGroup>
{
    private static readonly ILog log = LogManager.GetLogger("Stellar");

    public void AddGroup(StellarVizGroup group)
    {
        if (group.Name == null)
            return;

        Add(group.Name, group, log);
    }
}
