/*
 * Turns a render target's raw per-canvas, per-layer pixel buffers into BGRA images, which it keeps
 * in PixelDataList and reuses between calls. Compose walks each canvas and layer under a lock on
 * the target. For each layer it picks a buffer format with PixelToBufferFormat, reallocates the
 * layer image when the size or format changed, and hands the region to a copier chosen by
 * GetCopyImagePartDelegate. Every copier reads rows with the origin at the bottom and writes them
 * flipped, so source row y lands in image row height - y - 1. The watermark is then blended at the
 * bottom right, and ModifyPixels and the public AddWatermark act later on the images already
 * composed.
 */
using Daldarix.Common.Base.Maths;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Image;
using Daldarix.Exchange.Imaging.Types;
using Daldarix.Raytrace.Drawing.Viewer.Interfaces;
using Daldarix.Raytrace.RendererApi.Mapper.Interfaces;
using Daldarix.Common.Interfaces.Raytrace;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using Image = Daldarix.Exchange.Imaging.Types.Image;

namespace Daldarix.Raytrace.Drawing.Viewer.Render
{
    public class RenderOutputComposer : IRenderOutputComposer
    {
        /// <summary>
        /// Source of the watermark; its Watermark property is read on every use, so a null value
        /// there turns stamping off without any other change.
        /// </summary>
        private readonly IWatermarkImage WatermarkImage;
        /// <summary>
        /// One entry per canvas index, each holding one composed Image per layer index; Compose
        /// grows it on demand and keeps its images across calls.
        /// </summary>
        public IComposedPixelDataList PixelDataList { get; } = new ComposedPixelDataList();

        /// <summary>
        /// Cache of the watermark resized for images narrower than the watermark; it is rebuilt
        /// only when the needed size changes.
        /// </summary>
        private Image scaledWatermarkImage;

        public RenderOutputComposer(IWatermarkImage watermarkImage)
        {
            WatermarkImage = watermarkImage;
        }

