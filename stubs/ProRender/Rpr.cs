// Stand-in for the ProRender native binding (FireRender.LANLETRA.RenderEngine.Core.Rpr): the enums and
// structs its callers in 001 use. Member values are this stand-in's own.
using System;

namespace FireRender.LANLETRA.RenderEngine.Core
{
    public static partial class Rpr
    {
        public enum Status
        {
            SUCCESS = 0,
            RPR_SUCCESS = SUCCESS,
            ERROR_INVALID_PARAMETER = -12,
            ERROR_IO_ERROR = -14,
            ERROR_UNSUPPORTED = -16,
            ERROR_INVALID_OBJECT = -22,
            ERROR_ABORTED = -24,
        }

        [Flags]
        public enum CreationFlags : uint
        {
            ENABLE_GPU8 = 1 << 8,
        }

        public enum ContextInfo
        {
            ITERATIONS,
            MAX_RECURSION,
            PREVIEW,
            RAY_CAST_EPSILON,
            DISPLAY_GAMMA,
            IBL_DISPLAY,
            Y_FLIP,
            RADIANCE_CLAMP,
            IMAGE_FILTER_TYPE,
            IMAGE_FILTER_RADIUS,
            REFLECTION_ENERGY_COMPENSATION_ENABLED,
            ADAPTIVE_SAMPLING_TILE_SIZE,
            ADAPTIVE_SAMPLING_MIN_SPP,
            ADAPTIVE_SAMPLING_THRESHOLD,
            GPUINTEGRATOR,
            CONTOUR_USE_OBJECTID,
            CONTOUR_USE_MATERIALID,
            CONTOUR_USE_NORMAL,
            CONTOUR_LINEWIDTH_OBJECTID,
            CONTOUR_LINEWIDTH_MATERIALID,
            CONTOUR_LINEWIDTH_NORMAL,
            CONTOUR_NORMAL_THRESHOLD,
            CONTOUR_ANTIALIASING,
            UPDATE_TIME_CALLBACK_FUNC,
            RENDER_TIME_CALLBACK_FUNC,
            FIRST_ITERATION_TIME_CALLBACK_FUNC,
            RENDER_UPDATE_CALLBACK_FUNC,
            LIST_CREATED_CAMERAS,
            LIST_CREATED_MATERIALNODES,
            LIST_CREATED_LIGHTS,
            LIST_CREATED_SHAPES,
            LIST_CREATED_POSTEFFECTS,
            LIST_CREATED_HETEROVOLUMES,
            LIST_CREATED_GRIDS,
            LIST_CREATED_BUFFERS,
            LIST_CREATED_IMAGES,
            LIST_CREATED_FRAMEBUFFERS,
            LIST_CREATED_SCENES,
            LIST_CREATED_CURVES,
            LIST_CREATED_MATERIALSYSTEM,
            LIST_CREATED_COMPOSITE,
            LIST_CREATED_LUT,
        }

        public enum Aov
        {
            COLOR,
            OPACITY,
            SHADOW_CATCHER,
            REFLECTION_CATCHER,
            MATTE_PASS,
            BACKGROUND,
            DIFFUSE_ALBEDO,
            CAMERA_NORMAL,
        }

        public enum ShapeInfo
        {
            TRANSFORM,
            MOTION_TRANSFORMS,
            MOTION_TRANSFORMS_COUNT,
            SUBDIVISION_FACTOR,
            SHADOW_CATCHER_FLAG,
            REFLECTION_CATCHER_FLAG,
            VISIBILITY_PRIMARY_ONLY_FLAG,
            VISIBILITY_DIFFUSE,
            VISIBILITY_GLOSSY_REFLECTION,
            VISIBILITY_GLOSSY_REFRACTION,
            VISIBILITY_LIGHT,
            VISIBILITY_RECEIVE_SHADOW,
            VISIBILITY_REFLECTION,
            VISIBILITY_REFRACTION,
            VISIBILITY_SHADOW,
            VISIBILITY_TRANSPARENT,
        }

        public enum CameraInfo
        {
            MODE,
            POSITION,
            LOOKAT,
            UP,
            FOCUS_DISTANCE,
            FOCAL_LENGTH,
            FSTOP,
            EXPOSURE,
            NEAR_PLANE,
            FAR_PLANE,
            ORTHO_WIDTH,
            ORTHO_HEIGHT,
            TRANSFORM,
            MOTION_TRANSFORMS,
            MOTION_TRANSFORMS_COUNT,
            SENSOR_SIZE,
            LENS_SHIFT,
        }

        public enum CameraMode : uint
        {
            PERSPECTIVE,
            ORTHOGRAPHIC,
            LATITUDE_LONGITUDE_360,
        }

        public enum FrameBuffer
        {
            DATA,
        }

        public enum LightInfo
        {
            TRANSFORM,
            RADIANT_POWER,
            SPOT_CONE_SHAPE,
            ENVIRONMENT_LIGHT_INTENSITY_SCALE,
        }

        public enum MaterialNodeType
        {
            DIFFUSE,
            MICROFACET,
            EMISSIVE,
            TRANSPARENT,
            TWOSIDED,
            UBERV2,
            ARITHMETIC,
            BLEND,
            BLEND_VALUE,
            IMAGE_TEXTURE,
            BUFFER_SAMPLER,
            INPUT_LOOKUP,
            PRIMVAR_LOOKUP,
            UV_PROCEDURAL,
            UV_TRIPLANAR,
            NORMAL_MAP,
            BUMP_MAP,
            ROUNDED_CORNER,
            TOON_CLOSURE,
            MATX,
        }

