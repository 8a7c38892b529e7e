using System;
using System.Collections.Generic;
using System.IO;
using Daldarix.Common.Interfaces.Licensing;
using Daldarix.Common.Interfaces.System;

namespace Daldarix.Common.AppFramework.ProductSettings
{
    /// <summary>
    /// Finds the products that work with the running one. A product counts as installed when its
    /// program lies in the running program's folder.
    /// </summary>
    public static class RelatedProductsHelper
    {
        public const string QueueServiceExeName = "Daldarix.Applications.QueueService";
        public const string QueueClientExeName = "Daldarix.Applications.Queue";

        /// <summary>
        /// Adds the render queue service to the list when it is installed.
        /// </summary>
        /// <returns>True when it was added.</returns>
        public static bool CheckAndAddQueueService(List<IProductSettings> relatedProducts)
        {
            return CheckAndAdd(relatedProducts, "Render Queue Service", QueueServiceExeName);
        }

        /// <summary>
        /// Adds the render queue client to the list when it is installed.
        /// </summary>
        /// <returns>True when it was added.</returns>
        public static bool CheckAndAddQueueClient(List<IProductSettings> relatedProducts)
        {
            return CheckAndAdd(relatedProducts, "Render Queue", QueueClientExeName);
        }

        private static bool CheckAndAdd(List<IProductSettings> relatedProducts, string productName, string exeName)
        {
            if (!File.Exists(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, exeName + ".exe")))
                return false;
            relatedProducts.Add(new RelatedProductSettings(productName, exeName));
            return true;
        }

        /// <summary>
        /// The settings of a related product: its names; it has no licence of its own here.
        /// </summary>
        private sealed class RelatedProductSettings : IProductSettings
        {
            public RelatedProductSettings(string productName, string exeName)
            {
                ProductName = productName;
                ExeName = exeName;
                RelatedProducts = new List<IProductSettings>();
            }

            public string PublisherName { get { return ProductVersionUtil.PublisherName; } }
            public string ProductName { get; private set; }
            public string ProductFlavour { get { return null; } }
            public ILicense License { get; private set; }
            public List<IProductSettings> RelatedProducts { get; private set; }
            public bool InTrialMode { get { return License != null && License.IsTrialLicense; } }
            public string ExeName { get; private set; }
            public IRenderingSettings RenderingSettings { get { return null; } }
            public string DefaultContentFolderName { get { return null; } }

            public void SetAcquiredLicense(ILicense acquiredLicenses)
            {
                License = acquiredLicenses;
            }
        }
    }
}
