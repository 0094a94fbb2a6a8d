using System;
using System.Runtime.InteropServices;

namespace Welletec.Pilot.Client.WinAPI
{
	/// <summary>
	/// P/Invoke declarations for user32.dll: window parenting and placement (the hosted PDF viewer's
	/// window) and system-wide hot keys; the numeric values must match what User32.dll expects.
	/// </summary>
	public static class User32
	{
		/// <summary>
		/// SetWindowPos flags (SWP_*).
		/// </summary>
		[Flags]
		public enum Swp : uint
		{
			Nozorder = 0x0004,
			Noactivate = 0x0010
		}

		[DllImport("user32.dll", SetLastError = true)]
		public static extern IntPtr SetParent(IntPtr hWndChild, IntPtr hWndNewParent);

		[DllImport("user32.dll", SetLastError = true)]
		[return: MarshalAs(UnmanagedType.Bool)]
		public static extern bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int x, int y, int cx, int cy, Swp uFlags);

		[DllImport("user32.dll", SetLastError = true)]
		[return: MarshalAs(UnmanagedType.Bool)]
		public static extern bool RegisterHotKey(IntPtr hWnd, int id, int fsModifiers, uint vk);

		[DllImport("user32.dll", SetLastError = true)]
		[return: MarshalAs(UnmanagedType.Bool)]
		public static extern bool UnregisterHotKey(IntPtr hWnd, int id);
	}
}
