using System;

namespace Daldarix.ObjectPanarchy.Panarchy.Attributes
{
    /// <summary>
    /// Registers the object of a context property to one more type: asking the context for that
    /// type answers the property's object.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = true)]
    public sealed class ProvidesAttribute : Attribute
    {
        public ProvidesAttribute(Type providedType)
        {
            ProvidedType = providedType;
        }

        /// <summary>
        /// The type the property's object is registered to.
        /// </summary>
        public Type ProvidedType { get; private set; }
    }
}
