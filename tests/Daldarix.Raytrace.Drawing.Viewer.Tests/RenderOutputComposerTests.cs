/*
 * Checks how RenderOutputComposer turns the layers of a MemoryTarget into one image per layer in
 * PixelDataList. The tests cover channel order and row flipping, the conversion for each pixel
 * format, depth stretched over the composed region, the buffer format chosen from the format and
 * the HDR flag, a watermark stamped in the bottom-right corner, and ModifyPixels working in source
 * coordinates. Each test builds its input with MemoryTarget.Add, composes a region given by two
 * corners, and reads channel values back as floats through Pixels.At.
 */
using System;
using System.Linq;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Interfaces.Framework;
using Daldarix.Common.Interfaces.Raytrace;
using Daldarix.Exchange.Imaging.Types;
using Daldarix.Raytrace.Drawing.Viewer.Render;
using Xunit;

namespace Daldarix.Raytrace.Drawing.Viewer.Tests
{
    public class RenderOutputComposerTests
    {
        /// <summary>
        /// A 4x2 beauty layer whose pixels all differ, so each assertion can tell which source
        /// pixel landed where; index i runs along rows of four, so pixel 7 is the top right.
        /// </summary>
        private static MemoryTarget Beauty4x2()
        {
            // Source pixel i is (10 + i, 100, 200 + i, 255) in RGBA; row 0 is the bottom.
            byte[] rgba = Enumerable.Range(0, 8).SelectMany(i => new byte[] { (byte)(10 + i), 100, (byte)(200 + i), 255 }).ToArray();
            return new MemoryTarget(4, 2).Add(RenderLayers.Beauty, PixelFormats.Rgba_Fm, rgba);
        }

        [Fact]
        public void ComposeTurnsEachCanvasIntoARowFlippedBgraImage()
        {
            var composer = new RenderOutputComposer(new WatermarkSource());
            composer.Compose(Beauty4x2(), new Int2(0, 0), new Int2(4, 2));

            var image = composer.PixelDataList[0].Layers[0];
            Assert.Equal(RenderLayers.Beauty, composer.PixelDataList[0].RenderLayer);
            Assert.Equal(ImageBufferFormat.BGRA8, image.PrimaryImageBuffer.Format);
            // Source pixel 0 (10, 100, 200) is at the bottom left; the image stores that row as
            // row 1, with red and blue swapped into BGRA order.
            Assert.Equal(new float[] { 200, 100, 10, 255 }, Pixels.At(image, 0, 1));
            // Source pixel 7 (17, 100, 207), the top right, lands in image row 0 at x 3.
            Assert.Equal(new float[] { 207, 100, 17, 255 }, Pixels.At(image, 3, 0));
        }

        [Fact]
        public void EachPixelFormatHasItsConversion()
        {
            // Each layer has two pixels; the canvas indices below follow the order in which the
            // layers are added.
            var target = new MemoryTarget(2, 1)
                .Add(RenderLayers.Beauty, PixelFormats.Rgba_Int8_Linear, new byte[] { 1, 2, 3, 0, 4, 5, 6, 0 })
                .Add(RenderLayers.Shadow, PixelFormats.Scalar_Fm, 0.5f, 2f)
                .Add(RenderLayers.Diffuse, PixelFormats.Vector3_Fm, 1f, 0f, 0.5f, 0f, 0f, 0f)
                .Add(RenderLayers.Surface, PixelFormats.Unit3_Fm, -1f, 0f, 1f, 0f, 0f, 0f)
                .Add(RenderLayers.Segmentation, PixelFormats.ObjectId1_Int32, BitConverter.GetBytes(0).Concat(BitConverter.GetBytes(7)).ToArray())
                .Add(RenderLayers.Specular, PixelFormats.Rgba_32F, 2f, 0.5f, 0.25f, 1f, 0f, 0f, 0f, 0f);
            var composer = new RenderOutputComposer(new WatermarkSource());
            composer.Compose(target, new Int2(0, 0), new Int2(2, 1));

            Func<int, int, float[]> at = (canvas, x) => Pixels.At(composer.PixelDataList[canvas].Layers[0], x, 0);
            // Linear 8-bit RGBA keeps its bytes, swaps to BGRA and gets an opaque alpha although
            // the source alpha is 0.
            Assert.Equal(new float[] { 3, 2, 1, 255 }, at(0, 0));
            // Scalars scale by 255 and round: 0.5 gives 127.5, which rounds to 128, and 2 clamps
            // to 255.
            Assert.Equal(new float[] { 128, 128, 128, 255 }, at(1, 0));
            Assert.Equal(new float[] { 255, 255, 255, 255 }, at(1, 1));
            // The vector (1, 0, 0.5) in BGRA order: blue 0.5 becomes 128, green 0, red 255.
            Assert.Equal(new float[] { 128, 0, 255, 255 }, at(2, 0));
            // Unit vectors map -1..1 onto 0..255, so (-1, 0, 1) becomes red 0, green 128, blue
            // 255.
            Assert.Equal(new float[] { 255, 128, 0, 255 }, at(3, 0));
            // Object id 0 comes out black; id 7 gets some other colour, which is only asserted to
            // differ.
            Assert.Equal(new float[] { 0, 0, 0, 255 }, at(4, 0));
            Assert.NotEqual(at(4, 0), at(4, 1));
            // 32-bit float RGBA goes to a half-float image and keeps values above 1 unclamped.
            Assert.Equal(ImageBufferFormat.BGRA16F, composer.PixelDataList[5].Layers[0].PrimaryImageBuffer.Format);
            Assert.Equal(new float[] { 2f, 0.5f, 0.25f, 1f }, at(5, 0));

            var halfFloat = new MemoryTarget(1, 1).Add(RenderLayers.Beauty, PixelFormats.Rgba_16F, new byte[8]);
            // 16-bit float input has no conversion, so Compose throws.
            Assert.Throws<NotSupportedException>(() => composer.Compose(halfFloat, new Int2(0, 0), new Int2(1, 1)));
        }

