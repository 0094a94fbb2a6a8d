using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.SDK;
using Welletec.Pilot.VisualElements.Controls;
using Welletec.Pilot.XpsRender;
using Welletec.Pilot.XpsRender.RenderToImage;

namespace Welletec.Pilot.Client.Xps.MultiSelect.FileSaver
{
    /// <summary>
    /// Saves the selected documents to disk: as images, page by page, through the image saver, or
    /// as their files through the client file saver, which also gives a document's XPS with its
    /// annotations, graphic layer and signatures merged in.
    /// </summary>
    public class FileSaveProvider : IFileSaveProvider, IXpsFileContentProvider
    {
        private readonly IContextWrapper _context;
        private readonly IExceptionListener _exceptionListener;
        private readonly IClientFileSaver _clientFileSaver;
        private readonly ImageFileSaver _imageFileSaver;

        public FileSaveProvider(IContextWrapper context, IExceptionListener exceptionListener, IClientFileSaver clientFileSaver, IContextThreadDispatcher dispatcher)
        {
            _context = context;
            _exceptionListener = exceptionListener;
            _clientFileSaver = clientFileSaver;
            _imageFileSaver = new ImageFileSaver(context, exceptionListener, dispatcher);
        }

        public event EventHandler<FileNameArgs> ShowErrorDialogEvent
        {
            add { _imageFileSaver.ShowErrorDialogEvent += value; }
            remove { _imageFileSaver.ShowErrorDialogEvent -= value; }
        }

        public event EventHandler<PercentagesChangedEventArgs> SaveAsImageProgressChanged
        {
            add { _imageFileSaver.SaveAsImageProgressChanged += value; }
            remove { _imageFileSaver.SaveAsImageProgressChanged -= value; }
        }

        public Task SaveAsImageToDiskAsync(IReadOnlyList<IDocumentObject> selectedObjects, string destinationFolder, string quality, string imageType, bool extractOriginalImages)
        {
            return _imageFileSaver.SaveAsImage(selectedObjects, destinationFolder, quality, imageType, extractOriginalImages);
        }

        /// <summary>
        /// Writes each file of the object and returns the paths written; an error goes to the
        /// exception listener and the paths written before it are returned.
        /// </summary>
        public async Task<IReadOnlyList<string>> SaveFilesAsync(IDocumentObject selectedObject, IEnumerable<SavableFile> saveableFiles, string destinationFolder, FileSaverOptions options)
        {
            var result = new List<string>();
            try
            {
                foreach (var file in saveableFiles)
                {
                    using (var stream = await _context.GetFileLoadOperationFactory().LoadFileAsync(file.File))
                    {
                        var savedPaths = await _clientFileSaver.SaveFileAsync(selectedObject, file, stream, destinationFolder, options);
                        if (savedPaths != null)
                            result.AddRange(savedPaths);
                    }
                }
            }
            catch (Exception e)
            {
                _exceptionListener.HandleError(e);
            }

            return result;
        }

        public async Task<Stream> GetXpsFileAsync(IDocumentObject obj, INFile file, IXpsPartDownloader loader, Stream fileStream)
        {
            return await _clientFileSaver.GetXpsFileAsync(obj, file, loader, fileStream, false);
        }
    }
}
