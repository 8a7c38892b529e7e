using Daldarix.Common.Base.Types;

namespace Daldarix.Common.Graphics.Geometry
{
    /// <summary>
    /// Computes texture coordinates from vertex positions.
    /// </summary>
    public abstract class TextureCoordinateMapping
    {
        public abstract Float2 Map(Float3 position);
    }

    /// <summary>
    /// Projects along a transform: the texture coordinate is the x and y of the transformed
    /// position.
    /// </summary>
    public class TextureCoordinateMappingOrtho : TextureCoordinateMapping
    {
        public TextureCoordinateMappingOrtho(Matrix34 transform)
        {
            Transform = transform;
        }

        public Matrix34 Transform { get; }

        public override Float2 Map(Float3 position)
        {
            Float3 mapped = Transform.Transform(position);
            return new Float2(mapped.x, mapped.y);
        }
    }

    /// <summary>
    /// Projects through a view-projection matrix (row vectors): the texture covers the image the
    /// projection sees, (0,0) at its lower left and (1,1) at its upper right.
    /// </summary>
    public class TextureCoordinateMappingPerspective : TextureCoordinateMapping
    {
        public TextureCoordinateMappingPerspective(Matrix44 viewProjection)
        {
            ViewProjection = viewProjection;
        }

        public Matrix44 ViewProjection { get; }

        public override Float2 Map(Float3 position)
        {
            Matrix44 m = ViewProjection;
            float x = position.x * m.a.x + position.y * m.b.x + position.z * m.c.x + m.d.x;
            float y = position.x * m.a.y + position.y * m.b.y + position.z * m.c.y + m.d.y;
            float w = position.x * m.a.w + position.y * m.b.w + position.z * m.c.w + m.d.w;
            return new Float2(x / w * 0.5f + 0.5f, y / w * 0.5f + 0.5f);
        }
    }
}
