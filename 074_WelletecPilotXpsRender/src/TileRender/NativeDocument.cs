/*
 * Owns a native document handle, the pinned buffer holding the document data and an array of page
 * slots. Dispose frees the buffer handle, closes each page that has a pointer, drops the page
 * array, then closes the document and zeroes DocPtr.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;

namespace Welletec.Pilot.XpsRender.TileRender
{
    internal class NativeDocument : IDisposable
    {
        private GCHandle _dataBufferHandle;
        public NativePage[] Pages { get; private set; }
        public IntPtr DocPtr { get; private set; }

        public NativeDocument(IntPtr docNativePtr, int pageCount, GCHandle dataHandle)
        {
            _dataBufferHandle = dataHandle;
            DocPtr = docNativePtr;
            Pages = new NativePage[pageCount];
        }

        public void Dispose()
        {
            // The pinned buffer is released before the zero check, so it is freed even when DocPtr
            // is already zero.
            _dataBufferHandle.Free();

            if (DocPtr == IntPtr.Zero)
                return;
            var openPages = Pages.Where(page => page.PagePtr != IntPtr.Zero);
            foreach (var tilePage in openPages)
            {
                try
                {
                    // A failure while closing one page is swallowed, so the remaining pages and
                    // the document still get closed.
                    RenderLibrary.close_page(DocPtr, tilePage.PagePtr);
                }
                catch
                {
                }
            }
            Pages = null;
            try
            {
                RenderLibrary.close_document(DocPtr);
            }
            finally
            {
                // DocPtr is zeroed even if close_document throws, so the instance never keeps a
                // handle after the close attempt.
                DocPtr = IntPtr.Zero;
            }
        }
    }
    
}
