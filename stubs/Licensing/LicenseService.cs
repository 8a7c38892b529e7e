// Stand-in for the licence service client (the licence server cannot be had here): it refuses every
// request, whatever the application, key, setting or date.
using System;
using Daldarix.Common.Interfaces.Licensing;

namespace Daldarix.Licensing
{
    /// <summary>
    /// The licence service. There is no licence server to grant a licence, so every request is refused.
    /// </summary>
    public class LicenseService
    {
        public ILicense RequestLicense(Guid applicationGuid)
        {
            return null;
        }
    }
}
