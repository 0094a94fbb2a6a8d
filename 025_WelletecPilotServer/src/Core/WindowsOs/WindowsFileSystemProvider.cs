/*
 * Lists the Windows file system as a lazy tree for a browser. GetChildNodes decides what to return
 * from the node's kind. A null node gives the top level: the local computer, plus a network node
 * if asked for. The local computer gives its ready fixed and network drives. The network node
 * gives the computers found by NetServerEnum, and each computer gives its disk shares from
 * NetShareEnum. Folders and disks give their non-system subfolders and their files, filtered by
 * extension. Failures while listing become empty results. Write permission comes from the folder's
 * ACL Allow rules, and native buffers are freed in finally blocks.
 */
using System.Linq;
using System.Security;
using System.Runtime.InteropServices;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Core.WinAPI;
using System.Collections.Generic;
using System;

// ReSharper disable once CheckNamespace

namespace Welletec.Pilot.Server.Core.WindowsOs
{
    public class WindowsFileSystemProvider : IFileSystemProvider
    {
        /// <summary>
        /// The Win32 success and access-denied return codes, and the two NetShareEnum information
        /// levels this class reads.
        /// </summary>
        private const int NERR_Success = 0;
        private const int ERROR_ACCESS_DENIED = 5;
        private const int SHARE_INFO_LEVEL_1 = 1;
        private const int SHARE_INFO_LEVEL_2 = 2;

        public IEnumerable<FileSystemNode> GetChildNodes(FileSystemNode node, string fileExtensionFilter, bool showNetworkFolders)
        {
            if (node == null)
            {
                var nodes = new List<FileSystemNode> { new FileSystemNode { Kind = FileSystemNodeKind.LocalComputer, HasChildren = true } };
                if (showNetworkFolders)
                {
                    nodes.Add(new FileSystemNode { Kind = FileSystemNodeKind.NetworkNode, HasChildren = true });
                }
                return nodes;
            }

            // Any exception while listing gives an empty array. This includes the
            // NotSupportedException thrown for the File kind, so a file node simply has no
            // children.
            try
            {
                switch (node.Kind)
                {
                    case FileSystemNodeKind.LocalComputer:
                        return GetLocalComputerDrives(fileExtensionFilter);

                    case FileSystemNodeKind.NetworkNode:
                        return GetNetworkComputers();

                    case FileSystemNodeKind.NetworkComputer:
                        // GetSharedFolderNames is an iterator, so its native calls run only when
                        // it is enumerated. ToList forces that to happen inside this try, where
                        // failures are caught.
                        return GetNetworkComputerSharedFolders(node).ToList();

                    case FileSystemNodeKind.Folder:
                    case FileSystemNodeKind.Disk:
                        return GetInnerFoldersAndFiles(node, fileExtensionFilter);

                    case FileSystemNodeKind.File:
                        throw new NotSupportedException();
                }
            }
            catch (Exception)
            {
                return new FileSystemNode[0];
            }

            // Reached only for a node kind that the switch does not handle.
            throw new InvalidOperationException();
        }

        private static IEnumerable<FileSystemNode> GetInnerFoldersAndFiles(FileSystemNode node, string fileExtensionFilter)
        {
            var result = new List<FileSystemNode>();
            // Only folders marked System are hidden; hidden folders are still listed. Each
            // folder's ACL is read to set its write permission.
            var folders = new DirectoryInfo(node.Path).GetDirectories().Where(x => (x.Attributes & FileAttributes.System) == 0);
            result.AddRange(folders.Select(folder => {
                var hasWritePermission = GetHasWritePermissionOnDirectory(folder.FullName);
                return new FileSystemNode
                    {
                        Name = folder.Name,
                        Path = folder.FullName,
                        Kind = FileSystemNodeKind.Folder,
                        HasWritePermission = hasWritePermission,
                        CanBeRenamedOrDeleted = hasWritePermission,
                        HasChildren = !IsEmpty(folder.FullName, fileExtensionFilter)
                    };
                })
            );

            // The filter is compared exactly, including case and the dot. ".xml" matches "a.xml"
            // but not "a.XML" or "xml". A null filter lets every non-system file through.
            var files = new DirectoryInfo(node.Path).GetFiles().Where(x => (x.Attributes & FileAttributes.System) == 0 &&
                                                                           (fileExtensionFilter == null || System.IO.Path.GetExtension(x.Name) == fileExtensionFilter));
            // File nodes keep the default value of HasWritePermission.
            result.AddRange(files.Select(file => new FileSystemNode { Name = file.Name, Path = file.FullName, Kind = FileSystemNodeKind.File, HasChildren = false }));
            return result;
        }

