/*
 * Turns an Image's pixel data into an RprImage for a render context. For environments, LDR bytes
 * are used first, then HDR floats, and otherwise the RGBE data is decoded to floats. That buffer
 * is then padded to a requested aspect ratio, flipped, cropped to a tile, pinned, and handed to
 * the RprImage constructor with a format and descriptor. For materials, bytes are preferred (RGBE
 * is converted to bytes), HDR floats are the fallback, and the result is always flipped vertically
 * into a new buffer. The pixel helpers split rows across Parallel.For.
 */
using System;
using System.Diagnostics;
using System.Numerics;
using System.Threading.Tasks;
using LANLETRA.ProRender.RadeonProRender;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Interfaces.Raytrace.Data;
using ImageFormat = FireRender.LANLETRA.RenderEngine.Core.Rpr.ImageFormat;
using ImageDesc = FireRender.LANLETRA.RenderEngine.Core.Rpr.ImageDesc;

#nullable enable

namespace LANLETRA.ProRender.Common
{
    static partial class ImageExtensions
    {
        /// <summary>
        /// Passed as ImageFormat.Type: the first for byte buffers, the second for float buffers.
        /// </summary>
        private const uint ComponentTypeUint8 = 1;
        private const uint ComponentTypeFloat32 = 3;

        /// <summary>
        /// Shared-exponent decode: each channel is scaled by 2^(e-136), which is the mantissa/256
        /// times 2^(e-128); for example r=128, e=129 gives 128*2^-7 = 1.0.
        /// </summary>
        public static Vector3 RgbeToFloat(byte r, byte g, byte b, byte e)
        {
            // e is a byte, so this only catches e = 0, which decodes to black.
            if (e <= 0)
            {
                return Vector3.Zero;
            }

            var result = new Vector3(0, 0, 0);
            var v = (float) Math.Pow(2, e - (128 + 8));
            result.X = r * v;
            result.Y = g * v;
            result.Z = b * v;
            return result;
        }

        /// <summary>
        /// Reads the input as groups of 4 bytes and writes 3 floats per group. Trailing bytes that
        /// do not fill a group are ignored: 10 bytes give 2 pixels and 6 floats. Null input returns
        /// null.
        /// </summary>
        public static float[] RgbeToFloat(byte[] rgbe)
        {
            if (rgbe == null)
                return null!;

            var len = rgbe.Length / 4;
            var rgb = new float[len * 3];
            // Each iteration reads and writes only its own pixel's slots, so iterations never
            // touch the same elements.
            Parallel.For(0, len, i =>
            {
                var j = i * 4;
                var k = i * 3;
                var color = RgbeToFloat(rgbe[j], rgbe[j + 1], rgbe[j + 2], rgbe[j + 3]);
                rgb[k] = color.X;
                rgb[k + 1] = color.Y;
                rgb[k + 2] = color.Z;
            });
            return rgb;
        }

        /// <summary>
        /// Flips Vertically
        /// </summary>
        public static unsafe void FlipY(byte* src, byte* dst, int width, int height, int sizeOfPixel)
        {
            // FlipX isn't required yet
            Debug.Assert(width > 0 && height > 0);

            var endY = height - 1;
            // Only the top height/2 rows are visited, each swapped with its mirror row. With
            // height 4, row 0 pairs with row 3 and row 1 with row 2. For an odd height the middle
            // row is not written.
            Parallel.For(0, height / 2, y =>
            {
                // Pixel indices of row y and its mirror row; they are multiplied by sizeOfPixel to
                // get byte offsets.
                var start = y * width;
                var end = (endY - y) * width;
                for (var x = 0; x < width; x++)
                {
                    SwapImagePixels(src, dst, (start + x) * sizeOfPixel, (end + x) * sizeOfPixel, sizeOfPixel);
                }
            });
        }

        /// <summary>
        /// The tuple reads both source pixels before writing. With src == dst this swaps in place;
        /// with separate arrays, each pixel lands at the mirrored position in dst.
        /// </summary>
        private static void SwapImagePixels<T>(T[] src, T[] dst, int pos1, int pos2, int numComponents)
        {
            for (var i = 0; i < numComponents; i++)
            {
                (dst[pos2 + i], dst[pos1 + i]) = (src[pos1 + i], src[pos2 + i]);
            }
        }

