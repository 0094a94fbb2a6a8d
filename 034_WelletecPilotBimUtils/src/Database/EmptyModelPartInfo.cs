/*
 * Placeholder model part with empty ids, names and placement and a null TypeId. It always reports
 * itself as loaded with no message. Only IsIfc can vary, and it defaults to true.
 */
using System;

namespace Welletec.Pilot.BimUtils.Database
{
    public class EmptyModelPartInfo : IModelPartInfo
    {
        public Guid Id { get; } = Guid.Empty;
        public Guid ParentId { get; } = Guid.Empty;
        public Guid IfcProjectId { get; } = Guid.Empty;
        public string ModelPartName { get; } = string.Empty;
        public bool IsIfc { get; }
        public int? TypeId { get; }
        public string TypeTitle { get; } = string.Empty;
        public bool IsLoaded { get; } = true;
        public Guid ShortcutId => Guid.Empty;
        public ModelPartPlacement Placement { get; } = ModelPartPlacement.EmptyModelPartPlacement();
        public (ModelPartLoadingState state, string message) ModelPartState => (ModelPartLoadingState.Loaded, string.Empty);

        public EmptyModelPartInfo(bool isIfc = true)
        {
            IsIfc = isIfc;
        }
    }
}
