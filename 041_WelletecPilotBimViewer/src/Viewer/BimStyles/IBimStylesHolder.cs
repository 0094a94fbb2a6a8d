/*
 * Contract for the coloring styles of a coordination model. It covers initialization with a search
 * service, subscription to changes, creating and looking up styles by Guid, and applying,
 * disabling, hiding or showing styles in bulk.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Welletec.Pilot.Bim.SDK.Search;
using Welletec.Pilot.BimUtils;
using Welletec.Pilot.BimViewer.Viewer.BrowserControl;
using Welletec.Pilot.Common;
using Welletec.Pilot.SDK;

namespace Welletec.Pilot.BimViewer.Viewer.BimStyles
{
    public interface IBimStylesHolder
    {
        Task InitializeStylesAsync(IDataObject coordinationModel, IModelSearchService modelSearchService);
        Task SubscribeChanges(IDataObject coordinationModel, CancellationToken ct);
        /// <summary>
        /// Maps each IfcNodeId to a color and an apply flag, so a node can hold a color that is not
        /// currently applied.
        /// </summary>
        Task<Dictionary<IfcNodeId, (ColorS color, bool apply)>> StyleStateAsync();
        BimStyle GetStyle(Guid id);
        BimStyle CreateStyle(IDataObject source, bool subscribe);
        BimStyle CreateEmptyStyle(Guid guid, Guid directoryId);
        Task ApplyStyleAsync(List<BimStyle> styles);
        Task DisableStyleAsync(List<BimStyle> styles);
        /// <summary>
        /// The key is a search Guid paired with its color and flag, and apply is passed separately
        /// from that flag.
        /// </summary>
        Task ApplyStyleSettingAsync(KeyValuePair<Guid, (ColorS, bool)> search, bool apply);
        void SetStyleInterfaces(IBimStylesTypeProvider typeProvider, IBrowserCommandSource browserCommandSource);
        Guid CoordinationModelId { get; }
        Task HideAllStylesAsync();
        Task ShowAllStylesAsync();
    }
}
