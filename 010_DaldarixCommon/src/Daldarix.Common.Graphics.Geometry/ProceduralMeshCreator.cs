/*
 * Builds meshes of a sphere, plane, arc or disc: GenerateProcedural creates a mesh with one
 * texture coordinate channel, passes it to the builder for the shape, then moves every vertex and
 * normal by the data's transform. Each builder adds exactly one normal and one texture coordinate
 * per vertex, which the final loop relies on when it indexes Normals by vertex; the arc adds no
 * faces.
 */
using System;
using Daldarix.Common.Base.Types;

namespace Daldarix.Common.Graphics.Geometry
{
    /// <summary>
    /// Generates meshes of simple shapes, with normals and one texture coordinate channel.
    /// </summary>
    public static class ProceduralMeshCreator
    {
        /// <summary>
        /// Segments around a full turn (sphere longitude, circle and arc).
        /// </summary>
        private const int Segments = 64;

        /// <summary>
        /// Latitude rings of a sphere from pole to pole.
        /// </summary>
        private const int Rings = 32;

        public static IMesh GenerateProcedural(ProceduralMeshType meshType, ProceduralMeshData data)
        {
            Mesh mesh = new Mesh();
            TextureCoordinateChannel uvs = new TextureCoordinateChannel();
            mesh.TextureCoordinates.Add(uvs);
            // The data must be the class that matches the type, or the cast throws
            // InvalidCastException; an unlisted type leaves the mesh empty.
            switch (meshType)
            {
                case ProceduralMeshType.Sphere:
                    BuildSphere(mesh, uvs, ((ProceduralSphereData)data).Radius);
                    break;
                case ProceduralMeshType.Plane:
                    BuildPlane(mesh, uvs, (ProceduralPlaneData)data);
                    break;
                case ProceduralMeshType.Arc:
                    ProceduralArcData arc = (ProceduralArcData)data;
                    BuildArc(mesh, uvs, arc.Radius, arc.StartAngle, arc.EndAngle);
                    break;
                case ProceduralMeshType.Circle:
                    BuildCircle(mesh, uvs, ((ProceduralCircleData)data).Radius);
                    break;
            }

            // Each normal is renormalized after its transform so a scaling transform leaves it
            // unit length.
            Matrix34 transform = data.Transform;
            for (int i = 0; i < mesh.Vertices.Count; i++)
            {
                mesh.Vertices[i] = transform.Transform(mesh.Vertices[i]);
                mesh.Normals[i] = Float3.Normalize(transform.TransformVector(mesh.Normals[i]));
            }
            return mesh;
        }

        private static void BuildSphere(Mesh mesh, TextureCoordinateChannel uvs, float radius)
        {
            // Rings+1 rows of Segments+1 vertices (33 x 65 = 2145): the last column repeats the
            // first position so the seam can carry u = 1, and each pole row stacks 65 copies of
            // one point.
            for (int ring = 0; ring <= Rings; ring++)
            {
                double theta = Math.PI * ring / Rings;
                for (int segment = 0; segment <= Segments; segment++)
                {
                    double phi = 2.0 * Math.PI * segment / Segments;
                    // y = cos(theta) runs from +1 at ring 0 to -1 at the last ring, so v runs from
                    // 1 at the top pole to 0 at the bottom.
                    Float3 normal = new Float3((float)(Math.Sin(theta) * Math.Cos(phi)), (float)Math.Cos(theta),
                                               (float)(-Math.Sin(theta) * Math.Sin(phi)));
                    mesh.Vertices.Add(normal * radius);
                    mesh.Normals.Add(normal);
                    uvs.Tex2.Add(new Float2((float)segment / Segments, 1f - (float)ring / Rings));
                }
            }

            int rowLength = Segments + 1;
            // Each quad gives two triangles, 4096 in all; at the poles one triangle of each pair
            // has two coincident corners and no area.
            for (int ring = 0; ring < Rings; ring++)
            {
                for (int segment = 0; segment < Segments; segment++)
                {
                    int topLeft = ring * rowLength + segment;
                    int bottomLeft = topLeft + rowLength;
                    mesh.Faces.Add(new Int3(topLeft, bottomLeft, topLeft + 1));
                    mesh.Faces.Add(new Int3(topLeft + 1, bottomLeft, bottomLeft + 1));
                }
            }
        }

