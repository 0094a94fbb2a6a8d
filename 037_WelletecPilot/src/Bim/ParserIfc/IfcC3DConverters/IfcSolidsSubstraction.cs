/*
 * Subtracts opening solids from a host solid using C3D boolean differences. SubtractVoidsOpenings
 * combines each opening's transformation matrix with one derived from the host's matrix and
 * transforms a duplicate of the opening. It then passes the resulting list to GetDifferenceSolid.
 * GetDifferenceSolid subtracts the voids one after another, each cut taking the previous result as
 * its input. Before each boolean operation it runs an intersection test, either C3D's solid
 * intersection check or, when more than 1500 faces are involved, collision detection. Voids that
 * fail the test are skipped without a boolean call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.Bim.ParserIfc.IfcC3DConverters.Types;
using Welletec.Pilot.BimServer.ParserCore;
using Welletec.Pilot.BimServer.ParserIfc.IfcC3DConverters;
using log4net;
using Net;
using Xbim.Common.Geometry;
using Math = System.Math;

namespace Welletec.Pilot.Bim.ParserIfc.IfcC3DConverters
{
    public static class IfcSolidsSubstraction
    {
        /// <summary>
        /// Returns the host solid with every qualifying opening removed, or null once any
        /// difference fails. The Duplicate(null) result is what gets transformed, not opening.Solid
        /// itself. The host solid goes to GetDifferenceSolid without a transformation of its own.
        /// </summary>
        public static MbSolid SubtractVoidsOpenings(
            BimSolidInfo solid, int entityLabel, List<BimSolidInfo> openings, double precision, ILog logger,
            ICollection<Enum> creationErrorDetails)
        {
            var solidMatrix = IfcGeometryPrimitivesConverter.GetMatrix(solid.Transformation);

            var solidInverseTransformationOffset = new MbMatrix3D();
            // Div writes into the freshly created matrix. The result is the same for every
            // opening, so it is computed once before the loop.
            solidMatrix.Div(solidInverseTransformationOffset);

            var transformedVoids = new List<MbSolid>(openings.Count);
            for (var i = 0; i < openings.Count; ++i)
            {
                var opening = openings[i];
                var openingMatrix = IfcGeometryPrimitivesConverter.GetMatrix(opening.Transformation);
                // Multiply combines the opening's own matrix with the host-derived matrix before
                // it is applied to the duplicated solid.
                openingMatrix.Multiply(solidInverseTransformationOffset);

                var openingSolid = opening.Solid.Duplicate(null).AsMbSolid();
                TransformedSolid(openingSolid, openingMatrix);

                transformedVoids.Add(openingSolid);
            }

            return GetDifferenceSolid(solid.Solid,
                entityLabel, transformedVoids, precision, logger, creationErrorDetails);
        }

        /// <summary>
        /// Leaves the solid untouched when it is null or when IsSingleEps reports the matrix as
        /// single within 1e-8. This skips a Transform call that would have no visible effect.
        /// </summary>
        private static void TransformedSolid(MbSolid ipSolid, MbMatrix3D iTransform)
        {
            if (ipSolid == null)
                return;

            if (iTransform.IsSingleEps(1.0e-8))
                return;

            ipSolid.Transform(iTransform, null);
        }

        /// <summary>
        /// Returns null for a null host and returns the host itself when the void list is empty.
        /// Otherwise it subtracts the voids in list order. A single failed difference discards all
        /// earlier cuts and returns null.
        /// </summary>
        public static MbSolid GetDifferenceSolid(MbSolid ipSolid,
            int entityLabel, List<MbSolid> iaVoids, double precision, ILog logger,
            ICollection<Enum> creationErrorDetails)
        {
            if (ipSolid == null)
                return null;

            if (iaVoids.Count == 0)
                return ipSolid;

            var resultSolid = ipSolid;
            // Evaluated once on the input solid, not recomputed after each cut. For example, a
            // 2000-face host sends every void down the collision-detection branch even if a
            // subtraction has already removed faces.
            var isSolidComplex = resultSolid.GetFacesCount() > 1500;
            foreach (var voidSolid in iaVoids)
            {
                var isVoidSolidComplex = voidSolid.GetFacesCount() > 1500;
                bool isSubtractionNotMeaningful;
                // Either body above 1500 faces selects the cheaper collision query. Two small
                // bodies use the two-way intersection check instead.
                if (isSolidComplex || isVoidSolidComplex)
                {
                    isSubtractionNotMeaningful = IsSubtractionSignificant(resultSolid, voidSolid, precision);
                }
                else
                {
                    isSubtractionNotMeaningful = IsSolidsIntersection(resultSolid, voidSolid);
                }

                // Если какой нибудь проем не пересекает солид полностью, то операция не имеет смысла
                // (а также эти операции очень затратны)
                if (isSubtractionNotMeaningful)
                {
                    // The result replaces resultSolid, so the next void is subtracted from the
                    // already cut body.
                    resultSolid = IfcSolidConverter.booleanOperationSolid(resultSolid, voidSolid,
                        OperationType.SDifference, logger, entityLabel, creationErrorDetails);
                    if (resultSolid == null)
                        return null;
                }
            }

            return resultSolid;
        }

        /// <summary>
        /// Returns null if either argument is null. Returns the host unchanged when the void is not
        /// closed. When BooleanResult does not return Ok, the code records the result code and
        /// retries through IfcSolidConverter.booleanOperationSolid.
        /// </summary>
        private static MbSolid GetDifferenceSolid(MbSolid ipSolid,
            int entityLabel, MbSolid ipVoid, ILog logger, ICollection<Enum> creationErrorDetails)
        {
            if (ipSolid == null)
                return null;
            if (ipVoid == null)
                return null;
            var snms1 = NameMakerFactory.Create();

            if (!ipVoid.IsClosed())
                return ipSolid;

            var closed = ipSolid.IsClosed();
            var BF = new MbBooleanFlags();
            // The boolean flags are initialised from whether the host is closed, with true as the
            // second argument.
            BF.InitBoolean(closed, true);
            var params_ = new MbBooleanOperationParams(OperationType.SDifference, BF, snms1, null);
            var rs = new SptrMbSolid();
            // Both operands are passed with MbeCopyMode.Duplicate, and the output arrives through
            // the rs holder.
            var qw = action_solid_c.BooleanResult(ipSolid.ToPointer(), MbeCopyMode.Duplicate,
                ipVoid.ToPointer(), MbeCopyMode.Duplicate,
                params_, rs);
            if (qw != MbResultType.Ok)
            {
                creationErrorDetails.Add(qw);
                return IfcSolidConverter.booleanOperationSolid(ipSolid, ipVoid, OperationType.SDifference, logger,
                    entityLabel, creationErrorDetails);
            }

            return rs.FromPointer();

        }

        /// <summary>
        /// Runs the C3D intersection check in both argument orders, each time with identity
        /// matrices and a fresh intersection-data array. It returns true when either order reports
        /// an intersection, and it does not run the second order if the first already does.
        /// </summary>
        private static bool IsSolidsIntersection(MbSolid solid1, MbSolid solid2)
        {
            return
                action_general_c.IsSolidsIntersection(
                    solid1, new MbMatrix3D(),
                    solid2, new MbMatrix3D(),
                    false, false, false,
                    new RparrayMbShellsIntersectionData(0, 1)
                )
                ||
                action_general_c.IsSolidsIntersection(
                    solid2, new MbMatrix3D(),
                    solid1, new MbMatrix3D(),
                    false, false, false,
                    new RparrayMbShellsIntersectionData(0, 1)
                );
        }

        /// <summary>
        /// Для сложных тел данный метод кушает намного меньше памяти и работает в два раза быстрее.
        /// </summary>
        /// <param name="body"> Тело которое нужно вычесть. </param>
        /// <param name="voiding"> Тело вычитания. </param>
        /// <param name="precision"> Точность в текущих единицах измерения. </param>
        private static bool IsSubtractionSignificant(MbSolid body, MbSolid voiding, double precision)
        {
            // With precision 0.001 the tolerance is 0.01. It is applied as a negative delta to
            // both scene instances.
            var tolerance = precision * 10;

            var query = new CdCollisionDetection();
            // The IntPtr values 0 and 1 are the user tags of the host and the void in the
            // collision scene. Both are placed with a default MbPlacement3D.
            var bodyInScene = query.AddInstance(null, body.GetMbItem(), new MbPlacement3D(), new IntPtr(0));
            query.SetToleranceDelta(bodyInScene, -tolerance);
            var voidInScene = query.AddInstance(null, voiding.GetMbItem(), new MbPlacement3D(), new IntPtr(1));
            query.SetToleranceDelta(voidInScene, -tolerance);

            var result = query.CheckCollisions(new CdetFirstCollided().GetCdetQuery());
            // Only a Penetration result counts, so any other outcome of the first-collision query
            // returns false and the void is skipped.
            return result == CdmResult.Penetration;
        }

        /// <summary>
        /// Returns the only element itself when the list holds one solid. Otherwise it unions all
        /// of them with duplicated inputs, returning null when UnionSolid does not report Ok. An
        /// empty zero-size array is passed as the last argument.
        /// </summary>
        private static MbSolid GetMergedSolid(List<MbSolid> iaSolids)
        {
            if (iaSolids.Count == 1)
                return iaSolids.First();

            MbSolid result = null;
            var snms = NameMakerFactory.Create();

            var array = C3DHelpers.FromList(iaSolids);
            var dummy = C3DHelpers.GetSolidArrayUnsafe(0);
            if (action_solid_c.UnionSolid(array, MbeCopyMode.Duplicate, false, snms, false, ref result, dummy) ==
                MbResultType.Ok)
                return result;

            return null;
        }

        /// <summary>
        /// Separating-axis test for two oriented boxes. It tests the three axes of each
        /// transformation and the nine cross products of one axis from each. The boxes count as
        /// intersecting only when no axis separates them.
        /// </summary>
        private static bool IntersectOrientedBoxes(MbCube iBox1, MbMatrix3D iTransformation1, MbCube iBox2,
            MbMatrix3D iTransformation2, double iTolerance)
        {
            const double sqrEpsilon = 1.0e-8 * 1.0e-8;
            var sqrTolerance = iTolerance * iTolerance;
            // A negative tolerance switches the test so that shallow overlaps within |tolerance|
            // also count as separated. A non-negative tolerance instead also treats near gaps
            // within the tolerance as not separated.
            var checkForPenetration = iTolerance < 0;

            var center1 = new MbCartPoint3D();
            var center2 = new MbCartPoint3D();

            iBox1.GetCenter(center1);
            iBox2.GetCenter(center2);

            center1.Transform(iTransformation1);
            center2.Transform(iTransformation2);

            // Half extents come from the boxes' lengths. Their projection uses the matrix axes,
            // not the box's own orientation.
            var halfLength1 = new XbimVector3D(
                    iBox1.GetLengthX(), iBox1.GetLengthY(), iBox1.GetLengthZ()
                ) * 0.5;

            var halfLength2 = new XbimVector3D(
                    iBox2.GetLengthX(), iBox2.GetLengthY(), iBox2.GetLengthZ()
                ) * 0.5;

            // Axes are not normalised, so projected distances are scaled by the axis length. The
            // tolerance is scaled to match by comparing the squared penetration with tolerance² ×
            // length².
            bool AreBoxesSeparable(MbVector3D iSeparationAxis)
            {
                var sqrLength = iSeparationAxis.Length2();
                // A near-zero axis, such as the cross product of parallel axes with squared length
                // below 1e-16, cannot separate anything and returns false.
                if (sqrLength < sqrEpsilon || Math.Abs(sqrLength - sqrEpsilon) < double.Epsilon)
                    return false;

                // 1. Проецируем все вектора на нормаль к плоскости
                var projectionCenter1 = new MbVector3D(center1).MulD(iSeparationAxis);
                var projectionCenter2 = new MbVector3D(center2).MulD(iSeparationAxis);
                var projectionQuarterLength1 = halfLength1.X * Math.Abs(iTransformation1.GetAxisX().MulD(iSeparationAxis)) +
                                               halfLength1.Y * Math.Abs(iTransformation1.GetAxisY().MulD(iSeparationAxis)) +
                                               halfLength1.Z * Math.Abs(iTransformation1.GetAxisZ().MulD(iSeparationAxis));

                var projectionQuarterLength2 = halfLength2.X * Math.Abs(iTransformation2.GetAxisX().MulD(iSeparationAxis)) +
                                               halfLength2.Y * Math.Abs(iTransformation2.GetAxisY().MulD(iSeparationAxis)) +
                                               halfLength2.Z * Math.Abs(iTransformation2.GetAxisZ().MulD(iSeparationAxis));

                // 2. Находим большое отрицательное растояние от нулевой точки до одной из к-л точек на линии
                var dist = Math.Abs(projectionCenter1 - projectionCenter2) -
                           projectionQuarterLength1 - projectionQuarterLength2; // ( | x0 - x1 | - (r0 + r1) )
                var isPenetrated = dist < 0;
                var sqrPenetration = dist * dist;

                // The squared comparison means the test is |dist| < |tolerance| × axis length. For
                // a unit axis with dist = -0.005 and tolerance -0.01, the boxes are penetrated but
                // touched, so the axis is reported as separating.
                var sqrMaxTolerance = sqrTolerance * sqrLength;
                var isTouched = sqrPenetration < sqrMaxTolerance || Math.Abs(sqrPenetration - sqrMaxTolerance) < double.Epsilon;

                // 3. Определяем что полученное растояние больше допуска
                if (!checkForPenetration)
                    return !isPenetrated && !isTouched;
                // With a positive tolerance of 0.01 and dist = 0.005, the gap is within tolerance,
                // so the first branch reports the axis as not separating.
                return !isPenetrated || isTouched;
            }

            if (AreBoxesSeparable(iTransformation1.GetAxisX())) //axis1.X()  0
                return false;
            if (AreBoxesSeparable(iTransformation1.GetAxisY())) //axis1.Y()  1
                return false;
            if (AreBoxesSeparable(iTransformation1.GetAxisZ())) //axis1.Z()  2
                return false;
            if (AreBoxesSeparable(iTransformation2.GetAxisX())) //axis2.X()  3
                return false;
            if (AreBoxesSeparable(iTransformation2.GetAxisY())) //axis2.Y()  4
                return false;
            if (AreBoxesSeparable(iTransformation2.GetAxisZ())) //axis2.Z()  5
                return false;
            // The cross-product axes cover edge-to-edge configurations that the six face axes
            // above cannot separate.
            if (AreBoxesSeparable(iTransformation1.GetAxisX().VecMul(iTransformation2.GetAxisX()))) // 6
                return false;
            if (AreBoxesSeparable(iTransformation1.GetAxisX().VecMul(iTransformation2.GetAxisY()))) // 7
                return false;
            if (AreBoxesSeparable(iTransformation1.GetAxisX().VecMul(iTransformation2.GetAxisZ()))) // 8
                return false;
            if (AreBoxesSeparable(iTransformation1.GetAxisY().VecMul(iTransformation2.GetAxisX()))) // 9
                return false;
            if (AreBoxesSeparable(iTransformation1.GetAxisY().VecMul(iTransformation2.GetAxisY()))) // 10
                return false;
            if (AreBoxesSeparable(iTransformation1.GetAxisY().VecMul(iTransformation2.GetAxisZ()))) // 11
                return false;
            if (AreBoxesSeparable(iTransformation1.GetAxisZ().VecMul(iTransformation2.GetAxisX()))) // 12
                return false;
            if (AreBoxesSeparable(iTransformation1.GetAxisZ().VecMul(iTransformation2.GetAxisY()))) // 13
                return false;
            if (AreBoxesSeparable(iTransformation1.GetAxisZ().VecMul(iTransformation2.GetAxisZ()))) // 14
                return false;
            // All fifteen axes failed to separate the boxes.
            return true;
        }

        /// <summary>
        /// Copies the X, Y and Z coordinates into a C3D vector.
        /// </summary>
        public static MbVector3D GetC3DVector(XbimPoint3D p)
        {
            return new MbVector3D(p.X, p.Y, p.Z);
        }
    }
}
