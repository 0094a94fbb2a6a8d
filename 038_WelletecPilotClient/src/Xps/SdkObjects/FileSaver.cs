/*
 * Saves a repository object's file, or one of its file snapshots, to a path on disk. Each public
 * entry point loads the object through the context repository, wraps it in a DocumentObject and
 * passes it to SaveCoreAsync, which splits the path and delegates the write to the multi-select
 * document save provider. The synchronous overloads block on the asynchronous path.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Welletec.Pilot.Client.Xps.MultiSelect;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.SDK;

namespace Welletec.Pilot.Client.Xps.SdkObjects
{
    public class FileSaver : IFileSaver
    {
        private readonly IContextThreadDispatcher _dispatcher;
        private readonly MultiSelect.FileSaver.IDocumentFileSaveProvider _documentFileSaveProvider;
        private readonly IContextWrapper _context;

        public FileSaver(IMultiSelectManager multiSelectManager, IContextWrapper context, IContextThreadDispatcher dispatcher)
        {
            _dispatcher = dispatcher;
            // The provider is read from the multi-select manager once, at construction.
            _documentFileSaveProvider = multiSelectManager.DocumentFileSaveProvider;
            _context = context;
        }
        
        public IList<string> SaveFile(IDataObject dataObject, string outputFilePath)
        {
            // Task.Run moves the async work onto the thread pool before blocking, so its
            // continuations do not need a caller's synchronization context that GetResult is
            // holding; GetResult rethrows the original exception rather than an
            // AggregateException.
            return Task.Run(() => SaveFileAsync(dataObject, outputFilePath, null)).GetAwaiter().GetResult();
        }

        public IList<string> SaveFile(IDataObject dataObject, string outputFilePath, FileSaverOptions options)
        {
            return Task.Run(() => SaveFileAsync(dataObject, outputFilePath, options)).GetAwaiter().GetResult();
        }

        public async Task<IList<string>> SaveFileAsync(IDataObject dataObject, string outputFilePath, FileSaverOptions options = null)
        {
            // With no options given, overwrite is enabled by default; SaveFileVersionAsync applies
            // no such default.
            options = options ?? new FileSaverOptions().WithOverwrite(true);
            var dobject = _context.GetRepository().GetObject(dataObject.Id);
            var documentObject = new DocumentObject(dobject, true);
            var savedFiles = await SaveCoreAsync(documentObject, outputFilePath, options);
            return savedFiles.AsList();
        }

        public async Task<IList<string>> SaveFileVersionAsync(IDataObject dataObject, DateTime snapshotCreated, string outputFilePath, FileSaverOptions options)
        {
            var repo = _context.GetRepository();
            var dobject = repo.GetObject(dataObject.Id);
            // Snapshots are matched by exact Created equality, and the first match is used.
            var fileSnapshot = dobject.Source.AllSnapshots().FirstOrDefault(x => x.Created == snapshotCreated);
            if (fileSnapshot == null)
            {
                throw new InvalidOperationException($"Snapshot {snapshotCreated} not found");
            }

            var version = XpsDocumentExtensions.GetVersion(dobject, repo, _dispatcher, fileSnapshot.Files.Select(x => x.Dto));
            // The flag is true only when the requested snapshot is the object's actual one,
            // matching the true that SaveFileAsync always passes.
            var documentObject = new DocumentObject(version, dobject.ActualFileSnapshot.Created == snapshotCreated);
            var savedFiles = await SaveCoreAsync(documentObject, outputFilePath, options);
            return savedFiles.AsList();
        }

        private async Task<IReadOnlyList<string>> SaveCoreAsync(DocumentObject doc, string outputFilePath, FileSaverOptions options)
        {
            // For example, C:\out\report.pdf gives the file name report.pdf and the folder C:\out.
            var fileName = Path.GetFileName(outputFilePath);
            var outputFolder = Path.GetDirectoryName(outputFilePath);
            var docs = new List<IDocumentObject> { doc };
            var result = await _documentFileSaveProvider.SaveToDiskAsync(docs, outputFolder, options, null, fileName);
            return result.Select(x => x.SavedFileName).AsReadOnlyList();
        }
    }
}
