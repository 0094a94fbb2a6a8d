/*
 * Turns files on disk into queued documents and deletes them when their import finishes. AddFile
 * lets the file handler aggregator replace the file with secondary files, then offers it to the
 * autoimport handlers. Only a file that no handler claims is queued. Its path is remembered so
 * FinalizeDocument can find it later.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using Welletec.Pilot.Client.Extensions;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataModifier;
using Welletec.Pilot.SDK;
using Welletec.Pilot.VisualElements.Tools;

namespace Welletec.Pilot.Client.AutoImport
{
    public class FileDocumentTracker : DocumentTrackerBase
    {
        private readonly IExtensionsService _extensionService;
        private readonly IFileHandler _fileHandlerAggregator;
        protected bool _started = false;
        /// <summary>
        /// Maps each queued document to its file path. FinalizeDocument removes the entry.
        /// </summary>
        protected readonly Dictionary<DocumentInfo, string> _documentToFilenameMap = new Dictionary<DocumentInfo, string>();

        public FileDocumentTracker(IDocumentQueue documentQueue, IExtensionsService extensionService)
            : base(documentQueue)
        {
            _extensionService = extensionService;
            _fileHandlerAggregator = new FileHandlerAggregator(_extensionService);
        }

        /// <summary>
        /// When true, the file is deleted even if the import did not succeed.
        /// </summary>
        protected virtual bool DeleteFileIfImportCancelled
        {
            get { return false; }
        }

        protected virtual AutoimportSource AutoimportSource { get { return AutoimportSource.Unknown; } }

        protected internal void AddFile(string filePath, string fullSourcePath = null, Guid targetParentId = new Guid())
        {
            if (!File.Exists(filePath))
            {
                throw new ArgumentException($"File {filePath} doesn't exist");
            }
            List<string> secondaryFiles;
            // When the aggregator handles the file, the first secondary file takes its place. For
            // example, secondary files [a, b, c] make a the document and b, c its attachments.
            if (_fileHandlerAggregator.Handle(filePath, out secondaryFiles, FileHandlerSource.AutoImport))
            {
                if (secondaryFiles.Any())
                {
                    filePath = secondaryFiles[0];
                }
            }
            // A file claimed by an autoimport handler is neither queued nor deleted here.
            if (!Handle(filePath, fullSourcePath))
            {
                var attachments = secondaryFiles != null ? secondaryFiles.Skip(1).ToList() : new List<string>();
                var document = new DocumentInfo(filePath, null, fullSourcePath, attachments) { TargetParentId = targetParentId };
                _documentToFilenameMap[document] = filePath;
                OnDocumentFound(document);
            }
        }

        public virtual void Start(bool processCurrent = true)
        {
            _started = true;
        }

        protected virtual bool Handle(string filePath, string sourceFilePath)
        {
            foreach (var handler in _extensionService.GetService<IAutoimportHandler>())
            {
                var handled = false;
                var handlerLocal = handler;
                // Each handler runs through the application dispatcher. handlerLocal gives the
                // closure its own copy, and the first handler that returns true ends the loop.
                Application.Current.Dispatcher.RunSync(() => handled = handlerLocal.Handle(filePath, sourceFilePath, AutoimportSource));
                if (handled)
                {
                    return true;
                }
            }
            return false;
        }

        protected internal override void FinalizeDocument(DocumentInfo document, bool succeed)
        {
            // The indexer throws KeyNotFoundException for a document that AddFile never queued.
            var filePath = _documentToFilenameMap[document];
            if (succeed || DeleteFileIfImportCancelled)
            {
                File.Delete(filePath);
            }
            _documentToFilenameMap.Remove(document);
        }
    }
}
