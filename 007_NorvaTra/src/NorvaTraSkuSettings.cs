/*
 * Fixed SKU metadata: a constant product name, tutorial, help and build-update locations, and a
 * settable about-screen background that starts null.
 */
using System;
using Daldarix.Common.Interfaces.System;

namespace NorvaTra
{
    public class NorvaTraSkuSettings : ISkuSettings
    {
        public NorvaTraSkuSettings()
        {
        }

        #region Implementation of ISkuSettings

        public string ProductSkuFullName { get { return "SOLIDWORKS Visualize"; } }
        public Uri ProductAboutScreenBackgroundSource { get; set; }
        private readonly Uri _productTutorialSource = new Uri("http://vendor.example/Pro/tutorials");
        public Uri ProductTutorialSource { get { return _productTutorialSource; } }
        /// <summary>
        /// The build-update address ends in 64 or 32, depending on whether the process uses 8-byte
        /// pointers.
        /// </summary>
        private readonly Uri _productBuildUpdateInfoUri = new Uri(string.Format("http://www.vendor.example/buildinfo/Pro12-{0}.xml", (IntPtr.Size == 8) ? "64" : "32"));
        public Uri ProductBuildUpdateInfoUri { get { return _productBuildUpdateInfoUri; } }
        private readonly string _helpUrl = @"http://documentation.vendor.example";
        public string HelpUrl { get { return _helpUrl; } }

        #endregion
    }
}
