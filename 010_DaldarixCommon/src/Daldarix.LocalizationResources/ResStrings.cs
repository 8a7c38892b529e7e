using System.Globalization;
using System.Resources;

namespace Daldarix.LocalizationResources
{
    /// <summary>
    /// Strongly typed access to the strings of ResStrings.resx (one property per key). The .resx
    /// shares this file's name, so the build embeds it under this class's full name.
    /// </summary>
    public class ResStrings
    {
        private static ResourceManager _resourceManager;

        internal ResStrings()
        {
        }

        public static ResourceManager ResourceManager
        {
            get
            {
                if (_resourceManager == null)
                {
                    _resourceManager = new ResourceManager(typeof(ResStrings).FullName, typeof(ResStrings).Assembly);
                }
                return _resourceManager;
            }
        }

        /// <summary>
        /// The culture the strings are looked up for; null means the current UI culture.
        /// </summary>
        public static CultureInfo Culture { get; set; }

        public static string Directional => ResourceManager.GetString("Directional", Culture);

        public static string Spot => ResourceManager.GetString("Spot", Culture);

        public static string Rectangle => ResourceManager.GetString("Rectangle", Culture);

        public static string Disc => ResourceManager.GetString("Disc", Culture);

        public static string Cylinder => ResourceManager.GetString("Cylinder", Culture);

        public static string Sphere => ResourceManager.GetString("Sphere", Culture);

        public static string Ies => ResourceManager.GetString("Ies", Culture);
    }
}
