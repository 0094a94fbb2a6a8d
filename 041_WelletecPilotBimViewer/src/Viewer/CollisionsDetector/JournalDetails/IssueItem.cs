/*
 * Holds one detected collision between two IFC nodes as a bindable item, and converts it to and
 * from the stored collision record. Update copies a collision in and ToCollision copies it back
 * out. Date is kept in local time and returned in UTC. CollisionMesh builds bounds from the flat
 * vertex array, moved by the translation part of the transformation matrix, and wraps the mesh as
 * a tessellation. The history menu works in order: SetHistoryItems creates an empty list, opening
 * the menu adds a loading placeholder, and a background query then replaces it if the list was not
 * swapped meanwhile.
 */
using Welletec.Pilot.BimUtils;
using Welletec.Pilot.BimViewer.Controls.ToolbarItems;
using Welletec.Pilot.BimViewer.Properties;
using Welletec.Pilot.BimViewer.Tools;
using Welletec.Pilot.BimViewer.ViewModel;
using Welletec.Pilot.BimViewer.Viewer.Remarks.Items;
using Welletec.Pilot.SDK;
using Welletec.Pilot.Theme;
using Welletec.Pilot.Theme.Controls;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Media.Media3D;

namespace Welletec.Pilot.BimViewer.Viewer.CollisionsDetector.JournalDetails
{
    public class IssueItem : PropertyChangedBase
    {
        private string _counter;
        private DateTime _date;
        private double _volume;
        private IUserState _state = null;
        private IfcNodeId _historyItemsSourceNodeId;
        private ObservableCollection<IToolbarItem> _historyItems;

        /// <summary>
        /// Both part references stay -1 unless set from outside, and ToCollision copies them
        /// unchanged.
        /// </summary>
        public int FirstModelPartRef { get; set; } = -1;

        public int SecondModelPartRef { get; set; } = -1;
        public IssueItem(ICollisionsHostViewModel hostViewModel, Guid id, IfcNodeId firstNode, IfcNodeId secondNode)
        {
            HostViewModel = hostViewModel;

            Id = id;
            FirstIfcNode = firstNode;
            SecondIfcNode = secondNode;
        }

        public ICollisionsHostViewModel HostViewModel { get; }

        public DateTime Date
        {
            get => _date;
            set
            {
                _date = value;
                NotifyOfPropertyChange(nameof(Date));
            }
        }

        public double Volume
        {
            get => _volume;
            set
            {
                _volume = value;
                NotifyOfPropertyChange(nameof(Volume));
            }
        }

        public string Counter
        {
            get => _counter;
            set
            {
                _counter = value;
                NotifyOfPropertyChange(nameof(Counter));
            }
        }

        public IUserState State
        {
            get => _state;
            set
            {
                _state = value;
                NotifyOfPropertyChange(nameof(State));
                // IsStateShown is derived from State, so bindings to it are notified here too.
                NotifyOfPropertyChange(nameof(IsStateShown));
            }
        }

        /// <summary>
        /// False for a null state or one whose IsNone returns true.
        /// </summary>
        public bool IsStateShown => State != null && !State.IsNone();

        public Guid Id { get; }

        public IfcNodeId FirstIfcNode { get; }
        public IfcNodeId SecondIfcNode { get; }

        public CollisionMesh Mesh { get; set; }

        public string FirstNodeType { get; set; }

        public string SecondNodeType { get; set; }

        public override string ToString()
        {
            return Counter;
        }

        public ObservableCollection<IToolbarItem> HistoryItems
        {
            get => _historyItems;
            private set
            {
                _historyItems = value;
                NotifyOfPropertyChange(nameof(HistoryItems));
            }
        }

        /// <summary>
        /// Write-only. Any assigned value, true or false, starts a load while the list is empty. It
        /// expects SetHistoryItems to have created the list first.
        /// </summary>
        public bool IsHistoryItemsMenuOpen
        {
            set
            {
                if (!HistoryItems.Any())
                {
                    LoadHistoryItems();
                }
            }
        }

