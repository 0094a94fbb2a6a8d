/*
 * Sorts search hits by user-state title. Each document's binary term in the sort field is decoded
 * to a string and looked up in the user-state dictionary, and the Title found is compared. The
 * source hands out one UserStateTitleComparer per sort, sized to the hit count. Each queue slot
 * keeps the title together with a copy of the raw bytes. Title comparisons drive Compare,
 * CompareBottom and CompareTop, while the slot indexer and CompareValues work on the raw bytes.
 * SetNextReader must run for each segment before any per-document call, since it loads the term
 * values and the docs-with-field bits.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.DataClasses;
using Lucene.Net.Index;
using Lucene.Net.Search;
using J2N.Text;
using Lucene.Net.Util;
using Lucene.Net.Store;

namespace Welletec.Pilot.Core.Search.Sorting
{
    public class UserStateFieldComparerSource : FieldComparerSource
    {
        private readonly IReadOnlyDictionary<string, INUserState> _userStates;

        public UserStateFieldComparerSource(IReadOnlyDictionary<string, INUserState> userStates)
        {
            _userStates = userStates;
        }

        public override FieldComparer NewComparer(string fieldname, int numHits, int sortPos, bool reversed)
        {
            return new UserStateTitleComparer(numHits, fieldname, _userStates);             
        }
    }

    internal class UserStateTitleComparer : FieldComparer<BytesRef>
    {
        /// <summary>
        /// Item1 is the resolved title, null when the key is unknown; Item2 is the document's raw
        /// bytes or an empty marker.
        /// </summary>
        private readonly (string, BytesRef)[] _values;
        /// <summary>
        /// A shared scratch buffer refilled for every document; anything kept past one call has to
        /// be copied.
        /// </summary>
        private readonly BytesRef _tempBR = new BytesRef();
        private BinaryDocValues _docTerms;
        private IBits _docsWithField;
        private readonly string _field;
        private (string, BytesRef) _bottom;
        /// <summary>
        /// The two empty arrays are separate instances compared by reference. MISSING_BYTES marks a
        /// document without the field, and NON_MISSING_BYTES marks one that has the field with an
        /// empty value. Their contents are identical, so only identity tells them apart.
        /// </summary>
        private static readonly byte[] MISSING_BYTES = new byte[0];
        private static readonly byte[] NON_MISSING_BYTES = new byte[0];
        private (string, BytesRef) _topValue;
        private readonly IReadOnlyDictionary<string, INUserState> _userStates;
       

        internal UserStateTitleComparer(int numHits, string field, IReadOnlyDictionary<string, INUserState> userStates)
        {
            _values = new (string, BytesRef)[numHits];
            _field = field;
            _userStates = userStates;
        }

        public override int Compare(int slot1, int slot2)
        {
            var result = J2N.Collections.Generic.Comparer<string>.Default.Compare(_values[slot1].Item1, _values[slot2].Item1);
            // As in the other comparisons, a single null or empty title reverses the comparer's
            // result, and two empty titles fall back to slot order.
            if (string.IsNullOrEmpty(_values[slot1].Item1) || string.IsNullOrEmpty(_values[slot2].Item1)) return (string.IsNullOrEmpty(_values[slot1].Item1) && string.IsNullOrEmpty(_values[slot2].Item1)) ? slot1.CompareTo(slot2) : -1 * result;
            return result;
        }

        public override int CompareBottom(int doc)
        {
            SetTempBytesRef(doc);
            var userStateStringGuid = GetUserStateStringGuidFromTemp();
            var userStateTitle = GetTitle(userStateStringGuid);
            var result = J2N.Collections.Generic.Comparer<string>.Default.Compare(_bottom.Item1, userStateTitle);
            if ((string.IsNullOrEmpty(_bottom.Item1) || string.IsNullOrEmpty(userStateTitle)) && !(string.IsNullOrEmpty(_bottom.Item1) && string.IsNullOrEmpty(userStateTitle))) return -1 * result;
            return result;
        }

        public override void Copy(int slot, int doc)
        {
            SetTempBytesRef(doc);

            var userStateStringGuid = GetUserStateStringGuidFromTemp();
            var userStateTitle = GetTitle(userStateStringGuid);

            // Each slot keeps its own copy of the temp BytesRef; the missing markers are kept by
            // reference so CompareValues can still tell them apart.
            _values[slot] = (userStateTitle, _tempBR.Bytes == MISSING_BYTES || _tempBR.Bytes == NON_MISSING_BYTES ? new BytesRef(_tempBR.Bytes, 0, 0) : BytesRef.DeepCopyOf(_tempBR));
        }

        public override FieldComparer SetNextReader(AtomicReaderContext context)
        {
            // The true argument asks the cache to record which documents have the field. The
            // separate bits from GetDocsWithField feed SetMissingBytes.
            _docTerms = FieldCache.DEFAULT.GetTerms(context.AtomicReader, _field, true);
            _docsWithField = FieldCache.DEFAULT.GetDocsWithField(context.AtomicReader, _field);
            return this;
        }

        public override void SetBottom(int slot)
        {
            _bottom = _values[slot];
        }

        public override void SetTopValue(BytesRef value)
        {
            // A null value throws; otherwise both the resolved title and the raw value are kept.
            if (value == null)
                throw new ArgumentNullException(nameof(value), "value cannot be null");
            _topValue = (GetTitle(value.Utf8ToString()), value);
        }

        public override BytesRef this[int slot]
        {
            get
            {
                // Returns the raw bytes, not the title, so CompareValues orders these values by
                // bytes.
                return _values[slot].Item2;
            }
        }

        public override int CompareValues(BytesRef val1, BytesRef val2)
        {
            // Missing values sort first. Example: val1 missing and val2 holding bytes gives -1,
            // and both missing gives 0. A NON_MISSING_BYTES value goes to the ordinary byte
            // comparison.
            if (val1.Bytes == MISSING_BYTES)
            {
                return val2.Bytes == MISSING_BYTES ? 0 : -1;
            }
            else if (val2.Bytes == MISSING_BYTES)
            {
                return 1;
            }
            return val1.CompareTo(val2);
        }

        public override int CompareTop(int doc)
        {
            SetTempBytesRef(doc);
            var userStateStringGuid = GetUserStateStringGuidFromTemp();
            var userStateTitle = GetTitle(userStateStringGuid);
            // Mirrors CompareBottom against the title captured by SetTopValue.
            var result = J2N.Collections.Generic.Comparer<string>.Default.Compare(_topValue.Item1, userStateTitle);
            if ((string.IsNullOrEmpty(_topValue.Item1) || string.IsNullOrEmpty(userStateTitle)) && !(string.IsNullOrEmpty(_topValue.Item1) && string.IsNullOrEmpty(userStateTitle))) return -1 * result;
            return result;
        }

        private void SetMissingBytes(int doc, BytesRef br)
        {
            // Only an empty result is replaced by a marker; non-empty values keep the buffer the
            // cache filled. Offset is reset so the marker is read from its start.
            if (br.Length == 0)
            {
                br.Offset = 0;
                if (!_docsWithField.Get(doc))
                {
                    br.Bytes = MISSING_BYTES;
                }
                else
                {
                    br.Bytes = NON_MISSING_BYTES;
                }
            }
        }
        private void SetTempBytesRef(int doc)
        {
            // Get overwrites _tempBR, so the previous document's bytes are gone after this call.
            _docTerms.Get(doc, _tempBR);
            SetMissingBytes(doc, _tempBR);
        }
        private string GetUserStateStringGuidFromTemp()
        {
            return _tempBR.Utf8ToString();
        }

        private string GetTitle(string userStateStringGuid)
        {
            // An unknown key leaves both userState and the title null, which the comparisons treat
            // as empty.
            _userStates.TryGetValue(userStateStringGuid, out var userState);
            return userState?.Title;
        }
    }
}
