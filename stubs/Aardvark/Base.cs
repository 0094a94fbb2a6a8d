// Stand-in for Aardvark.Base (the Aardvark platform's base library): the vector, box and colour
// types, the size-bounded LRU dictionary and the few helpers the point cloud parser (055) calls.
// They do their real work here; nothing of them needs a native library.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Aardvark.Base
{
    public struct V3d
    {
        public double X, Y, Z;

        public V3d(double x, double y, double z) { X = x; Y = y; Z = z; }
        public V3d(V3d v) { X = v.X; Y = v.Y; Z = v.Z; }

        public static V3d operator +(V3d a, V3d b) => new V3d(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        public static V3d operator -(V3d a, V3d b) => new V3d(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        public static V3d operator *(V3d a, double s) => new V3d(a.X * s, a.Y * s, a.Z * s);
        public static explicit operator V3f(V3d v) => new V3f((float)v.X, (float)v.Y, (float)v.Z);
        public static implicit operator V3d(V3f v) => new V3d(v.X, v.Y, v.Z);

        /// <summary>"[x, y, z]" with each coordinate in the given format.</summary>
        public string ToString(string format, IFormatProvider provider) =>
            $"[{X.ToString(format, provider)}, {Y.ToString(format, provider)}, {Z.ToString(format, provider)}]";

        public override string ToString() => ToString(null, CultureInfo.InvariantCulture);
    }

    public struct V3f
    {
        public float X, Y, Z;

        public V3f(float x, float y, float z) { X = x; Y = y; Z = z; }
        public V3f(double x, double y, double z) { X = (float)x; Y = (float)y; Z = (float)z; }

        public static V3f operator +(V3f a, V3f b) => new V3f(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        public static V3f operator -(V3f a, V3f b) => new V3f(a.X - b.X, a.Y - b.Y, a.Z - b.Z);

        public override string ToString() => $"[{X.ToString(CultureInfo.InvariantCulture)}, {Y.ToString(CultureInfo.InvariantCulture)}, {Z.ToString(CultureInfo.InvariantCulture)}]";
    }

    /// <summary>Axis-aligned box. The empty box (Invalid) has Min above Max.</summary>
    public struct Box3d
    {
        public V3d Min, Max;

        public Box3d(V3d min, V3d max) { Min = min; Max = max; }

        /// <summary>The box around all the given boxes (Invalid when there are none).</summary>
        public Box3d(IEnumerable<Box3d> boxes)
        {
            this = Invalid;
            foreach (var b in boxes)
            {
                Min = new V3d(Math.Min(Min.X, b.Min.X), Math.Min(Min.Y, b.Min.Y), Math.Min(Min.Z, b.Min.Z));
                Max = new V3d(Math.Max(Max.X, b.Max.X), Math.Max(Max.Y, b.Max.Y), Math.Max(Max.Z, b.Max.Z));
            }
        }

        public static Box3d Invalid => new Box3d(new V3d(double.MaxValue, double.MaxValue, double.MaxValue),
            new V3d(double.MinValue, double.MinValue, double.MinValue));

        public bool IsInvalid => Min.X > Max.X || Min.Y > Max.Y || Min.Z > Max.Z;

        public V3d Size => Max - Min;

        public V3d Center => new V3d((Min.X + Max.X) / 2, (Min.Y + Max.Y) / 2, (Min.Z + Max.Z) / 2);

        public static Box3d operator -(Box3d box, V3d shift) => new Box3d(box.Min - shift, box.Max - shift);

        /// <summary>The box around the points (Invalid when there are none).</summary>
        public static Box3d FromPoints(IEnumerable<V3d> points)
        {
            var box = Invalid;
            foreach (var p in points)
            {
                box.Min = new V3d(Math.Min(box.Min.X, p.X), Math.Min(box.Min.Y, p.Y), Math.Min(box.Min.Z, p.Z));
                box.Max = new V3d(Math.Max(box.Max.X, p.X), Math.Max(box.Max.Y, p.Y), Math.Max(box.Max.Z, p.Z));
            }
            return box;
        }
    }

    public struct Box3f
    {
        public V3f Min, Max;

        public Box3f(V3f min, V3f max) { Min = min; Max = max; }
    }

    /// <summary>Colour with byte channels and alpha.</summary>
    public struct C4b
    {
        public byte R, G, B, A;

        public C4b(byte r, byte g, byte b, byte a = 255) { R = r; G = g; B = b; A = a; }
        public C4b(int r, int g, int b, int a = 255) { R = (byte)r; G = (byte)g; B = (byte)b; A = (byte)a; }
    }

    /// <summary>Colour with byte channels.</summary>
    public struct C3b
    {
        public byte R, G, B;

        public C3b(byte r, byte g, byte b) { R = r; G = g; B = b; }
        public C3b(int r, int g, int b) { R = (byte)r; G = (byte)g; B = (byte)b; }
    }

    public static class Vec
    {
        public static bool AnyDifferent(V3f a, V3f b) => a.X != b.X || a.Y != b.Y || a.Z != b.Z;
    }

    public static class EnumerableEx
    {
        public static bool IsEmpty<T>(this IEnumerable<T> items) => !items.Any();

        /// <summary>Pairs the items of both sequences, up to the shorter one.</summary>
        public static IEnumerable<(T1, T2)> ZipTuples<T1, T2>(IEnumerable<T1> first, IEnumerable<T2> second) => first.Zip(second, (a, b) => (a, b));
    }

    /// <summary>
    /// Dictionary holding at most MaxSize (the sum of the sizes given on Add); adding beyond it
    /// evicts the least recently used entries, calling the action given with each of them.
    /// </summary>
    public class LruDictionary<TKey, TValue>
    {
        private sealed class Entry
        {
            public TKey Key;
            public TValue Value;
            public long Size;
            public Action<TKey, TValue, long> OnRemove;
        }

        private readonly Dictionary<TKey, LinkedListNode<Entry>> _map = new Dictionary<TKey, LinkedListNode<Entry>>();
        private readonly LinkedList<Entry> _order = new LinkedList<Entry>();

        public LruDictionary(long maxSize)
        {
            MaxSize = maxSize;
        }

        public long MaxSize { get; }

        public long Size { get; private set; }

        public int Count => _map.Count;

        public bool TryGetValue(TKey key, out TValue value)
        {
            if (_map.TryGetValue(key, out var node))
            {
                _order.Remove(node);
                _order.AddFirst(node);
                value = node.Value.Value;
                return true;
            }
            value = default;
            return false;
        }

        public void Add(TKey key, TValue value, long size, Action<TKey, TValue, long> onRemove = null)
        {
            Remove(key, false);
            var node = _order.AddFirst(new Entry { Key = key, Value = value, Size = size, OnRemove = onRemove });
            _map[key] = node;
            Size += size;
            while (Size > MaxSize && _order.Last != null && _order.Last != node)
            {
                var last = _order.Last.Value;
                Remove(last.Key, true);
            }
        }

        public bool Remove(TKey key, bool callOnRemove)
        {
            if (!_map.Remove(key, out var node))
                return false;
            _order.Remove(node);
            Size -= node.Value.Size;
            if (callOnRemove)
                node.Value.OnRemove?.Invoke(node.Value.Key, node.Value.Value, node.Value.Size);
            return true;
        }
    }
}

namespace Aardvark.Base
{
    /// <summary>Aardvark.Base's string helpers: invariant-culture parsing.</summary>
    public static class StringFun
    {
        public static bool IsNullOrEmpty(this string s) => string.IsNullOrEmpty(s);
        public static byte ToByte(this string s) => byte.Parse(s, CultureInfo.InvariantCulture);
        public static uint ToUInt(this string s) => uint.Parse(s, CultureInfo.InvariantCulture);
        public static long ToLong(this string s) => long.Parse(s, CultureInfo.InvariantCulture);
        public static ulong ToULong(this string s) => ulong.Parse(s, CultureInfo.InvariantCulture);
        public static float ToFloat(this string s) => float.Parse(s, CultureInfo.InvariantCulture);
        public static double ToDouble(this string s) => double.Parse(s, CultureInfo.InvariantCulture);
    }
}
