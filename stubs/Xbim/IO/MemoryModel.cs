// Stand-in for Xbim.IO.Memory.MemoryModel and Xbim.Ifc4's concrete entity classes (Xbim.Essentials):
// an in-memory model that creates new IFC4 entities (Instances.New<T>), numbered from #1, inside a
// transaction, as 037's shell-based B-rep converter builds a line between two points. Only the
// entity classes that converter makes are here: IfcLine, IfcCartesianPoint, IfcVector, IfcDirection.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Xbim.Common;
using Xbim.Common.Metadata;
using Xbim.Common.Step21;
using Xbim.Ifc4.Interfaces;
using Xbim.Ifc4.MeasureResource;

namespace Xbim.Ifc4
{
    /// <summary>Stand-in for Xbim's IFC4 entity factory: the schema the memory model's entities belong to.</summary>
    public class EntityFactoryIfc4
    {
    }
}

namespace Xbim.IO.Memory
{
    /// <summary>Stand-in for Xbim's in-memory model: new entities, held by label.</summary>
    public class MemoryModel : IModel, IDisposable
    {
        private readonly MemoryEntityCollection _instances;

        /// <summary>
        /// The factory and logger factory are ignored in this stub, unlike Xbim's MemoryModel,
        /// which creates its entities through the given factory; here entities come only from new
        /// T() in MemoryEntityCollection.New.
        /// </summary>
        public MemoryModel(Xbim.Ifc4.EntityFactoryIfc4 factory, object loggerFactory = null)
        {
            _instances = new MemoryEntityCollection(this);
        }

        public MemoryEntityCollection Instances => _instances;
        IReadEntityCollection IModel.Instances => _instances;
        public IModelFactors ModelFactors { get; } = new MemoryModelFactors();
        /// <summary>
        /// This stub always gives null, while Xbim's MemoryModel gives a header object.
        /// </summary>
        public IStepFileHeader Header => null;

        internal bool InTransaction { get; set; }

        public MemoryTransaction BeginTransaction(string name)
        {
            if (InTransaction)
                throw new InvalidOperationException("A transaction is already open.");
            InTransaction = true;
            return new MemoryTransaction(this, name);
        }

        public void Dispose()
        {
        }
    }

    /// <summary>Stand-in for Xbim's transaction of a memory model: entities are created only inside one.</summary>
    public class MemoryTransaction : IDisposable
    {
        private readonly MemoryModel _model;

        internal MemoryTransaction(MemoryModel model, string name)
        {
            _model = model;
            Name = name;
        }

        public string Name { get; }

        public void Commit() => _model.InTransaction = false;

        /// <summary>
        /// Disposing only closes the transaction and keeps every entity created in it, committed or
        /// not, unlike Xbim, where disposing a transaction that was never committed rolls its
        /// changes back.
        /// </summary>
        public void Dispose() => _model.InTransaction = false;
    }

    internal class MemoryModelFactors : IModelFactors
    {
        public double Precision => 1e-5;
        public double AngleToRadiansConversionFactor => 1;
        public double LengthToMetresConversionFactor => 1;
    }

    /// <summary>Stand-in for Xbim's entity collection of a memory model.</summary>
    public class MemoryEntityCollection : IReadEntityCollection
    {
        private readonly MemoryModel _model;
        private readonly List<IPersistEntity> _entities = new List<IPersistEntity>();

        internal MemoryEntityCollection(MemoryModel model)
        {
            _model = model;
        }

        public T New<T>() where T : MemoryEntity, new() => New<T>(null);

        public T New<T>(Action<T> init) where T : MemoryEntity, new()
        {
            if (!_model.InTransaction)
                throw new InvalidOperationException("Entities are created inside a transaction.");
            var entity = new T();
            entity.Attach(_model, _entities.Count + 1);
            _entities.Add(entity);
            init?.Invoke(entity);
            return entity;
        }

        public IPersistEntity this[int label] => label >= 1 && label <= _entities.Count ? _entities[label - 1] : null;
        public long Count => _entities.Count;
        public IEnumerable<T> OfType<T>() where T : IPersist => _entities.OfType<T>();
        public IEnumerable<T> OfType<T>(bool activate) where T : IPersist => OfType<T>();
        public T FirstOrDefault<T>() where T : IPersist => OfType<T>().FirstOrDefault();
        public IEnumerator<IPersistEntity> GetEnumerator() => _entities.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>Base of the memory model's entities: label and model.</summary>
    public abstract class MemoryEntity : IPersistEntity
    {
        public int EntityLabel { get; private set; }
        public IModel Model { get; private set; }
        public abstract ExpressType ExpressType { get; }

        internal void Attach(IModel model, int label)
        {
            Model = model;
            EntityLabel = label;
        }
    }
}

namespace Xbim.Ifc4.GeometryResource
{
    using Xbim.IO.Memory;

    public class IfcCartesianPoint : MemoryEntity, IIfcCartesianPoint
    {
        public override ExpressType ExpressType => ExpressType.Of(typeof(IIfcCartesianPoint));
        public IItemSet<IfcLengthMeasure> Coordinates { get; } = new ItemSet<IfcLengthMeasure>();
        public double X => Coordinates.Count > 0 ? Coordinates[0] : double.NaN;
        public double Y => Coordinates.Count > 1 ? Coordinates[1] : double.NaN;
        public double Z => Coordinates.Count > 2 ? Coordinates[2] : double.NaN;

        public void SetXYZ(double x, double y, double z)
        {
            Coordinates.Clear();
            Coordinates.Add(x);
            Coordinates.Add(y);
            Coordinates.Add(z);
        }
    }

    public class IfcDirection : MemoryEntity, IIfcDirection
    {
        public override ExpressType ExpressType => ExpressType.Of(typeof(IIfcDirection));
        public IItemSet<IfcReal> DirectionRatios { get; } = new ItemSet<IfcReal>();
        public int Dim => DirectionRatios.Count;
        public double X => DirectionRatios.Count > 0 ? DirectionRatios[0] : double.NaN;
        public double Y => DirectionRatios.Count > 1 ? DirectionRatios[1] : double.NaN;
        public double Z => DirectionRatios.Count > 2 ? DirectionRatios[2] : double.NaN;

        public void SetXYZ(double x, double y, double z)
        {
            DirectionRatios.Clear();
            DirectionRatios.Add(x);
            DirectionRatios.Add(y);
            DirectionRatios.Add(z);
        }
    }

    public class IfcVector : MemoryEntity, IIfcVector
    {
        public override ExpressType ExpressType => ExpressType.Of(typeof(IIfcVector));
        public IfcDirection Orientation { get; set; }
        IIfcDirection IIfcVector.Orientation => Orientation;
        public IfcLengthMeasure Magnitude { get; set; }
    }

    public class IfcLine : MemoryEntity, IIfcLine
    {
        public override ExpressType ExpressType => ExpressType.Of(typeof(IIfcLine));
        public IfcCartesianPoint Pnt { get; set; }
        IIfcCartesianPoint IIfcLine.Pnt => Pnt;
        public IfcVector Dir { get; set; }
        IIfcVector IIfcLine.Dir => Dir;
        public int Dim => Pnt?.Coordinates.Count ?? 0;
    }
}
