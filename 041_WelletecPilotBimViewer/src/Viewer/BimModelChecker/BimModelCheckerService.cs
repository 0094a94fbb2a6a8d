/*
 * Gathers the model checker's server-facing calls behind one service. These cover access checks
 * against the repository, starting a check, asking the BIM server about an operation or its
 * version, and reading a journal's newest results file. It also holds plain factories for the
 * tree's schema, folder and search set items. It keeps only the repository and the file provider
 * and holds no state between calls.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Welletec.Pilot.BimConverters.Core;
using Welletec.Pilot.BimConverters.Core.ServerOperations;
using Welletec.Pilot.BimUtils;
using Welletec.Pilot.BimUtils.BimModelChecker;
using Welletec.Pilot.BimViewer.Tools;
using Welletec.Pilot.SDK;
using AccessLevel = Welletec.Pilot.DataClasses.AccessLevel;

namespace Welletec.Pilot.BimViewer.Viewer.BimModelChecker
{
    /// <summary>
    /// The model checker's service: rights from the current person's access, the check started as the
    /// BIM server's "pilot.bim.model.check" external task, its operation and version asked of the BIM
    /// server, and the results read from the file the server attaches to the journal (.imcbm2, protobuf;
    /// older servers attached .imcbm, JSON).
    /// </summary>
    internal class BimModelCheckerService : IBimModelCheckerService
    {
        private readonly IObjectsRepository _repository;
        private readonly IFileProvider _fileProvider;

        public BimModelCheckerService(IObjectsRepository repository, IFileProvider fileProvider)
        {
            _repository = repository;
            _fileProvider = fileProvider;
        }

        public bool HasRightsToEditBimModelCheckerItem(Guid id)
        {
            // Both rights checks read the current person's access to the item and test a single
            // flag, so a person with Create but not Edit passes only the second check.
            return _repository.GetCurrentAccess(id, _repository.GetCurrentPerson().Id).HasFlag(AccessLevel.Edit);
        }

        public bool HasRightsToCreateBimModelCheckerItem(Guid id)
        {
            return _repository.GetCurrentAccess(id, _repository.GetCurrentPerson().Id).HasFlag(AccessLevel.Create);
        }

        /// <summary>
        /// The newest result file of the journal; null when it has none.
        /// </summary>
        public BimModelCheckResults GetCheckResults(IDataObject journal)
        {
            // Extensions match case-insensitively through ToLower. OrderBy is stable, so among
            // files with the same Created time, the one later in journal.Files is taken.
            var file = journal.Files
                .Where(f => f.Name.ToLower().EndsWith(".imcbm2") || f.Name.ToLower().EndsWith(".imcbm"))
                .OrderBy(f => f.Created)
                .LastOrDefault();
            if (file == null)
                return null;

            using (var stream = _fileProvider.OpenRead(file))
            {
                // Reading starts from position 0, whatever position the provider's stream is at.
                stream.Seek(0, System.IO.SeekOrigin.Begin);
                // A name ending in .imcbm2 selects the binary reader; the only other match ends in
                // .imcbm and goes to the JSON reader.
                return file.Name.ToLower().EndsWith(".imcbm2")
                    ? BimModelCheckerSerialize.Deserialize(stream)
                    : BimModelCheckerSerialize.DeserializeFromJson(stream);
            }
        }

        public Task CheckModelAsync(Guid journalId)
        {
            return ProcessingServerCommands.CheckModel(_repository, journalId);
        }

        public Task<ServerOperation> GetServerOperationAsync(Guid operationId)
        {
            // A server command proxy is requested on every call; nothing is cached.
            return _repository.GetServerCommandProxy<IBimOperationsManager>(Constants.BimServerName).GetOperation(operationId);
        }

        public Task<string> GetServerVersionAsync()
        {
            return _repository.GetServerCommandProxy<IBimOperationsManager>(Constants.BimServerName).GetVersion();
        }

        public BimModelCheckerAnalyticSchema CreateAnalyticSchema(Guid id, Guid parentId, string name, string description, long minOccures, long maxOccures, bool isNew)
        {
            return new BimModelCheckerAnalyticSchema(id, parentId, name, description, minOccures, maxOccures, isNew);
        }

        public BimModelCheckerAnalyticSchemaFolder CreateAnalyticSchemaFolder(Guid id, Guid parentId, string name, bool isNew)
        {
            return new BimModelCheckerAnalyticSchemaFolder(id, parentId, name, isNew);
        }

        public BimModelCheckerSearchItem CreateModelCheckSearchSet(Guid id, Guid parentSearchId, string name, string searchSetState, string selectionSetState,
            string searchSetReferencesState, IBimModelCheckerCommandSource parent, BimCardinality cardinality = BimCardinality.Expected, bool isImported = false)
        {
            // Arguments are passed through in the constructor's order, which takes cardinality and
            // isImported before parent.
            return new BimModelCheckerSearchItem(id, parentSearchId, name, searchSetState, selectionSetState, searchSetReferencesState, cardinality, isImported, parent);
        }
    }
}
