/*
 * Chooses a file-system provider for the host OS. Both providers are created once in the
 * constructor and reused.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Welletec.Pilot.Server.FileProvider
{
    internal class FileSystemProviderFactory : IFileSystemProviderFactory
    {
        private readonly Dictionary<OSPlatform, IFileSystemProvider> _providers = new Dictionary<OSPlatform, IFileSystemProvider>();

        public FileSystemProviderFactory()
        {
            _providers.Add(OSPlatform.Windows, new WindowsFileSystemProvider());
            _providers.Add(OSPlatform.Linux, new LinuxFileSystemProvider());

        }
        public IFileSystemProvider GetFileSystemProvider()
        {
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                return _providers[OSPlatform.Windows];
            }
            // Any platform other than Windows, macOS included, gets the Linux provider.
            return _providers[OSPlatform.Linux];
        }
    }
}
