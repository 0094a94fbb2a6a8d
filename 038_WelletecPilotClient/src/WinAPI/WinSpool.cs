using System;
using System.Runtime.InteropServices;

namespace Welletec.Pilot.Client.WinAPI
{
	/// <summary>
	/// P/Invoke declarations for the print spooler's job change notifications (winspool.drv), as
	/// PrinterMonitor reads them; the printer is opened through the ANSI entry point, so the
	/// strings in the notification data are ANSI.
	/// </summary>
	public static class WinSpool
	{
		public const int PRINTER_ACCESS_USE = 0x00000008;

		public const int PRINTER_CHANGE_ADD_JOB = 0x00000100;
		public const int PRINTER_CHANGE_SET_JOB = 0x00000200;
		public const int PRINTER_CHANGE_DELETE_JOB = 0x00000400;
		public const int PRINTER_CHANGE_WRITE_JOB = 0x00000800;

		public const int JOB_NOTIFY_TYPE = 0x01;

		public const int JOB_NOTIFY_FIELD_MACHINE_NAME = 0x01;
		public const int JOB_NOTIFY_FIELD_USER_NAME = 0x03;
		public const int JOB_NOTIFY_FIELD_STATUS = 0x0A;
		public const int JOB_NOTIFY_FIELD_DOCUMENT = 0x0D;

		[StructLayout(LayoutKind.Sequential)]
		public class PRINTER_DEFAULTS
		{
			public IntPtr pDatatype;
			public IntPtr pDevMode;
			public int DesiredAccess;
		}

		[StructLayout(LayoutKind.Sequential)]
		public struct PRINTER_NOTIFY_OPTIONS_TYPE
		{
			public short Type;
			public short Reserved0;
			public int Reserved1;
			public int Reserved2;
			public int Count;
			public IntPtr pFields;
		}

		/// <summary>
		/// Asks for the job fields PrinterMonitor reads: machine, user, document and status. The
		/// field list and the type record live in unmanaged memory for the object's lifetime.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		public class PRINTER_NOTIFY_OPTIONS
		{
			private static readonly short[] JobFields =
			{
				JOB_NOTIFY_FIELD_MACHINE_NAME, JOB_NOTIFY_FIELD_USER_NAME, JOB_NOTIFY_FIELD_DOCUMENT, JOB_NOTIFY_FIELD_STATUS
			};

			public int Version = 2;
			public int Flags;
			public int Count = 1;
			public IntPtr pTypes;

			public PRINTER_NOTIFY_OPTIONS()
			{
				var fields = Marshal.AllocHGlobal(sizeof(short) * JobFields.Length);
				Marshal.Copy(JobFields, 0, fields, JobFields.Length);
				var type = new PRINTER_NOTIFY_OPTIONS_TYPE
				{
					Type = JOB_NOTIFY_TYPE,
					Count = JobFields.Length,
					pFields = fields
				};
				pTypes = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(PRINTER_NOTIFY_OPTIONS_TYPE)));
				Marshal.StructureToPtr(type, pTypes, false);
			}

			~PRINTER_NOTIFY_OPTIONS()
			{
				if (pTypes == IntPtr.Zero)
					return;
				var type = (PRINTER_NOTIFY_OPTIONS_TYPE)Marshal.PtrToStructure(pTypes, typeof(PRINTER_NOTIFY_OPTIONS_TYPE));
				Marshal.FreeHGlobal(type.pFields);
				Marshal.FreeHGlobal(pTypes);
				pTypes = IntPtr.Zero;
			}
		}

		[StructLayout(LayoutKind.Sequential)]
		public struct NOTIFY_DATA_BUFFER
		{
			public uint cbBuf;
			public IntPtr pBuf;
		}

		/// <summary>
		/// The union of a notification record: two numbers (adwData) or a buffer (Data).
		/// </summary>
		[StructLayout(LayoutKind.Explicit)]
		public struct NOTIFY_DATA
		{
			[FieldOffset(0)]
			public NOTIFY_DATA_BUFFER Data;
			[FieldOffset(0)]
			private uint _dw0;
			[FieldOffset(4)]
			private uint _dw1;

			public uint[] adwData => new[] { _dw0, _dw1 };
		}

		[StructLayout(LayoutKind.Sequential)]
		public struct PRINTER_NOTIFY_INFO_DATA
		{
			public ushort Type;
			public ushort Field;
			public uint Reserved;
			public uint Id;
			public NOTIFY_DATA NotifyData;
		}

		/// <summary>
		/// The header of the spooler's notification buffer; Count records follow inline from aData.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		public struct PRINTER_NOTIFY_INFO
		{
			public uint Version;
			public uint Flags;
			public uint Count;
			public PRINTER_NOTIFY_INFO_DATA aData;
		}

		[DllImport("winspool.drv", EntryPoint = "OpenPrinterA", CharSet = CharSet.Ansi, SetLastError = true)]
		public static extern bool OpenPrinter(string pPrinterName, ref IntPtr phPrinter, PRINTER_DEFAULTS pDefault);

		[DllImport("winspool.drv", SetLastError = true)]
		public static extern bool ClosePrinter(IntPtr hPrinter);

		[DllImport("winspool.drv", SetLastError = true)]
		public static extern IntPtr FindFirstPrinterChangeNotification(IntPtr hPrinter, int fdwFilter, int fdwOptions, PRINTER_NOTIFY_OPTIONS pPrinterNotifyOptions);

		[DllImport("winspool.drv", SetLastError = true)]
		public static extern bool FindNextPrinterChangeNotification(IntPtr hChange, out int pdwChange, PRINTER_NOTIFY_OPTIONS pPrinterNotifyOptions, out IntPtr ppPrinterNotifyInfo);

		[DllImport("winspool.drv", SetLastError = true)]
		public static extern bool FindClosePrinterChangeNotification(IntPtr hChange);

		[DllImport("winspool.drv", SetLastError = true)]
		public static extern bool FreePrinterNotifyInfo(IntPtr pPrinterNotifyInfo);
	}
}