        /// <summary>
        /// Copies the region from blpixel (inclusive) to trpixel (exclusive), in source coordinates
        /// with the origin at the bottom, into every layer of every canvas. The watermark is
        /// stamped over the copied region after each layer is copied; pixels outside it keep the
        /// watermark they got when they were copied.
        /// </summary>
        public void Compose(IRenderTarget target, Int2 blpixel, Int2 trpixel)
        {
            if (target is null || target.Width == 0 || target.Height == 0)
            {
                // No target, or no result
                return;
            }

            // The whole pass runs under a lock on the target instance, so any other code locking
            // the same object waits until every canvas and layer has been copied.
            lock (target)
            {
                int numCanvases = target.CanvasCount;
                for (int canvasIndex = 0; canvasIndex < numCanvases; canvasIndex++)
                {
                    // The RenderLayers value of this canvas is stored only when the canvas entry
                    // is first created below.
                    Daldarix.Common.Interfaces.Framework.RenderLayers renderLayer = target.Canvas(canvasIndex);

                    // Canvases are appended in index order, so canvas N gets its entry the first
                    // time a target with more than N canvases is composed; the shown code never
                    // removes entries when the count shrinks.
                    if (canvasIndex >= PixelDataList.Count)
                    {
                        PixelDataList.Add(new ComposedPixelData(renderLayer));
                    }

                    int numLayersInCanvas = target.GetLayerCount(canvasIndex);
                    for (int layerIndex = 0; layerIndex < numLayersInCanvas; ++layerIndex)
                    {
                        // Derived from the canvas pixel format and the HDR flag only, so every
                        // layer of one canvas gets the same buffer format.
                        ImageBufferFormat tgtFormat = PixelToBufferFormat(
                            target.GetPixelFormat(canvasIndex), target.IsHdr);

                        // A null placeholder reserves the layer slot; the check below then treats
                        // it like a size mismatch and allocates the image.
                        if (layerIndex >= PixelDataList[canvasIndex].Layers.Count)
                        {
                            PixelDataList[canvasIndex].Layers.Add(null);
                        }
                        Image composedBitmap = PixelDataList[canvasIndex].Layers[layerIndex];

                        // The image is reallocated when the target was resized or its format now
                        // maps to another buffer format, e.g. turning HDR on moves a depth layer
                        // from BGRA8 to BGRA16F; otherwise the old pixels stay and only the region
                        // is overwritten.
                        if ((composedBitmap is null) ||
                            (composedBitmap.PrimaryImageBuffer.Width != target.Width) ||
                            (composedBitmap.PrimaryImageBuffer.Height != target.Height) ||
                            (composedBitmap.PrimaryImageBuffer.Format != tgtFormat))
                        {
                            composedBitmap = new Image { PrimaryImageBuffer = new ImageBuffer(tgtFormat, target.Width, target.Height) };
                            PixelDataList[canvasIndex].Layers[layerIndex] = composedBitmap;
                        }

                        // Chosen per layer from the canvas format; an unsupported pairing throws
                        // NotSupportedException out of Compose, leaving later layers and canvases
                        // uncopied.
                        CopyImagePartDelegate copier = GetCopyImagePartDelegate(target.GetPixelFormat(canvasIndex), tgtFormat);
                        // Raw pointer into the target's memory for this layer; the copier reads it
                        // with the layout that the canvas pixel format implies, e.g. four floats
                        // per pixel for Rgba_32F.
                        IntPtr src = target.GetData(canvasIndex, layerIndex);

                        // A null data pointer skips the copy, and with it the watermark: only
                        // freshly copied pixels get it.
                        if (src != IntPtr.Zero)
                        {
                            // The full width and height let the copier compute row offsets and the
                            // row flip; the region must lie inside them, because none of the
                            // copiers checks bounds.
                            copier(blpixel, trpixel, src, target.Width, target.Height, composedBitmap);

                            // Example with height 100, blpixel (10,20) and trpixel (50,60): the
                            // rectangle runs from left 10, top 40 to right 50, bottom 80, matching
                            // the rows the copier wrote.
                            if (WatermarkImage.Watermark is not null)
                            {
                                // The copied region with the rows flipped, as the image stores them.
                                AddWatermark(composedBitmap, Rectangle.FromLTRB(blpixel.x, target.Height - trpixel.y, trpixel.x, target.Height - blpixel.y));
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Color formats map by their own precision and ignore isHdr, so Rgba_Fm and
        /// Rgba_Int8_Linear stay BGRA8 even for HDR targets; data formats such as depth or object
        /// ids follow the HDR flag, and any other format falls to BGRA8.
        /// </summary>
        public static ImageBufferFormat PixelToBufferFormat(PixelFormats pixelFormat, bool isHdr)
        {
            switch (pixelFormat)
            {
                case PixelFormats.Rgba_Fm:
                case PixelFormats.Rgba_Int8_Linear:
                    return ImageBufferFormat.BGRA8;
                case PixelFormats.Rgba_16F:
                case PixelFormats.Rgba_32F:
                    return ImageBufferFormat.BGRA16F;
                case PixelFormats.Depth_Fm:
                case PixelFormats.Scalar_Fm:
                case PixelFormats.Vector3_Fm:
                case PixelFormats.Unit3_Fm:
                case PixelFormats.ObjectId1_Int32:
                    return isHdr ? ImageBufferFormat.BGRA16F : ImageBufferFormat.BGRA8;
                default:
                    return ImageBufferFormat.BGRA8;
            }
        }

        /// <summary>
        /// Matches one exact pair of source pixel format and buffer format; the pair must come from
        /// PixelToBufferFormat so the copier writes the allocated buffer's bytes per pixel (4 for
        /// BGRA8, 8 for BGRA16F). Any pairing not listed here, including formats sent to the
        /// default case, throws NotSupportedException.
        /// </summary>
        private CopyImagePartDelegate GetCopyImagePartDelegate(PixelFormats src, ImageBufferFormat tgt)
        {
            if ((src == PixelFormats.Rgba_Fm) && (tgt == ImageBufferFormat.BGRA8))
            {
                return new CopyImagePartDelegate(CopyRgba_8ToARGB8);
            }
            if ((src == PixelFormats.Rgba_Int8_Linear) && (tgt == ImageBufferFormat.BGRA8))
            {
                return new CopyImagePartDelegate(CopyRgba0_8ToARGB8);
            }
            if ((src == PixelFormats.Scalar_Fm) && (tgt == ImageBufferFormat.BGRA8))
            {
                return new CopyImagePartDelegate(CopyScalar_32FToARGB8);
            }
            if ((src == PixelFormats.Depth_Fm) && (tgt == ImageBufferFormat.BGRA8))
            {
                return new CopyImagePartDelegate(CopyDepth_32FToARGB8);
            }
            if ((src == PixelFormats.Vector3_Fm) && (tgt == ImageBufferFormat.BGRA8))
            {
                return new CopyImagePartDelegate(CopyVector3_32FToARGB8);
            }
            if ((src == PixelFormats.Scalar_Fm) && (tgt == ImageBufferFormat.BGRA16F))
            {
                return new CopyImagePartDelegate(CopyScalar_32FToARGB16F);
            }
            if ((src == PixelFormats.Depth_Fm) && (tgt == ImageBufferFormat.BGRA16F))
            {
                return new CopyImagePartDelegate(CopyDepth_32FToARGB16F);
            }
            if ((src == PixelFormats.Vector3_Fm) && (tgt == ImageBufferFormat.BGRA16F))
            {
                return new CopyImagePartDelegate(CopyVector3_32FToARGB16F);
            }
            if ((src == PixelFormats.Rgba_32F) && (tgt == ImageBufferFormat.BGRA16F))
            {
                return new CopyImagePartDelegate(CopyRgba_32FToARGB16F);
            }
            if ((src == PixelFormats.ObjectId1_Int32) && (tgt == ImageBufferFormat.BGRA8))
            {
                return new CopyImagePartDelegate(CopyObjectId1_32Int);
            }
            if ((src == PixelFormats.Unit3_Fm) && (tgt == ImageBufferFormat.BGRA8))
            {
                return new CopyImagePartDelegate(CopyUnit3_32FToARGB8);
            }
            if ((src == PixelFormats.ObjectId1_Int32) && (tgt == ImageBufferFormat.BGRA16F))
            {
                return new CopyImagePartDelegate(CopyObjectId1_32IntHdr);
            }
            if ((src == PixelFormats.Unit3_Fm) && (tgt == ImageBufferFormat.BGRA16F))
            {
                return new CopyImagePartDelegate(CopyUnit3_32FToARGB16);
            }
            throw new NotSupportedException();
        }

        /// <summary>
        /// Shared signature of every copier: blpixel is inclusive and trpixel exclusive in
        /// bottom-origin source coordinates, and width is the row length in pixels of both the
        /// source and the target, which must have the same size.
        /// </summary>
        public delegate void CopyImagePartDelegate(Int2 blpixel, Int2 trpixel,
            IntPtr src, int width, int height, Image tgt);

        /// <summary>
        /// Copies each row's bytes unchanged with Marshal.Copy, 4 bytes per pixel, into the flipped
        /// row, then swaps red and blue over the same region. Example with height 100: source rows
        /// 20 to 59 become image rows 79 down to 40, which is the range from 40 to 80 that is
        /// passed to FlipRB.
        /// </summary>
        public static void CopyRgba_8ToARGB8(Int2 blpixel, Int2 trpixel,
                                             IntPtr src, int width, int height, Image tgt)
        {
            for (int pixelY = blpixel.y; pixelY < trpixel.y; pixelY++)
            {
                int tgtPixelY = height - pixelY - 1; // First source pixel line
                // should be the last destination pixel line, and the last source
                // pixel line should be the first destination pixel line.
                Marshal.Copy(IntPtr.Add(src, (pixelY * width + blpixel.x) * 4),
                             tgt.PrimaryImageBuffer.PixelData,
                             (tgtPixelY * width + blpixel.x) * 4,
                             (trpixel.x - blpixel.x) * 4);
            }
            // Finally flip from RGB to BGR in result
            Int2 flippedBlpixel = new Int2(blpixel.x, height - trpixel.y);
            Int2 flippedTrpixel = new Int2(trpixel.x, height - blpixel.y);
            ImageTransformerFlipRB.FlipRB(tgt, flippedBlpixel, flippedTrpixel);
        }

        // Convert RGBA + alpha = zero to Blue-Green-Red + 100% Opaque alpha.
        public static void CopyRgba0_8ToARGB8(Int2 blpixel, Int2 trpixel,
                                              IntPtr src, int width, int height, Image tgt)
        {
            // Each source pixel's first three bytes go to offsets 2, 1 and 0 of the target pixel,
            // so red and blue swap during the copy; the fourth source byte is never read and alpha
            // is set to 255.
            unsafe
            {
                for (int pixelY = blpixel.y; pixelY < trpixel.y; pixelY++)
                {
                    int tgtPixelY = height - pixelY - 1; // First source pixel line
                    // should be the last destination pixel line, and the last source
                    // pixel line should be the first destination pixel line.
                    for (int pixelX = blpixel.x; pixelX < trpixel.x; pixelX++)
                    {
                        byte* srcPtr = (byte*)src.ToPointer() + (pixelY * width + pixelX) * 4;
                        tgt.PrimaryImageBuffer.PixelData[((tgtPixelY * width + pixelX) * 4) + 2] = *srcPtr++; // R
                        tgt.PrimaryImageBuffer.PixelData[((tgtPixelY * width + pixelX) * 4) + 1] = *srcPtr++; // G
                        tgt.PrimaryImageBuffer.PixelData[((tgtPixelY * width + pixelX) * 4) + 0] = *srcPtr++; // B
                        tgt.PrimaryImageBuffer.PixelData[((tgtPixelY * width + pixelX) * 4) + 3] = 255;       // A
                    }
                }
            }
        }

        // Gray-Float to Blue-Green-Red + 100% Opaque alpha.
        public static void CopyScalar_32FToARGB8(Int2 blpixel, Int2 trpixel,
                                                 IntPtr src, int width, int height, Image tgt)
        {
            // The source holds one 32-bit float per pixel, and stepping an int pointer moves 4
            // bytes per element, so the offset counts pixels; each value becomes a gray pixel
            // through ToARGB8.
            unsafe
            {
                for (int pixelY = blpixel.y; pixelY < trpixel.y; ++pixelY)
                {
                    int tgtPixelY = height - pixelY - 1; // First source pixel line
                                                         // should be the last destination pixel line, and the last source
                                                         // pixel line should be the first destination pixel line.
                    for (int pixelX = blpixel.x; pixelX < trpixel.x; ++pixelX)
                    {
                        float* srcPtr = (float*)((int*)src.ToPointer() + pixelY * width + pixelX);
                        ToARGB8(*srcPtr, tgtPixelY * width + pixelX, tgt);
                    }
                }
            }
        }

        /// <summary>
        /// Half-precision bytes of 1.0, written as the alpha of HDR pixels whose source has no
        /// alpha channel.
        /// </summary>
        private static readonly byte[] Opaque = BitConverterHalf.GetBytes(1f);

        private static void CopyDepth_32FToARGB8(Int2 blpixel, Int2 trpixel,
                                                IntPtr src, int width, int height, Image tgt)
        {
            // Depth goes through the shared two-pass normalisation, with each result written as a
            // gray BGRA8 pixel.
            CopyDepth_32F(blpixel, trpixel, src, width, height, tgt, ToARGB8);
        }

        /// <summary>
        /// Normalises depth in two passes over the same region. The first pass finds the smallest
        /// and largest value, ignoring any value at or above invalidThreshold. The second pass
        /// passes each value to toDelegate: scaled into 0..1 when the range is wider than
        /// depthThreshold, otherwise only shifted so that the minimum becomes 0. The range comes
        /// from this region alone, so regions composed in separate calls are scaled independently.
        /// </summary>
        private static void CopyDepth_32F(Int2 blpixel, Int2 trpixel, IntPtr src, int width, int height,
                                        Image tgt, ToDelegate toDelegate)
        {
            float invalidThreshold = 3.4028233E+33F;

            // The bounds start inverted so the first valid value sets both of them; if no value is
            // valid they stay inverted, the difference is negative, and every value is only
            // shifted by rangeMin.
            float rangeMin = invalidThreshold;
            float rangeMax = -invalidThreshold;
            unsafe
            {
                for (int pixelY = blpixel.y; pixelY < trpixel.y; ++pixelY)
                {
                    for (int pixelX = blpixel.x; pixelX < trpixel.x; ++pixelX)
                    {
                        float *srcPtr = (float*)((int*)src.ToPointer() + pixelY * width + pixelX);
                        float clampedVal = *srcPtr;
                        if (clampedVal >= invalidThreshold)
                        {
                            continue;
                        }
                        if (clampedVal > rangeMax)
                        {
                            rangeMax = clampedVal;
                        }
                        if (clampedVal < rangeMin)
                        {
                            rangeMin = clampedVal;
                        }
                    }
                }
            }
            // Example: valid values from 2 to 6 give a difference of 4 and a factor of 0.25, so 3
            // maps to 0.25 and 6 maps to 1.
            float rangeDifference = (rangeMax - rangeMin);
            float invRangeDifference = 1.0f / rangeDifference;
            float depthThreshold = 0.1f;

            unsafe
            {
                for (int pixelY = blpixel.y; pixelY < trpixel.y; ++pixelY)
                {
                    int tgtPixelY = height - pixelY - 1; // First source pixel line should be the last destination pixel line, and the last source
                                                         // pixel line should be the first destination pixel line.

                    for (int pixelX = blpixel.x; pixelX < trpixel.x; ++pixelX)
                    {
                        float* srcPtr = (float*)((int*)src.ToPointer() + pixelY * width + pixelX);
                        float val = *srcPtr;
                        // Pixels skipped in the first pass are still converted here, with results
                        // far above 1; ToARGB16F clamps those to 1.
                        if (rangeDifference <= depthThreshold)
                        {
                            val -= rangeMin;
                        }
                        else
                        {
                            val = (val - rangeMin) * invRangeDifference;
                        }

                        toDelegate(val, tgtPixelY * width + pixelX, tgt);
                    }
                }
            }
        }

        /// <summary>
        /// Receives one float and the target pixel index, counted in pixels rather than bytes.
        /// </summary>
        private delegate void ToDelegate(float src, int tgtIdx, Image tgt);

        /// <summary>
        /// Writes the value as a gray BGRA8 pixel with full alpha; the conversion to a byte is left
        /// to Colors.FloatToByte, and tgtIdx * 4 gives the byte offset.
        /// </summary>
        private static void ToARGB8(float src, int tgtIdx, Image tgt)
        {
            byte gray = Colors.FloatToByte(src);
            tgt.PrimaryImageBuffer.PixelData[(tgtIdx * 4) + 0] = gray;
            tgt.PrimaryImageBuffer.PixelData[(tgtIdx * 4) + 1] = gray;
            tgt.PrimaryImageBuffer.PixelData[(tgtIdx * 4) + 2] = gray;
            tgt.PrimaryImageBuffer.PixelData[(tgtIdx * 4) + 3] = 255;
        }

        // XYZ to Blue-Green-Red + 100% Opaque alpha, with scaling to make sure full output range is used.
        public static void CopyVector3_32FToARGB8(Int2 blpixel, Int2 trpixel,
                                                  IntPtr src, int width, int height, Image tgt)
        {
            // Three floats per pixel, so the offset is the pixel index times 3; x, y and z go to
            // red, green and blue through Colors.FloatToByte with no other scaling here, and alpha
            // is 255.
            unsafe
            {
                for (int pixelY = blpixel.y; pixelY < trpixel.y; ++pixelY)
                {
                    int tgtPixelY = height - pixelY - 1; // First source pixel line
                                                         // should be the last destination pixel line, and the last source
                                                         // pixel line should be the first destination pixel line.
                    for (int pixelX = blpixel.x; pixelX < trpixel.x; ++pixelX)
                    {
                        float* srcPtr = (float*)((int*)src.ToPointer() + (pixelY * width + pixelX) * 3);
                        tgt.PrimaryImageBuffer.PixelData[((tgtPixelY * width + pixelX) * 4) + 2] = Colors.FloatToByte(*srcPtr++); // R
                        tgt.PrimaryImageBuffer.PixelData[((tgtPixelY * width + pixelX) * 4) + 1] = Colors.FloatToByte(*srcPtr++); // G
                        tgt.PrimaryImageBuffer.PixelData[((tgtPixelY * width + pixelX) * 4) + 0] = Colors.FloatToByte(*srcPtr);   // B
                        tgt.PrimaryImageBuffer.PixelData[((tgtPixelY * width + pixelX) * 4) + 3] = 255;                    // A
                    }
                }
            }
        }

        // Unit3 to Blue-Green-Red + 100% Opaque alpha, with scaling to make sure full output range is used.
        public static void CopyUnit3_32FToARGB8(Int2 blpixel, Int2 trpixel,
                                                IntPtr src, int width, int height, Image tgt)
        {
            // Maps a component from -1..1 into 0..1 before the byte conversion: -1 gives 0, 0
            // gives 0.5 and 1 gives 1.
            float Adjust(float channel) { return (channel * 0.5f) + 0.5f; }

            unsafe
            {
                for (int pixelY = blpixel.y; pixelY < trpixel.y; ++pixelY)
                {
                    int tgtPixelY = height - pixelY - 1; // First source pixel line
                                                         // should be the last destination pixel line, and the last source
                                                         // pixel line should be the first destination pixel line.
                    for (int pixelX = blpixel.x; pixelX < trpixel.x; ++pixelX)
                    {
                        float* srcPtr = (float*)((int*)src.ToPointer() + (pixelY * width + pixelX) * 3);
                        tgt.PrimaryImageBuffer.PixelData[((tgtPixelY * width + pixelX) * 4) + 2] = Colors.FloatToByte(Adjust(*srcPtr++)); // R
                        tgt.PrimaryImageBuffer.PixelData[((tgtPixelY * width + pixelX) * 4) + 1] = Colors.FloatToByte(Adjust(*srcPtr++)); // G
                        tgt.PrimaryImageBuffer.PixelData[((tgtPixelY * width + pixelX) * 4) + 0] = Colors.FloatToByte(Adjust(*srcPtr));   // B
                        tgt.PrimaryImageBuffer.PixelData[((tgtPixelY * width + pixelX) * 4) + 3] = 255;                    // A
                    }
                }
            }
        }

        /// <summary>
        /// HDR variant for unit vectors: each of the three floats is stored as a 2-byte half at
        /// offsets 0, 2 and 4 of the 8-byte pixel, without the -1..1 remapping that the BGRA8
        /// variant applies.
        /// </summary>
        public static void CopyUnit3_32FToARGB16(Int2 blpixel, Int2 trpixel, IntPtr src, int width, int height, Image tgt)
        {
            unsafe
            {
                for (int pixelY = blpixel.y; pixelY < trpixel.y; ++pixelY)
                {
                    int tgtPixelY = height - pixelY - 1; // First source pixel line
                                                         // should be the last destination pixel line, and the last source
                                                         // pixel line should be the first destination pixel line.
                    for (int pixelX = blpixel.x; pixelX < trpixel.x; ++pixelX)
                    {
                        float* srcPtr = (float*)((int*)src.ToPointer() + (pixelY * width + pixelX) * 3);
                        BitConverterHalf.GetBytes(*srcPtr++).CopyTo(tgt.PrimaryImageBuffer.PixelData, (tgtPixelY * width + pixelX) * 8);        // R
                        BitConverterHalf.GetBytes(*srcPtr++).CopyTo(tgt.PrimaryImageBuffer.PixelData, (tgtPixelY * width + pixelX) * 8 + 2);    // G
                        BitConverterHalf.GetBytes(*srcPtr).CopyTo(tgt.PrimaryImageBuffer.PixelData, (tgtPixelY * width + pixelX) * 8 + 4);      // B
                        BitConverterHalf.GetBytes((ushort)255).Reverse().ToArray().CopyTo(tgt.PrimaryImageBuffer.PixelData, (tgtPixelY * width + pixelX) * 8 + 6);  // A
                    }
                }
            }
        }

        // ObjectId to Blue-Green-Red + 100% Opaque alpha, with scrambling to make
        // sure ObjectIds generate nearby the same color.
        public static void CopyObjectId1_32Int(Int2 blpixel, Int2 trpixel,
                                                    IntPtr src, int width, int height, Image tgt)
        {
            // Mixes the id's bits in six rounds of add, xor and shift; unchecked keeps the
            // additions wrapping modulo 2^32 even when the project enables overflow checks.
            uint JenkinsHash(uint p)
            {
                unchecked
                {
                    p = (p + 0x7ED55D16u) + (p << 12);
                    p = (p ^ 0xC761C23Cu) ^ (p >> 19);
                    p = (p + 0x165667B1u) + (p << 5);
                    p = (p + 0xD3A2646Cu) ^ (p << 9);
                    p = (p + 0xFD7046C5u) + (p << 3);
                    p = (p ^ 0xB55A4F09u) ^ (p >> 16);
                    return p;
                }
            }
            unsafe
            {
                for (int pixelY = blpixel.y; pixelY < trpixel.y; ++pixelY)
                {
                    int tgtPixelY = height - pixelY - 1; // First source pixel line
                                                         // should be the last destination pixel line, and the last source
                                                         // pixel line should be the first destination pixel line.
                    for (int pixelX = blpixel.x; pixelX < trpixel.x; ++pixelX)
                    {
                        // One 32-bit id per pixel; the int pointer steps count pixels.
                        uint* srcPtr = (uint*)((int*)src.ToPointer() + (pixelY * width + pixelX));

                        // Id 0 is drawn opaque black without hashing; every other id takes its
                        // colour from the hash, with the low byte going to red, the next byte to
                        // green and the third byte to blue.
                        if (*srcPtr == 0)
                        {
                            tgt.PrimaryImageBuffer.PixelData[((tgtPixelY * width + pixelX) * 4) + 0] = 0;    // B
                            tgt.PrimaryImageBuffer.PixelData[((tgtPixelY * width + pixelX) * 4) + 1] = 0;    // G
                            tgt.PrimaryImageBuffer.PixelData[((tgtPixelY * width + pixelX) * 4) + 2] = 0;    // R
                            tgt.PrimaryImageBuffer.PixelData[((tgtPixelY * width + pixelX) * 4) + 3] = 255;  // A
                        }
                        else
                        {
                            uint scrambled = JenkinsHash(*srcPtr);
                            tgt.PrimaryImageBuffer.PixelData[((tgtPixelY * width + pixelX) * 4) + 2] = (byte)(scrambled & 0xFFu);        // R
                            tgt.PrimaryImageBuffer.PixelData[((tgtPixelY * width + pixelX) * 4) + 1] = (byte)((scrambled >> 8) & 0xFFu); // G
                            tgt.PrimaryImageBuffer.PixelData[((tgtPixelY * width + pixelX) * 4) + 0] = (byte)((scrambled >> 16) & 0xFFu);// B
                            tgt.PrimaryImageBuffer.PixelData[((tgtPixelY * width + pixelX) * 4) + 3] = 255;     // A
                        }
                    }
                }
            }
        }

        // ObjectId to Blue-Green-Red-Alpha. Converted to Floats
        // to prevent clamping by the displaybuffer
        public static void CopyObjectId1_32IntHdr(Int2 blpixel, Int2 trpixel,
                                                    IntPtr src, int width, int height, Image tgt)
        {
            // This is the same mixing function as in CopyObjectId1_32Int, so both buffer formats
            // derive their channels from identical hash values.
            uint JenkinsHash(uint p)
            {
                unchecked
                {
                    p = (p + 0x7ED55D16u) + (p << 12);
                    p = (p ^ 0xC761C23Cu) ^ (p >> 19);
                    p = (p + 0x165667B1u) + (p << 5);
                    p = (p + 0xD3A2646Cu) ^ (p << 9);
                    p = (p + 0xFD7046C5u) + (p << 3);
                    p = (p ^ 0xB55A4F09u) ^ (p >> 16);
                    return p;
                }
            }
            unsafe
            {
                for (int pixelY = blpixel.y; pixelY < trpixel.y; ++pixelY)
                {
                    int tgtPixelY = height - pixelY - 1; // First source pixel line
                                                         // should be the last destination pixel line, and the last source
                                                         // pixel line should be the first destination pixel line.
                    for (int pixelX = blpixel.x; pixelX < trpixel.x; ++pixelX)
                    {
                        uint* srcPtr = (uint*)((int*)src.ToPointer() + (pixelY * width + pixelX));
                        if (*srcPtr == 0)
                        {
                            BitConverterHalf.GetBytes(0f).CopyTo(tgt.PrimaryImageBuffer.PixelData, (tgtPixelY * width + pixelX) * 8);     // R
                            BitConverterHalf.GetBytes(0f).CopyTo(tgt.PrimaryImageBuffer.PixelData, (tgtPixelY * width + pixelX) * 8 + 2); // G
                            BitConverterHalf.GetBytes(0f).CopyTo(tgt.PrimaryImageBuffer.PixelData, (tgtPixelY * width + pixelX) * 8 + 4); // B
                            BitConverter.GetBytes((ushort)255).Reverse().ToArray().CopyTo(tgt.PrimaryImageBuffer.PixelData, (tgtPixelY * width + pixelX) * 8 + 6);  // A
                        }
                        else
                        {
                            // The channels hold the hash bytes as floats from 0 to 255, not
                            // divided by 255; e.g. a low byte of 0x80 stores 128.0 in red.
                            uint scrambled = JenkinsHash(*srcPtr);
                            BitConverterHalf.GetBytes(Convert.ToSingle((scrambled & 0xFFu))).CopyTo(tgt.PrimaryImageBuffer.PixelData, (tgtPixelY * width + pixelX) * 8);     // R
                            BitConverterHalf.GetBytes(Convert.ToSingle(((scrambled >> 8) & 0xFFu))).CopyTo(tgt.PrimaryImageBuffer.PixelData, (tgtPixelY * width + pixelX) * 8 + 2); // G
                            BitConverterHalf.GetBytes(Convert.ToSingle(((scrambled >> 16) & 0xFFu))).CopyTo(tgt.PrimaryImageBuffer.PixelData, (tgtPixelY * width + pixelX) * 8 + 4);// B
                            BitConverterHalf.GetBytes((ushort)255).Reverse().ToArray().CopyTo(tgt.PrimaryImageBuffer.PixelData, (tgtPixelY * width + pixelX) * 8 + 6);     // A
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Four floats per pixel (offset is the pixel index times 4), each converted to a half at
        /// 2-byte steps within the 8-byte target pixel; the source alpha is kept, not forced
        /// opaque.
        /// </summary>
        public static void CopyRgba_32FToARGB16F(Int2 blpixel, Int2 trpixel,
             IntPtr src, int width, int height, Image tgt)
        {
            unsafe
            {
                for (int pixelY = blpixel.y; pixelY < trpixel.y; ++pixelY)
                {
                    int tgtPixelY = height - pixelY - 1; // First source pixel line
                                                         // should be the last destination pixel line, and the last source
                                                         // pixel line should be the first destination pixel line.
                    for (int pixelX = blpixel.x; pixelX < trpixel.x; ++pixelX)
                    {
                        int tgtIdx = (tgtPixelY * width + pixelX) * 8;
                        float* srcPtr = (float*)((int*)src.ToPointer() + (pixelY * width + pixelX) * 4);
                        BitConverterHalf.GetBytes(*srcPtr++).CopyTo(tgt.PrimaryImageBuffer.PixelData, tgtIdx);     // R
                        BitConverterHalf.GetBytes(*srcPtr++).CopyTo(tgt.PrimaryImageBuffer.PixelData, tgtIdx + 2); // G
                        BitConverterHalf.GetBytes(*srcPtr++).CopyTo(tgt.PrimaryImageBuffer.PixelData, tgtIdx + 4); // B
                        BitConverterHalf.GetBytes(*srcPtr).CopyTo(tgt.PrimaryImageBuffer.PixelData, tgtIdx + 6);   // A
                    }
                }
            }
        }

        /// <summary>
        /// One float per pixel, as in the BGRA8 variant, written through ToARGB16F, which clamps
        /// each value to 0..1.
        /// </summary>
        public static void CopyScalar_32FToARGB16F(Int2 blpixel, Int2 trpixel,
                                                   IntPtr src, int width, int height, Image tgt)
        {
            unsafe
            {
                for (int pixelY = blpixel.y; pixelY < trpixel.y; ++pixelY)
                {
                    int tgtPixelY = height - pixelY - 1; // First source pixel line
                                                         // should be the last destination pixel line, and the last source
                                                         // pixel line should be the first destination pixel line.
                    for (int pixelX = blpixel.x; pixelX < trpixel.x; ++pixelX)
                    {
                        float* srcPtr = (float*)((int*)src.ToPointer() + pixelY * width + pixelX);
                        ToARGB16F(*srcPtr, tgtPixelY * width + pixelX, tgt);
                    }
                }
            }
        }

        private static void CopyDepth_32FToARGB16F(Int2 blpixel, Int2 trpixel,
                                                   IntPtr src, int width, int height, Image tgt)
        {
            // Depth uses the same two-pass normalisation as the BGRA8 path, with the results
            // clamped and stored as halves.
            CopyDepth_32F(blpixel, trpixel, src, width, height, tgt, ToARGB16F);
        }

        /// <summary>
        /// Clamps to 0..1 before converting to half, so 1.5 is stored as 1 and -0.2 as 0. It then
        /// writes the same value to all three colour halves and Opaque to alpha; tgtIdx * 8 turns
        /// the pixel index into a byte offset.
        /// </summary>
        private static void ToARGB16F(float src, int tgtIdx, Image tgt)
        {
            float clamped = src;
            if (clamped < 0.0f)
            {
                clamped = 0.0f;
            }
            else if (clamped > 1.0f)
            {
                clamped = 1.0f;
            }
            var result = BitConverterHalf.GetBytes(clamped);
            result.CopyTo(tgt.PrimaryImageBuffer.PixelData, tgtIdx * 8);        // R
            result.CopyTo(tgt.PrimaryImageBuffer.PixelData, tgtIdx * 8 + 2);    // G
            result.CopyTo(tgt.PrimaryImageBuffer.PixelData, tgtIdx * 8 + 4);    // B
            Opaque.CopyTo(tgt.PrimaryImageBuffer.PixelData, tgtIdx * 8 + 6);    // A
        }

        /// <summary>
        /// Three floats per pixel are converted to halves without clamping, so values outside 0..1
        /// are kept; alpha is set to Opaque.
        /// </summary>
        public static void CopyVector3_32FToARGB16F(Int2 blpixel, Int2 trpixel,
                                                    IntPtr src, int width, int height, Image tgt)
        {
            unsafe
            {
                for (int pixelY = blpixel.y; pixelY < trpixel.y; ++pixelY)
                {
                    int tgtPixelY = height - pixelY - 1; // First source pixel line
                                                         // should be the last destination pixel line, and the last source
                                                         // pixel line should be the first destination pixel line.
                    for (int pixelX = blpixel.x; pixelX < trpixel.x; ++pixelX)
                    {
                        int tgtIdx = (tgtPixelY * width + pixelX) * 8;
                        float* srcPtr = (float*)((int*)src.ToPointer() + (pixelY * width + pixelX) * 3);
                        BitConverterHalf.GetBytes(*srcPtr++).CopyTo(tgt.PrimaryImageBuffer.PixelData, tgtIdx);     // R
                        BitConverterHalf.GetBytes(*srcPtr++).CopyTo(tgt.PrimaryImageBuffer.PixelData, tgtIdx + 2); // G
                        BitConverterHalf.GetBytes(*srcPtr).CopyTo(tgt.PrimaryImageBuffer.PixelData, tgtIdx + 4);   // B
                        Opaque.CopyTo(tgt.PrimaryImageBuffer.PixelData, tgtIdx + 6);                               // A
                    }
                }
            }
        }

        /// <summary>
        /// Applies operation to the given bottom-origin region of every composed layer of every
        /// canvas, after flipping the rows to the image's top-origin storage. Each image is
        /// bounds-checked just before it is modified, so a throw leaves the earlier images already
        /// changed.
        /// </summary>
        public void ModifyPixels(Int2 blpixel, Int2 trpixel, ImageTransformerPerColor.PixelOperatorDelegate operation)
        {
            foreach (IComposedPixelData pixelData in PixelDataList)
            {
                foreach (Image image in pixelData.Layers)
                {
                    if ((trpixel.X > image.Width) || (trpixel.Y > image.Height))
                    {
                        throw new ArgumentOutOfRangeException("trpixel");
                    }

                    // Example with image height 100 and y from 20 to 60: the rows handed to
                    // ModifyPixels run from 40 to 80.
                    Int2 flippedBlpixel = new Int2(blpixel.x, image.Height - trpixel.y);
                    Int2 flippedTrpixel = new Int2(trpixel.x, image.Height - blpixel.y);
                    ImageTransformerPerColor.ModifyPixels(image.PrimaryImageBuffer, flippedBlpixel,
                                                          flippedTrpixel, operation);
                }
            }
        }

        /// <summary>
        /// Stamps the watermark over each layer already composed with no region limit, unlike
        /// Compose, which limits it to the copied rectangle; nothing happens while no watermark is
        /// set.
        /// </summary>
        public void AddWatermark()
        {
            int numCanvases = PixelDataList.Count;
            for (int canvasIndex = 0; canvasIndex < numCanvases; ++canvasIndex)
            {
                int numLayersInCanvas = PixelDataList[canvasIndex].Layers.Count;
                for (int layerIndex = 0; layerIndex < numLayersInCanvas; ++layerIndex)
                {
                    if (WatermarkImage.Watermark is not null)
                    {
                        AddWatermark(canvasIndex, layerIndex);
                    }
                }
            }
        }

        /// <summary>
        /// Stamps one layer with no region; canvasIndex and layerIndex must already exist in
        /// PixelDataList.
        /// </summary>
        protected void AddWatermark(int canvasIndex, int layerIndex)
        {
            AddWatermark(PixelDataList[canvasIndex].Layers[layerIndex]);
        }

        /// <summary>
        /// Scales the watermark down proportionally when it is wider than the target, then blends
        /// it at the bottom-right corner. Example: a 400x100 watermark on a 200-wide image gets a
        /// factor of 0.5 and becomes 200x50. A watermark that is taller but not wider than the
        /// target is used at full size.
        /// </summary>
        private void AddWatermark(Image target, Rectangle? region = null)
        {
            Image watermark = WatermarkImage.Watermark;

            if (watermark is not null)
            {
                // Only the width decides scaling: with the factor target.Width / watermark.Width
                // the scaled width matches the target width, and the height shrinks by the same
                // factor, truncated to an int.
                if (watermark.Width > target.Width)
                {
                    float perWatermarkOutput = (float)target.Width / (float)watermark.Width;
                    Int2 scaledSize = new Int2((int)((float)watermark.Width * perWatermarkOutput),
                                               (int)((float)watermark.Height * perWatermarkOutput));
                    // The cache is checked only by size, so it is reused whenever the needed width
                    // and height match and rebuilt otherwise.
                    if ((scaledWatermarkImage is null) || (scaledWatermarkImage.Width != scaledSize.x) ||
                        (scaledWatermarkImage.Height != scaledSize.y))
                    {
                        scaledWatermarkImage = ImageTransformerBlender.ResizeBilinear(watermark, scaledSize);
                    }
                    watermark = scaledWatermarkImage;
                }
                // Example: an 800x600 target and a 200x50 watermark give a rectangle placed at
                // (600, 550).
                Rectangle rectangle = new Rectangle(0, 0, watermark.Width, watermark.Height);

                // bottom right alignment of the watermark relative to the destination image:
                rectangle.X = target.Width - rectangle.Width;
                rectangle.Y = target.Height - rectangle.Height;

                // region is passed through to BlendImage unchanged; Compose supplies the copied
                // rectangle, and the other overloads pass null.
                ImageTransformerBlender.BlendImage(target, watermark, rectangle, false, region);
            }
        }
    }
}
