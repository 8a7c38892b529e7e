namespace Daldarix.Common.Graphics.Geometry
{
    /// <summary>
    /// The shapes <see cref="ProceduralMeshCreator"/> generates.
    /// </summary>
    public enum ProceduralMeshType
    {
        Sphere,
        Plane,
        Arc,
        Circle
    }
}
