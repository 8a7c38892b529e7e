using Daldarix.Common.Base.Types;
using Daldarix.Common.Interfaces.Raytrace.Data;
using Image = Daldarix.Common.Interfaces.Raytrace.Data.Image;
using Color4F = Daldarix.Common.Base.Types.Color4F;
using Rect2F = LANLETRA.ProRender.Common.Rect2F;
using System.Numerics;
using LANLETRA.ProRender.Common;

namespace LANLETRA.ProRender.Adapter.Viz
{
    /// <summary>
    /// An internal render graph backplate descriptor.
    /// </summary>
    class VizBackplate
    {
        /// <summary>
        /// An image which should be used for the background, or <c>null</c>.
        /// </summary>
        public Image Image { get; set; }

        /// <summary>
        /// A color to use for the background if no <see cref="Image"/> is set.
        /// </summary>
        public Color4F? Color { get; set; }

        /// <summary>
        /// The aspect ratio of the backplate image.
        /// </summary>
        public float AspectRatio { get; set; }

        /// <summary>
        /// Gamma of the backplate image; nothing in this class applies or checks it.
        /// </summary>
        public float Gamma { get; set; }

        /// <summary>
        /// The tile scale. If has all zero elements, assume it's not set and use
        /// the default tiling per field of view.
        /// </summary>
        public Rect2F Tile { get; set; }
    }
}
