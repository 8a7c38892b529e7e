// Stand-in for the ProRender native binding: scenes, cameras, shapes and lights, each keeping what is set on
// it and answering its get-info queries with the stored values.
using System;
using System.Linq;
using ProRender.StandIn;

namespace FireRender.LANLETRA.RenderEngine.Core
{
    public static partial class Rpr
    {
        private static Status With<T>(IntPtr handle, Action<T> action) where T : class
        {
            var value = Handles.Get<T>(handle);
            if (value == null)
            {
                return Status.ERROR_INVALID_OBJECT;
            }
            action(value);
            return Status.SUCCESS;
        }

        private static Status Create<T>(IntPtr context, T value, out IntPtr handle) where T : NativeObject
        {
            handle = IntPtr.Zero;
            var contextObject = Handles.Get<ContextObject>(context);
            if (contextObject == null)
            {
                return Status.ERROR_INVALID_OBJECT;
            }
            value.Context = contextObject;
            handle = Handles.Add(value);
            return Status.SUCCESS;
        }

        #region Scene

        public static Status ContextCreateScene(IntPtr context, out IntPtr scene) => Create(context, new SceneObject(), out scene);

        public static Status SceneSetCamera(IntPtr scene, IntPtr camera) => With<SceneObject>(scene, s => s.Camera = camera);

        public static Status SceneSetBackgroundImage(IntPtr scene, IntPtr image) => With<SceneObject>(scene, s => s.BackgroundImage = image);

        public static Status SceneSetEnvironmentLight(IntPtr scene, IntPtr light) => With<SceneObject>(scene, s => s.EnvironmentLight = light);

        public static Status SceneAttachLight(IntPtr scene, IntPtr light) => With<SceneObject>(scene, s => s.Lights.Add(light));

        public static Status SceneDetachLight(IntPtr scene, IntPtr light) => With<SceneObject>(scene, s => s.Lights.Remove(light));

        public static Status SceneAttachShape(IntPtr scene, IntPtr shape) => With<SceneObject>(scene, s => s.Shapes.Add(shape));

        public static Status SceneDetachShape(IntPtr scene, IntPtr shape) => With<SceneObject>(scene, s => s.Shapes.Remove(shape));

        #endregion

        #region Camera

        public static Status ContextCreateCamera(IntPtr context, out IntPtr camera) => Create(context, new CameraObject(), out camera);

        public static Status CameraGetInfo(IntPtr camera, CameraInfo info, long size, IntPtr data, out long sizeRet)
        {
            sizeRet = 0;
            var c = Handles.Get<CameraObject>(camera);
            if (c == null)
            {
                return Status.ERROR_INVALID_OBJECT;
            }
            byte[] bytes;
            switch (info)
            {
                case CameraInfo.MODE: bytes = Info.Of((uint)c.Mode); break;
                case CameraInfo.POSITION: bytes = Info.Of(c.Position); break;
                case CameraInfo.LOOKAT: bytes = Info.Of(c.LookAt); break;
                case CameraInfo.UP: bytes = Info.Of(c.Up); break;
                case CameraInfo.FOCUS_DISTANCE: bytes = Info.Of(c.FocusDistance); break;
                case CameraInfo.FOCAL_LENGTH: bytes = Info.Of(c.FocalLength); break;
                case CameraInfo.FSTOP: bytes = Info.Of(c.FStop); break;
                case CameraInfo.EXPOSURE: bytes = Info.Of(c.Exposure); break;
                case CameraInfo.NEAR_PLANE: bytes = Info.Of(c.NearPlane); break;
                case CameraInfo.FAR_PLANE: bytes = Info.Of(c.FarPlane); break;
                case CameraInfo.ORTHO_WIDTH: bytes = Info.Of(c.OrthoWidth); break;
                case CameraInfo.ORTHO_HEIGHT: bytes = Info.Of(c.OrthoHeight); break;
                case CameraInfo.TRANSFORM: bytes = Info.Of(c.Transform); break;
                case CameraInfo.MOTION_TRANSFORMS: bytes = Info.Of(c.MotionTransforms.SelectMany(m => m).ToArray()); break;
                case CameraInfo.MOTION_TRANSFORMS_COUNT: bytes = Info.Of(c.MotionTransformCount); break;
                case CameraInfo.SENSOR_SIZE: bytes = Info.Of(c.SensorSize); break;
                case CameraInfo.LENS_SHIFT: bytes = Info.Of(c.LensShift); break;
                default: return Status.ERROR_INVALID_PARAMETER;
            }
            return Info.Write(bytes, size, data, out sizeRet);
        }

