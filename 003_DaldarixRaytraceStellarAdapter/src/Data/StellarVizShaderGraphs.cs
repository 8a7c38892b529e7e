/*
 * Names a collection type for ShaderGraph items, adding no members.
 */
using Daldarix.Common.Base.Collections;
using Daldarix.Common.Interfaces.Raytrace.Data;

namespace Daldarix.Raytrace.Stellar.Adapter.Data
{
    public class StellarVizShaderGraphs : VizCollection<ShaderGraph>
    {
    }
}
