/*
 * Holds one remark as the viewer uses it: identity, type, state, author, date, text, placement,
 * links to a BIM object, node and model part, the responsible positions, the source data object,
 * its repository and a viewpoint. The item implements IDisposable, so whoever creates it must
 * dispose it. UpdateOrInitialize fills the item from a data object, and InitViewPoint loads the
 * viewpoint asynchronously. Clone and the With methods produce items with changed fields.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Welletec.Pilot.BimUtils;
using Welletec.Pilot.BimViewer.Viewer.Viewpoints;
using Welletec.Pilot.SDK;

namespace Welletec.Pilot.BimViewer.Viewer.Remarks.Items
{
    public interface IRemarkItem : IDisposable
    {
        Guid Id { get; }

        /// <summary>
        /// Тип замечания
        /// </summary>
        IType Type { get; }

        IUserState State { get; set; }

        /// <summary>
        /// Нужно ли показывать в сцене
        /// </summary>
        bool IsVisible { get; }

        string UserName { get; set; }

        DateTime Date { get; set; }

        string Description { get; set; }

        BimUtils.Point3dfm Placement { get; set; }

        Guid ParentId { get; set; }

        Guid BimObjectId { get; set; }
        /// <summary>
        /// NodeId has no setter, while BimObjectId and ModelPartId beside it can be set.
        /// </summary>
        IfcNodeId NodeId { get; }
        Guid ModelPartId { get; set; }
        DateTime IfcNodeRevisionUtc { get; set; }

        /// <summary>
        /// Responsible positions are an ObservableCollection, so views bound to it see additions
        /// and removals.
        /// </summary>
        ObservableCollection<ResponsiblePositionItem> Responsible { get; }

        IDataObject Source { get; }

        IObjectsRepository Repository { get; }

        IViewpointItem ViewPoint { get; }

        bool StoreLoadedStates { get; }

        IRemarkCommandsSource RemarkCommandsSource { get; }

        /// <summary>
        /// History arrives as a sequence of IfcNode values, not as remark items.
        /// </summary>
        void SetHistoryItems(System.Collections.Generic.IEnumerable<BimUtils.IfcNode> historyItems);

        bool IsInitialized { get; }

        void UpdateOrInitialize(Welletec.Pilot.SDK.IDataObject source);

        /// <summary>
        /// Returns a Task, so a caller that needs the viewpoint must await it before reading
        /// ViewPoint.
        /// </summary>
        Task InitViewPoint(IDataObject source);

        IRemarkItem Clone();

        /// <summary>
        /// Each With method returns an IRemarkItem, so calls can be chained, for example
        /// Clone().WithBimObjectId(id).WithCreator(name).
        /// </summary>
        IRemarkItem WithBimObjectId(Guid bimObjectId);

        IRemarkItem WithModelPartId(Guid modelPartId);

        IRemarkItem WithPlacement(BimUtils.Point3dfm placement);

        IRemarkItem WithCreator(string creator);
    }
}
