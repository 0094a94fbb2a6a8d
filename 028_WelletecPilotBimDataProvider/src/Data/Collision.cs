/*
 * Adapts a BimUtils collision to the SDK ICollision interface. Both element ids and the mesh are
 * wrapped once in the constructor. Every other property reads through to the wrapped collision on
 * each access.
 */
using System;
using Welletec.Pilot.Bim.SDK;
using BimUtils = Welletec.Pilot.BimUtils;

namespace Welletec.Pilot.Bim.DataProvider.Data
{
    public class Collision : ICollision
    {
        private readonly BimUtils.ICollision _collision;
        private readonly ModelElementId _firstElementId;
        private readonly ModelElementId _secondElementId;
        private readonly MeshDefinition _meshDefinition;

        public Collision(BimUtils.ICollision collision)
        {
            _collision = collision;
            // The part and node ids are read here once into new ModelElementId objects. Later
            // changes to the source's id objects don't show through FirstElementId or
            // SecondElementId.
            _firstElementId = new ModelElementId(collision.FirstElementId.ModelPartId, collision.FirstElementId.NodeId);
            _secondElementId = new ModelElementId(collision.SecondElementId.ModelPartId, collision.SecondElementId.NodeId);
            _meshDefinition = new MeshDefinition(collision.Mesh);
        }

        public Guid Id => _collision.Id;
        public IModelElementId FirstElementId => _firstElementId;
        public IModelElementId SecondElementId => _secondElementId;
        public DateTime FoundDateTime => _collision.DateUtc;
        public IMeshDefinition MeshDefinition => _meshDefinition;
        public double[] Transformation => _collision.Transformation;
        public Guid StateId => _collision.StateId;
        /// <summary>
        /// Name is filled from the source's Counter value, not from a name field.
        /// </summary>
        public string Name => _collision.Counter;

        public double Volume => _collision.Volume;

        public string FirstType => _collision.FirstType;

        public string SecondType => _collision.SecondType;
    }
}
