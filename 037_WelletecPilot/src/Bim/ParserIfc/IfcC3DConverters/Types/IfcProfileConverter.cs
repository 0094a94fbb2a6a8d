/*
 * Turns IFC profile definitions into MbSweptData, the set of planar contours used for sweeping.
 * convProfile is the single public entry and picks a converter by the profile's runtime type.
 * Parametric shapes build a point list, mirror it for some shapes to complete the outline, and
 * join consecutive points with line segments into a closed MbContour. They then round chosen
 * corners through FilletCorners and apply the profile's own 2D Position before wrapping the
 * contour with the 3D placement iPosition. Composite, mirrored and derived profiles call
 * convProfile again for their parts or parent; a null result means a contour could not be built.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Math = System.Math;
using Welletec.Pilot.BimServer.ParserIfc.IfcC3DConverters;
using Net;
using Xbim.Common.Geometry;
using Xbim.Ifc4.GeometricConstraintResource;
using Xbim.Ifc4.GeometricModelResource;
using Xbim.Ifc4.GeometryResource;
using Xbim.Ifc4.Interfaces;
using Xbim.Ifc4.MeasureResource;
using Xbim.Ifc4.ProfileResource;
using Xbim.Ifc4.RepresentationResource;

namespace Welletec.Pilot.Bim.ParserIfc.IfcC3DConverters.Types
{
    /// <summary>
    /// Holds no fields; every converter works only on its arguments and on the objects it creates.
    /// </summary>
    public static class IfcProfileConverter
    {
        /// <summary>
        /// Pairs a contour segment index with the value handed to FilletTwoSegments; every caller
        /// in this class stores a fillet radius from the profile in Angle. The constructor takes an
        /// int, which is widened into the long Index.
        /// </summary>
        public class RoundedCorner : IComparable<RoundedCorner>
        {
            /// <summary>
            /// Orders by Index, then by Angle, so List.Sort in FilletCorners groups corners by
            /// segment. For example, (3, 5.0) sorts before (4, 1.0), and (3, 1.0) before (3, 5.0).
            /// A null other sorts first, giving 1.
            /// </summary>
            public int CompareTo(RoundedCorner other)
            {
                if (ReferenceEquals(this, other))
                    return 0;
                if (ReferenceEquals(null, other))
                    return 1;
                var indexComparison = Index.CompareTo(other.Index);
                if (indexComparison != 0)
                    return indexComparison;
                return Angle.CompareTo(other.Angle);
            }

            public RoundedCorner(int index, double angle)
            {
                Index = index;
                Angle = angle;
            }

            /// <summary>
            ///     The index of the next Mb segment
            /// </summary>
            public long Index { get; private set; }

            /// <summary>
            /// Passed unchanged as the second argument of FilletTwoSegments; the profile converters
            /// fill it with a length such as FilletRadius or EdgeRadius.
            /// </summary>
            public double Angle { get; private set; }
        }


        /// <summary>
        ///     The Corners have to be filleted in order of the index, otherwise each fillet action changes the indexes of the
        ///     contour
        /// </summary>
        private static void FilletCorners(List<RoundedCorner> corners, MbContour pBorder)
        {
            // Sorting by Index, then Angle, and reversing gives a highest-index-first order no
            // matter how callers filled the list. The I-shape list is built as 8, 7, 2, 1 and is
            // filleted as 8, 7, 2, 1. The caller's list is reordered in place. The index that
            // FilletTwoSegments writes back through ref is not passed on to the next corner.
            corners.Sort();
            corners.Reverse();
            foreach (var c in corners)
            {
                // Copied to a local because FilletTwoSegments takes the index by ref, and a C#
                // property cannot be passed by ref.
                var index = c.Index;
                pBorder.FilletTwoSegments(ref index, c.Angle);
            }
        }

        /// <summary>
        /// Applies the profile's optional 2D axis placement to a contour in place, by turning the
        /// placement into a matrix that moves and rotates the curve away from the local origin. A
        /// null position leaves the curve untouched, so the shape stays centred on the origin as it
        /// was built.
        /// </summary>
        private static void PerformTransformation(IIfcAxis2Placement2D position, MbContour curve)
        {
            if (position == null)
            {
                return;
            }

            var pl = IfcGeometryPrimitivesConverter.convPlacement2D(position);
            var mat_place = new MbMatrix();
            pl.GetMatrixFrom(mat_place);
            curve.Transform(mat_place, null, null);
        }

        /// <summary>
        /// Builds a rectangle centred on the origin, walking counter-clockwise: bottom edge left to
        /// right, right edge up, top edge right to left, left edge down. Each edge is shortened by
        /// radius at both ends. When radius is positive, each edge is followed by a quarter arc
        /// that bridges the gap to the next edge. Example: width 10, height 4 and radius 1 give a
        /// bottom edge from (-4, -2) to (4, -2), then an arc centred at (4, -1) ending at (5, -1),
        /// where the right edge starts.
        /// </summary>
        private static MbContour CreateRoundedRectangle(double width, double height, double radius)
        {
            var contour = new MbContour();
            var maxX = width / 2;
            var minX = -maxX;
            var maxY = height / 2;
            var minY = -maxY;
            for (var i = 0; i < 4; i++)
            {
                MbLineSegment line;
                switch (i)
                {
                    case 0:
                        line = new MbLineSegment(minX + radius, minY, maxX - radius, minY);
                        break;
                    case 1:
                        line = new MbLineSegment(maxX, minY + radius, maxX, maxY - radius);
                        break;
                    case 2:
                        line = new MbLineSegment(maxX - radius, maxY, minX + radius, maxY);
                        break;
                    default:
                        line = new MbLineSegment(minX, maxY - radius, minX, minY + radius);
                        break;
                }

                var segment = line.GetMbCurve();
                if (!contour.AddSegment(segment))
                {
                    return null;
                }

                // With radius 0 no arcs are added and the four edges meet at sharp corners; the
                // plain and hollow rectangle converters rely on this by passing 0.
                if (radius <= 0)
                {
                    continue;
                }

                // The arc centre sits radius inside the corner that follows edge i: i = 0
                // bottom-right, 1 top-right, 2 top-left, 3 bottom-left.
                var x = i == 2 || i == 3 ? minX + radius : maxX - radius;
                var y = i == 0 || i == 3 ? minY + radius : maxY - radius;
                // Start and end angles step a quarter turn per corner: i = 0 sweeps -π/2 to 0, i =
                // 1 sweeps 0 to π/2, i = 2 sweeps π/2 to π, and i = 3 sweeps π to 3π/2, following
                // the counter-clockwise walk.
                var arc = new MbArc(new MbCartPoint(x, y), radius, -Math.PI / 2 + Math.PI / 2 * i, Math.PI / 2 * i, 1);
                segment = arc.GetMbCurve();
                if (!contour.AddSegment(segment))
                {
                    return null;
                }
            }

            // A rejected segment above or an outline that does not close yields null, which each
            // caller passes on as a failed profile.
            return contour.IsClosed() ? contour : null;
        }

        /// <summary>
        /// Converts the outer curve and every inner curve into 2D contours and puts them on one
        /// plane built from iPosition, outer first, followed by the contours of the voids. A failed
        /// outer conversion returns null; a failed inner curve is dropped and the rest are kept.
        /// Each contour goes through RemoveSelfIntersections with the model's Precision as both
        /// tolerances.
        /// </summary>
        private static MbSweptData convArbitraryProfileDefWithVoids(IIfcArbitraryProfileDefWithVoids ipProfile,
            MbPlacement3D iPosition)
        {
            var outerCurve = IfcCurve2DConverter.convContour2D(ipProfile.OuterCurve);
            if (outerCurve == null)
            {
                return null;
            }

            var contourArrayDispose = C3DHelpers.GetContourVector();
            var remSelfIntParams =
                new MbRemoveSelfIntParams(ipProfile.Model.ModelFactors.Precision,
                    ipProfile.Model.ModelFactors.Precision);
            action_curve_c.RemoveSelfIntersections(outerCurve, remSelfIntParams, contourArrayDispose);

            var curves = new List<MbContour> { outerCurve };

            foreach (var innerCurve in ipProfile.InnerCurves)
            {
                var innerCurveContour = IfcCurve2DConverter.convContour2D(innerCurve);
                if (innerCurveContour == null)
                {
                    continue;
                }

                var innerContourArrayDispose = C3DHelpers.GetContourVector();
                var innerRemSelfIntParams =
                    new MbRemoveSelfIntParams(ipProfile.Model.ModelFactors.Precision,
                        ipProfile.Model.ModelFactors.Precision);
                action_curve_c.RemoveSelfIntersections(innerCurveContour, innerRemSelfIntParams,
                    innerContourArrayDispose);
                curves.Add(innerCurveContour);
            }

            // The list is disposed when the method returns, after AddData has received it.
            using var curveList = C3DHelpers.FromList(curves);
            var mbSweptData = new MbSweptData();
            mbSweptData.AddData(new MbPlane(iPosition).GetMbSurface(), curveList);
            return mbSweptData;
        }

        /// <summary>
        /// Wraps the converted outer curve with iPosition; returns null when the curve cannot be
        /// converted.
        /// </summary>
        private static MbSweptData convArbitraryClosedProfileDef(IIfcArbitraryClosedProfileDef ipProfile,
            MbPlacement3D iPosition)
        {
            var curve = IfcCurve2DConverter.convContour2D(ipProfile.OuterCurve);
            if (curve == null)
            {
                return null;
            }

            return new MbSweptData(iPosition, curve);
        }

        /// <summary>
        /// When the caller passes swept values, half of Thickness goes to each side of the centre
        /// line, so the two sides add up to the full thickness: a Thickness of 0.2 sets both values
        /// to 0.1. The centre line itself is then converted as an open profile, which this IFC type
        /// extends.
        /// </summary>
        private static MbSweptData convCenterLineProfileDef(IIfcCenterLineProfileDef ipProfile,
            MbPlacement3D iPosition, SweptValuesAndSides oSweptData = null)
        {
            if (oSweptData != null)
            {
                var sweptValues = oSweptData.GetSweptValues();
                var thickness = 0.5 * (double)ipProfile.Thickness.Value;
                sweptValues.SetThickness1(thickness);
                sweptValues.SetThickness2(thickness);
            }

            return convArbitraryOpenProfileDef(ipProfile, iPosition);
        }

        /// <summary>
        /// Converts the open curve without closing it and wraps it with iPosition; returns null
        /// when conversion fails.
        /// </summary>
        private static MbSweptData convArbitraryOpenProfileDef(IIfcArbitraryOpenProfileDef ipProfile,
            MbPlacement3D iPosition)
        {
            var curve = IfcCurve2DConverter.convContour2D(ipProfile.Curve);
            if (curve == null)
            {
                return null;
            }

            return new MbSweptData(iPosition, curve);
        }

        /// <summary>
        /// Converts each sub-profile through convProfile with no swept values and adds its surface
        /// and contours to one MbSweptData. Sub-profiles that convert to null are skipped, so an
        /// empty or wholly failed list yields an empty result rather than null. An unsupported
        /// sub-profile type still throws NotSupportedException from convProfile.
        /// </summary>
        private static MbSweptData convCompositeProfileDef(IIfcCompositeProfileDef ipProfile, MbPlacement3D iPosition)
        {
            var sweptData = new MbSweptData();
            var dependencies = new List<object>();
            foreach (var profileDef in ipProfile.Profiles)
            {
                var mbSweptData = convProfile(profileDef, iPosition, null);
                if (mbSweptData == null)
                {
                    continue;
                }

                dependencies.Add(mbSweptData);
                sweptData.AddData(mbSweptData.SetSurface(), mbSweptData.GetContours());
            }

            return sweptData;
        }

        /// <summary>
        /// Converts the parent, whose own Position is already applied, then flips every contour
        /// across the y axis with a matrix whose first row is (-1, 0). For example, a point (3, 2)
        /// becomes (-3, 2). A null result from the parent is passed on.
        /// </summary>
        private static MbSweptData convMirroredProfileDef(IIfcMirroredProfileDef ipProfile, MbPlacement3D iPosition)
        {
            var sweptData = convProfile(ipProfile.ParentProfile, iPosition, null);
            if (sweptData == null)
            {
                return null;
            }

            var mat = new MbMatrix();
            mat.SetOrigin(new MbCartPoint(0, 0));
            mat.SetRow(0, new MbVector(-1, 0));
            mat.SetRow(1, new MbVector(0, 1));
            mat.Scale(1);
            var contours = sweptData.GetContours();
            for (ulong i = 0; i < contours.elem_count; i++)
            {
                contours.get_elem(i).Transform(mat, null, null);
            }

            return sweptData;
        }

        /// <summary>
        /// Converts the parent and applies the profile's Operator, a 2D Cartesian transformation,
        /// to each contour in place; it acts after the parent's own Position.
        /// </summary>
        private static MbSweptData convDerivedProfileDef(IIfcDerivedProfileDef ipProfile, MbPlacement3D iPosition)
        {
            var sweptData = convProfile(ipProfile.ParentProfile, iPosition, null);
            if (sweptData == null)
            {
                return null;
            }

            var mat = IfcGeometryPrimitivesConverter.convTransformation2D(ipProfile.Operator);
            var contours = sweptData.GetContours();
            for (ulong i = 0; i < contours.elem_count; i++)
            {
                contours.get_elem(i).Transform(mat, null, null);
            }

            return sweptData;
        }

        /// <summary>
        /// Builds the right half of the outline as six points from bottom to top, with flange
        /// widths and web thickness halved and the depth centred on y = 0. The bottom flange
        /// thickness stands in for a missing top flange thickness. Example: OverallDepth 300 and
        /// BottomFlangeThickness 20 give min_h = -150 and tf1_step = -130.
        /// </summary>
        private static MbSweptData convAsymmetricIShapeProfileDef(IIfcAsymmetricIShapeProfileDef ipProfile,
            MbPlacement3D iPosition)
        {
            var h = (double)ipProfile.OverallDepth.Value / 2.0;
            var min_h = -h;

            var tf1 = (double)ipProfile.BottomFlangeThickness.Value;
            var tf1_step = min_h + tf1;

            var tf2 = ipProfile.TopFlangeThickness.HasValue
                ? (double)ipProfile.TopFlangeThickness.Value
                : (double)ipProfile.BottomFlangeThickness.Value;
            var tf2_step = h - tf2;

            var bf1 = (double)ipProfile.BottomFlangeWidth.Value / 2.0;
            var bf2 = (double)ipProfile.TopFlangeWidth.Value / 2.0;

            var tw = (double)ipProfile.WebThickness.Value / 2.0;

            var pnts = new List<MbCartPoint>();
            pnts.Add(new MbCartPoint(bf1, min_h));
            pnts.Add(new MbCartPoint(bf1, tf1_step));
            pnts.Add(new MbCartPoint(tw, tf1_step));
            pnts.Add(new MbCartPoint(tw, tf2_step));
            pnts.Add(new MbCartPoint(bf2, tf2_step));
            pnts.Add(new MbCartPoint(bf2, h));

            // Walking the half backwards appends its mirror image across the y axis, so points 6
            // to 11 run from the top-left corner down to the bottom-left, and the 12 points close
            // into one loop.
            for (var i = pnts.Count - 1; i >= 0; i--)
            {
                var bottomPoint = pnts[i];
                var topPoint = new MbCartPoint(pnts[i]);
                topPoint.SetX(bottomPoint.GetX() * -1);
                pnts.Add(topPoint);
            }

            var curve = new MbContour();
            for (var i = 0; i < pnts.Count; i++)
            {
                // Segment i joins point i to point i + 1; the modulo wraps the last point back to
                // the first so the contour closes.
                curve.AddSegment(new MbLineSegment(pnts[i], pnts[(i + 1) % pnts.Count]).GetMbCurve());
            }

            var cornersToFillet = new List<RoundedCorner>();

            // Segment 1 ends and segment 2 starts at (tw, tf1_step), and segment 8 ends and
            // segment 9 starts at (-tw, tf1_step); these are the two corners where the web meets
            // the bottom flange.
            if (ipProfile.BottomFlangeFilletRadius.HasValue)
            {
                cornersToFillet.Add(new RoundedCorner(1, (double)ipProfile.BottomFlangeFilletRadius.Value));
                cornersToFillet.Add(new RoundedCorner(8, (double)ipProfile.BottomFlangeFilletRadius.Value));
            }

            // The corner between segments 2 and 3 lies at (tw, tf2_step), and the one between
            // segments 7 and 8 at (-tw, tf2_step), where the web meets the top flange.
            if (ipProfile.TopFlangeFilletRadius.HasValue)
            {
                cornersToFillet.Add(new RoundedCorner(2, (double)ipProfile.TopFlangeFilletRadius.Value));
                cornersToFillet.Add(new RoundedCorner(7, (double)ipProfile.TopFlangeFilletRadius.Value));
            }

            FilletCorners(cornersToFillet, curve);

            PerformTransformation(ipProfile.Position, curve);
            return new MbSweptData(iPosition, curve);
        }

        /// <summary>
        /// Builds two closed circular contours on one plane: the outer one with Radius and the
        /// inner one with Radius minus WallThickness. Radius 50 and WallThickness 5 give an inner
        /// radius of 45. Each contour gets the profile's Position separately before it is added.
        /// </summary>
        private static MbSweptData convCircleHollowProfileDef(IIfcCircleHollowProfileDef ipProfile,
            MbPlacement3D iPosition)
        {
            var arc = new MbArc((double)ipProfile.Radius.Value);
            var contour = new MbContour();
            contour.InitClosed(true);
            contour.AddSegment(arc.GetMbCurve());
            PerformTransformation(ipProfile.Position, contour);

            var curveList = C3DHelpers.GetContourArrayUnsafe(0);
            curveList.Add(contour);

            var arc2 = new MbArc((double)ipProfile.Radius.Value - (double)ipProfile.WallThickness.Value);
            var contour2 = new MbContour();
            contour2.InitClosed(true);
            contour2.AddSegment(arc2.GetMbCurve());
            PerformTransformation(ipProfile.Position, contour2);
            curveList.Add(contour2);

            var mdata = new MbSweptData();
            mdata.AddData(new MbPlane(iPosition).GetMbSurface(), curveList);
            return mdata;
        }

        /// <summary>
        /// A single arc of the given radius in a closed contour, centred on the origin until
        /// Position moves it.
        /// </summary>
        private static MbSweptData convCircleProfileDef(IIfcCircleProfileDef ipProfile, MbPlacement3D iPosition)
        {
            var arc = new MbArc((double)ipProfile.Radius.Value);
            var contour = new MbContour();
            contour.InitClosed(true);
            contour.AddSegment(arc.GetMbCurve());
            PerformTransformation(ipProfile.Position, contour);
            return new MbSweptData(iPosition, contour);
        }

        /// <summary>
        /// Builds the top half as six points and mirrors it across the x axis. The web lies on the
        /// left at x = -max_x and each flange is WallThickness thick. Lips of length Girth hang
        /// down at the top-right and rise at the bottom-right, while min_x and min_y mark the inner
        /// faces. Example: Width 100, Depth 200, WallThickness 5 and Girth 30 give max_x = 50,
        /// min_x = 45, max_y = 100, min_y = 95 and girth_field = 70.
        /// </summary>
        private static MbSweptData convCShapeProfileDef(IIfcCShapeProfileDef ipProfile, MbPlacement3D iPosition)
        {
            var max_x = (double)ipProfile.Width.Value / 2.0;
            var min_x = max_x - (double)ipProfile.WallThickness.Value;

            var max_y = (double)ipProfile.Depth.Value / 2.0;
            var min_y = max_y - (double)ipProfile.WallThickness.Value;

            var girth_field = max_y - (double)ipProfile.Girth.Value;

            var pnts = new List<MbCartPoint>();
            pnts.Add(new MbCartPoint(-max_x, max_y));
            pnts.Add(new MbCartPoint(max_x, max_y));
            pnts.Add(new MbCartPoint(max_x, girth_field));
            pnts.Add(new MbCartPoint(min_x, girth_field));
            pnts.Add(new MbCartPoint(min_x, min_y));
            pnts.Add(new MbCartPoint(-min_x, min_y));

            // Appending the points in reverse with y negated continues the outline down the inner
            // web face and around the bottom flange, ending at the bottom-left outer corner
            // (-max_x, -max_y).
            for (var i = pnts.Count - 1; i >= 0; i--)
            {
                var upperPoint = pnts[i];
                var lowerPoint = new MbCartPoint(pnts[i]);
                lowerPoint.SetY(upperPoint.GetY() * -1);
                pnts.Add(lowerPoint);
            }

            var curve = new MbContour();
            for (var i = 0; i < pnts.Count; i++)
            {
                curve.AddSegment(new MbLineSegment(pnts[i], pnts[(i + 1) % pnts.Count]).GetMbCurve());
            }

            if (ipProfile.InternalFilletRadius.HasValue)
            {
                var internalFillet = (double)ipProfile.InternalFilletRadius.Value;
                var cornersToFillet = new List<RoundedCorner>();
                // Segments 3 to 6 run along the inner faces: top lip, top flange, web and bottom
                // flange. Each index, taken with its following segment, gives one of the four
                // inner corners at (±min_x, ±min_y).
                for (var i = 3; i <= 6; i++)
                {
                    cornersToFillet.Add(new RoundedCorner(i, internalFillet));
                }

                // The outer corners use indices 9, 10, 11 and 12 % 12 = 0; the last is where
                // segment 11 meets segment 0 at the top-left. Their radius is the inner one plus
                // WallThickness, so an inner radius of 5 with a wall of 3 gives 8. After sorting
                // and reversing, the order is 11, 10, 9, 6, 5, 4, 3, 0.
                for (var i = 9; i <= 12; i++)
                {
                    cornersToFillet.Add(new RoundedCorner(i % 12, internalFillet + (double)ipProfile.WallThickness.Value));
                }

                FilletCorners(cornersToFillet, curve);
            }

            PerformTransformation(ipProfile.Position, curve);
            return new MbSweptData(iPosition, curve);
        }

        /// <summary>
        /// A single closed arc built from SemiAxis1 and SemiAxis2 around the origin, then placed by
        /// Position.
        /// </summary>
        private static MbSweptData convEllipseProfileDef(IIfcEllipseProfileDef ipProfile, MbPlacement3D iPosition)
        {
            var ellipseCurve = new MbContour();
            ellipseCurve.InitClosed(true);
            ellipseCurve.AddSegment(
                new MbArc(
                        (double)ipProfile.SemiAxis1.Value, (double)ipProfile.SemiAxis2.Value, new MbCartPoint(0, 0), 0)
                    .GetMbCurve());
            PerformTransformation(ipProfile.Position, ellipseCurve);
            return new MbSweptData(iPosition, ellipseCurve);
        }

        /// <summary>
        /// Starts with three points of the bottom-right quarter, mirrors them across the x axis,
        /// then mirrors all six across the y axis. This gives 12 points running counter-clockwise
        /// from (halfOverallWidth, -halfOverallDepth).
        /// </summary>
        private static MbSweptData convIShapeProfileDef(IIfcIShapeProfileDef ipProfile, MbPlacement3D iPosition)
        {
            var halfOverallWidth = (double)ipProfile.OverallWidth.Value / 2.0;
            var halfWebThickness = (double)ipProfile.WebThickness.Value / 2.0;
            var halfOverallDepth = (double)ipProfile.OverallDepth.Value / 2.0;
            // Example: OverallDepth 300 and FlangeThickness 15 give halfOverallDepth 150 and
            // reducedHalfOverallDepth 135, the y of the flanges' inner faces.
            var reducedHalfOverallDepth = halfOverallDepth - (double)ipProfile.FlangeThickness.Value;
            var pnts = new List<MbCartPoint>();
            pnts.Add(new MbCartPoint(halfOverallWidth, -halfOverallDepth));
            pnts.Add(new MbCartPoint(halfOverallWidth, -reducedHalfOverallDepth));
            pnts.Add(new MbCartPoint(halfWebThickness, -reducedHalfOverallDepth));

            for (var i = pnts.Count - 1; i >= 0; i--)
            {
                var upperPoint = pnts[i];
                var lowerPoint = new MbCartPoint(pnts[i]);
                lowerPoint.SetY(upperPoint.GetY() * -1);
                pnts.Add(lowerPoint);
            }

            for (var i = pnts.Count - 1; i >= 0; i--)
            {
                var rightPoints = pnts[i];
                var leftPoints = new MbCartPoint(pnts[i]);
                leftPoints.SetX(rightPoints.GetX() * -1);
                pnts.Add(leftPoints);
            }

            var curve = new MbContour();
            for (var i = 0; i < pnts.Count; i++)
            {
                curve.AddSegment(new MbLineSegment(pnts[i], pnts[(i + 1) % pnts.Count]).GetMbCurve());
            }

            if (ipProfile.FilletRadius.HasValue)
            {
                var cornersToFillet = new List<RoundedCorner>();
                // Indices 1, 2, 7 and 8 each lead into one of the four web-to-flange corners at
                // (±halfWebThickness, ±reducedHalfOverallDepth).
                foreach (var i in new[] { 8, 7, 2, 1 })
                {
                    cornersToFillet.Add(new RoundedCorner(i, (double)ipProfile.FilletRadius.Value));
                }

                FilletCorners(cornersToFillet, curve);
            }

            PerformTransformation(ipProfile.Position, curve);
            return new MbSweptData(iPosition, curve);
        }

        /// <summary>
        /// Builds an L centred on the origin, with the vertical leg on the left and the horizontal
        /// leg along the bottom, both Thickness thick. A missing Width falls back to Depth, giving
        /// equal legs. Example: Depth 100, no Width and Thickness 10 give minX = minY = -50 and
        /// minXStep = minYStep = -40.
        /// </summary>
        private static MbSweptData convLShapeProfileDef(IIfcLShapeProfileDef ipProfile, MbPlacement3D iPosition)
        {
            var minX = -(ipProfile.Width.HasValue ? (double)ipProfile.Width.Value : (double)ipProfile.Depth.Value) / 2.0;
            var minXStep = minX + (double)ipProfile.Thickness.Value;
            var maxX = -minX;
            var minY = -(double)ipProfile.Depth.Value / 2.0;
            var minYStep = minY + (double)ipProfile.Thickness.Value;
            var maxY = -minY;
            var pnts = new List<MbCartPoint>();
            pnts.Add(new MbCartPoint(minX, minY));
            pnts.Add(new MbCartPoint(minX, maxY));
            pnts.Add(new MbCartPoint(minXStep, maxY));
            pnts.Add(new MbCartPoint(minXStep, minYStep));
            pnts.Add(new MbCartPoint(maxX, minYStep));
            pnts.Add(new MbCartPoint(maxX, minY));

            if (ipProfile.LegSlope.HasValue)
            {
                //Legslope is only for the inner slope

                var angle = (double)ipProfile.LegSlope.Value *
                            ipProfile.Model.ModelFactors.AngleToRadiansConversionFactor;
                // Tilts the two inner faces: each is redrawn from its toe point, pnts[2] or
                // pnts[4], towards a point shifted by the leg length times the tangent of the
                // slope. LineLine is handed pnts[3] to receive the crossing of these two lines. A
                // result of 0 from LineLine makes the whole conversion return null.
                var xMove = minXStep + (maxY - minYStep) * Math.Tan(angle);
                var yMove = minYStep + (maxX - minXStep) * Math.Tan(angle);
                var from = new MbCartPoint(xMove, minYStep);
                var to = new MbCartPoint(minXStep, yMove);
                int isCreate = action_point_c.LineLine(new MbLine(pnts[2], from), new MbLine(pnts[4], to), pnts[3]);
                if (isCreate == 0)
                {
                    return null;
                }
            }

            var curve = new MbContour();
            for (var i = 0; i < pnts.Count; i++)
            {
                curve.AddSegment(new MbLineSegment(pnts[i], pnts[(i + 1) % pnts.Count]).GetMbCurve());
            }

            var cornersToFillet = new List<RoundedCorner>();

            // FilletRadius rounds the root corner at pnts[3], where segment 2, the inner face of
            // the vertical leg, meets segment 3.
            if (ipProfile.FilletRadius.HasValue)
            {
                var radius = (double)ipProfile.FilletRadius;
                cornersToFillet.Add(new RoundedCorner(2, radius));
            }

            // EdgeRadius rounds the inner toe corners at pnts[2] (segments 1 and 2) and pnts[4]
            // (segments 3 and 4).
            if (ipProfile.EdgeRadius.HasValue)
            {
                var radius = (double)ipProfile.EdgeRadius;
                cornersToFillet.Add(new RoundedCorner(1, radius));
                cornersToFillet.Add(new RoundedCorner(3, radius));
            }

            FilletCorners(cornersToFillet, curve);

            PerformTransformation(ipProfile.Position, curve);
            return new MbSweptData(iPosition, curve);
        }

        /// <summary>
        /// Builds the outer rectangle from XDim and YDim and an inner one shrunk by twice
        /// WallThickness on each axis, so XDim 100 and WallThickness 5 give an inner width of 90. A
        /// missing fillet radius becomes 0, which gives sharp corners. Both rectangles are placed
        /// by Position and put on one plane; if either one fails, the method returns null.
        /// </summary>
        private static MbSweptData convRectangleHollowProfileDef(IIfcRectangleHollowProfileDef ipProfile,
            MbPlacement3D iPosition)
        {
            var outerFillet = ipProfile.OuterFilletRadius.HasValue ? (double)ipProfile.OuterFilletRadius.Value : 0;
            var outerRect = CreateRoundedRectangle(
                (double)ipProfile.XDim.Value, (double)ipProfile.YDim.Value, outerFillet);

            if (outerRect == null)
            {
                return null;
            }

            var innerFillet = ipProfile.InnerFilletRadius.HasValue ? (double)ipProfile.InnerFilletRadius.Value : 0;
            var innerRect = CreateRoundedRectangle((double)ipProfile.XDim.Value - (double)ipProfile.WallThickness.Value * 2,
                (double)ipProfile.YDim.Value - (double)ipProfile.WallThickness.Value * 2,
                innerFillet);

            if (innerRect == null)
            {
                return null;
            }
            else
            {
                var curveList = C3DHelpers.GetContourArrayUnsafe(0);
                PerformTransformation(ipProfile.Position, outerRect);
                curveList.Add(outerRect);
                PerformTransformation(ipProfile.Position, innerRect);
                curveList.Add(innerRect);
                var mbSweptData = new MbSweptData();
                mbSweptData.AddData(new MbPlane(iPosition).GetMbSurface(), curveList);
                return mbSweptData;
            }
        }

        /// <summary>
        /// Uses the same builder as the hollow profile, with RoundingRadius on all four corners.
        /// </summary>
        private static MbSweptData convRoundedRectangleProfileDef(IIfcRoundedRectangleProfileDef ipProfile,
            MbPlacement3D iPosition)
        {
            var rect = CreateRoundedRectangle(
                (double)ipProfile.XDim.Value, (double)ipProfile.YDim.Value, (double)ipProfile.RoundingRadius.Value);

            if (rect == null)
            {
                return null;
            }

            PerformTransformation(ipProfile.Position, rect);
            return new MbSweptData(iPosition, rect);
        }

        /// <summary>
        /// A rounded rectangle with radius 0, so it has four edges and no arcs.
        /// </summary>
        private static MbSweptData convRectangleProfileDef(IIfcRectangleProfileDef ipProfile, MbPlacement3D iPosition)
        {
            var rect = CreateRoundedRectangle((double)ipProfile.XDim.Value, (double)ipProfile.YDim.Value, 0);
            if (rect == null)
            {
                return null;
            }

            PerformTransformation(ipProfile.Position, rect);
            return new MbSweptData(iPosition, rect);
        }

        /// <summary>
        /// The bottom edge is centred on the origin and BottomXDim wide; the top edge starts
        /// TopXOffset to the right of the bottom-left corner and is TopXDim long. Example: YDim 6,
        /// BottomXDim 10, TopXOffset 2 and TopXDim 4 give (-5, -3), (-3, 3), (1, 3) and (5, -3).
        /// </summary>
        private static MbSweptData convTrapeziumProfileDef(IIfcTrapeziumProfileDef ipProfile, MbPlacement3D iPosition)
        {
            var halfYDim = (double)ipProfile.YDim.Value / 2.0;
            var halfBottomX = (double)ipProfile.BottomXDim.Value / 2.0;
            var points = new List<MbCartPoint>
            {
                new MbCartPoint(-halfBottomX, -halfYDim),
                new MbCartPoint(-halfBottomX + (double)ipProfile.TopXOffset.Value, halfYDim),
                new MbCartPoint(-halfBottomX + (double)ipProfile.TopXOffset.Value + (double)ipProfile.TopXDim.Value,
                    halfYDim),
                new MbCartPoint(halfBottomX, -halfYDim)
            };

            // The placement is applied to each point before the segments are built, so no
            // PerformTransformation follows. A missing Position leaves the shape unplaced, as
            // PerformTransformation does for the other profiles.
            if (ipProfile.Position != null)
            {
                var place = IfcGeometryPrimitivesConverter.convPlacement2D(ipProfile.Position);
                foreach (var point in points)
                {
                    place.TransformFrom(point);
                }
            }

            var curve = new MbContour();
            curve.InitClosed(true);

            for (var i = 0; i < points.Count; i++)
            {
                curve.AddSegment(new MbLineSegment(points[i], points[(i + 1) % points.Count]).GetMbCurve());
            }

            return new MbSweptData(iPosition, curve);
        }

        /// <summary>
        /// Builds the right half as four points, with the web running down from a flange along the
        /// top. Here halfOverallDepth holds minus half the depth, the foot of the web, and limit
        /// holds the top. Example: Depth 200 and FlangeThickness 20 give halfOverallDepth -100,
        /// limit 100 and reducedHalfOverallDepth 80, the underside of the flange.
        /// </summary>
        private static MbSweptData convTShapeProfileDef(IIfcTShapeProfileDef ipProfile, MbPlacement3D iPosition)
        {
            var halfWebThickness = (double)ipProfile.WebThickness.Value / 2.0;
            var halfFlangeWidth = (double)ipProfile.FlangeWidth.Value / 2.0;
            var halfOverallDepth = -(double)ipProfile.Depth.Value / 2.0;
            var limit = -halfOverallDepth;
            var reducedHalfOverallDepth = limit - (double)ipProfile.FlangeThickness.Value;

            var pnts = new List<MbCartPoint>();
            pnts.Add(new MbCartPoint(halfWebThickness, halfOverallDepth));
            pnts.Add(new MbCartPoint(halfWebThickness, reducedHalfOverallDepth));
            pnts.Add(new MbCartPoint(halfFlangeWidth, reducedHalfOverallDepth));
            pnts.Add(new MbCartPoint(halfFlangeWidth, limit));

            // Slopes change only the right half before mirroring, so the left side gets the same
            // tilt. Both middle points start as copies of the web-to-flange corner pnts[1], and
            // each slope shifts one end of a line together with its copy. LineLine then writes the
            // crossing of the web line and the flange line into pnts[1]; a result of 0 makes the
            // conversion return null.
            if (ipProfile.WebSlope != null || ipProfile.FlangeSlope != null)
            {
                var middleWebPoint = new MbCartPoint(pnts[1]);
                var middleFlangePoint = new MbCartPoint(pnts[1]);

                if (ipProfile.WebSlope != null)
                {
                    var xMove = Math.Tan((double)ipProfile.WebSlope.Value *
                                         ipProfile.Model.ModelFactors.AngleToRadiansConversionFactor);
                    pnts[0].Move(halfOverallDepth * xMove, 0);
                    middleWebPoint.Move(reducedHalfOverallDepth * xMove, 0);
                }

                if (ipProfile.FlangeSlope != null)
                {
                    var yMove = Math.Tan((double)ipProfile.FlangeSlope.Value *
                                         ipProfile.Model.ModelFactors.AngleToRadiansConversionFactor);
                    pnts[2].Move(0, (halfFlangeWidth / 2) * yMove);
                    middleFlangePoint.Move(0, ((-halfFlangeWidth / 2) + halfWebThickness) * yMove);
                }

                int isCreate = action_point_c.LineLine(new MbLine(pnts[0], middleWebPoint), new MbLine(pnts[2], middleFlangePoint), pnts[1]);
                if (isCreate == 0)
                {
                    return null;
                }
            }

            // Mirroring across the y axis in reverse order continues from the top-right corner
            // across the top, giving 8 points that end at the web's bottom-left corner.
            for (var i = pnts.Count - 1; i >= 0; i--)
            {
                var rightPoint = pnts[i];
                var leftPoint = new MbCartPoint(pnts[i]);
                leftPoint.SetX(rightPoint.GetX() * -1);
                pnts.Add(leftPoint);
            }

            var curve = new MbContour();
            for (var i = 0; i < pnts.Count; i++)
            {
                curve.AddSegment(new MbLineSegment(pnts[i], pnts[(i + 1) % pnts.Count]).GetMbCurve());
            }

            var cornersToFillet = new List<RoundedCorner>();

            // FilletRadius rounds the two web-to-flange roots: segments 0 and 1 meet at pnts[1],
            // and segments 5 and 6 meet at pnts[6].
            if (ipProfile.FilletRadius.HasValue)
            {
                var radius = (double)ipProfile.FilletRadius;
                cornersToFillet.Add(new RoundedCorner(0, radius));
                cornersToFillet.Add(new RoundedCorner(5, radius));
            }

            // FlangeEdgeRadius rounds the lower corners of the flange tips at pnts[2] and pnts[5].
            if (ipProfile.FlangeEdgeRadius.HasValue)
            {
                var radius = (double)ipProfile.FlangeEdgeRadius;
                cornersToFillet.Add(new RoundedCorner(1, radius));
                cornersToFillet.Add(new RoundedCorner(4, radius));
            }

            // WebEdgeRadius rounds both corners at the foot of the web: pnts[7], and pnts[0]
            // through segment 7, which wraps back to point 0.
            if (ipProfile.WebEdgeRadius.HasValue)
            {
                var radius = (double)ipProfile.WebEdgeRadius;
                cornersToFillet.Add(new RoundedCorner(6, radius));
                cornersToFillet.Add(new RoundedCorner(7, radius));
            }

            FilletCorners(cornersToFillet, curve);
            PerformTransformation(ipProfile.Position, curve);
            return new MbSweptData(iPosition, curve);
        }

        /// <summary>
        /// Builds the channel with its web on the left and its flanges reaching right, as eight
        /// points starting at the bottom-left outer corner. The inner web face lies at x =
        /// -reducedHalfFlangeWidth and the inner flange faces at ±reducedHalfOverallDepth. Example:
        /// FlangeWidth 80 and WebThickness 8 give halfFlangeWidth 40 and reducedHalfFlangeWidth 32.
        /// </summary>
        private static MbSweptData convUShapeProfileDef(IIfcUShapeProfileDef ipProfile, MbPlacement3D iPosition)
        {
            var pnts = new List<MbCartPoint>();
            var halfFlangeWidth = (double)ipProfile.FlangeWidth.Value / 2.0;
            var reducedHalfFlangeWidth = halfFlangeWidth - (double)ipProfile.WebThickness.Value;
            var halfOverallDepth = (double)ipProfile.Depth.Value / 2.0;
            var reducedHalfOverallDepth = halfOverallDepth - (double)ipProfile.FlangeThickness.Value;

            pnts.Add(new MbCartPoint(-halfFlangeWidth, -halfOverallDepth));
            pnts.Add(new MbCartPoint(-halfFlangeWidth, halfOverallDepth));
            pnts.Add(new MbCartPoint(halfFlangeWidth, halfOverallDepth));
            pnts.Add(new MbCartPoint(halfFlangeWidth, reducedHalfOverallDepth));
            pnts.Add(new MbCartPoint(-reducedHalfFlangeWidth, reducedHalfOverallDepth));
            pnts.Add(new MbCartPoint(-reducedHalfFlangeWidth, -reducedHalfOverallDepth));
            pnts.Add(new MbCartPoint(halfFlangeWidth, -reducedHalfOverallDepth));
            pnts.Add(new MbCartPoint(halfFlangeWidth, -halfOverallDepth));

            if (ipProfile.FlangeSlope.HasValue)
            {
                var angle = (double)ipProfile.FlangeSlope.Value *
                            ipProfile.Model.ModelFactors.AngleToRadiansConversionFactor;
                // Each inner flange point moves in proportion to its distance from x = 0, so the
                // tilted face still passes through (0, ±reducedHalfOverallDepth). The flange thins
                // at the tip by halfFlangeWidth times the tangent and thickens at the root by
                // reducedHalfFlangeWidth times the tangent.
                var yMove = halfFlangeWidth * Math.Tan(angle);
                var yMoveOpposite = reducedHalfFlangeWidth * Math.Tan(angle);
                pnts[3].Move(0, yMove);
                pnts[4].Move(0, -yMoveOpposite);
                pnts[5].Move(0, yMoveOpposite);
                pnts[6].Move(0, -yMove);
            }

            var curve = new MbContour();
            for (var i = 0; i < pnts.Count; i++)
            {
                curve.AddSegment(new MbLineSegment(pnts[i], pnts[(i + 1) % pnts.Count]).GetMbCurve());
            }

            var cornersToFillet = new List<RoundedCorner>();

            // FilletRadius rounds the inner roots at pnts[4] (segments 3 and 4) and pnts[5]
            // (segments 4 and 5).
            if (ipProfile.FilletRadius.HasValue)
            {
                var radius = (double)ipProfile.FilletRadius;
                cornersToFillet.Add(new RoundedCorner(3, radius));
                cornersToFillet.Add(new RoundedCorner(4, radius));
            }

            // EdgeRadius rounds the inner tip corners at pnts[3] (segments 2 and 3) and pnts[6]
            // (segments 5 and 6).
            if (ipProfile.EdgeRadius.HasValue)
            {
                var radius = (double)ipProfile.EdgeRadius;
                cornersToFillet.Add(new RoundedCorner(2, radius));
                cornersToFillet.Add(new RoundedCorner(5, radius));
            }

            FilletCorners(cornersToFillet, curve);

            PerformTransformation(ipProfile.Position, curve);
            return new MbSweptData(iPosition, curve);
        }

        /// <summary>
        /// halfFlangeWidth is how far each flange tip reaches from the web centre: FlangeWidth 60
        /// and WebThickness 6 give 57, so a flange running from -57 to the web's far face at 3 is
        /// 60 wide. The top flange points left and the bottom flange points right, with points
        /// listed from the top-left outer corner.
        /// </summary>
        private static MbSweptData convZShapeProfileDef(IIfcZShapeProfileDef ipProfile, MbPlacement3D iPosition)
        {
            var halfFlangeWidth = (double)ipProfile.FlangeWidth.Value - (double)ipProfile.WebThickness.Value / 2.0;
            var halfWebThickness = (double)ipProfile.WebThickness.Value / 2.0;
            var halfOverallDepth = (double)ipProfile.Depth.Value / 2.0;
            var reducedHalfOverallDepth = halfOverallDepth - (double)ipProfile.FlangeThickness.Value;
            var pnts = new List<MbCartPoint>();
            pnts.Add(new MbCartPoint(-halfFlangeWidth, halfOverallDepth));
            pnts.Add(new MbCartPoint(halfWebThickness, halfOverallDepth));
            pnts.Add(new MbCartPoint(halfWebThickness, -reducedHalfOverallDepth));
            pnts.Add(new MbCartPoint(halfFlangeWidth, -reducedHalfOverallDepth));
            pnts.Add(new MbCartPoint(halfFlangeWidth, -halfOverallDepth));
            pnts.Add(new MbCartPoint(-halfWebThickness, -halfOverallDepth));
            pnts.Add(new MbCartPoint(-halfWebThickness, reducedHalfOverallDepth));
            pnts.Add(new MbCartPoint(-halfFlangeWidth, reducedHalfOverallDepth));

            var curve = new MbContour();
            for (var i = 0; i < pnts.Count; i++)
            {
                curve.AddSegment(new MbLineSegment(pnts[i], pnts[(i + 1) % pnts.Count]).GetMbCurve());
            }

            var cornersToFillet = new List<RoundedCorner>();

            // FilletRadius rounds the web-to-flange roots at pnts[2] (segments 1 and 2) and
            // pnts[6] (segments 5 and 6).
            if (ipProfile.FilletRadius.HasValue)
            {
                var radius = (double)ipProfile.FilletRadius;
                cornersToFillet.Add(new RoundedCorner(1, radius));
                cornersToFillet.Add(new RoundedCorner(5, radius));
            }

            // EdgeRadius rounds the inner flange tips at pnts[3] (segments 2 and 3) and pnts[7]
            // (segments 6 and 7).
            if (ipProfile.EdgeRadius.HasValue)
            {
                var radius = (double)ipProfile.EdgeRadius;
                cornersToFillet.Add(new RoundedCorner(2, radius));
                cornersToFillet.Add(new RoundedCorner(6, radius));
            }

            FilletCorners(cornersToFillet, curve);

            PerformTransformation(ipProfile.Position, curve);
            return new MbSweptData(iPosition, curve);
        }

        /// <summary>
        /// Dispatches on the runtime type, and the first matching case wins, so each subtype is
        /// listed before its IFC supertype. The profile with voids comes before closed, centre line
        /// before open, mirrored before derived, hollow circle before circle, and rounded and
        /// hollow rectangles before rectangle. Only the centre-line converter receives opSweptData.
        /// </summary>
        public static MbSweptData convProfile(IIfcProfileDef profileDef, MbPlacement3D iPosition,
            SweptValuesAndSides opSweptData)
        {
            MbSweptData result;
            switch (profileDef)
            {
                case IIfcArbitraryProfileDefWithVoids cvrt:
                    result = convArbitraryProfileDefWithVoids(cvrt, iPosition);
                    break;
                case IIfcArbitraryClosedProfileDef cvrt:
                    result = convArbitraryClosedProfileDef(cvrt, iPosition);
                    break;
                case IIfcCenterLineProfileDef cvrt:
                    result = convCenterLineProfileDef(cvrt, iPosition, opSweptData);
                    break;
                case IIfcArbitraryOpenProfileDef cvrt:
                    result = convArbitraryOpenProfileDef(cvrt, iPosition);
                    break;
                case IIfcCompositeProfileDef cvrt:
                    result = convCompositeProfileDef(cvrt, iPosition);
                    break;
                case IIfcMirroredProfileDef cvrt:
                    result = convMirroredProfileDef(cvrt, iPosition);
                    break;
                case IIfcDerivedProfileDef cvrt:
                    result = convDerivedProfileDef(cvrt, iPosition);
                    break;
                case IIfcAsymmetricIShapeProfileDef cvrt:
                    result = convAsymmetricIShapeProfileDef(cvrt, iPosition);
                    break;
                case IIfcCircleHollowProfileDef cvrt:
                    result = convCircleHollowProfileDef(cvrt, iPosition);
                    break;
                case IIfcCircleProfileDef cvrt:
                    result = convCircleProfileDef(cvrt, iPosition);
                    break;
                case IIfcCShapeProfileDef cvrt:
                    result = convCShapeProfileDef(cvrt, iPosition);
                    break;
                case IIfcEllipseProfileDef cvrt:
                    result = convEllipseProfileDef(cvrt, iPosition);
                    break;
                case IIfcIShapeProfileDef cvrt:
                    result = convIShapeProfileDef(cvrt, iPosition);
                    break;
                case IIfcLShapeProfileDef cvrt:
                    result = convLShapeProfileDef(cvrt, iPosition);
                    break;
                case IIfcRectangleHollowProfileDef cvrt:
                    result = convRectangleHollowProfileDef(cvrt, iPosition);
                    break;
                case IIfcRoundedRectangleProfileDef cvrt:
                    result = convRoundedRectangleProfileDef(cvrt, iPosition);
                    break;
                case IIfcRectangleProfileDef cvrt:
                    result = convRectangleProfileDef(cvrt, iPosition);
                    break;
                case IIfcTrapeziumProfileDef cvrt:
                    result = convTrapeziumProfileDef(cvrt, iPosition);
                    break;
                case IIfcTShapeProfileDef cvrt:
                    result = convTShapeProfileDef(cvrt, iPosition);
                    break;
                case IIfcUShapeProfileDef cvrt:
                    result = convUShapeProfileDef(cvrt, iPosition);
                    break;
                case IIfcZShapeProfileDef cvrt:
                    result = convZShapeProfileDef(cvrt, iPosition);
                    break;
                // Any profile type not listed above throws NotSupportedException, whereas a null
                // from a listed converter is returned as it is.
                default:
                    throw new NotSupportedException();
            }

            return result;
        }
    }
}
