/*
 * Static conversions from Xbim IFC4 geometric entities into the geometry kernel's point, vector,
 * placement, matrix and axis types, plus a bounding-box conversion back into Xbim. Coordinates and
 * direction ratios are read by index through X, Y and Z, and a missing Z becomes 0. Placements and
 * axes fall back to defaults when an optional direction is absent or has an unexpected ratio
 * count. The vector conversions normalize the direction before scaling it, so the result's length
 * equals the IFC magnitude.
 */
using System;
using Net;
using Welletec.Pilot.BimServer.ParserIfc.IfcC3DConverters;
using Xbim.Ifc4.GeometricModelResource;
using Xbim.Ifc4.GeometryResource;
using Xbim.Ifc4.Interfaces;
using Xbim.Ifc4.MeasureResource;

namespace Welletec.Pilot.Bim.ParserIfc.IfcC3DConverters.Types
{
    public static class IfcGeometryPrimitivesConverter
    {
        /// <summary>
        /// Indexes into IFC coordinate and direction-ratio lists; D2 and D3 are the list counts the
        /// placement and axis checks expect.
        /// </summary>
        static int X = 0;
        static int Y = 1;
        static int Z = 2;
        static int D2 = 2;
        static int D3 = 3;
        
        /// <summary>
        /// A full turn and a quarter turn in radians.
        /// </summary>
        public static double M_PI2 = 2 * System.Math.PI;
        public static double M_PI_half = 0.5 * System.Math.PI;
        
        public static Xbim.Common.Geometry.XbimRect3D GetBbox(MbCube cube)
        {
            // The box is built from the cube's minimum corner and its three extents.
            return
                new Xbim.Common.Geometry.XbimRect3D(cube.GetXMin(), cube.GetYMin(), cube.GetZMin(), cube.GetLengthX()
                    , cube.GetLengthY(), cube.GetLengthZ());
        }

        public static MbMatrix3D GetMatrix(Xbim.Common.Geometry.XbimMatrix3D mat)
        {
            var matrix = new MbMatrix3D();
            // Elements are copied row by row in the same order, and the Xbim offsets fill the
            // fourth row, where the translation is held.
            matrix.El(0, 0, mat.M11);
            matrix.El(0, 1, mat.M12);
            matrix.El(0, 2, mat.M13);
            matrix.El(0, 3, mat.M14);

            matrix.El(1, 0, mat.M21);
            matrix.El(1, 1, mat.M22);
            matrix.El(1, 2, mat.M23);
            matrix.El(1, 3, mat.M24);

            matrix.El(2, 0, mat.M31);
            matrix.El(2, 1, mat.M32);
            matrix.El(2, 2, mat.M33);
            matrix.El(2, 3, mat.M34);

            matrix.El(3, 0, mat.OffsetX);
            matrix.El(3, 1, mat.OffsetY);
            matrix.El(3, 2, mat.OffsetZ);
            matrix.El(3, 3, mat.M44);
            return matrix;
        }

        public static MbCartPoint convPoint2D(IIfcCartesianPoint point)
        {
            return new MbCartPoint((double)point.Coordinates[0].Value, (double)point.Coordinates[1].Value);
        }

        public static MbCartPoint3D convPoint3D(IIfcCartesianPoint iPtn)
        {
            // Z is read only for a three-dimensional point, so a 2D point lands at Z = 0.
            return new MbCartPoint3D((double) iPtn.Coordinates[X].Value
                , (double) iPtn.Coordinates[Y].Value
                , ((IfcGeometricSetSelect)iPtn).Dim == 3
                    ? (double) iPtn.Coordinates[Z].Value
                    : 0.0);
        }
        
        public static MbVector3D convDirection3D(IIfcDirection iDir, bool iNormalize = false)
        {
            var vec = new MbVector3D((double)iDir.DirectionRatios[X].Value
                , (double)iDir.DirectionRatios[Y].Value
                , iDir.Dim == 3 
                    ? (double)iDir.DirectionRatios[Z].Value 
                    : 0.0);
            if (iNormalize)
                vec.Normalize();
            return vec;
        }

        public static MbPlacement convPlacement2D(IIfcAxis2Placement2D iPlace)
        {
            // The reference direction is used only when it has exactly two ratios; a missing or
            // three-ratio direction falls back to the X axis (1, 0).
            MbDirection dirX = iPlace.RefDirection != null && iPlace.RefDirection.DirectionRatios.Count == D2
                ? new MbDirection(
                    (double)iPlace.RefDirection.DirectionRatios[X].Value,
                    (double)iPlace.RefDirection.DirectionRatios[Y].Value) 
                : new MbDirection(1, 0);
            return new MbPlacement(convPoint2D(iPlace.Location), dirX);
        }

