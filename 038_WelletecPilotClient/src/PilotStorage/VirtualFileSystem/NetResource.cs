/*
 * Managed mirror of the Win32 NETRESOURCE structure and its flag enums, for passing network
 * resource descriptions to Windows networking calls through P/Invoke.
 */
using System.Runtime.InteropServices;

namespace Welletec.Pilot.Client.PilotStorage.VirtualFileSystem
{
    public enum ResourceType : uint
    {
        ResourcetypeAny = 0x00000000,
        ResourcetypeDisk = 0x00000001,
        ResourcetypePrint = 0x00000002,
        ResourcetypeReserved = 0x00000008
    }

    public enum ResourceScope : uint
    {
        ResourceConnected = 0x00000001,
        ResourceGlobalnet = 0x00000002,
        ResourceRemembered = 0x00000003,
        ResourceRecent = 0x00000004,
        ResourceContext = 0x00000005
    }
    public enum ResourceUsage : uint
    {
        ResourceusageConnectable = 0x00000001,
        ResourceusageContainer = 0x00000002,
        ResourceusageNolocaldevice = 0x00000004,
        ResourceusageSibling = 0x00000008,
        ResourceusageAttached = 0x00000010,
        /// <summary>
        /// Combines three flags: 0x1 | 0x2 | 0x10 = 0x13; Nolocaldevice and Sibling are left out.
        /// </summary>
        ResourceusageAll = ResourceusageConnectable | ResourceusageContainer | ResourceusageAttached,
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
    /// Field order must match the native layout, since a C# struct is marshalled sequentially by
    /// default; reordering or inserting fields would shift what the native side reads.
    /// </summary>
    public struct NetResource
    {
        public ResourceScope dwScope;
        public ResourceType dwType;
        public ResourceDisplaytype dwDisplayType;
        public ResourceUsage dwUsage;
        /// <summary>
        /// Each string is passed as a pointer to a null-terminated string whose character width
        /// follows the marshalling character set.
        /// </summary>
        [MarshalAs(UnmanagedType.LPTStr)]
        public string lpLocalName;
        [MarshalAs(UnmanagedType.LPTStr)]
        public string lpRemoteName;
        [MarshalAs(UnmanagedType.LPTStr)]
        public string lpComment;
        [MarshalAs(UnmanagedType.LPTStr)]
        public string lpProvider;
    }
}
