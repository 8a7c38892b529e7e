/*
 * Declares the PBR material kinds: BasePbrMaterial adds a workflow choice to the common user
 * material, and PbrMaterial holds its values as plain settable properties with no checks or
 * derived values.
 */
using Daldarix.Common.Base.Types;

namespace Daldarix.Common.Graphics.Material
{
    public abstract class BasePbrMaterial : UserMaterial
    {
        /// <summary>
        /// Which values describe the surface.
        /// </summary>
        public enum WorkflowEnum
        {
            /// <summary>
            /// Metallic and roughness.
            /// </summary>
            MetalRough,

            /// <summary>
            /// Specular colour and glossiness.
            /// </summary>
            SpecularGloss
        }

        /// <summary>
        /// Is MetalRough, the first enum member, until set.
        /// </summary>
        public WorkflowEnum Workflow { get; set; }
    }

    public class PbrMaterial : BasePbrMaterial
    {
        public Color3F DiffuseColor { get; set; }
        public Color3F PbrSpecularColor { get; set; }
        public Color3F TransparencyColor { get; set; }
        /// <summary>
        /// EmissiveColor is the only colour here with an alpha channel.
        /// </summary>
        public Color4F EmissiveColor { get; set; }
        public float PbrIntensity { get; set; }
        public float PbrTransparency { get; set; }
        public float PbrRoughness { get; set; }
        /// <summary>
        /// PbrRoughness and PbrGlossiness are separate values; nothing here derives one from the
        /// other.
        /// </summary>
        public float PbrGlossiness { get; set; }
        public float PbrMetallic { get; set; }
        public float PbrIor { get; set; }
        public float Transmission { get; set; }
        public float PbrColorDensity { get; set; }
        public float PbrClearcoatAmount { get; set; }
        public float PbrClearcoatRoughness { get; set; }
        public bool PbrTwoSidedRendering { get; set; }
        public bool EnableFlakes { get; set; }
    }
}
