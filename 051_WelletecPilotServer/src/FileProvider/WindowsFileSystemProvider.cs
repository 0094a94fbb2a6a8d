/*
 * Lets a caller browse the Windows file system as a tree of FileSystemNode objects. The root holds
 * the local computer and, optionally, the network; below them come drives, network computers,
 * their disk shares, and then folders and files. GetChildNodes picks the listing by the parent
 * node's kind and turns any exception into an empty result. Local listings use DirectoryInfo and
 * DriveInfo, skip items with the System attribute and mark folders writable from their access
 * rules. Network listings call NetServerEnum and NetShareEnum and read the returned native buffers
 * entry by entry. HasChildren is found by peeking for a subfolder or a file matching the extension
 * filter.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Security.Principal;
using Welletec.Pilot.Core.WinAPI;
using Welletec.Pilot.DataClasses;
using NetApi32 = Welletec.Pilot.Core.WinAPI.NetApi32;

namespace Welletec.Pilot.Server.FileProvider
{
    internal class WindowsFileSystemProvider : IFileSystemProvider
    {
        /// <summary>
        /// Список всех узлов файловой системы, если node равен нулу, иначе список дочерных узлов
        /// </summary>
        /// <param name="node">Родительский узел</param>
        /// <param name="fileExtensionFilter">Расширение файлов для отображения</param>
        /// <param name="showNetworkFolders">True если необходимо показывать сетевые папки, false - если нет</param>
        public IEnumerable<FileSystemNode> GetChildNodes(FileSystemNode node, string fileExtensionFilter, bool showNetworkFolders)
        {
            // A null node is the tree root: the local computer, plus the network node when
            // showNetworkFolders is true.
            if (node == null)
            {
                var list = new List<FileSystemNode> { new FileSystemNode { Kind = FileSystemNodeKind.LocalComputer, HasChildren = true } };
                if (showNetworkFolders)
                    list.Add(new FileSystemNode { Kind = FileSystemNodeKind.NetworkNode, HasChildren = true});
                return list;
            }

            try
            {
               switch (node.Kind)
               {
                   case FileSystemNodeKind.LocalComputer:
                       return GetLocalComputerDrives(fileExtensionFilter);
                   case FileSystemNodeKind.NetworkNode:
                       return GetNetworkComputers();
                   case FileSystemNodeKind.NetworkComputer:
                       // ToList runs the lazy share enumeration here, inside the try, so native
                       // call failures and permission checks are caught here rather than in the
                       // caller.
                       return GetNetworkComputerSharedFolders(node).ToList();
                   case FileSystemNodeKind.Folder:
                   case FileSystemNodeKind.Disk:
                       return GetInnerFoldersAndFiles(node, fileExtensionFilter);
                   case FileSystemNodeKind.File:
                       // This throw is caught by the handler below, so a file node yields an empty
                       // array.
                       throw new System.NotSupportedException();
               }
            }
            catch (System.Exception)
            {
                //если у нас нет прав
                return new FileSystemNode[0];
            }

            // Reached only for a Kind the switch does not handle.
            throw new System.InvalidOperationException();
        }

        /// <summary>
        /// Lists subfolders first, then files, both without System-attribute items. Each folder's
        /// write flag and HasChildren are checked one folder at a time.
        /// </summary>
        private static IEnumerable<FileSystemNode> GetInnerFoldersAndFiles(FileSystemNode node, string fileExtensionFilter)
        {
            var folders = new List<FileSystemNode>();

            var dirInfos = (new DirectoryInfo(node.Path)).GetDirectories().Where(x => (x.Attributes & FileAttributes.System) == 0);

            folders.AddRange(dirInfos.Select(folder =>
            {
                bool hasWritePermission = GetHasWritePermissionOnDirectory(folder.FullName);
                return new FileSystemNode
                {
                    Name = folder.Name,
                    Path = folder.FullName,
                    Kind = FileSystemNodeKind.Folder,
                    HasWritePermission = hasWritePermission,
                    CanBeRenamedOrDeleted = hasWritePermission,
                    HasChildren = !IsEmpty(folder.FullName, fileExtensionFilter),
                };
            })
            );

            // The filter is compared with Path.GetExtension, which keeps the dot and compares
            // case-sensitively: filter ".xml" matches "a.xml" but not "a.XML" or "a.xmlx". A null
            // filter keeps every file.
            var files = from f in new DirectoryInfo(node.Path).GetFiles() where ((f.Attributes & FileAttributes.System) == 0
                            && (fileExtensionFilter == null || Path.GetExtension(f.Name) == fileExtensionFilter)) select f;
            folders.AddRange(files.Select(file => new FileSystemNode
            {
                Name = file.Name,
                Path = file.FullName,
                Kind = FileSystemNodeKind.File,
                HasChildren = false
            }
                          )
            );

            return folders;
        }

        /// <summary>
        /// Returns true if any Allow rule, inherited or explicit, for the server's account or one of
        /// its groups grants both CreateDirectories and Write; Deny rules are not weighed against it.
        /// </summary>
        public static bool GetHasWritePermissionOnDirectory(string path)
        {
            AuthorizationRuleCollection rules;
            try
            {
                // Takes both explicit and inherited rules and translates identities to
                // SecurityIdentifier, so they can be compared with the current user's SID and
                // group SIDs below.
                rules = new DirectoryInfo(path).GetAccessControl(AccessControlSections.Access).GetAccessRules(true, true, typeof(SecurityIdentifier));
            }
            catch (System.Exception)
            {
                // a folder whose rules can't be read is listed as read-only
                return false;
            }
            // The current process identity is the account whose access is checked.
            using var identity = WindowsIdentity.GetCurrent();
            foreach (FileSystemAccessRule rule in rules)
            {
               
                if (rule.AccessControlType == AccessControlType.Allow && rule.FileSystemRights.HasFlag(FileSystemRights.CreateDirectories | FileSystemRights.Write)
                    && (rule.IdentityReference.Equals(identity.User) || identity.Groups.Contains(rule.IdentityReference)))
                    return true;
                
            }
            return false;
        }


        /// <summary>
        /// Turns each disk share name into a UNC path of the form \\server\share. HasChildren is
        /// set true without looking inside, and the write check runs for each share as the sequence
        /// is enumerated.
        /// </summary>
        private static IEnumerable<FileSystemNode> GetNetworkComputerSharedFolders(FileSystemNode node)
        {
            return GetSharedFolderNames(node.Name).Select(x =>
            {
                string path = $@"\\{node.Name}\{x}";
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


        /// <summary>
        /// A failed lookup, signalled by null, becomes an empty list.
        /// </summary>
        private static IEnumerable<FileSystemNode> GetNetworkComputers()
        {
            var serverNames = GetNetworkComputerNames();
            if (serverNames == null)
                return new List<FileSystemNode>();

            return serverNames.Select(x => new FileSystemNode
            {
                Name = x,
                Kind = FileSystemNodeKind.NetworkComputer,
                HasChildren = true
            });
        }

        /// <summary>
        /// Lists only fixed and network drives that report IsReady; their write flag is set true
        /// without checking access rules.
        /// </summary>
        private static IEnumerable<FileSystemNode> GetLocalComputerDrives(string fileExtensionFilter)
        {
            DriveInfo[] allDrives = DriveInfo.GetDrives();
                
            return from drive in allDrives
                where (drive.DriveType == DriveType.Fixed || drive.DriveType == DriveType.Network) && drive.IsReady
                select new FileSystemNode
                {
                    Name = drive.Name,
                    Path = drive.Name,
                    Kind = FileSystemNodeKind.Disk,
                    HasWritePermission = true,
                    HasChildren = !IsEmpty(drive.Name, fileExtensionFilter)
                };
        }

        /// <summary>
        /// Returns false as soon as a subfolder or a matching file is found. If listing files
        /// throws, the path counts as empty, so HasChildren becomes false.
        /// </summary>
        private static bool IsEmpty(string path, string fileExtension)
        {
            if (ContainsFolders(path))
                return false;
            try
            {
                foreach (var filePath in Directory.EnumerateFiles(path))
                {
                    // A null extension matches every file, like the null filter for the listed
                    // files.
                    if (fileExtension == null || Path.GetExtension(filePath) == fileExtension)
                        return false;
                }
                return true;
            }
            catch (System.Exception)
            {
                return true;
            }

        }

        /// <summary>
        /// Reads just the first entry through MoveNext instead of listing the whole directory;
        /// unreadable paths count as having no folders.
        /// </summary>
        private static bool ContainsFolders(string path)
        {
            try
            {
                using (var enumerator = Directory.EnumerateDirectories(path).GetEnumerator())
                {
                    return enumerator.MoveNext();
                }
            }
            catch (System.Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Reads level-100 server entries from one native buffer, stepping by the structure size
        /// for each of entriesRead items. A non-zero return gives an empty list, an exception gives
        /// null, and the buffer is freed in the finally block.
        /// </summary>
        private static IEnumerable<string> GetNetworkComputerNames()
        {
            var computerNames = new List<string>();
            var bufPtr = System.IntPtr.Zero;
            var sizeOfStructure = Marshal.SizeOf(typeof(NetApi32.ServerInfo));
            try
            {
                // Passing -1 as the preferred length lets the API allocate a buffer large enough
                // for all entries, so they are read in one pass.
                var ret = NetApi32.NetServerEnum(null, 100, ref bufPtr, -1, out int entriesRead,
                    out _, 3, null, out _);

                if (ret == 0)
                {
                    for (int i = 0; i < entriesRead; ++i)
                    {
                        var svrInfo = (NetApi32.ServerInfo)Marshal.PtrToStructure(new System.IntPtr((long)bufPtr + (i * sizeOfStructure)), typeof(NetApi32.ServerInfo));
                        computerNames.Add(svrInfo.name);
                    }
                }

                return computerNames;
            }
            catch (System.Exception)
            {
                return null;
            }
            finally
            {
                NetApi32.NetApiBufferFree(bufPtr);
            }
        }

        /// <summary>
        /// This is an iterator, so nothing runs until the result is enumerated. The finally that
        /// frees the buffer runs when enumeration ends or when the enumerator is disposed.
        /// </summary>
        private static IEnumerable<string> GetSharedFolderNames(string server)
        {
            var level = 2;
            var resumeHandle = 0;
            var pBuffer = System.IntPtr.Zero;
            try
            {
                
                int ret = NetApi32.NetShareEnum(server, level, out pBuffer, -1, out int entriesRead, out _, ref resumeHandle);

                if (5 == ret)
                {
                    // Access denied. Try another API level
                    level = 1;
                    ret = NetApi32.NetShareEnum(server, level, out pBuffer, -1, out entriesRead, out _, ref resumeHandle);
                }

                // A failed call or zero entries ends the sequence empty.
                if (0 != ret || 0 >= entriesRead)
                    yield break;

                // The entry stride must match the level actually used, since level 1 and level 2
                // structures differ in size; e.g. with 3 entries the reads are at pBuffer, at
                // pBuffer plus one size, and at pBuffer plus two sizes.
                var infoType = (2 == level) ? typeof(NetApi32.ShareInfo2) : typeof(NetApi32.ShareInfo1);
                var offset = Marshal.SizeOf(infoType);
                var lpItem = pBuffer.ToInt64();

                for (int i = 0; i < entriesRead; i++)
                {
                    var item = new System.IntPtr(lpItem);

                    // Only disk shares are yielded; other share types are skipped but still
                    // stepped over.
                    if (1 == level)
                    {
                        var info = (NetApi32.ShareInfo1)Marshal.PtrToStructure(item, infoType);
                        if (info.ShareType == NetApi32.ShareType.Disk)
                            yield return info.NetName;
                    }
                    else
                    {
                        var info = (NetApi32.ShareInfo2)Marshal.PtrToStructure(item, infoType);
                        if (info.ShareType == NetApi32.ShareType.Disk)
                            yield return info.NetName;
                    }

                    lpItem += offset;
                }
            }
            finally
            {
                if (System.IntPtr.Zero != pBuffer)
                    NetApi32.NetApiBufferFree(pBuffer);
            }
        }
    }
}
