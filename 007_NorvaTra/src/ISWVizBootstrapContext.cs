using Daldarix.Common.AppFramework.Contexts;
using Daldarix.Common.Asset.Asset;
using Daldarix.ObjectPanarchy.Panarchy.Attributes;
using Daldarix.Common.Interfaces.System;
using Daldarix.Rendering.ApplicationLayer.Contexts;

namespace NorvaTra
{
    /// <summary>
    /// The single NorvaTraProductSettings property is declared as the provider of IProductSettings,
    /// IRenderingProductSettings and IComposerProductSettings.
    /// </summary>
    public interface ISWVizBootstrapContext : IMainBootstrapContext, IAssetBootstrapContext, IAppFrameworkBootstrapContext, IAppFrameworkBootstrapContextCommon
    {
        /// <summary>
        /// Returns the product settings
        /// </summary>
        [Provides(typeof(IProductSettings))]
        [Provides(typeof(IRenderingProductSettings))]
        [Provides(typeof(IComposerProductSettings))]
        NorvaTraProductSettings NorvaTraProductSettings { get; }
    }
}
