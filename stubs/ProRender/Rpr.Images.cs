// Stand-in for the ProRender native binding: images, data buffers and framebuffers. Pixels are held in
// managed memory; a framebuffer's "Vulkan image" is its own handle, which the post-processing stand-in
// opens onto the same pixels.
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using ProRender.StandIn;

namespace FireRender.LANLETRA.RenderEngine.Core
{
    public static partial class Rpr
    {
        private const FrameBuffer VkInteropImage = (FrameBuffer)0x5001;
        private const uint ComponentTypeUint8 = 1;
        private const uint ComponentTypeFloat32 = 3;

        #region Image

        /// <summary>
        /// Creates an image from rows of 1 to 4 components, uint8 (type 1) or float32 (type 3).
        /// </summary>
        public static unsafe Status ContextCreateImage(IntPtr context, ImageFormat format, ImageDesc desc, IntPtr data, out IntPtr image)
        {
            image = IntPtr.Zero;
            // Only uint8 and float32 components are taken here; ProRender also accepts half-float
            // (float16) image data.
            if (data == IntPtr.Zero || format.NumComponents < 1 || format.NumComponents > 4 || (format.Type != ComponentTypeUint8 && format.Type != ComponentTypeFloat32))
            {
                return Status.ERROR_INVALID_PARAMETER;
            }

            var componentSize = format.Type == ComponentTypeFloat32 ? sizeof(float) : 1;
            var rowPitch = desc.RowPitch != 0 ? desc.RowPitch : desc.Width * format.NumComponents * (uint)componentSize;
            var pixels = new PixelStore((int)desc.Width, (int)desc.Height, true);
            for (var y = 0; y < desc.Height; y++)
            {
                var row = (byte*)data + y * rowPitch;
                for (var x = 0; x < desc.Width; x++)
                {
                    var rgba = new float[] { 0, 0, 0, 1 };
                    for (var c = 0; c < format.NumComponents; c++)
                    {
                        var offset = (x * format.NumComponents + c) * componentSize;
                        rgba[c] = format.Type == ComponentTypeFloat32 ? *(float*)(row + offset) : row[offset] / 255f;
                    }
                    if (format.NumComponents == 1)
                    {
                        rgba[1] = rgba[2] = rgba[0];
                    }
                    for (var c = 0; c < 4; c++)
                    {
                        pixels.Set((int)(y * desc.Width + x) * 4 + c, rgba[c]);
                    }
                }
            }
            return Create(context, new ImageObject { Pixels = pixels, NumComponents = format.NumComponents }, out image);
        }

        /// <summary>
        /// Loads an image file; a file that is missing or cannot be decoded gives an error and no image.
        /// </summary>
        public static Status ContextCreateImageFromFile(IntPtr context, string path, out IntPtr image)
        {
            image = IntPtr.Zero;
            if (!File.Exists(path))
            {
                return Status.ERROR_IO_ERROR;
            }

            PixelStore pixels;
            try
            {
                // Decoding goes through System.Drawing, so HDR and EXR files, which ProRender
                // loads, fail here with ERROR_IO_ERROR.
                using (var bitmap = new System.Drawing.Bitmap(path))
                {
                    pixels = new PixelStore(bitmap.Width, bitmap.Height, true);
                    for (var y = 0; y < bitmap.Height; y++)
                    {
                        for (var x = 0; x < bitmap.Width; x++)
                        {
                            var color = bitmap.GetPixel(x, y);
                            var index = (y * bitmap.Width + x) * 4;
                            pixels.Set(index, color.R / 255f);
                            pixels.Set(index + 1, color.G / 255f);
                            pixels.Set(index + 2, color.B / 255f);
                            pixels.Set(index + 3, color.A / 255f);
                        }
                    }
                }
            }
            catch (Exception)
            {
                return Status.ERROR_IO_ERROR;
            }
            return Create(context, new ImageObject { Pixels = pixels, NumComponents = 4, Path = path }, out image);
        }

        public static Status ImageSetWrap(IntPtr image, ImageWrapType type) => With<ImageObject>(image, i => i.WrapType = type);

        public static Status ImageSetGamma(IntPtr image, float gamma) => With<ImageObject>(image, i => i.Gamma = gamma);

        #endregion

        #region Buffer

