/*
 * Creates one ExtensionHost for each immediate subfolder of an extensions root and merges their
 * results. Resolve concatenates each host's exports in host order, ListExtensions gathers the
 * non-null descriptions, and Dispose disposes every host. All hosts built in one
 * CollectExtensionHosts call share a single exports container.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.ServerExtensions.SDK
{
    public class ExtensionManager : IExtensionManager, IDisposable
    {
        private readonly List<ExtensionHost> _hosts = new List<ExtensionHost>();

        public ExtensionManager()
        {
        }

        /// <summary>
        /// A null or missing root leaves the manager with no hosts, so Resolve and ListExtensions
        /// return empty results instead of throwing.
        /// </summary>
        public ExtensionManager(string rootExtensionsDirectory, string searchPattern)
        {
            if (rootExtensionsDirectory == null)
                return;

            var rootDirectoryInfo = new DirectoryInfo(rootExtensionsDirectory);
            if (!rootDirectoryInfo.Exists)
                return;
            CollectExtensionHosts(Subfolders(rootDirectoryInfo), searchPattern);
        }

        public IEnumerable<T> Resolve<T>()
            where T: class
        {
            var result = new List<T>();
            foreach (var host in _hosts)
            {
                result.AddRange(host.Resolve<T>());
            }
            return result;
        }

        public IEnumerable<ServerExtensionInfo> ListExtensions()
        {
            return _hosts.Select(x => x.GetExtensionInfo()).Where(x => x != null).ToList();
        }

        public void Dispose()
        {
            foreach (var host in _hosts)
            {
                host.Dispose();
            }
        }

        /// <summary>
        /// Each call adds hosts with a fresh exports container. A host whose constructor throws
        /// stops the loop, and the hosts added before it are kept.
        /// </summary>
        public void CollectExtensionHosts(IEnumerable<string> folders, string searchPattern)
        {
            var exportContainer = new ExportsContainer();
            foreach (var folder in folders)
            {
                var host = new ExtensionHost(folder, searchPattern, exportContainer);
                _hosts.Add(host);
            }
        }

        /// <summary>
        /// Only direct children are returned; deeper folders do not become hosts of their own.
        /// </summary>
        private IEnumerable<string> Subfolders(DirectoryInfo root)
        {
            foreach (var folder in root.GetDirectories())
            {
                yield return folder.FullName;
            }
        }
    }
}
