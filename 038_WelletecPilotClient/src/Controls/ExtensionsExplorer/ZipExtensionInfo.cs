/*
 * Holds the size, version and name of a zipped extension, all set once by the constructor because
 * the setters are private.
 */
using System;

namespace Welletec.Pilot.Client.Controls.ExtensionsExplorer
{
    class ZipExtensionInfo
    {
        public ZipExtensionInfo(long size, string version, string name)
        {
            Size = size;
            Version = version;
            Name = name;
        }
        public long Size { get; private set; }
        public string Version { get; private set; }
        public string Name { get; private set; }
    }
}
