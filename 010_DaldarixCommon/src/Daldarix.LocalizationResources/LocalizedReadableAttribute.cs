using System;

namespace Daldarix.LocalizationResources
{
    /// <summary>
    /// Names the resource string that shows a value (for example an enum member) to the user.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.Class)]
    public class LocalizedReadableAttribute : Attribute
    {
        public LocalizedReadableAttribute(string resourceKey, Type resourceType)
        {
            ResourceKey = resourceKey;
            ResourceType = resourceType;
        }

        public string ResourceKey { get; }

        /// <summary>
        /// The resource class with a static string property named by the key.
        /// </summary>
        public Type ResourceType { get; }
    }
}
