/*
 * Declares native Shell32 entry points, constants, flag enums and marshalled structures for the
 * folder-browse dialog, the shell allocator and shell change notifications. The static constructor
 * picks the set-selection message number that matches the process's default character size, so
 * callers can send BffmSetselection without choosing between the A and W codes themselves.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;

namespace Welletec.Pilot.Client.WinAPI
{
	public static class Shell32
	{
		/// <summary>
		/// Assigned once in the static constructor to either BFFM_SETSELECTIONA or
		/// BFFM_SETSELECTIONW.
		/// </summary>
		public static uint BffmSetselection;

		public const int BFFM_INITIALIZED = 1;

		public const int BFFM_SELCHANGED = 2;

		public const int BFFM_SETSELECTIONA = 1126;

		public const int BFFM_SETSELECTIONW = 1127;

		public const int BFFM_ENABLEOK = 1125;

		/// <summary>
		/// Bits combined into Browseinfo.ulFlags.
		/// </summary>
		[Flags]
		public enum BffStyles
		{
			RestrictToFilesystem = 1,
			RestrictToDomain = 2,
			NewDialogStyle = 64
		}

		/// <summary>
		/// Values 0 to 6 are type codes that say how dwItem1 and dwItem2 are read, not single bits;
		/// only one is used, optionally ORed with one of the flush bits.
		/// </summary>
		[Flags]
		public enum HChangeNotifyFlags
		{
			ShcnfDword = 3,
			ShcnfIdlist = 0,
			ShcnfPatha = 1,
			ShcnfPathw = 5,
			ShcnfPrintera = 2,
			ShcnfPrinterw = 6,
			ShcnfFlush = 4096,
			ShcnfFlushnowait = 8192
		}

		/// <summary>
		/// ShcneAllevents sets every bit below the sign bit, so it covers all the single events
		/// listed here.
		/// </summary>
		[Flags]
		public enum HChangeNotifyEventId
		{
			ShcneAllevents = 2147483647,
			ShcneAssocchanged = 134217728,
			ShcneAttributes = 2048,
			ShcneCreate = 2,
			ShcneDelete = 4,
			ShcneDriveadd = 256,
			ShcneDriveaddgui = 65536,
			ShcneDriveremoved = 128,
			ShcneExtendedEvent = 67108864,
			ShcneFreespace = 262144,
			ShcneMediainserted = 32,
			ShcneMediaremoved = 64,
			ShcneMkdir = 8,
			ShcneNetshare = 512,
			ShcneNetunshare = 1024,
			ShcneRenamefolder = 131072,
			ShcneRenameitem = 1,
			ShcneRmdir = 16,
			ShcneServerdisconnect = 16384,
			ShcneUpdatedir = 4096,
			ShcneUpdateimage = 32768,
			ShcneUpdateitem = 8192
		}

		/// <summary>
		/// Sequential layout keeps the fields in the order the native browse-info structure
		/// expects; reordering them breaks the call.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, Pack = 8)]
		public struct Browseinfo
		{
			public IntPtr hwndOwner;

			public IntPtr pidlRoot;

			public IntPtr pszDisplayName;

			[MarshalAs(UnmanagedType.LPTStr)]
			public string lpszTitle;

			public int ulFlags;

			/// <summary>
			/// Marshalled as a native function pointer; the delegate must stay referenced for as
			/// long as the dialog can call it.
			/// </summary>
			[MarshalAs(UnmanagedType.FunctionPtr)]
			public Bffcallback lpfn;

			public IntPtr lParam;

			public int iImage;
		}

		/// <summary>
		/// COM interface on IUnknown; the methods are declared in vtable order, and PreserveSig
		/// returns raw results instead of turning HRESULTs into exceptions.
		/// </summary>
		[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
		[Guid("00000002-0000-0000-C000-000000000046")]
		public interface IMalloc
		{
			[MethodImpl(MethodImplOptions.PreserveSig)]
			IntPtr Alloc([In] int cb);

			[MethodImpl(MethodImplOptions.PreserveSig)]
			IntPtr Realloc([In] IntPtr pv, [In] int cb);

			[MethodImpl(MethodImplOptions.PreserveSig)]
			void Free([In] IntPtr pv);

			[MethodImpl(MethodImplOptions.PreserveSig)]
			int GetSize([In] IntPtr pv);

			[MethodImpl(MethodImplOptions.PreserveSig)]
			int DidAlloc(IntPtr pv);

			[MethodImpl(MethodImplOptions.PreserveSig)]
			void HeapMinimize();
		}

		public delegate int Bffcallback(IntPtr hwnd, uint uMsg, IntPtr lParam, IntPtr lpData);

		[DllImport("Shell32.DLL", EntryPoint = "SHGetMalloc")]
		public static extern int SHGetMalloc(out IMalloc ppMalloc);

		[DllImport("Shell32.DLL", EntryPoint = "SHGetSpecialFolderLocation")]
		public static extern int SHGetSpecialFolderLocation(IntPtr hwndOwner, int nFolder, out IntPtr ppidl);

		/// <summary>
		/// Writes the path into a caller-supplied StringBuilder, which needs enough capacity for a
		/// full path.
		/// </summary>
		[DllImport("Shell32.DLL", EntryPoint = "SHGetPathFromIDList")]
		public static extern int SHGetPathFromIDList(IntPtr pidl, StringBuilder path);

		/// <summary>
		/// Same native entry point as the StringBuilder overload, but writes into a raw buffer
		/// pointer owned by the caller.
		/// </summary>
		[DllImport("Shell32.DLL", EntryPoint = "SHGetPathFromIDList")]
		public static extern bool SHGetPathFromIDList(IntPtr pidl, IntPtr pszPath);

		/// <summary>
		/// CharSet.Auto selects the A or W export, matching how lpszTitle is marshalled as LPTStr.
		/// </summary>
		[DllImport("Shell32.DLL", CharSet = CharSet.Auto, EntryPoint = "SHBrowseForFolder")]
		public static extern IntPtr SHBrowseForFolder(ref Browseinfo bi);

		[DllImport("shell32.dll", EntryPoint = "SHChangeNotify")]
		public static extern void SHChangeNotify(HChangeNotifyEventId wEventId, HChangeNotifyFlags uFlags, IntPtr dwItem1, IntPtr dwItem2);

		/// <summary>
		/// A default character size of 1 means the ANSI code 1126 is used; otherwise the Unicode
		/// code 1127.
		/// </summary>
		static Shell32()
		{
			if (Marshal.SystemDefaultCharSize == 1)
			{
				BffmSetselection = 1126u;
			}
			else
			{
				BffmSetselection = 1127u;
			}
		}
	}
}