        private static unsafe void SwapImagePixels(byte* src, byte* dst, int pos1, int pos2, int numComponents)
        {
            for (var i = 0; i < numComponents; i++)
            {
                (dst[pos2 + i], dst[pos1 + i]) = (src[pos1 + i], src[pos2 + i]);
            }
        }

        /// <summary>
        /// Flips the image. Note: src == dst is only possible if either flipX or flipY is true.
        /// </summary>
        public static void FlipImage<T>(T[] src, T[] dst, int width, int height, int numComponents,
            bool flipX, bool flipY)
        {
            // When both flags are set, every row is visited, but only the left half of each row
            // plus, for rows in the upper half, the middle column. Each visit swaps pixel (x,y) with (endX-x, endY-y).
            var endX = width - 1;
            var endY = height - 1;
            if (flipX && flipY)
            {
                Parallel.For(0, height, y =>
                {
                    var start = y * width;
                    var end = (endY - y) * width;
                    // The middle column of an odd width is swapped only from the upper half of the
                    // rows, so each pair is swapped once and still reaches dst when dst is a separate array.
                    for (var x = 0; x < width / 2 + (width % 2 != 0 && y <= endY - y ? 1 : 0); x++)
                    {
                        SwapImagePixels(src,
                            dst,
                            (start + x) * numComponents,
                            (end + endX - x) * numComponents,
                            numComponents);
                    }
                });
            }
            else if (flipX)
            {
                Parallel.For(0, height, y =>
                {
                    var start = y * width;
                    // The + width % 2 includes the middle column of an odd width, which maps onto
                    // itself. With width 5 the pairs are 0↔4, 1↔3 and 2↔2, so when dst is a
                    // separate array the middle column is still copied.
                    for (var x = 0; x < width / 2 + width % 2; x++)
                    {
                        SwapImagePixels(src,
                            dst,
                            (start + x) * numComponents,
                            (start + endX - x) * numComponents,
                            numComponents);
                    }
                });
            }
            else if (flipY)
            {
                // The middle row of an odd height is included for the same reason: with height 3,
                // rows 0↔2 and 1↔1 are visited.
                Parallel.For(0, height / 2 + height % 2, y =>
                {
                    var start = y * width;
                    var end = (endY - y) * width;
                    for (var x = 0; x < width; x++)
                    {
                        SwapImagePixels(src, dst, (start + x) * numComponents, (end + x) * numComponents,
                            numComponents);
                    }
                });
            }
            else if (src != dst)
            {
                // Neither flag set: a plain copy when the arrays differ; when they are the same
                // array nothing needs to change.
                Array.Copy(src, dst, dst.Length);
            }
        }

        /// <summary>
        /// Pads instead of scaling: the image is centred on a larger canvas whose new cells keep
        /// default(T), i.e. zero. If the target ratio is wider, columns are added; otherwise rows
        /// are added. The out values report the new size, and a new array is always returned.
        /// </summary>
        public static T[] AdjustAspectRatio<T>(T[] data, int width, int height, int numComponents,
            float newAspectRatio, out int newWidth, out int newHeight)
        {
            var ratio = (float) width / height;
            newWidth = width;
            newHeight = height;
            if (newAspectRatio > ratio)
            {
                // Example: a 100x100 image with ratio 2 gives newW 200 and a horizontal offset of
                // 100-50 = 50, so the source fills columns 50..149.
                var newW = (int) (height * newAspectRatio);
                var newData = new T[newW * height * numComponents];

                Parallel.For(0, height, y =>
                {
                    for (var x = 0; x < width; x++)
                    {
                        var pos = (y * width + x) * numComponents;
                        var newPos = (y * newW + x + (newW / 2 - width / 2)) * numComponents;
                        for (var i = 0; i < numComponents; i++)
                        {
                            newData[newPos + i] = data[pos + i];
                        }
                    }
                });
                newWidth = newW;
                return newData;
            }
            else
            {
                // Example: a 200x100 image with ratio 1 gives newH 200 and a vertical offset of
                // 100-50 = 50, so the source fills rows 50..149.
                var newH = (int) (width / newAspectRatio);
                var newData = new T[width * newH * numComponents];
                Parallel.For(0, height, y =>
                {
                    for (var x = 0; x < width; x++)
                    {
                        var pos = (y * width + x) * numComponents;
                        var newPos = ((y + (newH / 2 - height / 2)) * width + x) * numComponents;
                        for (var i = 0; i < numComponents; i++)
                        {
                            newData[newPos + i] = data[pos + i];
                        }
                    }
                });
                newHeight = newH;
                return newData;
            }
        }

