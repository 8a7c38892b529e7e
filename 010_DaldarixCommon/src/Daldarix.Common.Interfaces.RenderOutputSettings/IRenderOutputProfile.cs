using System.Runtime.Serialization;
using Daldarix.Common.Base.General;

namespace Daldarix.Common.Interfaces.RenderOutputSettings
{
    /// <summary>
    /// A named, lockable set of render output settings with a fixed, ordered id.
    /// </summary>
    public interface IRenderOutputProfile : ISerializable, IHookableObject
    {
        IRenderOutputSettings Settings { get; set; }
        string Name { get; set; }
        bool Locked { get; set; }
        string UniqueAndOrderedId { get; }

        /// <summary>
        /// A deep copy; with replaceGuid it gets a new id, otherwise it keeps this one.
        /// </summary>
        object Clone(bool replaceGuid);

        /// <summary>
        /// True when the settings compare equal and the names match.
        /// </summary>
        bool Compare(IRenderOutputProfile other);
    }
}
