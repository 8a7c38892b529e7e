using Daldarix.Common.Base.GeometryMath;
using Daldarix.Common.Base.Types;

namespace Daldarix.Common.Graphics.Geometry
{
    /// <summary>
    /// The description of a generated shape; Transform places it (identity by default).
    /// </summary>
    public abstract class ProceduralMeshData
    {
        public Matrix34 Transform { get; set; } = Matrix34.Identity;
    }

    /// <summary>
    /// A sphere of the given radius around the origin.
    /// </summary>
    public class ProceduralSphereData : ProceduralMeshData
    {
        public ProceduralSphereData(float radius)
        {
            Radius = radius;
        }

        public float Radius { get; }
    }

    /// <summary>
    /// A square piece of a plane: both in-plane coordinates run from Extent.x to Extent.y around
    /// the plane's point nearest the origin, split into Subdivisions by Subdivisions cells.
    /// </summary>
    public class ProceduralPlaneData : ProceduralMeshData
    {
        public ProceduralPlaneData(Plane plane, Float2 extent, int subdivisions)
        {
            Plane = plane;
            Extent = extent;
            Subdivisions = subdivisions;
        }

        public Plane Plane { get; }

        public Float2 Extent { get; }

        public int Subdivisions { get; }
    }

    /// <summary>
    /// A circular arc in the XY plane around the origin, from StartAngle to EndAngle (radians,
    /// counter-clockwise from +X).
    /// </summary>
    public class ProceduralArcData : ProceduralMeshData
    {
        public ProceduralArcData(float radius, float startAngle, float endAngle)
        {
            Radius = radius;
            StartAngle = startAngle;
            EndAngle = endAngle;
        }

        public float Radius { get; }

        public float StartAngle { get; }

        public float EndAngle { get; }
    }

    /// <summary>
    /// A filled circle (disc) in the XY plane around the origin, facing +Z.
    /// </summary>
    public class ProceduralCircleData : ProceduralMeshData
    {
        public ProceduralCircleData(float radius)
        {
            Radius = radius;
        }

        public float Radius { get; }
    }
}
