using Daldarix.Common.Base.Types;

namespace Daldarix.Common.Interfaces.Drawing
{
    /// <summary>
    /// The camera effects applied to a rendered image: exposure and tone mapping, bloom, vignette, gamma.
    /// </summary>
    public class CameraPostprocessingData
    {
        public CameraPostprocessingData()
        {
            Brightness = 1f;
            Cm2Factor = 1f;
            Saturation = 1f;
            GammaCorrection = 2.2f;
            WhitePoint = Color3F.White;
            BloomIntensity = 1f;
            BloomRadius = 0.01f;
            BloomThreshold = 1f;
        }

        public bool Enabled { get; set; }

        public float Brightness { get; set; }

        /// <summary>
        /// The exposure factor in candela per square metre.
        /// </summary>
        public float Cm2Factor { get; set; }

        public float Saturation { get; set; }

        public float BurnHighlights { get; set; }

        public float CrushBlacks { get; set; }

        public float Vignette { get; set; }

        public float GammaCorrection { get; set; }

        public Color3F WhitePoint { get; set; }

        public bool EnableBloomFilter { get; set; }

        public float BloomIntensity { get; set; }

        public float BloomRadius { get; set; }

        public float BloomThreshold { get; set; }

        public object Clone()
        {
            return MemberwiseClone();
        }
    }
}
