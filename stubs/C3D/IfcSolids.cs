// Stand-in for the C3D geometry kernel's .NET wrapper (namespace Net): the solid operations the
// IFC parser (037) calls (cutting, unions, Booleans, sweeps, shells). They need the native kernel
// and throw NotSupportedException here.
using System;
using System.Collections.Generic;

namespace Net
{
    public partial class MbContour
    {
        public ulong GetSegmentsCount() => throw KernelNotAvailable.Exception();
        public MbCurve GetSegment(ulong index) => throw KernelNotAvailable.Exception();
    }

    public partial class MbPlane
    {
        public MbSurface GetMbSurface() => this;
    }

    public partial class MbSolid
    {
        public MbSolid(MbFaceShell shell) { }
        public MbVertex GetVertex(ulong index) => throw KernelNotAvailable.Exception();
    }

    public static partial class action_solid_c
    {
        public static MbResultType UnionSolid(RparrayMbSolid solids, MbSnameMaker names, ref MbSolid result) => throw KernelNotAvailable.Exception();
        public static MbResultType SolidCutting(SptrMbSolid solid, MbeCopyMode copyMode, MbShellCuttingParams parameters, StdVectorSptrMbSolid result) => throw KernelNotAvailable.Exception();
    }

}
