/*
 * A tile splitter that only passes the fixed arguments 2, false, false to ATileSplitter.
 */
using Daldarix.Common.Interfaces.Raytrace;

namespace Daldarix.Raytrace.Stellar.Adapter.Api
{
    internal class StellarVizTileSplitter : ATileSplitter
    {
        internal StellarVizTileSplitter() : base(2, false, false)
        {
        }
    }
}