        public enum MaterialInput
        {
            COLOR,
            COLOR0,
            COLOR1,
            COLOR2,
            NORMAL,
            BASE_NORMAL,
            UV,
            DATA,
            ROUGHNESS,
            IOR,
            WEIGHT,
            OP,
            VALUE,
            SCALE,
            FRONTFACE,
            BACKFACE,
            ORIGIN,
            XAXIS,
            ZAXIS,
            OFFSET,
            UV_SCALE,
            UV_TYPE,
            THRESHOLD,
            RADIUS,
            SAMPLES,
            WRAP_U,
            WRAP_V,
            UBER_DIFFUSE_COLOR,
            UBER_DIFFUSE_WEIGHT,
            UBER_DIFFUSE_ROUGHNESS,
            UBER_DIFFUSE_NORMAL,
            UBER_REFLECTION_COLOR,
            UBER_REFLECTION_WEIGHT,
            UBER_REFLECTION_ROUGHNESS,
            UBER_REFLECTION_ANISOTROPY,
            UBER_REFLECTION_ANISOTROPY_ROTATION,
            UBER_REFLECTION_MODE,
            UBER_REFLECTION_IOR,
            UBER_REFLECTION_METALNESS,
            UBER_REFLECTION_NORMAL,
            UBER_REFRACTION_COLOR,
            UBER_REFRACTION_WEIGHT,
            UBER_REFRACTION_ROUGHNESS,
            UBER_REFRACTION_IOR,
            UBER_REFRACTION_NORMAL,
            UBER_REFRACTION_THIN_SURFACE,
            UBER_REFRACTION_ABSORPTION_COLOR,
            UBER_REFRACTION_ABSORPTION_DISTANCE,
            UBER_REFRACTION_CAUSTICS,
            UBER_COATING_COLOR,
            UBER_COATING_WEIGHT,
            UBER_COATING_ROUGHNESS,
            UBER_COATING_MODE,
            UBER_COATING_IOR,
            UBER_COATING_METALNESS,
            UBER_COATING_NORMAL,
            UBER_COATING_TRANSMISSION_COLOR,
            UBER_COATING_THICKNESS,
            UBER_SHEEN,
            UBER_SHEEN_TINT,
            UBER_SHEEN_WEIGHT,
            UBER_EMISSION_COLOR,
            UBER_EMISSION_WEIGHT,
            UBER_EMISSION_MODE,
            UBER_TRANSPARENCY,
            UBER_SSS_SCATTER_COLOR,
            UBER_SSS_SCATTER_DISTANCE,
            UBER_SSS_SCATTER_DIRECTION,
            UBER_SSS_WEIGHT,
            UBER_SSS_MULTISCATTER,
            UBER_BACKSCATTER_WEIGHT,
            UBER_BACKSCATTER_COLOR,
        }

        public enum MaterialNodeOp : uint
        {
            ADD,
            SUB,
            MUL,
            DIV,
            MIN,
            MAX,
            POW,
            ABS,
            MOD,
            FLOOR,
            DOT3,
            LENGTH3,
            NORMALIZE3,
            AVERAGE,
            AVERAGE_XYZ,
            SELECT_X,
            SELECT_Y,
            SELECT_Z,
            SELECT_W,
            GREATER,
            GREATER_OR_EQUAL,
            LOWER,
            LOWER_OR_EQUAL,
            AND,
            OR,
            TERNARY,
            MAT_MUL,
        }

        public enum MaterialNodeLookup : uint
        {
            UV,
            N,
            INVEC,
        }

        public enum MaterialNodeUvtype : uint
        {
            PLANAR,
            CYLINDICAL,
            SPHERICAL,
            PROJECT,
        }

        public enum ImageWrapType : uint
        {
            Repeat,
            ClampToBorder,
        }

        public enum UberMaterialMode : uint
        {
            PBR,
            METALNESS,
        }

        public enum UberMaterialEmissionMode : uint
        {
            SINGLESIDED,
            DOUBLESIDED,
        }

        public enum SubdivBoundaryInteropType : uint
        {
            EDGE_ONLY,
            EDGE_AND_CORNER,
        }

        public enum PrimvarInterpolationType : uint
        {
            CONSTANT,
            UNIFORM,
            VERTEX,
            FACEVARYING,
        }

        public enum FilterType : uint
        {
            BOX,
            TRIANGLE,
            GAUSSIAN,
            BLACKMANHARRIS,
        }

        /// <summary>
        /// Image component layout; Type 1 is uint8, 3 is float32.
        /// </summary>
        public struct ImageFormat
        {
            public uint NumComponents;
            public uint Type;
        }

        public struct ImageDesc
        {
            public uint Width;
            public uint Height;
            public uint Depth;
            public uint RowPitch;
            public uint SlicePitch;
        }

        public struct BufferDesc
        {
            public uint NbElement;
            public uint ElementType;
            public uint ElementChannelSize;
        }

        public struct FrameBufferDesc
        {
            public uint FbWidth;
            public uint FbHeight;
        }

        public struct FramebufferFormat
        {
            public uint NumComponents;
            public uint Type;
        }

        /// <summary>
        /// The hybrid plug-in's Vulkan interop description, passed by pointer in the context properties.
        /// </summary>
        public static class HybridPro
        {
            public unsafe struct VkInteropInfo
            {
                public uint instance_count;
                public VkInstance* instances;
                public uint main_instance_index;
                public uint frames_in_flight;
                public IntPtr framebuffers_release_semaphores;

                public struct VkInstance
                {
                    public IntPtr device;
                    public IntPtr physical_device;
                }
            }
        }
    }
}