        /// <summary>
        /// Projects a 3D placement onto the XY plane: its Axis is ignored and its location loses Z.
        /// A RefDirection with two or three ratios is used, projected onto XY by dropping its Z.
        /// A missing RefDirection falls back to (1,0).
        /// </summary>
        public static MbPlacement convPlacement3DTo2D(IIfcAxis2Placement3D iPlace)
        {
            MbDirection dirX = iPlace.RefDirection != null && iPlace.RefDirection.DirectionRatios.Count >= D2
                ? new MbDirection(
                    (double)iPlace.RefDirection.DirectionRatios[X].Value,
                    (double)iPlace.RefDirection.DirectionRatios[Y].Value)
                : new MbDirection(1, 0);
            return new MbPlacement(convPoint2D(iPlace.Location), dirX);
        }

        public static MbPlacement3D convPlacement3D(IIfcAxis2Placement3D iPlace)
        {
            // Both directions are passed only when each has three ratios.
            if (iPlace.Axis != null && iPlace.Axis.DirectionRatios.Count == D3 &&
                iPlace.RefDirection != null && iPlace.RefDirection.DirectionRatios.Count == D3)
            {
                return new MbPlacement3D(convPoint3D(iPlace.Location),
                    convDirection3D(iPlace.Axis), convDirection3D(iPlace.RefDirection));
            }

            // An axis with no usable reference direction is kept alone; any other mix, such as a
            // 3D axis with a two-ratio RefDirection or a missing axis, keeps only the location.
            if (iPlace.Axis != null && iPlace.Axis.DirectionRatios.Count == D3 &&
                (iPlace.RefDirection == null || iPlace.RefDirection.DirectionRatios.Count == 0))
                return new MbPlacement3D(convPoint3D(iPlace.Location), convDirection3D(iPlace.Axis));
            return new MbPlacement3D(convPoint3D(iPlace.Location));
        }

        public static MbVector convDirection2D(IIfcDirection iDir, bool iNormalize = false)
        {
            var vec = new MbVector((double)iDir.DirectionRatios[X].Value, (double)iDir.DirectionRatios[Y].Value);

            if (iNormalize)
                vec.Normalize();
            return vec;
        }

        public static MbMatrix convTransformation2D(IIfcCartesianTransformationOperator2D iTrans)
        {
            var matrix = new MbMatrix();

            // Rows are filled from normalized axes only when those axes are given; an absent axis
            // leaves that row as the new matrix set it.
            if (iTrans.Axis1 != null)
                matrix.SetRow(0, convDirection2D(iTrans.Axis1, true));
            if (iTrans.Axis2 != null)
                matrix.SetRow(1, convDirection2D(iTrans.Axis2, true));

            // Scale defaults to 1; for the non-uniform operator Y takes Scale2 when present and
            // otherwise the same value, so Scale 2 without Scale2 scales both axes by 2.
            double scale = iTrans.Scale != null ? (double)iTrans.Scale.Value : 1.0;
            if (iTrans is IIfcCartesianTransformationOperator2DnonUniform nonUniformScaleOp)
            {
                matrix.ScaleX(scale);
                matrix.ScaleY(nonUniformScaleOp.Scale2 != null ? (double)nonUniformScaleOp.Scale2.Value : scale);
            }
            else
                matrix.Scale(scale);

            matrix.SetOrigin(convPoint2D(iTrans.LocalOrigin));
            return matrix;
        }

        public static MbVector convVector2D(IIfcVector iVec)
        {
            // Normalizing first makes the magnitude the exact length: direction (3, 4) with
            // magnitude 10 gives (6, 8).
            MbVector vec = convDirection2D(iVec.Orientation, true);
            vec = vec.Mul((double) iVec.Magnitude);
            return vec;
        }

        public static MbVector3D convVector3D(IIfcVector iVec)
        {
            MbVector3D vec = convDirection3D(iVec.Orientation, true);
            vec.Multiplication((double)iVec.Magnitude);
            return vec;
        }

        public static MbAxis3D convAxis3D(IIfcAxis1Placement iAxis)
        {
            // A location with other than three coordinates is read as X and Y with Z = 0.
            MbCartPoint3D point = iAxis.Location.Coordinates.Count != D3
                ? new MbCartPoint3D((double)iAxis.Location.Coordinates[X].Value, (double)iAxis.Location.Coordinates[Y].Value, 0.0)
                : convPoint3D(iAxis.Location);
            // A missing axis defaults to +Z, and an axis without three ratios is lifted into the
            // XY plane from its first two.
            MbVector3D axis = iAxis.Axis != null 
                ? (iAxis.Axis.DirectionRatios.Count == D3 
                    ? convDirection3D(iAxis.Axis)
                    : new MbVector3D((double)iAxis.Axis.DirectionRatios[X].Value, (double)iAxis.Axis.DirectionRatios[Y].Value, 0.0))
                : new MbVector3D(0.0, 0.0, 1.0);

            return new MbAxis3D(point, axis);
        }
     }
}
