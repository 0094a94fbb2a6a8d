/*
 * Turns a face's boundary loops in surface parameter space into prepared 2D contours, with one
 * loop marked outer and the rest marked as holes. When the loops form several separate regions,
 * the face is split. PrepareContours first assigns roles with a bounding-rectangle heuristic, then
 * checks loop intersections and builds regions through the geometry kernel. On a periodic surface
 * it may shift inner loops by whole periods and retry once. If more than one region remains, a new
 * face is made per region, bounds and edges move to it, and the owning shell is told to replace
 * this face.
 */
using Math = System.Math;
using Welletec.Pilot.BimServer.ParserCore;
using log4net;
using Net;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Welletec.Pilot.BimServer.ParserIfc.IfcC3DConverters.Types.IfcBrep
{
    public class BimIfcFace
    {
        public BimIfcFace(int faceId)
        {
            FaceId = faceId;
        }
        public int FaceId { get; }

        public BimIfcShellData OwnerShellData { get; set; }

        public bool SameSense { get; set; } = true;

        public int SurfaceId { get; set; } = -1;

        public SurfaceData SurfaceData { get; set; }

        /// <summary>
        /// The Object of Face that has been created on Brep stage
        /// </summary>
        public MbFace MbFace { get; set; }

        /// <summary>
        /// Each bound's Contour2D must be set before PrepareContours runs, since every step reads
        /// it.
        /// </summary>
        public List<BimIfcBound> Bounds { get; set; } = new List<BimIfcBound>();

        /// <summary>
        /// Holds the outer contour first, with sense 1, followed by the holes with sense -1.
        /// </summary>
        public IReadOnlyList<MbContour> ContoursPrepared { get; private set; }

        /// <summary>
        /// Set only when PrepareContours splits this face; each split face points back here through
        /// FormedFrom.
        /// </summary>
        public IReadOnlyList<BimIfcFace> SplitInto { get; private set; }

        public BimIfcFace FormedFrom { get; private set; }

        public void PrepareContours(ILog logger, ICollection<Enum> creationErrorDetails)
        {
            // With a single loop there is nothing to nest, so it becomes the outer contour
            // directly.
            if (Bounds.Count == 1)
            {
                var outer = Bounds[0].Contour2D;
                outer.SetSense(1);
                ContoursPrepared = new List<MbContour> { outer };
                return;
            }

            // Produces a fallback result that stays in place whenever one of the accurate checks
            // below fails and returns early.
            PrepareContoursWithoutAccurateNestingVerification();

            bool nestingVerified = false;
            bool isSurfacePeriodic;
            RparrayMbRegion regions;

            void HandleFaceLoopsIntersection()
            {
                logger.Error("Intersection of face loops detected");
                creationErrorDetails.Add(PilotSpecialErrorCodes.FaceLoopsIntersectionError);
                logger.Error($"Couldn't accurately verify bounds nesting for face {FaceId}");
                creationErrorDetails.Add(PilotSpecialErrorCodes.FaceLoopsAddedWithoutAccurateNestingVerification);
            }

            void HandleUnsuccessfulNestingOnPeriodicSurface()
            {
                logger.Error($"Couldn't accurately verify bounds nesting for face {FaceId}");
                creationErrorDetails.Add(PilotSpecialErrorCodes.FaceLoopsAddedWithoutAccurateNestingVerification);
            }

            // Runs at most twice. A second pass happens only on a periodic surface after inner
            // loops were shifted, and nestingVerified then prevents a third.
            while (true)
            {
                // Crossing loops cannot be nested into regions, so the heuristic result is kept
                // and the errors are logged.
                if (CheckLoopsIntersection())
                {
                    HandleFaceLoopsIntersection();
                    return;
                }

                var contoursArray = C3DHelpers.FromList(Bounds.Select(b => b.Contour2D).ToList());

                regions = new RparrayMbRegion();
                // We can use result only for GC preservation purpose because this wrapper creates new objects which point to some native memory
                // c3d_region::GetCorrectRegions() allocates separate objects in the memory of the native code. 
                // Doesn't save references to allocated objects anywhere inside itself
                // So, we will finally lose the allocated objects inside the native code and we can't preserve them anyway
                _ = region_c.GetCorrectRegions(contoursArray, true, regions);

                // Fewer contours in the regions than there are bounds means some loop was left
                // out, so the region data cannot describe every bound.
                if (C3DHelpers.EnumerateContoursInRegions(regions).Count() < Bounds.Count)
                {
                    HandleUnsuccessfulNestingOnPeriodicSurface();
                    return;
                }

                // Every region must validate as correct. A single failure keeps the heuristic
                // result for the whole face.
                foreach (var region in regions)
                {
                    region.SetCorrect();
                    if (region.GetCorrectState() != ThreeStates.ts_positive)
                    {
                        HandleUnsuccessfulNestingOnPeriodicSurface();
                        return;
                    }
                }

                // A single region means one outer loop with its holes, which is the normal case.
                if (regions.Count <= 1)
                {
                    PrepareContoursByRegionData(regions[0]);
                    return;
                }

                isSurfacePeriodic = SurfaceData.BaseSurface.IsUPeriodic() || SurfaceData.BaseSurface.IsVPeriodic();
                if (nestingVerified || !isSurfacePeriodic)
                {
                    break;
                }

                // Inner loops are shifted relative to the outer loop's bounding rectangle and its
                // center.
                var outerBound = Bounds.First(b => b.IsOuter);
                var boundingRect = outerBound.Contour2D.GetGabarit();
                var center = new MbCartPoint();
                boundingRect.GetCenter(center);
                var movedContours = false;

                if (SurfaceData.BaseSurface.IsUPeriodic())
                {
                    TryReassembleContoursOnPeriodicSurface(outerBound, boundingRect, center, true, SurfaceData.BaseSurface.GetUPeriod(), ref movedContours);
                }

                if (SurfaceData.BaseSurface.IsVPeriodic())
                {
                    TryReassembleContoursOnPeriodicSurface(outerBound, boundingRect, center, false, SurfaceData.BaseSurface.GetVPeriod(), ref movedContours);
                }

                // If nothing was shifted, a retry would give the same regions, so the face is
                // split instead.
                if (!movedContours)
                {
                    break;
                }

                nestingVerified = true;
            }

            // Reached only with several regions that shifting could not merge.
            logger.Error($"The {FaceId} has more than one actual outer loop");
            creationErrorDetails.Add(PilotSpecialErrorCodes.FaceHasMoreThanOneActualOuterLoopGeometrySourceError);

            var splitInto = new List<BimIfcFace>(regions.Count);

            foreach (var region in regions)
            {
                ContoursPrepared = null;
                var splitFace = new BimIfcFace(FaceId)
                {
                    SameSense = SameSense,
                    SurfaceData = SurfaceData,
                    SurfaceId = SurfaceId,
                    FormedFrom = this
                };
                splitInto.Add(splitFace);
                for (ulong i = 0; i < region.GetContoursCount(); i++)
                {
                    var contour = region.GetContour(i);
                    // Bounds are matched to region contours by native object address, so the
                    // region must hold the same contour objects as the bounds.
                    var bim2DBound = Bounds.First(b => (nint)(NetBase)b.Contour2D == (nint)(NetBase)contour);
                    splitFace.Bounds.Add(bim2DBound);
                    foreach (var edge in bim2DBound.OrientedEdges)
                    {
                        // Redirects every edge of the moved bound from this face to the split
                        // face.
                        edge.Edge.ReplaceFace(this, splitFace);
                    }
                }
                splitFace.PrepareContoursByRegionData(region);
            }
            SplitInto = splitInto;

            // OwnerShellData must be set by this point.
            OwnerShellData.SplitFace(this, SplitInto);
        }

        /// <summary>
        /// Moves each inner loop by a whole number of periods so its extent on one axis lies within
        /// the outer loop's extent. Example: outer center x 7, inner center x 1, period 6.283. The
        /// distance is 6, and 6/6.283 ≈ 0.95, so the candidate shifts are 0 and 6.283. The zero
        /// shift is tried first and kept if the inner rectangle already fits; otherwise 6.283 is
        /// tried. If neither fits, the loop stays where it is.
        /// </summary>
        private void TryReassembleContoursOnPeriodicSurface(BimIfcBound outer, MbRect outerBoundingRect, MbCartPoint outerCenter, bool isAssemblingByUCoord, double period, ref bool movedContours)
        {
            foreach (var inner in Bounds.Where(b => b != outer))
            {
                var boundingRect = inner.Contour2D.GetGabarit();
                var center = new MbCartPoint();
                boundingRect.GetCenter(center);

                double distance = isAssemblingByUCoord ? outerCenter.GetX() - center.GetX() : outerCenter.GetY() - center.GetY();
                var movementVectors = isAssemblingByUCoord
                    ? new[]
                    {
                        new MbVector(Math.Floor(distance / period) * period, 0),
                        new MbVector(Math.Ceiling(distance / period) * period, 0)
                    }
                    : new[]
                    {
                        new MbVector(0, Math.Floor(distance / period) * period),
                        new MbVector(0, Math.Ceiling(distance / period) * period)
                    };

                // Used in the containment checks on both the minimum and maximum sides of the
                // moved rectangle.
                const double faceBoundsRelativeTolerance = 1E-10;
                MbVector moveContourVector = null;
                foreach (var movementVector in movementVectors)
                {
                    var movedRect = new MbRect(boundingRect);
                    movedRect.Move(movementVector);
                    var inOuterBound =
                        isAssemblingByUCoord
                            ? outerBoundingRect.ContainsX(movedRect.GetXMax(), faceBoundsRelativeTolerance) && outerBoundingRect.ContainsX(movedRect.GetXMin(), faceBoundsRelativeTolerance)
                            : outerBoundingRect.ContainsY(movedRect.GetYMax(), faceBoundsRelativeTolerance) && outerBoundingRect.ContainsY(movedRect.GetYMin(), faceBoundsRelativeTolerance);
                    if (!inOuterBound)
                    {
                        continue;
                    }

                    moveContourVector = movementVector;
                    break;
                }

                if (moveContourVector != null)
                {
                    inner.Contour2D.Move(moveContourVector, null, null);
                    movedContours = true;
                }
            }
        }

        /// <summary>
        /// Takes the region's first contour as outer and the rest as holes, setting their senses
        /// and the IsOuter flags of the matching bounds.
        /// </summary>
        private void PrepareContoursByRegionData(MbRegion region)
        {
            var contours = new List<MbContour>();
            for (ulong i = 0; i < region.GetContoursCount(); i++)
            {
                var contour = region.GetContour(i);
                var bim2DBound = Bounds.First(b => (nint)(NetBase)b.Contour2D == (nint)(NetBase)contour);
                bim2DBound.IsOuter = i == 0;
                if (i == 0)
                    contour.SetSense(1);
                else
                    contour.SetSense(-1);
                contours.Add(contour);
            }
            ContoursPrepared = contours;
        }

        /// <summary>
        /// Picks the outer loop by bounding rectangle size. A bound replaces the current pick only
        /// if it is larger in both X and Y, and the pick stands only while every other bound is
        /// smaller in both. Example: 10x8, 4x3 and 12x9 pick 12x9. Adding 12x5, which is neither
        /// larger nor smaller in both, drops the pick and falls back to a bound already flagged
        /// IsOuter, or else the first.
        /// </summary>
        private void PrepareContoursWithoutAccurateNestingVerification()
        {
            var maxBound = Bounds.First();
            var maxBoundingRect = maxBound.Contour2D.GetGabarit();
            foreach (var bim2DBound in Bounds.Skip(1))
            {
                var boundingRect = bim2DBound.Contour2D.GetGabarit();
                if (boundingRect.GetLengthX() > maxBoundingRect.GetLengthX() && boundingRect.GetLengthY() > maxBoundingRect.GetLengthY())
                {
                    maxBound = bim2DBound;
                    maxBoundingRect = boundingRect;
                }
                else if (!(boundingRect.GetLengthX() < maxBoundingRect.GetLengthX() && boundingRect.GetLengthY() < maxBoundingRect.GetLengthY()))
                {
                    maxBound = null;
                    maxBoundingRect = null;
                    break;
                }
            }
            if (maxBound == null)
                maxBound = Bounds.FirstOrDefault(b => b.IsOuter) ?? Bounds.First();

            maxBound.IsOuter = true;
            maxBound.Contour2D.SetSense(1);
            var contours = new List<MbContour> { maxBound.Contour2D };

            // Every remaining bound becomes a hole with sense -1, added in list order after the
            // outer.
            foreach (var bim2DBound in Bounds)
            {
                if (bim2DBound != maxBound)
                {
                    bim2DBound.IsOuter = false;
                    bim2DBound.Contour2D.SetSense(-1);
                    contours.Add(bim2DBound.Contour2D);
                }
            }
            ContoursPrepared = contours;
        }

        /// <summary>
        /// Compares each pair of loops once; any crossing point between any two loops returns true.
        /// </summary>
        private bool CheckLoopsIntersection()
        {
            const double intersectionPrecision = 1e-8;
            for (int i = 0; i < Bounds.Count; i++)
                for (int j = i + 1; j < Bounds.Count; j++)
                {
                    var points = new SarrayMbCrossPoint();
                    action_point_c.IntersectTwoCurves(Bounds[i].Contour2D.AsMbCurve(), Bounds[j].Contour2D.AsMbCurve(), points, true, intersectionPrecision, false);
                    if (points.size() > 0)
                        return true;
                }
            return false;
        }

        /// <summary>
        /// True only when there is a base surface and at least one bound.
        /// </summary>
        public bool HasCompleteInitialData =>
            SurfaceData != null
            && SurfaceData.BaseSurface != null
            && Bounds.Any();

        public override string ToString()
        {
            return $"#{FaceId}";
        }
    }
}
