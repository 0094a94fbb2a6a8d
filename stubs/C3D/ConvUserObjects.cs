// Stand-in for the C3D converter's neutral object records (C3DConvUserOb*, the input of
// conv_ob_container_ext_c): plain records that hold the values set on them, and the container
// that holds them by id. Turning a container into a solid needs the native kernel.
using System.Collections.Generic;

namespace Net
{
    public enum C3DConvUserObObject
    {
        C3DConvUserObObject_VERTEX, C3DConvUserObObject_EDGE, C3DConvUserObObject_COEDGE, C3DConvUserObObject_LOOP,
        C3DConvUserObObject_FACE, C3DConvUserObObject_SHELL,
        c3DConvUserObArc3D, c3DConvUserObCompositeCurve3D, c3DConvUserObCylinder, c3DConvUserObDoubleArray,
        c3DConvUserObExtrusion, c3DConvUserObIdArray, c3DConvUserObNurbscurve3D, c3DConvUserObNurbssurface,
        c3DConvUserObPlane, c3DConvUserObPolyline3D, c3DConvUserObPrimitive3Darray, c3DConvUserObRevolution,
        c3DConvUserObSegment3D
    }

    /// <summary>A record: its values by the name of their setter.</summary>
    public class C3DConvUserObRecord : MbNativeObject
    {
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();
        protected void Set(string name, object value) => _values[name] = value;
        public object Get(string name) => _values.TryGetValue(name, out var v) ? v : null;
        public C3DConvUserObRecord getCPtr() => this;
    }

    /// <summary>The container of records by id, with the id of the root record.</summary>
    public class C3DConvUserObContainer : MbNativeObject
    {
        private readonly Dictionary<int, (C3DConvUserObObject kind, C3DConvUserObRecord record)> _objects = new Dictionary<int, (C3DConvUserObObject, C3DConvUserObRecord)>();
        public int RootId { get; private set; } = -1;
        public void AddObject(int id, C3DConvUserObObject kind, C3DConvUserObRecord record) => _objects[id] = (kind, record);
        public void SetRootId(int id) { RootId = id; }
        public int Count => _objects.Count;
    }

    public class StdSharedPtrC3DConvUserObContainer : Sptr<C3DConvUserObContainer>
    {
        public StdSharedPtrC3DConvUserObContainer(C3DConvUserObContainer container) : base(container) { }
    }

    public class C3DConvUserObArc3D : C3DConvUserObRecord
    {
        public void SetDomain(object value) => Set("Domain", value);
        public void SetLocation(object value) => Set("Location", value);
        public void SetMajoraxis(object value) => Set("Majoraxis", value);
        public void SetMinoraxis(object value) => Set("Minoraxis", value);
    }

    public class C3DConvUserObCoedge : C3DConvUserObRecord
    {
        public void SetEdge(object value) => Set("Edge", value);
        public void SetOrientation(object value) => Set("Orientation", value);
    }

    public class C3DConvUserObCompositeCurve3D : C3DConvUserObRecord
    {
        public void SetSegmentsarrindicis(object value) => Set("Segmentsarrindicis", value);
    }

    public class C3DConvUserObCylinder : C3DConvUserObRecord
    {
        public void SetH(object value) => Set("H", value);
        public void SetLocation(object value) => Set("Location", value);
        public void SetR(object value) => Set("R", value);
    }

    public class C3DConvUserObDoubleArray : C3DConvUserObRecord
    {
        public void SetValues(object value) => Set("Values", value);
    }

    public class C3DConvUserObEdge : C3DConvUserObRecord
    {
        public void SetBegvertex(object value) => Set("Begvertex", value);
        public void SetCurve(object value) => Set("Curve", value);
        public void SetEndvertex(object value) => Set("Endvertex", value);
    }

    public class C3DConvUserObExtrusion : C3DConvUserObRecord
    {
        public void SetCurve(object value) => Set("Curve", value);
        public void SetDirection(object value) => Set("Direction", value);
    }

    public class C3DConvUserObFace : C3DConvUserObRecord
    {
        public void SetLoops(object value) => Set("Loops", value);
        public void SetSense(object value) => Set("Sense", value);
        public void SetSurface(object value) => Set("Surface", value);
    }

    public class C3DConvUserObIdArray : C3DConvUserObRecord
    {
        public void SetValues(object value) => Set("Values", value);
    }

    public class C3DConvUserObLocation3D : C3DConvUserObRecord
    {
        public void SetAxisx(object value) => Set("Axisx", value);
        public void SetAxisy(object value) => Set("Axisy", value);
        public void SetAxisz(object value) => Set("Axisz", value);
        public void SetOrigin(object value) => Set("Origin", value);
    }

    public class C3DConvUserObLoop : C3DConvUserObRecord
    {
        public void SetCoedges(object value) => Set("Coedges", value);
    }

    public class C3DConvUserObNurbscurve3D : C3DConvUserObRecord
    {
        public void SetClosed(object value) => Set("Closed", value);
        public void SetDegree(object value) => Set("Degree", value);
        public void SetDomain(object value) => Set("Domain", value);
        public void SetKnotsid(object value) => Set("Knotsid", value);
        public void SetVertcisid(object value) => Set("Vertcisid", value);
        public void SetWeightsid(object value) => Set("Weightsid", value);
    }

    public class C3DConvUserObNurbssurface : C3DConvUserObRecord
    {
        public void SetClosedu(object value) => Set("Closedu", value);
        public void SetClosedv(object value) => Set("Closedv", value);
        public void SetDegreeu(object value) => Set("Degreeu", value);
        public void SetDegreev(object value) => Set("Degreev", value);
        public void SetKnotsuid(object value) => Set("Knotsuid", value);
        public void SetKnotsvid(object value) => Set("Knotsvid", value);
        public void SetVerticislistlistid(object value) => Set("Verticislistlistid", value);
        public void SetWeightslistlistid(object value) => Set("Weightslistlistid", value);
    }

    public class C3DConvUserObPlane : C3DConvUserObRecord
    {
        public void SetLocation(object value) => Set("Location", value);
    }

    public class C3DConvUserObPolyline3D : C3DConvUserObRecord
    {
        public void SetPointsarrayid(object value) => Set("Pointsarrayid", value);
    }

    public class C3DConvUserObPrimitive3D : C3DConvUserObRecord
    {
        public void SetX(object value) => Set("X", value);
        public void SetY(object value) => Set("Y", value);
        public void SetZ(object value) => Set("Z", value);
    }

    public class C3DConvUserObPrimitive3Darray : C3DConvUserObRecord
    {
        public void SetValues(object value) => Set("Values", value);
    }

    public class C3DConvUserObRange1D : C3DConvUserObRecord
    {
        public void SetEnd(object value) => Set("End", value);
        public void SetStart(object value) => Set("Start", value);
    }

    public class C3DConvUserObRevolution : C3DConvUserObRecord
    {
        public void SetAxisdirection(object value) => Set("Axisdirection", value);
        public void SetAxisorigin(object value) => Set("Axisorigin", value);
        public void SetCurveid(object value) => Set("Curveid", value);
    }

    public class C3DConvUserObSegment3D : C3DConvUserObRecord
    {
        public void SetEnd(object value) => Set("End", value);
        public void SetStart(object value) => Set("Start", value);
    }

    public class C3DConvUserObShell : C3DConvUserObRecord
    {
        public void SetClosed(object value) => Set("Closed", value);
        public void SetFaces(object value) => Set("Faces", value);
    }

    public class C3DConvUserObVertex : C3DConvUserObRecord
    {
        public void SetPosition(object value) => Set("Position", value);
    }

}