        public static Status CameraSetMode(IntPtr camera, CameraMode mode) => With<CameraObject>(camera, c => c.Mode = mode);

        /// <summary>
        /// Places the camera; the camera transform follows.
        /// </summary>
        public static Status CameraLookAt(IntPtr camera, float posX, float posY, float posZ, float atX, float atY, float atZ, float upX, float upY, float upZ)
            => With<CameraObject>(camera, c =>
            {
                c.Position = new[] { posX, posY, posZ };
                c.LookAt = new[] { atX, atY, atZ };
                c.Up = new[] { upX, upY, upZ };
                c.Transform = Matrix.FromLookAt(c.Position, c.LookAt, c.Up);
            });

        public static Status CameraSetFocusDistance(IntPtr camera, float value) => With<CameraObject>(camera, c => c.FocusDistance = value);

        public static Status CameraSetFocalLength(IntPtr camera, float value) => With<CameraObject>(camera, c => c.FocalLength = value);

        public static Status CameraSetFStop(IntPtr camera, float value) => With<CameraObject>(camera, c => c.FStop = value);

        public static Status CameraSetExposure(IntPtr camera, float value) => With<CameraObject>(camera, c => c.Exposure = value);

        public static Status CameraSetNearPlane(IntPtr camera, float value) => With<CameraObject>(camera, c => c.NearPlane = value);

        public static Status CameraSetFarPlane(IntPtr camera, float value) => With<CameraObject>(camera, c => c.FarPlane = value);

        public static Status CameraSetOrthoWidth(IntPtr camera, float value) => With<CameraObject>(camera, c => c.OrthoWidth = value);

        public static Status CameraSetOrthoHeight(IntPtr camera, float value) => With<CameraObject>(camera, c => c.OrthoHeight = value);

        /// <summary>
        /// Sets the camera-to-world matrix; position, look-at point and up vector follow from it.
        /// </summary>
        public static Status CameraSetTransform(IntPtr camera, bool transpose, float[] transform)
            => With<CameraObject>(camera, c =>
            {
                c.Transform = Matrix.Copy(transform, transpose);
                c.Position = Matrix.Translation(c.Transform);
                c.LookAt = new[] { c.Position[0] - c.Transform[8], c.Position[1] - c.Transform[9], c.Position[2] - c.Transform[10] };
                c.Up = new[] { c.Transform[4], c.Transform[5], c.Transform[6] };
            });

        public static Status CameraSetMotionTransform(IntPtr camera, bool transpose, float[] transform, uint timeIndex)
            => With<CameraObject>(camera, c => SetMotionTransform(c.MotionTransforms, Matrix.Copy(transform, transpose), timeIndex));

        public static Status CameraSetMotionTransformCount(IntPtr camera, uint count)
            => With<CameraObject>(camera, c =>
            {
                c.MotionTransformCount = count;
                ResizeMotionTransforms(c.MotionTransforms, count);
            });

        public static Status CameraSetSensorSize(IntPtr camera, float width, float height) => With<CameraObject>(camera, c => c.SensorSize = new[] { width, height });

        public static Status CameraSetLensShift(IntPtr camera, float shiftX, float shiftY) => With<CameraObject>(camera, c => c.LensShift = new[] { shiftX, shiftY });

        private static void SetMotionTransform(System.Collections.Generic.List<float[]> transforms, float[] transform, uint timeIndex)
        {
            if (timeIndex < transforms.Count)
            {
                transforms[(int)timeIndex] = transform;
            }
        }

        private static void ResizeMotionTransforms(System.Collections.Generic.List<float[]> transforms, uint count)
        {
            while (transforms.Count > count)
            {
                transforms.RemoveAt(transforms.Count - 1);
            }
            while (transforms.Count < count)
            {
                transforms.Add(Matrix.Identity());
            }
        }

        #endregion

        #region Shape

        /// <summary>
        /// Creates a mesh from vertex, normal and texcoord arrays indexed per face vertex.
        /// </summary>
        public static Status ContextCreateMesh(IntPtr context, float[] vertices, long numVertices, int vertexStride, float[] normals, long numNormals, int normalStride,
            float[] texcoords, long numTexcoords, int texcoordStride, int[] vertexIndices, int vertexIndexStride, int[] normalIndices, int normalIndexStride,
            int[] texcoordIndices, int texcoordIndexStride, int[] numFaceVertices, long numFaces, out IntPtr shape)
        {
            shape = IntPtr.Zero;
            if (vertices == null || vertices.Length < numVertices * vertexStride / sizeof(float) || numFaceVertices == null || numFaceVertices.Length < numFaces)
            {
                return Status.ERROR_INVALID_PARAMETER;
            }
            // Only vertex positions and vertex indices are kept; normals, texcoords, their indices
            // and all index strides are ignored, whereas ProRender builds the mesh's normals and
            // texture coordinates from them.
            var shapeObject = new ShapeObject
            {
                VertexCount = (int)numVertices,
                FaceCount = (int)numFaces,
                Vertices = (float[])vertices.Clone(),
                Indices = (int[])(vertexIndices ?? new int[0]).Clone(),
            };
            return Create(context, shapeObject, out shape);
        }

