/*
 * Reports whether a file needs a password by opening it natively with the given password and
 * reading the flag the library sets. The whole file is read into a pinned buffer. Any read or
 * native failure yields false. The finally block closes an opened document and frees both pinned
 * handles.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace Welletec.Pilot.XpsRender.TileRender
{
    // Открывает файл с диска и сообщает, требует ли документ пароль.
    public static class PdfPassword
    {
        public static bool IsRequired(string filePath, string password)
        {
            byte[] data;
            try
            {
                data = File.ReadAllBytes(filePath);
            }
            catch (Exception)
            {
                return false;
            }

            var errorBuffer = new byte[256];
            var errorHandle = GCHandle.Alloc(errorBuffer, GCHandleType.Pinned);
            var dataHandle = GCHandle.Alloc(data, GCHandleType.Pinned);
            IntPtr doc = IntPtr.Zero;
            try
            {
                var _ = 0;
                var requirePassword = 0;
                // A null password is passed as a null pointer rather than an empty string, and the
                // using block disposes the encoded string right after the open call.
                using (var pass = new Utf8EncodedString(password ?? string.Empty))
                {
                    doc = RenderLibrary.open_protected_document_with_stream(dataHandle.AddrOfPinnedObject(),
                        data.Length, ref _, DocumentKindHelper.FromFileName(filePath),
                        password == null ? IntPtr.Zero : pass.Address, ref requirePassword,
                        errorHandle.AddrOfPinnedObject(), errorBuffer.Length);
                }

                // The flag alone is the answer, so a document that opened anyway is only closed in
                // the finally block.
                return requirePassword != 0;
            }
            catch (Exception)
            {
                return false;
            }
            finally
            {
                if (doc != IntPtr.Zero)
                    RenderLibrary.close_document(doc);
                dataHandle.Free();
                errorHandle.Free();
            }
        }
    }
}