        /// <summary>
        /// Creates a data buffer from a BufferDesc (pointed to by desc) and copies the data.
        /// </summary>
        public static Status ContextCreateBuffer(IntPtr context, IntPtr desc, IntPtr data, out IntPtr buffer)
        {
            buffer = IntPtr.Zero;
            if (desc == IntPtr.Zero || data == IntPtr.Zero)
            {
                return Status.ERROR_INVALID_PARAMETER;
            }
            var bufferDesc = Marshal.PtrToStructure<BufferDesc>(desc);
            var bytes = new byte[bufferDesc.NbElement * bufferDesc.ElementChannelSize * (bufferDesc.ElementType == ComponentTypeUint8 ? 1 : sizeof(float))];
            Marshal.Copy(data, bytes, 0, bytes.Length);
            return Create(context, new BufferObject { Desc = bufferDesc, Data = bytes }, out buffer);
        }

        #endregion

        #region Framebuffer

        /// <summary>
        /// Creates a framebuffer of FbWidth x FbHeight four-component pixels (desc points to a FrameBufferDesc).
        /// </summary>
        public static Status ContextCreateFrameBuffer(IntPtr context, FramebufferFormat format, IntPtr desc, out IntPtr frameBuffer)
        {
            frameBuffer = IntPtr.Zero;
            // Only four-component framebuffers are accepted, whereas ProRender also creates
            // framebuffers with one to three components.
            if (desc == IntPtr.Zero || format.NumComponents != 4)
            {
                return Status.ERROR_INVALID_PARAMETER;
            }
            var frameBufferDesc = Marshal.PtrToStructure<FrameBufferDesc>(desc);
            var pixels = new PixelStore((int)frameBufferDesc.FbWidth, (int)frameBufferDesc.FbHeight, format.Type != ComponentTypeUint8);
            return Create(context, new FrameBufferObject { Pixels = pixels, NumComponents = format.NumComponents }, out frameBuffer);
        }

        /// <summary>
        /// DATA gives the pixels; the Vulkan interop image is the framebuffer handle itself.
        /// </summary>
        public static Status FrameBufferGetInfo(IntPtr frameBuffer, FrameBuffer info, long size, IntPtr data, out long sizeRet)
        {
            sizeRet = 0;
            var frameBufferObject = Handles.Get<FrameBufferObject>(frameBuffer);
            if (frameBufferObject == null)
            {
                return Status.ERROR_INVALID_OBJECT;
            }
            if (info == VkInteropImage)
            {
                return Info.Write(Info.Of(new[] { frameBuffer }), size, data, out sizeRet);
            }
            // Only DATA and the interop image are answered; other framebuffer queries that
            // ProRender answers, such as its format or description, give ERROR_INVALID_PARAMETER
            // here.
            if (info != FrameBuffer.DATA)
            {
                return Status.ERROR_INVALID_PARAMETER;
            }

            sizeRet = frameBufferObject.Pixels.ByteSize;
            if (data != IntPtr.Zero)
            {
                if (size < sizeRet)
                {
                    return Status.ERROR_INVALID_PARAMETER;
                }
                frameBufferObject.Pixels.CopyTo(data, sizeRet);
            }
            return Status.SUCCESS;
        }

        public static Status FrameBufferSetLPE(IntPtr frameBuffer, string lpe) => With<FrameBufferObject>(frameBuffer, f => f.Lpe = lpe);

        public static Status FrameBufferClear(IntPtr frameBuffer)
            => With<FrameBufferObject>(frameBuffer, f =>
            {
                f.Pixels.Clear();
                f.Samples = 0;
            });

        /// <summary>
        /// Writes the pixels as a portable float map (colour, bottom row first).
        /// </summary>
        public static Status FrameBufferSaveToFile(IntPtr frameBuffer, string path)
        {
            var f = Handles.Get<FrameBufferObject>(frameBuffer);
            if (f == null)
            {
                return Status.ERROR_INVALID_OBJECT;
            }
            try
            {
                using (var writer = new BinaryWriter(File.Create(path)))
                {
                    // A portable float map is always written whatever the path's extension, unlike
                    // ProRender, which picks the file format from the extension.
                    writer.Write(Encoding.ASCII.GetBytes($"PF\n{f.Pixels.Width} {f.Pixels.Height}\n-1.0\n"));
                    for (var y = f.Pixels.Height - 1; y >= 0; y--)
                    {
                        for (var x = 0; x < f.Pixels.Width; x++)
                        {
                            for (var c = 0; c < 3; c++)
                            {
                                writer.Write(f.Pixels.Get((y * f.Pixels.Width + x) * 4 + c));
                            }
                        }
                    }
                }
            }
            catch (IOException)
            {
                return Status.ERROR_IO_ERROR;
            }
            return Status.SUCCESS;
        }

        #endregion
    }
}
