/*
 * Protobuf contracts for admin operations on databases and on a file system. They cover listing,
 * creating, adding, detaching, renaming and re-indexing databases and changing their state. They
 * also cover browsing, creating, renaming and deleting directories, reading free space and finding
 * a parent directory. Database-scoped requests identify the target through a nested
 * DDatabaseRequest that holds only the name, and directory requests wrap paths in DFileSystemPath.
 * Many operations have a response class with no fields.
 */
using System.Collections.Generic;
using ProtoBuf;

namespace Welletec.Pilot.DataClasses.gRPC
{
    #region Database

    /// <summary>
    /// Sole identifier of a database in these contracts: requests nest it instead of repeating a
    /// name field, and rename nests two of them.
    /// </summary>
    [ProtoContract]
    public sealed class DDatabaseRequest
    {
        [ProtoMember(1)]
        public string DatabaseName { get; set; }
    }

    [ProtoContract]
    public sealed class DDatabasesInfoRequest
    {
    }

    [ProtoContract]
    public sealed class DDatabasesInfoResponse
    {
        [ProtoMember(1)]
        public List<AdminDatabaseInfo> Databases { get; set; } = new List<AdminDatabaseInfo>();
    }

    /// <summary>
    /// Create takes one directory and a single archive record, whereas add below takes a database
    /// file name and a list of archives.
    /// </summary>
    [ProtoContract]
    public sealed class DDatabaseCreateRequest
    {
        [ProtoMember(1)]
        public DDatabaseRequest Database { get; set; }

        [ProtoMember(2)]
        public string DatabaseDirectory { get; set; }

        [ProtoMember(3)]
        public FileArchiveRecord FileArchive { get; set; }
    }

    [ProtoContract]
    public sealed class DDatabaseCreateResponse
    {
    }

    [ProtoContract]
    public sealed class DDatabaseAddRequest
    {
        [ProtoMember(1)]
        public DDatabaseRequest Database { get; set; }

        [ProtoMember(2)]
        public string DatabaseFilename { get; set; }

        /// <summary>
        /// Empty by default, so a request built without archives still holds a non-null list.
        /// </summary>
        [ProtoMember(3)]
        public List<FileArchiveRecord> FileArchives { get; set; } = new List<FileArchiveRecord>();
    }

    [ProtoContract]
    public sealed class DDatabaseAddResponse
    {
    }

    [ProtoContract]
    public sealed class DDatabaseDetachRequest
    {
        [ProtoMember(1)]
        public DDatabaseRequest Database { get; set; }

        [ProtoMember(2)]
        public bool ResetDatabaseId { get; set; }
    }

    [ProtoContract]
    public sealed class DDatabaseDetachResponse
    {
    }

    /// <summary>
    /// Parent is a whole FileSystemNode, while the directory requests below use a DFileSystemPath.
    /// </summary>
    [ProtoContract]
    public sealed class DFileSystemNodesRequest
    {
        [ProtoMember(1)]
        public FileSystemNode Parent { get; set; }

        [ProtoMember(2)]
        public string FileExtensionFilter { get; set; }

        [ProtoMember(3)]
        public bool ShowNetworkFolders { get; set; }
    }

    [ProtoContract]
    public sealed class DFileSystemNodesResponse
    {
        [ProtoMember(1)]
        public List<FileSystemNode> Nodes { get; set; } = new List<FileSystemNode>();
    }

    /// <summary>
    /// A single path string in a message of its own, used for both requests and the
    /// parent-directory reply.
    /// </summary>
    [ProtoContract]
    public sealed class DFileSystemPath
    {
        [ProtoMember(1)]
        public string Path { get; set; }
    }

    /// <summary>
    /// Old and New have separate tags. A sender that sets only one leaves the other null after
    /// decoding.
    /// </summary>
    [ProtoContract]
    public sealed class DDirectoryRenameRequest
    {
        [ProtoMember(1)]
        public DFileSystemPath Old { get; set; }

        [ProtoMember(2)]
        public DFileSystemPath New { get; set; }
    }

    [ProtoContract]
    public sealed class DDirectoryRenameResponse
    {
    }

    [ProtoContract]
    public sealed class DDirectoryDeleteRequest
    {
        [ProtoMember(1)]
        public DFileSystemPath FileSystemPath { get; set; }
    }

    [ProtoContract]
    public sealed class DDirectoryCreateRequest
    {
        [ProtoMember(1)]
        public DFileSystemPath FileSystemPath { get; set; }
    }

    [ProtoContract]
    public sealed class DDirectoryCreateResponse
    {
    }

    [ProtoContract]
    public sealed class DFreeSpaceRequest
    {
        [ProtoMember(1)]
        public DFileSystemPath FileSystemPath { get; set; }
    }

    /// <summary>
    /// A 64-bit count, so sizes beyond the int range fit. This contract does not state the unit.
    /// </summary>
    [ProtoContract]
    public sealed class DFreeSpaceResponse
    {
        [ProtoMember(1)]
        public long FreeSpace { get; set; }
    }

    [ProtoContract]
    public sealed class DParentDirectoryRequest
    {
        [ProtoMember(1)]
        public DFileSystemPath FileSystemPath { get; set; }
    }

    [ProtoContract]
    public sealed class DParentDirectoryResponse
    {
        [ProtoMember(1)]
        public DFileSystemPath FileSystemPath { get; set; }
    }

    [ProtoContract]
    public sealed class DDatabaseStateUpdateRequest
    {
        [ProtoMember(1)]
        public DDatabaseRequest Database { get; set; }

        [ProtoMember(2)]
        public DatabaseState State { get; set; }
    }

    [ProtoContract]
    public sealed class DDatabaseStateUpdateResponse
    {
    }

    [ProtoContract]
    public sealed class DAttributesReindexRequest
    {
        [ProtoMember(1)]
        public DDatabaseRequest Database { get; set; }
    }

    [ProtoContract]
    public sealed class DAttributesReindexResponse
    {
    }

    /// <summary>
    /// Both the old and the new name travel as DDatabaseRequest at tags 1 and 2, not as plain
    /// strings.
    /// </summary>
    [ProtoContract]
    public sealed class DDatabaseRenameRequest
    {
        [ProtoMember(1)]
        public DDatabaseRequest OldDatabase { get; set; }

        [ProtoMember(2)]
        public DDatabaseRequest NewDatabase { get; set; }
    }

    [ProtoContract]
    public sealed class DDatabaseRenameResponse
    {
    }

    #endregion
}
