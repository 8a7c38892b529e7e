using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Daldarix.Exchange.Scene.Interfaces
{
    /// <summary>
    /// What an importer reads: its name and the file extensions it takes.
    /// </summary>
    [DataContract]
    public class SceneImporterInfo
    {
        [DataMember]
        public string Name { get; set; }

        /// <summary>
        /// The extensions with leading dot, e.g. ".obj".
        /// </summary>
        [DataMember]
        public List<string> FileExtensions { get; set; }
    }
}
