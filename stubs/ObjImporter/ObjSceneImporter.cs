// Stand-in for the importer plug-ins that the plug-in host (008) loads (the real ones read CAD formats):
// an ISceneImporter that reads Wavefront OBJ files.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Daldarix.Exchange.Common.Types;
using Daldarix.Exchange.Exceptions;
using Daldarix.Exchange.Scene;
using Daldarix.Exchange.Scene.Interfaces;
using Daldarix.Exchange.Tessellation.Types;

namespace Daldarix.Exchange.ObjImporter
{
    /// <summary>
    /// Reads a Wavefront OBJ file: the file is the root node, each object (<c>o</c>) or group (<c>g</c>) with
    /// faces a child node, whose data are its faces as triangles. <c>mtllib</c> files are the sub-files.
    /// </summary>
    public class ObjSceneImporter : ISceneImporter
    {
        private readonly List<ImportWarning> _warnings = new List<ImportWarning>();
        private SceneNode _root;

        public ObjSceneImporter()
        {
            AssemblySubfiles = new List<string>();
        }

        public List<string> AssemblySubfiles { get; private set; }

        public SceneImporterInfo SceneImporterInfo
        {
            get { return new SceneImporterInfo { Name = "Wavefront OBJ", FileExtensions = new List<string> { ".obj" } }; }
        }

        /// <summary>
        /// OBJ coordinates are taken as they are.
        /// </summary>
        public Matrix34 CoordinateSystemMatrix
        {
            get { return Matrix34.Identity; }
        }

        public List<ImportWarning> GetWarningMessages()
        {
            return _warnings.ToList();
        }

        public bool preLoad(string filename)
        {
            AssemblySubfiles = ReadLines(filename)
                .Where(l => l.Keyword == "mtllib")
                .SelectMany(l => l.Arguments.Select(a => Path.Combine(Path.GetDirectoryName(Path.GetFullPath(filename)), a)))
                .ToList();
            return true;
        }

        public bool Load(string filename, MeshRefinementData meshRefinementData, Action<float, string> progress)
        {
            Unload();
            var lines = ReadLines(filename);
            var positions = new List<float[]>();
            var uvs = new List<float[]>();
            var normals = new List<float[]>();
            var groups = new List<ObjGroup>();
            var subfiles = new List<string>();
            var skipped = new Dictionary<string, List<int>>();
            ObjGroup current = null;

            for (int i = 0; i < lines.Count; i++)
            {
                var line = lines[i];
                switch (line.Keyword)
                {
                    case "v":
                        positions.Add(ParseFloats(line, 3, 3));
                        break;
                    case "vt":
                        uvs.Add(ParseFloats(line, 1, 2));
                        break;
                    case "vn":
                        normals.Add(ParseFloats(line, 3, 3));
                        break;
                    case "o":
                    case "g":
                        current = new ObjGroup(line.Arguments.Length > 0 ? string.Join(" ", line.Arguments) : "default");
                        groups.Add(current);
                        break;
                    case "f":
                        if (current == null)
                        {
                            current = new ObjGroup("default");
                            groups.Add(current);
                        }
                        current.Faces.Add(ParseFace(line, positions, uvs, normals));
                        break;
                    case "mtllib":
                        subfiles.AddRange(line.Arguments.Select(a => Path.Combine(Path.GetDirectoryName(Path.GetFullPath(filename)), a)));
                        break;
                    default:
                        if (!skipped.ContainsKey(line.Keyword))
                            skipped[line.Keyword] = new List<int>();
                        skipped[line.Keyword].Add(line.Number);
                        break;
                }
                if (progress != null && i % 10000 == 0)
                    progress((float)i / lines.Count, "Reading " + Path.GetFileName(filename));
            }

            var root = new SceneNode(new SceneNodeId("0"), Path.GetFileName(filename));
            foreach (var group in groups.Where(g => g.Faces.Count > 0))
            {
                root.AddChild(new SceneNode(new SceneNodeId(root.Children.Count() + 1 + ""), group.Name) { InternalData = group });
            }
            foreach (var entry in skipped)
            {
                _warnings.Add(new ImportWarning(string.Format(CultureInfo.InvariantCulture,
                    "'{0}' statements are not read ({1} skipped, first on line {2}).", entry.Key, entry.Value.Count, entry.Value[0])));
            }
            AssemblySubfiles = subfiles;
            _root = root;
            if (progress != null)
                progress(1f, "Read " + Path.GetFileName(filename));
            return true;
        }

        public void Unload()
        {
            _root = null;
            _warnings.Clear();
            AssemblySubfiles = new List<string>();
        }

        public SceneNode FetchTree()
        {
            return _root;
        }

        /// <summary>
        /// An OBJ file has no configurations: every configuration is the whole file.
        /// </summary>
        public SceneNode FetchTree(string configName)
        {
            return _root;
        }

        public IDictionary<string, SceneNode> FetchRootNodeList()
        {
            var list = new Dictionary<string, SceneNode>();
            if (_root == null)
                return list;
            foreach (var node in _root.Children)
            {
                list[list.ContainsKey(node.Name) ? node.Name + " #" + node.Id : node.Name] = node;
            }
            return list;
        }

        /// <summary>
        /// The node's faces as an indexed triangle mesh; null for a node without faces (the file's root).
        /// </summary>
        public SceneNodeData FetchData(SceneNode node)
        {
            var group = node.InternalData as ObjGroup;
            return group != null ? group.ToMesh() : null;
        }

