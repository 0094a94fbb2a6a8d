/*
 * Builds a browsable tree of file-system nodes one level at a time. GetChildNodes takes a parent
 * node, or null for the roots, and dispatches on its kind. Local drives come from DriveInfo, and
 * folders and files from DirectoryInfo. Network computers and their shares come from NetServerEnum
 * and NetShareEnum through NetApi32 interop, and each unmanaged buffer is released with
 * NetApiBufferFree. HasChildren is filled in ahead of time through IsEmpty, so a client can show
 * expanders without listing every child. An optional extension filter hides files that do not
 * match and also decides HasChildren.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Welletec.Pilot.Core;
using IOPath = System.IO.Path;
using IODirectory = System.IO.Directory;
using System.IO;
using System.Security;
using System.Security.Permissions;
using Welletec.Pilot.Core.WinAPI;
using Welletec.Pilot.DataClasses;
using static Welletec.Pilot.Core.WinAPI.NetApi32;

namespace Welletec.Pilot.Server
{
    public static class FileSystemHelper
    {
        /// <summary>
        /// A null node yields the roots; otherwise the node's Kind picks the helper. Any exception
        /// inside the switch is swallowed and returned as an empty array, so a failed listing and
        /// an empty one look the same to callers. The final throw is reached only for a Kind that
        /// no case handles.
        /// </summary>
        public static IEnumerable<FileSystemNode> GetChildNodes(FileSystemNode node, string fileExtensionFilter, bool showNetworkFolders)
        {
            if (node == null)
            {
                // The root list always has the local computer, and the network entry is added only
                // when showNetworkFolders is true.
                var nodes = new List<FileSystemNode> { new FileSystemNode { Kind = FileSystemNodeKind.LocalComputer, HasChildren = true } };
                if (showNetworkFolders)
                    nodes.Add(new FileSystemNode { Kind = FileSystemNodeKind.NetworkNode, HasChildren = true });
                return nodes;
            }
            try
            {
                switch (node.Kind)
                {
                    case FileSystemNodeKind.LocalComputer:
                        return GetLocalComputerDrives(fileExtensionFilter);
                    case FileSystemNodeKind.NetworkNode:
                        // GetNetworkComputerNames returns null on failure; Select then throws
                        // inside this try, so the caller gets an empty array.
                        return GetNetworkComputers();
                    case FileSystemNodeKind.NetworkComputer:
                        // ToList forces the lazy share iterator to run here, so interop exceptions
                        // and the buffer release in its finally happen inside this try.
                        return GetNetworkComputerSharedFolders(node).ToList();
                    case FileSystemNodeKind.Disk:
                    case FileSystemNodeKind.Folder:
                        return GetInnerFoldersAndFiles(node, fileExtensionFilter);
                    case FileSystemNodeKind.File:
                        // File nodes have no children; this exception is caught below like the
                        // others and becomes an empty result.
                        throw new NotSupportedException();
                }
            }
            catch (System.Exception ex)
            {
                return new FileSystemNode[0];
            }

            throw new InvalidOperationException();
        }

        private static IEnumerable<FileSystemNode> GetInnerFoldersAndFiles(FileSystemNode node, string fileExtensionFilter)
        {
            var data = new List<FileSystemNode>();
            // Folders with the System attribute bit set are skipped; the bitwise test ignores all
            // other attributes.
            var directories =  new DirectoryInfo(node.Path).GetDirectories().Where(x=>(x.Attributes & FileAttributes.System) == 0);
            
            data.AddRange(directories.Select(folder =>
                                             {
                                                 // Computed once per folder and reused for both
                                                 // flags, so rename/delete is offered exactly when
                                                 // write access is reported.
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
                                             }));
            // The filter is compared with ordinal == against Path.GetExtension, which includes the
            // dot. For example, ".xml" matches "a.xml" but not "a.XML" or "xml".
            var files = new DirectoryInfo(node.Path).GetFiles().Where(x => (x.Attributes & FileAttributes.System) == 0 && (fileExtensionFilter == null || IOPath.GetExtension(x.Name) == fileExtensionFilter));
            data.AddRange(files.Select(file =>
                                           {
                                               return new FileSystemNode
                                               {
                                                   Name = file.Name,
                                                   Path = file.FullName,
                                                   Kind = FileSystemNodeKind.File,
                                                   HasChildren = false
                                               };
                                          }));
            return data;

        }

        /// <summary>
        /// Builds a set that holds only write access to the path and checks it against the
        /// code-access permissions granted to the current AppDomain. The directory's file-system
        /// ACLs are not consulted.
        /// </summary>
        public static bool GetHasWritePermissionOnDirectory(string path)
        {
            var permission = new FileIOPermission(FileIOPermissionAccess.Write, path);
            var permissions = new PermissionSet(PermissionState.None);
            permissions.AddPermission(permission);
            return permissions.IsSubsetOf(AppDomain.CurrentDomain.PermissionSet);
        }

        private static IEnumerable<FileSystemNode> GetNetworkComputerSharedFolders(FileSystemNode node)
        {
            // The path is built as \\server\share. For example, server "PC1" and share "Docs" give
            // \\PC1\Docs. The enumeration is lazy; GetChildNodes lists it inside its try block.
            return GetSharedFolderNames(node.Name).Select(x =>
                                                          {
                                                              var path = string.Format(@"\\{0}\{1}", node.Name, x);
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
            // Computer nodes get no Path; their Name is what GetNetworkComputerSharedFolders
            // passes to NetShareEnum as the server.
            return GetNetworkComputerNames().Select(x => new FileSystemNode
                                                             {
                                                                 Name = x,
                                                                 Kind = FileSystemNodeKind.NetworkComputer,
                                                                 HasChildren = true
                                                             });
        }

        private static IEnumerable<FileSystemNode> GetLocalComputerDrives(string fileExtensionFilter)
        {
            // Keeps only fixed and network drives that report IsReady, so removable or media-less
            // drives are left out. Write permission is set to true without a check.
            var drvs = DriveInfo.GetDrives().Where(x => (x.DriveType == DriveType.Fixed || x.DriveType == DriveType.Network) && x.IsReady);
            return drvs.Select(drive => new FileSystemNode
                                            {
                                                Name = drive.Name,
                                                Path = drive.Name,
                                                Kind = FileSystemNodeKind.Disk,
                                                HasWritePermission = true,
                                                HasChildren = !IsEmpty(drive.Name, fileExtensionFilter)
                                            });
        }

        /// <summary>
        /// Returns false as soon as one subfolder or one matching file is found. Enumeration errors
        /// count as empty, so an unreadable folder is shown as a leaf.
        /// </summary>
        private static bool IsEmpty(string path, string fileExtension)
        {
            if (ContainsFolders(path))
                return false;
            try
            {
                foreach (string file in IODirectory.EnumerateFiles(path))
                {
                    if (fileExtension == null || IOPath.GetExtension(file) == fileExtension)
                        return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                return true;
            }
        }

        private static bool ContainsFolders(string path)
        {
            try
            {
                // Only the first MoveNext is needed to answer yes or no, which avoids listing a
                // large directory. The using disposes the enumerator.
                using (var dirs = IODirectory.EnumerateDirectories(path).GetEnumerator())
                    return dirs.MoveNext();
            }
            catch (Exception ex)
            {
                return false;
            }
 
        }

        private static IEnumerable<string> GetNetworkComputerNames()
        {
            var data = new List<string>();
            IntPtr pServerInfo = IntPtr.Zero;
            // The struct size is the stride for stepping through the contiguous unmanaged array
            // that NetServerEnum returns.
            int workstationInfoSize = Marshal.SizeOf(typeof(ServerInfo));
            try
            {
                int entriesRead;
                int totalEntries;
                int resume;
                // A return value of 0 means success. On any other value nothing is read, and the
                // empty list is returned.
                if (NetServerEnum(null, 100, ref pServerInfo, -1, out entriesRead, out totalEntries, 3, null, out resume) ==
                    0)
                {
                    // The loop is bounded by entriesRead, not totalEntries. With a preferred
                    // length of -1 the whole list is expected in one buffer, so the two counts
                    // should match.
                    for (int i = 0; i < entriesRead; i++)
                    {
                        // Entry i starts at base + i × size. For example, a 16-byte struct puts
                        // entry 2 at byte offset 32.
                        ServerInfo serverInfo = (ServerInfo) Marshal.PtrToStructure(new IntPtr(pServerInfo.ToInt64() + (i*workstationInfoSize)), typeof (ServerInfo));
                        data.Add(serverInfo.name);
                    }
                }
                
            }
            catch (System.Exception ex)
            {
                // Any exception returns null instead of a partial list; the finally still frees
                // the buffer first.
                return null;
            }
            finally
            {
                NetApiBufferFree(pServerInfo);
                
            }
            return data;
        }

        /// <summary>
        /// As an iterator, nothing runs until the result is enumerated. The finally runs when
        /// enumeration finishes or the enumerator is disposed, so the buffer stays valid while
        /// items are yielded.
        /// </summary>
        private static IEnumerable<string> GetSharedFolderNames(string server)
        {
            var level = 2;
            var entriesRead = 0;
            var resumeHandle = 0;
            IntPtr pBuffer = IntPtr.Zero;
            try
            {
                var res = NetShareEnum(server, level, out pBuffer, -1, out entriesRead, out var _, ref resumeHandle);

                // When the level-2 call returns 5, the call is repeated once at level 1, and the
                // loop below then reads level-1 structs.
                if (5 == res)
                {
                    level = 1;
                    res = NetShareEnum(server, level, out pBuffer, -1, out entriesRead, out _, ref resumeHandle);
                }
                if (res == 0 && entriesRead > 0)
                {
                    // The struct type and stride follow whichever level succeeded, so the offsets
                    // match the layout in the buffer.
                    var infoType = 2 == level ? typeof(ShareInfo2) : typeof(ShareInfo1);
                    var offset = Marshal.SizeOf(infoType);
                    Int64 lpItem = pBuffer.ToInt64();
                    for (var i = 0; i < entriesRead; i++, lpItem += offset)
                    {
                        var pItem = new IntPtr(lpItem);
                        if (1 == level)
                        {
                            var item = (ShareInfo1)Marshal.PtrToStructure(pItem, infoType);
                            // Only disk shares are yielded; every other ShareType is skipped.
                            if (item.ShareType == ShareType.Disk)
                                yield return item.NetName;
                        }
                        else
                        {
                            var item = (ShareInfo2)Marshal.PtrToStructure(pItem, infoType);
                            if (item.ShareType == ShareType.Disk)
                                yield return item.NetName;
                        }
                    }
                }
            }
            finally
            {
                // Freed only when a buffer was actually returned, and only once, after all entries
                // have been read.
                if (IntPtr.Zero != pBuffer)
                    NetApiBufferFree(pBuffer);
            }
        }
    }
}