        [Fact]
        public void DepthIsStretchedOverTheRegionAndNoHitIsWhite()
        {
            // 3.4028235E+38 is float.MaxValue, the depth of a pixel with no hit.
            var target = new MemoryTarget(4, 1).Add(RenderLayers.Surface, PixelFormats.Depth_Fm, 2f, 7f, 12f, 3.4028235E+38f);
            var composer = new RenderOutputComposer(new WatermarkSource());
            composer.Compose(target, new Int2(0, 0), new Int2(4, 1));
            var depth = composer.PixelDataList[0].Layers[0];
            // Hits span 2..12, so a depth d maps to (d - 2) / 10 * 255, and 7 gives 127.5, rounded
            // to 128; the no-hit pixel becomes 255 and is not counted in the range.
            Assert.Equal(new[] { 0f, 128f, 255f, 255f }, Enumerable.Range(0, 4).Select(x => Pixels.At(depth, x, 0)[0]));

            // A spread of at most 0.1 is only shifted, not scaled.
            var flat = new MemoryTarget(2, 1).Add(RenderLayers.Surface, PixelFormats.Depth_Fm, 5f, 5.05f);
            composer = new RenderOutputComposer(new WatermarkSource());
            composer.Compose(flat, new Int2(0, 0), new Int2(2, 1));
            // 5.05 - 5 is 0.05, and 0.05 * 255 = 12.75 rounds to 13: the minimum still goes to 0,
            // but the spread is not stretched to 255.
            Assert.Equal(new[] { 0f, 13f }, Enumerable.Range(0, 2).Select(x => Pixels.At(composer.PixelDataList[0].Layers[0], x, 0)[0]));
        }

        [Fact]
        public void AnalysisPassesFollowTheHdrFlagAndColourFormatsDoNot()
        {
            // Analysis passes get bytes or half floats according to the HDR flag.
            foreach (var format in new[] { PixelFormats.Depth_Fm, PixelFormats.Scalar_Fm, PixelFormats.Vector3_Fm, PixelFormats.Unit3_Fm, PixelFormats.ObjectId1_Int32 })
            {
                Assert.Equal(ImageBufferFormat.BGRA8, RenderOutputComposer.PixelToBufferFormat(format, false));
                Assert.Equal(ImageBufferFormat.BGRA16F, RenderOutputComposer.PixelToBufferFormat(format, true));
            }
            // Colour formats ignore the flag: byte RGBA stays 8-bit even for HDR, and 32-bit float
            // stays half float even for LDR.
            Assert.Equal(ImageBufferFormat.BGRA8, RenderOutputComposer.PixelToBufferFormat(PixelFormats.Rgba_Fm, true));
            Assert.Equal(ImageBufferFormat.BGRA16F, RenderOutputComposer.PixelToBufferFormat(PixelFormats.Rgba_32F, false));

            // An HDR target composes a scalar pass into half floats, clamped to 0..1.
            var target = new MemoryTarget(2, 1) { IsHdr = true }.Add(RenderLayers.Shadow, PixelFormats.Scalar_Fm, 0.25f, 3f);
            var composer = new RenderOutputComposer(new WatermarkSource());
            composer.Compose(target, new Int2(0, 0), new Int2(2, 1));
            var image = composer.PixelDataList[0].Layers[0];
            Assert.Equal(new[] { 0.25f, 0.25f, 0.25f, 1f }, Pixels.At(image, 0, 0));
            Assert.Equal(new[] { 1f, 1f, 1f, 1f }, Pixels.At(image, 1, 0));

            // Switching the target back to LDR reallocates the image in the byte format.
            target.IsHdr = false;
            // The same composer and canvas 0 are reused, so this checks that the buffer is rebuilt
            // when the format changes rather than kept from the HDR pass.
            composer.Compose(target, new Int2(0, 0), new Int2(2, 1));
            Assert.Equal(ImageBufferFormat.BGRA8, composer.PixelDataList[0].Layers[0].PrimaryImageBuffer.Format);
        }

