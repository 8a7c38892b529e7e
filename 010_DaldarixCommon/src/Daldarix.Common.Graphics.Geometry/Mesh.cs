/*
 * Holds a mesh in plain lists that callers fill directly; the Has flags are read from the list
 * counts each time, so they follow any later edits.
 */
using System.Collections.Generic;
using Daldarix.Common.Base.Collections;
using Daldarix.Common.Base.Types;

namespace Daldarix.Common.Graphics.Geometry
{
    /// <summary>
    /// A mesh held in lists.
    /// </summary>
    public class Mesh : IMesh
    {
        public List<Float3> Vertices { get; } = new List<Float3>();

        public ValueList<Float3> Normals { get; } = new ValueList<Float3>();

        public List<TextureCoordinateChannel> TextureCoordinates { get; } = new List<TextureCoordinateChannel>();

        public List<Int3> Faces { get; } = new List<Int3>();

        public List<int> FacesStrip { get; } = new List<int>();

        public bool HasFaces
        {
            get { return Faces.Count > 0; }
        }

        public bool HasFacesStrip
        {
            // Three indices make the first strip triangle, so with two or fewer the strip draws
            // nothing.
            get { return FacesStrip.Count > 2; }
        }

        public bool HasAnyFaces
        {
            get { return HasFaces || HasFacesStrip; }
        }
    }
}
