using Daldarix.Common.Asset.Direct3DWrapper;

namespace Daldarix.Raytrace.Drawing.Viewer.Drawing
{
    /// <summary>
    /// Meshes and textures the render display draws over the ray-traced image.
    /// </summary>
    public interface IRenderDrawingToolkit
    {
        MeshWrapper FullArc { get; }

        MeshWrapper ScreenCircle1 { get; }

        MeshWrapper ScreenCircle2 { get; }

        /// <summary>
        /// Null when there is no watermark.
        /// </summary>
        TextureWrapper WatermarkWrapper { get; }
    }
}
