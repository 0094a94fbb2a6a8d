/*
 * Builds a new XPS package in which pages outside a 1-based keep list are replaced by blank pages,
 * so every remaining page keeps its position and the page count stays the same. The source package
 * is registered in the process-wide PackageStore under a unique memorystream URI, so that
 * XpsDocument can resolve its parts. The document objects are read and written on a separate STA
 * thread, as WPF document classes require. Any exception from that thread is captured, the
 * registration is removed, and the exception is rethrown on the caller. Only the first document of
 * the sequence is copied.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Documents;
using System.Windows.Markup;
using System.Windows.Threading;
using System.Windows.Xps.Packaging;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.XpsRender.Properties;
using FileMode = System.IO.FileMode;

namespace Welletec.Pilot.XpsRender.Tools
{
    /// <summary>
    /// Вспомогательный класс, который удаляет страницы из xps документа.
    /// </summary>
    internal class XpsPagesRemover
    {
        /// <summary>
        /// Удаляет все страницы документа, которые не относятся к списку filteredPages.
        /// </summary>
        /// <param name="originalDocument">Оригинальный xps-документ.</param>
        /// <param name="filteredPages">Список страниц, которые нужно оставить в документе.</param>
        /// <returns>Модифицированный xps-документ, в котором удалены страницы, которые не относятся к списку filteredPages.</returns>
        public static Stream FilterPages(Stream originalDocument, IList<int> filteredPages)
        {
            // A null or empty keep list means no filtering: the very same input stream is
            // returned, not a copy.
            if (filteredPages == null || filteredPages.Count == 0)
                return originalDocument;

            var resultDataStream = new RegistrableMemoryStream();
            using (var packageSource = Package.Open(originalDocument, FileMode.Open, System.IO.FileAccess.Read))
            using (var packageDest = Package.Open(resultDataStream, FileMode.Create, System.IO.FileAccess.ReadWrite))
            {
                // A new GUID per call keeps concurrent calls from colliding in the shared
                // PackageStore.
                var memoryPackageUri = "memorystream://" + Guid.NewGuid() + ".xps";
                PackageStore.AddPackage(new Uri(memoryPackageUri), packageSource);
                var xpsDocument = new XpsDocument(packageSource, CompressionOption.Maximum, memoryPackageUri);
                var xpsDocumentDest = new XpsDocument(packageDest, CompressionOption.Normal);

                // Written on the worker thread and read only after Join, which makes the write
                // visible to this thread.
                Exception threadException = null;
                var thread = new Thread(() =>
                {
                    try
                    {
                        // Only the first DocumentReference is read; any further documents in the
                        // sequence are left out of the result.
                        var originalDoc = xpsDocument.GetFixedDocumentSequence()
                            .References.First().GetDocument(false);

                        var resultFds = new FixedDocumentSequence();
                        var docRef = new DocumentReference();

                        CopyPages(docRef, originalDoc.Pages.ToList(), filteredPages);
                        docRef.GetDocument(true);
                        resultFds.References.Add(docRef);
                        XpsDocument.CreateXpsDocumentWriter(xpsDocumentDest).Write(resultFds);
                        // The destination document is closed on the worker thread so its content
                        // is complete before the packages are disposed.
                        xpsDocumentDest.Close();
                    }
                    catch (Exception ex)
                    {
                        threadException = ex;
                    }
                    finally
                    {
                        // Shuts down the dispatcher that WPF objects attach to this thread, so it
                        // does not outlive the work.
                        Dispatcher.CurrentDispatcher.InvokeShutdown();
                    }
                });
                thread.SetApartmentState(ApartmentState.STA);
                thread.Start();
                thread.Join();
                // Runs even when the worker failed, because the worker catches every exception and
                // still ends, so Join returns.
                PackageStore.RemovePackage(new Uri(memoryPackageUri));
                // ExceptionDispatchInfo rethrows with the worker's original stack trace preserved.
                if (threadException != null)
                    ExceptionDispatchInfo.Capture(threadException).Throw();
            }

            return resultDataStream;
        }

        /// <summary>
        /// Creates one PageContent for every source page, in order; only kept pages get a Source,
        /// and the rest stay empty and render blank. filteredPages holds 1-based numbers: with 3
        /// pages and {2}, index 1 copies its Source while indexes 0 and 2 stay blank.
        /// </summary>
        private static void CopyPages(DocumentReference docRef, List<PageContent> pagesToCopy, ICollection<int> filteredPages)
        {
            var destLevelDoc = new FixedDocument();
            docRef.SetDocument(destLevelDoc);

            // Добавляем страницы, которые не нужно удалять и пустые страницы. Пустые страницы нужны по той причине, что
            // порядок страниц в документе должен оставаться прежним.
            for (var i = 0; i < pagesToCopy.Count; i++)
            {
                var destPageContent = new PageContent();

                // Проверяем, относится ли номер страницы к списку страниц, которые нужно оставить
                if (filteredPages.Contains(i + 1))
                    destPageContent.Source = pagesToCopy[i].Source;
                ((IUriContext)destPageContent).BaseUri = ((IUriContext)pagesToCopy[i]).BaseUri;

                // Loads the page right away, while the source package is still open and
                // registered.
                destPageContent.GetPageRoot(true);
                destLevelDoc.Pages.Add(destPageContent);
            }
        }
    }
}
