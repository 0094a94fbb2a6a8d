/*
 * Returns an inverted copy; Matrix3D is a struct, so the argument stays unchanged.
 */
using System.Windows.Media.Media3D;

namespace Welletec.Pilot.Camera360.Panorama.Geometry3D.Extensions
{
	public static class Matrix3DExtensions 
	{
	    public static Matrix3D Inverse(this Matrix3D m)
		{
			m.Invert();
			return m;
		}
	}
}