        private static void BuildPlane(Mesh mesh, TextureCoordinateChannel uvs, ProceduralPlaneData data)
        {
            Float3 normal = data.Plane.Normal;
            // Two in-plane axes: the first is perpendicular to the normal and to the world axis
            // least aligned with it.
            Float3 helper = Math.Abs(normal.x) < 0.9f ? Float3.XAxis : Float3.YAxis;
            Float3 v = Float3.Normalize(Float3.Cross(normal, helper));
            Float3 u = Float3.Cross(v, normal);
            Float3 origin = normal * -data.Plane.Distance;
            // Subdivisions below 1 still give one cell, so the grid has at least 2 x 2 vertices.
            int cells = Math.Max(1, data.Subdivisions);
            float min = data.Extent.x;
            // Both axes share the range: Extent (-1, 3) gives min -1 and size 4, so offsets run
            // from -1 to 3.
            float size = data.Extent.y - data.Extent.x;

            for (int j = 0; j <= cells; j++)
            {
                for (int i = 0; i <= cells; i++)
                {
                    float s = (float)i / cells;
                    float t = (float)j / cells;
                    mesh.Vertices.Add(origin + u * (min + s * size) + v * (min + t * size));
                    mesh.Normals.Add(normal);
                    uvs.Tex2.Add(new Float2(s, t));
                }
            }

            for (int j = 0; j < cells; j++)
            {
                for (int i = 0; i < cells; i++)
                {
                    // Row j starts at j*(cells+1), so corner+cells+1 is the vertex above corner;
                    // with cells 2, corner 0 gives triangles (0,1,4) and (0,4,3).
                    int corner = j * (cells + 1) + i;
                    mesh.Faces.Add(new Int3(corner, corner + 1, corner + cells + 2));
                    mesh.Faces.Add(new Int3(corner, corner + cells + 2, corner + cells + 1));
                }
            }
        }

        /// <summary>
        /// An arc is a curve: its vertices run along it and it has no faces.
        /// </summary>
        private static void BuildArc(Mesh mesh, TextureCoordinateChannel uvs, float radius, float startAngle, float endAngle)
        {
            // Steps follow the swept angle, at least one: a half turn gives round(64 * 0.5) = 32
            // steps and 33 vertices.
            int steps = Math.Max(1, (int)Math.Round(Segments * Math.Abs(endAngle - startAngle) / (2.0 * Math.PI)));
            for (int i = 0; i <= steps; i++)
            {
                float t = (float)i / steps;
                double angle = startAngle + (endAngle - startAngle) * t;
                mesh.Vertices.Add(new Float3((float)Math.Cos(angle) * radius, (float)Math.Sin(angle) * radius, 0f));
                mesh.Normals.Add(Float3.ZAxis);
                uvs.Tex2.Add(new Float2(t, 0f));
            }
        }

        private static void BuildCircle(Mesh mesh, TextureCoordinateChannel uvs, float radius)
        {
            mesh.Vertices.Add(Float3.Origin);
            mesh.Normals.Add(Float3.ZAxis);
            uvs.Tex2.Add(new Float2(0.5f, 0.5f));
            for (int segment = 0; segment < Segments; segment++)
            {
                double angle = 2.0 * Math.PI * segment / Segments;
                float x = (float)Math.Cos(angle);
                float y = (float)Math.Sin(angle);
                mesh.Vertices.Add(new Float3(x * radius, y * radius, 0f));
                mesh.Normals.Add(Float3.ZAxis);
                uvs.Tex2.Add(new Float2(x * 0.5f + 0.5f, y * 0.5f + 0.5f));
                // Vertex 0 is the centre; the modulo closes the fan, so segment 63 joins rim
                // vertex 64 back to rim vertex 1.
                mesh.Faces.Add(new Int3(0, 1 + segment, 1 + (segment + 1) % Segments));
            }
        }
    }
}