        public IDictionary<SceneNodeId, SceneNodeData> FetchData(IList<SceneNode> nodes)
        {
            var data = new Dictionary<SceneNodeId, SceneNodeData>();
            foreach (var node in nodes)
            {
                data[node.Id] = FetchData(node);
            }
            return data;
        }

        public void Shutdown()
        {
            Unload();
        }

        private static List<ObjLine> ReadLines(string filename)
        {
            string[] text;
            try
            {
                text = File.ReadAllLines(filename);
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is ArgumentException || ex is NotSupportedException)
            {
                throw new LocalizedImportException("The file \"" + filename + "\" cannot be read: " + ex.Message);
            }

            var lines = new List<ObjLine>();
            for (int i = 0; i < text.Length; i++)
            {
                var content = text[i];
                var comment = content.IndexOf('#');
                if (comment >= 0)
                    content = content.Substring(0, comment);
                var parts = content.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length > 0)
                    lines.Add(new ObjLine(i + 1, parts[0], parts.Skip(1).ToArray()));
            }
            return lines;
        }

        private static float[] ParseFloats(ObjLine line, int min, int count)
        {
            if (line.Arguments.Length < min)
                throw Broken(line, "'" + line.Keyword + "' needs at least " + min + " values");
            var values = new float[count];
            for (int i = 0; i < count && i < line.Arguments.Length; i++)
            {
                if (!float.TryParse(line.Arguments[i], NumberStyles.Float, CultureInfo.InvariantCulture, out values[i]))
                    throw Broken(line, "\"" + line.Arguments[i] + "\" is not a number");
            }
            return values;
        }

        private static ObjCorner[] ParseFace(ObjLine line, List<float[]> positions, List<float[]> uvs, List<float[]> normals)
        {
            if (line.Arguments.Length < 3)
                throw Broken(line, "a face needs at least 3 corners");
            return line.Arguments.Select(a =>
            {
                var refs = a.Split('/');
                return new ObjCorner(
                    Lookup(line, refs[0], positions, "vertex"),
                    refs.Length > 1 && refs[1].Length > 0 ? Lookup(line, refs[1], uvs, "texture coordinate") : null,
                    refs.Length > 2 && refs[2].Length > 0 ? Lookup(line, refs[2], normals, "normal") : null);
            }).ToArray();
        }

        // OBJ indices count from 1; negative ones count back from the last element read so far.
        private static float[] Lookup(ObjLine line, string reference, List<float[]> list, string what)
        {
            int index;
            if (!int.TryParse(reference, NumberStyles.Integer, CultureInfo.InvariantCulture, out index))
                throw Broken(line, "\"" + reference + "\" is not a " + what + " index");
            var position = index < 0 ? list.Count + index : index - 1;
            if (index == 0 || position < 0 || position >= list.Count)
                throw Broken(line, "the face refers to " + what + " " + index + ", which is not defined");
            return list[position];
        }

        private static LocalizedImportException Broken(ObjLine line, string message)
        {
            return new LocalizedImportException("Line " + line.Number + ": " + message + ".");
        }

        private sealed class ObjLine
        {
            public ObjLine(int number, string keyword, string[] arguments)
            {
                Number = number;
                Keyword = keyword;
                Arguments = arguments;
            }

            public int Number { get; private set; }
            public string Keyword { get; private set; }
            public string[] Arguments { get; private set; }
        }

        private sealed class ObjCorner
        {
            public ObjCorner(float[] position, float[] uv, float[] normal)
            {
                Position = position;
                Uv = uv;
                Normal = normal;
            }

            public float[] Position { get; private set; }
            public float[] Uv { get; private set; }
            public float[] Normal { get; private set; }
        }

        // The importer's private node data: the faces of one object or group.
        private sealed class ObjGroup
        {
            public ObjGroup(string name)
            {
                Name = name;
                Faces = new List<ObjCorner[]>();
            }

            public string Name { get; private set; }
            public List<ObjCorner[]> Faces { get; private set; }

            // One vertex per distinct corner; polygons split into fans of triangles. Normals and texture
            // coordinates are kept only when every corner has them.
            public SceneNodeData ToMesh()
            {
                var corners = Faces.SelectMany(f => f).ToList();
                var withUvs = corners.All(c => c.Uv != null);
                var withNormals = corners.All(c => c.Normal != null);
                var vertexOf = new Dictionary<Tuple<float[], float[], float[]>, int>();
                var positions = new List<float>();
                var uvs = new List<float>();
                var normals = new List<float>();
                var indices = new List<int>();

                Func<ObjCorner, int> vertex = c =>
                {
                    var key = Tuple.Create(c.Position, withUvs ? c.Uv : null, withNormals ? c.Normal : null);
                    int index;
                    if (!vertexOf.TryGetValue(key, out index))
                    {
                        index = vertexOf.Count;
                        vertexOf[key] = index;
                        positions.AddRange(c.Position);
                        if (withUvs)
                            uvs.AddRange(c.Uv);
                        if (withNormals)
                            normals.AddRange(c.Normal);
                    }
                    return index;
                };

                foreach (var face in Faces)
                {
                    for (int i = 1; i + 1 < face.Length; i++)
                    {
                        indices.Add(vertex(face[0]));
                        indices.Add(vertex(face[i]));
                        indices.Add(vertex(face[i + 1]));
                    }
                }

                return new SceneNodeData
                {
                    Positions = positions.ToArray(),
                    TextureCoordinates = uvs.ToArray(),
                    Normals = normals.ToArray(),
                    TriangleIndices = indices.ToArray()
                };
            }
        }
    }
}
