/*
 * Resolves the six model-checker object types from the repository by their type names and hands
 * back the cached instances from its getters.
 */
using Welletec.Pilot.SDK;

namespace Welletec.Pilot.BimViewer.Viewer.BimModelChecker.Data
{
    public class ModelCheckerTypeProvider : IModelCheckerTypeProvider
    {
        private readonly IType _analyticSchemaType;
        private readonly IType _analyticSchemaFolderType;
        private readonly IType _journalType;
        private readonly IType _journalFolderType;
        private readonly IType _searchSetType;
        private readonly IType _searchSetFolderType;

        /// <summary>
        /// All six lookups happen here, so the types are fixed when the provider is constructed,
        /// and the getters never query the repository again.
        /// </summary>
        public ModelCheckerTypeProvider(IObjectsRepository repository)
        {
            _analyticSchemaType = repository.GetType("bim_analyticSchema");
            _analyticSchemaFolderType = repository.GetType("bim_analyticSchemaFolder");
            _searchSetType = repository.GetType("bim_searchSet");
            _searchSetFolderType = repository.GetType("bim_searchSetsFolder");
            _journalType = repository.GetType("bim_informationModelCheck");
            _journalFolderType = repository.GetType("bim_informationModelCheckFolder");
        }

        public IType GetAnalyticSchemaType()
        {
            return _analyticSchemaType;
        }

        public IType GetAnalyticSchemaFolderType()
        {
            return _analyticSchemaFolderType;
        }

        public IType GetJournalType()
        {
            return _journalType;
        }

        public IType GetJournalFolderType()
        {
            return _journalFolderType;
        }

        public IType GetSearchSetType()
        {
            return _searchSetType;
        }

        public IType GetSearchSetTFolderType()
        {
            return _searchSetFolderType;
        }
    }
}
