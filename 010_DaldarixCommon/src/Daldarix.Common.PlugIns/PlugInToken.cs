using System;

namespace Daldarix.Common.PlugIns
{
    /// <summary>
    /// A plug-in class registered in the <see cref="PlugInStore"/>.
    /// </summary>
    public class PlugInToken
    {
        internal PlugInToken(Type type, string friendlyName)
        {
            Type = type;
            FriendlyName = friendlyName;
        }

        /// <summary>
        /// The concrete plug-in class.
        /// </summary>
        public Type Type { get; private set; }

        /// <summary>
        /// The name shown for the plug-in: the descriptor's name, else the class name.
        /// </summary>
        public string FriendlyName { get; private set; }

        /// <summary>
        /// Creates a new instance of the plug-in class through its parameterless constructor.
        /// </summary>
        public T CreateInstance<T>()
        {
            return (T)Activator.CreateInstance(Type);
        }
    }
}