        [Fact]
        public void WatermarkSitsBottomRightAndWideOnesAreShrunkToTheWidth()
        {
            // A 2x1 watermark in BGRA: an opaque white pixel, then red with alpha 128.
            var watermark = new WatermarkSource { Watermark = WatermarkSource.Bgra(2, 1, 255, 255, 255, 255, 0, 0, 255, 128) };
            var composer = new RenderOutputComposer(watermark);
            composer.Compose(Beauty4x2(), new Int2(0, 0), new Int2(4, 2));
            var image = composer.PixelDataList[0].Layers[0];
            // The image's bottom row is row 1, so the watermark's two pixels cover x 2 and 3
            // there.
            Assert.Equal(new float[] { 255, 255, 255, 255 }, Pixels.At(image, 2, 1));
            // Half-transparent red over source pixel 3 (13, 100, 203).
            Assert.Equal(new float[] { 101, 50, 134, 255 }, Pixels.At(image, 3, 1));
            // Pixels left of the watermark and in the top row are plain copies of the source.
            Assert.Equal(new float[] { 201, 100, 11, 255 }, Pixels.At(image, 1, 1));
            Assert.Equal(new float[] { 207, 100, 17, 255 }, Pixels.At(image, 3, 0));

            // Composing parts again stamps only the pixels they copy, so the watermark does not build up.
            composer.Compose(Beauty4x2(), new Int2(3, 0), new Int2(4, 1));
            // The first region is source pixel 3 alone, which is image (3, 1) under the red
            // watermark pixel; this second region is the source's top row, image row 0, where no
            // watermark falls.
            composer.Compose(Beauty4x2(), new Int2(0, 1), new Int2(4, 2));
            Assert.Equal(new float[] { 101, 50, 134, 255 }, Pixels.At(image, 3, 1));
            Assert.Equal(new float[] { 255, 255, 255, 255 }, Pixels.At(image, 2, 1));

            // 8x2 opaque blue becomes 4x1 and covers the bottom row only.
            watermark.Watermark = WatermarkSource.Bgra(8, 2, Enumerable.Repeat(new byte[] { 255, 0, 0, 255 }, 16).SelectMany(p => p).ToArray());
            // Width 8 on a 4-wide image halves the watermark to 4x1, keeping its aspect ratio.
            composer.Compose(Beauty4x2(), new Int2(0, 0), new Int2(4, 2));
            image = composer.PixelDataList[0].Layers[0];
            Assert.All(Enumerable.Range(0, 4), x => Assert.Equal(new float[] { 255, 0, 0, 255 }, Pixels.At(image, x, 1)));
            // Image row 0 is the source's top row; its first pixel is source pixel 4 (14, 100,
            // 204).
            Assert.Equal(new float[] { 204, 100, 14, 255 }, Pixels.At(image, 0, 0));
        }

        [Fact]
        public void ModifyPixelsWorksInSourceCoordinatesAndRejectsRegionsOutsideTheImage()
        {
            var composer = new RenderOutputComposer(new WatermarkSource());
            composer.Compose(Beauty4x2(), new Int2(0, 0), new Int2(4, 2));
            // The region is source row 0 at x 0 and 1, which is image row 1 after the flip.
            composer.ModifyPixels(new Int2(0, 0), new Int2(2, 1), (ref float r, ref float g, ref float b, ref float a) => g = 0f);
            var image = composer.PixelDataList[0].Layers[0];
            Assert.Equal(new float[] { 200, 0, 10, 255 }, Pixels.At(image, 0, 1));
            Assert.Equal(new float[] { 202, 100, 12, 255 }, Pixels.At(image, 2, 1));
            Assert.Equal(new float[] { 204, 100, 14, 255 }, Pixels.At(image, 0, 0));
            // A region reaching x 5 on a 4-wide image throws instead of being clipped.
            Assert.Throws<ArgumentOutOfRangeException>(() => composer.ModifyPixels(new Int2(0, 0), new Int2(5, 1), (ref float r, ref float g, ref float b, ref float a) => { }));

            // Half floats are stored red first, as the composer writes them; the operation changes the channel it names.
            var hdr = new MemoryTarget(1, 1).Add(RenderLayers.Beauty, PixelFormats.Rgba_32F, 2f, 0.5f, 0.25f, 1f);
            // Composing a 1x1 target into the same composer leaves canvas 0 holding a half-float
            // image.
            composer.Compose(hdr, new Int2(0, 0), new Int2(1, 1));
            composer.ModifyPixels(new Int2(0, 0), new Int2(1, 1), (ref float r, ref float g, ref float b, ref float a) => r = 0f);
            Assert.Equal(new[] { 0f, 0.5f, 0.25f, 1f }, Pixels.At(composer.PixelDataList[0].Layers[0], 0, 0));
        }
    }
}
