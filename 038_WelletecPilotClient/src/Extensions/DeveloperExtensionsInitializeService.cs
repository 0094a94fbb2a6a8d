/*
 * Tracks developer extensions placed in the Preload subfolder of the local development directory
 * and tells the listener when all of them have loaded. FindPreloadExtensions scans that folder and
 * queues every subfolder that holds exactly one extension DLL. OnLoaded removes each folder as its
 * extension reports in. NotifyInitialized fires the listener at most once, and only when no
 * folders remain queued, so an empty or missing Preload folder reports at once.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Welletec.Pilot.Common;

namespace Welletec.Pilot.Client.Extensions
{
    class DeveloperExtensionsInitializeService
    {
        private readonly IExtensionInitListener _listener;
        private bool _notified;
        /// <summary>
        /// Folders still awaiting OnLoaded. List.Remove compares exact strings, so the path given
        /// to OnLoaded must match the scanned path character for character.
        /// </summary>
        private readonly List<string> _pathsToWait = new List<string>();
        private readonly string _localCachePath;

        public DeveloperExtensionsInitializeService(string localCachePath, IExtensionInitListener listener)
        {
            _localCachePath = localCachePath;
            _listener = listener;
        }

        public bool FindPreloadExtensions()
        {
            try
            {
                var preloadPath = GetPreloadFolder();
                if (Directory.Exists(preloadPath))
                {
                    var anyInPreload = Directory.GetFileSystemEntries(preloadPath).Any();
                    if (!anyInPreload)
                    {
                        NotifyInitialized();
                        return false;
                    }
                    TraverseChildren(preloadPath);
                    NotifyInitialized();
                    // True tells the caller there are folders to load; the listener then fires
                    // only once OnLoaded has drained the list.
                    return _pathsToWait.Any();
                }

                NotifyInitialized();
                return false;
            }
            catch (Exception)
            {
                // A file system error is treated as nothing to preload. If traversal had already
                // queued folders, the listener still waits for them.
                NotifyInitialized();
                return false;
            }
        }

        public void OnLoaded(string installFolder)
        {
            _pathsToWait.Remove(installFolder);
            NotifyInitialized();
        }

        public bool IsDevelopExtensionPath(string installFolder)
        {
            var developmentFolder = SpecialDirectoryProvider.GetLocalDevelopmentDirectory(_localCachePath);
            // A plain substring test, so any path containing the development directory counts as a
            // developer extension.
            return installFolder.Contains(developmentFolder);
        }

        public string GetPreloadFolder()
        {
            return Path.Combine(SpecialDirectoryProvider.GetLocalDevelopmentDirectory(_localCachePath), "Preload");
        }

        private void TraverseChildren(string folder)
        {
            var stack = new Stack<string>();
            stack.Push(folder);
            while (stack.Any())
            {
                var path = stack.Pop();
                foreach (var dir in Directory.GetDirectories(path))
                {
                    stack.Push(dir);
                }

                // Each popped folder counts only if it holds exactly one file ending in .ext2.dll
                // or .ext.dll. A folder with two such files, for example two versions, is not
                // waited for, but its subfolders are still scanned.
                if (Directory.GetFiles(path).Where(f => f.EndsWith(".ext2.dll") || f.EndsWith(".ext.dll")).ToList().Count == 1) // folder shouldn't contain all versions
                {
                    _pathsToWait.Add(path);
                }
            }
        }

        private void NotifyInitialized()
        {
            // Once set, later OnLoaded calls, even for folders that were never queued, do not
            // notify again.
            if (_notified) return;
            if (_pathsToWait.Count != 0) return;
            _listener.OnInitialized();
            _notified = true;
        }
    }
}
