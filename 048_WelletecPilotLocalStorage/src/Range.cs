/*
 * A half-open byte span [Start, End) stored as two longs at fixed offsets, 16 bytes in all. It
 * supports union, intersection and value equality.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace Welletec.Pilot.LocalStorage
{
    [StructLayout(LayoutKind.Explicit, Size = 2 * sizeof(long))]
    [DebuggerDisplay("Start: {Start}, Length: {Length}")]
    public readonly struct Range : IEquatable<Range>
    {
        /// <summary>
        /// Empty is (0,0), so a union or intersection that yields (0,0) cannot be told apart from
        /// it.
        /// </summary>
        public static readonly Range Empty = new Range(0, 0);

        [FieldOffset(0)]
        public readonly long Start;

        [FieldOffset(sizeof(long))]
        public readonly long Length;

        public long End => Start + Length;

        public Range(long start, long length)
        {
            Start = start;
            Length = length;
        }

        public Range UnionWith(Range range)
        {
            // Touching spans merge: (0,10) with (10,5) gives (0,15). Spans with a gap, such as
            // (0,10) and (11,5), give Empty.
            if (Start > range.Start + range.Length || range.Start > Start + Length)
                return Empty;

            var start = Math.Min(Start, range.Start);
            var end = Math.Max(Start + Length, range.Start + range.Length);
            return new Range(start, end - start);
        }

        public Range Intersect(Range other)
        {
            var start = Math.Max(Start, other.Start);
            var end = Math.Min(Start + Length, other.Start + other.Length);
            // For example, (0,10) intersected with (5,10) is (5,5). Touching spans such as (0,5)
            // and (5,5) share no byte and give Empty.
            return end <= start ? Empty : new Range(start, end - start);
        }

        public bool Equals(Range other) => Start == other.Start && Length == other.Length;
        public override bool Equals(object obj) => obj is Range other && Equals(other);
        public override int GetHashCode()
        {
            // Multiplying by 397 before the XOR keeps (a,b) and (b,a) from always hashing alike.
            unchecked { return (Start.GetHashCode() * 397) ^ Length.GetHashCode(); }
        }

        public static bool operator ==(Range left, Range right) => left.Equals(right);
        public static bool operator !=(Range left, Range right) => !left.Equals(right);
    }
}