        /// <summary>
        /// A shape sharing the mesh of another.
        /// </summary>
        public static Status ContextCreateInstance(IntPtr context, IntPtr prototype, out IntPtr shape)
        {
            shape = IntPtr.Zero;
            var mesh = Handles.Get<ShapeObject>(prototype);
            if (mesh == null)
            {
                return Status.ERROR_INVALID_OBJECT;
            }
            return Create(context, new ShapeObject { Prototype = prototype, VertexCount = mesh.VertexCount, FaceCount = mesh.FaceCount, Vertices = mesh.Vertices, Indices = mesh.Indices }, out shape);
        }

        public static Status ShapeGetInfo(IntPtr shape, ShapeInfo info, long size, IntPtr data, out long sizeRet)
        {
            sizeRet = 0;
            var s = Handles.Get<ShapeObject>(shape);
            if (s == null)
            {
                return Status.ERROR_INVALID_OBJECT;
            }
            byte[] bytes;
            switch (info)
            {
                case ShapeInfo.TRANSFORM: bytes = Info.Of(s.Transform); break;
                case ShapeInfo.MOTION_TRANSFORMS: bytes = Info.Of(s.MotionTransforms.SelectMany(m => m).ToArray()); break;
                case ShapeInfo.MOTION_TRANSFORMS_COUNT: bytes = Info.Of(s.MotionTransformCount); break;
                case ShapeInfo.SUBDIVISION_FACTOR: bytes = Info.Of(s.SubdivisionFactor); break;
                default:
                    if (!s.Flags.TryGetValue(info, out var flag))
                    {
                        return Status.ERROR_INVALID_PARAMETER;
                    }
                    bytes = Info.Of(flag);
                    break;
            }
            return Info.Write(bytes, size, data, out sizeRet);
        }

        public static Status ShapeSetMaterial(IntPtr shape, IntPtr material) => With<ShapeObject>(shape, s => s.Material = material);

        public static Status ShapeSetDisplacementMaterial(IntPtr shape, IntPtr material) => With<ShapeObject>(shape, s => s.DisplacementMaterial = material);

        public static Status ShapeSetTransform(IntPtr shape, bool transpose, float[] transform) => With<ShapeObject>(shape, s => s.Transform = Matrix.Copy(transform, transpose));

        /// <summary>
        /// Shows or hides the shape for every kind of ray.
        /// </summary>
        public static Status ShapeSetVisibility(IntPtr shape, bool visible)
            => With<ShapeObject>(shape, s =>
            {
                // Only visibility flags already stored on the shape are changed, so on a shape
                // with none set this call changes nothing and ShapeGetInfo still rejects those
                // flags; ProRender's call sets visibility for every ray type.
                foreach (var flag in s.Flags.Keys.Where(k => k.ToString().StartsWith("VISIBILITY_")).ToList())
                {
                    s.Flags[flag] = visible;
                }
            });

        public static Status ShapeSetVisibilityFlag(IntPtr shape, ShapeInfo flag, bool visible) => With<ShapeObject>(shape, s => s.Flags[flag] = visible);

        public static Status ShapeSetMotionTransform(IntPtr shape, bool transpose, float[] transform, uint timeIndex)
            => With<ShapeObject>(shape, s => SetMotionTransform(s.MotionTransforms, Matrix.Copy(transform, transpose), timeIndex));

        public static Status ShapeSetMotionTransformCount(IntPtr shape, uint count)
            => With<ShapeObject>(shape, s =>
            {
                s.MotionTransformCount = count;
                ResizeMotionTransforms(s.MotionTransforms, count);
            });

        public static Status ShapeSetShadowCatcher(IntPtr shape, bool value) => With<ShapeObject>(shape, s => s.Flags[ShapeInfo.SHADOW_CATCHER_FLAG] = value);

        public static Status ShapeSetReflectionCatcher(IntPtr shape, bool value) => With<ShapeObject>(shape, s => s.Flags[ShapeInfo.REFLECTION_CATCHER_FLAG] = value);

        public static Status ShapeSetContourIgnore(IntPtr shape, bool value) => With<ShapeObject>(shape, s => s.ContourIgnore = value);

