/*
 * Filters search results down to the documents a given subject may access, checking each index
 * segment separately. For each segment, GetDocIdSet reads the per-document access blob and the
 * ancestor ordinals, then hands them to AccessBits, whose Get decides one document at a time. It
 * does so by calling AccessBlob.Calc with itself as the source of ancestor records. Those records
 * come from AncestorRecords, which all segments of one top-level reader share; it tries the lookup
 * first and the index second. Each live candidate that gets checked draws one unit from a budget
 * held by the filter instance, and once that budget is spent, every further check and every later
 * segment matches nothing.
 */
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;
using Lucene.Net.Index;
using Lucene.Net.Search;
using Lucene.Net.Util;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Welletec.Pilot.Core.Search
{
    /// <summary>
    /// Точный фильтр доступа для поиска. Применяется на сегмент, что позволяет проверять
    /// доступ по DocValues и сразу учитывать фильтр удалённых документов.
    /// </summary>
    internal sealed class AccessFilter : Filter
    {
        private static readonly log4net.ILog Logger = log4net.LogManager.GetLogger(typeof(AccessFilter));

        private readonly IAccessSubject _subject;
        private readonly IInheritableAccessLookup _lookup;
        /// <summary>
        /// Remaining number of per-document checks. It is mutable state of this instance and is
        /// shared across all segments it filters, so it is spent for the whole search.
        /// </summary>
        private long _budget;
        /// <summary>
        /// Ancestor records cached for the top-level reader in _recordsFor. They are rebuilt only
        /// when a segment from a different root reader arrives.
        /// </summary>
        private AncestorRecords _records;
        private IndexReaderContext _recordsFor;

        /// <summary>
        /// Per-segment cache of ordinal-to-Guid mappings, keyed by the segment core. The entry
        /// lives only as long as the core object does, so decoded ancestor ids can be reused across
        /// searches on the same segment.
        /// </summary>
        private static readonly ConditionalWeakTable<object, OrdinalIds> IdsByCore = new ConditionalWeakTable<object, OrdinalIds>();
        /// <summary>
        /// Shared empty mapping used when a segment has no ancestor field. With it, AncestorSet
        /// never needs to consult the ordinals.
        /// </summary>
        private static readonly OrdinalIds NoIds = new OrdinalIds(0);

        /// <summary>
        /// Режет ли фильтр по бюджету.
        /// </summary>
        public bool BudgetExhausted { get; private set; }

        public AccessFilter(IAccessSubject subject, IInheritableAccessLookup lookup, long budget)
        {
            _subject = subject ?? throw new ArgumentNullException(nameof(subject));
            _lookup = lookup ?? throw new ArgumentNullException(nameof(lookup));
            _budget = budget;
        }

        public override DocIdSet GetDocIdSet(AtomicReaderContext context, IBits acceptDocs)
        {
            // Once the budget has run out in an earlier segment, a null set means no document in
            // this segment matches.
            if (BudgetExhausted)
                return null;

            var reader = context.AtomicReader;
            // The access blob is required. A segment without it cannot be checked at all, so the
            // search fails rather than returning unfiltered results.
            var docValues = reader.GetBinaryDocValues("DObject.AccessData");
            if (docValues == null)
                throw new InvalidOperationException(
                    "В сегменте индекса нет DocValues поля DObject.AccessData. " +
                    "Индекс собран другой версией: требуется 20260906.");

            // The ancestor field is optional. When it is null, AncestorSet reports zero ancestors
            // for every document.
            var ancestors = reader.GetSortedSetDocValues("DObject.AccessAncestors");
            return new AccessDocIdSet(docValues, ancestors, IdsOfCore(reader, ancestors), _subject,
                RecordsOf(context), reader.MaxDoc, acceptDocs, this);
        }

        public override string ToString() => "AccessFilter";

        /// <summary>
        /// Берёт один пересчёт из бюджета; false - бюджет исчерпан и фильтр режет.
        /// Исчерпание пишем в журнал один раз.
        /// </summary>
        private bool TakeFromBudget()
        {
            // Each successful call consumes exactly one unit. For example, a budget of 3 lets
            // three documents be checked, and the fourth call returns false.
            if (_budget > 0)
            {
                _budget--;
                return true;
            }

            // This flag makes sure the warning is written only once per filter, even though every
            // later call lands here.
            if (!BudgetExhausted)
            {
                BudgetExhausted = true;
                Logger.Warn("Search budget exhausted.");
            }

            return false;
        }

        private AncestorRecords RecordsOf(AtomicReaderContext context)
        {
            // Все сегменты одного reader делят один набор записей предков.
            IndexReaderContext root = context;
            while (root.Parent != null)
                root = root.Parent;

            // Comparing by reference detects a new top-level reader, for example after the index
            // was reopened. In that case the cached records are replaced, because they hold
            // enumerators of the old leaves.
            if (_records == null || !ReferenceEquals(_recordsFor, root))
            {
                _records = new AncestorRecords(_lookup, root.Leaves);
                _recordsFor = root;
            }

            return _records;
        }

        /// <summary>Записей предков, прочитанных из индекса.</summary>
        public int AncestorsReadFromIndex => _records?.ReadFromIndex ?? 0;

        /// <summary>Неразрешённых родителей.</summary>
        public int AncestorsNotFound => _records?.NotFound ?? 0;

        private static OrdinalIds IdsOfCore(AtomicReader reader, SortedSetDocValues values)
        {
            if (values == null)
                return NoIds;

            var count = values.ValueCount;
            // The ordinal count is fixed when the cache entry is first created for a core. This
            // holds because a segment core's SortedSet values do not change.
            return IdsByCore.GetValue(reader.CoreCacheKey, _ => new OrdinalIds(count));
        }

        private sealed class AccessDocIdSet : DocIdSet
        {
            private readonly AccessBits _bits;
            private readonly int _maxDoc;

            public AccessDocIdSet(BinaryDocValues docValues, SortedSetDocValues ancestors, OrdinalIds idsByOrdinal, IAccessSubject subject,
                AncestorRecords records, int maxDoc, IBits acceptDocs, AccessFilter owner)
            {
                _bits = new AccessBits(docValues, ancestors, idsByOrdinal, subject, records, maxDoc, acceptDocs, owner);
                _maxDoc = maxDoc;
            }

            public override IBits Bits => _bits;
            /// <summary>
            /// The result depends on the budget left and on the subject, so Lucene must not cache
            /// it.
            /// </summary>
            public override bool IsCacheable => false;

            /// <summary>
            /// The filter has no index of matching documents, so iteration walks every document id
            /// and asks Get for each one.
            /// </summary>
            public override DocIdSetIterator GetIterator() => new LinearIterator(_bits, _maxDoc);
        }

        private sealed class AccessBits : IBits, IAncestorRecords
        {
            private readonly BinaryDocValues _docValues;
            private readonly IAccessSubject _subject;
            private readonly IBits _acceptDocs;
            private readonly AncestorSet _ancestors;
            private readonly AccessFilter _owner;
            /// <summary>
            /// Reusable buffer that receives each document's blob without allocating.
            /// </summary>
            private readonly BytesRef _blob = new BytesRef();

            public AccessBits(BinaryDocValues docValues, SortedSetDocValues ancestors, OrdinalIds idsByOrdinal, IAccessSubject subject,
                AncestorRecords records, int maxDoc, IBits acceptDocs, AccessFilter owner)
            {
                _docValues = docValues;
                _subject = subject;
                _acceptDocs = acceptDocs;
                Length = maxDoc;
                _ancestors = new AncestorSet(ancestors, idsByOrdinal, records);
                _owner = owner;
            }

            public int Length { get; }

            public bool Get(int index)
            {
                // Documents that were deleted or excluded upstream are rejected before the budget
                // is touched, so they cost nothing.
                if (_acceptDocs != null && !_acceptDocs.Get(index))
                    return false;

                // The budget is charged even if the document later turns out to have an empty
                // blob.
                if (!_owner.TakeFromBudget())
                    return false;

                _docValues.Get(index, _blob); // hot path, без аллокации
                // A document with no access data is never visible.
                if (_blob.Length == 0) return false;

                // The ancestor ordinals must be loaded for this document before Calc runs, because
                // Calc reads them back through Below and Above.
                _ancestors.MoveTo(index);
                return (AccessBlob.Calc(_blob, _subject, this) & AccessLevels.Access) != 0;
            }

            public int BelowCount => _ancestors.BelowCount;
            public IReadOnlyList<AccessRecord> Below(int index) => _ancestors.RecordsAt(index);

            /// <summary>
            /// Above indexes continue after the Below part of the ordinal array. With ordinals [2,
            /// 5, 9] and a BelowCount of 2, Above(0) reads the record for ordinal 9.
            /// </summary>
            public int AboveCount => _ancestors.Count - _ancestors.BelowCount;
            public IReadOnlyList<AccessRecord> Above(int index) => _ancestors.RecordsAt(_ancestors.BelowCount + index);
        }

        /// <summary>
        /// Идентификаторы предков текущего кандидата - DocValues типа SortedSet.
        /// </summary>
        private sealed class AncestorSet
        {
            private readonly SortedSetDocValues _values;
            private readonly AncestorRecords _records;
            private readonly OrdinalIds _idByOrdinal;
            /// <summary>
            /// Ordinals below this value belong to terms whose first byte is zero, and those count
            /// as Below ancestors. Ordinals from this value up count as Above ancestors.
            /// </summary>
            private readonly long _firstAbove;
            private readonly BytesRef _term = new BytesRef();
            private readonly byte[] _guidBytes = new byte[16];
            /// <summary>
            /// Ordinals of the current document. The array starts with room for 8 and doubles when
            /// full, and it is reused between documents.
            /// </summary>
            private long[] _ordinals = new long[8];

            public AncestorSet(SortedSetDocValues values, OrdinalIds idByOrdinal, AncestorRecords records)
            {
                _values = values;
                _records = records;
                _idByOrdinal = idByOrdinal;
                _firstAbove = values == null ? 0 : FindFirstAbove(values);
            }

            public int Count { get; private set; }

            public int BelowCount { get; private set; }

            /// <summary>Первый номер порядка, терм которого начинается не с нулевого байта; ищется бинарным поиском.</summary>
            private static long FindFirstAbove(SortedSetDocValues values)
            {
                var term = new BytesRef();
                long low = 0;
                long high = values.ValueCount;
                // Terms are sorted bytewise, so all terms starting with a zero byte come first.
                // The search narrows to the first ordinal outside that prefix; if every term
                // starts with zero, the result is ValueCount.
                while (low < high)
                {
                    long mid = low + ((high - low) >> 1);
                    values.LookupOrd(mid, term);
                    if (term.Bytes[term.Offset] == 0) low = mid + 1;
                    else high = mid;
                }
                return low;
            }

            public void MoveTo(int doc)
            {
                // The counts are reset first so that a segment without the field, or a document
                // without values, ends with zero ancestors rather than stale ones.
                Count = 0;
                BelowCount = 0;
                if (_values == null) return;

                _values.SetDocument(doc);
                for (;;)
                {
                    long ord = _values.NextOrd();
                    if (ord == SortedSetDocValues.NO_MORE_ORDS) break;

                    if (Count == _ordinals.Length) Array.Resize(ref _ordinals, _ordinals.Length * 2);
                    _ordinals[Count++] = ord;
                    // NextOrd returns ordinals in ascending order, so all Below ordinals come
                    // first. BelowCount therefore ends as their count: for ordinals [2, 5, 9] with
                    // _firstAbove 6, it ends as 2.
                    if (ord < _firstAbove) BelowCount = Count;
                }
            }

            public IReadOnlyList<AccessRecord> RecordsAt(int index)
            {
                long ord = _ordinals[index];
                // The Guid is decoded from the term only once per ordinal and segment core. After
                // that it comes from the shared cache.
                if (!_idByOrdinal.TryGet(ord, out Guid id))
                {
                    _values.LookupOrd(ord, _term);
                    // The Guid takes the 16 bytes that follow the term's first byte, which is the
                    // prefix that separates Below terms from Above terms.
                    Array.Copy(_term.Bytes, _term.Offset + 1, _guidBytes, 0, 16);
                    id = new Guid(_guidBytes);
                    _idByOrdinal.Set(ord, id);
                }

                return _records.Get(id);
            }
        }

        /// <summary>
        /// Записи доступа предков по идентификатору: из <see cref="IInheritableAccessLookup"/> или из индекса.
        /// </summary>
        internal sealed class AncestorRecords
        {
            private readonly IInheritableAccessLookup _lookup;
            private readonly IList<AtomicReaderContext> _leaves;
            /// <summary>
            /// The per-leaf arrays are filled lazily the first time a lookup reaches that leaf. The
            /// DocsEnum is reused between lookups in the same leaf.
            /// </summary>
            private readonly TermsEnum[] _ids;
            private readonly DocsEnum[] _docs;
            private readonly BinaryDocValues[] _access;
            private readonly bool[] _prepared;
            /// <summary>
            /// This memo also stores null results, so a missing ancestor is searched for and
            /// counted only once per records instance.
            /// </summary>
            private readonly Dictionary<Guid, IReadOnlyList<AccessRecord>> _resolved = new Dictionary<Guid, IReadOnlyList<AccessRecord>>();
            private readonly BytesRef _blob = new BytesRef();

            public AncestorRecords(IInheritableAccessLookup lookup, IList<AtomicReaderContext> leaves)
            {
                _lookup = lookup;
                _leaves = leaves;
                _ids = new TermsEnum[leaves.Count];
                _docs = new DocsEnum[leaves.Count];
                _access = new BinaryDocValues[leaves.Count];
                _prepared = new bool[leaves.Count];
            }

            /// <summary>Записей предков, прочитанных из индекса.</summary>
            public int ReadFromIndex { get; private set; }

            /// <summary>Неразрешённых родителей.</summary>
            public int NotFound { get; private set; }

            public IReadOnlyList<AccessRecord> Get(Guid id)
            {
                if (_resolved.TryGetValue(id, out var done))
                    return done;

                IReadOnlyList<AccessRecord> records;
                // The lookup takes priority over the index. A null list returned from it counts as
                // found, with no records.
                if (_lookup.TryGetInheritableAccess(id, out records))
                {
                    records = records ?? AccessBlob.NoRecords;
                }
                else
                {
                    records = FromIndex(id);
                    if (records == null)
                    {
                        // NotFound counts every unresolved id, but the warning is logged only for
                        // the first one.
                        if (NotFound++ == 0)
                            Logger.Warn($"Search: parent document {id} is missing from the index; its descendants "
                                + "will be excluded from the search results because their permissions cannot be calculated. "
                                + "This can happen during a full reindexing or if the index catch-up pipeline is lagging heavily.");
                    }
                    else
                        ReadFromIndex++;
                }

                _resolved[id] = records;
                return records;
            }

            private IReadOnlyList<AccessRecord> FromIndex(Guid id)
            {
                // Leaves are searched in order, and the first one that holds a live document with
                // this id and a non-empty access blob supplies the records.
                var term = new BytesRef(FieldNames.GuidTermBytes(id));
                for (int i = 0; i < _leaves.Count; i++)
                {
                    var reader = _leaves[i].AtomicReader;
                    if (!_prepared[i])
                    {
                        _ids[i] = reader.GetTerms("DObject.Id")?.GetEnumerator();
                        _access[i] = reader.GetBinaryDocValues("DObject.AccessData");
                        _prepared[i] = true;
                    }

                    var ids = _ids[i];
                    if (ids == null || _access[i] == null || !ids.SeekExact(term))
                        continue;

                    // Passing LiveDocs skips deleted copies of the document, so only a live
                    // document is read.
                    var docs = ids.Docs(reader.LiveDocs, _docs[i], DocsFlags.NONE);
                    _docs[i] = docs;

                    int doc = docs.NextDoc();
                    if (doc == DocIdSetIterator.NO_MORE_DOCS)
                        continue;

                    _access[i].Get(doc, _blob);
                    if (_blob.Length == 0)
                        continue;

                    return AccessBlob.ReadInheritableRecords(_blob);
                }

                return null;
            }
        }

        private sealed class LinearIterator : DocIdSetIterator
        {
            private readonly IBits _bits;
            private readonly int _maxDoc;
            private int _doc = -1;

            public LinearIterator(IBits bits, int maxDoc)
            {
                _bits = bits;
                _maxDoc = maxDoc;
            }

            public override int DocID => _doc;

            /// <summary>
            /// Starting at the document after the current one. Starting from -1, the first call
            /// begins at document 0.
            /// </summary>
            public override int NextDoc() => Advance(_doc + 1);

            public override int Advance(int target)
            {
                // Each probe calls Get and may spend budget, so scanning past many hidden
                // documents uses it up quickly.
                for (int d = target; d < _maxDoc; d++)
                {
                    if (_bits.Get(d))
                    {
                        _doc = d;
                        return _doc;
                    }
                }

                _doc = DocIdSetIterator.NO_MORE_DOCS;
                return _doc;
            }

            /// <summary>
            /// The cost is the full document count, because the scan may visit every document.
            /// </summary>
            public override long GetCost() => _maxDoc;
        }
    }
}
