// Stand-in for the C3D geometry kernel's .NET wrapper (namespace Net): the wrapper's array and
// vector types (SArray, RPArray, std::vector, SPtr). They are plain containers and hold their
// elements here as the wrapper does; the kernel objects they hold still need the native kernel.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Net
{
    /// <summary>Common body of the wrapper's array and vector types: a growable list.</summary>
    public class NativeArray<T> : MbNativeObject, IEnumerable<T>
    {
        private readonly List<T> _items = new List<T>();

        public NativeArray() { }
        public NativeArray(ulong reserve) { }
        /// <summary>
        /// The reserve and growth-step arguments are ignored in this stub; C3D's SArray and RPArray
        /// use them only to preallocate storage and to set how much it grows by, so in both the new
        /// array starts empty.
        /// </summary>
        public NativeArray(ulong reserve, ushort delta) { }
        public NativeArray(IEnumerable<T> items) { _items.AddRange(items); }

        public ulong elem_count => (ulong)_items.Count;
        public int Count => _items.Count;
        public ulong size() => (ulong)_items.Count;
        public T this[int index] { get => _items[index]; set => _items[index] = value; }
        public T get_elem(ulong index) => _items[(int)index];
        public T get_elem(int index) => _items[index];
        public T GetElement(ulong index) => _items[(int)index];
        public void Add(T item) => _items.Add(item);
        public void push_back(T item) => _items.Add(item);
        public void Clear() => _items.Clear();
        public T[] ToArray() => _items.ToArray();
        public IEnumerator<T> GetEnumerator() => _items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class SarrayDouble : NativeArray<double> { public SarrayDouble() { } public SarrayDouble(ulong n) : base(n) { } public SarrayDouble(ulong n, ushort d) : base(n, d) { } }
    public class SarrayMbCartPoint : NativeArray<MbCartPoint> { public SarrayMbCartPoint() { } public SarrayMbCartPoint(ulong n) : base(n) { } public SarrayMbCartPoint(ulong n, ushort d) : base(n, d) { } }
    public class SarrayMbCartPoint3D : NativeArray<MbCartPoint3D> { public SarrayMbCartPoint3D() { } public SarrayMbCartPoint3D(ulong n) : base(n) { } public SarrayMbCartPoint3D(ulong n, ushort d) : base(n, d) { } }
    public class SarrayMbPlacement3D : NativeArray<MbPlacement3D> { public SarrayMbPlacement3D() { } public SarrayMbPlacement3D(ulong n) : base(n) { } public SarrayMbPlacement3D(ulong n, ushort d) : base(n, d) { } }
    public class SarrayMbCrossPoint : NativeArray<MbCrossPoint> { public SarrayMbCrossPoint() { } public SarrayMbCrossPoint(ulong n) : base(n) { } public SarrayMbCrossPoint(ulong n, ushort d) : base(n, d) { } }
    public class StdVectorDouble : NativeArray<double> { public StdVectorDouble() { } public StdVectorDouble(ulong n) : base(n) { } }
    public class StdVectorInt : NativeArray<int> { public StdVectorInt() { } public StdVectorInt(ulong n) : base(n) { } }
    public class StdVectorMbCartPoint3D : NativeArray<MbCartPoint3D> { public StdVectorMbCartPoint3D() { } public StdVectorMbCartPoint3D(ulong n) : base(n) { } }
    public class StdVectorMbPlacement3D : NativeArray<MbPlacement3D> { public StdVectorMbPlacement3D() { } public StdVectorMbPlacement3D(ulong n) : base(n) { } }
    public class StdVectorSptrMbSolid : NativeArray<MbSolid>
    {
        public StdVectorSptrMbSolid() { } public StdVectorSptrMbSolid(ulong n) : base(n) { }
    }
    public class StdVectorSptrMbContour : NativeArray<MbContour> { public StdVectorSptrMbContour() { } public StdVectorSptrMbContour(ulong n) : base(n) { } }
    public class StdVectorSptrMbCurve3D : NativeArray<MbCurve3D> { public StdVectorSptrMbCurve3D() { } public StdVectorSptrMbCurve3D(ulong n) : base(n) { } }
    public class StdVectorSptrMbSnameMaker : NativeArray<MbSnameMaker> { public StdVectorSptrMbSnameMaker() { } public StdVectorSptrMbSnameMaker(ulong n) : base(n) { } }
    public class StdVectorC3DConvUserObPrimitive3D : NativeArray<C3DConvUserObPrimitive3D> { public StdVectorC3DConvUserObPrimitive3D() { } public StdVectorC3DConvUserObPrimitive3D(ulong n) : base(n) { } }
    public class RparrayMbContour : NativeArray<MbContour> { public RparrayMbContour() { } public RparrayMbContour(ulong n) : base(n) { } public RparrayMbContour(ulong n, ushort d) : base(n, d) { } }
    public class RparrayMbCurve : NativeArray<MbCurve> { public RparrayMbCurve() { } public RparrayMbCurve(ulong n) : base(n) { } public RparrayMbCurve(ulong n, ushort d) : base(n, d) { } }
    public class RparrayMbCurve3D : NativeArray<MbCurve3D> { public RparrayMbCurve3D() { } public RparrayMbCurve3D(ulong n) : base(n) { } public RparrayMbCurve3D(ulong n, ushort d) : base(n, d) { } }
    public class RparrayMbFace : NativeArray<MbFace> { public RparrayMbFace() { } public RparrayMbFace(ulong n) : base(n) { } public RparrayMbFace(ulong n, ushort d) : base(n, d) { } }
    public class RparrayMbRegion : NativeArray<MbRegion> { public RparrayMbRegion() { } public RparrayMbRegion(ulong n) : base(n) { } public RparrayMbRegion(ulong n, ushort d) : base(n, d) { } }
    public class RparrayMbSnameMaker : NativeArray<MbSnameMaker> { public RparrayMbSnameMaker() { } public RparrayMbSnameMaker(ulong n) : base(n) { } public RparrayMbSnameMaker(ulong n, ushort d) : base(n, d) { } }

    /// <summary>Stand-in for the wrapper's shared pointers: they hold the object they were given.</summary>
    public class Sptr<T> : MbNativeObject where T : class
    {
        private T _item;
        public Sptr() { }
        public Sptr(T item) { _item = item; }
        public T get() => _item;
        public T detach_no_ref_dec() { var item = _item; _item = null; return item; }
    }

    public class SptrMbSolid : Sptr<MbSolid> { public SptrMbSolid() { } public SptrMbSolid(MbSolid item) : base(item) { } }
    public class SptrMbFace : Sptr<MbFace> { public SptrMbFace() { } public SptrMbFace(MbFace item) : base(item) { } }
    public class SptrMbCurve : Sptr<MbCurve> { public SptrMbCurve() { } public SptrMbCurve(MbCurve item) : base(item) { } }
    public class SptrMbCurve3D : Sptr<MbCurve3D> { public SptrMbCurve3D() { } public SptrMbCurve3D(MbCurve3D item) : base(item) { } }
    public class SptrConstMbCurve3D : Sptr<MbCurve3D> { public SptrConstMbCurve3D() { } public SptrConstMbCurve3D(MbCurve3D item) : base(item) { } }
}
