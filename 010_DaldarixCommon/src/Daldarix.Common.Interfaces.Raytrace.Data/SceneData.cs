using System.Collections.Generic;
using Daldarix.Common.Base.Collections;
using Daldarix.Common.Base.Types;

namespace Daldarix.Common.Interfaces.Raytrace.Data
{
    /// <summary>
    /// A scene: the camera instance it is seen through, its root group and its options (by name).
    /// </summary>
    public class Scene : AttributeSet
    {
        public string CameraInstance { get; set; }

        public string RootGroup { get; set; }

        public string Options { get; set; }
    }

    /// <summary>
    /// A group of instances (by name).
    /// </summary>
    public class Group : AttributeSet
    {
        public Group()
        {
            Attached = new List<string>();
        }

        public List<string> Attached { get; set; }
    }

    /// <summary>
    /// An instance of a mesh, light, camera or group (by name); its transform is set apart.
    /// </summary>
    public class Instance : AttributeSet
    {
        public string Attached { get; set; }
    }

    /// <summary>
    /// An instance's transform, and for motion blur its samples over the shutter time.
    /// </summary>
    public class InstanceTransform
    {
        public InstanceTransform()
        {
            Transform = Matrix34.Identity;
            MotionTransforms = new List<Matrix34>();
        }

        public Matrix34 Transform { get; set; }

        /// <summary>
        /// The transforms from shutter open to shutter close; empty without motion.
        /// </summary>
        public List<Matrix34> MotionTransforms { get; set; }

        /// <summary>
        /// The number of motion samples.
        /// </summary>
        public int SrtCount
        {
            get { return MotionTransforms?.Count ?? 0; }
        }
    }

    /// <summary>
    /// A rectangle of image pixels, corners inclusive.
    /// </summary>
    public class Tile
    {
        public Int2 BL { get; set; }

        public Int2 TR { get; set; }

        public int Width
        {
            get { return TR.X - BL.X + 1; }
        }

        public int Height
        {
            get { return TR.Y - BL.Y + 1; }
        }
    }

    /// <summary>
    /// A triangle mesh: vertices with normals and UVs, and vertex-index triangles.
    /// </summary>
    public class TriangleMesh : AttributeSet
    {
        public TriangleMesh()
        {
            Vertices = new List<Float3>();
            Normals = new ValueList<Float3>();
            UVs = new List<Float2>();
            Faces = new List<Int3>();
        }

        public List<Float3> Vertices { get; set; }

        /// <summary>
        /// Normals, one per vertex; an element can be changed in place (the ProRender shape normalizes them).
        /// </summary>
        public ValueList<Float3> Normals { get; set; }

        public List<Float2> UVs { get; set; }

        public List<Int3> Faces { get; set; }
    }

    /// <summary>
    /// Pixels for textures, environments and backplates: 8-bit RGBA, RGBE or float RGBA.
    /// </summary>
    public class Image : AttributeSet
    {
        public Int2 Resolution { get; set; }

        public byte[] LDRColorData { get; set; }

        public float[] HDRColorData { get; set; }

        /// <summary>
        /// RGBE-encoded HDR pixels, 4 bytes each.
        /// </summary>
        public byte[] RGBEColorData { get; set; }

        public bool IsHDR
        {
            get { return HDRColorData != null || RGBEColorData != null; }
        }
    }

    /// <summary>
    /// A texture of an image (by name).
    /// </summary>
    public class Texture : AttributeSet
    {
        public string Image { get; set; }
    }

    /// <summary>
    /// A shader function instance (e.g. a texture lookup or a projection), declared by its MDL name.
    /// </summary>
    public class Function : AttributeSet
    {
        public string FunctionDecl { get; set; }
    }

    /// <summary>
    /// A material or light shader graph, declared by its MDL name ("::module::entry") and source file.
    /// </summary>
    public class ShaderGraph : AttributeSet
    {
        public string ShaderGraphDecl { get; set; }

        public string DeclSourceFile { get; set; }

        public Color3F GetAttributeAsColor(string name)
        {
            return GetColor3F(name);
        }
    }

    /// <summary>
    /// A decal projected onto parts: its projector and coordinate functions (by name), its bounds
    /// in projector space, and its priority among overlapping decals.
    /// </summary>
    public class Decal : AttributeSet
    {
        public string ProjectionReference { get; set; }

        public string CoordinateProjectionReference { get; set; }

        public Float3 BoundsMin { get; set; }

        public Float3 BoundsMax { get; set; }

        public int Priority { get; set; }
    }

    /// <summary>
    /// A texture coordinate projection.
    /// </summary>
    public enum ProjectionType
    {
        Undefined,
        Planar,
        Spherical,
        Cylindrical,
        LongLat,
        Cube,
        Ball,
        Tube,
        Disk
    }

    /// <summary>
    /// The value of an MDL enum parameter.
    /// </summary>
    public class MdlEnum
    {
        public int CurVal { get; set; }
    }
}
