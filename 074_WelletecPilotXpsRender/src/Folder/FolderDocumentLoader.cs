/*
 * Builds a FolderDocument from a folder tree in two steps. EnumerateDocuments walks the folder
 * recursively and lists XPS- or PDF-like files. Load then opens each listed file through the
 * native render library to read its page sizes and outline. Parts get consecutive global page
 * offsets, so a file that fails to open is skipped without leaving a gap. Load reports progress
 * after each file, honours a cancellation token, and may ask the caller whether to continue every
 * PAGES_BETWEEN_QUESTIONS pages.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using Welletec.Pilot.Common;
using Welletec.Pilot.Common.Utils;
using Welletec.Pilot.XpsRender.TileRender;

namespace Welletec.Pilot.XpsRender.Folder
{
    public static class FolderDocumentLoader
    {
        /// <summary>
        /// This is the number of loaded pages between calls to the keepLoading question.
        /// </summary>
        public const int PAGES_BETWEEN_QUESTIONS = 500;

        public static IReadOnlyList<string> EnumerateDocuments(string folderPath)
        {
            var files = new List<string>();
            Collect(folderPath, files);
            return files;
        }

        public static FolderDocument Load(string folderPath, IReadOnlyList<string> files, CancellationToken token,
            Action<int> fileProcessed = null, Func<int, bool> keepLoading = null)
        {
            var parts = new List<FolderDocumentPart>();
            var page = 0;
            var processed = 0;
            var askThreshold = PAGES_BETWEEN_QUESTIONS;
            foreach (var file in files)
            {
                // A cancellation between files throws OperationCanceledException, so a cancelled
                // load yields no document.
                token.ThrowIfCancellationRequested();
                var part = ReadPart(file, page);
                if (part != null)
                {
                    parts.Add(part);
                    // Only parts that opened advance the global page offset. Skipped files still
                    // count toward progress.
                    page += part.PageCount;
                }
                fileProcessed?.Invoke(++processed);
                // No question is asked after the last file, since nothing remains to load.
                if (keepLoading != null && page >= askThreshold && processed != files.Count)
                {
                    if (!keepLoading(page))
                    {
                        // Stopping keeps every part read so far, and the document is built from
                        // them.
                        break;
                    }
                    // The next threshold is the next multiple of 500 above the current count. For
                    // example, page 1234 or page 1000 both move the next question to 1500.
                    askThreshold = (page / PAGES_BETWEEN_QUESTIONS + 1) * PAGES_BETWEEN_QUESTIONS;
                }
            }
            return new FolderDocument(folderPath, parts);
        }

        /// <summary>
        /// Lists a folder's matching files before recursing into its subfolders, with both sorted
        /// by name using LexicographicStringComparer. A folder that cannot be listed is skipped
        /// along with everything under it.
        /// </summary>
        private static void Collect(string folderPath, List<string> files)
        {
            string[] fileList;
            string[] subFolders;
            try
            {
                fileList = Directory.GetFiles(folderPath);
                subFolders = Directory.GetDirectories(folderPath);
            }
            catch (Exception)
            {
                return;
            }

            var comparer = new LexicographicStringComparer();
            files.AddRange(fileList
                .Where(FileExtensionHelper.IsXpsOrPdfAlike)
                .OrderBy(Path.GetFileName, comparer));
            foreach (var subFolder in subFolders.OrderBy(Path.GetFileName, comparer).ToList())
            {
                Collect(subFolder, files);
            }
        }

        /// <summary>
        /// Returns null when the file cannot be read, the library returns no document or zero
        /// pages, or any step throws.
        /// </summary>
        private static FolderDocumentPart ReadPart(string filePath, int firstPage)
        {
            byte[] array;
            try
            {
                array = File.ReadAllBytes(filePath);
            }
            catch (Exception)
            {
                return null;
            }

            var kind = DocumentKindHelper.FromFileName(filePath);
            var header = new byte[256];
            // Both arrays are pinned so the native calls can use fixed addresses. The pins are
            // freed in the finally block on every path.
            var headerPin = GCHandle.Alloc(header, GCHandleType.Pinned);
            var contentPin = GCHandle.Alloc(array, GCHandleType.Pinned);
            var document = IntPtr.Zero;
            try
            {
                var pageCount = 0;
                document = RenderLibrary.open_document_with_stream(
                    contentPin.AddrOfPinnedObject(), array.Length, ref pageCount,
                    kind, headerPin.AddrOfPinnedObject(), header.Length);
                if (document == IntPtr.Zero || pageCount == 0)
                {
                    return null;
                }

                var pageSizes = new List<Size>(pageCount);
                for (var i = 0; i < pageCount; i++)
                {
                    var width = 0;
                    var height = 0;
                    RenderLibrary.load_page_size(document, i, ref width, ref height,
                        headerPin.AddrOfPinnedObject(), header.Length);
                    pageSizes.Add(new Size(width, height));
                }
                // The outline is read before the finally block closes the native document that it
                // comes from.
                return new FolderDocumentPart(filePath, kind, firstPage, pageSizes, ReadOutline(document));
            }
            catch (Exception)
            {
                return null;
            }
            finally
            {
                // The native handle is closed only if it was opened. This also covers the null
                // return for an empty document.
                if (document != IntPtr.Zero)
                {
                    RenderLibrary.close_document(document);
                }
                contentPin.Free();
                headerPin.Free();
            }
        }

        private static IReadOnlyList<OutlineItem> ReadOutline(IntPtr document)
        {
            var outline = RenderLibrary.load_outline(document);
            if (outline == IntPtr.Zero)
            {
                return Array.Empty<OutlineItem>();
            }

            try
            {
                // The items are materialised with ToArray before the finally block drops the
                // native outline.
                return OutlineItem.TraverseOutline(outline).ToArray();
            }
            finally
            {
                RenderLibrary.drop_outline(document, outline);
            }
        }
    }
}
