using System.Globalization;
using System.Resources;

namespace Daldarix.LocalizationResources.RenderingResources
{
    /// <summary>
    /// Strongly typed access to the strings of RenderingOptionsResource.resx (one property per
    /// key). The .resx shares this file's name, so the build embeds it under this class's full
    /// name.
    /// </summary>
    public class RenderingOptionsResource
    {
        private static ResourceManager _resourceManager;

        internal RenderingOptionsResource()
        {
        }

        public static ResourceManager ResourceManager
        {
            get
            {
                if (_resourceManager == null)
                {
                    _resourceManager = new ResourceManager(typeof(RenderingOptionsResource).FullName, typeof(RenderingOptionsResource).Assembly);
                }
                return _resourceManager;
            }
        }

        /// <summary>
        /// The culture the strings are looked up for; null means the current UI culture.
        /// </summary>
        public static CultureInfo Culture { get; set; }

        /// <summary>
        /// The default name of a new render profile.
        /// </summary>
        public static string RO_RenderProfile => ResourceManager.GetString("RO_RenderProfile", Culture);

        /// <summary>
        /// Viewport status while the scene is sent to the render cluster.
        /// </summary>
        public static string NeurayRenderDriver_Uploading_data_for_Cluster_rendering_StatusMessage => ResourceManager.GetString("NeurayRenderDriver_Uploading_data_for_Cluster_rendering_StatusMessage", Culture);

        /// <summary>
        /// The progress job of a cluster upload.
        /// </summary>
        public static string NRD_BoostUpload => ResourceManager.GetString("NRD_BoostUpload", Culture);
    }
}
