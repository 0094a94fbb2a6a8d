/*
 * Managed mirror of the Win32 NETRESOURCE structure and its RESOURCE* constants, for passing to
 * WNet network-connection functions through P/Invoke. Enum values must equal the native constants,
 * and struct fields must keep native order, because both are marshalled as they stand.
 */
using System.Runtime.InteropServices;

namespace Welletec.Pilot.Client.ProjectFiles.VirtualFileSystem
{
    public enum ResourceUsage : uint
    {
        ResourceusageConnectable = 0x00000001,
        ResourceusageContainer = 0x00000002,
        ResourceusageNolocaldevice = 0x00000004,
        ResourceusageSibling = 0x00000008,
        ResourceusageAttached = 0x00000010,
        /// <summary>
        /// 0x1 | 0x2 | 0x10 = 0x13; NoLocalDevice and Sibling are excluded.
        /// </summary>
        ResourceusageAll = (ResourceusageConnectable | ResourceusageContainer | ResourceusageAttached),
    }

    public enum ResourceScope : uint
    {
        /// <summary>
        /// Numbering starts at 1, so the implicit members following it are 2 through 5.
        /// </summary>
        ResourceConnected = 1,
        ResourceGlobalnet,
        ResourceRemembered,
        ResourceRecent,
        ResourceContext
    }

    public enum ResourceType : uint
    {
        ResourcetypeAny = 0x00000000,
        ResourcetypeDisk = 0x00000001,
        ResourcetypePrint = 0x00000002,
        ResourcetypeReserved = 0x00000008,
    }

    public enum ResourceDisplaytype : uint
    {
        ResourcedisplaytypeGeneric = 0x00000000,
        ResourcedisplaytypeDomain = 0x00000001,
        ResourcedisplaytypeServer = 0x00000002,
        ResourcedisplaytypeShare = 0x00000003,
        ResourcedisplaytypeFile = 0x00000004,
        ResourcedisplaytypeGroup = 0x00000005,
        ResourcedisplaytypeNetwork = 0x00000006,
        ResourcedisplaytypeRoot = 0x00000007,
        ResourcedisplaytypeShareadmin = 0x00000008,
        ResourcedisplaytypeDirectory = 0x00000009,
        ResourcedisplaytypeTree = 0x0000000a,
        ResourcedisplaytypeNdscontainer = 0x0000000b
    }

    /// <summary>
    /// A C# struct has sequential layout by default, so declaration order is the marshalled order;
    /// reordering fields breaks interop.
    /// </summary>
    public struct NetResource
    {
        #region Field

        public ResourceScope dwScope;
        public ResourceType dwType;
        public ResourceDisplaytype dwDisplayType;
        public ResourceUsage dwUsage;
        /// <summary>
        /// Marshalled as a pointer to a null-terminated string in the platform character set; the
        /// same applies to the three strings below.
        /// </summary>
        [MarshalAs(UnmanagedType.LPTStr)]
        public string lpLocalName;
        [MarshalAs(UnmanagedType.LPTStr)]
        public string lpRemoteName;
        [MarshalAs(UnmanagedType.LPTStr)]
        public string lpComment;
        [MarshalAs(UnmanagedType.LPTStr)]
        public string lpProvider;

        #endregion
    }
}
