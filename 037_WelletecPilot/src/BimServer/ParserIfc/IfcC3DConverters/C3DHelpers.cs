/*
 * Factory and conversion helpers around C3D containers and algorithms used by the IFC geometry
 * converters. Some methods create empty or sized arrays and vectors, or copy managed lists into
 * them. Others build the parameter objects for extrusion, revolution, evolution and lofted sweeps.
 * A second group does geometry work: fitting a plane to a polygon, checking that points lie on it,
 * clipping a solid by a surface with offset retries, and joining cut pieces with AggregateSolids.
 * The remaining methods pick a precision and flatten contours out of regions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.BimServer.ParserCore;
using log4net;
using Net;
using Xbim.Common;
using Xbim.Ifc;
using Xbim.IO.MemoryModel;
using Xbim.Ifc4.Interfaces;
using Xbim.Ifc4.GeometricModelResource;
using Xbim.Ifc4.RepresentationResource;

namespace Welletec.Pilot.BimServer.ParserIfc.IfcC3DConverters
{
    public static class C3DHelpers
    {
        /// <summary>
        /// The int size is cast to ulong for the native array constructor.
        /// </summary>
        public static SarrayMbCartPoint GetPointArray2D(int size)
        {
            return new SarrayMbCartPoint((ulong)size);
        }

        public static SarrayMbCartPoint3D GetPointArray3D(int size)
        {
            return new SarrayMbCartPoint3D((ulong)size);
        }

        public static StdVectorMbCartPoint3D GetPointVector3D()
        {
            return new StdVectorMbCartPoint3D(0);
        }

        public static StdVectorSptrMbCurve3D GetCurve3DVect()
        {
            return new StdVectorSptrMbCurve3D(0);
        }

        public static RparrayMbCurve3D GetCurve3DArray()
        {
            // Unlike most of the other factories, this one passes 1 to the constructor instead of
            // 0.
            return new RparrayMbCurve3D(1);
        }

        public static SarrayMbPlacement3D GetPlacement3DArray(int size)
        {
            return new SarrayMbPlacement3D((ulong)size);
        }

        public static StdVectorMbPlacement3D GetPlacement3DVector()
        {
            return new StdVectorMbPlacement3D(0);
        }

        public static RparrayMbContour GetContourArrayUnsafe(int size)
        {
            return new RparrayMbContour((ulong)size);
        }

        public static StdVectorSptrMbContour GetContourVector()
        {
            return new StdVectorSptrMbContour(0);
        }

        public static SarrayDouble GetDoubleArray(int size)
        {
            return new SarrayDouble((ulong)size);
        }

        public static StdVectorSptrMbSolid GetSolidVector()
        {
            return new StdVectorSptrMbSolid(0);
        }

        public static RparrayMbSolid GetSolidArrayUnsafe(int size)
        {
            return new RparrayMbSolid((ulong)size);
        }

        public static RparrayMbFace GetFaceArrayUnsafe(int size)
        {
            return new RparrayMbFace((ulong)size);
        }

        public static RparrayMbSnameMaker GetNameMakerArrayUnsafe(int size)
        {
            return new RparrayMbSnameMaker((ulong)size);
        }

        public static StdVectorSptrMbSnameMaker GetNameMakerVector()
        {
            return new StdVectorSptrMbSnameMaker(0);
        }

        /// <summary>
        /// Copies the list into a new array in the same order; an empty list gives an empty array.
        /// </summary>
        public static RparrayMbSolid FromList(this List<MbSolid> solids)
        {
            var arr = new RparrayMbSolid(0);
            foreach (var item in solids)
            {
                arr.Add(item);
            }

            return arr;
        }

        public static StdVectorSptrMbSolid FromListToVector(this List<MbSolid> solids)
        {
            var arr = new StdVectorSptrMbSolid(0);
            foreach (var item in solids)
            {
                arr.push_back(item);
            }

            return arr;
        }

        /// <summary>
        /// Walks the vector from index 0 to elem_count − 1, adding each element to a new array in
        /// order.
        /// </summary>
        public static RparrayMbSolid FromVector(this StdVectorSptrMbSolid solids)
        {
            var arr = new RparrayMbSolid(0);
            for (ulong i = 0; i < solids.elem_count; i++)
            {
                arr.Add(solids.get_elem(i));
            }

            return arr;
        }

        public static RparrayMbContour FromList(this List<MbContour> contours)
        {
            var arr = new RparrayMbContour(0);
            foreach (var item in contours)
            {
                arr.Add(item);
            }

            return arr;
        }

        public static RparrayMbCurve FromList(this List<MbCurve> contours)
        {
            var arr = new RparrayMbCurve(0);
            foreach (var item in contours)
            {
                arr.Add(item);
            }

            return arr;
        }

        /// <summary>
        /// Lazily yields the elements; size() is read again on each step, so the array must stay
        /// alive while the sequence is enumerated.
        /// </summary>
        public static IEnumerable<double> ToEnumerable(this SarrayDouble arr)
        {
            for (ulong i = 0; i < arr.size(); i++)
            {
                yield return arr.GetElement(i);
            }
        }

        /// <summary>
        /// Sets the shell flag and both thicknesses on the swept values. It then attaches two newly
        /// built sides: side 1 gets rake1 and scalarValue1, and side 2 gets rake2 and scalarValue2.
        /// </summary>
        public static ExtrusionValues ConstructExtrusionValues(bool shellClosed, double thikness1, double thikness2, double rake1, double rake2, double scalarValue1, double scalarValue2)
        {
            var extParams = new ExtrusionValues();
            var swepVal = extParams.GetSweptValues();
            swepVal.SetShellClosed(shellClosed);
            swepVal.SetThickness1(thikness1);
            swepVal.SetThickness2(thikness2);

            var swepSides = extParams.GetSweptValuesAndSides();
            var side1 = new MbSweptSide();
            side1.SetRake(rake1);
            side1.SetScalarvalue(scalarValue1);

            var side2 = new MbSweptSide();
            side2.SetRake(rake2);
            side2.SetScalarvalue(scalarValue2);

            swepSides.SetSide1(side1);
            swepSides.SetSide2(side2);
            return extParams;
        }


        /// <summary>
        /// Follows the same steps as ConstructExtrusionValues but fills a RevolutionValues object.
        /// </summary>
        public static RevolutionValues ConstructRevolutionValues(bool shellClosed, double thikness1, double thikness2, double rake1, double rake2, double scalarValue1, double scalarValue2)
        {
            var extParams = new RevolutionValues();
            var swepVal = extParams.GetSweptValues();
            swepVal.SetShellClosed(shellClosed);
            swepVal.SetThickness1(thikness1);
            swepVal.SetThickness2(thikness2);

            var swepSides = extParams.GetSweptValuesAndSides();
            var side1 = new MbSweptSide();
            side1.SetRake(rake1);
            side1.SetScalarvalue(scalarValue1);

            var side2 = new MbSweptSide();
            side2.SetRake(rake2);
            side2.SetScalarvalue(scalarValue2);

            swepSides.SetSide1(side1);
            swepSides.SetSide2(side2);
            return extParams;
        }

        /// <summary>
        /// Changes the passed extParams and returns that same object, replacing both sides. The
        /// second scalar defaults to 0, and rake is left to whatever the MbSweptSide(double)
        /// constructor sets.
        /// </summary>
        public static ExtrusionValues FillExtrusionValues(ExtrusionValues extParams, double scalarValue1, double scalarValue2 = 0)
        {
            var swepSides = extParams.GetSweptValuesAndSides();
            var side1 = new MbSweptSide(scalarValue1);
            var side2 = new MbSweptSide(scalarValue2);
            swepSides.SetSide1(side1);
            swepSides.SetSide2(side2);
            return extParams;
        }

        /// <summary>
        /// The keep-angle and orthogonal modes are only switched on when their flag is true; a
        /// false flag leaves the object's defaults untouched.
        /// </summary>
        public static EvolutionValues ConstructEvalutionShellParams(double thinkness1, double thinkness2, bool shellClosed, bool checkSelfInt, bool setKeepAngle, bool setOrtogonal = false)
        {
            var extParams = new EvolutionValues();
            if(setKeepAngle)
                extParams.SetKeepingAngle();
            if(setOrtogonal)
                extParams.SetOrthogonal();
            var swepVal = extParams.GetSweptValues();
            swepVal.SetShellClosed(shellClosed);
            swepVal.SetThickness1(thinkness1);
            swepVal.SetThickness2(thinkness2);
            swepVal.SetCheckSelfInt(checkSelfInt);
            return extParams;
        }


        /// <summary>
        /// One name maker is created; it is passed on its own and also as the only entry of the
        /// name-maker vector. Thickness curves and guide points are passed as empty vectors, and
        /// arc is wrapped as the path curve.
        /// </summary>
        public static MbLoftedSolidParams ConstructLoftedParams(StdVectorMbPlacement3D placements, StdVectorSptrMbContour contours, MbCurve3D arc, double thikness1 = 0, double thikness2 = 0, bool closed = false, bool shellClosed = true, bool checkSelfInt = false)
        {
            var nameMaker = NameMakerFactory.Create();
            var arrNameMakers = GetNameMakerVector();
            arrNameMakers.push_back(nameMaker);
            var loftedParams = new LoftedValues();
            var sweptValues = loftedParams.GetSweptValues();
            sweptValues.SetShellclosed(shellClosed);
            sweptValues.SetCheckSelfInt(checkSelfInt);
            sweptValues.SetThickness1(thikness1);
            sweptValues.SetThickness2(thikness2);
            loftedParams.SetClosed(closed);
            var pathCurve = new SptrConstMbCurve3D(arc);
            var cThicknessCurves = new StdVectorSptrMbCurve3D(0);
            var guidesPoints = new StdVectorMbCartPoint3D(0);
            var loftedSolidParams = new MbLoftedSolidParams(placements, contours, pathCurve, loftedParams,
                                                            cThicknessCurves, guidesPoints, nameMaker,
                                                            arrNameMakers);
            return loftedSolidParams;
        }

        /// <summary>
        /// Fits a plane to a polygon. The normal comes from Newell's method and the origin from the
        /// vertex centroid. It returns false, leaving plane null, when there are fewer than 3
        /// points or when Normalize reports failure. Collinear points, for instance, give a zero
        /// Newell sum.
        /// </summary>
        public static bool TryGetPolygonPlane(MbCartPoint3D[] points,out MbPlane plane)
        {
            plane = null;
            if (points.Length < 3)
                return false;

            // Calculate plane normal by Newell's method
            MbVector3D normal = new MbVector3D(0, 0, 0);
            MbCartPoint3D centroid = new MbCartPoint3D(0, 0, 0);

            for (int i = 0; i < points.Length; i++)
            {
                var p1 = points[i];
                // The modulo pairs the last point with the first, so the closing edge is part of
                // the sum.
                var p2 = points[(i + 1) % points.Length];

                // For the square (0,0,0),(1,0,0),(1,1,0),(0,1,0), the X and Y sums stay 0 because
                // all Z values are 0. The Z sum gets 2 from the edge (1,1)→(0,1), so the normal is
                // (0,0,2), which normalizes to (0,0,1). Counter-clockwise order seen from +Z gives
                // +Z.
                normal.SetX(normal.GetX() + (p1.GetY() - p2.GetY()) * (p1.GetZ() + p2.GetZ()));
                normal.SetY(normal.GetY() + (p1.GetZ() - p2.GetZ()) * (p1.GetX() + p2.GetX()));
                normal.SetZ(normal.GetZ() + (p1.GetX() - p2.GetX()) * (p1.GetY() + p2.GetY()));

                centroid.SetX(centroid.GetX() + p1.GetX());
                centroid.SetY(centroid.GetY() + p1.GetY());
                centroid.SetZ(centroid.GetZ() + p1.GetZ());
            }
            bool areNormalized = normal.Normalize();
            if (!areNormalized)
                return false;

            // Divides the summed coordinates to get the average vertex, which is (0.5,0.5,0) for
            // the square above. This average becomes the plane's origin.
            centroid.SetX(centroid.GetX() / points.Length);
            centroid.SetY(centroid.GetY() / points.Length);
            centroid.SetZ(centroid.GetZ() / points.Length);

            plane = new MbPlane(new MbPlacement3D(centroid, normal, false));
            return true;
        }

        /// <summary>
        /// Every point must be classified as on the plane within precision. An empty array returns
        /// true, and the loop counts all outliers instead of stopping at the first one.
        /// </summary>
        public static bool CheckAllPointsAreOnPlane(MbPlane plane,MbCartPoint3D[] points,double precision)
        {

            int numberItemsOutside = 0;
            foreach (var point in points)
            {
                var l = plane.PointRelative(point,precision);

                if(l != MbeItemLocation.iloc_OnItem)
                    numberItemsOutside++;
            }

            if(numberItemsOutside > 0)
                return false;
            return true;
        }


        /// <summary>
        /// Result codes after which ClipSolid retries with a slightly offset cutting surface; any
        /// other failure ends the retries.
        /// </summary>
        private static readonly MbResultType[] ClipSolidErrorsThatCanBeFixedByOffsettingSurface = [MbResultType.rt_CantCreateAxis, MbResultType.rt_SolidCuttingLastTess];
        /// <summary>
        /// Clips the solid with the surface, offsetting the surface if the clipping fails
        /// </summary>
        public static MbSolid ClipSolid(MbSolid solid, MbSurface pBaseSurf, int agreement, ILog logger, int label, ICollection<Enum> creationErrorDetails)
        {
            var NameMaker = NameMakerFactory.Create();
            var MergingFlags = new MbMergingFlags();
            var cuttingSurfBase = pBaseSurf.GetMbSpaceItem().Duplicate();
            var currCuttingSurface = MbSurface.CreateByNative(cuttingSurfBase.Downcast(CstTypes.MbSurface), cuttingSurfBase, false);

            // Takes vertices in index order and returns on the first one found strictly inside
            // (false) or outside (true) the cutting surface. Vertices within 0.0001 of the surface
            // are skipped. Running out of vertices gives null, meaning undecided.
            bool? IsSolidOutsideOfSurface()
            {
                ulong vertexIndex = 0;
                while (true)
                {
                    var vrtx = solid.GetVertex(vertexIndex++);
                    if (vrtx == null || vrtx.IsNullNative)
                        return null;
                    var pnt = vrtx.GetCartPoint();
                    var pInArea = currCuttingSurface.PointRelative(pnt, 0.0001);
                    if (pInArea == MbeItemLocation.iloc_InItem)
                        return false;
                    if (pInArea == MbeItemLocation.iloc_OutOfItem)
                        return true;
                }
            }

            MbResultType result = MbResultType.rt_Error;
            // Allows at most 75 cutting attempts. The first uses the unmodified duplicate and
            // later ones use offset surfaces.
            for (int i = 0; i < 75; i++)
            {
                var differenceParams = new MbShellCuttingParams(currCuttingSurface, false, agreement, MergingFlags, true, NameMaker, null);
                var cutted = GetSolidVector();

                result = action_solid_c.SolidCutting(solid.ToPointer(), MbeCopyMode.cm_Copy, differenceParams, cutted);
                var differenceSolid = AggregateSolids(cutted);
                // Any non-null aggregate counts as success even if the result code is not
                // rt_Success. With rt_Success and a failed aggregation, null is returned from
                // here.
                if (result == MbResultType.rt_Success || differenceSolid != null)
                {
                    if (i > 0)
                        logger.Warn($"Used {i} offsetting retries to create MbSolid for entity={label} by clipping");
                    return differenceSolid;
                }

                // If the MbSolid is fully outside the surface, we can return the original solid or an empty solid
                if (result == MbResultType.rt_NoIntersect)
                {
                    // With no intersection, the side of the solid decides the outcome. Outside
                    // with agreement ≤ 0, or inside with agreement > 0, keeps the original solid;
                    // the other two cases give an empty solid. An undecided result falls through,
                    // and because rt_NoIntersect is not retryable the loop stops.
                    var isOutside = IsSolidOutsideOfSurface();
                    if (isOutside.HasValue)
                    {
                        if (isOutside.Value)
                        {
                            if (agreement <= 0)
                                return solid;
                            return new MbSolid(new MbFaceShell());
                        }
                        if (agreement <= 0)
                            return new MbSolid(new MbFaceShell());
                        return solid;
                    }
                }

                // if the clipping has not failed because of unsuccessful attempt to find the bounding surface's plane, we should stop
                if (!ClipSolidErrorsThatCanBeFixedByOffsettingSurface.Contains(result))
                    break;

                // this geometry can be broken because of missing () in the calculation of bounding surface point offset
                // therefore we can get a failure result when trying to clip the solid with surface that is exactly coplanar with the solid face
                // offset the surface in z by a tiny value to avoid this issue
                var zOffsetMod = ((int)(1f*i / 2) + 1) * (i % 2 == 0 ? 1 : -1);
                var zOffset = 1e-6 * zOffsetMod;

                if (action_surface_c.OffsetSurface(pBaseSurf, zOffset, ref currCuttingSurface) !=
                    MbResultType.rt_Success)
                {
                    logger.Error("Failed to offset the surface for clipping retries");
                    break;
                }
            }
            logger.Error($"Failed to create MbSolid for entity={label} by clipping, status = {result}");
            creationErrorDetails.Add(result);
            return null;
        }

        /// <summary>
        /// A single piece is returned directly. Any other count goes through UnionSolid on a
        /// temporary array that is disposed afterwards, and a failed union returns null.
        /// </summary>
        public static MbSolid AggregateSolids(StdVectorSptrMbSolid solids)
        {
            if (solids.elem_count == 1)
                return solids.get_elem(0);

            MbSolid resultSolid = null;
            MbResultType res;
            using var arr = solids.FromVector();
            res = action_solid_c.UnionSolid(arr, NameMakerFactory.Create(), ref resultSolid);
            return res != MbResultType.rt_Success ? null : resultSolid;
        }

        /// <summary>
        /// The representation context's precision wins when it is set; otherwise the model-wide
        /// precision is used, including when geometricContext is null.
        /// </summary>
        public static double GetPrecisionForGeometricItem(IIfcRepresentationItem representationItem, IIfcGeometricRepresentationContext geometricContext)
        {
            if(geometricContext != null)
            {
                if(geometricContext.Precision.HasValue)
                    return (double)geometricContext.Precision.Value.Value;
            }
            return representationItem.Model.ModelFactors.Precision;
        }

        /// <summary>
        /// Lazily flattens the contours of all regions in region order, then in contour index
        /// order.
        /// </summary>
        public static IEnumerable<MbContour> EnumerateContoursInRegions(RparrayMbRegion regions)
        {
            foreach (var region in regions)
            {
                for (ulong i = 0; i < region.GetContoursCount(); i++)
                {
                    yield return region.GetContour(i);
                }
            }
        }
    }
}
