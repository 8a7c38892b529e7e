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
    }
}
