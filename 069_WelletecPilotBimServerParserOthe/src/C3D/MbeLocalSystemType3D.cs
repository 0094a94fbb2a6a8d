/*
 * Names three kinds of local coordinate system with fixed values 0 to 2.
 */
namespace Welletec.Pilot.BimServer.ParserOther3D.C3D;

public enum MbeLocalSystemType3D
{
    ls_CartesianSystem = 0,
    ls_CylindricalSystem = 1,
    ls_SphericalSystem = 2
}