        public static Status ShapeSetEnvironmentLight(IntPtr shape, bool value) => With<ShapeObject>(shape, s => s.EnvironmentLight = value);

        public static Status ShapeSetSubdivisionFactor(IntPtr shape, uint factor) => With<ShapeObject>(shape, s => s.SubdivisionFactor = factor);

        public static Status ShapeSetSubdivisionAutoRatioCap(IntPtr shape, float value) => With<ShapeObject>(shape, s => s.SubdivisionAutoRatioCap = value);

        public static Status ShapeSetSubdivisionBoundaryInterop(IntPtr shape, SubdivBoundaryInteropType type) => With<ShapeObject>(shape, s => s.SubdivisionBoundaryInterop = type);

        public static Status ShapeSetSubdivisionCreaseWeight(IntPtr shape, float weight) => With<ShapeObject>(shape, s => s.SubdivisionCreaseWeight = weight);

        public static Status ShapeSetDisplacementScale(IntPtr shape, float minScale, float maxScale) => With<ShapeObject>(shape, s => s.DisplacementScale = new[] { minScale, maxScale });

        public static Status ShapeAttachRenderLayer(IntPtr shape, string renderLayer) => With<ShapeObject>(shape, s => s.RenderLayers.Add(renderLayer));

        /// <summary>
        /// Keeps only the first floatCount values and ignores componentCount and interpolation,
        /// unlike ProRender, which uses them to interpret the data.
        /// </summary>
        public static Status ShapeSetPrimvar(IntPtr shape, uint key, float[] data, uint floatCount, uint componentCount, PrimvarInterpolationType interpolation)
            => With<ShapeObject>(shape, s => s.Primvars[key] = data.Take((int)floatCount).ToArray());

        #endregion

        #region Light

        public static Status ContextCreatePointLight(IntPtr context, out IntPtr light) => Create(context, new LightObject { Kind = LightKind.Point }, out light);

        public static Status ContextCreateDirectionalLight(IntPtr context, out IntPtr light) => Create(context, new LightObject { Kind = LightKind.Directional }, out light);

        public static Status ContextCreateSpotLight(IntPtr context, out IntPtr light) => Create(context, new LightObject { Kind = LightKind.Spot }, out light);

        public static Status ContextCreateIESLight(IntPtr context, out IntPtr light) => Create(context, new LightObject { Kind = LightKind.Ies }, out light);

        public static Status ContextCreateEnvironmentLight(IntPtr context, out IntPtr light) => Create(context, new LightObject { Kind = LightKind.Environment }, out light);

        public static Status LightGetInfo(IntPtr light, LightInfo info, long size, IntPtr data, out long sizeRet)
        {
            sizeRet = 0;
            var l = Handles.Get<LightObject>(light);
            if (l == null)
            {
                return Status.ERROR_INVALID_OBJECT;
            }
            byte[] bytes;
            switch (info)
            {
                case LightInfo.TRANSFORM: bytes = Info.Of(l.Transform); break;
                case LightInfo.RADIANT_POWER: bytes = Info.Of(l.RadiantPower); break;
                case LightInfo.SPOT_CONE_SHAPE: bytes = Info.Of(l.ConeShape); break;
                case LightInfo.ENVIRONMENT_LIGHT_INTENSITY_SCALE: bytes = Info.Of(l.IntensityScale); break;
                default: return Status.ERROR_INVALID_PARAMETER;
            }
            return Info.Write(bytes, size, data, out sizeRet);
        }

        public static Status LightSetTransform(IntPtr light, bool transpose, float[] transform) => With<LightObject>(light, l => l.Transform = Matrix.Copy(transform, transpose));

        public static Status LightSetRadiantPower3f(IntPtr light, float r, float g, float b) => With<LightObject>(light, l => l.RadiantPower = new[] { r, g, b });

        public static Status SpotLightSetConeShape(IntPtr light, float innerAngle, float outerAngle) => With<LightObject>(light, l => l.ConeShape = new[] { innerAngle, outerAngle });

        /// <summary>
        /// The IES text is stored as given and not parsed into a light profile as ProRender does.
        /// </summary>
        public static Status IESLightSetImageFromIESdata(IntPtr light, string iesData, int width, int height)
            => With<LightObject>(light, l =>
            {
                l.IesData = iesData;
                l.IesImageWidth = width;
                l.IesImageHeight = height;
            });

        public static Status EnvironmentLightSetImage(IntPtr light, IntPtr image) => With<LightObject>(light, l => l.Image = image);

        public static Status EnvironmentLightSetIntensityScale(IntPtr light, float scale) => With<LightObject>(light, l => l.IntensityScale = scale);

        #endregion
    }
}