        private void LoadHistoryItems()
        {
            // The disabled placeholder makes the list non-empty, so opening the menu again during
            // the load does not start a second query.
            var toolbarButtonItem = new ToolbarButtonItem("loading");
            toolbarButtonItem.WithHeader(Resources.DataLoadingHeader)
                .WithIsEnabled(false);
            HistoryItems.Add(toolbarButtonItem);
            LoadHistoryItemsAsync();
        }

        private async void LoadHistoryItemsAsync()
        {
            // The node id and list are captured before the await, so the query and the later check
            // use the values from when loading began.
            var nodeId = _historyItemsSourceNodeId;
            var targetItems = HistoryItems;
            var items = await Task.Run(() =>
            {
                // The query runs on the thread pool. Everything after the await touches
                // HistoryItems again.
                return HostViewModel.MainViewModel.GetHistoryIfRemarkIsOutdated(nodeId,
                    DateTime.MinValue);
            });
            // The source may have changed while the query ran; the result then belongs to an old list.
            if (targetItems == null || !ReferenceEquals(targetItems, HistoryItems))
            {
                return;
            }
            // On a null or empty result the placeholder stays. Because the list is not empty,
            // later menu opens do not retry.
            if (items == null || !items.Any())
            {
                return;
            }
            // Clearing removes the placeholder before the versions are listed.
            HistoryItems.Clear();
            var index = 0;

            foreach (var objectVersion in items)
            {
                var historyItem = new RemarkHistoryItem
                {
                    State = objectVersion.ObjectState,
                    Revision = objectVersion.Revision.ToLocalTime()
                };
                // The builder targets HistoryItems. The index gives each entry a distinct name,
                // such as miNavigateToVersion0 and then miNavigateToVersion1. The command
                // parameter carries the revision as returned, while the header shows it in local
                // time.
                var toolbarButtonBuilder = new ToolbarBuilder(HistoryItems)
                    .AddMenuItem($"miNavigateToVersion{index}")
                    .WithHeader(historyItem)
                    .WithCommand(HostViewModel.NavigateToIssueVersion)
                    .WithCommandParameter(new Tuple<IssueItem, DateTime>(this, objectVersion.Revision))
                    .WithHint(Resources.LoadBeforeChangesHeader);
                // Removed versions get the delete icon. Other states keep the default look.
                if (historyItem.State == IfcNodeState.Removed)
                {
                    toolbarButtonBuilder.WithIcon(Icons.Instance.DeleteIcon);
                }
                ++index;
            }
        }

        /// <summary>
        /// Null drops the list. A new id gives a fresh empty list, so the next menu open loads
        /// again, and an older pending load sees a different list and discards its result.
        /// </summary>
        public void SetHistoryItems(IfcNodeId? historyItemsSourceNodeId)
        {
            if (null == historyItemsSourceNodeId)
            {
                HistoryItems = null;
                return;
            }
            _historyItemsSourceNodeId = historyItemsSourceNodeId.Value;
            HistoryItems = new ObservableCollection<IToolbarItem>();
        }

        public void Update(ICollision updated)
        {
            Counter = updated.Counter;
            // Stored in local time. ToCollision converts it back with ToUniversalTime.
            Date = updated.DateUtc.ToLocalTime();
            State = HostViewModel.GetItemState(updated.StateId);
            // A new CollisionMesh is built on every update, so the mesh Id changes each time.
            Mesh = new CollisionMesh(updated.Mesh, updated.Transformation);
            Volume = updated.Volume;
        }

        /// <summary>
        /// Uses the same three values as Equals, so equal items hash alike. XOR makes swapped node
        /// pairs hash the same, but Equals still tells them apart.
        /// </summary>
        public override int GetHashCode()
        {
            return FirstIfcNode.GetHashCode() ^ SecondIfcNode.GetHashCode() ^ Id.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            var other = obj as IssueItem;
            return other != null && Id == other.Id && FirstIfcNode == other.FirstIfcNode && SecondIfcNode == other.SecondIfcNode;
        }
    }

