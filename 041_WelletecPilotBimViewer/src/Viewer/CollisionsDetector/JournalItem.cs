/*
 * Wraps a journal data object for the collisions journals list. The constructor and every Update
 * read the journal's parent, its two groups of search sets, its detection state and its operation
 * id from the object's attributes and relations. Search sets are resolved through the repository's
 * cache, and the settings window drops entries that come back null. IsOutdated is never stored: it
 * is recomputed from the host's coordination model version and the object's .crbm files each time
 * it is read, and InvalidateIsOutdated only tells bindings to read it again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.BimConverters.Core.ServerOperations;
using Welletec.Pilot.BimViewer.Viewer.BimModelChecker;
using Welletec.Pilot.BimViewer.Viewer.BrowserControl;
using Welletec.Pilot.SDK;

namespace Welletec.Pilot.BimViewer.Viewer.CollisionsDetector
{
    /// <summary>
    /// A collision journal in the journals list: its left and right search sets (the relations
    /// named "bimRelationA..." and "bimRelationB..."), the detection state and operation id stored
    /// in its attributes, and the last error shown beside it.
    /// </summary>
    public class JournalItem : BrowserItem, IJournalItem
    {
        private readonly IObjectsRepository _repository;
        /// <summary>
        /// Set only by the first constructor, so a journal made with the second one always reports
        /// IsOutdated as false.
        /// </summary>
        private readonly ICollisionsDetectorViewModel _host;
        /// <summary>
        /// Null when the journal object has no detection state attribute.
        /// </summary>
        private ServerOperationStatus? _state;
        private string _error;

        public JournalItem(IDataObject source, IObjectsRepository repository, ICollisionsDetectorViewModel host, IBrowserCommandSource browserCommandSource)
            : base(source, browserCommandSource)
        {
            _repository = repository;
            _host = host;
            // Must run after _repository is assigned, because reading the search sets looks each
            // target up in the repository.
            ReadAttributes(source);
        }

        /// <summary>
        /// A new journal, not stored yet: the settings window fills and saves it.
        /// </summary>
        public JournalItem(IObjectsRepository repository, IBrowserCommandSource browserCommandSource)
            : base(browserCommandSource)
        {
            // ParentId and both search set groups stay empty until the settings window fills them.
            _repository = repository;
        }

        /// <summary>
        /// At Save, the settings window looks up the folder object for a new journal by this id.
        /// </summary>
        public Guid ParentId { get; set; }

        /// <summary>
        /// Keyed by relation target id; a value is whatever the repository cache returned for that
        /// id.
        /// </summary>
        public Dictionary<Guid, IDataObject> LeftSearchSets { get; set; } = new Dictionary<Guid, IDataObject>();

        public Dictionary<Guid, IDataObject> RightSearchSets { get; set; } = new Dictionary<Guid, IDataObject>();

        public Guid DetectionServerOperationId { get; set; }

        public ServerOperationStatus? State
        {
            get => _state;
            set
            {
                _state = value;
                NotifyOfPropertyChange(nameof(State));
                // IsInProgressState is derived from State, so bindings to it must be told as well.
                NotifyOfPropertyChange(nameof(IsInProgressState));
            }
        }

        public bool IsInProgressState => BimModelCheckerJournal.IsProgressState(State);

        public string Error
        {
            get => _error;
            set
            {
                _error = value;
                NotifyOfPropertyChange(nameof(Error));
            }
        }

        /// <summary>
        /// True when the last detection result (the journal's newest .crbm file) is older than the
        /// coordination model's newest version.
        /// </summary>
        public bool IsOutdated
        {
            get
            {
                // Null when there is no host or the host reports no version.
                var modelVersion = _host?.GetCoordinationModelActualVersion();
                // The extension check lower-cases the name first, so "result.CRBM" also counts as
                // a result.
                var results = Source?.ActualFileSnapshot?.Files.Where(f => f.Name.ToLower().EndsWith(".crbm")).ToList();
                // With no model version, or no result file yet, the journal is never shown as
                // outdated.
                if (!modelVersion.HasValue || results == null || results.Count == 0)
                    return false;
                // Only the newest result counts, and the comparison is strict: a result created at
                // the same moment as the model version is not outdated.
                return results.Max(f => f.Created) < modelVersion.Value;
            }
        }

        public void InvalidateIsOutdated()
        {
            NotifyOfPropertyChange(nameof(IsOutdated));
        }

        public override bool Update(IDataObject dataObject)
        {
            // Reads from the incoming object rather than Source, then lets the base class apply
            // the update.
            ReadAttributes(dataObject);
            return base.Update(dataObject);
        }

        private void ReadAttributes(IDataObject source)
        {
            ParentId = source.ParentId;
            LeftSearchSets = ReadSearchSets(source, "bimRelationA");
            RightSearchSets = ReadSearchSets(source, "bimRelationB");
            // Convert.ToInt32 throws if the stored value is not numeric; an absent attribute
            // clears the state to null.
            State = source.Attributes.TryGetValue("issuesDetectionProcessState", out var state)
                ? (ServerOperationStatus?)Convert.ToInt32(state)
                : null;
            // When the attribute is absent or does not parse as a Guid, the previous operation id
            // is kept rather than cleared.
            if (source.Attributes.TryGetValue("issuesDetectionOperationId", out var operationId)
                && Guid.TryParse(operationId?.ToString(), out var id))
                DetectionServerOperationId = id;
            // The result files may have changed with the new object, so IsOutdated is re-read.
            InvalidateIsOutdated();
        }

        private Dictionary<Guid, IDataObject> ReadSearchSets(IDataObject source, string relationPrefix)
        {
            // Every relation whose name starts with the prefix counts, so "bimRelationA1" and
            // "bimRelationA2" both land in the left group. Distinct is needed because ToDictionary
            // throws on a repeated target id.
            return source.Relations.Where(x => x.Name.StartsWith(relationPrefix))
                .Select(x => x.TargetId)
                .Distinct()
                .ToDictionary(x => x, x => _repository.GetCachedObject(x));
        }
    }
}
