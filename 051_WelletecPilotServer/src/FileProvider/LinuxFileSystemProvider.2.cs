/*
 * Lets a client browse the Linux file system as a tree of FileSystemNode objects. A null node
 * yields the root, which is a Computer node plus an optional network node. The Computer node
 * yields fixed drives, and folder-like nodes yield their subfolders followed by their files,
 * filtered by an exact extension. Folders take their write permission from Unix access checks.
 * Every folder and drive gets HasChildren by peeking for a subfolder or a matching file.
 */
using System.Collections.Generic;
using System;
using System.IO;
using System.Linq;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Core;

namespace Welletec.Pilot.Server.FileProvider
{
    public class LinuxFileSystemProvider : IFileSystemProvider
    {
        /// <summary>
        /// Every branch that touches the file system runs inside the try, so an exception there
        /// comes back as an empty array. That includes the NotSupportedException thrown for a File
        /// node. The drive query is lazy: only DriveInfo.GetDrives runs inside the try, and the
        /// per-drive work happens when the caller enumerates.
        /// </summary>
        public IEnumerable<FileSystemNode> GetChildNodes(FileSystemNode node, string fileExtensionFilter, bool showNetworkFolders)
        {
            // A null node stands for the root of the tree. The root nodes get no Name or Path, so
            // only their Kind identifies them.
            if (node == null)
            {
                var childNodes = new List<FileSystemNode>()
                {
                    new FileSystemNode {
                        Kind = FileSystemNodeKind.Computer,
                        HasChildren = true
                    }
                };

                if (showNetworkFolders)
                {
                    childNodes.Add(new FileSystemNode {
                        Kind = FileSystemNodeKind.NetworkNeighborhood,
                        HasChildren = true,
                    });
                }

                return childNodes;
            }

            try
            {
                switch (node.Kind)
                {
                    case FileSystemNodeKind.Computer:
                        return GetLocalComputerDrives(fileExtensionFilter);
                    case FileSystemNodeKind.Folder:
                    case FileSystemNodeKind.Drive:
                    case FileSystemNodeKind.Share:
                    case FileSystemNodeKind.NetworkNeighborhood:
                        // NetworkNeighborhood nodes built for the root carry no Path, so listing
                        // one makes the DirectoryInfo constructor throw, and the catch returns an
                        // empty array.
                        return GetInnerFoldersAndFiles(node, fileExtensionFilter);
                    case FileSystemNodeKind.File:
                        throw new NotSupportedException();
                    default:
                        break;
                }
            }
            catch (Exception)
            {
                return new FileSystemNode[0];
            }
            // Reached only for a Kind that none of the cases names, since every named case returns
            // or throws.
            throw new InvalidOperationException();
        }

        /// <summary>
        /// Subfolders come first, then files. AddRange materializes both sequences immediately,
        /// inside the caller's try, so IO errors here surface as an empty result rather than later
        /// during enumeration.
        /// </summary>
        private IEnumerable<FileSystemNode> GetInnerFoldersAndFiles(FileSystemNode node, string fileExtensionFilter)
        {
            var files = new List<FileSystemNode>();
            var dirs = new DirectoryInfo(node.Path).GetDirectories();
            files.AddRange(
                dirs.Select(
                    directory =>
                    {
                        // Rename/delete rights and write permission both follow this single
                        // read-and-write check.
                        var hasAccess = GetHasWritePermissionOnDirectory(directory.FullName);
                        // Folders are never filtered by extension. Their HasChildren does use the
                        // filter, so a folder that holds only non-matching files shows no
                        // children.
                        return new FileSystemNode
                               {
                                   Name = directory.Name,
                                   Path = directory.FullName,
                                   Kind = FileSystemNodeKind.Folder,
                                   HasWritePermission = hasAccess,
                                   CanBeRenamedOrDeleted = hasAccess,
                                   HasChildren = !IsEmpty(directory.FullName, fileExtensionFilter)
                               };
                    }));

            // Files with the System attribute are dropped. The filter is compared with
            // Path.GetExtension exactly, including the dot and letter case. With filter ".txt",
            // "a.txt" and "a.tar.txt" are kept but "report.TXT" is not. A null filter keeps every
            // file.
            var syncFiles =
                new DirectoryInfo(node.Path).GetFiles()
                    .Where(f => (f.Attributes & FileAttributes.System) == 0 && (fileExtensionFilter == null || Path.GetExtension(f.Name) == fileExtensionFilter));

            files.AddRange(
                syncFiles.Select(
                    file =>
                    new FileSystemNode
                    {
                        Name = file.Name,
                        Path = file.FullName,
                        Kind = FileSystemNodeKind.File,
                        HasChildren = false
                    }));
            return files;
        }

        /// <summary>
        /// True only if the current process may both read and write the directory, as tested
        /// through Mono.Unix access checks. A readable but read-only folder counts as not writable.
        /// </summary>
        private bool GetHasWritePermissionOnDirectory(string path)
        {
            var uinfo = new Mono.Unix.UnixDirectoryInfo(path);
            return uinfo.CanAccess(Mono.Unix.Native.AccessModes.R_OK)
                   && uinfo.CanAccess(Mono.Unix.Native.AccessModes.W_OK);
        }

        private IEnumerable<FileSystemNode> GetLocalComputerDrives(string fileExtensionFilter)
        {
            // Only fixed drives are listed. The drive name doubles as its Path, and write
            // permission is reported as true without any check.
            return DriveInfo.GetDrives().Where(d => d.DriveType == DriveType.Fixed)
                .Select(
                    drive =>
                    new FileSystemNode
                    {
                        Name = drive.Name,
                        Path = drive.Name,
                        Kind = FileSystemNodeKind.Drive,
                        HasWritePermission = true,
                        HasChildren = !IsEmpty(drive.Name, fileExtensionFilter)
                    });
        }

        /// <summary>
        /// Decides whether a node shows children. Any subfolder means not empty, regardless of the
        /// filter. Otherwise the first file whose extension matches ends the scan, and an
        /// unreadable folder counts as empty. Example: a folder holding only "b.log" with filter
        /// ".txt" returns true, so its HasChildren is false.
        /// </summary>
        private static bool IsEmpty(string path, string fileExtension)
        {
            if (ContainsFolders(path))
                return false;
            try
            {
                var files = Directory.EnumerateFiles(path);
                foreach (var file in files)
                    if (fileExtension == null || Path.GetExtension(file) == fileExtension)
                        return false;
                return true;
            }
            catch (Exception)
            {
                return true;
            }
        }

        /// <summary>
        /// Asks only for the first entry, so a large folder is not listed in full. An unreadable
        /// folder yields false, and IsEmpty then decides from its own file scan.
        /// </summary>
        private static bool ContainsFolders(string path)
        {
            try
            {
                var files = Directory.EnumerateDirectories(path);
                using (var en = files.GetEnumerator())
                {
                    return en.MoveNext();
                }
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
