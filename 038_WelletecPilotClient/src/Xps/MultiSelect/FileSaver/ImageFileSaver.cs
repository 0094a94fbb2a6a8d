/*
 * Renders the XPS- or PDF-like files of selected documents to image files in a folder. SaveAsImage
 * runs RenderToImage and hands any exception to the exception listener. RenderToImage sizes the
 * shared ImageRenderer by the number of matching files. For each file it loads the barcode labels,
 * graphic layer and content, calls XpsImageUtils.SaveAsImage on a dedicated STA thread, and
 * advances the renderer. Progress comes from the renderer's event, and the titles of objects that
 * were not converted are reported once through ShowErrorDialogEvent.
 */
using Welletec.Pilot.Client.Xps.Barcode;
using Welletec.Pilot.Client.Xps.GraphicLayer;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.VisualElements.Controls;
using Welletec.Pilot.XpsRender.BarcodeLabels;
using Welletec.Pilot.XpsRender.RenderToImage;
using Welletec.Pilot.XpsRender.TileRender;
using Welletec.Pilot.XpsRender.Tools;
using PercentagesChangedEventArgs = Welletec.Pilot.XpsRender.PercentagesChangedEventArgs;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Welletec.Pilot.XpsRender;

namespace Welletec.Pilot.Client.Xps.MultiSelect.FileSaver
{
    class ImageFileSaver
    {
        private readonly IContextWrapper _context;
        private readonly IExceptionListener _exceptionListener;
        readonly IContextThreadDispatcher _dispatcher;
        /// <summary>
        /// Shared by every document of a run. RenderToImage drives it through Init, StartRender,
        /// NextDocument for each file, and EndRender.
        /// </summary>
        private readonly ImageRenderer _imageRenderer = new ImageRenderer(DocumentKind.Xps);  

        /// <summary>
        /// Forwards add and remove to the renderer's own event, and the saver raises no progress
        /// itself.
        /// </summary>
        public event EventHandler<PercentagesChangedEventArgs> SaveAsImageProgressChanged
        {
            add { _imageRenderer.SaveAsImageProgressChanged += value; }
            remove { _imageRenderer.SaveAsImageProgressChanged -= value; }
        }

        private readonly FastSmartWeakEventThreadSafe<EventHandler<FileNameArgs>> _showErrorDialogEvent = new FastSmartWeakEventThreadSafe<EventHandler<FileNameArgs>>();
        public event EventHandler<FileNameArgs> ShowErrorDialogEvent
        {
            add { _showErrorDialogEvent.Add(value); }
            remove { _showErrorDialogEvent.Remove(value); }
        }

        /// <summary>
        /// Reassigned for each object in RenderToImage, where it holds that object's XPS- or
        /// PDF-like files.
        /// </summary>
        private IEnumerable<INFile> _savableFiles = new List<INFile>();

        public ImageFileSaver(IContextWrapper context, IExceptionListener exceptionListener,
            IContextThreadDispatcher dispatcher)
        {
            _context = context;
            _exceptionListener = exceptionListener;
            _dispatcher = dispatcher;
        }

        public async Task SaveAsImage(IReadOnlyList<IDocumentObject> selectedObjects, string destinationFolder, string quality, string imageType, bool extractOriginalImages)
        {
            try
            {
                await RenderToImage(selectedObjects, destinationFolder, quality, imageType, extractOriginalImages);
            }
            catch (Exception ex)
            {
                _exceptionListener.HandleError(ex);
            }
        }

        private async Task RenderToImage(IReadOnlyList<IDocumentObject> objects, string destinationPath, string quality, string imageType, bool extractOriginalImages)
        {
            // Counts every XPS- or PDF-like file across all objects. Example: two objects with 2
            // and 1 such files give 3.
            var documentCount = objects.Sum(obj => obj.Files.Count(f => f.Name.IsXpsOrPdfAlike()));
            _imageRenderer.Init(destinationPath, quality, imageType, documentCount);
            _imageRenderer.StartRender();
            var notConvertedObjectString = "";
            foreach (var obj in objects)
            {
                _savableFiles = obj.Files.Where(f => f.Name.IsXpsOrPdfAlike()).ToList();

                if (_savableFiles.Any())
                {
                    var fileName = _savableFiles.First().Name.ToLower();
                    if (!fileName.IsXpsOrPdfAlike())
                    {
                        // Builds a comma-separated list of quoted titles, such as "A", "B", which
                        // is shown once after the loop.
                        notConvertedObjectString += notConvertedObjectString.Equals(string.Empty)
                            ? "\"" + obj.GetTitle() + "\""
                            : ", \"" + obj.GetTitle() + "\"";
                        _imageRenderer.NextDocument();
                        continue;
                    }

                    foreach (var savableFile in _savableFiles)
                    {
                        var objDisplayName = obj.GetTitle();
                        // Barcode labels and the graphic layer are loaded from the object, not the
                        // file, so every file of one object gets the same overlay data.
                        var barcodeFactory = new PilotBarcodeLabelsFactory(obj, _context, _dispatcher,
                            _context.GetRepository().AsBackend());
                        var graphicLayerFactory = new GraphicLayerFactory(obj, _context, _dispatcher);
                        var barcodelabelcontent = barcodeFactory.GetImporter().Load();
                        var graphicLayerElements = graphicLayerFactory.GetImporter().Load();

                        var stream = await _context.GetFileLoadOperationFactory().LoadFileAsync(savableFile);
                        // Each file is opened under its own name, so the format is inferred from
                        // that name.
                        using (var context = DocumentInfoExtensions.ToDocumentContext(() => stream, savableFile.Name.ToLower()))
                        {
                            var additionalContent = new BarcodeLabelContent(barcodelabelcontent.TextLabels,
                                barcodelabelcontent.Barcode, barcodelabelcontent.Values, barcodelabelcontent.Attributes);

                            // The rendering call runs on its own STA thread and is awaited, so
                            // files are rendered one after another.
                            await StartSTATask(() =>
                            {
                                XpsImageUtils.SaveAsImage(_imageRenderer, context, objDisplayName,
                                    destinationPath, additionalContent, graphicLayerElements, 
                                    _dispatcher,
                                    extractOriginalImages,
                                    _context.GetRepository());
                                return true;
                            });
                        }

                        // Advanced after each file, once the using block has disposed the document
                        // context.
                        _imageRenderer.NextDocument();
                    }
                }
            }

            if (!notConvertedObjectString.Equals(string.Empty))
            {
                // Raised before EndRender, with all skipped titles at once.
                _showErrorDialogEvent.Raise(this,
                    new FileNameArgs(notConvertedObjectString));
            }
            _imageRenderer.EndRender();
        }

        /// <summary>
        /// Runs func on a new thread set to STA apartment state, because thread-pool threads are
        /// MTA, and exposes its result or exception as a task. RunContinuationsAsynchronously keeps
        /// the awaiting code from continuing inline on that STA thread when the result is set.
        /// </summary>
        private static Task<T> StartSTATask<T>(Func<T> func)
        {
            var tcs = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            var thread = new Thread(() =>
            {
                try
                {
                    tcs.SetResult(func());
                }
                catch (Exception e)
                {
                    tcs.SetException(e);
                }
            });

            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();

            return tcs.Task;
        }
    }
}
