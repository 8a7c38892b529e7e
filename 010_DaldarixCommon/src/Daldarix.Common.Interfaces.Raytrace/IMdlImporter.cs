using System;
using System.Collections.Generic;
using Daldarix.Common.Graphics.Material;

namespace Daldarix.Common.Interfaces.Raytrace
{
    /// <summary>
    /// Loads MDL (or AxF) modules into a renderer.
    /// </summary>
    public interface IMdlImporter : IDisposable
    {
        void ImportMdlModule(string moduleName, bool isAxf);

        /// <summary>
        /// Loads the module and describes the materials it defines.
        /// </summary>
        IMdlModuleInfo ImportMdlModuleInfo(string moduleName, bool isAxf);
    }

    /// <summary>
    /// The materials an MDL module defines.
    /// </summary>
    public interface IMdlModuleInfo
    {
        List<MaterialDefinitionInfo> MaterialDefinitionList { get; }
    }

    public class MdlModuleInfo : IMdlModuleInfo
    {
        public MdlModuleInfo()
        {
            MaterialDefinitionList = new List<MaterialDefinitionInfo>();
        }

        public List<MaterialDefinitionInfo> MaterialDefinitionList { get; }
    }
}
