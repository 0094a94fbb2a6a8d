using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Welletec.Pilot.Client.Common;
using Welletec.Pilot.Client.DocumentExplorer.DocumentFilesView;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.ProjectionsRepository;
using DocumentInfo = Welletec.Pilot.DataModifier.DocumentInfo;

namespace Welletec.Pilot.Client.ObjectCard
{
    /// <summary>
    /// The source files a new ECM document takes from its template: the file list of the create
    /// dialog shows the template's source files; once the document is created they are downloaded
    /// and added to it as its own source files (a folder as an empty folder).
    /// </summary>
    internal class TemplateFilesCreator
    {
        private readonly IContextWrapper _context;
        private readonly INType _objectType;
        private readonly Func<DocumentFilesViewModelBase> _getDocumentFiles;

        public TemplateFilesCreator(IContextWrapper context, INType objectType, Func<DocumentFilesViewModelBase> getDocumentFiles, IObject parent)
        {
            _context = context;
            _objectType = objectType;
            _getDocumentFiles = getDocumentFiles;
        }

        public bool IsTemplateFilesExist()
        {
            return _objectType.IsEcmDocument() && GetTemplateObjects(_getDocumentFiles()?.Children).Any();
        }

        /// <summary>
        /// Loads the actual files of the template's source files into the local file storage; false
        /// when a load failed or the token was cancelled.
        /// </summary>
        public bool DownloadTemplateFiles(CancellationToken token)
        {
            var factory = _context.GetFileLoadOperationFactory();
            foreach (var file in GetTemplateObjects(_getDocumentFiles()?.Children).SelectMany(x => x.ActualFileSnapshot.Files))
            {
                if (token.IsCancellationRequested)
                    return false;
                using (var operation = factory.Create(file))
                {
                    operation.Processing();
                    if (!operation.IsCompletedSuccessfully())
                        return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Adds a copy of each template source file (of the given file nodes) under the created
        /// document and returns the id of the last one added (the one to open when there is one).
        /// </summary>
        public Guid CreateFileFromTemplate(IObject parent, IViewModelContext viewModelContext, IEnumerable children)
        {
            var repository = _context.GetRepository();
            var fileStorage = _context.GetFileStorage();
            var modifier = repository.NewModifier();
            var id = Guid.Empty;
            foreach (var template in GetTemplateObjects(children))
            {
                id = Guid.NewGuid();
                var file = template.ActualFileSnapshot.Files.FirstOrDefault();
                if (file == null)
                {
                    modifier.CreateProjectFolder(id, parent.Id, template.Title);
                    continue;
                }
                var documentInfo = new DocumentInfo(file.Name, () => fileStorage.Open(file.Id), DateTime.UtcNow, DateTime.UtcNow, DateTime.UtcNow);
                modifier.CreateProjectFile(id, parent.Id, template.Title).AddFile(documentInfo, fileStorage);
            }
            modifier.Apply();
            return id;
        }

        private static IEnumerable<IObject> GetTemplateObjects(IEnumerable children)
        {
            return children?.OfType<IObjectNodeViewModel>().Select(x => x.StorageItem).Where(x => x != null) ?? Enumerable.Empty<IObject>();
        }
    }
}
