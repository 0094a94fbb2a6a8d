/*
 * Static extension helpers for C3D geometry types: vector and point arithmetic in 2D and 3D, curve
 * conversion to NURBS, unwrapping and wrapping of smart-pointer types, bounding-box growth and a
 * surface pole test. Several helpers change their argument in place and return that same instance,
 * while others build a new object, so callers must know which kind they are using.
 */
using Welletec.Pilot.BimServer.ParserCore;

using Net;

namespace Welletec.Pilot.BimServer.ParserIfc.IfcC3DConverters
{
    public static class C3DExtentions
    {
        /// <summary>
        /// Scales both coordinates of a 2D vector by val and returns a new vector. For example,
        /// (2,3) with val 2 gives (4,6).
        /// </summary>
        public static MbVector Mul(this Net.MbVector vector1, double val) => new MbVector(vector1.GetX() * val, vector1.GetY() * val);
        /// <summary>
        /// Dot product of two 2D vectors; for example, (1,2)·(3,4) = 3 + 8 = 11.
        /// </summary>
        public static double MulD(this MbVector vector1, MbVector vector2) => vector1.GetX() * vector2.GetX() + vector1.GetY() * vector2.GetY();
        public static double MulD(this MbVector3D vector1, MbVector3D vector2) => vector1.GetX() * vector2.GetX() + vector1.GetY() * vector2.GetY() + vector1.GetZ() * vector2.GetZ();

        /// <summary>
        /// Cross product vec1 × vect2 as a new vector; for example, (1,0,0) × (0,1,0) gives
        /// (0,0,1).
        /// </summary>
        public static MbVector3D VecMul(this MbVector3D vec1, MbVector3D vect2) => new MbVector3D(vec1.GetY() * vect2.GetZ() - vec1.GetZ() * vect2.GetY(),
                                                                                                   vec1.GetZ() * vect2.GetX() - vec1.GetX() * vect2.GetZ(),
                                                                                                   vec1.GetX() * vect2.GetY() - vec1.GetY() * vect2.GetX());
        /// <summary>
        /// Vector pointing from p2 to p1, computed as p1 − p2 component by component.
        /// </summary>
        public static MbVector3D Sub(this MbCartPoint3D p1, MbCartPoint3D p2) => new MbVector3D(p1.GetX() - p2.GetX(), p1.GetY() - p2.GetY(), p1.GetZ() - p2.GetZ());

        public static MbVector Sub(this MbCartPoint p1, MbCartPoint p2) => new MbVector(p1.GetX() - p2.GetX(), p1.GetY() - p2.GetY());

        /// <summary>
        /// The result starts as null, so the caller gets null if NurbsCopy leaves the reference
        /// unset.
        /// </summary>
        public static MbCurve3D NurbsCurve(this MbCurve3D curve)
        {
            MbCurve3D nurbs = null;
            action_curve3d_c.NurbsCopy(curve, ref nurbs);
            return nurbs;
        }

        /// <summary>
        /// Moves the point by vect in place and returns the same instance, so the caller's point is
        /// changed as well.
        /// </summary>
        public static MbCartPoint Addition(this MbCartPoint point, MbVector vect){
            point.SetX(point.GetX() + vect.GetX());
            point.SetY(point.GetY() + vect.GetY());
            return point;
        }

        public static MbCartPoint3D Addition(this MbCartPoint3D point, MbVector3D vect)
        {
            point.SetX(point.GetX() + vect.GetX());
            point.SetY(point.GetY() + vect.GetY());
            point.SetZ(point.GetZ() + vect.GetZ());
            return point;
        }

        /// <summary>
        /// Builds a new vector, so the input vector is left unchanged, unlike Addition and
        /// Multiplication.
        /// </summary>
        public static MbVector3D Negate(this MbVector3D vect) => new MbVector3D(-vect.GetX(), -vect.GetY(), -vect.GetZ());

        /// <summary>
        /// Passes vec2 to vec1.Add and returns vec1 itself rather than a new vector.
        /// </summary>
        public static MbVector3D Addition(this MbVector3D vec1, MbVector3D vec2){
            vec1.Add(vec2);
            return vec1;
        }

        /// <summary>
        /// Scales the vector in place and returns the same instance.
        /// </summary>
        public static MbVector3D Multiplication(this MbVector3D vect, double val){
            vect.SetX(vect.GetX() * val);
            vect.SetY(vect.GetY() * val);
            vect.SetZ(vect.GetZ() * val);
            return vect;
        }

        public static MbSolid FromPointer(this SptrMbSolid solid)
        {
            return solid.detach_no_ref_dec();
        }
        public static SptrMbSolid ToPointer(this MbSolid solid)
        {
            return new SptrMbSolid(solid);
        }

        public static MbFace FromPointer(this SptrMbFace face)
        {
            return face.detach_no_ref_dec();
        }

        public static MbCurve FromPointer(this SptrMbCurve curve)
        {
            return curve.detach_no_ref_dec();
        }

        /// <summary>
        /// Grows the box on each axis on its own so that it contains pt. For example, an X range of
        /// [0,10] with pX = 12 becomes [0,12], and a point already inside leaves the box unchanged.
        /// </summary>
        public static void Expand(this MbCube bbox, MbCartPoint3D pt)
        {
            var xMax = bbox.GetXMax();
            var yMax = bbox.GetYMax();
            var zMax = bbox.GetZMax();

            var xMin = bbox.GetXMin();
            var yMin = bbox.GetYMin();
            var zMin = bbox.GetZMin();

            var pX = pt.GetX();
            var pY = pt.GetY();
            var pZ = pt.GetZ();

            if (pX > xMax)
                bbox.SetXMax(pX);
            if (pY > yMax)
                bbox.SetYMax(pY);
            if (pZ > zMax)
                bbox.SetZMax(pZ);

            if (pX < xMin)
                bbox.SetXMin(pX);
            if (pY < yMin)
                bbox.SetYMin(pY);
            if (pZ < zMin)
                bbox.SetZMin(pZ);
        }

        /// <summary>
        /// A null surface counts as having no poles; otherwise a pole at either end of U or V is
        /// enough.
        /// </summary>
        public static bool HasPoles(this MbSurface surface)
        {
            return surface != null && (surface.GetPoleUMax() || surface.GetPoleUMin() || surface.GetPoleVMax() || surface.GetPoleVMin());
        }
    }
}
