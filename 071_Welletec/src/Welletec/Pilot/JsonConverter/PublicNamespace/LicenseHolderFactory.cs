using Licensing;
using Welletec.Pilot.LicenseCoreShared;
using System.Collections.Generic;
using System.IO;

namespace Welletec.Pilot.JsonConverter.PublicNamespace
{
    public static class LicenseHolderFactory
    {
        /// <summary>
        /// Both overloads wrap LicenseHolder in LicenseHolderProxy. Its constructor takes product first
        /// here but last in the stream overload.
        /// </summary>
        public static ILicenseHolder Create(ILicenseStorage licenseStorage = null, string product = "pilot-license") => new Hashing.LicenseHolderProxy(new LicenseHolder(product, licenseStorage));

        public static ILicenseHolder Create(List<(Stream, string)> licenseStreams, IReservedProvider provider, ILicenseStorage licenseStorage = null, string product = "pilot-license") => new Hashing.LicenseHolderProxy(new LicenseHolder(licenseStreams, provider, licenseStorage, product));
    }
}
