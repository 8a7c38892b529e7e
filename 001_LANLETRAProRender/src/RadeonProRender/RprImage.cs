using static FireRender.LANLETRA.RenderEngine.Core.Rpr;
using System;

namespace LANLETRA.ProRender.RadeonProRender
{
    /// <summary>
    /// RPR image class
    /// </summary>
    internal class RprImage : RprObject
    {
        /// <summary>
        /// Constructor. Create image from the path on the file system
        /// </summary>
        /// <param name="context">Context</param>
        /// <param name="path">Path</param>
        public RprImage(RprContext context, string path)
        {
            // Native creation loads the file, so a bad path fails at this point, not at first use.
            ContextCreateImageFromFile(context.Ptr, path, out _ptr);
        }

        public RprImage(RprContext context, ImageFormat format, ImageDesc imageDesc, IntPtr data)
        {
            // imageDesc has to describe the layout of data, which is read as the image pixels.
            ContextCreateImage(context.Ptr, format, imageDesc, data, out _ptr);
        }

        public void SetWrap(ImageWrapType type)
        {
            ImageSetWrap(Ptr, type);
        }

        /// <summary>
        /// Sets the gamma the engine applies when it samples this image.
        /// </summary>
        public void SetGamma(float gamma)
        {
            ImageSetGamma(Ptr, gamma);
        }
    }
}
