/*
 * Wraps native Radeon ProRender shape handles: RprShapeBase holds operations shared by meshes and
 * instances, RprShape builds meshes, and RprShapeInstance references an existing mesh. Every mesh
 * is built by flattening positions, normals and UVs into float arrays plus a triangle index list
 * and passing them to ContextCreateMesh, which writes the handle into _ptr. The four factories
 * generate vertex lists and go through the private List constructor into the array one. Getters go
 * through GetInfo, which sizes, fills, maps and frees an unmanaged buffer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using System.Runtime.InteropServices;
using LANLETRA.ProRender.Common;
using LANLETRA.ProRender.RadeonProRender.MaterialNodes;
using Daldarix.Common.Graphics;
using Daldarix.Common.Image;
using Daldarix.Common.Interfaces.Raytrace.Data;
using FireRender.LANLETRA.RenderEngine.Core;
using static FireRender.LANLETRA.RenderEngine.Core.Rpr;

namespace LANLETRA.ProRender.RadeonProRender
{
    /// <summary>
    /// All members act on the inherited native handle Ptr, so they apply to meshes and instances
    /// alike.
    /// </summary>
    internal abstract class RprShapeBase : RprObject
    {
        /// <summary>
        /// The first ShapeGetInfo call passes a null, zero-size buffer only to learn the byte size;
        /// the second fills a buffer of that size. map must copy out everything it needs, since the
        /// buffer is freed in the finally block once map returns or throws.
        /// </summary>
        protected T GetInfo<T>(ShapeInfo shapeInfo, Func<IntPtr, long, T> map)
        {
            Rpr.ShapeGetInfo(Ptr, shapeInfo, 0, IntPtr.Zero, out long size);
            var data = Marshal.AllocHGlobal((int)size);

            try
            {
                Rpr.ShapeGetInfo(Ptr, shapeInfo, size, data, out size);
                return map(data, size);
            }
            finally
            {
                Marshal.FreeHGlobal(data);
            }
        }

        public bool GetFlag(ShapeInfo shapeInfo) => GetInfo(shapeInfo, (data, _) => Marshal.PtrToStructure<bool>(data));

        /// <summary>
        /// A null material is sent as IntPtr.Zero instead of being dereferenced.
        /// </summary>
        public void SetMaterial(RprMaterialNode material) => Rpr.ShapeSetMaterial(Ptr, material?.Ptr ?? IntPtr.Zero);

        public void SetTransform(Matrix4x4 transform) => Rpr.ShapeSetTransform(Ptr, false, transform.ToFloatArray());

        public Matrix4x4 GetTransform() => GetInfo(ShapeInfo.TRANSFORM, (data, _) => Marshal.PtrToStructure<Matrix4x4>(data));

        public void SetVisibility(bool visible) => Rpr.ShapeSetVisibility(Ptr, visible);

        public void SetVisibilityFlag(ShapeInfo visibilityFlag, bool visible) => Rpr.ShapeSetVisibilityFlag(Ptr, visibilityFlag, visible);

        public void SetMotionTransform(Matrix4x4 transform, uint timeIndex) => Rpr.ShapeSetMotionTransform(Ptr, false, transform.ToFloatArray(), timeIndex);

        /// <summary>
        /// The byte size is divided by the 64-byte Matrix4x4 size: 192 bytes gives three matrices
        /// read at offsets 0, 64 and 128, and integer division drops any partial tail.
        /// </summary>
        public Matrix4x4[] GetMotionTransforms() => GetInfo(ShapeInfo.MOTION_TRANSFORMS, (data, size) =>
        {
            var length = Marshal.SizeOf<Matrix4x4>();
            var items = new Matrix4x4[size / length];

            for (var i = 0; i < items.Length; i++)
            {
                items[i] = Marshal.PtrToStructure<Matrix4x4>(data + i * length);
            }

            return items;
        });

        public void SetMotionTransformCount(uint transformCount) => Rpr.ShapeSetMotionTransformCount(Ptr, transformCount);

        public uint GetMotionTransformCount() => GetInfo(ShapeInfo.MOTION_TRANSFORMS_COUNT, (data, _) => Marshal.PtrToStructure<uint>(data));

        public void SetShadowCatcher(bool shadowCatcher) => Rpr.ShapeSetShadowCatcher(Ptr, shadowCatcher);

        public void SetReflectionCatcher(bool reflectionCatcher) => Rpr.ShapeSetReflectionCatcher(Ptr, reflectionCatcher);

        public void SetContourIgnore(bool ignoreInContour) => Rpr.ShapeSetContourIgnore(Ptr, ignoreInContour);
    }

    internal class RprShape : RprShapeBase
    {
        /// <summary>
        /// Normals reuse positionCount, so they must hold one triple per vertex. The indices array
        /// is passed as the position, normal and texcoord index stream alike, so one index picks
        /// matching entries in each array; the disc, sphere and cylinder pass empty uvs, giving
        /// texcoordCount 0.
        /// </summary>
        private RprShape(RprContext context, float[] vertices, float[] normals, float[] uvs, int[] indices)
        {
            var positionCount = vertices.Length / 3;
            var texcoordCount = uvs.Length / 2;

            // Every face is a triangle: 12 indices give [3, 3, 3, 3].
            var verticesIndexCounts = Enumerable.Repeat(3, indices.Length / 3).ToArray();

            Rpr.ContextCreateMesh(context.Ptr, vertices, positionCount, Marshal.SizeOf<Vector3>(), normals, positionCount,
                Marshal.SizeOf<Vector3>(), uvs, texcoordCount, Marshal.SizeOf<Vector2>(), indices, sizeof(int), indices,
                sizeof(int), indices, sizeof(int), verticesIndexCounts, verticesIndexCounts.Length, out _ptr);
        }

        /// <summary>
        /// Flattens each vector with ToEnumerable into one float array per attribute; all four
        /// factories come through here.
        /// </summary>
        private RprShape(RprContext context, List<Vector3> vertices, List<Vector3> normals, List<Vector2> uvs, List<int> indices) : this(context,
            vertices.SelectMany(v => v.ToEnumerable()).ToArray(),
            normals.SelectMany(n => n.ToEnumerable()).ToArray(),
            uvs.SelectMany(uv => uv.ToEnumerable()).ToArray(),
            indices.ToArray())
        {
        }

        /// <summary>
        /// Normals and UVs are indexed by vertex, so each must have at least Vertices.Count
        /// entries; each face's x, y and z become its three indices.
        /// </summary>
        public RprShape(RprContext context, TriangleMesh mesh)
        {
            var vertexCount = mesh.Vertices.Count;
            var faceCount = mesh.Faces.Count;

            var verts = new float[(vertexCount) * 3];
            var norms = new float[(vertexCount) * 3];
            var uvs = new float[(vertexCount) * 2];

            for (int i = 0; i < vertexCount; i++)
            {
                verts[(i * 3) + 0] = mesh.Vertices[i].x;
                verts[(i * 3) + 1] = mesh.Vertices[i].y;
                verts[(i * 3) + 2] = mesh.Vertices[i].z;

                mesh.Normals[i].Normalize();

                norms[(i * 3) + 0] = mesh.Normals[i].x;
                norms[(i * 3) + 1] = mesh.Normals[i].y;
                norms[(i * 3) + 2] = mesh.Normals[i].z;

                uvs[(i * 2) + 0] = mesh.UVs[i].x;
                uvs[(i * 2) + 1] = mesh.UVs[i].y;
            }

            var indexes = new int[faceCount * 3];
            var nums = new int[faceCount];

            for (int i = 0; i < faceCount; i++)
            {
                indexes[(i * 3) + 0] = (mesh.Faces[i].x);
                indexes[(i * 3) + 1] = (mesh.Faces[i].y);
                indexes[(i * 3) + 2] = (mesh.Faces[i].z);

                nums[i] = 3;
            }

            // Strides are 3 * 4 = 12 and 2 * 4 = 8 bytes, and indexes serves as the index stream
            // for positions, normals and UVs alike.
            Rpr.ContextCreateMesh(context.Ptr, verts, vertexCount, 3 * sizeof(float),
                norms, vertexCount, 3 * sizeof(float),
                uvs, vertexCount, 2 * sizeof(float),
                indexes, sizeof(int), indexes, sizeof(int), indexes, sizeof(int),
                nums, faceCount, out _ptr);
        }

        /// <summary>
        /// Triangle fan: vertex 0 is the center and vertices 1 to segments lie on the rim. With
        /// segments = 4 the triangles are (0,1,2), (0,2,3), (0,3,4) and (0,4,1), the last wrapping
        /// to vertex 1; segments of 0 or less yields no triangles. All vertices share the
        /// normalized normal.
        /// </summary>
        public static RprShape CreateDisc(RprContext context, int segments, float radius, Vector3 normal)
        {
            normal = Vector3.Normalize(normal);

            // The rim starts on the unit XZ circle and goes through this matrix, whose scale sets
            // the radius; the center needs no transform, as a linear map keeps the origin fixed.
            var rotation = MathExtensions.GetRotationFromTwoVectors(normal, Vector3.UnitY) * Matrix4x4.CreateScale(radius);

            var vertices = new List<Vector3>();
            var normals = new List<Vector3>();
            var indexes = new List<int>();

            vertices.Add(Vector3.Zero);
            normals.Add(normal);

            for (var s = 0; s < segments; s++)
            {
                var a = (float)s / segments * MathExtensions.TwoPI;
                vertices.Add(Vector3.Transform(new Vector3((float)Math.Sin(a), 0, (float)Math.Cos(a)), rotation));
                normals.Add(normal);

                indexes.Add(0);
                indexes.Add(s + 1);
                indexes.Add(s < segments - 1 ? s + 2 : 1);
            }

            return new RprShape(context, vertices, normals, new List<Vector2>(), indexes);
        }

        /// <summary>
        /// Two triangles, (3,1,0) and (2,1,3), sharing the diagonal between corners 1 and 3.
        /// Corners at ±1 in XZ are scaled by sideLength / 2, so sideLength 4 puts them at ±2. It is
        /// the only factory that supplies UVs.
        /// </summary>
        public static RprShape CreatePlane(RprContext context, float sideLength, Vector3 normal)
        {
            normal = Vector3.Normalize(normal);

            var transform = MathExtensions.GetRotationFromTwoVectors(normal, Vector3.UnitY) * Matrix4x4.CreateScale(sideLength / 2);

            var vertices = new List<Vector3>
            {
                new Vector3(-1f, 0.0f, -1f),
                new Vector3(-1f, 0.0f, 1f),
                new Vector3(1f, 0.0f, 1f),
                new Vector3(1f, 0.0f, -1f),
            };

            var normals = Enumerable.Repeat(normal, 4).ToList();

            // In corner order: (-1,-1) gets (0,1), (-1,1) gets (0,0), (1,1) gets (1,0), (1,-1)
            // gets (1,1).
            var uvs = new List<Vector2>
            {
                new Vector2(0f, 1f),
                new Vector2(0f, 0f),
                new Vector2(1f, 0f),
                new Vector2(1f, 1f),
            };

            var indices = new List<int>
            {
                3, 1, 0,
                2, 1, 3
            };

            return new RprShape(
                context,
                vertices.Select(v => Vector3.Transform(v, transform)).ToList(),
                normals,
                uvs,
                indices);
        }

        /// <summary>
        /// Index 0 is the top pole, then vSegments - 1 rings of hSegments vertices, ring lat
        /// starting at 1 + (lat - 1) * hSegments, and the bottom pole last. The defaults give 2 +
        /// 29 * 60 = 1742 vertices and 60 + 2 * 60 * 28 + 60 = 3480 triangles; no UVs are passed.
        /// </summary>
        public static RprShape CreateSphere(RprContext context, float radius = 1.0f, int hSegments = 60, int vSegments = 30, bool backFacing = false)
        {
            var vertices = new List<Vector3>();
            var normals = new List<Vector3>();
            var indices = new List<int>();

            // backFacing negates every normal to point inward; the index order stays the same.
            float normalSign = backFacing ? -1 : 1;

            vertices.Add(new Vector3(0.0f, radius, 0.0f));
            normals.Add(new Vector3(0.0f, normalSign, 0.0f));

            for (uint lat = 1; lat < vSegments; lat++)
            {
                float a1 = ((float)lat / vSegments) * (float)Math.PI;
                float sin1 = (float)Math.Sin(a1);

                for (uint lon = 0; lon < hSegments; lon++)
                {
                    float a2 = ((float)lon / hSegments) * (float)Math.PI * 2;

                    float x = sin1 * (float)Math.Sin(a2) * radius;
                    float z = sin1 * (float)Math.Cos(a2) * radius;
                    float y = (float)Math.Cos(a1) * radius;
                    vertices.Add(new Vector3(x, y, z));
                    normals.Add(Vector3.Normalize((new Vector3(x, y, z)) *
                      normalSign));

                    if (lat == 1)
                    {
                        indices.Add(0);
                        indices.Add((int)lon + 1);
                        if (lon < (hSegments - 1))
                        {
                            indices.Add((int)lon + 2);
                        }
                        else
                        {
                            indices.Add(1);
                        }
                    }
                    else
                    {
                        // Later rings add two triangles per quad with the ring above. For
                        // hSegments = 4, lat = 2, lon = 3: current = 8, previous = 4, and as lon
                        // is the last column next wraps to 1 and nextCurrent to 5.
                        int current = (int)(lon + (lat - 1) * hSegments + 1);
                        int previous = current - hSegments;

                        int next = (lon < (hSegments - 1)) ? previous + 1 : previous - (hSegments - 1);
                        int nextCurrent = (lon < (hSegments - 1)) ? current + 1 : current - (hSegments - 1);

                        indices.Add(previous);
                        indices.Add(current);
                        indices.Add(next);

                        indices.Add(next);
                        indices.Add(current);
                        indices.Add(nextCurrent);
                    }
                }
            }

            vertices.Add(new Vector3(0.0f, -radius, 0.0f));
            normals.Add(new Vector3(0.0f, -normalSign, 0.0f));

            int end = vertices.Count - 1;

            // end is the bottom pole; the last ring fills the hSegments indices before it, and the
            // final triangle wraps to its first vertex, end - hSegments.
            for (int lon = 0; lon < hSegments; lon++)
            {
                int n = end - hSegments + lon;

                indices.Add(n);
                indices.Add(end);

                if (lon < hSegments - 1)
                {
                    indices.Add(n + 1);
                }
                else
                {
                    indices.Add(end - hSegments);
                }
            }

            return new RprShape(context, vertices, normals, new List<Vector2>(), indices);
        }

        /// <summary>
        /// Open tube without caps, axis along X from -length / 2 to length / 2, circle in the YZ
        /// plane with the local x stored as Z. Segment s adds vertex 2s at the negative end and 2s
        /// + 1 at the positive end, sharing one radial normal; no UVs are passed.
        /// </summary>
        public static RprShape CreateCylinder(RprContext context, float radius, float length, int segments)
        {
            var vertices = new List<Vector3>();
            var normals = new List<Vector3>();
            var indices = new List<int>();

            for (var segment = 0; segment < segments; segment++)
            {
                var angle = (float)segment / segments * MathExtensions.TwoPI;
                var x = (float)Math.Sin(angle) * radius;
                var y = (float)Math.Cos(angle) * radius;

                var normal = Vector3.Normalize(new Vector3(0, y, x));

                vertices.Add(new Vector3(-length / 2, y, x));
                vertices.Add(new Vector3(length / 2, y, x));

                normals.Add(normal);
                normals.Add(normal);

                // Each segment adds triangles (b, b+1, b+3) and (b, b+3, b+2) toward the next
                // pair, the last using pair 0/1 instead: with segments = 3, b = 4 gives (4,5,1)
                // and (4,1,0), for 6 triangles over 6 vertices.
                var baseIndex = segment * 2;

                indices.Add(baseIndex);
                indices.Add(baseIndex + 1);

                if (segment < segments - 1)
                {
                    indices.Add(baseIndex + 3);
                    indices.Add(baseIndex);
                    indices.Add(baseIndex + 3);
                    indices.Add(baseIndex + 2);
                }
                else
                {
                    indices.Add(1);
                    indices.Add(baseIndex);
                    indices.Add(1);
                    indices.Add(0);
                }
            }

            return new RprShape(context, vertices, normals, new List<Vector2>(), indices);
        }

        public void SetSubdivisionFactor(uint factor) => Rpr.ShapeSetSubdivisionFactor(Ptr, factor);

        public uint GetSubdivisionFactor() => GetInfo(ShapeInfo.SUBDIVISION_FACTOR, (data, _) => Marshal.PtrToStructure<uint>(data));

        public void SetSubdivisionAutoRatioCap(float autoRatioCap) => Rpr.ShapeSetSubdivisionAutoRatioCap(Ptr, autoRatioCap);

        public void SetSubdivisionBoundaryInterop(SubdivBoundaryInteropType type) => Rpr.ShapeSetSubdivisionBoundaryInterop(Ptr, type);

        public void SetSubdivisionCreaseWeight(float factor) => Rpr.ShapeSetSubdivisionCreaseWeight(Ptr, factor);

        public void SetDisplacementMaterial(RprMaterialNode material) => Rpr.ShapeSetDisplacementMaterial(Ptr, material?.Ptr ?? IntPtr.Zero);

        public void SetDisplacementScale(float minscale, float maxscale) => Rpr.ShapeSetDisplacementScale(Ptr, minscale, maxscale);

        public void AttachRenderLayer(string name) => Rpr.ShapeAttachRenderLayer(Ptr, name);

        public void SetEnvironmentLight(bool envLight) => Rpr.ShapeSetEnvironmentLight(Ptr, envLight);

        public void SetPrimvar(uint key, float[] data, uint floatCount, uint componentCount, PrimvarInterpolationType interop) => Rpr.ShapeSetPrimvar(Ptr, key, data, floatCount, componentCount, interop);
    }

    internal class RprShapeInstance : RprShapeBase
    {
        /// <summary>
        /// Only the existing shape's handle is passed; no vertex data is supplied here.
        /// </summary>
        public RprShapeInstance(RprContext context, RprShape shape)
        {
            Rpr.ContextCreateInstance(context.Ptr, shape.Ptr, out _ptr);
        }
    }
}
