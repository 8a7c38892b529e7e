using System.Globalization;
using System.Resources;

namespace Daldarix.LocalizationResources.EULAResources
{
    /// <summary>
    /// Strongly typed access to the strings of eula.resx (one property per key). The .resx shares
    /// this file's name, so the build embeds it under this class's full name.
    /// </summary>
    public class eula
    {
        private static ResourceManager _resourceManager;

        internal eula()
        {
        }

        public static ResourceManager ResourceManager
        {
            get
            {
                if (_resourceManager == null)
                {
                    _resourceManager = new ResourceManager(typeof(eula).FullName, typeof(eula).Assembly);
                }
                return _resourceManager;
            }
        }

        /// <summary>
        /// The culture the strings are looked up for; null means the current UI culture.
        /// </summary>
        public static CultureInfo Culture { get; set; }

        /// <summary>
        /// Address of the list of certified graphics cards.
        /// </summary>
        public static string GPU_Certification_URL => ResourceManager.GetString("GPU_Certification_URL", Culture);

        /// <summary>
        /// Address of the graphics card benchmarks.
        /// </summary>
        public static string GPU_Benchmarks_URL => ResourceManager.GetString("GPU_Benchmarks_URL", Culture);
    }
}
