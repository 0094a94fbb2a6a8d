/*
 * Model part info that carries only a real Id. Every other member is empty or default, it always
 * reports as loaded, and unlike EmptyModelPartInfo its IsIfc is fixed to true.
 */
using System;

namespace Welletec.Pilot.BimUtils.Database
{
    public class PartialModelPartInfo : IModelPartInfo
    {
        public Guid ParentId { get; } = Guid.Empty;
        public Guid IfcProjectId { get; } = Guid.Empty;
        public ModelPartPlacement Placement { get; } = ModelPartPlacement.EmptyModelPartPlacement();
        
        public PartialModelPartInfo(Guid id)
        {
            Id = id;
        }

        public Guid Id { get; }
        public string ModelPartName => string.Empty;
        public bool IsIfc => true;
        public int? TypeId => null;
        public string TypeTitle => string.Empty;
        public bool IsLoaded => true;
        public Guid ShortcutId => Guid.Empty;
        public (ModelPartLoadingState state, string message) ModelPartState => (ModelPartLoadingState.Loaded, string.Empty);
    }
}
