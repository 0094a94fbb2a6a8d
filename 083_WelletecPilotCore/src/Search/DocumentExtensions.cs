/*
 * Turns objects and chat messages into Lucene documents for the search index. For an object, Fill
 * adds fields in a fixed order: identity and hierarchy, system numbers and dates, state and access
 * data, ancestor access entries, file totals and signatures, then attributes. Every field goes
 * through Add or AddBoth, where the optional filter accepts or drops it by name. Reused field
 * instances come from an ObjectsFieldsCache whose pools are reset at the start of each Fill, while
 * attribute fields are always created new.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.Common.Search;
using Welletec.Pilot.DataClasses;
using Lucene.Net.Documents;
using Lucene.Net.Index;
using Lucene.Net.Util;

namespace Welletec.Pilot.Core.Search
{
    /// <summary>
    /// Builds the index documents of objects and messages.
    /// Object document: the system fields of ObjectsFieldsCache (ids and dates as strings, dates in
    /// DateTools form at second resolution, numbers as numeric fields), the access blob and its
    /// ancestors as DocValues, and each attribute twice: under its own name and under
    /// "prefix.name" with the prefix of AttributeFieldTypePrefixes that its value kind takes.
    /// Every string value also goes to DObject.AllText.
    /// </summary>
    public static class DocumentExtensions
    {
        /// <summary>
        /// Fills the document with the object's fields. A field filter, when given, keeps only the
        /// fields it accepts; attributes must also pass its AcceptAttr.
        /// </summary>
        public static void Fill(this Document document, INObject obj, IFieldFilter fieldFilter = null)
        {
            // A new cache per call means the document owns its field instances, so the cache-reuse
            // rule of the internal overload does not apply here.
            Fill(document, obj, fieldFilter, new ObjectsFieldsCache());
        }

        /// <summary>
        /// The cache's field instances are put into the document, so the document must be used
        /// before the same cache fills the next one.
        /// </summary>
        internal static void Fill(this Document document, INObject obj, IFieldFilter fieldFilter, ObjectsFieldsCache fields)
        {
            if (document == null) throw new ArgumentNullException(nameof(document));
            if (obj == null) throw new ArgumentNullException(nameof(obj));
            if (fields == null) throw new ArgumentNullException(nameof(fields));

            // Resetting the pools lets the Next calls below hand out the cache's instances again
            // from the start for this document.
            fields.ResetPools();

            // The id goes in twice: as a stored string term for lookups and as a binary DocValues
            // field of its 16 Guid bytes.
            Add(document, fieldFilter, new StringField(FieldNames.ID, FieldNames.GuidTerm(obj.Id), Field.Store.YES));
            fields.IdDocValues.SetBytesValue(new BytesRef(obj.Id.ToByteArray()));
            Add(document, fieldFilter, fields.IdDocValues);

            fields.ParentId.SetStringValue(FieldNames.GuidTerm(obj.ParentId));
            Add(document, fieldFilter, fields.ParentId);

            // Each context id gets its own field from the pool, so an object with three ancestors
            // gets three field values.
            foreach (var id in obj.Context)
            {
                var field = fields.Context.Next();
                field.SetStringValue(FieldNames.GuidTerm(id));
                Add(document, fieldFilter, field);
            }

            SetInt32(document, fieldFilter, fields.TypeId, obj.TypeId);
            SetInt32(document, fieldFilter, fields.CreatorId, obj.CreatorId);
            SetInt32(document, fieldFilter, fields.ModifiedBy, obj.ModifiedBy);
            // The depth of the object: the number of its ancestors.
            SetInt32(document, fieldFilter, fields.Level, obj.Context.Count);
            // The secret flag is indexed as 1 or 0.
            SetInt32(document, fieldFilter, fields.IsSecret, obj.SecretInfo.IsSecret ? 1 : 0);

            SetString(document, fieldFilter, fields.Created, DateToString(obj.Created));
            SetString(document, fieldFilter, fields.ModifiedDate, DateToString(obj.ModifiedDate));

            // Without state info, the object gets neither state fields nor access DocValues. Its
            // ancestor entries and everything after are still written.
            var stateInfo = obj.StateInfo;
            if (stateInfo != null)
            {
                SetInt32(document, fieldFilter, fields.ObjectState, (int)stateInfo.State);
                SetInt32(document, fieldFilter, fields.StatePersonId, stateInfo.PersonId);
                SetInt32(document, fieldFilter, fields.StatePosition, stateInfo.PositionId);
                SetString(document, fieldFilter, fields.StateDate, DateToString(stateInfo.Date));

                fields.AccessDocValues.SetBytesValue(new BytesRef(AccessBlob.Write(obj)));
                Add(document, fieldFilter, fields.AccessDocValues);
            }

            // These steps run in this order so the fields of a document always come in the same
            // sequence.
            FillAccessAncestors(document, obj, fieldFilter, fields);
            FillFiles(document, obj, fieldFilter, fields);
            FillAttributes(document, obj, fieldFilter, fields);
        }

        /// <summary>
        /// Fills the document of a message: its id, chat id and server date as single terms and its
        /// text analysed. A message without a server date has no date field.
        /// </summary>
        public static void Fill(this Document document, Guid id, DateTime? serverDate, Guid chatId, string text)
        {
            if (document == null) throw new ArgumentNullException(nameof(document));

            // The ids are stored and indexed as single terms, so they match only as whole values.
            document.Add(new StringField("DMessage.Id", id.ToString(), Field.Store.YES));
            document.Add(new StringField("DMessage.ChatId", chatId.ToString(), Field.Store.YES));
            if (serverDate.HasValue)
                document.Add(new StringField("DMessage.ServerDate", DateToString(serverDate.Value), Field.Store.YES));
            // The text is analysed for search but not stored. Null text adds no text field.
            if (text != null)
                document.Add(new TextField("DMessage.Text", text, Field.Store.NO));
        }

        /// <summary>
        /// The fields of that name that carry data: indexed or stored ones. DocValues fields of the
        /// same name (such as the binary DObject.Id) are left out.
        /// </summary>
        public static IReadOnlyList<IIndexableField> GetDataOnlyFields(this Document document, string fieldName)
        {
            // Example: for the object id name, the stored string term is kept and the binary
            // DocValues copy is skipped.
            var result = new List<IIndexableField>();
            foreach (var field in document.GetFields(fieldName))
            {
                var type = field.IndexableFieldType;
                // Any DocValues field is skipped here, even if it is also indexed or stored.
                if (type.DocValueType != DocValuesType.NONE)
                    continue;
                if (type.IsIndexed || type.IsStored)
                    result.Add(field);
            }
            return result;
        }

        private static void FillAccessAncestors(Document document, INObject obj, IFieldFilter fieldFilter, ObjectsFieldsCache fields)
        {
            var below = new List<Guid>();
            var above = new List<Guid>();
            // Which ancestors go into the below chain and which into the above chain is decided by
            // AccessBlob.SplitAncestors.
            AccessBlob.SplitAncestors(obj, below, above);

            // One byte tells the chain (0 below, 1 above) and 16 bytes of the id follow; AccessFilter
            // reads them back in this form.
            foreach (var id in below)
                AddAncestor(document, fieldFilter, fields, 0, id);
            foreach (var id in above)
                AddAncestor(document, fieldFilter, fields, 1, id);
        }

        private static void AddAncestor(Document document, IFieldFilter fieldFilter, ObjectsFieldsCache fields, byte chain, Guid id)
        {
            // bytes[0] holds the chain marker, and the Guid's 16 bytes fill positions 1 to 16.
            var bytes = new byte[17];
            bytes[0] = chain;
            Array.Copy(id.ToByteArray(), 0, bytes, 1, 16);
            var field = fields.AccessAncestors.Next();
            field.SetBytesValue(new BytesRef(bytes));
            Add(document, fieldFilter, field);
        }

        private static void FillFiles(Document document, INObject obj, IFieldFilter fieldFilter, ObjectsFieldsCache fields)
        {
            var actual = obj.ActualFileSnapshot;
            var actualFiles = actual?.Files ?? Array.Empty<INFile>();

            // Example: actual files of 10 and 30 bytes give largest 30 and actual size 40. A
            // previous snapshot of 5 bytes then makes the all-files size 45.
            long largest = 0;
            long actualSize = 0;
            // The sets keep each position once per document, however many files or requests name
            // it. A position signed on one file and awaiting on another appears in both sets.
            var awaiting = new HashSet<int>();
            var signed = new HashSet<int>();
            foreach (var file in actualFiles)
            {
                largest = Math.Max(largest, file.Size);
                actualSize += file.Size;
                foreach (var request in file.SignatureRequests)
                {
                    if (request.IsSigned())
                        signed.Add(request.PositionId);
                    else
                        awaiting.Add(request.PositionId);
                }
            }

            // The all-files size adds up every previous snapshot on top of the actual one.
            long allSize = actualSize;
            foreach (var snapshot in obj.PreviousFileSnapshots)
                allSize += snapshot.Files.Sum(x => x.Size);

            SetInt64(document, fieldFilter, fields.LargestFileSize, largest);
            SetInt64(document, fieldFilter, fields.AllFilesActualSize, actualSize);
            SetInt64(document, fieldFilter, fields.AllFilesSize, allSize);

            foreach (var positionId in awaiting)
            {
                var field = fields.SignAwaitingPositions.Next();
                field.SetInt32Value(positionId);
                Add(document, fieldFilter, field);
            }

            foreach (var positionId in signed)
            {
                var field = fields.SignedPositions.Next();
                field.SetInt32Value(positionId);
                Add(document, fieldFilter, field);
            }

            // Every snapshot, the actual one first, gets a created date. A snapshot that has a
            // reason also gets that reason indexed as text.
            var snapshots = new List<INFilesSnapshot>();
            if (actual != null)
                snapshots.Add(actual);
            snapshots.AddRange(obj.PreviousFileSnapshots);
            foreach (var snapshot in snapshots)
            {
                var created = fields.SnapshotsCreatedValues.Next();
                created.SetStringValue(DateToString(snapshot.Created));
                Add(document, fieldFilter, created);

                // Reasons are analysed but not stored. An empty or null reason adds nothing.
                if (!string.IsNullOrEmpty(snapshot.Reason))
                    Add(document, fieldFilter, new TextField(FieldNames.SNAPSHOTS_REASON, snapshot.Reason, Field.Store.NO));
            }
        }

        private static void FillAttributes(Document document, INObject obj, IFieldFilter fieldFilter, ObjectsFieldsCache fields)
        {
            foreach (var attribute in obj.Attributes)
            {
                var name = attribute.Key;
                var value = attribute.Value;
                // A null value adds no field for that attribute.
                if (value == null)
                    continue;
                // AcceptAttr filters the attribute as a whole. The field names it produces must
                // still pass Accept one by one.
                if (fieldFilter != null && !fieldFilter.AcceptAttr(obj.TypeId, name))
                    continue;

                // Only the first kind present is indexed, checked in this order. A value that has
                // a string is therefore indexed only as text.
                if (value.StrValue != null)
                {
                    AddText(document, fieldFilter, name, value.StrValue);
                }
                else if (value.IntValue.HasValue)
                {
                    AddBoth(document, fieldFilter, name, AttributeFieldTypePrefixes.INT64,
                        n => new Int64Field(n, value.IntValue.Value, Field.Store.YES));
                }
                else if (value.DoubleValue.HasValue)
                {
                    AddBoth(document, fieldFilter, name, AttributeFieldTypePrefixes.DOUBLE,
                        n => new DoubleField(n, value.DoubleValue.Value, Field.Store.YES));
                }
                else if (value.DecimalValue.HasValue)
                {
                    // Decimals are converted to double and share the DOUBLE prefix with double
                    // values, so one numeric field name covers both.
                    AddBoth(document, fieldFilter, name, AttributeFieldTypePrefixes.DOUBLE,
                        n => new DoubleField(n, (double)value.DecimalValue.Value, Field.Store.YES));
                }
                else if (value.DateValue.HasValue)
                {
                    // The date is turned into its string form once and then reused for both field
                    // names.
                    var date = DateToString(value.DateValue.Value);
                    AddBoth(document, fieldFilter, name, AttributeFieldTypePrefixes.STRING,
                        n => new StringField(n, date, Field.Store.YES));
                }
                else if (value.GuidValue.HasValue)
                {
                    // A Guid attribute holds a user state; its id also goes to DObject.StateId.
                    var term = FieldNames.GuidTerm(value.GuidValue.Value);
                    AddBoth(document, fieldFilter, name, AttributeFieldTypePrefixes.STRING,
                        n => new StringField(n, term, Field.Store.YES));
                    // Each Guid attribute adds one more state id value from the pool.
                    var stateId = fields.StateIdValues.Next();
                    stateId.SetStringValue(term);
                    Add(document, fieldFilter, stateId);
                }
                else if (value.ArrayValue != null)
                {
                    // Null items in a string array are skipped. Every other item is added like a
                    // single string value, including its copy into all-text.
                    foreach (var item in value.ArrayValue.Where(x => x != null))
                        AddText(document, fieldFilter, name, item);
                }
                else if (value.ArrayIntValue != null)
                {
                    // Int arrays hold org unit (position) ids.
                    foreach (var item in value.ArrayIntValue)
                        AddBoth(document, fieldFilter, name, AttributeFieldTypePrefixes.INT32,
                            n => new Int32Field(n, item, Field.Store.YES));
                }
            }
        }

        private static void AddText(Document document, IFieldFilter fieldFilter, string name, string text)
        {
            // The value is stored under both attribute names and also goes, analysed but not
            // stored, into the all-text field used for general search.
            AddBoth(document, fieldFilter, name, AttributeFieldTypePrefixes.TEXT,
                n => new TextField(n, text, Field.Store.YES));
            Add(document, fieldFilter, new TextField(FieldNames.ALL_TEXT, text, Field.Store.NO));
        }

        private static void AddBoth(Document document, IFieldFilter fieldFilter, string name, string prefix, Func<string, Field> create)
        {
            // The filter decides each name on its own, so either field may be added without the
            // other. create runs once per accepted name, giving separate field instances.
            if (Accepts(fieldFilter, name))
                document.Add(create(name));

            var prefixed = AttributeFieldTypePrefixes.Add(prefix, name);
            if (Accepts(fieldFilter, prefixed))
                document.Add(create(prefixed));
        }

        private static void SetInt32(Document document, IFieldFilter fieldFilter, Int32Field field, int value)
        {
            field.SetInt32Value(value);
            Add(document, fieldFilter, field);
        }

        private static void SetInt64(Document document, IFieldFilter fieldFilter, Int64Field field, long value)
        {
            field.SetInt64Value(value);
            Add(document, fieldFilter, field);
        }

        private static void SetString(Document document, IFieldFilter fieldFilter, StringField field, string value)
        {
            field.SetStringValue(value);
            Add(document, fieldFilter, field);
        }

        private static void Add(Document document, IFieldFilter fieldFilter, IIndexableField field)
        {
            // Every other field passes through here. With no filter, every field is added.
            if (Accepts(fieldFilter, field.Name))
                document.Add(field);
        }

        private static bool Accepts(IFieldFilter fieldFilter, string fieldName)
        {
            return fieldFilter == null || fieldFilter.Accept(fieldName);
        }

        /// <summary>
        /// Dates are indexed at second resolution, the form the search fields of the clients write.
        /// </summary>
        private static string DateToString(DateTime date)
        {
            // Both Fill overloads index every date, object or message, in this form.
            return DateTools.DateToString(date, DateResolution.SECOND);
        }
    }
}
