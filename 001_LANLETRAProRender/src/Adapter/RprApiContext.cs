using LANLETRA.ProRender.Common;
using LANLETRA.ProRender.RadeonProRender;
using LANLETRA.ProRender.RprPp;

namespace LANLETRA.ProRender.Adapter
{
    /// <summary>
    /// Context to maintain all API-related data.
    /// Each render owns its own context for 
    /// full thread safety (FireRender's design)
    /// </summary>
    internal class RprApiContext : Disposable
    {
        public string Name { get; }

        public RprContext Rpr { get; }

        public RprPpContext RprPp { get; }

        public RprLogger Logger { get; }

        public RprApiContext(string name, RprContext rpr, RprPpContext rprpp)
        {
            Name = name;
            Rpr = rpr;
            RprPp = rprpp;
            // The logger takes the context name, so each render logs under its own name.
            Logger = new RprLogger(name);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Both engine contexts are owned here and released when this context is disposed.
                Rpr.Dispose();
                RprPp.Dispose();
            }

            base.Dispose(disposing);
        }
    }
}
