using global::System.Collections.Generic;
using Daldarix.Common.Interfaces.Licensing;

namespace Daldarix.Common.Interfaces.System
{
    /// <summary>
    /// What a product is and what its licence grants.
    /// </summary>
    public interface IProductSettings
    {
        string PublisherName { get; }
        string ProductName { get; }

        /// <summary>
        /// The flavour the licence grants; null until a licence is set.
        /// </summary>
        string ProductFlavour { get; }

        ILicense License { get; }

        /// <summary>
        /// The installed products that work with this one.
        /// </summary>
        List<IProductSettings> RelatedProducts { get; }

        bool InTrialMode { get; }
        string ExeName { get; }

        /// <summary>
        /// Sets the licence acquired at start (null when none was granted) and what it grants.
        /// </summary>
        void SetAcquiredLicense(ILicense acquiredLicenses);

        IRenderingSettings RenderingSettings { get; }
        string DefaultContentFolderName { get; }
    }

    /// <summary>
    /// Product settings with SKU strings and addresses.
    /// </summary>
    public interface ISkuProductSettings
    {
        ISkuSettings SkuSettings { get; }
    }

    /// <summary>
    /// Product settings with feature flags.
    /// </summary>
    public interface IFeatureProductSettings
    {
        IFeatureSettings FeatureSettings { get; }
    }

    /// <summary>
    /// The product settings of a rendering product.
    /// </summary>
    public interface IRenderingProductSettings : IProductSettings, ISkuProductSettings, IFeatureProductSettings
    {
    }

    /// <summary>
    /// The product settings of a composing (scene-building) rendering product.
    /// </summary>
    public interface IComposerProductSettings : IRenderingProductSettings
    {
    }
}
