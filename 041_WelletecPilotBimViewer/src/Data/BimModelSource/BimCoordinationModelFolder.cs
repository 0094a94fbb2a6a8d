/*
 * Represents a coordination-model folder in the update data service as a single IfcNode of type
 * "ModelPartFolder", placed at a zero origin with an empty placement. The constructor publishes
 * the node immediately. SetSource publishes it again only when the parent id or display name
 * changes.
 */
using System;
using Welletec.Pilot.BimUtils;
using Welletec.Pilot.BimViewer.Data.DataUpdateService;
using Welletec.Pilot.SDK;

namespace Welletec.Pilot.BimViewer.Data.BimModelSource;

internal class BimCoordinationModelFolder : IBimCoordinationModelFolder
{
    private readonly IUpdateDataService _updateDataService;

    private IDataObject _source;

    public BimCoordinationModelFolder(IDataObject source, IUpdateDataService updateDataService)
    {
        _updateDataService = updateDataService;
        _source = source;
        OnBimFolderChanged();
    }

    public Guid Id => _source.Id;
    public Guid ParentId => _source.ParentId;

    /// <summary>
    /// The node id pairs the folder id with Guid.Empty as its second part.
    /// </summary>
    public IfcNodeId NodeId => new(Id, Guid.Empty);

    public string Name => _source.DisplayName;

    public void SetSource(IDataObject folder)
    {
        // A folder whose parent and display name both match the current source is dropped, so any
        // other difference sends no update.
        if (_source?.ParentId != folder.ParentId || _source?.DisplayName != folder.DisplayName)
        {
            _source = folder;
            OnBimFolderChanged();
        }
    }

    private void OnBimFolderChanged()
    {
        var folder = new IfcNode
        {
            Guid = _source.Id,
            ParentGuid = _source.ParentId,
            Name = _source.DisplayName,
            Type = "ModelPartFolder"
        };

        _updateDataService.AddOrUpdateNodes([folder], new Vector3d(0.0, 0.0, 0.0), ModelPartPlacement.EmptyModelPartPlacement());
    }
}
