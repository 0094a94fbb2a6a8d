/*
 * Copies a string as UTF-8 into unmanaged memory followed by a zero byte, giving native calls a C
 * string at Address until Dispose or the finalizer frees it.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Welletec.Pilot.XpsRender.TileRender
{
    internal class Utf8EncodedString : IDisposable
    {
        bool _isDisposed;

        public IntPtr Address { get; }

        public Utf8EncodedString(string text)
        {
            var content = Encoding.UTF8.GetBytes(text);
            // The extra byte holds the terminator, so an empty string gets a single zero byte.
            var address = Marshal.AllocHGlobal(content.Length + 1);

            Marshal.Copy(content, 0, address, content.Length);
            Marshal.WriteByte(address, content.Length, 0);

            Address = address;
        }

        protected virtual void Dispose(bool disposing)
        {
            // The flag stops a second Dispose, or a later finalizer run, from freeing the same
            // block twice.
            if (!_isDisposed)
            {
                Marshal.FreeHGlobal(Address);
                _isDisposed = true;
            }
        }

        ~Utf8EncodedString()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
