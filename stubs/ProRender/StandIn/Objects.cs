// Stand-in for the ProRender native library: the objects behind its handles, holding every value set on them.
using System;
using System.Collections.Generic;
using static FireRender.LANLETRA.RenderEngine.Core.Rpr;

namespace ProRender.StandIn
{
    /// <summary>
    /// An object of the renderer library; Context is the context that created it.
    /// </summary>
    internal abstract class NativeObject
    {
        public IntPtr Handle { get; set; }
        public ContextObject Context { get; set; }
    }

    internal sealed class ContextObject : NativeObject
    {
        public CreationFlags Flags { get; set; }
        public string CachePath { get; set; }
        public Dictionary<uint, uint> MemorySizes { get; } = new Dictionary<uint, uint>();
        public IntPtr VkDevice { get; set; }
        public uint FramesInFlight { get; set; } = 1;
        public IntPtr[] ReleaseSemaphores { get; set; } = new IntPtr[0];
        public IntPtr[] ReadySemaphores { get; set; } = new IntPtr[0];
        public uint SemaphoreIndex { get; set; }
        public Dictionary<ContextInfo, object> Parameters { get; } = new Dictionary<ContextInfo, object>
        {
            { ContextInfo.ITERATIONS, 1u },
            { ContextInfo.MAX_RECURSION, 8u },
            { ContextInfo.PREVIEW, 0u },
            { ContextInfo.DISPLAY_GAMMA, 1f },
        };
        public Dictionary<Aov, IntPtr> Aovs { get; } = new Dictionary<Aov, IntPtr>();
        public Dictionary<int, float[]> CuttingPlanes { get; } = new Dictionary<int, float[]>();
        public HashSet<string> RenderLayers { get; } = new HashSet<string>();
        public IntPtr Scene { get; set; }
        public bool AbortRequested { get; set; }
        public List<string> MaterialXResourceFolders { get; } = new List<string>();
        public List<string> MaterialXDependencies { get; } = new List<string>();
        public Dictionary<string, IntPtr> MaterialXPreloadedImages { get; } = new Dictionary<string, IntPtr>();
        public string MaterialXLoaderMessages { get; set; } = string.Empty;
    }

    /// <summary>
    /// ProRender creates material nodes through a material system; in this stub the object carries
    /// only its handle and context and records none of the nodes made from it.
    /// </summary>
    internal sealed class MaterialSystemObject : NativeObject
    {
    }

    /// <summary>
    /// A Vulkan semaphore handed out by either library; all work here is synchronous, so it carries no state.
    /// </summary>
    internal sealed class SemaphoreObject : NativeObject
    {
    }

    internal sealed class SceneObject : NativeObject
    {
        public IntPtr Camera { get; set; }
        public IntPtr BackgroundImage { get; set; }
        public IntPtr EnvironmentLight { get; set; }
        public List<IntPtr> Lights { get; } = new List<IntPtr>();
        public List<IntPtr> Shapes { get; } = new List<IntPtr>();
    }

    internal sealed class CameraObject : NativeObject
    {
        public CameraMode Mode { get; set; } = CameraMode.PERSPECTIVE;
        public float[] Position { get; set; } = { 0, 0, 0 };
        public float[] LookAt { get; set; } = { 0, 0, -1 };
        public float[] Up { get; set; } = { 0, 1, 0 };
        public float[] Transform { get; set; } = Matrix.Identity();
        public float FocusDistance { get; set; } = 1;
        public float FocalLength { get; set; } = 35;
        public float FStop { get; set; } = float.MaxValue;
        public float Exposure { get; set; } = 1;
        public float NearPlane { get; set; } = 0.01f;
        public float FarPlane { get; set; } = 100000;
        public float OrthoWidth { get; set; } = 1;
        public float OrthoHeight { get; set; } = 1;
        public uint MotionTransformCount { get; set; }
        public List<float[]> MotionTransforms { get; } = new List<float[]>();
        public float[] SensorSize { get; set; } = { 36, 24 };
        public float[] LensShift { get; set; } = { 0, 0 };
    }

