/*
 * Wraps an image texture material node: the image goes into the DATA input, optionally at
 * construction, and the UV source and per-axis wrap modes are set afterwards.
 */
using static FireRender.LANLETRA.RenderEngine.Core.Rpr;

namespace LANLETRA.ProRender.RadeonProRender.MaterialNodes
{
    internal class RprImageTextureNode : RprMaterialNode
    {
        public RprImageTextureNode(RprContext context) : base(context, MaterialNodeType.IMAGE_TEXTURE)
        {
        }

        /// <summary>
        /// Runs the plain constructor first so the node exists before its DATA input is set.
        /// </summary>
        public RprImageTextureNode(RprContext context, RprImage image) : this(context)
        {
            SetData(image);
        }

        public void SetData(RprValue value) => SetInput(MaterialInput.DATA, value);

        public void SetUv(RprValue value) => SetInput(MaterialInput.UV, value);

        public void SetWrapU(ImageWrapType value) => SetInput(MaterialInput.WRAP_U, value);

        public void SetWrapV(ImageWrapType value) => SetInput(MaterialInput.WRAP_V, value);
    }

}
