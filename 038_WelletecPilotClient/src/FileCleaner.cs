/*
 * Deletes files that have not been accessed for longer than LivingTime. It first gathers every
 * file path under a root directory, walking subdirectories depth-first, then checks each file's
 * last access time through IFileCleanerProvider. DirectoryProvider turns any listing error into an
 * empty result, so an unreadable directory is skipped instead of ending the walk.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Welletec.Pilot.Client
{
    internal interface IDirectoryProvider
    {
        IEnumerable<string> GetDirectories(string path);
        IEnumerable<string> GetFiles(string path);
    }

    internal class DirectoryProvider : IDirectoryProvider
    {
        public IEnumerable<string> GetDirectories(string path)
        {
            try
            {
                return Directory.GetDirectories(path);
            }
            catch (Exception)
            {
                return new List<string>();
            }
        }

        public IEnumerable<string> GetFiles(string path)
        {
            try {
                return Directory.GetFiles(path);
            }
            catch (Exception) {
                return new List<string>();
            }
        }

    }

    internal class FileCleaner
    {
        /// <summary>
        /// Static and writable, so a change applies to every FileCleaner in the process.
        /// </summary>
        public static TimeSpan LivingTime = TimeSpan.FromDays(7);

        private readonly IDirectoryProvider _directory;
        private readonly IFileCleanerProvider _fileProvider;

        public FileCleaner(IDirectoryProvider directory, IFileCleanerProvider fileProvider)
        {
            _directory = directory;
            _fileProvider = fileProvider;
        }
        
        public void Clean(string path)
        {
            var files = GetAllPaths(path);
            Clean(files);
        }

        private List<string> GetAllPaths(string dir)
        {
            var result = new List<string>();
            // A null or empty root yields no paths, so nothing is deleted.
            if(String.IsNullOrEmpty(dir))
            {
                return result;
            }
            return GetAllPathsRecursivly(dir, result);
        }

        private List<string> GetAllPathsRecursivly(string dir, List<string> paths)
        { 
            // The current directory's files are added before its subdirectories are visited, and
            // the same list is passed through every recursive call.
            paths = AddAllPathsFromRoot(dir, paths);
            foreach(var child in _directory.GetDirectories(dir))
            {
                paths = GetAllPathsRecursivly(child, paths);
            }
            return paths;
        }

        private void Clean(List<string> files)
        {
            if(files == null)
                return;
            
            foreach (var file in files)
            {
                // The comparison is strict: with the 7-day default, a file last accessed 8 days
                // ago is deleted and one accessed exactly 7 days ago is kept.
                if ((DateTime.Now - _fileProvider.GetLastAccessTime(file)) > LivingTime)
                {
                    _fileProvider.Delete(file);
                }
            }
        }
        
        private List<string> AddAllPathsFromRoot(string root, List<string> files)
        {
            foreach(var file in _directory.GetFiles(root))
            {
                files.Add(file);
            }
            return files;
        }
    }
}
