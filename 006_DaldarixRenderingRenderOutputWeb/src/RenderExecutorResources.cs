using System.IO;
using System.Reflection;

namespace Daldarix.Rendering.RenderOutputWebResources
{
    /// <summary>
    /// Provides access to embedded web resources used in the rendering output.
    /// </summary>
    public static class RenderExecutorResources
    {
        /// <summary>
        /// Gets the custom 360 web application resource.
        /// </summary>
        public static Stream Custom360Zip
        {
            // Each get opens a new stream from the manifest, so the caller owns and must dispose
            // it. GetManifestResourceStream returns null when the name does not match an embedded
            // resource exactly.
            get => Assembly.GetExecutingAssembly().GetManifestResourceStream("RenderOutputWebResources.Resources.Custom360.zip");
        }

        /// <summary>
        /// Gets the 360 panolens web application resource.
        /// </summary>
        public static Stream PanolensZip
        {
            get => Assembly.GetExecutingAssembly().GetManifestResourceStream("RenderOutputWebResources.Resources.Panolens.zip");
        }

        /// <summary>
        /// Gets the Dsxm web application archive.
        /// </summary>
        public static Stream DsxmZip
        {
            get => Assembly.GetExecutingAssembly().GetManifestResourceStream("RenderOutputWebResources.Resources.Dsxm.zip");
        }

        /// <summary>
        /// Gets the manifest JSON for the Dsxm application as a separate resource.
        /// </summary>
        public static Stream DsxmManifest
        {
            get => Assembly.GetExecutingAssembly().GetManifestResourceStream("RenderOutputWebResources.Resources.Dsxm.manifest.json");
        }
    }
}
