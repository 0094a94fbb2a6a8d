/*
 * Hosts server extension assemblies found in one directory by a file pattern, composing them
 * through a MEF directory catalog that is passed to the base host. It answers AppDomain assembly
 * resolution requests from that directory. For the first matching file whose assembly is already
 * loaded, it reports the product name, the file version, the supplied timestamp and the path.
 */
using System;
using System.ComponentModel.Composition.Hosting;
using System.ComponentModel.Composition.Primitives;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Welletec.Pilot.Common.Extensions;
using Welletec.Pilot.DataClasses;
using log4net;

namespace Welletec.Pilot.Server.Extensions
{
    public class ServerExtensionHost : ServerExtensionHostBase
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(ServerExtensionHost));
        private readonly string _directory;
        private readonly string _searchPattern;
        private readonly DateTime _timestamp;

        public ServerExtensionHost(string directory, string searchPattern, DateTime timestamp) : base(CreateCatalog(directory, searchPattern))
        {
            _directory = directory;
            _searchPattern = searchPattern;
            _timestamp = timestamp;
            // AssemblyResolve fires when the runtime cannot locate an assembly, which lets
            // dependencies of extension assemblies be loaded from _directory.
            AppDomain.CurrentDomain.AssemblyResolve += CurrentDomain_AssemblyResolve;
        }

        private static ComposablePartCatalog CreateCatalog(string directory, string searchPattern)
        {
            var aggregateCatalog = new AggregateCatalog();
            aggregateCatalog.Changing += OnCatalogChanging;
            aggregateCatalog.Catalogs.Add(new DirectoryCatalog(directory, searchPattern));
            return aggregateCatalog;
        }

        public override ServerExtensionInfo GetExtensionInfo()
        {
            // Only the first file matching the pattern is considered, and with no match no info is
            // returned.
            var file = Directory.GetFiles(_directory, _searchPattern).FirstOrDefault();
            if (String.IsNullOrEmpty(file))
                return null;
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                // Dynamic assemblies have no file on disk, so they are skipped before Location is
                // read.
                if (assembly.IsDynamic)
                {
                    continue;
                }

                try
                {
                    var location = assembly.Location;

                    if (string.IsNullOrEmpty(location))
                    {
                        continue;
                    }

                    // Location is converted through Uri and matched by file name alone, ignoring
                    // case. For example, C:\Ext\MyExt.dll matches a pattern hit named myext.dll.
                    var path = new Uri(location).LocalPath;
                    if (string.Equals(Path.GetFileName(path), Path.GetFileName(file), StringComparison.InvariantCultureIgnoreCase))
                    {
                        var versionInfo = FileVersionInfo.GetVersionInfo(path);
                        return new ServerExtensionInfo(versionInfo.ProductName, versionInfo.FileVersion, _timestamp, path);
                    }
                }
                catch
                {
                    // An assembly whose location cannot be read is logged and skipped, and the
                    // search continues with the next loaded assembly.
                    Logger.Info("Unable to retrieve location for assembly " + assembly.FullName);
                }

            }
            return null;
        }

        private static void OnCatalogChanging(object sender, ComposablePartCatalogChangeEventArgs e)
        {
        }

        private System.Reflection.Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
        {
            return ExtensionAssemblyResolver.Resolve(_directory, args);
        }
    }
}
