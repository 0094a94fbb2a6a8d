/*
 * Manages a set of extension hosts, one per extension folder, and fans calls out across them.
 * Hosts are added by CollectExtensionHosts, either directly or from the constructor for each
 * immediate subfolder of a root directory. Resolve joins every host's results in host order,
 * ListExtensions gathers their descriptions, and the Dispose overloads release all or selected
 * hosts.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Common.Extensions
{
    public class ExtensionManager : IExtensionManager, IDisposable
    {
        private List<ExtensionHost> _hosts = new List<ExtensionHost>();

        public ExtensionManager()
        {
        }

        /// <summary>
        /// Конструктор, позволяющий создать сразу все необходимые хосты для всех папок внутри указанной папки
        /// </summary>
        /// <param name="rootExtensionsDirectory">Папка, которая содержит в себе другие папки с расширениями</param>
        /// <param name="searchPattern">Шаблон, по которому следует искать имя файла расширения</param>
        /// <param name="importersSource">Источник для загрузки ипортеров расширений из этой сборки</param>
        public ExtensionManager(string rootExtensionsDirectory, string searchPattern, Assembly importersSource = null)
        {
            // A null or missing root directory leaves the manager with no hosts instead of
            // throwing.
            if (rootExtensionsDirectory == null)
                return;

            var rootExtensionsDirInfo = new DirectoryInfo(rootExtensionsDirectory);
            if (!rootExtensionsDirInfo.Exists)
                return;

            var importersAssembly = importersSource ?? typeof(ExtensionHost).Assembly;
            CollectExtensionHosts(Subfolders(rootExtensionsDirInfo), searchPattern, importersAssembly);
        }

        public IEnumerable<T> Resolve<T>() where T : class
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
            if (_hosts.Count <= 0)
                return Enumerable.Empty<ServerExtensionInfo>();

            // Hosts whose extension file has no matching loaded assembly give null and are
            // dropped.
            var infos = _hosts
                .Select(x => x.GetExtensionInfo())
                .Where(x => x != null)
                .ToList();
            return infos;
        }

        /// <inheritdoc />
        public void CollectExtensionHosts(IEnumerable<string> folders, string searchPattern, Assembly importersSource = null)
        {
            // One exports container is shared by every host made in this call, and each call
            // creates a new one.
            var container = new ExportsContainer();
            var importersAssembly = importersSource ?? typeof(ExtensionHost).Assembly;
            foreach (var path in folders)
            {
                var host = new ExtensionHost(path, searchPattern, container, importersAssembly);
                _hosts.Add(host);
            }
        }

        public void Dispose()
        {
            foreach (var host in _hosts)
                host.Dispose();
        }

        public void Dispose(Predicate<ServerExtensionInfo> shouldDispose)
        {
            // The predicate gets null for a host with no extension info. Matching hosts are taken
            // out of the list before disposal, so later Resolve and ListExtensions calls skip
            // them.
            var toDispose = _hosts.Where(host => shouldDispose(host.GetExtensionInfo())).ToList();
            _hosts = _hosts.Except(toDispose).ToList();
            foreach (var host in toDispose)
                host.Dispose();
            toDispose.Clear();
        }

        private IEnumerable<string> Subfolders(DirectoryInfo root)
        {
            // Only immediate subfolders are returned, and deeper folders are not searched.
            foreach (var subfolder in root.GetDirectories())
                yield return subfolder.FullName;
        }
    }
}
