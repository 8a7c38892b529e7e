using System.Collections.Generic;

namespace Daldarix.ObjectPanarchy.Panarchy
{
    /// <summary>
    /// A context: a node in a chain of contexts that hands out the objects registered to it, or to
    /// one of its ancestors.
    /// </summary>
    public interface IContext
    {
        /// <summary>
        /// The object registered to T in this context or its nearest ancestor; throws when there is none.
        /// </summary>
        T Get<T>();

        /// <summary>
        /// Like <see cref="Get{T}"/>, but answers null (the default of T) when nothing is registered to T.
        /// </summary>
        T GetService<T>();

        /// <summary>
        /// This context and its ancestors, nearest first, that are a T.
        /// </summary>
        IEnumerable<T> FindAllAncestorsInclusive<T>();
    }
}
