using System.Collections.Generic;
using Daldarix.Common.Base.Types;

namespace Daldarix.Common.Graphics.Geometry
{
    /// <summary>
    /// One set of 2D texture coordinates, one per mesh vertex.
    /// </summary>
    public class TextureCoordinateChannel
    {
        public List<Float2> Tex2 { get; } = new List<Float2>();
    }
}