        /// <summary>
        /// True if any Allow rule for the current identity or one of its groups grants Write,
        /// inherited or explicit. Deny rules are not considered.
        /// </summary>
        public static bool GetHasWritePermissionOnDirectory(string path)
        {
            var di = new DirectoryInfo(path);
            AuthorizationRuleCollection rules;
            try
            {
                // Rules are translated to SecurityIdentifier, so they compare directly with the
                // SIDs in identity.User and identity.Groups.
                rules = di.GetAccessControl(AccessControlSections.Access).GetAccessRules(true, true, typeof(SecurityIdentifier));
            }
            catch (Exception)
            {
                // a folder whose rules can't be read is listed as read-only
                return false;
            }
            // The using statement disposes the identity's token once the check ends.
            using var identity = WindowsIdentity.GetCurrent();
            foreach (FileSystemAccessRule rule in rules)
            {
                if (rule.AccessControlType == AccessControlType.Allow &&
                    rule.FileSystemRights.HasFlag(FileSystemRights.Write) &&
                    (rule.IdentityReference.Equals(identity.User) || identity.Groups.Contains(rule.IdentityReference)))
                {
                    return true;
                }
            }

            return false;
        }

        private static IEnumerable<FileSystemNode> GetNetworkComputerSharedFolders(FileSystemNode node)
        {
            var sharedFolders = GetSharedFolderNames(node.Name);
            return sharedFolders.Select(x =>
            {
                // Builds a UNC path: server "srv" and share "docs" give \\srv\docs.
                string path = $"\\\\{node.Name}\\{x}";
                return new FileSystemNode
                {
                    Name = x,
                    Path = path,
                    Kind = FileSystemNodeKind.Folder,
                    HasWritePermission = GetHasWritePermissionOnDirectory(path),
                    HasChildren = true
                };
            });
        }

        private static IEnumerable<FileSystemNode> GetNetworkComputers()
        {
            var computers = GetNetworkComputerNames();
            // A null result means the enumeration threw. A non-success return code from the call
            // gives an empty list instead.
            if (computers == null)
            {
                return new List<FileSystemNode>();
            }

            return computers.Select(x => new FileSystemNode
            {
                Name = x,
                Kind = FileSystemNodeKind.NetworkComputer,
                HasChildren = true
            });
        }

        private static IEnumerable<FileSystemNode> GetLocalComputerDrives(string fileExtensionFilter)
        {
            var drives = DriveInfo.GetDrives();
            // Only fixed and network drives that are ready are listed, so removable and optical
            // drives are left out.
            var localDrives = drives.Where(x => (x.DriveType == DriveType.Fixed || x.DriveType == DriveType.Network) && x.IsReady);
            var nodes = localDrives.Select(drive => new FileSystemNode
            {
                Name = drive.Name,
                Path = drive.Name,
                Kind = FileSystemNodeKind.Disk,
                HasWritePermission = true,
                HasChildren = !IsEmpty(drive.Name, fileExtensionFilter)
            });
            return nodes;
        }

        /// <summary>
        /// Any subfolder makes a path count as non-empty, whatever the filter. Otherwise the path
        /// is non-empty only if some file matches. A path that cannot be read counts as empty.
        /// </summary>
        private static bool IsEmpty(string path, string fileExtension)
        {
            if (ContainsFolders(path)) return false;
            try
            {
                var files = System.IO.Directory.EnumerateFiles(path);
                foreach (var file in files)
                {
                    // A null extension matches every file, like the null filter in
                    // GetInnerFoldersAndFiles.
                    if (fileExtension == null || System.IO.Path.GetExtension(file) == fileExtension)
                    {
                        return false;
                    }
                }
                return true;
            }
            catch (Exception)
            {
                return true;
            }
        }

