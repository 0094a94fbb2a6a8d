/*
 * Describes a coordination model folder by its id, parent id, node id and name, with its source
 * taken from an SDK data object.
 */
using System;
using Welletec.Pilot.BimUtils;
using Welletec.Pilot.SDK;

namespace Welletec.Pilot.BimViewer.Data.BimModelSource
{
    internal interface IBimCoordinationModelFolder
    {
        Guid Id { get; }

        Guid ParentId { get; }

        IfcNodeId NodeId { get; }

        string Name { get; }

        void SetSource(IDataObject folder);
    }
}
