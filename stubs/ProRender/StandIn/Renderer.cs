// Stand-in for the ProRender renderer: no rendering is rebuilt. Each iteration fills the bound framebuffers
// with a plain image computed from what the scene declares: every pixel of the colour and background
// passes is the background (backplate image, else the environment light or the emissive environment
// shapes), every other pass is zero.
using System;
using System.Linq;
using static FireRender.LANLETRA.RenderEngine.Core.Rpr;

namespace ProRender.StandIn
{
    internal static class Renderer
    {
        public static Status Render(ContextObject context)
        {
            if (context.AbortRequested)
            {
                context.AbortRequested = false;
                return Status.ERROR_ABORTED;
            }

            // Only the scene's background reaches the framebuffers. The camera, shape geometry and
            // lights other than the environment light have no effect on any pixel, whereas
            // ProRender path-traces the scene as seen from the camera.
            var background = Background(Handles.Get<SceneObject>(context.Scene));
            background[3] = 1f;
            var zero = new float[4];
            foreach (var aov in context.Aovs)
            {
                var frameBuffer = Handles.Get<FrameBufferObject>(aov.Value);
                if (frameBuffer != null)
                {
                    Accumulate(frameBuffer, aov.Key == Aov.COLOR || aov.Key == Aov.BACKGROUND ? background : zero);
                }
            }

            context.SemaphoreIndex = (context.SemaphoreIndex + 1) % Math.Max(context.FramesInFlight, 1u);
            return Status.SUCCESS;
        }

        /// <summary>
        /// The colour a camera ray that hits no geometry sees.
        /// </summary>
        public static float[] Background(SceneObject scene)
        {
            if (scene == null)
            {
                return new float[4];
            }

            var backplate = Handles.Get<ImageObject>(scene.BackgroundImage);
            if (backplate != null)
            {
                // A backplate is reduced to its mean colour, so a textured backplate fills the
                // frame as one flat colour. ProRender shows the image itself behind the scene.
                return backplate.Average();
            }

            var light = Handles.Get<LightObject>(scene.EnvironmentLight);
            var lightImage = light != null ? Handles.Get<ImageObject>(light.Image) : null;
            if (lightImage != null)
            {
                // The environment map is likewise collapsed to its mean colour times the intensity
                // scale. Its directional detail and its lighting of shapes are not reproduced.
                return Scale(lightImage.Average(), light.IntensityScale);
            }

            var sphere = scene.Shapes.Select(Handles.Get<ShapeObject>)
                .FirstOrDefault(s => s != null && s.EnvironmentLight && s.Flags[ShapeInfo.VISIBILITY_PRIMARY_ONLY_FLAG]);
            return sphere != null ? Emission(sphere.Material) : new float[4];
        }

        /// <summary>
        /// Running mean over the iterations since the last clear.
        /// </summary>
        private static void Accumulate(FrameBufferObject frameBuffer, float[] value)
        {
            frameBuffer.Samples++;
            var pixels = frameBuffer.Pixels;
            var count = pixels.Width * pixels.Height;
            for (var i = 0; i < count; i++)
            {
                for (var c = 0; c < 4; c++)
                {
                    var current = pixels.Get(i * 4 + c);
                    pixels.Set(i * 4 + c, current + (value[c] - current) / frameBuffer.Samples);
                }
            }
        }

        /// <summary>
        /// The light a material emits, evaluated as one mean colour.
        /// </summary>
        private static float[] Emission(IntPtr handle)
        {
            // Materials are evaluated as a single mean colour, with image inputs averaged. An
            // emissive texture on an environment shape therefore gives a uniform background, not
            // the per-direction emission ProRender would render.
            var node = Handles.Get<MaterialNodeObject>(handle);
            if (node == null)
            {
                return new float[4];
            }

            switch (node.Type)
            {
                case MaterialNodeType.EMISSIVE:
                    return Evaluate(node, MaterialInput.COLOR);
                case MaterialNodeType.TWOSIDED:
                    return Max(Emission(Input(node, MaterialInput.FRONTFACE)), Emission(Input(node, MaterialInput.BACKFACE)));
                case MaterialNodeType.UBERV2:
                    return Scale(Evaluate(node, MaterialInput.UBER_EMISSION_COLOR), Evaluate(node, MaterialInput.UBER_EMISSION_WEIGHT)[0]);
                case MaterialNodeType.BLEND:
                    return Lerp(Emission(Input(node, MaterialInput.COLOR0)), Emission(Input(node, MaterialInput.COLOR1)), Evaluate(node, MaterialInput.WEIGHT)[0]);
                default:
                    return new float[4];
            }
        }

        private static IntPtr Input(MaterialNodeObject node, MaterialInput input)
            => node.Inputs.TryGetValue(input, out var value) ? value.Node : IntPtr.Zero;

