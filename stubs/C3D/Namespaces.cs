// Stand-in for the C3D geometry kernel's .NET wrapper: its P/Invoke namespace NetC3D_PInv, which
// the IFC parsing context (037) imports without using a type of it.
namespace NetC3D_PInv { internal static class NetC3DPInvNamespace { } }
