using System.Collections.Generic;
using Daldarix.Common.Base.Collections;
using Daldarix.Common.Base.Types;

namespace Daldarix.Common.Graphics.Geometry
{
    /// <summary>
    /// A triangle mesh: vertices with normals and texture coordinate channels, triangles given as
    /// a list of index triples and/or as one strip of indices.
    /// </summary>
    public interface IMesh
    {
        List<Float3> Vertices { get; }

        ValueList<Float3> Normals { get; }

        List<TextureCoordinateChannel> TextureCoordinates { get; }

        List<Int3> Faces { get; }

        /// <summary>
        /// A triangle strip: each index after the first two makes a triangle with the two before it.
        /// </summary>
        List<int> FacesStrip { get; }

        bool HasFaces { get; }

        bool HasFacesStrip { get; }

        bool HasAnyFaces { get; }
    }
}
