/*
 * Builds the facsimile importer and modifier for one cached object. The file-load factory,
 * repository and file storage are taken from the context once, in the constructor. Every call to
 * GetImporter or GetModifier creates a new instance. Two modifiers from the same factory therefore
 * each subscribe to the repository separately.
 */
namespace Welletec.Pilot.Client.Xps.Facsimile
{
    using Welletec.Pilot.Client.Xps.MultiSelect;
    using Welletec.Pilot.ClientCore;
    using Welletec.Pilot.ProjectionsRepository;
    using Welletec.Pilot.Core;
    using Welletec.Pilot.LocalStorage;
    using Welletec.Pilot.XpsRender.Facsimile;

    public class FacsimileFactory : IFacsimileFactory
    {
        private CacheObject _obj;
        private IFileLoadOperationFactory _factory;
        private IProjectionsRepository _repo;
        private IFileStorage _storage;

        public FacsimileFactory(CacheObject obj, IContextWrapper ctx)
        {
            _obj = obj;
            _factory = ctx.GetFileLoadOperationFactory();
            _repo = ctx.GetRepository();
            _storage = ctx.GetFileStorage();
        }

        #region Implementation of FacsimileProviderFactory

        public IFacsimileImporter GetImporter()
        {
            return new PilotFacsimileImporter(_obj, _factory);
        }

        public IFacsimileModifier GetModifier()
        {
            return new FacsimileModifier(_repo, _storage, _obj);
        }

        #endregion
    }
}
