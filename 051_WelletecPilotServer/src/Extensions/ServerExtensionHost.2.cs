/*
 * Loads server extension parts from the assemblies in one directory that match a search pattern,
 * using a MEF DirectoryCatalog inside an AggregateCatalog. It also hooks assembly resolution so
 * the extensions' dependencies are looked up in that same directory. GetExtensionInfo matches the
 * first file on disk by name against the assemblies already loaded. When one matches, it reports
 * the product name and file version from that assembly's file, along with the timestamp given to
 * the constructor.
 */
using log4net;
using Welletec.Pilot.Common;
using Welletec.Pilot.Common.Extensions;
using Welletec.Pilot.DataClasses;
using System;
using System.ComponentModel.Composition.Hosting;
using System.ComponentModel.Composition.Primitives;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Welletec.Pilot.Server.Extensions
{
    public class ServerExtensionHost : ServerExtensionHostBase
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(ServerExtensionHost));

        private readonly string _directory;
        private readonly string _searchPattern;
        private readonly DateTime _timestamp;

        public ServerExtensionHost(string directory, string searchPattern, DateTime timestamp)
            : base(CreateCatalog(directory, searchPattern))
        {
            _directory = directory;
            _searchPattern = searchPattern;
            _timestamp = timestamp;
            // Any assembly that fails to load in this AppDomain is passed to
            // ExtensionAssemblyResolver together with the extension directory.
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
            // Only the first file matching the pattern counts; with no match the host reports no
            // extension info.
            var libraryFile = Directory.GetFiles(_directory, _searchPattern).FirstOrDefault();
            if (string.IsNullOrEmpty(libraryFile))
                return null;

            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                // Dynamic assemblies have no file on disk, and reading their Location throws, so
                // they are skipped.
                if (assembly.IsDynamic)
                    continue;

                try
                {
                    var location = assembly.Location;
                    if (string.IsNullOrEmpty(location))
                        continue;

                    // Going through Uri yields a local file-system path from Location.
                    var assemblyPath = new Uri(location).LocalPath;
                    var currentFileName = Path.GetFileName(assemblyPath);
                    var libraryFileName = Path.GetFileName(libraryFile);
                    // Only file names are compared, ignoring case. An assembly with the same file
                    // name loaded from a different folder also matches.
                    if (string.Equals(currentFileName, libraryFileName, StringComparison.InvariantCultureIgnoreCase))
                    {
                        var version = FileVersionInfo.GetVersionInfo(assemblyPath);
                        // The version data is read from the loaded assembly's file, not from the
                        // directory entry.
                        return new ServerExtensionInfo(version.ProductName, version.FileVersion, _timestamp, assemblyPath);
                    }
                }
                catch
                {
                    // A failure for one assembly is logged, and the search carries on with the
                    // next one.
                    Logger.Info("Unable to retrieve location for assembly " + assembly.FullName);
                }
            }

            return null;
        }

        private static void OnCatalogChanging(object sender, ComposablePartCatalogChangeEventArgs e)
        {
        }

        private Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
        {
            return ExtensionAssemblyResolver.Resolve(_directory, args);
        }
    }
}
