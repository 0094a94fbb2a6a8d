/*
 * Sorts search hits by a person's display name reached through an integer field. Each hit's field
 * value is looked up in the position-to-person dictionary, and the resulting DisplayName is what
 * gets compared. NumericComparer keeps the field name, the missing-value marker and, per segment,
 * the bits telling which documents carry the field. Lucene calls SetNextReader for each segment
 * before Copy, CompareBottom or CompareTop, since those read the cached per-segment values. Titles
 * are held per queue slot, and the indexer maps a slot's title back to a dictionary key.
 */
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.DataClasses;
using Lucene.Net.Index;
using Lucene.Net.Search;
using Lucene.Net.Search.Similarities;
using Lucene.Net.Store;
using Lucene.Net.Util;
using J2N.Numerics;
using Int32 = J2N.Numerics.Int32;

namespace Welletec.Pilot.Core.Search.Sorting
{
    internal class OrgUnitTitleComparer : NumericComparer<Int32>
    {
        private readonly IReadOnlyDictionary<int, INPerson> _peopleByPositions;

        /// <summary>
        /// Holds one title per queue slot; count sets how many slots exist.
        /// </summary>
        private readonly string[] _values;
        private string _bottom;
        private string _top;
        private FieldCache.Int32s _currentReaderValues;

        //шаблонное значение для отсутствующих значений типка
        private const int MISSING_VALUE = -1;

        public OrgUnitTitleComparer(string field, IReadOnlyDictionary<int, INPerson> peopleByPositions, int count, bool reversed) : base(field, Int32.GetInstance(-1))
        {
            _peopleByPositions = peopleByPositions;
            _values = new string[count];
        }

        public override int Compare(int slot1, int slot2)
        {
            var result = J2N.Collections.Generic.Comparer<string>.Default.Compare(_values[slot1], _values[slot2]);
            // When exactly one title is null or empty, the comparer's result is negated, moving
            // the empty title to the other side of the non-empty one. When both are empty, slot
            // indices break the tie.
            if (string.IsNullOrEmpty(_values[slot1]) || string.IsNullOrEmpty(_values[slot2])) return (string.IsNullOrEmpty(_values[slot1]) && string.IsNullOrEmpty(_values[slot2])) ? slot1.CompareTo(slot2) : -1 * result;
            return result;
        }

        public override int CompareBottom(int doc)
        {
            var orgUnitId = GetOrgUnitId(doc);
            var b = GetTitle(orgUnitId);
            var result = J2N.Collections.Generic.Comparer<string>.Default.Compare(_bottom, b);
            // Follows the same empty-title rule as Compare, except that two empty titles keep the
            // comparer's own result instead of a slot tie-break.
            if ((string.IsNullOrEmpty(_bottom) || string.IsNullOrEmpty(b)) && !(string.IsNullOrEmpty(_bottom) && string.IsNullOrEmpty(b))) return -1 * result;
            return result;
        }

        public override int CompareTop(int doc)
        {
            var orgUnitId = GetOrgUnitId(doc);
            var b = GetTitle(orgUnitId);
            var result = J2N.Collections.Generic.Comparer<string>.Default.Compare(_top, b);
            if ((string.IsNullOrEmpty(_top) || string.IsNullOrEmpty(b)) && !(string.IsNullOrEmpty(_top) && string.IsNullOrEmpty(b))) return -1 * result;
            return result;
        }

        public override void Copy(int slot, int doc)
        {
            var orgUnitId = GetOrgUnitId(doc);
            var title = GetTitle(orgUnitId);
            _values[slot] = title;
        }

        public override void SetBottom(int slot)
        {
            _bottom = _values[slot];
        }

        /// <summary>
        /// The top value arrives as a dictionary key and is stored as its title, so CompareTop
        /// compares titles like the other methods.
        /// </summary>
        public override void SetTopValue(Int32 value)
        {
            _top = GetTitle((int)value);
        }

        public override FieldComparer SetNextReader(AtomicReaderContext context)
        {
            // The last argument is false here, because the constructor passes -1, which equals
            // MISSING_VALUE. base.SetNextReader then loads m_docsWithField.
            _currentReaderValues = FieldCache.DEFAULT.GetInt32s(context.AtomicReader, m_field, (int)m_missingValue != MISSING_VALUE);

            return base.SetNextReader(context);
        }

        public override Int32 this[int slot]
        {
            get
            {
                var title = _values[slot];
                // Reverse lookup: the first entry whose ActualName equals the stored title
                // supplies the key, otherwise -1. When several names are equal, the dictionary's
                // enumeration order decides.
                var person = _peopleByPositions.FirstOrDefault(x => (x.Value != null) && x.Value.ActualName().Equals(title));

                return (Int32)(person.Value != null ? person.Key : -1);
            }
        }

        private int GetOrgUnitId(int doc)
        {
            var orgUnit = _currentReaderValues.Get(doc);
            // The cache yields 0 both for a stored 0 and for an absent value, so only a 0 is
            // checked against the bits. Null bits skip the check, and 0 stands.
            if (m_docsWithField == null || orgUnit != 0) return orgUnit;
            if (!m_docsWithField.Get(doc)) orgUnit = (int)m_missingValue;
            return orgUnit;
        }

        private string GetTitle(int orgUnitId)
        {
            _peopleByPositions.TryGetValue(orgUnitId, out var person);
            // An id with no entry, such as -1 when no person is stored under that key, gives a
            // null title.
            return person?.DisplayName;
        }
    }

    public abstract class NumericComparer<TNumber>: FieldComparer<TNumber> where TNumber : class
    {
        protected readonly TNumber m_missingValue;
        protected readonly string m_field;
        protected IBits m_docsWithField;


        /// <summary>
        /// Sole constructor.
        /// </summary>
        /// <param name="field">Field Name.</param>
        protected NumericComparer(string field, TNumber missingValue)
        {
            m_field = field;
            m_missingValue = missingValue;
        }

        public override FieldComparer SetNextReader(AtomicReaderContext context)
        {
            // Bits are loaded only when a missing value is set. MatchAllBits is turned into null
            // because every document then has the field, which lets GetOrgUnitId skip the lookup.
            if(m_missingValue != null)
            {
                m_docsWithField = FieldCache.DEFAULT.GetDocsWithField(context.AtomicReader, m_field);
                if (m_docsWithField is Lucene.Net.Util.Bits.MatchAllBits)
                {
                    m_docsWithField = null;
                }
            }
            else
            {
                m_docsWithField = null;
            }
            return this;
        }
    }
}