        /// <summary>
        /// The mean value of a node input: constants as set, images by their mean, nodes by their operation.
        /// </summary>
        private static float[] Evaluate(MaterialNodeObject node, MaterialInput input)
        {
            if (!node.Inputs.TryGetValue(input, out var value))
            {
                return new float[4];
            }
            if (value.Float4 != null)
            {
                return (float[])value.Float4.Clone();
            }
            if (value.UInt.HasValue)
            {
                return Enumerable.Repeat((float)value.UInt.Value, 4).ToArray();
            }
            var image = Handles.Get<ImageObject>(value.Image);
            if (image != null)
            {
                return image.Average();
            }
            var child = Handles.Get<MaterialNodeObject>(value.Node);
            return child != null ? Evaluate(child) : new float[4];
        }

        private static float[] Evaluate(MaterialNodeObject node)
        {
            switch (node.Type)
            {
                case MaterialNodeType.IMAGE_TEXTURE:
                    return Evaluate(node, MaterialInput.DATA);
                case MaterialNodeType.BLEND_VALUE:
                    return Lerp(Evaluate(node, MaterialInput.COLOR0), Evaluate(node, MaterialInput.COLOR1), Evaluate(node, MaterialInput.WEIGHT)[0]);
                case MaterialNodeType.ARITHMETIC:
                    var op = node.Inputs.TryGetValue(MaterialInput.OP, out var opValue) && opValue.UInt.HasValue ? (MaterialNodeOp)opValue.UInt.Value : MaterialNodeOp.ADD;
                    return Arithmetic(op, Evaluate(node, MaterialInput.COLOR0), Evaluate(node, MaterialInput.COLOR1), Evaluate(node, MaterialInput.COLOR2));
                default:
                    return new float[4];
            }
        }

        private static float[] Arithmetic(MaterialNodeOp op, float[] a, float[] b, float[] c)
        {
            switch (op)
            {
                case MaterialNodeOp.ADD: return Zip(a, b, (x, y) => x + y);
                case MaterialNodeOp.SUB: return Zip(a, b, (x, y) => x - y);
                case MaterialNodeOp.MUL: return Zip(a, b, (x, y) => x * y);
                case MaterialNodeOp.DIV: return Zip(a, b, (x, y) => y != 0 ? x / y : 0);
                case MaterialNodeOp.MIN: return Zip(a, b, Math.Min);
                case MaterialNodeOp.MAX: return Zip(a, b, Math.Max);
                case MaterialNodeOp.POW: return Zip(a, b, (x, y) => (float)Math.Pow(x, y));
                case MaterialNodeOp.MOD: return Zip(a, b, (x, y) => y != 0 ? x % y : 0);
                case MaterialNodeOp.ABS: return a.Select(Math.Abs).ToArray();
                case MaterialNodeOp.FLOOR: return a.Select(x => (float)Math.Floor(x)).ToArray();
                case MaterialNodeOp.AVERAGE: return Zip(a, b, (x, y) => (x + y) / 2);
                case MaterialNodeOp.AVERAGE_XYZ: return Splat((a[0] + a[1] + a[2]) / 3);
                case MaterialNodeOp.DOT3: return Splat(a[0] * b[0] + a[1] * b[1] + a[2] * b[2]);
                case MaterialNodeOp.LENGTH3: return Splat((float)Math.Sqrt(a[0] * a[0] + a[1] * a[1] + a[2] * a[2]));
                case MaterialNodeOp.NORMALIZE3:
                    var n = Matrix.Normalize(a);
                    return new[] { n[0], n[1], n[2], 0f };
                case MaterialNodeOp.SELECT_X: return Splat(a[0]);
                case MaterialNodeOp.SELECT_Y: return Splat(a[1]);
                case MaterialNodeOp.SELECT_Z: return Splat(a[2]);
                case MaterialNodeOp.SELECT_W: return Splat(a[3]);
                case MaterialNodeOp.GREATER: return Zip(a, b, (x, y) => x > y ? 1 : 0);
                case MaterialNodeOp.GREATER_OR_EQUAL: return Zip(a, b, (x, y) => x >= y ? 1 : 0);
                case MaterialNodeOp.LOWER: return Zip(a, b, (x, y) => x < y ? 1 : 0);
                case MaterialNodeOp.LOWER_OR_EQUAL: return Zip(a, b, (x, y) => x <= y ? 1 : 0);
                case MaterialNodeOp.AND: return Zip(a, b, (x, y) => x != 0 && y != 0 ? 1 : 0);
                case MaterialNodeOp.OR: return Zip(a, b, (x, y) => x != 0 || y != 0 ? 1 : 0);
                case MaterialNodeOp.TERNARY: return Enumerable.Range(0, 4).Select(i => a[i] != 0 ? b[i] : c[i]).ToArray();
                default: return a;
            }
        }

        private static float[] Zip(float[] a, float[] b, Func<float, float, float> f) => a.Zip(b, f).ToArray();

        private static float[] Splat(float value) => new[] { value, value, value, value };

        private static float[] Scale(float[] a, float s) => a.Select(x => x * s).ToArray();

        private static float[] Max(float[] a, float[] b) => Zip(a, b, Math.Max);

        private static float[] Lerp(float[] a, float[] b, float t) => Zip(a, b, (x, y) => x + (y - x) * t);
    }
}
