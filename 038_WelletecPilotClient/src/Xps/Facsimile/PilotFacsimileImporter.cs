/*
 * Downloads the facsimiles of a cached object through an XpsPartDownloader. LoadAsync works in the
 * background and reports through OnLoaded. Load works synchronously and returns the result.
 */
namespace Welletec.Pilot.Client.Xps.Facsimile
{
    using System;
    using System.IO;
    using System.Threading.Tasks;
    using Welletec.Pilot.Client.Xps.MultiSelect;
    using Welletec.Pilot.ClientCore;
    using Welletec.Pilot.LocalStorage;
    using Welletec.Pilot.XpsRender.Facsimile;

    public class PilotFacsimileImporter : IFacsimileImporter
    {
        private readonly XpsPartDownloader _loader;
        private readonly ICacheObject _obj;

        public EventHandler<FacsimileLoadedEventArgs> OnLoaded { get; set; }


        public PilotFacsimileImporter(ICacheObject obj, IFileLoadOperationFactory factory)
        {
            _obj = obj;
            _loader = new XpsPartDownloader(_obj, factory);
        }

        public void LoadAsync()
        {
            // The download runs as a task. The first continuation reports the facsimiles only when
            // the download completes, and it is cancelled if the download fails.
            Task.Factory.StartNew(() =>
                {
                    _loader.DownloadFacsimiles();
                })
                .ContinueWith(t =>
                {
                    if (OnLoaded != null) OnLoaded(this, new FacsimileLoadedEventArgs(_loader.Facsimiles));
                }, TaskContinuationOptions.OnlyOnRanToCompletion)
                .ContinueWith(t =>
                {
                    // This continuation watches the first one, not the download. It reports a
                    // FileLoadException when the download failed and cancelled the first
                    // continuation, or when a success handler threw.
                    if (OnLoaded != null) OnLoaded(this, new FacsimileLoadedEventArgs(new FileLoadException(LocalizationResources.CannotDownloadFacimiles)));
                }, TaskContinuationOptions.NotOnRanToCompletion);
        }

        /// <summary>
        /// Runs on the caller's thread, so any download exception reaches the caller.
        /// </summary>
        public FacsimileLoadedEventArgs Load()
        {
            _loader.DownloadFacsimiles();
            return new FacsimileLoadedEventArgs(_loader.Facsimiles);
        }
    }
}
