/*
 * Downloads a document object's text labels and barcode, then bundles them with the object's
 * attribute values and its non-service attribute definitions into BarcodeLabelsEventArgs. Load
 * does this synchronously; LoadAsync runs it on a background task and reports the result, or a
 * FileLoadException, through OnLoaded.
 */
using Welletec.Pilot.Client.Xps.MultiSelect;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.XpsRender.BarcodeLabels;
using Welletec.Pilot.XpsRender.GraphicLayer;
using Welletec.Pilot.XpsRender.Tools;
using System;
using System.IO.Packaging;
using System.Linq;
using System.Threading.Tasks;

namespace Welletec.Pilot.Client.Xps.Barcode
{
    internal class PilotBarcodeLabelsImporter : IBarcodeLabelImporter
    {
        /// <summary>
        /// One instance per importer, so each load reads TextLabels and Barcode from the same
        /// downloader.
        /// </summary>
        private readonly XpsOrPdfPartDownloader _loader;
        private readonly IDocumentObject _obj;
        /// <summary>
        /// Only LoadAsync raises this, from a continuation task.
        /// </summary>
        public EventHandler<BarcodeLabelsEventArgs> OnLoaded { get; set; }

        public PilotBarcodeLabelsImporter(
            IDocumentObject obj,
            IFileLoadOperationFactory factory,
            IProjectionsRepository repository,
            IContextThreadDispatcher dispatcher)
        {
            _obj = obj;
            _loader = new UpdatableXpsOrPdfPartDownloader(_obj.DObject, factory, repository, new GraphicElementContentFactory(dispatcher), dispatcher);
        }

        public void LoadAsync(DocumentContext context)
        {
            // The error continuation is attached to the success continuation, not to this task; if
            // the downloads fail, the success continuation is cancelled and the error one runs.
            Task.Factory.StartNew(() =>
            {
                _loader.DownloadLabels();
                _loader.DownloadBarcode();
            }).ContinueWith(t => 
                OnLoaded?.Invoke(this, 
                    new BarcodeLabelsEventArgs(_loader.TextLabels, _loader.Barcode,
                    _obj.Attributes.ToDictionary(o => o.Key, o => o.Value), 
                    _obj.Type.Attributes.Where(a => !a.IsService).ToList())), TaskContinuationOptions.OnlyOnRanToCompletion)
                .ContinueWith(t => 
                OnLoaded?.Invoke(this, new BarcodeLabelsEventArgs(new System.IO.FileLoadException(Properties.Resources.CannotDownloadBarcodeLabels))), 
                    TaskContinuationOptions.NotOnRanToCompletion);
        }

        public BarcodeLabelsEventArgs Load()
        {
            _loader.DownloadLabels();
            _loader.DownloadBarcode();
            // Service attributes are filtered out.
            return new BarcodeLabelsEventArgs(_loader.TextLabels, _loader.Barcode, 
                _obj.Attributes.ToDictionary(o => o.Key, o => o.Value),
                _obj.Type.Attributes.Where(a => !a.IsService).ToList());
        }

        /// <summary>
        /// Gives the same result as the parameterless Load.
        /// </summary>
        public BarcodeLabelsEventArgs Load(Package package) => Load();
    }

}
