/*
 * Invokes a native action by passing the first 8 bytes of its record as a long, and releases the
 * action on Dispose or finalization.
 */
using System;

namespace RendererCLI
{
	internal unsafe partial class ActionBridge : IDisposable
	{
		private std.LongRecord16D* m_action;

		~ActionBridge()
		{
			Dispose(false);
		}

		public void Invoke()
		{
			NativeMethods.InvokeAction(*(long*)m_action);
			GC.KeepAlive(this);
		}

		protected virtual void Dispose(bool disposing)
		{
			ReleaseAction();
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
			GC.KeepAlive(this);
		}
	}
}
