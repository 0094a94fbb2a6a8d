/*
 * Windows network management P/Invoke for enumerating servers and shares. A caller gets a
 * system-allocated buffer and an entry count, reads the entries with these structs, then releases
 * the buffer with NetApiBufferFree.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;

namespace Welletec.Pilot.Core.WinAPI
{
    public static class NetApi32
    {
        public const int NO_ERROR = 0;
        public const int ERROR_ACCESS_DENIED = 5;

        /// <summary>
        /// Returns a Win32 status such as NO_ERROR or ERROR_ACCESS_DENIED instead of throwing; a
        /// preferred max length of -1 requests all entries.
        /// </summary>
        [DllImport("Netapi32", CharSet = CharSet.Auto, SetLastError = true), SuppressUnmanagedCodeSecurity]
        public static extern int NetServerEnum(string serverName, int dwLevel, ref nint pBuf, int dwPrefMaxLen,
            out int dwEntriesRead, out int dwTotalEntries, int dwServerType, string domain, out int dwResumeHandle);

        [DllImport("netapi32", CharSet = CharSet.Unicode)]
        public static extern int NetShareEnum(string lpServerName, int dwLevel, out nint lpBuffer, int dwPrefMaxLen, out int entriesRead,
                                              out int totalEntries, ref int hResume);

        [DllImport("Netapi32", SetLastError = true)]
        [SuppressUnmanagedCodeSecurity]
        public static extern int NetApiBufferFree(nint pBuf);

        /// <summary>
        /// No StructLayout is given: structs are sequential by default, and LPWStr marshals the
        /// name as UTF-16 whatever the default char set.
        /// </summary>
        public struct ServerInfo
        {
            public int platformId;

            [MarshalAs(UnmanagedType.LPWStr)]
            public string name;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct ShareInfo1
        {
			[MarshalAs(UnmanagedType.LPWStr)]
			public string NetName;
			public ShareType ShareType;
			[MarshalAs(UnmanagedType.LPWStr)]
			public string Remark;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct ShareInfo2
        {
			[MarshalAs(UnmanagedType.LPWStr)]
			public string NetName;
			public ShareType ShareType;
			[MarshalAs(UnmanagedType.LPWStr)]
			public string Remark;
			public int Permissions;
			public int MaxUsers;
			public int CurrentUsers;
			[MarshalAs(UnmanagedType.LPWStr)]
			public string Path;
			[MarshalAs(UnmanagedType.LPWStr)]
			public string Password;
        }

		/// <summary>
		/// Values 0 to 3 are a plain code, not bits: Ipc equals Printer | Device, and HasFlag(Disk)
		/// is always true. Only Special is a real bit, set on top of the code.
		/// </summary>
		[Flags]
		public enum ShareType : int
		{
			Disk = 0,
			Printer = 1,
			Device = 2,
			Ipc = 3,
			Special = unchecked((int)0x80000000),
		}
    }
}
