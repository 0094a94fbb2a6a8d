/*
 * Resolves the eight model-checker object types from the repository by their fixed type names,
 * once, in the constructor. Each getter returns its cached IType, so every call yields the
 * instance looked up at construction, and callers such as the journals modifier never ask the
 * repository for a type again.
 */
using Welletec.Pilot.SDK;

namespace Welletec.Pilot.BimViewer.Viewer.BimModelChecker.Data
{
    public class JournalsTypeProvider : IJournalsTypeProvider
    {
        private readonly IType _analyticSchemaType;
        private readonly IType _analyticSchemaFolderType;
        private readonly IType _journalType;
        private readonly IType _journalFolderType;
        private readonly IType _searchSetType;
        private readonly IType _searchSetFolderType;
        private readonly IType _collisionJournalType;
        private readonly IType _collisionJournalFolderType;

        public JournalsTypeProvider(IObjectsRepository repository)
        {
            _analyticSchemaType = repository.GetType("bim_analyticSchema");
            _analyticSchemaFolderType = repository.GetType("bim_analyticSchemaFolder");
            _searchSetType = repository.GetType("bim_searchSet");
            // The search-set folder type name is plural, bim_searchSetsFolder, and
            // GetSearchSetTFolderType returns it.
            _searchSetFolderType = repository.GetType("bim_searchSetsFolder");
            _journalType = repository.GetType("bim_informationModelCheck");
            _journalFolderType = repository.GetType("bim_informationModelCheckFolder");
            _collisionJournalType = repository.GetType("bim_clashDetectionJournal");
            // Collision journal folders use the bim_modelCheckerJournalsFolder type rather than a
            // name built from the clash-detection journal type.
            _collisionJournalFolderType = repository.GetType("bim_modelCheckerJournalsFolder");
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

        public IType GetCollisionJournalType()
        {
            return _collisionJournalType;
        }

        public IType GetCollisionJournalFolderType()
        {
            return _collisionJournalFolderType;
        }
    }
}
