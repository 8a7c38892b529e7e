namespace Daldarix.Common.Interfaces.Licensing
{
    /// <summary>
    /// The licence service an application asks for its licence at start.
    /// </summary>
    public interface ILicenseService
    {
        /// <summary>
        /// Asks for a licence of the application; null when the service refuses.
        /// </summary>
        ILicense RequestLicense(global::System.Guid applicationGuid);
    }
}
