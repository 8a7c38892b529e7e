/*
 * Collection of IES profile strings, adding nothing to VizCollection.
 */
using Daldarix.Common.Base.Collections;

namespace Daldarix.Raytrace.Stellar.Adapter.Data;

public class StellarVizIesProfiles : VizCollection<string>
{
}
