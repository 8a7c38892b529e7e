/*
 * Plain mutable settings groups for post-processing. Each PostProcessing creates its own Bloom,
 * ToneMap, Denoiser and Contour instance. Their nested values can therefore be set at once, unless
 * a setter assigns null.
 */
using Daldarix.Common.Base.Types;

namespace LANLETRA.ProRender.Adapter
{
    class PostProcessing
    {
        public bool Dirty { get; set; }
        /// <summary>
        /// Each new PostProcessing gets a fresh group here, so two PostProcessing objects never
        /// share a Bloom, ToneMap, Denoiser or Contour unless one is assigned to both.
        /// </summary>
        public Bloom Bloom { get; set; } = new Bloom();
        public ToneMap ToneMap { get; set; } = new ToneMap();
        public float ShadowIntensity { get; set; }
        public float ReflectionRoughness { get; set; }
        public Denoiser Denoiser { get; set; } = new Denoiser();
        public Contour Contour { get; set; } = new Contour();

        public Int2 TileOffset { get; set; }

        /// <summary>
        /// Nullable, so null stays distinct from every real color, including a fully transparent
        /// one.
        /// </summary>
        public Color4F? NotRefractiveBackgroundColor { get; set; }
    }

    class Bloom
    {
        public bool Enabled { get; set; }
        public float Radius { get; set; }
        public float Threshold { get; set; }
        public float Intensity { get; set; }
    }

    class ToneMap
    {
        public float Vignetting { get; set; }
        public float CrushBlacks { get; set; }
        /// <summary>
        /// Whitepoint, BurnHighlights, Saturation and the camera-related values below start at
        /// white or 1 rather than at zero.
        /// </summary>
        public Color3F Whitepoint { get; set; } = Color3F.White;
        public float BurnHighlights { get; set; } = 1f; // [0-1]
        public float Saturation { get; set; } = 1f;

        public float Cm2Factor { get; set; } = 1f;
        public float FilmIso { get; set; } = 100;
        public float CameraShutter { get; set; } = 1;
        public float FNumber { get; set; } = 1;
        public float FocalLength { get; set; } = 1;

        public float Aperture { get; set; } = 0.024f;

        // Gamma curve for tonemap operator ~2.2f
        public float Gamma { get; set; }
    }

    class Denoiser
    {
        public bool Enabled { get; set; }
        public int StartIteration { get; set; }
    }

    class Contour
    {
        public Color4F EdgeColor { get; set; }
        public bool Enabled { get; set; }
    }
}
