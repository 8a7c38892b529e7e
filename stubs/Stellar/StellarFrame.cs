// Stand-in for the Stellar engine binding: one frame being rendered, and the plain image it shows (the
// backplate, the camera's background colour or the environment; nothing else is traced).
using System;
using Daldarix.Common.Base.Types;

namespace Daldarix.Raytrace.Stellar
{
    internal class StellarFrame
    {
        private float[] _sceneImage;

        internal StellarFrame(StellarRenderConfig config, StellarBufferBindings bindings)
        {
            Config = config;
            Bindings = bindings;
            Width = bindings.Width;
            Height = bindings.Height;
        }

        internal StellarRenderConfig Config { get; }
        internal StellarBufferBindings Bindings { get; }
        internal int Width { get; }
        internal int Height { get; }

        internal static float[] Fill(int width, int height, float r, float g, float b, float a)
        {
            var pixels = new float[width * height * 4];
            for (var i = 0; i < pixels.Length; i += 4)
            {
                pixels[i] = r;
                pixels[i + 1] = g;
                pixels[i + 2] = b;
                pixels[i + 3] = a;
            }

            return pixels;
        }

        /// <summary>
        /// What the camera sees, linear RGBA: the backplate inside its region, else the background
        /// colour, else the environment; transparent where none of them shows.
        /// </summary>
        internal float[] SceneImage()
        {
            if (_sceneImage != null)
            {
                return (float[])_sceneImage.Clone();
            }

            var camera = Config?.Camera;
            var background = camera?.Background;
            Color4F fill;
            if (background.HasValue)
            {
                fill = new Color4F(background.Value.R, background.Value.G, background.Value.B, 1f);
            }
            else
            {
                var environment = Config?.Scene.EnvironmentSeenByCamera();
                fill = environment.HasValue
                    ? new Color4F(environment.Value.R, environment.Value.G, environment.Value.B, 1f)
                    : new Color4F(0f, 0f, 0f, 0f);
            }

            var image = Fill(Width, Height, fill.R, fill.G, fill.B, fill.A);
            if (camera?.Backplate != null)
            {
                DrawBackplate(image, camera);
            }

            _sceneImage = image;
            return (float[])image.Clone();
        }

        /// <summary>
        /// Draws the part of the backplate that lies under the rendered region of the frame.
        /// </summary>
        private void DrawBackplate(float[] image, StellarCamera camera)
        {
            var texture = camera.Backplate;
            var pixels = texture.ToLinear();
            var (x0, x1, y0, y1) = camera.BackplateRegion;
            var region = Config.RenderRegion;
            if (x1 <= x0 || y1 <= y0 || texture.Width() == 0 || texture.Height() == 0)
            {
                return;
            }

            for (var y = 0; y < Height; y++)
            {
                var fy = region.Y + (y + 0.5f) / Height * region.Height;
                if (fy < y0 || fy >= y1)
                {
                    continue;
                }

                var sy = Math.Min((int)((fy - y0) / (y1 - y0) * texture.Height()), texture.Height() - 1);
                for (var x = 0; x < Width; x++)
                {
                    var fx = region.X + (x + 0.5f) / Width * region.Width;
                    if (fx < x0 || fx >= x1)
                    {
                        continue;
                    }

                    var sx = Math.Min((int)((fx - x0) / (x1 - x0) * texture.Width()), texture.Width() - 1);
                    var source = (sy * texture.Width() + sx) * 4;
                    var target = (y * Width + x) * 4;
                    for (var c = 0; c < 3; c++)
                    {
                        image[target + c] = pixels[source + c] * camera.BackplateBrightness;
                    }

                    image[target + 3] = 1f;
                }
            }
        }
    }
}
