using System.Globalization;
using System.Resources;

namespace Daldarix.LocalizationResources.MainResources
{
    /// <summary>
    /// Strongly typed access to the strings of MainResource.resx (one property per key). The .resx
    /// shares this file's name, so the build embeds it under this class's full name.
    /// </summary>
    public class MainResource
    {
        private static ResourceManager _resourceManager;

        internal MainResource()
        {
        }

        public static ResourceManager ResourceManager
        {
            get
            {
                if (_resourceManager == null)
                {
                    _resourceManager = new ResourceManager(typeof(MainResource).FullName, typeof(MainResource).Assembly);
                }
                return _resourceManager;
            }
        }

        /// <summary>
        /// The culture the strings are looked up for; null means the current UI culture.
        /// </summary>
        public static CultureInfo Culture { get; set; }

        /// <summary>
        /// Warning shown when the graphics driver is not supported by the ProRender renderer.
        /// </summary>
        public static string MA_ProRender_GPU_DriverError => ResourceManager.GetString("MA_ProRender_GPU_DriverError", Culture);

        /// <summary>
        /// Warning shown when no usable graphics hardware was found.
        /// </summary>
        public static string MA_NO_HARDWARE_SUPPORT => ResourceManager.GetString("MA_NO_HARDWARE_SUPPORT", Culture);

        /// <summary>
        /// Text of the link to the list of certified graphics cards.
        /// </summary>
        public static string MA_GPU_Certification_link => ResourceManager.GetString("MA_GPU_Certification_link", Culture);

        /// <summary>
        /// Text of the link to the graphics card benchmarks.
        /// </summary>
        public static string MA_GPU_Benchmarks_link => ResourceManager.GetString("MA_GPU_Benchmarks_link", Culture);
    }
}
