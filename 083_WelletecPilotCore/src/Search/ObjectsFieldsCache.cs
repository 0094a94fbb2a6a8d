/*
 * Holds one reusable set of Lucene field instances for building object documents, so each document
 * is filled by setting values on existing fields instead of creating new ones. Single-valued
 * fields are plain properties. Multi-valued fields come from FieldPool instances, which hand out
 * fields in order and grow on demand. ResetPools rewinds all six pools and is needed before
 * filling the next document so that earlier instances are reused. The integer fields share one
 * exact-match field type that is built once.
 */
using System;
using System.Collections.Generic;
using Lucene.Net.Documents;
using Lucene.Net.Util;

namespace Welletec.Pilot.Core.Search
{
    internal class ObjectsFieldsCache
    {
        private static readonly FieldType ExactInt32 = CreateExactInt32();

        private static FieldType CreateExactInt32()
        {
            // Precision step Int32.MaxValue indexes each number as a single full-precision term,
            // which serves exact term matching rather than fast numeric range queries.
            var result = new FieldType(Int32Field.TYPE_NOT_STORED)
            {
                NumericPrecisionStep = Int32.MaxValue
            };

            // Freezing makes the shared type immutable, since every integer field of every cache
            // instance uses it.
            result.Freeze();
            return result;
        }

        public void ResetPools()
        {
            AccessAncestors.Reset();
            Context.Reset();
            SnapshotsCreatedValues.Reset();
            StateIdValues.Reset();
            SignAwaitingPositions.Reset();
            SignedPositions.Reset();
        }

        /// <summary>
        /// Each field starts at 0 or an empty string, and callers set the real value for each
        /// document before adding it.
        /// </summary>
        public Int32Field TypeId { get; } = new Int32Field("DObject.TypeId", 0, ExactInt32);
        public Int32Field CreatorId { get; } = new Int32Field("DObject.CreatorId", 0, ExactInt32);
        public Int32Field ModifiedBy { get; } = new Int32Field("DObject.ModifiedBy", 0, ExactInt32);
        public Int32Field ObjectState { get; } = new Int32Field("DObject.State.State", 0, ExactInt32);
        public Int32Field StatePersonId { get; } = new Int32Field("DObject.State.PersonId", 0, ExactInt32);
        public Int32Field StatePosition { get; } = new Int32Field("DObject.State.PositionId", 0, ExactInt32);
        public Int32Field Level { get; } = new Int32Field("DObject.Level", 0, ExactInt32);
        public Int32Field IsSecret { get; } = new Int32Field("DObject.IsSecret", 0, ExactInt32);
        
        /// <summary>
        /// The size fields use Int64Field's default numeric settings and are stored, unlike the
        /// unstored exact 32-bit fields above.
        /// </summary>
        public Int64Field LargestFileSize { get; } = new Int64Field("DObject.LargestFileInActualSnapshotSizeInBytes", 0L, Field.Store.YES);
        public Int64Field AllFilesActualSize { get; } = new Int64Field("DObject.AllFilesInActualSnapshotSizeInBytes", 0L, Field.Store.YES);

        public Int64Field AllFilesSize { get; } =
            new Int64Field("DObject.AllFilesSizeInBytes", 0L, Field.Store.YES);

        public StringField ParentId { get; } = new StringField("DObject.ParentId", string.Empty, Field.Store.YES);
        public StringField Created { get; } = new StringField("DObject.Created", string.Empty, Field.Store.YES);
        public StringField ModifiedDate { get; } = new StringField("DObject.ModifiedDate", string.Empty, Field.Store.YES);
        public StringField StateDate { get; } = new StringField("DObject.State.Date", string.Empty, Field.Store.YES);
        public StringField SnapshotsCreated { get; } = new StringField("Dobject.SnapshotsCreated", string.Empty, Field.Store.YES);
        public StringField StateId { get; } = new StringField("DObject.StateId", string.Empty, Field.Store.YES);

        /// <summary>
        /// Binary doc values hold per-document id and access data that can be read column-wise
        /// without loading stored fields.
        /// </summary>
        public BinaryDocValuesField IdDocValues { get; } = new BinaryDocValuesField("DObject.Id", new BytesRef());
        public BinaryDocValuesField AccessDocValues { get; } = new BinaryDocValuesField("DObject.AccessData", new BytesRef());

        /// <summary>
        /// Pools serve fields that can repeat within one document, handing out as many instances as
        /// there are values.
        /// </summary>
        public FieldPool<SortedSetDocValuesField> AccessAncestors { get; } = new FieldPool<SortedSetDocValuesField>(
            () => new SortedSetDocValuesField("DObject.AccessAncestors", new BytesRef()));

        public FieldPool<StringField> Context { get; } = new FieldPool<StringField>(
            () => new StringField("DObject.Context", string.Empty, Field.Store.YES));

        public FieldPool<StringField> SnapshotsCreatedValues { get; } = new FieldPool<StringField>(
            () => new StringField("Dobject.SnapshotsCreated", string.Empty, Field.Store.YES));

        public FieldPool<StringField> StateIdValues { get; } = new FieldPool<StringField>(
            () => new StringField("DObject.StateId", string.Empty, Field.Store.YES));

        public FieldPool<Int32Field> SignAwaitingPositions { get; } = new FieldPool<Int32Field>(
            () => new Int32Field("DObject.SignAwaitingPositions", 0, ExactInt32));

        public FieldPool<Int32Field> SignedPositions { get; } = new FieldPool<Int32Field>(
            () => new Int32Field("DObject.SignedPositions", 0, ExactInt32));
    }

    /// <summary>
    /// Reuses created fields across documents: after Reset, n calls to Next return the first n
    /// fields created so far and create new ones only past that point.
    /// </summary>
    internal class FieldPool<T> where T: Field
    {
        private readonly Func<T> _factory;
        private int _cursor;
        private readonly List<T> _items = new List<T>();

        public FieldPool(Func<T> factory)
        {
            _factory = factory;
        }

        public void Reset()
        {
            _cursor = 0;
        }

        public T Next()
        {
            // Example: with three fields created and the cursor at 3, Next builds a fourth; after
            // Reset the next four calls return those same four instances.
            if(_cursor == _items.Count)
                _items.Add(_factory());
            return _items[_cursor++];
        }
    }
}
