/*
 * Tracks which byte spans of a file hold data, as a list of ranges sorted by start where no two
 * overlap or touch. Add finds its place by binary search on the starts and merges the new span
 * with each neighbour it reaches. SetLength trims or extends the set when the file is resized, and
 * CheckRange lists the gaps inside a requested span. Serialize writes 16 bytes per range, start
 * then length, little-endian. Deserialize reads that back through the constructor, which sorts and
 * merges the input before use.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Welletec.Pilot.LocalStorage
{
    public class RangeCollection : IEnumerable<Range>
    {
        /// <summary>
        /// Each serialized range takes two 8-byte longs.
        /// </summary>
        private const int RangeByteSize = sizeof(long) * 2;

        private readonly List<Range> _ranges;

        public RangeCollection()
        {
            _ranges = new List<Range>();
        }

        public RangeCollection(IEnumerable<Range> ranges)
        {
            // Input may be unsorted, overlapping or touching; Normalize turns it into the sorted,
            // merged form that Add and CheckRange rely on.
            _ranges = ranges != null ? new List<Range>(ranges) : new List<Range>();
            Normalize();
        }

        public int Count => _ranges.Count;

        public void Clear() => _ranges.Clear();

        public void Add(long start, long count) => Add(new Range(start, count));

        public void Add(Range newRange)
        {
            // Zero-length or negative spans are dropped, so they never enter the list through Add.
            if (newRange.Length <= 0)
                return;

            if (_ranges.Count == 0)
            {
                _ranges.Add(newRange);
                return;
            }

            var newStart = newRange.Start;
            var newEnd = newRange.Start + newRange.Length;
            // lb is the first range starting at or after newStart. Because the list is sorted and
            // disjoint, only the range just before it can reach back over newStart.
            var lb = LowerBoundByStart(newStart);
            var mergeStart = lb;

            if (mergeStart > 0)
            {
                var prev = _ranges[mergeStart - 1];
                // Using >= merges a neighbour that merely touches: with (0,10) stored, adding
                // (10,5) yields (0,15).
                if (prev.Start + prev.Length >= newStart)
                {
                    mergeStart--;
                    newStart = Math.Min(newStart, prev.Start);
                    newEnd = Math.Max(newEnd, prev.Start + prev.Length);
                }
            }

            var i = mergeStart;
            // Absorbs each following range whose start lies inside the growing span or exactly at
            // its end.
            while (i < _ranges.Count)
            {
                var r = _ranges[i];
                if (r.Start > newEnd) break;

                newStart = Math.Min(newStart, r.Start);
                newEnd = Math.Max(newEnd, r.Start + r.Length);
                i++;
            }

            // Example: with (0,5),(8,2),(20,5) stored, adding (4,6) finds lb=1. The range (0,5)
            // reaches 4, so mergeStart=0 and the span becomes (0,10). (8,2) is absorbed and (20,5)
            // starts past 10, so removeCount=2. Slot 0 becomes (0,10) and (8,2) is removed.
            int removeCount = i - mergeStart;
            if (removeCount == 0)
            {
                // Nothing overlapped, so the span is inserted at its sorted position.
                _ranges.Insert(mergeStart, new Range(newStart, newEnd - newStart));
            }
            else
            {
                _ranges[mergeStart] = new Range(newStart, newEnd - newStart);
                if (removeCount > 1)
                    _ranges.RemoveRange(mergeStart + 1, removeCount - 1);
            }
        }

        /// <summary>
        /// Callers pass the length before and after a resize. Shrinking removes ranges that start
        /// at or past the new end and trims the last one. Growing records the added tail, from
        /// oldLength to newLength, as present.
        /// </summary>
        public void SetLength(long oldLength, long newLength)
        {
            if (oldLength == newLength)
                return;

            // The negative check runs only after equal lengths have returned early.
            if (newLength < 0)
                throw new ArgumentOutOfRangeException(nameof(newLength));

            if (oldLength > newLength)
            {
                // Example: with (0,10),(20,10) stored, cutting to 25 removes nothing and trims
                // (20,10) to (20,5). Cutting to 15 removes (20,10) and keeps (0,10).
                var lb = LowerBoundByStart(newLength);
                if (lb < _ranges.Count)
                    _ranges.RemoveRange(lb, _ranges.Count - lb);

                if (_ranges.Count > 0)
                {
                    var lastIndex = _ranges.Count - 1;
                    var last = _ranges[lastIndex];
                    var end = last.Start + last.Length;
                    // Only the last range can cross the new end, since each earlier range ends
                    // before the next one starts.
                    if (end > newLength)
                        _ranges[lastIndex] = new Range(last.Start, newLength - last.Start);
                }
            }
            else
            {
                Add(new Range(oldLength, newLength - oldLength));
            }
        }

        /// <summary>
        /// Returns true with null when every byte of [offset, offset+length) is covered, and false
        /// with the gaps in ascending order otherwise. A length of zero or less counts as covered.
        /// </summary>
        public bool CheckRange(long offset, long length, out IEnumerable<Range> missingRanges)
        {
            if (length <= 0)
            {
                missingRanges = null;
                return true;
            }

            var end = offset + length;
            if (_ranges.Count == 0)
            {
                // With no ranges stored, the whole request is one gap.
                missingRanges = new[] { new Range(offset, length) };
                return false;
            }

            int i = LowerBoundByStart(offset);
            if (i > 0)
            {
                var prev = _ranges[i - 1];
                // Steps back to a range that starts before offset but still covers it, such as
                // (0,10) for offset 5.
                if (prev.Start + prev.Length > offset) i--;
            }

            var cursor = offset;
            List<Range> missing = null;

            while (i < _ranges.Count)
            {
                var r = _ranges[i];
                if (r.Start >= end) break;

                var rEnd = r.Start + r.Length;
                if (rEnd <= cursor)
                {
                    i++;
                    continue;
                }

                if (r.Start > cursor)
                {
                    var gap = r.Start - cursor;
                    if (gap > 0)
                    {
                        missing ??= new List<Range>(4);
                        missing.Add(new Range(cursor, gap));
                    }
                }

                // Example: with (0,10),(15,5) stored, checking (5,20) starts at (0,10) and moves
                // the cursor to 10. (15,5) leaves the gap (10,5) and moves the cursor to 20. The
                // tail (20,5) is then added, and the result is false.
                if (rEnd > cursor) cursor = rEnd;
                if (cursor >= end) break;

                i++;
            }

            if (cursor < end)
            {
                var tail = end - cursor;
                if (tail > 0)
                {
                    missing ??= new List<Range>(4);
                    missing.Add(new Range(cursor, tail));
                }
            }

            if (missing != null)
            {
                missingRanges = missing;
                return false;
            }

            missingRanges = null;
            return true;
        }

        public byte[] Serialize()
        {
            int n = _ranges.Count;
            if (n == 0)
                return Array.Empty<byte>();

            var buf = new byte[n * RangeByteSize];
            int offset = 0;
            for (int i = 0; i < n; i++)
            {
                var r = _ranges[i];
                WriteInt64LE(buf, offset, r.Start);
                WriteInt64LE(buf, offset + sizeof(long), r.Length);
                offset += RangeByteSize;
            }
            return buf;
        }

        public static RangeCollection Deserialize(byte[] rawdata)
        {
            if (rawdata == null) throw new ArgumentNullException(nameof(rawdata));
            if (rawdata.Length == 0) return new RangeCollection();

            if ((rawdata.Length % RangeByteSize) != 0)
                throw new ArgumentException("Invalid data length. Must be a multiple of 16 bytes per range.", nameof(rawdata));

            int count = rawdata.Length / RangeByteSize;
            var list = new List<Range>(count);

            int offset = 0;
            for (int i = 0; i < count; i++)
            {
                long start = ReadInt64LE(rawdata, offset);
                long length = ReadInt64LE(rawdata, offset + sizeof(long));
                list.Add(new Range(start, length));
                offset += RangeByteSize;
            }

            // Going through the constructor sorts and merges the decoded ranges.
            return new RangeCollection(list);
        }

        /// <summary>
        /// A public List enumerator lets foreach over this class avoid boxing; the interface
        /// versions return the same enumerator boxed.
        /// </summary>
        public List<Range>.Enumerator GetEnumerator() => _ranges.GetEnumerator();

        IEnumerator<Range> IEnumerable<Range>.GetEnumerator() => _ranges.GetEnumerator();

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();

        /// <summary>
        /// Binary search for the first index whose Start is at least start, or Count if there is
        /// none. With starts 0, 8 and 20, a start of 8 gives 1 and a start of 9 gives 2.
        /// </summary>
        private int LowerBoundByStart(long start)
        {
            int lo = 0, hi = _ranges.Count;
            while (lo < hi)
            {
                int mid = lo + ((hi - lo) >> 1);
                if (_ranges[mid].Start < start) lo = mid + 1;
                else hi = mid;
            }
            return lo;
        }

        /// <summary>
        /// Sorts by start, then folds each range into the current one while UnionWith merges them.
        /// Each finished run is written back in place and the leftover tail is cut. For example,
        /// (5,5),(0,3),(3,1) becomes (0,4),(5,5).
        /// </summary>
        private void Normalize()
        {
            if (_ranges.Count <= 1) return;

            _ranges.Sort((a, b) => a.Start.CompareTo(b.Start));

            int write = 0;
            var cur = _ranges[0];

            for (int i = 1; i < _ranges.Count; i++)
            {
                var next = _ranges[i];
                var merged = cur.UnionWith(next);
                if (merged != Range.Empty)
                {
                    cur = merged;
                }
                else
                {
                    _ranges[write++] = cur;
                    cur = next;
                }
            }

            _ranges[write++] = cur;

            if (write < _ranges.Count)
                _ranges.RemoveRange(write, _ranges.Count - write);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void WriteInt64LE(byte[] buffer, int offset, long value)
        {
            // Writes the low byte first, independent of the machine's byte order.
            buffer[offset] = (byte)(value);
            buffer[offset + 1] = (byte)(value >> 8);
            buffer[offset + 2] = (byte)(value >> 16);
            buffer[offset + 3] = (byte)(value >> 24);
            buffer[offset + 4] = (byte)(value >> 32);
            buffer[offset + 5] = (byte)(value >> 40);
            buffer[offset + 6] = (byte)(value >> 48);
            buffer[offset + 7] = (byte)(value >> 56);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static long ReadInt64LE(byte[] buffer, int offset)
        {
            // Each half is built as an int and kept as uint. Converting to ulong then zero-extends
            // it, so a high bit from the << 24 byte does not spread into the upper 32 bits.
            uint lo = (uint)(buffer[offset]
                           | (buffer[offset + 1] << 8)
                           | (buffer[offset + 2] << 16)
                           | (buffer[offset + 3] << 24));

            uint hi = (uint)(buffer[offset + 4]
                           | (buffer[offset + 5] << 8)
                           | (buffer[offset + 6] << 16)
                           | (buffer[offset + 7] << 24));

            return (long)(((ulong)hi << 32) | lo);
        }
    }
}
