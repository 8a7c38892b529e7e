/*
 * Test doubles for the viewer tests. MemoryTarget is a render target whose canvases point at
 * unmanaged copies of the given pixel arrays. WatermarkSource holds a watermark image, and
 * CameraModel is a camera data model with fixed defaults. Pixels reads one pixel back from an
 * Image. Apart from the canvas list, MemoryTarget keeps only plain property values; its Set,
 * Update and Dispose methods do nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Interfaces.Drawing;
using Daldarix.Common.Interfaces.Framework;
using Daldarix.Common.Interfaces.Raytrace;
using Daldarix.Exchange.Imaging.Types;
using Daldarix.Raytrace.RendererApi.Mapper.Interfaces;

namespace Daldarix.Raytrace.Drawing.Viewer.Tests
{
    /// <summary>
    /// A render target whose canvases (one layer each) hold given pixels, rows bottom-up.
    /// </summary>
    internal class MemoryTarget : IRenderTarget, IRenderTargetData
    {
        /// <summary>
        /// Each canvas holds its layer kind, its pixel format and a pointer to an unmanaged copy of
        /// its bytes.
        /// </summary>
        private readonly List<(RenderLayers Kind, PixelFormats Format, IntPtr Data)> canvases = new List<(RenderLayers, PixelFormats, IntPtr)>();

        public MemoryTarget(int width, int height)
        {
            Width = width;
            Height = height;
        }

        /// <summary>
        /// Copies the bytes into memory from Marshal.AllocHGlobal and returns this so calls can be
        /// chained. The length is not checked against Width, Height or the format.
        /// </summary>
        public MemoryTarget Add(RenderLayers kind, PixelFormats format, byte[] pixels)
        {
            IntPtr data = Marshal.AllocHGlobal(pixels.Length);
            Marshal.Copy(pixels, 0, data, pixels.Length);
            canvases.Add((kind, format, data));
            return this;
        }

        public MemoryTarget Add(RenderLayers kind, PixelFormats format, params float[] pixels)
        {
            // Each float becomes four bytes in machine byte order, so one Rgba_32F pixel of four
            // floats becomes 16 bytes.
            return Add(kind, format, pixels.SelectMany(BitConverter.GetBytes).ToArray());
        }

        public int Width { get; set; }
        public int Height { get; set; }
        public bool IsHdr { get; set; }
        public int CanvasCount => canvases.Count;
        /// <summary>
        /// Channel counts and sizes come from the format's extension methods, not from the stored
        /// array length.
        /// </summary>
        public int GetBytesPerComponent(int canvasIndex) => canvases[canvasIndex].Format.GetByteCountPerChannel();
        public int GetComponentsPerPixel(int canvasIndex) => canvases[canvasIndex].Format.GetChannelCount();
        public PixelFormats GetPixelFormat(int canvasIndex) => canvases[canvasIndex].Format;
        /// <summary>
        /// Every canvas has exactly one layer, so GetData ignores layerIndex.
        /// </summary>
        public int GetLayerCount(int canvasIndex) => 1;
        public IntPtr GetData(int canvasIndex, int layerIndex) => canvases[canvasIndex].Data;
        public RenderLayers Canvas(int canvasIndex) => canvases[canvasIndex].Kind;
        public RenderLayers ActiveCanvas { get; set; }
        public int ActiveCanvasIndex { get; set; }
        public int Descaling { get; set; } = 1;
        /// <summary>
        /// Integer division: a Width of 5 with Descaling 2 gives 2.
        /// </summary>
        public int DescaledWidth => Width / Descaling;
        public int DescaledHeight => Height / Descaling;
        public bool Stereo { get; set; }
        public bool ToonEnabled { get; set; }
        public RenderLayers ToonBaseCanvas { get; set; }
        public Color3F ToonEdgeColor { get; set; }
        public float ToonDetailLevel { get; set; }
        public CameraPostprocessingData PostProcessing { get; set; }
        public bool DenoiserEnabled { get; set; }
        public int DenoiserStartPass { get; set; }
        public void SetSingleCanvas(RenderLayers renderLayer) { }
        public void SetMultiCanvases(RenderLayers renderLayers) { }
        public void SetSize(int width, int height) { Width = width; Height = height; }
        public void UpdateDenoiserEnabled() { }
        public void UpdateToon(bool enabled, RenderLayers baseCanvas, Color3F edgeColor, float detailLevel) { }
        public void DisposeTarget() { }
        public void Dispose() { }
    }

    internal class WatermarkSource : IWatermarkImage
    {
        public Image Watermark { get; set; }

        /// <summary>
        /// Wraps the given bytes as the primary BGRA8 buffer of a new Image.
        /// </summary>
        public static Image Bgra(int width, int height, params byte[] pixels)
        {
            return new Image { PrimaryImageBuffer = new ImageBuffer(ImageBufferFormat.BGRA8, width, height) { PixelData = pixels } };
        }
    }

    /// <summary>
    /// Camera defaults are an identity transform, a field of view of 1 and a 16:9 aspect ratio.
    /// </summary>
    internal class CameraModel : Daldarix.Common.DataModel.DataModels.ICameraDataModel
    {
        public Guid Guid { get; } = Guid.NewGuid();
        public string Name => "camera";
        public Matrix34 Transform { get; set; } = Matrix34.Identity;
        public float FieldOfView { get; set; } = 1f;
        public Float2 AspectRatio { get; set; } = new Float2(16, 9);
        public CameraTypes CameraType { get; set; }
        public CameraStereoTypes StereoMode { get; set; }
        public bool ToonEnabled { get; set; }
        public RenderLayers ToonBaseCanvas { get; set; }
        public Color3F ToonEdgeColor { get; set; }
        public float ToonDetailLevel { get; set; }
        public CameraPostprocessingData PostProcessingData { get; set; }
    }

    internal static class Pixels
    {
        /// <summary>
        /// The pixel at x, y (rows from the top) as bytes, or for half-float images as floats.
        /// </summary>
        public static float[] At(Image image, int x, int y)
        {
            ImageBuffer buffer = image.PrimaryImageBuffer;
            // Half floats take 8 bytes per pixel (4 channels of 2 bytes). For x 1, y 2 and width
            // 4, the offset is (2 * 4 + 1) * 8 = 72, and the channels are read at 72, 74, 76 and
            // 78.
            if (buffer.Format == ImageBufferFormat.BGRA16F)
            {
                int offset = (y * buffer.Width + x) * 8;
                return Enumerable.Range(0, 4).Select(c => BitConverterHalf.ToSingle(buffer.PixelData, offset + 2 * c)).ToArray();
            }
            // Any other format is read as 4 bytes per pixel, returned as floats from 0 to 255.
            return buffer.PixelData.Skip((y * buffer.Width + x) * 4).Take(4).Select(b => (float)b).ToArray();
        }
    }
}
