/*
 * Holds one remark as a bindable item. UpdateOrInitialize copies the data object's attributes into
 * backing fields, rebuilds the responsible positions from the repository and raises every property
 * once. InitViewPoint loads the viewpoint separately and asynchronously. Clone and the With
 * methods return copies that keep values changed in memory, leaving the bound original untouched.
 * Dispose empties the collections and the viewpoint but keeps the source.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Welletec.Pilot.BimUtils;
using Welletec.Pilot.BimViewer.ViewModel;
using Welletec.Pilot.BimViewer.Viewer.Viewpoints;
using Welletec.Pilot.SDK;

namespace Welletec.Pilot.BimViewer.Viewer.Remarks.Items
{
    /// <summary>
    /// A remark of a loaded model part, read from its data object: type, state, author, date,
    /// description, placement on its object, the object's revision, the responsible positions and
    /// the remark's viewpoint (its first viewpoint child).
    /// </summary>
    public class RemarkItem : PropertyChangedBase, IRemarkItem
    {
        private const string DescriptionAttributeName = "description";
        private const string LoadedStatesAttributeName = "saveLoadedStates";

        private readonly IViewpointsService _viewpointsService;
        private IUserState _state;
        private string _userName;
        private DateTime _date;
        private string _description;
        private Point3dfm _placement;
        private Guid _parentId;
        private Guid _bimObjectId;
        private Guid _modelPartId;
        private DateTime _ifcNodeRevisionUtc;
        private IViewpointItem _viewPoint;

        /// <summary>
        /// The model part id comes from the caller and is never read from the data object; NodeId
        /// pairs it with the object id.
        /// </summary>
        public RemarkItem(Guid modelPartId, IObjectsRepository repository, IViewpointsService viewpointsService,
            IRemarkCommandsSource remarkCommandsSource)
        {
            _modelPartId = modelPartId;
            Repository = repository;
            _viewpointsService = viewpointsService;
            RemarkCommandsSource = remarkCommandsSource;
        }

        public Guid Id { get; private set; }

        public IType Type { get; private set; }

        public IUserState State
        {
            get => _state;
            set { _state = value; NotifyOfPropertyChange(); }
        }

        /// <summary>
        /// A remark with a placement is shown in the scene.
        /// </summary>
        public bool IsVisible => _placement != null;

        public string UserName
        {
            get => _userName;
            set { _userName = value; NotifyOfPropertyChange(); }
        }

        public DateTime Date
        {
            get => _date;
            set { _date = value; NotifyOfPropertyChange(); }
        }

        public string Description
        {
            get => _description;
            set { _description = value; NotifyOfPropertyChange(); }
        }

        public Point3dfm Placement
        {
            get => _placement;
            set { _placement = value; NotifyOfPropertyChange(); NotifyOfPropertyChange(nameof(IsVisible)); }
        }

        public Guid ParentId
        {
            get => _parentId;
            set { _parentId = value; NotifyOfPropertyChange(); }
        }

        public Guid BimObjectId
        {
            get => _bimObjectId;
            // Both id setters also raise NodeId, which is built from the two ids.
            set { _bimObjectId = value; NotifyOfPropertyChange(); NotifyOfPropertyChange(nameof(NodeId)); }
        }

        /// <summary>
        /// Builds a new IfcNodeId on every read from the current object and model part ids.
        /// </summary>
        public IfcNodeId NodeId => new IfcNodeId(_bimObjectId, _modelPartId);

        public Guid ModelPartId
        {
            get => _modelPartId;
            set { _modelPartId = value; NotifyOfPropertyChange(); NotifyOfPropertyChange(nameof(NodeId)); }
        }

        public DateTime IfcNodeRevisionUtc
        {
            get => _ifcNodeRevisionUtc;
            set { _ifcNodeRevisionUtc = value; NotifyOfPropertyChange(); }
        }

        public ObservableCollection<ResponsiblePositionItem> Responsible { get; } = new ObservableCollection<ResponsiblePositionItem>();

        /// <summary>
        /// The states the remark's node went through, set by SetHistoryItems.
        /// </summary>
        public ObservableCollection<RemarkHistoryItem> HistoryItems { get; } = new ObservableCollection<RemarkHistoryItem>();

        public IDataObject Source { get; private set; }

        public IObjectsRepository Repository { get; }

        public IViewpointItem ViewPoint
        {
            get => _viewPoint;
            private set { _viewPoint = value; NotifyOfPropertyChange(); }
        }

        public bool StoreLoadedStates { get; private set; }

        public IRemarkCommandsSource RemarkCommandsSource { get; }

        /// <summary>
        /// True once UpdateOrInitialize has run. Dispose leaves Source set, so this stays true.
        /// </summary>
        public bool IsInitialized => Source != null;

        public void SetHistoryItems(IEnumerable<IfcNode> historyItems)
        {
            // Replaces the entries rather than appending. Each entry keeps only the node's state
            // and revision.
            HistoryItems.Clear();
            foreach (var node in historyItems)
                HistoryItems.Add(new RemarkHistoryItem { State = node.ObjectState, Revision = node.Revision });
        }

        public void UpdateOrInitialize(IDataObject source)
        {
            Source = source;
            Id = source.Id;
            Type = source.Type;
            // Backing fields are written directly, so one NotifyOfAllPropertiesChanged at the end
            // replaces a notification per property.
            _state = source.GetStateFromAttributes(Repository.GetUserStates().ToList());
            _userName = source.Creator?.DisplayName;
            _date = source.Created;
            // A missing attribute gives an empty string, while a present attribute with a null
            // value gives null.
            _description = source.Attributes.TryGetValue(DescriptionAttributeName, out var description) ? description?.ToString() : string.Empty;
            _placement = source.GetPlacementFromAttributes();
            _parentId = source.ParentId;
            _bimObjectId = source.GetIfcNodeIdFromAttributes();
            _ifcNodeRevisionUtc = source.GetIfcNodeVersionFromAttributes();
            // Only a boxed bool true counts. A missing attribute, false or a text value such as
            // "true" all give false.
            StoreLoadedStates = source.Attributes.TryGetValue(LoadedStatesAttributeName, out var storeLoadedStates) && storeLoadedStates is bool store && store;

            // Rebuilt on every update. Positions the repository does not know are skipped, and a
            // null position list counts as empty. A known position gets the first person who holds
            // it and is not deleted, or null when there is no such person.
            Responsible.Clear();
            var people = Repository.GetPeople().ToList();
            foreach (var positionId in source.GetRemarkResponsiblePositionsFromAttributes() ?? Enumerable.Empty<int>())
            {
                var position = Repository.GetOrganisationUnit(positionId);
                if (position == null)
                    continue;
                var person = people.FirstOrDefault(p => !p.IsDeleted && p.Positions.Any(x => x.Position == positionId));
                Responsible.Add(new ResponsiblePositionItem(person, position));
            }

            NotifyOfAllPropertiesChanged();
        }

        public async Task InitViewPoint(IDataObject source)
        {
            // Without a viewpoints service the current viewpoint is kept. Otherwise it becomes the
            // first one found, or null when there are none.
            if (_viewpointsService == null)
                return;
            var viewpoints = await _viewpointsService.GetViewpointsForParentAsync(source);
            ViewPoint = viewpoints.FirstOrDefault();
        }

        public IRemarkItem Clone()
        {
            var clone = new RemarkItem(_modelPartId, Repository, _viewpointsService, RemarkCommandsSource);
            // UpdateOrInitialize runs first to fill Source, Id, Type, StoreLoadedStates and
            // Responsible. The fields below then overwrite what it read with this item's current
            // values, so changes made in memory survive the copy.
            if (Source != null)
                clone.UpdateOrInitialize(Source);
            clone._state = _state;
            clone._userName = _userName;
            clone._date = _date;
            clone._description = _description;
            clone._placement = _placement;
            clone._parentId = _parentId;
            clone._bimObjectId = _bimObjectId;
            clone._ifcNodeRevisionUtc = _ifcNodeRevisionUtc;
            clone._viewPoint = _viewPoint;
            // The history entries are the same objects as in the original, not copies.
            foreach (var historyItem in HistoryItems)
                clone.HistoryItems.Add(historyItem);
            return clone;
        }

        public IRemarkItem WithBimObjectId(Guid bimObjectId)
        {
            var clone = (RemarkItem)Clone();
            // The field is set after cloning and raises no notification, and the original keeps
            // its own value. The other With methods work the same way.
            clone._bimObjectId = bimObjectId;
            return clone;
        }

        public IRemarkItem WithModelPartId(Guid modelPartId)
        {
            var clone = (RemarkItem)Clone();
            clone._modelPartId = modelPartId;
            return clone;
        }

        public IRemarkItem WithPlacement(Point3dfm placement)
        {
            var clone = (RemarkItem)Clone();
            clone._placement = placement;
            return clone;
        }

        public IRemarkItem WithCreator(string creator)
        {
            var clone = (RemarkItem)Clone();
            clone._userName = creator;
            return clone;
        }

        public void Dispose()
        {
            // Source, Id and the scalar fields stay as they are.
            Responsible.Clear();
            HistoryItems.Clear();
            ViewPoint = null;
        }
    }
}
