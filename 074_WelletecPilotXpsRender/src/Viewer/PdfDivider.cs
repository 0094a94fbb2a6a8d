/*
 * Produces an empty XPS from a PDF. It opens the original PDF through the native render library,
 * reads every page's size, and writes an XPS with blank pages of those sizes into the document
 * context. It then raises DivideCompleted. The work runs on a thread-pool task whose two
 * continuations report success or failure. Clear cancels a shared token that both continuations
 * check before raising DivideCompleted. Division by render mode is rejected, so CreateEmptyXps is
 * the working path.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using Welletec.Pilot.Common;
using Welletec.Pilot.XpsRender.BarcodeLabels;
using Welletec.Pilot.XpsRender.Tools;
using Welletec.Pilot.XpsRender.Properties;
using Welletec.Pilot.XpsRender.TileRender;
using DocumentContext = Welletec.Pilot.XpsRender.Tools.DocumentContext;
using Task = System.Threading.Tasks.Task;
using CancellationTokenSource = System.Threading.CancellationTokenSource;

namespace Welletec.Pilot.XpsRender.Viewer
{
    public class PdfDivider : IXpsDivider
    {
        private readonly DocumentContext _context;
        private readonly IContextThreadDispatcher _dispatcher;
        private readonly CancellationTokenSource _dividerCancellationTokenSource;
        private readonly string _password;
        /// <summary>
        /// True when the context already holds a text-only stream; this is checked once, at
        /// construction.
        /// </summary>
        public bool IsDivided { get; private set; }
        public event EventHandler<DivisionCompletedEventArgs> DivideCompleted;

        public void Clear()
        {
            // After this, pending continuations of CreateEmptyXps skip raising DivideCompleted.
            _dividerCancellationTokenSource.Cancel();
        }

        /// <param name="password">
        /// The user password of the password-protected PDF; <c>null</c> when the document is not
        /// protected.
        /// </param>
        public PdfDivider(DocumentContext context, IContextThreadDispatcher dispatcher, string password = null)
        {
            _context = context;
            _dispatcher = dispatcher;
            _password = password;
            IsDivided = context.StreamExists(DocumentUsageArea.TextOnly);
            _dividerCancellationTokenSource = new CancellationTokenSource();
        }
        
        public void DivideProcess(RenderMode renderMode, Action<Task> loadingCallback = null)
        {
            // Every render mode is rejected for PDF input.
            throw new NotSupportedException("only Turbo mode is supported for PDF");
        }

        public void CreateEmptyXps(Action<Task> loadingCallback = null)
        {
            var emptyXpsCreationTask = Task.Run(() =>
            {
                _context.AbandonStream(DocumentUsageArea.Empty);
                var outputStream = _context.CreateStream(DocumentUsageArea.Empty);
                using (var emptyXps = GetEmptyXpsStreamFromPdf())
                {
                    emptyXps.CopyTo(outputStream);
                    // Register is called only after the full copy, so the stream is registered
                    // with its complete content.
                    outputStream.Register();
                }
            });
            // Success path: it is registered with the divider token, so it does not run if Clear
            // came first. The inner check also covers later cancellation and a faulted task.
            emptyXpsCreationTask.ContinueWith(polled =>
            {
                if (_dividerCancellationTokenSource.Token.IsCancellationRequested || polled.Status == TaskStatus.Faulted)
                {
                    return;
                }

                DivideComplete(false, loadingCallback);
            }, _dividerCancellationTokenSource.Token);
            // Failure path, faulted task only: it raises an error completion, then throws the
            // wrapped inner exception through the dispatcher's Invoke instead of on the task.
            emptyXpsCreationTask.ContinueWith(exception =>
            {
                if (exception.Exception?.InnerException != null && !_dividerCancellationTokenSource.IsCancellationRequested)
                {
                    DivideComplete(true, loadingCallback);
                    _dispatcher.Invoke(() =>
                    {
                        throw new Exception(Resources.ErrorOpeningFile, exception.Exception.InnerException);
                    });
                }
            }, TaskContinuationOptions.OnlyOnFaulted);
        }

        private Stream GetEmptyXpsStreamFromPdf()
        {
            // When the Original-area stream is missing, GetPageSizes yields no sizes and the XPS
            // is built from an empty list.
            var pdfStream = _context.GetStream(DocumentUsageArea.Original);
            return XpsWriter.GetEmptyXps(GetPageSizes(pdfStream));
        }

        /// <summary>
        /// Opens the PDF from memory in the native library and asks for each page's width and
        /// height in page order; a null stream gives an empty list.
        /// </summary>
        private List<Size> GetPageSizes(Stream pdfStream)
        {
            if (pdfStream == null)
            {
                return new List<Size>();
            }

            var errorBuffer = new byte[256];
            // The error buffer and the PDF bytes are pinned so the native code gets fixed
            // addresses; both pins are released in finally.
            var errorBufferHandle = GCHandle.Alloc(errorBuffer, GCHandleType.Pinned);
            var dataBytes = IoUtils.StreamToByteArray(pdfStream);
            var dataHandle = GCHandle.Alloc(dataBytes, GCHandleType.Pinned);
            var handle = IntPtr.Zero;

            try
            {
                var pageCount = 0;
                var requiredPasswordErrorCode = 0;
                // A null password passes a null pointer. Otherwise the address of the UTF-8 copy
                // is passed, and the copy is released right after opening.
                using (var encodedPassword = new Utf8EncodedString(_password ?? string.Empty))
                {
                    handle = RenderLibrary.open_protected_document_with_stream(
                        dataHandle.AddrOfPinnedObject(), dataBytes.Length, ref pageCount, DocumentKind.Pdf,
                        _password == null ? IntPtr.Zero : encodedPassword.Address, ref requiredPasswordErrorCode,
                        errorBufferHandle.AddrOfPinnedObject(), errorBuffer.Length);
                }

                // This is checked before the handle, so a password problem becomes
                // DocumentPasswordException rather than a generic initialization failure.
                if (requiredPasswordErrorCode != 0)
                {
                    throw new DocumentPasswordException(Resources.RdrPasswordRequired);
                }

                if (handle == IntPtr.Zero)
                {
                    // The native message fills the 256-byte buffer; trailing NUL padding is
                    // trimmed.
                    var details = Encoding.UTF8.GetString(errorBuffer).TrimEnd('\0');
                    throw new RenderException(Resources.RdrInitializationFailed + ": " + details);
                }

                // A document that opens with zero pages is still treated as an initialization
                // failure.
                if (pageCount == 0)
                {
                    throw new RenderException(Resources.RdrInitializationFailed);
                }

                var pageSizes = new List<Size>(pageCount);
                for (var pageIndex = 0; pageIndex < pageCount; pageIndex++)
                {
                    var width = 0;
                    var height = 0;
                    RenderLibrary.load_page_size(handle, pageIndex, ref width, ref height,
                        errorBufferHandle.AddrOfPinnedObject(), errorBuffer.Length);
                    pageSizes.Add(new Size(width, height));
                }

                return pageSizes;
            }
            catch (RenderException)
            {
                // RenderException passes through unchanged; any other exception is wrapped with
                // the initialization message.
                throw;
            }
            catch (Exception ex)
            {
                throw new RenderException(Resources.RdrInitializationFailed, ex);
            }
            finally
            {
                // The native document is closed only if it was opened, and the pins are freed on
                // every path.
                if (handle != IntPtr.Zero)
                {
                    RenderLibrary.close_document(handle);
                }

                dataHandle.Free();
                errorBufferHandle.Free();
            }
        }

        private void DivideComplete(bool hasError, Action<Task> loadingCallback)
        {
            // The callback travels with the event args, so subscribers receive it alongside the
            // error flag.
            DivideCompleted?.Invoke(this, new DivisionCompletedEventArgs(hasError) { LoadingCallback = loadingCallback });
        }
    }
}