    public class CollisionMesh
    {
        public CollisionMesh(ModelMesh mesh, double[] transformation)
        {
            Transformation = transformation;
            Id = Guid.NewGuid();
            // The bounds start at opposite extremes, so the first vertex replaces all six values.
            var minPointX = double.MaxValue;
            var minPointY = double.MaxValue;
            var maxPointX = double.MinValue;
            var maxPointY = double.MinValue;
            var minPointZ = double.MaxValue;
            var maxPointZ = double.MinValue;
            // With no mesh or vertices, NodeProperties, Tessellation and NodeId stay unset, Max
            // and Min keep their defaults, and IsContainsGeomerty returns false.
            if (mesh?.Vertices != null)
            {
                // Vertices are read as flat x, y, z triples. For example, [1,2,3, 4,0,6] gives min
                // (1,0,3) and max (4,2,6).
                for (var i = 0; i < mesh.Vertices.Length; i = i + 3)
                {
                    minPointX = Math.Min(minPointX, mesh.Vertices[i]);
                    minPointY = Math.Min(minPointY, mesh.Vertices[i + 1]);
                    minPointZ = Math.Min(minPointZ, mesh.Vertices[i + 2]);
                    maxPointX = Math.Max(maxPointX, mesh.Vertices[i]);
                    maxPointY = Math.Max(maxPointY, mesh.Vertices[i + 1]);
                    maxPointZ = Math.Max(maxPointZ, mesh.Vertices[i + 2]);
                }
                NodeProperties = new MeshProperties()
                {
                    MeshPlacement = Transformation
                };

                // Only elements 3, 7 and 11 of a 16-element matrix are used as the offset, and any
                // other length gives zero. With element 3 equal to 10, an X range of 1 to 4
                // becomes 11 to 14. Rotation or scale entries do not affect the bounds.
                var transX = Transformation != null && Transformation.Length == 16 ? Transformation[3] : 0;
                var transY = Transformation != null && Transformation.Length == 16 ? Transformation[7] : 0;
                var transZ = Transformation != null && Transformation.Length == 16 ? Transformation[11] : 0;

                Max = new Point3dfm
                { X = (float)(maxPointX + transX), Y = (float)(maxPointY + transY), Z = (float)(maxPointZ + transZ) };
                Min = new Point3dfm
                { X = (float)(minPointX + transX), Y = (float)(minPointY + transY), Z = (float)(minPointZ + transZ) };

                // The tessellation gets its own new id. Its NodeId and the IfcNodeId both reuse
                // the mesh Id, paired with Guid.Empty.
                var id = Guid.NewGuid();
                NodeId = new IfcNodeId(Id, Guid.Empty);
                Tessellation = new Tessellation()
                {
                    ModelMesh = mesh,
                    Id = id,
                    NodeId = Id
                };
            }
        }

        public Guid Id { get; }
        public MeshProperties NodeProperties { get; }
        public Tessellation Tessellation { get; }
        public IfcNodeId NodeId { get; }
        public double[] Transformation { get; }
        public Point3dfm Max { get; }
        public Point3dfm Min { get; }

        /// <summary>
        /// True only when vertices were present at construction.
        /// </summary>
        public bool IsContainsGeomerty()
        {
            return Tessellation != null && NodeProperties != null;
        }
    }

    internal static class IssueItemExtension
    {
        /// <summary>
        /// A null State maps to Guid.Empty. A missing mesh leaves both Mesh and Transformation null
        /// in the record.
        /// </summary>
        public static Collision ToCollision(this IssueItem item)
        {
            var collision = new Collision()
            {
                Id = item.Id,
                StateId = item.State == null ? Guid.Empty : item.State.Id,
                DateUtc = item.Date.ToUniversalTime(),
                Counter = item.Counter,
                FirstElementId = item.FirstIfcNode,
                Mesh = item.Mesh?.Tessellation?.ModelMesh,
                Transformation = item.Mesh?.Transformation,
                FirstType = item.FirstNodeType,
                SecondElementId = item.SecondIfcNode,
                SecondType = item.SecondNodeType,
                Volume = item.Volume,
                SecondModelPartReference = item.SecondModelPartRef,
                FirstModelPartReference = item.FirstModelPartRef
            };
            return collision;
        }
    }
}
