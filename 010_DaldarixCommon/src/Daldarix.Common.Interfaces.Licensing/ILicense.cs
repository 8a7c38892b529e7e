namespace Daldarix.Common.Interfaces.Licensing
{
    /// <summary>
    /// A licence granted by the licence service.
    /// </summary>
    public interface ILicense
    {
        bool IsTrialLicense { get; }
        LicenseFlavor LicenseFlavor { get; }

        /// <summary>
        /// True for a licence of the platform edition, which needs the platform plug-ins.
        /// </summary>
        bool Is3DxWorks { get; }
    }

    /// <summary>
    /// The product flavour a licence grants.
    /// </summary>
    public enum LicenseFlavor
    {
        Daldarix_Pro,
        Daldarix_Standard
    }
}