        /// <summary>
        /// The tile is in normalized [0,1] coordinates, and the full unit rectangle returns the
        /// same array untouched. Otherwise start and size are rounded to pixels and copied row by
        /// row into a new array, and width/height are updated through ref. For a 100-pixel width,
        /// Min.X 0.25 and Width 0.5 give a start of 25 and width of 50.
        /// </summary>
        private static T[] GetImageTile<T>(T[] data, ref int width, ref int height, int dataSize, Rect2F tile)
        {
            if (tile == new Rect2F(Vector2.Zero, Vector2.One))
            {
                return data;
            }

            var newWidth = (int) Math.Round(width * tile.Width);
            var newHeight = (int) Math.Round(height * tile.Height);

            var newStartX = (int) Math.Round(tile.Min.X * width);
            var newStartY = (int) Math.Round(tile.Min.Y * height);

            //clamp to old width and height
            if (newStartX + newWidth > width)
            {
                newWidth = width - newStartX;
            }

            if (newStartY + newHeight > height)
            {
                newHeight = height - newStartY;
            }

            // The component count comes from the buffer length rather than from a parameter.
            var numComponents = data.Length / (width * height);

            var newData = new T[newWidth * newHeight * numComponents];
            for (var i = 0; i < newHeight; i++)
            {
                var oldX = (i + newStartY) * width * numComponents + newStartX * numComponents;
                var newX = i * newWidth * numComponents;
                // BlockCopy works with byte offsets, so element counts are multiplied by dataSize:
                // 1 for bytes, sizeof(float) for floats.
                Buffer.BlockCopy(data, oldX * dataSize,
                    newData, newX * dataSize,
                    newWidth * numComponents * dataSize);
            }

            width = newWidth;
            height = newHeight;

            return newData;
        }

