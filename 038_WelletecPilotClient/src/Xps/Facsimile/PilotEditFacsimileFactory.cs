/*
 * Builds the importer and modifier for one cached object from services taken from the context,
 * like FacsimileFactory. It keeps the modifier, though. The first GetModifier call creates it and
 * later calls return the same instance, so this factory makes only one repository subscription.
 * Importers are still created anew on every call.
 */
namespace Welletec.Pilot.Client.Xps.Facsimile
{
    using Welletec.Pilot.ClientCore;
    using Welletec.Pilot.ProjectionsRepository;
    using Welletec.Pilot.LocalStorage;
    using Welletec.Pilot.XpsRender.Facsimile;

    public class PilotEditFacsimileFactory : IFacsimileFactory
    {
        private readonly CacheObject _cacheObject;
        private readonly IFileLoadOperationFactory _fileLoadOperationFactory;
        private readonly IProjectionsRepository _repository;
        private readonly IFileStorage _fileStorage;
        /// <summary>
        /// Null until GetModifier is first called.
        /// </summary>
        private IFacsimileModifier _modifier;

        public PilotEditFacsimileFactory(CacheObject cacheObject, IContextWrapper context)
        {
            _cacheObject = cacheObject;
            _fileLoadOperationFactory = context.GetFileLoadOperationFactory();
            _repository = context.GetRepository();
            _fileStorage = context.GetFileStorage();
        }

        #region Implementation of IFacsimileFactory

        public IFacsimileImporter GetImporter()
        {
            return new PilotFacsimileImporter(_cacheObject, _fileLoadOperationFactory);
        }

        public IFacsimileModifier GetModifier()
        {
            if (_modifier == null)
            {
                _modifier = new FacsimileModifier(_repository, _fileStorage, _cacheObject);
            }

            return _modifier;
        }

        #endregion
    }
}
