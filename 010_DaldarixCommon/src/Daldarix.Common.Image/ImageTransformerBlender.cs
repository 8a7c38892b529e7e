namespace Daldarix.Common.Image
{
    using System;
    using System.Drawing;
    using Daldarix.Common.Base.Types;
    using Daldarix.Exchange.Imaging.Types;
    using Image = Daldarix.Exchange.Imaging.Types.Image;

    /// <summary>
    /// Resizes images and lays one image over another using its alpha channel.
    /// </summary>
    public static class ImageTransformerBlender
    {
        /// <summary>
        /// A new image of the given size and the source's format, each pixel interpolated
        /// bilinearly between the four nearest source pixels (pixel centres aligned).
        /// </summary>
        public static Image ResizeBilinear(Image source, Int2 size)
        {
            ImageBuffer src = source.PrimaryImageBuffer;
            ImageBuffer tgt = new ImageBuffer(src.Format, size.x, size.y);
            float[] p00 = new float[4], p10 = new float[4], p01 = new float[4], p11 = new float[4];
            float[] result = new float[4];
            float scaleX = (float)src.Width / size.x;
            float scaleY = (float)src.Height / size.y;
            for (int y = 0; y < size.y; y++)
            {
                float sy = Math.Max(0f, (y + 0.5f) * scaleY - 0.5f);
                int y0 = Math.Min((int)sy, src.Height - 1);
                int y1 = Math.Min(y0 + 1, src.Height - 1);
                float fy = sy - y0;
                for (int x = 0; x < size.x; x++)
                {
                    float sx = Math.Max(0f, (x + 0.5f) * scaleX - 0.5f);
                    int x0 = Math.Min((int)sx, src.Width - 1);
                    int x1 = Math.Min(x0 + 1, src.Width - 1);
                    float fx = sx - x0;
                    PixelAccess.Read(src, y0 * src.Width + x0, p00);
                    PixelAccess.Read(src, y0 * src.Width + x1, p10);
                    PixelAccess.Read(src, y1 * src.Width + x0, p01);
                    PixelAccess.Read(src, y1 * src.Width + x1, p11);
                    for (int c = 0; c < 4; c++)
                    {
                        float top = p00[c] + (p10[c] - p00[c]) * fx;
                        float bottom = p01[c] + (p11[c] - p01[c]) * fx;
                        result[c] = top + (bottom - top) * fy;
                    }
                    PixelAccess.Write(tgt, y * size.x + x, result);
                }
            }
            return new Image { PrimaryImageBuffer = tgt };
        }

        /// <summary>
        /// Lays the source over the rectangle of the target (rows from the top), weighting by the
        /// source alpha; the source is sampled to fill the rectangle and parts outside the target
        /// are left out. With premultipliedAlpha the source colours already carry their alpha. A
        /// clip limits the blend to the part of the rectangle inside it.
        /// </summary>
        public static void BlendImage(Image target, Image source, Rectangle rectangle, bool premultipliedAlpha, Rectangle? clip = null)
        {
            ImageBuffer tgt = target.PrimaryImageBuffer;
            ImageBuffer src = source.PrimaryImageBuffer;
            float[] s = new float[4];
            float[] d = new float[4];
            Rectangle area = Rectangle.Intersect(rectangle, clip ?? rectangle);
            int yStart = Math.Max(area.Top, 0);
            int yEnd = Math.Min(area.Bottom, tgt.Height);
            int xStart = Math.Max(area.Left, 0);
            int xEnd = Math.Min(area.Right, tgt.Width);
            for (int y = yStart; y < yEnd; y++)
            {
                int sy = (y - rectangle.Y) * src.Height / rectangle.Height;
                for (int x = xStart; x < xEnd; x++)
                {
                    int sx = (x - rectangle.X) * src.Width / rectangle.Width;
                    PixelAccess.Read(src, sy * src.Width + sx, s);
                    PixelAccess.Read(tgt, y * tgt.Width + x, d);
                    float alpha = s[3];
                    for (int c = 0; c < 3; c++)
                    {
                        float sourceColour = premultipliedAlpha ? s[c] : s[c] * alpha;
                        d[c] = sourceColour + d[c] * (1f - alpha);
                    }
                    d[3] = alpha + d[3] * (1f - alpha);
                    PixelAccess.Write(tgt, y * tgt.Width + x, d);
                }
            }
        }
    }
}
