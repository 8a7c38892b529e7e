// Stand-in for the Stellar engine binding: the post-processing render graph. Steps keep their parameters
// (and take live changes); when a frame is rendered, sources produce pixels and every other step passes
// the pixels of its first input through.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Daldarix.Raytrace.Stellar
{
    public enum StellarStepType
    {
        ARTISTIC_BLOOM_STEP,
        BUFFER_SINK,
        BUFFER_SOURCE,
        ColorSpaceConversionStep,
        ColorSpacesRGBConversionStep,
        ConversionStep,
        DENOISING_STEP,
        EXPOSURE_STEP,
        FLOAT_SOURCE,
        GAMMA_CORRECTION,
        IMAGE_SOURCE,
        Math2Step,
        MIX_STEP,
        OUTLINE_ALIASING,
        PHOTOGRAPHIC_TONEMAPPING_STEP,
        RENDER_DISTANCE,
        RENDER_FRAGMENT,
        ReplaceAlpha,
        ResizeStep,
        SCALE_STEP,
        STRAIGHT_ALPHA,
        SWIZZLING,
        TOON_STEP,
        VIGNETTING_STEP
    }

    /// <summary>
    /// Which light paths an image source collects.
    /// </summary>
    public enum StellarLightPath
    {
        ALL,
        DIRECT,
        INDIRECT,
        REFLECTION,
        REFRACTION,
        SHADOW
    }

    public enum StellarFragmentProperty
    {
        ENV_MASK,
        ENV_ALBEDO,
        ENV_NORMALS,
        ENV_REFLACTIONHITATTR,
        ENV_OBJECTID,
        ENV_MOTIONVECTOR
    }

    public enum StellarDistanceMode
    {
        ALPHA_WEIGHTED
    }

    public enum StellarDenoiserMode
    {
        HDR,
        DENOISER_MODE_FILTER_RGB,
        DENOISER_MODE_FILTER_RGB_AUTO,
        DENOISER_MODE_FILTER_RGB_AUTO_BLOCKED
    }

    public enum StellarMathOp2
    {
        ADD,
        SUB,
        MULT
    }

    public enum StellarEdgeDetectionAlgorithm
    {
        CANNY
    }

    public enum StellarConversionMode
    {
        NONE
    }

    public enum StellarColorSpace
    {
        sRGB,
        LinearsRGB,
        Custom
    }

    /// <summary>
    /// One node of a render graph.
    /// </summary>
    public class StellarStep
    {
        internal StellarStep(StellarStepType type, params StellarStep[] inputs)
        {
            Type = type;
            Inputs = inputs;
        }

        public StellarStepType Type { get; }

        public StellarStep[] Inputs { get; }

        /// <summary>
        /// The number of inputs a step of the given type takes.
        /// </summary>
        public static int InputCount(StellarStepType type)
        {
            switch (type)
            {
                case StellarStepType.BUFFER_SOURCE:
                case StellarStepType.IMAGE_SOURCE:
                case StellarStepType.RENDER_FRAGMENT:
                case StellarStepType.RENDER_DISTANCE:
                case StellarStepType.FLOAT_SOURCE:
                    return 0;
                case StellarStepType.Math2Step:
                case StellarStepType.ReplaceAlpha:
                    return 2;
                case StellarStepType.MIX_STEP:
                case StellarStepType.OUTLINE_ALIASING:
                case StellarStepType.TOON_STEP:
                    return 3;
                case StellarStepType.DENOISING_STEP:
                    return 4;
                default:
                    return 1;
            }
        }

        /// <summary>
        /// The pixels of this step for a frame, linear RGBA, row by row.
        /// </summary>
        internal virtual float[] Evaluate(StellarFrame frame)
        {
            var input = Inputs.FirstOrDefault();
            return input != null ? input.Evaluate(frame) : new float[frame.Width * frame.Height * 4];
        }
    }

    public class StellarBufferSource : StellarStep
    {
        internal StellarBufferSource() : base(StellarStepType.BUFFER_SOURCE)
        {
        }

        internal override float[] Evaluate(StellarFrame frame)
        {
            return frame.Bindings.InputBuffer(this)?.ReadLinear(frame.Width, frame.Height, frame.Config?.RenderRegion ?? (0f, 0f, 1f, 1f)) ?? base.Evaluate(frame);
        }
    }

    public class StellarBufferSink : StellarStep
    {
        internal StellarBufferSink(StellarStep input) : base(StellarStepType.BUFFER_SINK, input)
        {
        }
    }

    public class StellarImageSource : StellarStep
    {
        internal StellarImageSource(StellarRenderTechnique technique, StellarLightPath lightPath) : base(StellarStepType.IMAGE_SOURCE)
        {
            Technique = technique;
            LightPath = lightPath;
        }

        public StellarRenderTechnique Technique { get; }
        public StellarLightPath LightPath { get; }

        /// <summary>
        /// The camera's view of the scene collects all light paths; with no geometry the other paths
        /// are empty, and ambient occlusion is unoccluded everywhere.
        /// </summary>
        internal override float[] Evaluate(StellarFrame frame)
        {
            if (Technique == StellarRenderTechnique.AO)
            {
                return StellarFrame.Fill(frame.Width, frame.Height, 1f, 1f, 1f, 1f);
            }

            return LightPath == StellarLightPath.ALL ? frame.SceneImage() : base.Evaluate(frame);
        }
    }

    public class StellarFragmentSource : StellarStep
    {
        internal StellarFragmentSource(StellarStepType type, StellarRenderTechnique technique) : base(type)
        {
        }

        public StellarFragmentProperty Property { get; internal set; }
        public StellarDistanceMode DistanceMode { get; internal set; }
        public bool OpaqueOnly { get; internal set; }
    }

    public class StellarFloatSource : StellarStep
    {
        internal StellarFloatSource(float x, float y, float z, float w, int channels) : base(StellarStepType.FLOAT_SOURCE)
        {
            Channels = channels;
            setValue(x, y, z, w);
        }

        public float X { get; private set; }
        public float Y { get; private set; }
        public float Z { get; private set; }
        public float W { get; private set; }
        public int Channels { get; }

        public void setValue(float x, float y, float z, float w)
        {
            X = x;
            Y = y;
            Z = z;
            W = w;
        }

        /// <summary>
        /// Every pixel holds the value; components beyond the channel count are 0.
        /// </summary>
        internal override float[] Evaluate(StellarFrame frame)
        {
            var values = new[] { X, Y, Z, W };
            for (var i = Channels; i < 4; i++)
            {
                values[i] = 0f;
            }

            return StellarFrame.Fill(frame.Width, frame.Height, values[0], values[1], values[2], values[3]);
        }
    }

    public class StellarExposureStep : StellarStep
    {
        internal StellarExposureStep(StellarStep input, float brightness) : base(StellarStepType.EXPOSURE_STEP, input)
        {
            Brightness = brightness;
        }

        public float Brightness { get; private set; }

        public void setBrightness(float brightness) => Brightness = brightness;
    }

    public class StellarGammaCorrectionStep : StellarStep
    {
        internal StellarGammaCorrectionStep(StellarStep input, float gamma) : base(StellarStepType.GAMMA_CORRECTION, input)
        {
            Gamma = gamma;
        }

        public float Gamma { get; private set; }

        public void setGamma(float gamma) => Gamma = gamma;
    }

    public class StellarArtisticBloomStep : StellarStep
    {
        internal StellarArtisticBloomStep(StellarStep input, float threshold, float radius, float intensity)
            : base(StellarStepType.ARTISTIC_BLOOM_STEP, input)
        {
            Threshold = threshold;
            Radius = radius;
            Intensity = intensity;
        }

        public float Threshold { get; private set; }
        public float Radius { get; private set; }
        public float Intensity { get; private set; }

        public void setThreshold(float threshold) => Threshold = threshold;
        public void setRadius(float radius) => Radius = radius;
        public void setIntensity(float intensity) => Intensity = intensity;
    }

    public class StellarPhotographicTonemappingStep : StellarStep
    {
        internal StellarPhotographicTonemappingStep(StellarStep input, float r, float g, float b, float saturation,
            float burnHighlights, float crushBlacks) : base(StellarStepType.PHOTOGRAPHIC_TONEMAPPING_STEP, input)
        {
            setWhitePoint(r, g, b);
            Saturation = saturation;
            BurnHighlights = burnHighlights;
            CrushBlacks = crushBlacks;
        }

        public (float R, float G, float B) WhitePoint { get; private set; }
        public float Saturation { get; private set; }
        public float BurnHighlights { get; private set; }
        public float CrushBlacks { get; private set; }

        public void setWhitePoint(float r, float g, float b) => WhitePoint = (r, g, b);
        public void setSaturation(float saturation) => Saturation = saturation;
        public void setBurnHightlights(float burnHighlights) => BurnHighlights = burnHighlights;
        public void setCrushBlacks(float crushBlacks) => CrushBlacks = crushBlacks;
    }

    public class StellarVignettingStep : StellarStep
    {
        internal StellarVignettingStep(StellarStep input, float power, float focalLength, float sensorHeight)
            : base(StellarStepType.VIGNETTING_STEP, input)
        {
            Power = power;
            FocalLength = focalLength;
            SensorHeight = sensorHeight;
        }

        public float Power { get; private set; }
        public float FocalLength { get; private set; }
        public float SensorHeight { get; private set; }

        public void setPower(float power) => Power = power;
        public void setFocalLength(float focalLength) => FocalLength = focalLength;
        public void setSensorHeight(float sensorHeight) => SensorHeight = sensorHeight;
    }

    public class StellarToonStep : StellarStep
    {
        internal StellarToonStep(StellarStep albedo, StellarStep normals, int steps, float ambient, StellarStep input)
            : base(StellarStepType.TOON_STEP, input, albedo, normals)
        {
            Steps = steps;
            Ambient = ambient;
        }

        public int Steps { get; private set; }
        public float Ambient { get; private set; }

        public void setSteps(int steps) => Steps = steps;
        public void setAmbient(float ambient) => Ambient = ambient;
    }

    public class StellarMath2Step : StellarStep
    {
        internal StellarMath2Step(StellarStep a, StellarStep b, StellarMathOp2 operation) : base(StellarStepType.Math2Step, a, b)
        {
            Operation = operation;
        }

        public StellarMathOp2 Operation { get; private set; }

        public void SetOperation(StellarMathOp2 operation) => Operation = operation;
    }

    public class StellarColorSpaceConversionStep : StellarStep
    {
        internal StellarColorSpaceConversionStep(StellarStep input, StellarColorSpace colorSpace, StellarFloat3 row1,
            StellarFloat3 row2, StellarFloat3 row3) : base(StellarStepType.ColorSpaceConversionStep, input)
        {
            ColorSpace = colorSpace;
            SetColorMatrix(row1, row2, row3);
        }

        public StellarColorSpace ColorSpace { get; private set; }
        public StellarFloat3[] ColorMatrix { get; private set; }

        public void SetColorSpace(StellarColorSpace colorSpace) => ColorSpace = colorSpace;

        public void SetColorMatrix(StellarFloat3 row1, StellarFloat3 row2, StellarFloat3 row3)
        {
            ColorMatrix = new[] { row1, row2, row3 };
        }
    }

    /// <summary>
    /// A step whose parameters are fixed when it is added.
    /// </summary>
    public class StellarParameterStep : StellarStep
    {
        internal StellarParameterStep(StellarStepType type, object[] parameters, params StellarStep[] inputs) : base(type, inputs)
        {
            Parameters = parameters;
        }

        public IReadOnlyList<object> Parameters { get; }
    }

    public class StellarRenderGraph : IDisposable
    {
        private readonly List<StellarStep> _steps = new List<StellarStep>();

        public IReadOnlyList<StellarStep> Steps => _steps;

        public bool Disposed { get; private set; }

        /// <summary>
        /// Every denoiser mode is available on the stand-in device.
        /// </summary>
        public static bool SupportsDenoising(StellarDenoiserMode mode) => Enum.IsDefined(typeof(StellarDenoiserMode), mode);

        private T Add<T>(T step) where T : StellarStep
        {
            _steps.Add(step);
            return step;
        }

        private StellarStep Add(StellarStepType type, object[] parameters, params StellarStep[] inputs)
        {
            return Add(new StellarParameterStep(type, parameters, inputs));
        }

        public StellarStep BufferSource() => Add(new StellarBufferSource());

        public StellarStep BufferSink(StellarStep input) => Add(new StellarBufferSink(input));

        public StellarStep ImageSource(StellarRenderTechnique technique, StellarLightPath lightPath) =>
            Add(new StellarImageSource(technique, lightPath));

        public StellarStep RenderFragment(StellarFragmentProperty property, StellarRenderTechnique technique) =>
            Add(new StellarFragmentSource(StellarStepType.RENDER_FRAGMENT, technique) { Property = property });

        public StellarStep RenderDistance(StellarDistanceMode mode, StellarRenderTechnique technique, bool opaqueOnly) =>
            Add(new StellarFragmentSource(StellarStepType.RENDER_DISTANCE, technique) { DistanceMode = mode, OpaqueOnly = opaqueOnly });

        public StellarStep FloatSource(float x, float y, float z, float w, int channels) =>
            Add(new StellarFloatSource(x, y, z, w, channels));

        public StellarStep SwizzlingStep(StellarStep input, string mask) =>
            Add(StellarStepType.SWIZZLING, new object[] { mask }, input);

        public StellarStep MixStep(StellarStep a, StellarStep b, StellarStep factor) =>
            Add(StellarStepType.MIX_STEP, new object[0], a, b, factor);

        public StellarStep Math2Step(StellarStep a, StellarStep b, StellarMathOp2 operation) =>
            Add(new StellarMath2Step(a, b, operation));

        public StellarStep ReplaceAlpha(StellarStep color, StellarStep alpha) =>
            Add(StellarStepType.ReplaceAlpha, new object[0], color, alpha);

        public StellarStep ExposureStep(StellarStep input, float brightness) => Add(new StellarExposureStep(input, brightness));

        public StellarStep GammaCorrection(StellarStep input, float gamma) => Add(new StellarGammaCorrectionStep(input, gamma));

        public StellarStep PhotographicTonemappingStep(StellarStep input, float r, float g, float b, float saturation,
            float burnHighlights, float crushBlacks) =>
            Add(new StellarPhotographicTonemappingStep(input, r, g, b, saturation, burnHighlights, crushBlacks));

        public StellarStep VignettingStep(StellarStep input, float power, float focalLength, float sensorHeight) =>
            Add(new StellarVignettingStep(input, power, focalLength, sensorHeight));

        public StellarStep ArtisticBloomStep(StellarStep input, float threshold, float radius, float intensity) =>
            Add(new StellarArtisticBloomStep(input, threshold, radius, intensity));

        public StellarStep ToonStep(StellarStep albedo, StellarStep normals, int steps, float ambient, StellarStep input) =>
            Add(new StellarToonStep(albedo, normals, steps, ambient, input));

        public StellarStep OutlinesStep(StellarStep distance, StellarStep instanceId, StellarStep normals,
            StellarEdgeDetectionAlgorithm algorithm, float depthDistanceThreshold, float normalThreshold, int thicknessMultiplier) =>
            Add(StellarStepType.OUTLINE_ALIASING,
                new object[] { algorithm, depthDistanceThreshold, normalThreshold, thicknessMultiplier }, distance, instanceId, normals);

        public StellarStep DenoisingStep(StellarStep color, StellarStep albedo, StellarStep normals, StellarDenoiserMode mode, int startPass) =>
            Add(StellarStepType.DENOISING_STEP, new object[] { mode, startPass }, color, albedo, normals);

        public StellarStep DenoisingAovStep(StellarStep color, StellarStep albedo, StellarStep normals, StellarStep aov, int startPass) =>
            Add(StellarStepType.DENOISING_STEP, new object[] { startPass }, color, albedo, normals, aov);

        public StellarStep StraightAlpha(StellarStep input) => Add(StellarStepType.STRAIGHT_ALPHA, new object[0], input);

        public StellarStep ScaleStep(StellarStep input, int width, int height) =>
            Add(StellarStepType.SCALE_STEP, new object[] { width, height }, input);

        public StellarStep ResizeStep(StellarStep input, int top, int left, int right, int bottom) =>
            Add(StellarStepType.ResizeStep, new object[] { top, left, right, bottom }, input);

        public StellarStep ConversionStep(StellarStep input, StellarConversionMode mode) =>
            Add(StellarStepType.ConversionStep, new object[] { mode }, input);

        public StellarStep ColorSpaceConversionStep(StellarStep input, StellarColorSpace colorSpace, StellarFloat3 row1,
            StellarFloat3 row2, StellarFloat3 row3) =>
            Add(new StellarColorSpaceConversionStep(input, colorSpace, row1, row2, row3));

        public StellarStep ColorSpacesRGBToLinearsRGBConversionStep(StellarStep input) =>
            Add(StellarStepType.ColorSpacesRGBConversionStep, new object[] { StellarColorSpace.sRGB, StellarColorSpace.LinearsRGB }, input);

        public StellarStep ColorSpaceLinearsRGBTosRGBConversionStep(StellarStep input) =>
            Add(StellarStepType.ColorSpacesRGBConversionStep, new object[] { StellarColorSpace.LinearsRGB, StellarColorSpace.sRGB }, input);

        public void Dispose()
        {
            Disposed = true;
        }
    }
}