    internal sealed class ShapeObject : NativeObject
    {
        /// <summary>
        /// For an instance, the shape whose mesh it shares.
        /// </summary>
        public IntPtr Prototype { get; set; }
        public int VertexCount { get; set; }
        public int FaceCount { get; set; }
        public float[] Vertices { get; set; } = new float[0];
        public int[] Indices { get; set; } = new int[0];
        public IntPtr Material { get; set; }
        public IntPtr DisplacementMaterial { get; set; }
        public float[] Transform { get; set; } = Matrix.Identity();
        public uint MotionTransformCount { get; set; }
        public List<float[]> MotionTransforms { get; } = new List<float[]>();
        public Dictionary<ShapeInfo, bool> Flags { get; } = new Dictionary<ShapeInfo, bool>
        {
            { ShapeInfo.SHADOW_CATCHER_FLAG, false },
            { ShapeInfo.REFLECTION_CATCHER_FLAG, false },
            { ShapeInfo.VISIBILITY_PRIMARY_ONLY_FLAG, true },
            { ShapeInfo.VISIBILITY_DIFFUSE, true },
            { ShapeInfo.VISIBILITY_GLOSSY_REFLECTION, true },
            { ShapeInfo.VISIBILITY_GLOSSY_REFRACTION, true },
            { ShapeInfo.VISIBILITY_LIGHT, true },
            { ShapeInfo.VISIBILITY_RECEIVE_SHADOW, true },
            { ShapeInfo.VISIBILITY_REFLECTION, true },
            { ShapeInfo.VISIBILITY_REFRACTION, true },
            { ShapeInfo.VISIBILITY_SHADOW, true },
            { ShapeInfo.VISIBILITY_TRANSPARENT, true },
        };
        public bool ContourIgnore { get; set; }
        public bool EnvironmentLight { get; set; }
        public uint SubdivisionFactor { get; set; }
        public float SubdivisionAutoRatioCap { get; set; }
        public SubdivBoundaryInteropType SubdivisionBoundaryInterop { get; set; }
        public float SubdivisionCreaseWeight { get; set; }
        public float[] DisplacementScale { get; set; } = { 0, 1 };
        public HashSet<string> RenderLayers { get; } = new HashSet<string>();
        public Dictionary<uint, float[]> Primvars { get; } = new Dictionary<uint, float[]>();
    }

    internal enum LightKind
    {
        Point,
        Directional,
        Spot,
        Ies,
        Environment,
    }

    internal sealed class LightObject : NativeObject
    {
        public LightKind Kind { get; set; }
        public float[] Transform { get; set; } = Matrix.Identity();
        public float[] RadiantPower { get; set; } = { 0, 0, 0 };
        public float[] ConeShape { get; set; } = { (float)Math.PI / 4, (float)Math.PI / 4 };
        public string IesData { get; set; }
        public int IesImageWidth { get; set; }
        public int IesImageHeight { get; set; }
        public IntPtr Image { get; set; }
        public float IntensityScale { get; set; } = 1;
    }

    /// <summary>
    /// An image of the renderer: the pixels as RGBA floats, as the data given at creation held them.
    /// </summary>
    internal sealed class ImageObject : NativeObject
    {
        public PixelStore Pixels { get; set; }
        public uint NumComponents { get; set; }
        public ImageWrapType WrapType { get; set; }
        public float Gamma { get; set; } = 1;
        public string Path { get; set; }

        /// <summary>
        /// The mean colour, with the image's gamma applied (each component raised to it).
        /// </summary>
        public float[] Average()
        {
            var mean = Pixels.Average();
            for (var c = 0; c < 3; c++)
            {
                mean[c] = (float)Math.Pow(Math.Max(mean[c], 0), Gamma);
            }
            return mean;
        }
    }

    internal sealed class BufferObject : NativeObject
    {
        public BufferDesc Desc { get; set; }
        public byte[] Data { get; set; }
    }

    internal sealed class FrameBufferObject : NativeObject
    {
        public PixelStore Pixels { get; set; }
        public uint NumComponents { get; set; }
        public string Lpe { get; set; }

        /// <summary>
        /// Iterations accumulated since the last clear.
        /// </summary>
        public int Samples { get; set; }
    }

    /// <summary>
    /// One value bound to a material node input.
    /// </summary>
    internal sealed class NodeInput
    {
        public float[] Float4 { get; set; }
        public uint? UInt { get; set; }
        public IntPtr Node { get; set; }
        public IntPtr Image { get; set; }
        public IntPtr Buffer { get; set; }
    }

    internal sealed class MaterialNodeObject : NativeObject
    {
        public MaterialNodeType Type { get; set; }
        public Dictionary<MaterialInput, NodeInput> Inputs { get; } = new Dictionary<MaterialInput, NodeInput>();
        public string MaterialXFile { get; set; }
        public string MaterialXDocument { get; set; }
    }
}
