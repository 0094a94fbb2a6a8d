/*
 * Holds one attribute value in protobuf form, with one typed member per kind and Value as the
 * untyped way in and out. The setter clears every member, then routes the input by its runtime
 * type; the getter checks the members in a fixed order and returns the first one set. Equality and
 * hashing compare each member separately, arrays by content, so the same number stored as long and
 * as double differs. Clone and AssignTo copy arrays, while the Value setter and the implicit
 * conversions keep them by reference.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using ProtoBuf;

namespace Welletec.Pilot.DataClasses
{
    /// <summary>
    /// Value of one object attribute. Exactly one of the typed members is expected to be set;
    /// Value reads and writes whichever one fits. Integers of any size are kept in IntValue as
    /// long, floats in DoubleValue.
    /// </summary>
    [ProtoContract]
    [DebuggerDisplay("{Value}")]
    public class DValue : IEquatable<DValue>
    {
        [ProtoMember(1)]
        public string StrValue { get; set; }

        [ProtoMember(2)]
        public long? IntValue { get; set; }

        [ProtoMember(3)]
        public double? DoubleValue { get; set; }

        [ProtoMember(4)]
        public DateTime? DateValue { get; set; }

        [ProtoMember(5)]
        public decimal? DecimalValue { get; set; }

        [ProtoMember(6)]
        public Guid? GuidValue { get; set; }

        [ProtoMember(7)]
        public string[] ArrayValue { get; set; }

        [ProtoMember(8)]
        public int[] ArrayIntValue { get; set; }

        [ProtoMember(9)]
        public byte[] ArrayByteValue { get; set; }

        /// <summary>
        /// A yes/no value (an IFC boolean or logical property, read by the BIM viewer's property
        /// list); Value's setter keeps a bool in IntValue, as before.
        /// </summary>
        [ProtoMember(10)]
        public bool? BoolValue { get; set; }

        /// <summary>
        /// The member that is set, or null when none is. Setting clears all members first, so
        /// only the new one stays; an unsupported type throws ArgumentException.
        /// </summary>
        public object Value
        {
            get
            {
                // Members are checked in this fixed order, so when several are set through their
                // own properties the earliest wins: IntValue 5 with DoubleValue 2.5 returns 5L.
                if (StrValue != null) return StrValue;
                if (IntValue.HasValue) return IntValue.Value;
                if (DoubleValue.HasValue) return DoubleValue.Value;
                if (DateValue.HasValue) return DateValue.Value;
                if (DecimalValue.HasValue) return DecimalValue.Value;
                if (GuidValue.HasValue) return GuidValue.Value;
                // A bool written through Value lands in IntValue and comes back as 1L or 0L; only
                // a BoolValue set directly returns true or false.
                if (BoolValue.HasValue) return BoolValue.Value;
                if (ArrayValue != null) return ArrayValue;
                if (ArrayIntValue != null) return ArrayIntValue;
                // Reached when no other member is set, so an empty value returns null here.
                return ArrayByteValue;
            }
            set
            {
                // Clearing first keeps only one member set, and lets the null case leave the value
                // empty.
                Clear();
                switch (value)
                {
                    case null:
                        break;
                    // A DValue is copied member by member, arrays included, rather than nested.
                    case DValue other:
                        other.AssignTo(this);
                        break;
                    case string s:
                        StrValue = s;
                        break;
                    case long l:
                        IntValue = l;
                        break;
                    case int i:
                        IntValue = i;
                        break;
                    case short sh:
                        IntValue = sh;
                        break;
                    case byte b:
                        IntValue = b;
                        break;
                    case uint ui:
                        // uint fits in long without loss; ulong has no case and falls through to
                        // the exception below.
                        IntValue = ui;
                        break;
                    case ushort us:
                        IntValue = us;
                        break;
                    case sbyte sb:
                        IntValue = sb;
                        break;
                    case bool flag:
                        IntValue = flag ? 1 : 0;
                        break;
                    case Enum e:
                        // Keeps only the enum's number, not its name; an enum value above
                        // long.MaxValue makes Convert.ToInt64 throw OverflowException.
                        IntValue = Convert.ToInt64(e);
                        break;
                    case double d:
                        DoubleValue = d;
                        break;
                    case float f:
                        // float widens to double exactly, so 0.1f is stored as 0.10000000149...,
                        // not as 0.1.
                        DoubleValue = f;
                        break;
                    case decimal m:
                        DecimalValue = m;
                        break;
                    case DateTime dt:
                        DateValue = dt;
                        break;
                    case Guid g:
                        GuidValue = g;
                        break;
                    case string[] strings:
                        // Arrays are stored by reference here, so later changes to the caller's
                        // array show through this value.
                        ArrayValue = strings;
                        break;
                    case int[] ints:
                        ArrayIntValue = ints;
                        break;
                    case byte[] bytes:
                        ArrayByteValue = bytes;
                        break;
                    // These follow the array cases, so a string[] or int[] is kept as is and only
                    // other sequences, such as a List<string>, are copied with ToArray.
                    case IEnumerable<string> strings:
                        ArrayValue = strings.ToArray();
                        break;
                    case IEnumerable<int> ints:
                        ArrayIntValue = ints.ToArray();
                        break;
                    default:
                        // ulong, char and other types end here; Clear has already run, so a caught
                        // exception leaves the value empty.
                        throw new ArgumentException($"Unsupported attribute value type {value.GetType()}", nameof(value));
                }
            }
        }

        /// <summary>
        /// True for a list value (strings or ints); a byte array is a single binary value.
        /// </summary>
        public bool IsArray => ArrayValue != null || ArrayIntValue != null;

        /// <summary>
        /// Accepts anything the Value setter accepts: null gives an empty DValue, and an
        /// unsupported type throws ArgumentException.
        /// </summary>
        public static DValue GetDValue(object value)
        {
            return new DValue { Value = value };
        }

        /// <summary>
        /// Resets all ten members; the Value setter relies on this to keep just one set.
        /// </summary>
        private void Clear()
        {
            StrValue = null;
            IntValue = null;
            DoubleValue = null;
            DateValue = null;
            DecimalValue = null;
            GuidValue = null;
            ArrayValue = null;
            ArrayIntValue = null;
            ArrayByteValue = null;
            BoolValue = null;
        }

        /// <summary>
        /// Arrays are copied, so the target shares nothing mutable with this value.
        /// </summary>
        public void AssignTo(DValue other)
        {
            // Every member is written, unset ones as null, so whatever other held before is
            // replaced, not merged.
            other.StrValue = StrValue;
            other.IntValue = IntValue;
            other.DoubleValue = DoubleValue;
            other.DateValue = DateValue;
            other.DecimalValue = DecimalValue;
            other.GuidValue = GuidValue;
            other.ArrayValue = (string[])ArrayValue?.Clone();
            other.ArrayIntValue = (int[])ArrayIntValue?.Clone();
            other.ArrayByteValue = (byte[])ArrayByteValue?.Clone();
            other.BoolValue = BoolValue;
        }

        /// <summary>
        /// The clone equals this value but owns its own arrays.
        /// </summary>
        public DValue Clone()
        {
            var clone = new DValue();
            AssignTo(clone);
            return clone;
        }

        public bool Equals(DValue other)
        {
            if (ReferenceEquals(null, other)) return false;
            if (ReferenceEquals(this, other)) return true;
            // Members are compared one by one, not through Value, so 5L in IntValue and 5.0 in
            // DoubleValue are unequal; Nullable.Equals counts two NaN doubles as equal.
            return string.Equals(StrValue, other.StrValue) &&
                   IntValue == other.IntValue &&
                   Nullable.Equals(DoubleValue, other.DoubleValue) &&
                   Nullable.Equals(DateValue, other.DateValue) &&
                   DecimalValue == other.DecimalValue &&
                   GuidValue == other.GuidValue &&
                   ArrayEquals(ArrayValue, other.ArrayValue) &&
                   ArrayEquals(ArrayIntValue, other.ArrayIntValue) &&
                   ArrayEquals(ArrayByteValue, other.ArrayByteValue) &&
                   BoolValue == other.BoolValue;
        }

        private static bool ArrayEquals<T>(T[] a, T[] b)
        {
            // Null equals only null; an empty array does not equal a null one.
            if (a == null || b == null)
                return a == null && b == null;
            return a.SequenceEqual(b);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as DValue);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Combines the same members that Equals compares, arrays by content, so equal
                // values hash alike; an unset member adds 0.
                var hash = StrValue != null ? StrValue.GetHashCode() : 0;
                hash = (hash * 397) ^ IntValue.GetHashCode();
                hash = (hash * 397) ^ DoubleValue.GetHashCode();
                hash = (hash * 397) ^ DateValue.GetHashCode();
                hash = (hash * 397) ^ DecimalValue.GetHashCode();
                hash = (hash * 397) ^ GuidValue.GetHashCode();
                hash = (hash * 397) ^ ArrayHash(ArrayValue);
                hash = (hash * 397) ^ ArrayHash(ArrayIntValue);
                hash = (hash * 397) ^ ArrayHash(ArrayByteValue);
                hash = (hash * 397) ^ BoolValue.GetHashCode();
                return hash;
            }
        }

        private static int ArrayHash<T>(T[] array)
        {
            if (array == null)
                return 0;
            unchecked
            {
                // Seeding with the length keeps {0} and {0, 0} apart: 397 versus 315218.
                var hash = array.Length;
                foreach (var item in array)
                    hash = (hash * 397) ^ (item != null ? item.GetHashCode() : 0);
                return hash;
            }
        }

        public override string ToString()
        {
            var value = Value;
            switch (value)
            {
                case null:
                    // An empty value prints as an empty string, never as null.
                    return string.Empty;
                case string[] strings:
                    return string.Join(", ", strings);
                case int[] ints:
                    // Lists are joined with a comma and space: new[] { 1, 2 } gives "1, 2".
                    return string.Join(", ", ints);
                case byte[] bytes:
                    // Binary data prints as Base64 rather than as byte numbers.
                    return Convert.ToBase64String(bytes);
                default:
                    // Numbers and dates are formatted with the current culture here.
                    return value.ToString();
            }
        }

        /// <summary>
        /// These conversions set one member on a new object and keep arrays by reference; a null
        /// string gives an empty DValue, not a null one.
        /// </summary>
        public static implicit operator DValue(string value) => new DValue { StrValue = value };

        public static implicit operator DValue(long value) => new DValue { IntValue = value };

        public static implicit operator DValue(int value) => new DValue { IntValue = value };

        public static implicit operator DValue(double value) => new DValue { DoubleValue = value };

        public static implicit operator DValue(decimal value) => new DValue { DecimalValue = value };

        public static implicit operator DValue(DateTime value) => new DValue { DateValue = value };

        public static implicit operator DValue(Guid value) => new DValue { GuidValue = value };

        public static implicit operator DValue(string[] value) => new DValue { ArrayValue = value };

        public static implicit operator DValue(int[] value) => new DValue { ArrayIntValue = value };

        public static implicit operator DValue(byte[] value) => new DValue { ArrayByteValue = value };

        /// <summary>
        /// Returns null for a null DValue or for one without a string, where the other explicit
        /// conversions throw.
        /// </summary>
        public static explicit operator string(DValue value) => value?.StrValue;

        /// <summary>
        /// Throws InvalidOperationException when the value holds no integer.
        /// </summary>
        public static explicit operator long(DValue value) => value.IntValue.Value;

        /// <summary>
        /// Nothing is converted between members: a DValue holding 5L in IntValue throws
        /// InvalidOperationException here.
        /// </summary>
        public static explicit operator double(DValue value) => value.DoubleValue.Value;

        public static explicit operator DateTime(DValue value) => value.DateValue.Value;

        public static explicit operator Guid(DValue value) => value.GuidValue.Value;

        /// <summary>
        /// A bool set through Value lives in IntValue, so this throws for it; only a BoolValue set
        /// directly converts.
        /// </summary>
        public static explicit operator bool(DValue value) => value.BoolValue.Value;
    }
}