        private static bool ContainsFolders(string path)
        {
            try
            {
                return System.IO.Directory.EnumerateDirectories(path).Any();
            }
            catch (Exception)
            {
                // An unreadable path reports no folders. IsEmpty then tries its files and falls
                // back to true.
                return false;
            }
        }

        private static IEnumerable<string> GetNetworkComputerNames()
        {
            int entriesRead = 0;
            int totalEntries = 0;
            int resumehandle = 0;

            var serverNames = new List<string>();
            var buffPtr = IntPtr.Zero;
            // The struct size is the step between records in the native buffer.
            int sizeOfSiStruct = Marshal.SizeOf(typeof(NetApi32.ServerInfo));

            try
            {
                // Passing -1 as the preferred maximum length asks for all entries in a single
                // buffer.
                if (NetApi32.NetServerEnum(null, 100, ref buffPtr, -1, out entriesRead, out totalEntries, 3, null, out resumehandle)
                    == NERR_Success)
                {
                    // entriesRead is used as the loop bound: only that many records are in the
                    // buffer.
                    for (int i = 0; i < entriesRead; i++)
                    {
                        // Record i lies at the buffer start plus i × the struct size.
                        var serverInfo =
                            (NetApi32.ServerInfo)Marshal.PtrToStructure(new IntPtr((long)(buffPtr) + (i * sizeOfSiStruct)),
                                                                        typeof(NetApi32.ServerInfo));
                        serverNames.Add(serverInfo.name);
                    }
                }
            }
            catch (Exception)
            {
                return null;
            }
            finally
            {
                // The buffer is freed on every path out of the method, including after an
                // exception.
                NetApi32.NetApiBufferFree(buffPtr);
            }

            return serverNames;
        }

        private static IEnumerable<string> GetSharedFolderNames(string server)
        {
            int entriesread = 0;
            int totalentries = 0;
            int resume_handle = 0;
            var bufPtr = IntPtr.Zero;
            // Level 2 is tried first. If that call is denied, level 1 is tried instead, and the
            // level in use decides which struct layout the buffer holds.
            var importLevel = SHARE_INFO_LEVEL_2;
            try
            {
                int retval = NetApi32.NetShareEnum(server, importLevel, out bufPtr, -1, out entriesread, out totalentries, ref resume_handle);
                if (ERROR_ACCESS_DENIED == retval)
                {
                    importLevel = SHARE_INFO_LEVEL_1;
                    retval = NetApi32.NetShareEnum(server, importLevel, out bufPtr, -1, out entriesread, out totalentries, ref resume_handle);
                }
                if (NERR_Success == retval)
                {
                    if (entriesread > 0)
                    {
                        Type structType;
                        if (SHARE_INFO_LEVEL_2 != importLevel)
                        {
                            structType = typeof(NetApi32.ShareInfo1);
                        }
                        else
                        {
                            structType = typeof(NetApi32.ShareInfo2);
                        }

                        int IIncr = Marshal.SizeOf(structType);
                        long lStructAddress = bufPtr.ToInt64();
                        for (int i = 0; i < entriesread; i++)
                        {
                            var ptr = new IntPtr(lStructAddress);
                            if (SHARE_INFO_LEVEL_1 == importLevel)
                            {
                                var si1 = (NetApi32.ShareInfo1)Marshal.PtrToStructure(ptr, structType);
                                // Only disk shares are returned; other share types are skipped.
                                if (si1.ShareType == NetApi32.ShareType.Disk)
                                {
                                    yield return si1.NetName;
                                }
                            }
                            else
                            {
                                var si2 = (NetApi32.ShareInfo2)Marshal.PtrToStructure(ptr, structType);
                                if (si2.ShareType == NetApi32.ShareType.Disk)
                                {
                                    yield return si2.NetName;
                                }
                            }
                            // Moves to the next record by the size of the struct for the current
                            // level.
                            lStructAddress += IIncr;
                        }
                    }
                }
            }
            finally
            {
                // In an iterator, this finally runs when enumeration ends or the enumerator is
                // disposed. Because GetChildNodes enumerates fully with ToList, the buffer is
                // freed before the list is returned.
                if (IntPtr.Zero != bufPtr)
                {
                    NetApi32.NetApiBufferFree(bufPtr);
                }
            }
        }
    }
}
