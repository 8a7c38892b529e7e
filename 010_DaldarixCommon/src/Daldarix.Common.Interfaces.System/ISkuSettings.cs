namespace Daldarix.Common.Interfaces.System
{
    /// <summary>
    /// The strings and addresses of a product SKU.
    /// </summary>
    public interface ISkuSettings
    {
        string ProductSkuFullName { get; }
        global::System.Uri ProductAboutScreenBackgroundSource { get; set; }
        global::System.Uri ProductTutorialSource { get; }

        /// <summary>
        /// The file that describes the latest build, for the update check.
        /// </summary>
        global::System.Uri ProductBuildUpdateInfoUri { get; }

        string HelpUrl { get; }
    }
}
