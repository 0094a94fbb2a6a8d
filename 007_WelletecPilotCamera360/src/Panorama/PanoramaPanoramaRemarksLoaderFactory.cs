/*
 * Builds a PanoramaRemarksLoader for one panorama photo, combining the repository it was given at
 * construction with the dispatcher, listener and version of each call.
 */
using Welletec.Pilot.Common;
using Welletec.Pilot.SDK;

namespace Welletec.Pilot.Camera360.Panorama
{
    internal class PanoramaPanoramaRemarksLoaderFactory : IPanoramaRemarksLoaderFactory
    {
        private readonly IObjectsRepository _repository;
        public PanoramaPanoramaRemarksLoaderFactory(IObjectsRepository repository)
        {
            _repository = repository;
        }

        /// <summary>
        /// The version is passed on unchanged as the loader's snapshot version, so only remark
        /// folders stamped with exactly this value get loaded.
        /// </summary>
        public PanoramaRemarksLoader CreateLoader(IDataObject photo360, IContextThreadDispatcher dispatcher, IPanoramaRemarkChangeListener listener, System.DateTime verion)
        {
            return new PanoramaRemarksLoader(photo360, _repository, dispatcher, listener, verion);
        }
    }
}
