using Daldarix.Common.Interfaces.Raytrace;

namespace LANLETRA.ProRender.Adapter
{
    /// <summary>
    /// A tile splitter for the ProRender backend.
    /// </summary>
    internal class RprTileSplitter : ATileSplitter
    {
        /// <summary>
        /// The splitter is built with a fixed value of 2 and both flags off.
        /// </summary>
        internal RprTileSplitter() :
            base(2, false, false)
        {
        }
    }
}
