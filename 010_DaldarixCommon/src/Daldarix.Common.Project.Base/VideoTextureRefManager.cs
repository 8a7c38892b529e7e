using System.Collections;

namespace Daldarix.Common.Project.Base
{
    /// <summary>
    /// Removes the per-frame textures of video textures from the document again.
    /// </summary>
    public class VideoTextureRefManager
    {
        /// <summary>
        /// Removes the item from the owner's list property of the given name.
        /// </summary>
        public void RemoveReference(object owner, string listPropertyName, object item)
        {
            IList list = (IList)owner.GetType().GetProperty(listPropertyName).GetValue(owner);
            list.Remove(item);
        }
    }
}
