namespace Daldarix.Common.Interfaces.System
{
    /// <summary>
    /// What a product's licence decides about rendering.
    /// </summary>
    public interface IRenderingSettings
    {
        /// <summary>
        /// True when rendering runs under a trial licence.
        /// </summary>
        bool IsTrial { get; }

        /// <summary>
        /// The limit the licence puts on rendering; 0 for none.
        /// </summary>
        int RenderLimit { get; }
    }
}
