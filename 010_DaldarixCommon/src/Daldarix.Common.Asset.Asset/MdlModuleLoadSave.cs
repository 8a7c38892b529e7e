using System.Collections.Generic;

namespace Daldarix.Common.Asset.Asset
{
    /// <summary>
    /// Loading and saving of MDL modules: the shader root folders that module names are relative to.
    /// </summary>
    public static class MdlModuleLoadSave
    {
        /// <summary>
        /// The registered shader root folders, first match first.
        /// </summary>
        public static List<string> ShaderPathList { get; } = new List<string>();
    }
}
