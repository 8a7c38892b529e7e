/*
 * Read-only feature flags: one trial flag and fifteen Supports flags, all with getters only, so an
 * implementation fixes each value and callers can only read it.
 */
namespace Daldarix.Common.Interfaces.System
{
    /// <summary>
    /// The optional features a product has, as its licence decides.
    /// </summary>
    public interface IFeatureSettings
    {
        /// <summary>
        /// This trial flag is separate from IRenderingSettings.IsTrial and
        /// IProductSettings.InTrialMode, and nothing here ties the three values together.
        /// </summary>
        bool IsTrial { get; }
        bool SupportsAnimation { get; }
        bool SupportsPro { get; }
        bool SupportsDrive { get; }
        bool SupportsRTT { get; }
        bool SupportsConfigurations { get; }
        bool SupportsLights { get; }
        bool SupportsZoom { get; }
        bool SupportsWheelBuilding { get; }
        bool SupportsTurntablePresentation { get; }
        bool SupportsClusterRendering { get; }
        bool SupportsCameraMatching { get; }
        bool SupportsAutomobileModes { get; }
        bool SupportsPhysics { get; }
        bool SupportsPowerboostRendering { get; }
        bool SupportsPlatform { get; }
    }
}