        public static unsafe RprImage CreateRprImageForEnvironment(this RprContext context, Image image,
            bool flipY, bool flipX, Rect2F tile, float newAspectRatio = 0)
        {
            var ldrData = image.LDRColorData;
            var hdrData = image.HDRColorData;

            // we don't want converting / flipping / aspect changes
            // on image data that we didn't create ourselves
            var dataHasChanged = true;

            if (hdrData == null && ldrData == null)
            {
                // Neither LDR nor HDR data is present, so RGBE is decoded. The decoded array is
                // new, so later steps may modify it in place.
                hdrData = RgbeToFloat(image.RGBEColorData!);
                dataHasChanged = false;
            }

            var numComponents = ldrData != null
                ? ldrData.Length
                : (hdrData != null
                    ? hdrData.Length
                    : 0);

            // Components per pixel are found by dividing buffer length by pixel count: an RGBA
            // byte buffer gives 4, decoded RGBE gives 3.
            numComponents /= image.Resolution.X * image.Resolution.Y;
            var width = image.Resolution.X;
            var height = image.Resolution.Y;
            // The default 0 disables padding, and so does a ratio within epsilon of the current
            // width/height.
            var changeAspectRatio = newAspectRatio > MathExtensions.Epsilon &&
                                    !MathExtensions.AreEqual(newAspectRatio, (float) width / height, MathExtensions.Epsilon);

            if (ldrData != null)
            {
                if (changeAspectRatio)
                {
                    dataHasChanged = false;
                    ldrData = AdjustAspectRatio(ldrData, width, height, numComponents, newAspectRatio,
                        out width, out height);
                }

                if (flipX || flipY)
                {
                    if (dataHasChanged)
                    {
                        dataHasChanged = false;
                        var newData = new byte[ldrData.Length];
                        FlipImage(ldrData, newData, width, height, numComponents, flipX, flipY);
                        ldrData = newData;
                    }
                    else
                    {
                        FlipImage(ldrData, ldrData, width, height, numComponents, flipX, flipY);
                    }
                }

                // Cropping runs after padding and flipping, so the tile rectangle refers to the
                // final orientation and size.
                ldrData = GetImageTile(ldrData, ref width, ref height, 1, tile);

                // The array is pinned only while the RprImage constructor runs; an empty buffer
                // fails here on index 0.
                fixed (byte* ptr = &ldrData[0])
                {
                    var fmt = new ImageFormat {NumComponents = (uint) numComponents, Type = ComponentTypeUint8};
                    // RowPitch is in bytes: for byte data it equals width times components.
                    var imgDesc = new ImageDesc {Width = (uint) width, Height = (uint) height, RowPitch = (uint) (width * numComponents)};
                    return new RprImage(context, fmt, imgDesc, (IntPtr) ptr);
                }
            }
            else
            {
                if (changeAspectRatio)
                {
                    dataHasChanged = false;
                    hdrData = AdjustAspectRatio(hdrData!,
                        width, height, numComponents, newAspectRatio,
                        out width, out height);
                }

                if (flipX || flipY)
                {
                    if (dataHasChanged)
                    {
                        dataHasChanged = false;
                        var newData = new float[hdrData!.Length];
                        FlipImage(hdrData, newData, width, height, numComponents, flipX, flipY);
                        hdrData = newData;
                    }
                    else
                    {
                        FlipImage(hdrData!, hdrData!, width, height, numComponents, flipX, flipY);
                    }
                }

                hdrData = GetImageTile(hdrData!, ref width, ref height, sizeof(float), tile);

                fixed (float* ptr = &hdrData![0])
                {
                    var fmt = new ImageFormat {NumComponents = (uint) numComponents, Type = ComponentTypeFloat32};
                    var imgDesc = new ImageDesc
                        {Width = (uint) width, Height = (uint) height, RowPitch = (uint) (width * numComponents * sizeof(float))};
                    return new RprImage(context, fmt, imgDesc, (IntPtr) ptr);
                }
            }
        }

        /// <summary>
        /// Byte data is preferred; RGBE is converted to 8-bit rather than float here. The result is
        /// always flipped vertically into a new array, so the Image's own buffers are left
        /// unchanged.
        /// </summary>
        public static unsafe RprImage CreateRprImageForMaterials(this RprContext context, Image image)
        {
            var width = (uint) image.Resolution.X;
            var height = (uint) image.Resolution.Y;
            if (image.LDRColorData != null || image.RGBEColorData != null)
            {
                var ldrData = image.LDRColorData ?? Daldarix.Common.Image.PixelDataConverter.RGBE8ToARGB8(image.RGBEColorData!,
                    image.Resolution.X,
                    image.Resolution.Y,
                    true);
                var numComponents = (uint) ldrData.Length / (width * height);
                var newData = new byte[ldrData.Length];
                FlipImage(ldrData, newData, image.Resolution.X, image.Resolution.Y, (int) numComponents, flipX: false, flipY: true);

                fixed (byte* ptr = &newData[0])
                {
                    var fmt = new ImageFormat {NumComponents = numComponents, Type = ComponentTypeUint8};
                    var imgDesc = new ImageDesc {Width = width, Height = height, RowPitch = width * numComponents};
                    return new RprImage(context, fmt, imgDesc, (IntPtr) ptr);
                }
            }

            // HDR floats are used only when the image has no byte or RGBE data.
            if (image.HDRColorData != null)
            {
                var hdrData = image.HDRColorData;
                var numComponents = (uint) hdrData.Length / (width * height);
                var newData = new float[hdrData.Length];
                FlipImage(hdrData, newData, image.Resolution.X, image.Resolution.Y, (int) numComponents, flipX: false, flipY: true);

                fixed (float* ptr = &newData[0])
                {
                    var fmt = new ImageFormat {NumComponents = numComponents, Type = ComponentTypeFloat32};
                    var imgDesc = new ImageDesc {Width = width, Height = height, RowPitch = width * sizeof(float) * numComponents};

                    return new RprImage(context, fmt, imgDesc, (IntPtr) ptr);
                }
            }

            // Reached only when the image has none of the three pixel buffers.
            throw new NotSupportedException();
        }
    }
}
