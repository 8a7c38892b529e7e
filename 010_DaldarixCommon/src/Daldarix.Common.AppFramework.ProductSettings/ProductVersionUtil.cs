using System.Reflection;

namespace Daldarix.Common.AppFramework.ProductSettings
{
    /// <summary>
    /// The names that identify the running product.
    /// </summary>
    public static class ProductVersionUtil
    {
        public const string PublisherName = "Daldarix";
        public const string ProductFlavorPro = "Professional";
        public const string ProductFlavorStd = "Standard";

        /// <summary>
        /// The product of the program that runs: its AssemblyProduct, else its assembly name.
        /// </summary>
        public static string ProductName
        {
            get
            {
                var entry = Assembly.GetEntryAssembly();
                if (entry == null)
                    return null;
                var product = (AssemblyProductAttribute)entry.GetCustomAttribute(typeof(AssemblyProductAttribute));
                return product != null && !string.IsNullOrEmpty(product.Product) ? product.Product : entry.GetName().Name;
            }
        }
    }
}
