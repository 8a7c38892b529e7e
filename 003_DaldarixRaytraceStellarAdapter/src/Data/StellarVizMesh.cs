/*
 * Converts a managed triangle mesh into flat unmanaged float and int buffers and passes them to a
 * native StellarMesh, either creating it once or updating it later. ToStruct packs vertices,
 * normals, faces and UVs into a StellarTriangleMeshStruct. SendData and ModifyMesh each build that
 * struct, pick an overload by whether texture coordinates exist, and dispose the struct when the
 * call returns. The constructor creates the native handle, so ModifyMesh relies on it already
 * being set.
 */
using System.Runtime.InteropServices;
using Daldarix.Common.Interfaces.Raytrace.Data;
using Daldarix.Raytrace.Stellar.Adapter.Utilities;

namespace Daldarix.Raytrace.Stellar.Adapter.Data;

public class StellarVizMesh : StellarVizItem<StellarMesh>
{
    #region Constructors

    public StellarVizMesh(string meshName, TriangleMesh meshData)
        : base(meshName)
    {
        MeshData = meshData;

        // Runs after base(meshName), so the native mesh is built as soon as the object is
        // constructed.
        SendData();
    }

    #endregion

    #region Properties

    public TriangleMesh MeshData { get; private set; }

    public float MaxEdgeLength { get; set; }

    #endregion

    #region Private

    private unsafe void SendData()
    {
        // A handle is only created when none exists yet, so a repeated call has no effect.
        if (Handle is null)
        {
            using var meshStruct = ToStruct(MeshData);

            // UVs are optional. Without them the overload that takes no texture coordinates is
            // used, because TexCoords was never allocated.
            if (meshStruct.NumTexCoords > 0)
            {
                Handle = new StellarMesh((int*)meshStruct.Faces, meshStruct.NumFaces, (float*)meshStruct.Positions,
                    meshStruct.NumPositions, (float*)meshStruct.Normals, meshStruct.NumNormals,
                    (float*)meshStruct.TexCoords, meshStruct.NumTexCoords);
            }
            else
            {
                Handle = new StellarMesh((int*)meshStruct.Faces, meshStruct.NumFaces, (float*)meshStruct.Positions,
                    meshStruct.NumPositions, (float*)meshStruct.Normals, meshStruct.NumNormals);
            }
        }
    }

    /// <summary>
    /// Each nonempty list gets its own AllocHGlobal buffer, while empty lists leave their pointer
    /// and count at the struct's default values. Counts are numbers of scalar components, not
    /// numbers of items.
    /// </summary>
    private StellarTriangleMeshStruct ToStruct(TriangleMesh triangleMesh)
    {
        StellarTriangleMeshStruct meshStruct = default;

        if (triangleMesh.Vertices.Count > 0)
        {
            // For example, 4 vertices give NumPositions 12 and a 48-byte buffer laid out as x, y,
            // z per vertex.
            meshStruct.NumPositions = triangleMesh.Vertices.Count * 3;
            meshStruct.Positions = Marshal.AllocHGlobal(sizeof(float) * 3 * triangleMesh.Vertices.Count);

            var verticesArray = new float[3 * triangleMesh.Vertices.Count];

            for (var i = 0; i < triangleMesh.Vertices.Count; i++)
            {
                verticesArray[3 * i] = triangleMesh.Vertices[i].X;
                verticesArray[3 * i + 1] = triangleMesh.Vertices[i].Y;
                verticesArray[3 * i + 2] = triangleMesh.Vertices[i].Z;
            }

            Marshal.Copy(verticesArray, 0, meshStruct.Positions, triangleMesh.Vertices.Count * 3);
        }

        if (triangleMesh.Normals.Count > 0)
        {
            meshStruct.NumNormals = triangleMesh.Normals.Count * 3;
            meshStruct.Normals = Marshal.AllocHGlobal(sizeof(float) * 3 * triangleMesh.Normals.Count);

            var normalsArray = new float[3 * triangleMesh.Normals.Count];

            for (var i = 0; i < triangleMesh.Normals.Count; i++)
            {
                normalsArray[3 * i] = triangleMesh.Normals[i].X;
                normalsArray[3 * i + 1] = triangleMesh.Normals[i].Y;
                normalsArray[3 * i + 2] = triangleMesh.Normals[i].Z;
            }

            Marshal.Copy(normalsArray, 0, meshStruct.Normals, triangleMesh.Normals.Count * 3);
        }

        if (triangleMesh.Faces.Count > 0)
        {
            // Each face holds three vertex indices, so 2 triangles give NumFaces 6 ints.
            meshStruct.NumFaces = triangleMesh.Faces.Count * 3;
            meshStruct.Faces = Marshal.AllocHGlobal(sizeof(int) * 3 * triangleMesh.Faces.Count);

            var facesArray = new int[3 * triangleMesh.Faces.Count];

            for (var i = 0; i < triangleMesh.Faces.Count; i++)
            {
                facesArray[3 * i] = triangleMesh.Faces[i].X;
                facesArray[3 * i + 1] = triangleMesh.Faces[i].Y;
                facesArray[3 * i + 2] = triangleMesh.Faces[i].Z;
            }

            Marshal.Copy(facesArray, 0, meshStruct.Faces, triangleMesh.Faces.Count * 3);
        }

        if (triangleMesh.UVs.Count > 0)
        {
            // Each UV holds two components, so 4 UVs give NumTexCoords 8.
            meshStruct.NumTexCoords = triangleMesh.UVs.Count * 2;
            meshStruct.TexCoords = Marshal.AllocHGlobal(sizeof(float) * 2 * triangleMesh.UVs.Count);

            var uvsArray = new float[2 * triangleMesh.UVs.Count];

            for (var i = 0; i < triangleMesh.UVs.Count; i++)
            {
                uvsArray[2 * i] = triangleMesh.UVs[i].X;
                uvsArray[2 * i + 1] = triangleMesh.UVs[i].Y;
            }

            Marshal.Copy(uvsArray, 0, meshStruct.TexCoords, triangleMesh.UVs.Count * 2);
        }

        return meshStruct;
    }

    #endregion

    #region Public

    /// <summary>
    /// Replaces the stored mesh and rebuilds every array from meshData before handing them to the
    /// existing handle.
    /// </summary>
    public unsafe void ModifyMesh(TriangleMesh meshData)
    {
        MeshData = meshData;

        // The struct and its buffers are disposed at the end of this method, after
        // Handle.ModifyMesh has returned.
        using var meshStruct = ToStruct(MeshData);

        if (meshStruct.NumTexCoords > 0)
        {
            Handle.ModifyMesh((int*)meshStruct.Faces, meshStruct.NumFaces, (float*)meshStruct.Positions,
                meshStruct.NumPositions, (float*)meshStruct.Normals, meshStruct.NumNormals,
                (float*)meshStruct.TexCoords, meshStruct.NumTexCoords);
        }
        else
        {
            Handle.ModifyMesh((int*)meshStruct.Faces, meshStruct.NumFaces, (float*)meshStruct.Positions,
                meshStruct.NumPositions, (float*)meshStruct.Normals, meshStruct.NumNormals);
        }
    }

    #endregion
}
