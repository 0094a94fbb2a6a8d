/*
 * Ties native memory to disposable objects. NativePointerHandle frees a native byte array and
 * UnmanagedStringHolder frees a UTF-16 copy of a string made with StringToHGlobalUni, each when
 * disposed or finalized. marshal_context keeps such objects in a clean-up list and disposes them
 * only when it is explicitly disposed.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace msclr
{
	internal struct _detail_class
	{
		public static string _safe_true = dummy_struct.dummy_string;
		public static string _safe_false = null;

		public struct dummy_struct
		{
			public static readonly string dummy_string = "";
		}
	}
}

namespace msclr.interop
{
	internal class context_node_base
	{
		public static bool _Needs_Context = true;
	}

	internal unsafe class NativePointerHandle : context_node_base, IDisposable
	{
		private sbyte* _ptr;

		~NativePointerHandle()
		{
			Dispose(false);
		}

		protected virtual void Dispose(bool disposing)
		{
			NativeMethods.DeleteArray(_ptr);
			GC.KeepAlive(this);
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
			GC.KeepAlive(this);
		}
	}

	internal unsafe class UnmanagedStringHolder : context_node_base, IDisposable
	{
		private IntPtr _ip;

		/// <summary>
		/// Writes the new buffer's address into the caller's pointer; that address is valid only
		/// until this holder is disposed or finalized.
		/// </summary>
		public UnmanagedStringHolder(char** toObject, string fromObject)
		{
			// A null string gives IntPtr.Zero, which FreeString then skips.
			IntPtr buffer = Marshal.StringToHGlobalUni(fromObject);
			_ip = buffer;
			*toObject = (char*)_ip.ToPointer();
			GC.KeepAlive(this);
		}

		~UnmanagedStringHolder()
		{
			Dispose(false);
		}

		private void FreeString()
		{
			if (_ip != IntPtr.Zero)
			{
				Marshal.FreeHGlobal(_ip);
			}
			GC.KeepAlive(this);
		}

		protected virtual void Dispose(bool disposing)
		{
			FreeString();
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
			GC.KeepAlive(this);
		}
	}

	internal class marshal_context : IDisposable
	{
		internal readonly LinkedList<object> _clean_up_list = new LinkedList<object>();

		private void CleanUp()
		{
			// Items are disposed from first to last; entries that are not IDisposable are skipped.
			foreach (object item in _clean_up_list)
			{
				var disposable = item as IDisposable;
				if (disposable != null)
				{
					disposable.Dispose();
				}
			}
			GC.KeepAlive(this);
		}

		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				CleanUp();
			}
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
			GC.KeepAlive(this);
		}
	}
}
