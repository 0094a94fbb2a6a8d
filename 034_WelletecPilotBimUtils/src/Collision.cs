using System;
using System.Linq;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.BimUtils.CollisionDetector;

namespace Welletec.Pilot.BimUtils
{
    public class Collision : ICollision, IProvideDto<Collision>, IClonableTo<Collision>
    {
        /// <summary>
        /// Gets or sets collision id.
        /// </summary>
        public Guid Id { get; set; }

        /// <summary>
        /// Gets or sets date.
        /// </summary>
        public DateTime DateUtc { get; set; }

        /// <summary>
        /// Gets or sets state id.
        /// </summary>
        public Guid StateId { get; set; }

        /// <summary>
        /// Gets or sets first element id.
        /// </summary>
        public IfcNodeId FirstElementId { get; set; }

        /// <summary>
        /// Gets or sets second element id.
        /// </summary>
        public IfcNodeId SecondElementId { get; set; }

        /// <summary>
        /// Gets or sets first element type.
        /// </summary>
        public string FirstType { get; set; }

        /// <summary>
        /// Gets or sets second element type.
        /// </summary>
        public string SecondType { get; set; }

        /// <summary>
        /// Gets or sets collision mesh.
        /// </summary>
        public ModelMesh Mesh { get; set; }

        /// <summary>
        /// Gets or sets collision transformation.
        /// </summary>
        public double[] Transformation { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the collision is weak.
        /// </summary>
        public bool IsWeak { get; set; }

        /// <summary>
        /// Gets or sets collision description.
        /// </summary>
        public string Counter { get; set; }

        /// <summary>
        /// Gets first element node id.
        /// </summary>
        [Obsolete("Use new FirstElementId property.")]
        public Guid FirstId => FirstElementId.NodeId;

        /// <summary>
        /// Gets second element node id.
        /// </summary>
        [Obsolete("Use new SecondElementId property.")]
        public Guid SecondId => SecondElementId.NodeId;

        /// <summary>
        /// Gets collision description.
        /// </summary>
        [Obsolete("Use new Counter property.")]
        public string Description => Counter;

        /// <summary>
        /// Gets collision meshes.
        /// </summary>
        [Obsolete("Use new Mesh property.")]
        public ModelMesh[] Meshes
        {
            // Wraps the single Mesh so callers of the older array API get one element, or an empty
            // array when Mesh is null.
            get { return Mesh != null ? new[] { Mesh } : Array.Empty<ModelMesh>(); }
        }

        /// <summary>
        /// Gets cluster id.
        /// </summary>
        public CollisionId ClusterId
        {
            // Built anew on each read from the current element ids, so it follows any later change
            // to them.
            get { return new CollisionId(FirstElementId, SecondElementId); }
        }

        /// <summary>
        /// -1 is the default, kept until a volume is assigned.
        /// </summary>
        public double Volume { get; set; } = -1;

        /// <summary>
        /// -1 means no model part reference. CollisionResults.Add skips the map entry for that side
        /// when it sees this value.
        /// </summary>
        public int FirstModelPartReference { get; set; } = -1;
        public int SecondModelPartReference { get; set; } = -1;

        /// <summary>
        /// The object serves as its own DTO, so changes to Dto change this instance.
        /// </summary>
        public Collision Dto => this;

        public Collision Clone()
        {
            // A shallow copy: Mesh and the Transformation array are shared with the source, not
            // duplicated.
            return new Collision
            {
                Id = Id,
                DateUtc = DateUtc,
                StateId = StateId,
                FirstElementId = FirstElementId,
                SecondElementId = SecondElementId,
                FirstType = FirstType,
                SecondType = SecondType,
                Mesh = Mesh,
                Transformation = Transformation,
                IsWeak = IsWeak,
                Counter = Counter,
                Volume = Volume,
                FirstModelPartReference = FirstModelPartReference,
                SecondModelPartReference = SecondModelPartReference
            };
        }

        public int GetTransformationHashCode()
        {
            // Order-sensitive fold seeded with 397. With values [a, b] it gives ((397*397 ^
            // h(a))*397) ^ h(b). A null Transformation throws.
            return Transformation.Aggregate(397, (current, x) => current * 397 ^ x.GetHashCode());
        }
    }
}
