using System.Drawing;

namespace Daldarix.Raytrace.Drawing.Viewer.Properties
{
    /// <summary>
    /// The images embedded in this assembly.
    /// </summary>
    internal static class Resources
    {
        /// <summary>
        /// The 64x64 badge laid over thumbnails of multi-layer materials (a blank placeholder).
        /// </summary>
        internal static Bitmap multi_layer64
        {
            get
            {
                return new Bitmap(typeof(Resources).Assembly.GetManifestResourceStream(
                    "Daldarix.Raytrace.Drawing.Viewer.Properties.multi_layer64.png"));
            }
        }
    }
}
