/*
 * Collection of Image entries, adding nothing to VizCollection.
 */
using Daldarix.Common.Base.Collections;
using Daldarix.Common.Interfaces.Raytrace.Data;

namespace Daldarix.Raytrace.Stellar.Adapter.Data;

public class StellarVizImages : VizCollection<Image>
{
}
