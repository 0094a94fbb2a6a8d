/*
 * Read-only description of a model part: ids, name, IFC flag, optional type id, type title,
 * placement, and a loading state tuple that pairs a ModelPartLoadingState with a message.
 */
using System;

namespace Welletec.Pilot.BimUtils.Database
{
    public interface IModelPartInfo
    {
        Guid Id { get; }
        Guid ShortcutId { get; }
        Guid ParentId { get; }
        Guid IfcProjectId { get; }
        string ModelPartName { get; }
        bool IsIfc { get; }
        int? TypeId { get; }
        string TypeTitle { get; }
        ModelPartPlacement Placement { get; }

        (ModelPartLoadingState state, string message) ModelPartState { get; }
    }

    public enum ModelPartLoadingState
    {
        Unloaded,
        Exception,
        Loading,
        Loaded,
        NotInitialized,
        Normal,
        WholeProps
    }
}
