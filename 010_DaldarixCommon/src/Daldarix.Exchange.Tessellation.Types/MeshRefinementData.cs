using System.Runtime.Serialization;

namespace Daldarix.Exchange.Tessellation.Types
{
    /// <summary>
    /// The tessellation settings that a client hands to an importer with <c>Load</c>. Importers of
    /// already tessellated formats ignore them.
    /// </summary>
    [DataContract]
    public class MeshRefinementData
    {
    }
}
