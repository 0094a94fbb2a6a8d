using System;
using Welletec.Pilot.BimUtils.BimModelChecker;

namespace Welletec.Pilot.BimViewer.Viewer.BimModelChecker
{
    /// <summary>
    /// A check of an analytic schema (an applicability or a requirement): the search set it runs, with
    /// its search, selection and reference states. An imported check (from an IDS file) has no search
    /// set object yet; the modifiers create it when the schema is saved and then clear IsImported.
    /// </summary>
    public class BimModelCheckerSearchItem
    {
        private readonly IBimModelCheckerCommandSource _parent;
        private bool _isSelectedVM;

        public BimModelCheckerSearchItem(Guid id, Guid parentId, string name, string searchRequest, string selectionRequests,
            string searchSetReferences, BimCardinality bimCardinality, bool isImported, IBimModelCheckerCommandSource parent = null)
        {
            _parent = parent;
            Id = id;
            ParentId = parentId;
            Name = name;
            SearchRequest = searchRequest;
            SelectionRequests = selectionRequests;
            SearchSetReferences = searchSetReferences;
            BimCardinality = bimCardinality;
            IsImported = isImported;
        }

        public Guid Id { get; }
        public Guid ParentId { get; }
        public string Name { get; }
        public string SearchRequest { get; }
        public string SelectionRequests { get; }
        public string SearchSetReferences { get; }
        public BimCardinality BimCardinality { get; }
        public bool IsImported { get; set; }

        /// <summary>
        /// Selected in the schema's list of checks (the delete and preview commands act on it, so the
        /// owner that made the item re-evaluates them).
        /// </summary>
        public bool IsSelectedVM
        {
            get => _isSelectedVM;
            set
            {
                _isSelectedVM = value;
                _parent?.InvalidateCommands();
            }
        }
    }
}
