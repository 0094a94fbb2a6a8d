/*
 * Describes a model tree node: its Guid, parent Guid, name, type and model part information.
 */
using System;
using Welletec.Pilot.BimUtils.Database;

namespace Welletec.Pilot.BimUtils
{
    public interface INode
    {
        Guid Guid { get; }

        IModelPartInfo ModelPartInfo { get; }

        Guid ParentGuid { get; }

        string Name { get; }

        string Type { get; }
    }
}
