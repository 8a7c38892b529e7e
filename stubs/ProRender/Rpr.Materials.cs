// Stand-in for the ProRender native binding: the material system, material nodes and their inputs, and the
// MaterialX loader (documents are parsed as XML; problems go to the loader messages).
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Xml;
using ProRender.StandIn;

namespace FireRender.LANLETRA.RenderEngine.Core
{
    public static partial class Rpr
    {
        public static Status ContextCreateMaterialSystem(IntPtr context, uint flags, out IntPtr materialSystem)
            => Create(context, new MaterialSystemObject(), out materialSystem);

        public static Status MaterialSystemCreateNode(IntPtr materialSystem, MaterialNodeType type, out IntPtr node)
        {
            node = IntPtr.Zero;
            var system = Handles.Get<MaterialSystemObject>(materialSystem);
            if (system == null)
            {
                return Status.ERROR_INVALID_OBJECT;
            }
            node = Handles.Add(new MaterialNodeObject { Type = type, Context = system.Context });
            return Status.SUCCESS;
        }

        public static Status MaterialNodeSetInputFByKey(IntPtr node, MaterialInput input, float x, float y, float z, float w)
            => With<MaterialNodeObject>(node, n => n.Inputs[input] = new NodeInput { Float4 = new[] { x, y, z, w } });

        public static Status MaterialNodeSetInputUByKey(IntPtr node, MaterialInput input, uint value)
            => With<MaterialNodeObject>(node, n => n.Inputs[input] = new NodeInput { UInt = value });

        /// <summary>
        /// Connects another node to the input; a zero node disconnects it.
        /// </summary>
        public static Status MaterialNodeSetInputNByKey(IntPtr node, MaterialInput input, IntPtr inputNode)
            => With<MaterialNodeObject>(node, n =>
            {
                if (inputNode == IntPtr.Zero)
                {
                    n.Inputs.Remove(input);
                }
                else
                {
                    n.Inputs[input] = new NodeInput { Node = inputNode };
                }
            });

        public static Status MaterialNodeSetInputImageDataByKey(IntPtr node, MaterialInput input, IntPtr image)
            => With<MaterialNodeObject>(node, n => n.Inputs[input] = new NodeInput { Image = image });

        public static Status MaterialNodeSetInputBufferDataByKey(IntPtr node, MaterialInput input, IntPtr buffer)
            => With<MaterialNodeObject>(node, n => n.Inputs[input] = new NodeInput { Buffer = buffer });

        #region MaterialX

        public static Status MaterialXSetFile(IntPtr node, string path)
        {
            var n = Handles.Get<MaterialNodeObject>(node);
            if (n == null)
            {
                return Status.ERROR_INVALID_OBJECT;
            }
            if (!File.Exists(path))
            {
                n.Context.MaterialXLoaderMessages = $"File not found: {path}";
                return Status.ERROR_IO_ERROR;
            }
            n.MaterialXFile = path;
            return LoadMaterialX(n, File.ReadAllText(path));
        }

        /// <summary>
        /// Loads a document given as size bytes of UTF-8 text.
        /// </summary>
        public static Status MaterialXSetFileAsBuffer(IntPtr node, IntPtr data, long size)
        {
            var n = Handles.Get<MaterialNodeObject>(node);
            if (n == null)
            {
                return Status.ERROR_INVALID_OBJECT;
            }
            var bytes = new byte[size];
            Marshal.Copy(data, bytes, 0, bytes.Length);
            return LoadMaterialX(n, Encoding.UTF8.GetString(bytes));
        }

        /// <summary>
        /// Only checks that the text is well-formed XML and keeps it on the node, unlike ProRender,
        /// which turns the MaterialX document into the node's material graph; nothing here reads
        /// the document's elements.
        /// </summary>
        private static Status LoadMaterialX(MaterialNodeObject node, string text)
        {
            try
            {
                new XmlDocument().LoadXml(text.TrimStart('\uFEFF'));
            }
            catch (XmlException e)
            {
                node.Context.MaterialXLoaderMessages = e.Message;
                return Status.ERROR_INVALID_PARAMETER;
            }
            node.MaterialXDocument = text;
            node.Context.MaterialXLoaderMessages = string.Empty;
            return Status.SUCCESS;
        }

        public static Status MaterialXAddResourceFolder(IntPtr context, string path) => With<ContextObject>(context, c => c.MaterialXResourceFolders.Add(path));

        public static Status MaterialXCleanResourceFolder(IntPtr context) => With<ContextObject>(context, c => c.MaterialXResourceFolders.Clear());

        public static Status MaterialXAddDependencyMtlx(IntPtr context, string path) => With<ContextObject>(context, c => c.MaterialXDependencies.Add(path));

        public static Status MaterialXCleanDependencyMtlx(IntPtr context) => With<ContextObject>(context, c => c.MaterialXDependencies.Clear());

        public static Status MaterialXAddPreloadedImage(IntPtr context, string path, IntPtr image) => With<ContextObject>(context, c => c.MaterialXPreloadedImages[path] = image);

        public static Status MaterialXCleanPreloadedImages(IntPtr context) => With<ContextObject>(context, c => c.MaterialXPreloadedImages.Clear());

        /// <summary>
        /// The messages of the last MaterialX load, as an ANSI string with its NUL.
        /// </summary>
        public static Status MaterialXGetLoaderMessages(IntPtr context, long size, IntPtr data, out long sizeRet)
        {
            sizeRet = 0;
            var c = Handles.Get<ContextObject>(context);
            return c == null ? Status.ERROR_INVALID_OBJECT : Info.Write(Info.Of(c.MaterialXLoaderMessages), size, data, out sizeRet);
        }

        #endregion
    }
}
