/*
 * Converts the outer shell of an IFC faceted or advanced B-rep into a C3D solid, one face at a
 * time. For each IFC face, the bounds become 3D contours. The outer bound, or the only bound,
 * fixes the carrier surface: either the advanced face's own surface or a plane fitted through that
 * contour. Every bound is then projected onto the surface as a parameter-space contour, with sense
 * +1 for the outer bound and -1 for holes, and the contours bound a face. The faces form a shell,
 * which is returned as is when closed and otherwise after a stitching attempt.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.Bim.ParserIfc.IfcC3DConverters.Types;
using Welletec.Pilot.BimServer.ParserCore;
using log4net;
using Net;
using Xbim.Ifc4.GeometryResource;
using Xbim.Ifc4.Interfaces;
using Xbim.Ifc4.TopologyResource;

namespace Welletec.Pilot.BimServer.ParserIfc.IfcC3DConverters.Types.IfcBrep
{
    /// <summary>
    /// Holds the tolerance used for contour building, closure and connection checks, segment
    /// measuring and shell stitching.
    /// </summary>
    public class NewFaceBasedBrepConverter
    {
        private double _precision;
        private ILog _logger;

        private int _id = -1;

        public NewFaceBasedBrepConverter(double precision, ILog logger)
        {
            _precision = precision;
            _logger = logger;
        }

        public MbSolid Process(IIfcFacetedBrep ifcFacetedBrep)
        {
            _id = ifcFacetedBrep.EntityLabel;
            // Only the faces of the Outer shell are read, so any voids of the brep are not
            // converted.
            return ProcessCore(((IIfcManifoldSolidBrep)ifcFacetedBrep).Outer.CfsFaces.ToList());
        }

        public MbSolid Process(IIfcAdvancedBrep ifcAdvancedBrep)
        {
            return ProcessCore(((IIfcManifoldSolidBrep)ifcAdvancedBrep).Outer.CfsFaces.ToList());
        }

        private MbSolid ProcessCore(IList<IIfcFace> facesList)
        {
            var faces = new List<MbFace>();

            foreach (var ifcFace in facesList)
            {
                MbSurface surface = null;
                var loops = new List<MbContour>();

                //outer loop declared as surface loop
                var outerLoop = ifcFace.Bounds.FirstOrDefault(x => x is IIfcFaceOuterBound) as IIfcFaceBound;
                // The outer bound is resolved before the main loop, so the surface exists before
                // any inner bound is projected, whatever order the Bounds collection has.
                if (outerLoop != null)
                {
                    List<MbCartPoint3D> mbCartPoint3Ds;
                    MbContour3D contourBound = CreateContour(outerLoop, out mbCartPoint3Ds);
                    if (contourBound != null)
                    {
                        surface = CreateSurface(ifcFace, contourBound);
                    }
                    else
                    {
                        _logger.Warn($"Can't create loop for {outerLoop.EntityLabel}");
                    }
                }

                foreach (var ifcFaceBound in ifcFace.Bounds)
                {
                    List<MbCartPoint3D> mbCartPoint3Ds;
                    var contourBound = CreateContour(ifcFaceBound, out mbCartPoint3Ds);
                    if (contourBound == null)
                    {
                        _logger.Warn($"Can't create loop for {ifcFaceBound.EntityLabel}");
                        continue;
                    }

                    // A face with a single bound treats it as outer even when it is not typed as
                    // an outer bound. For example, a triangle given by one plain face bound gets
                    // sense +1 and may supply the surface.
                    var isOuter = ifcFaceBound is IIfcFaceOuterBound || ifcFace.Bounds.Count == 1;
                    if (isOuter && surface == null)
                    {
                        surface = CreateSurface(ifcFace, contourBound);
                    }

                    if (surface == null)
                    {
                        _logger.Warn($"Missed surface for IfcFace={ifcFace.EntityLabel}");
                        // Without a surface no loop can be projected. The remaining bounds are
                        // skipped, and the face is not built.
                        break;
                    }

                    // A failed projection drops only this bound; the face is still built from the
                    // loops that did project.
                    var loop = CreateBoundContour(contourBound, surface);
                    if (loop != null)
                    {
                        loop.SetSense(isOuter ? +1 : -1);
                        loops.Add(loop);
                    }
                }

                // A face without a surface is skipped entirely, so the shell may end up with fewer
                // faces than the IFC shell.
                if (surface == null)
                {
                    continue;
                }

                // The collected loops are passed to the curve-bounded surface, and the list is
                // cleared once that surface exists.
                using (var rcb = C3DHelpers.FromList(loops))
                {
                    var srf = new MbCurveBoundedSurface(surface, rcb, true);
                    loops.Clear();

                    SptrMbFace pFace = new SptrMbFace();
                    // SurfaceFace fills pFace on success; when it reports false, the face is left
                    // out and only a warning is logged.
                    if (action_general_c.SurfaceFace(srf.GetMbSurface(), pFace))
                    {
                        faces.Add(pFace.FromPointer());
                    }
                    else
                    {
                        _logger.Warn($"Cant create Face for entity {ifcFace.EntityLabel}");
                    }
                }
            }

            return CreateSolidFromShell(faces);
        }

        /// <summary>
        /// Advanced faces keep their own geometric surface. Every other face gets a plane derived
        /// from the outer contour's points.
        /// </summary>
        private MbSurface CreateSurface(IIfcFace face, MbContour3D outerContour)
        {
            if (face is IIfcAdvancedFace advancedFace)
            {
                return IfcSurfaceConverter.convSurface(advancedFace.FaceSurface);
            }
            else
            {
                return CreateInfinitPlane(outerContour);
            }
        }

        /// <summary>
        /// The out list is filled only for poly loops; edge loops return it empty. Unsupported
        /// bound types and degenerate polygons return null, which callers log and skip.
        /// </summary>
        private MbContour3D CreateContour(IIfcFaceBound faceBound, out List<MbCartPoint3D> points)
        {
            points = new List<MbCartPoint3D>();
            var ifcPolyLoop = faceBound.Bound as IIfcPolyLoop;
            if (ifcPolyLoop != null)
            {
                // Fewer than three points cannot enclose an area. For example, a two-point polygon
                // returns null here.
                if (ifcPolyLoop.Polygon.Count < 3)
                {
                    _logger.Warn($"Skipping IfcPolyLoop {ifcPolyLoop.EntityLabel}, polygon count is {ifcPolyLoop.Polygon.Count}");
                    return null;
                }

                points = ifcPolyLoop.Polygon.Select(x => IfcGeometryPrimitivesConverter.convPoint3D(x)).ToList();
                return IfcHelpers.Create3DContourByPoints(points, true, _precision);
            }
            else if (faceBound.Bound is IIfcVertexLoop)
            {
                _logger.Warn("IfcVertexLoop is not supported");
            }
            else if (faceBound.Bound is IIfcEdgeLoop loop)
            {
                return CreateEdgeLoop(loop);
            }

            return null;
        }

        /// <summary>
        /// Null edges are skipped, and composite edge curves are flattened into their segments
        /// before being appended, so the contour holds only simple segments.
        /// </summary>
        private MbContour3D CreateEdgeLoop(IIfcEdgeLoop loop)
        {
            var contour3D = new MbContour3D();
            foreach (var edge in loop.EdgeList)
            {
                if (edge != null)
                {
                    var curve3D = IfcEdgeConverter.ConvertEdge(edge);
                    foreach (var item in GetSimpleCurves(curve3D))
                    {
                        contour3D.SegmentsAdd(item, true);
                    }
                }
            }

            // An open or disconnected loop is only logged; the contour is still returned and used.
            contour3D.CheckClosed(_precision);
            if (contour3D.IsClosed() == false)
            {
                _logger.Warn($"Loop isn't closed id={loop.EntityLabel}");
            }

            if (contour3D.CheckConnection(_precision) == false)
            {
                _logger.Warn($"Loop isn't connected id={loop.EntityLabel}");
            }

            return contour3D;
        }

        /// <summary>
        /// Projects a 3D bound onto the surface and returns it as a 2D contour in the surface's
        /// parameter space, or null on failure.
        /// </summary>
        private MbContour CreateBoundContour(MbContour3D faceBound, MbSurface surface)
        {
            var vectorSptrMbCurve3D = C3DHelpers.GetCurve3DVect();
            var result = action_surface_curve_c.CurveProjection(surface, faceBound.GetMbCurve3D(), null, true, false,
                vectorSptrMbCurve3D, Net.Math.DefaultMathVersion());
            // The projection must succeed and yield exactly one curve. A bound that projects into
            // two separate pieces is rejected.
            if (result != MbResultType.rt_Success || vectorSptrMbCurve3D.elem_count != 1)
            {
                _logger.Warn($"Can't create bound contor for {surface.Type()} and {faceBound.IsA()}");
                return null;
            }

            var surfaceBound = vectorSptrMbCurve3D.get_elem(0);
            if (surfaceBound.GetMbSpaceItem().IsA() != MbeSpaceType.st_SurfaceCurve)
            {
                _logger.Warn($"Can't find surface curve after projection");
                return null;
            }

            // If the surface curve's curve is already a contour it is used directly; otherwise it
            // is wrapped as the single segment of a closed contour.
            var curve = surfaceBound.AsSurfaceCurve()?.SetCurve();
            var contour = curve?.AsMbContour();
            if (contour != null)
            {
                return contour;
            }

            return CreateContour(curve);
        }

        private MbContour CreateContour(MbCurve curve)
        {
            var contour = new MbContour();
            contour.InitClosed(true);
            contour.AddSegment(curve);
            return contour;
        }

        /// <summary>
        /// Collects two points per segment: one reached by moving half the segment's metric length
        /// from its mid parameter, and the segment's end point. These points feed the plane fit.
        /// </summary>
        private MbSurface CreateInfinitPlane(MbContour3D contour)
        {
            var points = new List<MbCartPoint3D>();
            for (ulong i = 0; i < contour.GetSegmentsCount(); i++)
            {
                var segment = contour.GetSegment(i);
                if (segment != null)
                {
                    var tStart = segment.GetTMid();
                    var tEnd = segment.GetTMax();
                    segment.DistanceAlong(ref tStart, segment.GetMetricLength() * 0.5, 1, _precision, Net.Math.DefaultMathVersion());
                    var p1 = segment.PointOn(ref tStart);
                    var p2 = segment.PointOn(ref tEnd);

                    points.Add(p1);
                    points.Add(p2);
                }
            }

            var placement = CreatePlacementFrom3DPoints(points);
            if (placement != null)
            {
                return new MbPlane(placement).AsMbSurface();

            }

            // Fallback when no placement could be fitted: a plane through the first three
            // collected points.
            return new MbPlane(points[0], points[1], points[2]).AsMbSurface();
        }

        /// <summary>
        /// Fits a plane by Newell's method, using the summed normal and the centroid. For the
        /// square (0,0,0),(1,0,0),(1,1,0),(0,1,0), the X and Y sums stay 0. The Z sum is
        /// (1-0)*(1+1)=2, plus zero-valued terms, so the normal is (0,0,1) and the location is
        /// (0.5,0.5,0).
        /// </summary>
        private MbPlacement3D CreatePlacementFrom3DPoints(List<MbCartPoint3D> points)
        {
            if (points.Count < 3)
                return null;

            var vector = new MbVector3D(0, 0, 0);
            var location = new MbCartPoint3D(0, 0, 0);
            for (int i = 0; i < points.Count; i++)
            {
                var current = points[i];
                var next = points[(i + 1) % points.Count];
                // Each term adds one edge's contribution to the signed projected area on the plane
                // orthogonal to that axis. The sign therefore follows the loop's winding
                // direction.
                vector.SetX(vector.GetX() + ((current.GetY() - next.GetY()) * (current.GetZ() + next.GetZ())));
                vector.SetY(vector.GetY() + ((current.GetZ() - next.GetZ()) * (current.GetX() + next.GetX())));
                vector.SetZ(vector.GetZ() + ((current.GetX() - next.GetX()) * (current.GetY() + next.GetY())));

                location.AddOperator(current);
            }

            // When normalization fails, for example for collinear points whose sum is zero, no
            // placement is produced and the caller falls back.
            if (!vector.Normalize())
            {
                return null;
            }

            // Dividing the accumulated sum by the point count gives the centroid as the plane's
            // origin.
            location.DivOperator(points.Count);
            return new MbPlacement3D(location, vector, false);
        }

        /// <summary>
        /// Returns the segments of a composite 3D contour, or the curve itself as a one-item list
        /// when it is not a contour.
        /// </summary>
        private List<MbCurve3D> GetSimpleCurves(MbCurve3D pCurve)
        {
            var composite = pCurve.AsMbContour3D();
            if (composite == null)
                return new List<MbCurve3D> { pCurve };

            List<MbCurve3D> resultCurve = new List<MbCurve3D>();
            for (ulong i = 0; i < composite.GetSegmentsCount(); ++i)
                resultCurve.Add(composite.GetSegment(i));

            return resultCurve;
        }

        /// <summary>
        /// Adds the faces to a shell and returns it unchanged if it is already closed. Otherwise it
        /// tries to stitch the shell with the converter's precision.
        /// </summary>
        private MbSolid CreateSolidFromShell(IEnumerable<MbFace> faces)
        {
            var faceShell = new MbFaceShell();
            foreach (var face in faces)
            {
                faceShell.AddFace(face);
            }

            // CheckClosed sets the shell's closure state, which IsClosed on the new solid then
            // reports.
            faceShell.CheckClosed(false);
            var notCompletedShellSolid = new MbSolid(faceShell, null);
            if (notCompletedShellSolid.IsClosed())
            {
                return notCompletedShellSolid;
            }

            var result = new SptrMbSolid();
            var solids = C3DHelpers.GetSolidVector();
            solids.push_back(notCompletedShellSolid);
            var stitchParams = new MbShellStitchParams(NameMakerFactory.Create(), true, _precision, true);
            // The solid vector handed to stitching holds the open shell. Any failure falls back
            // to the open shell, so a solid is always returned.
            if (action_shell_c.StitchShells(solids, stitchParams, result) != MbeStitchResType.RES_OK || result == null)
            {
                _logger.Warn($"Cannot stitch BREP faces, returning uncompleted solid");
                return notCompletedShellSolid;
            }

            return result.FromPointer();
        }
    }

    /// <summary>
    /// In-place component-wise arithmetic on points, used to accumulate and average coordinates for
    /// the plane centroid.
    /// </summary>
    public static class MbCartPoint3DHelpers
    {
        public static void AddOperator(this MbCartPoint3D point, MbCartPoint3D another)
        {
            point.SetX(point.GetX() + another.GetX());
            point.SetY(point.GetY() + another.GetY());
            point.SetZ(point.GetZ() + another.GetZ());
        }

        /// <summary>
        /// Divides each coordinate by the factor. With a factor of zero, the doubles become
        /// infinities or NaN rather than throwing.
        /// </summary>
        public static void DivOperator(this MbCartPoint3D point, double factor)
        {
            point.SetX(point.GetX() / factor);
            point.SetY(point.GetY() / factor);
            point.SetZ(point.GetZ() / factor);
        }
    }
}
