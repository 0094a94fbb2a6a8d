/*
 * Serves a browsable view of the local file system as a tree of nodes. A null node asks for the
 * roots: the local computer, plus a network entry when requested. A computer node yields its fixed
 * drives, and folder-like nodes yield their subfolders and filtered files. Each child's
 * HasChildren is worked out ahead of time through IsEmpty, so a client can tell whether expanding
 * it will show anything. Errors while listing become an empty result instead of propagating.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Core;
using Mono.Unix;
using Mono.Unix.Native;

namespace Welletec.Pilot.Server.FileProvider
{
    public class LinuxFileSystemProvider : IFileSystemProvider
    {
        public IEnumerable<FileSystemNode> GetChildNodes(FileSystemNode node, string fileExtensionFilter, bool showNetworkFolders)
        {
            // A null node is the request for the top level of the tree, so no disk access happens
            // here.
            if (node == null)
            {
                var res = new List<FileSystemNode>
                {
                    new () {Kind = FileSystemNodeKind.LocalComputer, HasChildren = true}
                };

                if (showNetworkFolders)
                {
                    res.Add(new FileSystemNode
                    {
                        Kind = FileSystemNodeKind.NetworkNode,
                        HasChildren = true
                    });
                }

                return res;
            }
            // The catch below also swallows the NotSupportedException thrown for File nodes, so
            // asking a file for children returns an empty array rather than an error.
            try
            {
                switch (node.Kind)
                {
                    case FileSystemNodeKind.LocalComputer:
                        return GetLocalComputerDrives(fileExtensionFilter);
                    case FileSystemNodeKind.Folder:
                    case FileSystemNodeKind.Disk:
                    case FileSystemNodeKind.NetworkComputer: // old FileSystemNodeKind.UncRoot
                    case FileSystemNodeKind.NetworkNode:
                        return GetInnerFoldersAndFiles(node, fileExtensionFilter);
                    case FileSystemNodeKind.File:
                        throw new NotSupportedException();
                }
            }
            catch (Exception)
            {
                return new FileSystemNode[0];
            }

            // Reached only for a node kind the switch does not handle.
            throw new InvalidOperationException();
        }

        private IEnumerable<FileSystemNode> GetInnerFoldersAndFiles(FileSystemNode node, string fileExtensionFilter)
        {
            var result = new List<FileSystemNode>();
            var currentDirectory = new DirectoryInfo(node.Path);
            // Subdirectories are added before files, so folders always come first in the result.
            var directories = currentDirectory.GetDirectories();
            result.AddRange(directories.Select(a =>
            {
                // The same read-and-write check feeds both HasWritePermission and
                // CanBeRenamedOrDeleted.
                var hasWritePermission = GetHasWritePermissionOnDirectory(a.FullName);

                var currentNode = new FileSystemNode
                {
                    Name = a.Name,
                    Path = a.FullName,
                    Kind = FileSystemNodeKind.Folder,
                    HasWritePermission = hasWritePermission,
                    CanBeRenamedOrDeleted = hasWritePermission,
                    HasChildren = !IsEmpty(a.FullName, fileExtensionFilter)
                };

                return currentNode;
            }));
            // Files with the System attribute are dropped. The filter is compared by exact string
            // equality against Path.GetExtension, which includes the dot, so a filter of ".pdf"
            // matches "a.pdf" but "pdf" matches nothing.
            var files = new DirectoryInfo(node.Path).GetFiles().Where(f => (f.Attributes & FileAttributes.System) == 0 && (fileExtensionFilter == null || Path.GetExtension(f.Name) == fileExtensionFilter));
            result.AddRange(files.Select(file => new FileSystemNode
            {
                Name = file.Name,
                Path = file.FullName,
                Kind = FileSystemNodeKind.File,
                HasChildren = false
            }));
            return result;
        }

        private bool GetHasWritePermissionOnDirectory(string path)
        {
            var uinfo = new UnixDirectoryInfo(path);
            // Write permission is reported only when the current process can both read and write
            // the directory.
            return uinfo.CanAccess(AccessModes.R_OK) && uinfo.CanAccess(AccessModes.W_OK);
        }

        private IEnumerable<FileSystemNode> GetLocalComputerDrives(string fileExtensionFilter)
        {
            // Only drives reported as Fixed are listed. The drive name serves as both display name
            // and path, and write permission is assumed rather than checked.
            var drives = DriveInfo.GetDrives().Where(d => d.DriveType == DriveType.Fixed);
            return drives.Select(drive => new FileSystemNode
            {
                Name = drive.Name,
                Path = drive.Name,
                Kind = FileSystemNodeKind.Disk,
                HasWritePermission = true,
                HasChildren = !IsEmpty(drive.Name, fileExtensionFilter)
            });
        }

        /// <summary>
        /// A directory with any subfolder counts as non-empty. Otherwise it needs at least one file
        /// whose extension matches exactly, or any file when no extension is given.
        /// </summary>
        private static bool IsEmpty(string path, string fileExtension)
        {
            // Example: a folder holding only "a.txt" with filter ".pdf" has no subfolder and no
            // matching file, so it is empty and its node gets HasChildren false.
            if (ContainsFolders(path))
                return false;

            try
            {
                var files = Directory.EnumerateFiles(path);
                foreach (var file in files)
                {
                    if (fileExtension == null || Path.GetExtension(file) == fileExtension)
                        return false;
                }
                return true;
            }
            catch (Exception)
            {
                // A directory that cannot be enumerated counts as empty, so it shows no expander.
                return true;
            }

        }

        private static bool ContainsFolders(string path)
        {
            try
            {
                // Only the first entry is pulled through the enumerator, which avoids listing a
                // large directory. A failure returns false, so IsEmpty falls through to the file
                // check.
                var folders = Directory.EnumerateDirectories(path);
                using (var enumerator = folders.GetEnumerator())
                {
                    return enumerator.MoveNext();
                }
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
