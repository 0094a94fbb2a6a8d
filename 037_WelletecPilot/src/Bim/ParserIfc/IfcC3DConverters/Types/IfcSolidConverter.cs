/*
 * Converts IFC solid-model representation items, read through the Xbim Ifc4 interfaces, into C3D
 * MbSolid bodies. convSolid dispatches on the item's interface to a per-kind converter. The
 * boolean, CSG and geometric-set converters call back into convSolid for their nested operands, so
 * one top-level call can recurse through a whole tree. Swept and extruded shapes get their
 * profiles from IfcProfileConverter and are built by C3D extrusion, revolution, loft or evolution
 * operations, mostly in local coordinates with the item's Position applied afterwards as a matrix.
 * Face sets go through shell factories and IfcBrepConverter. Failures come back as null, and C3D
 * statuses or special codes are appended to the one creationErrorDetails collection that the
 * caller shares with every nested call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.BimServer.ParserCore;
using Welletec.Pilot.BimServer.ParserIfc;
using Welletec.Pilot.BimServer.ParserIfc.IfcC3DConverters;
using Welletec.Pilot.BimServer.ParserIfc.IfcC3DConverters.Types.IfcBrep;
using Welletec.Pilot.BimServer.ParserIfc.IfcParsingContext;
using log4net;
using Net;
using Xbim.Common;
using Xbim.Ifc4.Interfaces;
using Xbim.Ifc4.MeasureResource;
using Math = System.Math;
using C3D = Net;

namespace Welletec.Pilot.Bim.ParserIfc.IfcC3DConverters.Types
{
    public static class IfcSolidConverter
    {
        public const int MAX_SOLID_FACE_COUNT = 1600;

        /// <summary>
        /// Entry point for one representation item. The switch takes the first case whose interface
        /// matches, so each subtype case stays above its supertype: clipping results before boolean
        /// results, advanced brep with voids before advanced brep, tapered extrusion and revolution
        /// before their plain forms, polygonal swept disk before swept disk, and faceted brep with
        /// voids before faceted brep. The C# compiler rejects a case that an earlier one already
        /// subsumes. Any item that matches no case, for example an IfcHalfSpaceSolid passed
        /// directly, falls through and returns null without adding an error detail.
        /// </summary>
        public static MbSolid? convSolid(IIfcRepresentationItem representation, BimParsingContext context, IIfcGeometricRepresentationContext geometricContext, ILog logger, ICollection<Enum> creationErrorDetails)
        {
            switch (representation)
            {
                case IIfcBooleanClippingResult ifcBooleanClipping:
                {
                    // Clipping results are handled by a separate IfcBooleanCompound instance that
                    // carries the logger and the shared error list, rather than by the generic
                    // convBooleanResult path used for other boolean results.
                    var csgCompound = new IfcBooleanCompound(logger, creationErrorDetails);
                    return csgCompound.ConvertFromBooleanClipping(ifcBooleanClipping, context, geometricContext);
                }

                case IIfcBooleanResult item:
                    return convBooleanResult(item, context, geometricContext, logger, creationErrorDetails);
                case IIfcBoundingBox item:
                    return convBoundingBox(item, creationErrorDetails);
                case IIfcCsgPrimitive3D item:
                    return convCsgPrimitive3D(item, creationErrorDetails);
                case IIfcCsgSolid ipItem:
                    return convCsgSolid(ipItem, context, geometricContext, logger, creationErrorDetails);
                case IIfcGeometricSet ipItem:
                    return convGeometricSet(ipItem, context, geometricContext, logger, creationErrorDetails);
                case IIfcAdvancedBrepWithVoids item:
                    return IfcAdvancedBrepConverter.convAdvancedBrepWithVoids(item, creationErrorDetails);
                case IIfcAdvancedBrep item:
                {
                    // Only the Outer shell of the advanced brep is converted here. The false
                    // argument is the isPolygonal flag, so its faces are not treated as planar
                    // polygons. Precision comes from the geometric context of this representation
                    // item.
                    var shellFactory = new BimIfcShellByIfcConnectedFaceSetFactory(
                        logger,
                        creationErrorDetails,
                        C3DHelpers.GetPrecisionForGeometricItem(representation, geometricContext));

                    var brepConverter = new IfcBrepConverter(context, logger, creationErrorDetails);
                    var mbSolid = brepConverter.Process(
                        shellFactory.CreateBimShellData(item.Outer, false));
                
                    // A wrapper that is present but holds no native object counts as a failure,
                    // just like a null result.
                    if (mbSolid is null || mbSolid.IsNullNative)
                    {
                        return null;
                    }
                    // Runs only after both null checks have passed, so it always works on a real
                    // shell. It is not applied to the other brep paths in this method.
                    C3D.check_geometry_c.ResetSurfacesBoundingBoxes(mbSolid.GetShell(), true);
                    return mbSolid;
                }
                case IIfcExtrudedAreaSolidTapered ipItem:
                    return convExtrudedAreaSolidTapered(ipItem, creationErrorDetails);
                case IIfcExtrudedAreaSolid ipItem:
                    return ConvertExtrudedAreaSolid(ipItem, logger, creationErrorDetails);
                case IIfcRevolvedAreaSolidTapered ipItem:
                    return convRevolvedAreaSolidTapered(ipItem, creationErrorDetails);
                case IIfcRevolvedAreaSolid ipItem:
                    return convRevolvedAreaSolid(ipItem, creationErrorDetails);
                case IIfcSurfaceCurveSweptAreaSolid ipItem:
                    return convSurfaceCurveSweptAreaSolid(ipItem, creationErrorDetails);
                case IIfcFixedReferenceSweptAreaSolid ipItem:
                    return convFixedReferenceSweptAreaSolid(ipItem, creationErrorDetails);
                case IIfcSweptDiskSolidPolygonal ipItem:
                    return convSweptDiskSolid(ipItem, logger, creationErrorDetails);
                case IIfcSweptDiskSolid ipItem:
                    return convSweptDiskSolid(ipItem, logger, creationErrorDetails);
                case IIfcSectionedSpine ipItem:
                    return convSectionedSpine(ipItem, creationErrorDetails);
                case IIfcSectionedSolidHorizontal ipItem:
                    return ConvSectionedSolidHorizontal(ipItem, creationErrorDetails);
                // Triangulated face sets stop here with a warning and null. Nothing is added to
                // creationErrorDetails, so callers cannot tell this case from a silent mismatch.
                // IIfcPolygonalFaceSet is a sibling type, so the order of these two cases does not
                // matter.
                case IIfcTriangulatedFaceSet face:
                    logger.Warn("Creating opening geometry from triangulation currently is not supported");
                    return null;
                case IIfcPolygonalFaceSet ipItem:
                    return convPolygonalFaceSet(ipItem, context, geometricContext, logger, creationErrorDetails);
                case IIfcFaceBasedSurfaceModel item:
                    return convFaceBasedSurfaceModel(item, context, geometricContext, logger, creationErrorDetails);
                case IIfcShellBasedSurfaceModel item:
                    return convShellBasedSurfaceModel(item, context, geometricContext, logger, creationErrorDetails);
                case IIfcFacetedBrepWithVoids item:
                    return convFacetedBrepWithVoids(item, context, geometricContext, logger, creationErrorDetails);
                case IIfcFacetedBrep item:
                    // Faceted breps are always converted as polygonal. A bare connected face set
                    // instead asks IsFacetedShell whether every face is a plain poly-loop face.
                    return convConnectedFaceSet(item.Outer, context, geometricContext, true, logger, creationErrorDetails);
                case IIfcConnectedFaceSet ipItem:
                    return convConnectedFaceSet(ipItem, context, geometricContext, IsFacetedShell(ipItem), logger, creationErrorDetails);
            }

            // Reached only when no case matched. No error detail is recorded for an unrecognised
            // item type.
            return null;
        }

        /// <summary>
        /// Collapses a native vector of solids into one body. A single element is re-wrapped
        /// without any boolean work. Two or more are united in one UnionSolid call, and a non-OK
        /// status is recorded and yields null.
        /// </summary>
        private static SptrMbSolid? aggregateSolids(StdVectorSptrMbSolid solids, ICollection<Enum> creationErrorDetails)
        {
            if (solids.elem_count == 1)
                return new SptrMbSolid(solids.get_elem(0));

            MbSolid? resultSolid = null;
            // The native array built from the vector is disposed by the using declaration when the
            // method returns, on both the success and the failure path.
            using var solidsParr = solids.FromVector();
            var operStatus = C3D.action_solid_c.UnionSolid(solidsParr, NameMakerFactory.Create(), ref resultSolid);

            if (operStatus != MbResultType.mrOK)
            {
                creationErrorDetails.Add(operStatus);
                return null;
            }

            return new SptrMbSolid(resultSolid);
        }

        /// <summary>
        /// Runs the boolean operation, retrying with slightly rescaled copies of solid2 until one
        /// attempt succeeds. Each attempt scales the second operand about its own bounding-box
        /// centre, which can get the kernel past coincident faces. The first non-null result is
        /// returned, and null comes back only after all seven factors fail. A failing attempt may
        /// add a status to creationErrorDetails, so one call can leave up to seven entries even
        /// when it finally succeeds. lable is used only as the entity label in log messages.
        /// </summary>
        public static MbSolid? booleanOperationSolid(
            MbSolid? solid1,
            MbSolid? solid2,
            OperationType operation,
            ILog logger,
            int lable,
            ICollection<Enum> creationErrorDetails)
        {
            if (solid1 is null)
            {
                return null;
            }

            // Factors are tried in list order: the smallest perturbations first, then the unscaled
            // operand, then progressively larger growth and shrinkage up to one part in a
            // thousand.
            var offsets = new List<double> { 1.00001, 0.99999, 1, 1.0001, 0.9999, 1.001, 0.999 };

            foreach (var offset in offsets)
            {
                // The scaling is applied to the value returned by Duplicate, not to solid2, so one
                // pass's factor is not meant to carry into the next. If Duplicate yields no
                // MbSolid, that factor is skipped.
                var clonedSolid2 = solid2.Duplicate(null).AsMbSolid();

                if (clonedSolid2 is not null)
                {
                    // The gabarit is the axis-aligned bounding box, and its centre is the fixed
                    // point of the rescale.
                    var centerGabarit = new MbCube();
                    clonedSolid2.CalculateGabarit(centerGabarit);
                    var center = centerGabarit.Centre();
                    var m = new MbMatrix3D();
                    // ScaleAxes scales about the origin, so the Move below shifts the body back by
                    // center times (offset − 1). For offset 1.001 and a centre at (100, 0, 0),
                    // scaling moves the centre to (100.1, 0, 0), and the move of (−0.1, 0, 0)
                    // returns it to (100, 0, 0). The body is thus 0.1 % larger around its own
                    // centre.
                    m.ScaleAxes(offset);
                    clonedSolid2.Transform(m);
                    clonedSolid2.Move(new MbVector3D(-center.GetX() * (offset - 1), -center.GetY() * (offset - 1), -center.GetZ() * (offset - 1)));
                 
                    var result = booleanOperationSolidCore(solid1, clonedSolid2, operation, logger, lable, creationErrorDetails);
                    if (result is not null)
                    {
                        return result;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// One C3D boolean attempt. Some statuses are mapped to definite answers instead of
        /// failures: an empty result becomes an empty-shell solid, and no intersection means solid1
        /// itself for a difference or an empty solid for an intersection. A non-null return from
        /// any of these stops the retry loop in booleanOperationSolid. Any other non-OK status is
        /// logged and recorded and returns null, which makes the caller try the next scale factor.
        /// </summary>
        private static MbSolid? booleanOperationSolidCore(
            MbSolid? solid1,
            MbSolid? solid2,
            OperationType operation,
            ILog logger,
            int lable,
            ICollection<Enum> creationErrorDetails)
        {
            if (solid1 is null)
            {
                return null;
            }
            MbBooleanFlags flags = new MbBooleanFlags();
            bool isClosed1 = solid1.IsClosed();
            bool isClosed2 = solid2.IsClosed();
            // The closed-solid mode of the boolean flags is enabled only when both operands report
            // IsClosed. An open operand switches the kernel to its open-shell handling.
            flags.InitBoolean(isClosed1 && isClosed2, true);

            var nameMaker = NameMakerFactory.Create();
            var paramBoolOper = new MbBooleanOperationParams(operation, flags, nameMaker, null);

            SptrMbSolid result = new SptrMbSolid();
            // Both operands are passed with the st_Duplicate copy mode, and the result is
            // delivered through the shared pointer.
            MbResultType status = C3D.action_solid_c.BooleanResult(solid1.ToPointer(), MbeCopyMode.st_Duplicate, solid2.ToPointer(),
                MbeCopyMode.st_Duplicate, paramBoolOper, result);

            if (status == MbResultType.mrSolidIsEmpty)
            {
                return new MbSolid(new MbFaceShell());
            }
            // A union with no intersection does not enter either branch. It falls through to the
            // generic non-OK check below, so it is logged, recorded and returns null.
            if (status == MbResultType.mrNoIntersect)
            {
                if (operation == OperationType.DifferenceSolid)
                {
                    return solid1;
                }

                if (operation == OperationType.IntersectionSolid)
                {
                    return new MbSolid(new MbFaceShell());
                }
            }

            if (status != MbResultType.mrOK)
            {
                logger.Error($"MbSolid for entity={lable} is not created, status = {status}");
                creationErrorDetails.Add(status);
                return null;
            }

            var resultSolid = result.FromPointer();
            // A result whose closure differs from solid1's closure is rejected without recording a
            // status. For example, a closed solid1 that yields an open body returns null, and the
            // caller moves on to the next scale factor.
            bool isResultClosed = C3D.check_geometry_c.CheckSolidClosure(resultSolid);

            if (isResultClosed != isClosed1)
            {
                return null;
            }

            return resultSolid;
        }

        /// <summary>
        /// Converts an IfcBooleanResult by recursing into convSolid for the first operand, then
        /// either clipping it by a half-space or converting the second operand and running
        /// booleanOperationSolid. If the first operand fails, the second is never converted.
        /// </summary>
        private static MbSolid? convBooleanResult(IIfcBooleanResult? ipItem, BimParsingContext context, IIfcGeometricRepresentationContext geometricContext, ILog logger, ICollection<Enum> creationErrorDetails)
        {
            var solid1 = convSolid(ipItem.FirstOperand as IIfcRepresentationItem, context, geometricContext, logger, creationErrorDetails);
            if (solid1 is null)
            {
                return null;
            }

            // The half-space test comes before any conversion of the second operand, because
            // convSolid has no half-space case and would return null for it.
            var halfSpace = ipItem.SecondOperand as IIfcHalfSpaceSolid;

            if (halfSpace is not null)
            {
                // Only DIFFERENCE is meaningful for half-space operands. Other operators are
                // logged as a warning, but the clip below still runs as if the operator were a
                // difference.
                if (ipItem.Operator != IfcBooleanOperator.DIFFERENCE)
                {
                    logger.Warn(
                        $"Warning processing entity {ipItem.EntityLabel}, operations on IfcHalfSpaceSolid other than difference are not supported");
                }

                // The precision is taken from the half-space item within the geometric context,
                // not from the first operand.
                var precision = C3DHelpers.GetPrecisionForGeometricItem(halfSpace, geometricContext);
                return IfcBooleanCompound.ClipHalfSpaceSolid(solid1, halfSpace, precision, logger, creationErrorDetails);
            }

            var solid2 = convSolid(ipItem.SecondOperand as IIfcRepresentationItem, context, geometricContext, logger, creationErrorDetails);
            if (solid2 is null)
            {
                // At this point solid2 is null, so a failed second operand discards the already
                // built solid1 and the whole boolean result is null.
                return solid2;
            }

            // An operator outside the three IFC values maps to NoneSolidOperatopn, which is still
            // passed to the kernel.
            OperationType booleanOperator =
                ipItem.Operator switch
                {
                    IfcBooleanOperator.UNION => OperationType.UniteSolid,
                    IfcBooleanOperator.INTERSECTION => OperationType.IntersectionSolid,
                    IfcBooleanOperator.DIFFERENCE => OperationType.DifferenceSolid,
                    _ => OperationType.NoneSolidOperatopn,
                };

            return booleanOperationSolid(solid1, solid2, booleanOperator, logger, ipItem.EntityLabel, creationErrorDetails);
        }

        /// <summary>
        /// The box's Corner becomes the origin of a default-oriented placement, and IfcCsgConverter
        /// supplies the extents.
        /// </summary>
        private static MbSolid? convBoundingBox(IIfcBoundingBox? ipItem, ICollection<Enum> creationErrorDetails)
        {
            var position = new MbPlacement3D(
                IfcGeometryPrimitivesConverter.convPoint3D(ipItem.Corner));

            return IfcCsgConverter.convBoundingBox(ipItem, position, creationErrorDetails);
        }

        private static MbSolid? convCsgPrimitive3D(IIfcCsgPrimitive3D? ipItem, ICollection<Enum> creationErrorDetails)
        {
            return IfcCsgConverter.convCsg(ipItem, creationErrorDetails);
        }

        /// <summary>
        /// The CSG tree root may be a boolean result or a CSG primitive; any other root yields
        /// null. A clipping result at the root matches IIfcBooleanResult here and so goes through
        /// convBooleanResult, not through the IfcBooleanCompound path used by convSolid.
        /// </summary>
        private static MbSolid? convCsgSolid(IIfcCsgSolid? ipItem, BimParsingContext context, IIfcGeometricRepresentationContext geometricContext,ILog logger, ICollection<Enum> creationErrorDetails)
        {
            var expr = ipItem.TreeRootExpression;
            if (expr is IIfcBooleanResult)
            {
                return convBooleanResult((IIfcBooleanResult)expr, context, geometricContext, logger, creationErrorDetails);
            }
            if (expr is IIfcCsgPrimitive3D)
            {
                return convCsgPrimitive3D((IIfcCsgPrimitive3D)expr, creationErrorDetails);
            }

            return null;
        }

        /// <summary>
        /// Builds one merged solid from a geometric set. Surfaces are wrapped as single-face
        /// solids, other representation items recurse through convSolid, and elements that convert
        /// to null are dropped without a record. An empty result list gives null, and otherwise
        /// GetMergedSolid joins the pieces.
        /// </summary>
        private static MbSolid? convGeometricSet(IIfcGeometricSet? ipItem, BimParsingContext context, IIfcGeometricRepresentationContext geometricContext, ILog logger, ICollection<Enum> creationErrorDetails)
        {
            var resultSolids = new List<MbSolid>();

            foreach (var item in ipItem.Elements)
            {
                MbSolid? solid = null;
                if (item is IIfcSurface ifcSurface)
                {
                    // The surface is converted with a null second argument, and the face is built
                    // with the true flag before being turned into an open single-face solid.
                    var surface = IfcSurfaceConverter.convSurface(ifcSurface, null);
                    if (surface is not null)
                    {
                        solid = IfcHelpers.CreateSolidFromFace(new MbFace(surface, true), false);
                    }
                }
                else if (item is IIfcCurve)
                {
                    // A curve element aborts the whole conversion with NotSupportedException.
                    // Nothing in this class catches it, so it escapes convSolid to its caller
                    // instead of producing null.
                    throw new NotSupportedException();
                }
                else if (item is IIfcRepresentationItem representationItem)
                {
                    solid = convSolid(representationItem, context, geometricContext, logger, creationErrorDetails);
                }

                if (solid is not null)
                {
                    resultSolids.Add(solid);
                }
            }

            if (!resultSolids.Any())
            {
                return null;
            }

            return IfcHelpers.GetMergedSolid(resultSolids, false, creationErrorDetails);
        }

        /// <summary>
        /// Builds a tapered revolution as a loft between the start and end profiles along an arc
        /// about the IFC axis. Both profiles must consist of exactly one curve, and only their
        /// first contours are lofted. The guide trajectory has two placements: Position, and
        /// Position rotated by the sweep angle.
        /// </summary>
        private static MbSolid? convRevolvedAreaSolidTapered(IIfcRevolvedAreaSolidTapered? ipItem, ICollection<Enum> creationErrorDetails)
        {
            // A missing Position returns null without an error detail, because the trajectory is
            // anchored at Position.
            if (ipItem.Position is null)
            {
                return null;
            }

            var angleConversionFactor = ipItem.Model.ModelFactors.AngleToRadiansConversionFactor;

            //profile
            var startPosition = new MbPlacement3D();
            startPosition.Init();
            var startProfile = IfcProfileConverter.convProfile(ipItem.SweptArea, startPosition, null);

            // A profile with more than one curve, for example one with an inner hole, is rejected
            // with null and no error detail.
            if (startProfile is null || startProfile.CurvesCount() != 1)
            {
                return null;
            }

            //endprofile
            var endPosition = new MbPlacement3D();
            endPosition.Init();
            var endProfile = IfcProfileConverter.convProfile(ipItem.EndSweptArea, endPosition, null);

            if (endProfile is null || endProfile.CurvesCount() != 1)
            {
                return null;
            }

            var contours = C3DHelpers.GetContourVector();
            contours.push_back(startProfile.GetContours().get_elem(0));
            contours.push_back(endProfile.GetContours().get_elem(0));

            var position = IfcGeometryPrimitivesConverter.convPlacement3D(ipItem.Position);
            var loc = IfcGeometryPrimitivesConverter.convPoint3D(ipItem.Axis.Location);
            // The angle is converted with the model's angle factor and capped at one full turn. In
            // a degree-based model a value of 400 becomes about 6.98 rad and is capped to 2π.
            // Negative angles are not clamped.
            var angle = (double)ipItem.Angle * angleConversionFactor;
            if (angle > Constants.TwoPi)
            {
                angle = Constants.TwoPi;
            }

            var pDim = IfcGeometryPrimitivesConverter.convDirection3D(ipItem.Axis.Axis);
            var axis = new MbAxis3D(loc, pDim);

            // The axis direction is passed through position.GetVectorFrom and written back onto
            // the axis, while the location loc is used exactly as read from the model.
            var Z = axis.GetAxisZ();
            position.GetVectorFrom(Z);
            axis.SetAxisZ(Z);

            var sweepedPlacement = new MbPlacement3D(position);
            sweepedPlacement.Rotate(axis, angle);

            var baseTrajectory = C3DHelpers.GetPlacement3DVector();
            baseTrajectory.push_back(position);
            baseTrajectory.push_back(sweepedPlacement);

            // The arc is built from the centre loc and two points: Position's origin and that
            // origin rotated a quarter turn about the axis. The two points fix the arc's plane and
            // radius, and angle sets its span.
            MbCartPoint3D org1 = position.GetOrigin();
            MbCartPoint3D org2 = new MbCartPoint3D(org1);
            org2.Rotate(axis, IfcGeometryPrimitivesConverter.M_PI_half);
            var arcPoints = C3DHelpers.GetPointArray3D(2);
            arcPoints.push_back(org1);
            arcPoints.push_back(org2);

            MbCurve3D? pBottomArc = null;
            double par1 = 0.0, par2 = 0.0;
            var arcStatus = C3D.action_curve3d_c.Arc(loc, arcPoints, false, angle, out par1, out par2, out pBottomArc);

            if ((arcStatus != MbResultType.mrOK) || (pBottomArc is null))
            {
                creationErrorDetails.Add(arcStatus);
                return null;
            }

            var lofted = C3DHelpers.ConstructLoftedParams(baseTrajectory, contours, pBottomArc, 0, 0, false);
            var res = new SptrMbSolid();
            var outStatus = C3D.action_solid_c.LoftedSolid(lofted, res);

            // A non-closed loft result is accepted as well as mrOK, so open tapered revolutions
            // are still returned.
            if ((outStatus == MbResultType.mrOK) || ((outStatus == MbResultType.mrOperationProduceNonClosedResult) && (res is not null)))
            {
                return res.FromPointer();
            }
            else
            {
                creationErrorDetails.Add(outStatus);
                return null;
            }
        }

        /// <summary>
        /// Builds a full revolution in local coordinates: the profile is made in an identity
        /// placement, revolved about the IFC Axis by the converted angle, then moved by Position.
        /// The profile converter receives the revolution's swept sides before the profile is built.
        /// </summary>
        private static MbSolid? convRevolvedAreaSolid(IIfcRevolvedAreaSolid? ipItem, ICollection<Enum> creationErrorDetails)
        {
            var angleConversionFactor = ipItem.Model.ModelFactors.AngleToRadiansConversionFactor;

            //profile
            var position = new MbPlacement3D();
            position.Init();

            var revolve = new RevolutionValues(
                (double)ipItem.Angle.Value * angleConversionFactor);

            var profile = IfcProfileConverter.convProfile(ipItem.SweptArea, position, revolve.GetSweptValuesAndSides());
            if (profile is null)
            {
                return null;
            }

            var sweeping_nm = NameMakerFactory.Create();
            // The C3D revolution call takes both the main name maker and an array of name makers,
            // so the same maker is placed in a one-element array.
            var names = C3DHelpers.GetNameMakerArrayUnsafe(1);
            names.Add(sweeping_nm);
            MbSolid? sweeping_solid = null;
            var status = C3D.action_solid_c.RevolutionSolid(profile,
                IfcGeometryPrimitivesConverter.convAxis3D(ipItem.Axis), revolve,
                sweeping_nm, names, out sweeping_solid);

            if (status != MbResultType.mrOK)
            {
                creationErrorDetails.Add(status);
                return null;
            }

            // Position is optional here. When it is absent, the solid stays in the coordinates of
            // the profile and axis.
            if (ipItem.Position is not null)
            {
                var tmpMatrix = new MbMatrix3D();
                IfcGeometryPrimitivesConverter.convPlacement3D(ipItem.Position).GetMatrixFrom(tmpMatrix);

                sweeping_solid.Transform(tmpMatrix);
            }

            return sweeping_solid;
        }

        /// <summary>
        /// Extrudes the swept-area profile along ExtrudedDirection by Depth, then applies Position.
        /// Error paths log the entity label. Only the kernel failure also records its status; an
        /// empty depth or a failed profile just logs and returns null.
        /// </summary>
        public static MbSolid? ConvertExtrudedAreaSolid(
            IIfcExtrudedAreaSolid extrudedAreaSolid,
            ILog logger,
            ICollection<Enum> creationErrorDetails)
        {
            MbSolid? resSolid = null;

            var depth = (double)extrudedAreaSolid.Depth.Value;
            // double.Epsilon is the smallest positive double, so only a depth of exactly zero or a
            // subnormal value is rejected. A depth of 1e−9 passes this check.
            if (Math.Abs(depth) < double.Epsilon)
            {
                logger.Error($"IIfcExtrudedAreaSolid for entity={extrudedAreaSolid.EntityLabel} is not created, depth is too small={depth}");
                return null;
            }

            var placement = new MbPlacement3D();
            placement.Init();

            var extrusionDir = IfcGeometryPrimitivesConverter.convDirection3D(
                extrudedAreaSolid.ExtrudedDirection);
            // The placement is an identity placement whose vector is taken from the extrusion
            // direction before the profile is built in it.
            placement.GetVectorFrom(extrusionDir);

            var extrude = new ExtrusionValues();

            var profile = IfcProfileConverter.convProfile(
                extrudedAreaSolid.SweptArea, placement, extrude.GetSweptValuesAndSides());
            if (profile is null)
            {
                logger.Error($"IIfcProfileDef for entity={extrudedAreaSolid.EntityLabel} is not created");
                return null;
            }

            // The depth is filled into the extrusion values only after the profile has been built,
            // although the same object's swept sides were already given to convProfile.
            C3DHelpers.FillExtrusionValues(extrude, (double)extrudedAreaSolid.Depth.Value);

            var nm = NameMakerFactory.Create();
            var nmNames = C3DHelpers.GetNameMakerArrayUnsafe(0);
            nmNames.Add(nm);
            // The two null arguments are the optional surfaces, and false is a flag of the
            // extrusion call. resSolid is filled by reference only on success.
            var status = C3D.action_solid_c.ExtrusionSolid(profile, extrusionDir, null, null, false, extrude, nm, nmNames, ref resSolid);

            if (status != MbResultType.mrOK)
            {
                logger.Error($"MbSolid for entity={extrudedAreaSolid.EntityLabel} is not created, status = {status}");
                creationErrorDetails.Add(status);
                return null;
            }

            if (extrudedAreaSolid.Position is not null)
            {
                var pl = IfcGeometryPrimitivesConverter.convPlacement3D(extrudedAreaSolid.Position);
                var m = new MbMatrix3D();
                pl.GetMatrixFrom(m);
                resSolid.Transform(m);
            }

            return resSolid;
        }

        /// <summary>
        /// Lofts the cross-sections along the spine curve. The loop runs over CrossSectionPositions
        /// and reads CrossSections at the same index, so the two lists are expected to have the
        /// same length. Only the first contour of each profile is used, so inner holes are not
        /// lofted. Any profile that fails or yields no contours makes the whole result null with no
        /// error detail.
        /// </summary>
        private static MbSolid? convSectionedSpine(IIfcSectionedSpine? ipItem, ICollection<Enum> creationErrorDetails)
        {
            var startPlacements = C3DHelpers.GetPlacement3DVector();
            var contours = C3DHelpers.GetContourVector();
            // Holds each profile and its first contour, so those wrappers stay referenced until
            // LoftedSolid runs, as the GC.KeepAlive calls do in the swept-disk path.
            var helpers = new List<object>();

            for (var i = 0; i < ipItem.CrossSectionPositions.Count; ++i)
            {
                startPlacements.push_back(IfcGeometryPrimitivesConverter.convPlacement3D(ipItem.CrossSectionPositions[i]));
                var sweptData = IfcProfileConverter.convProfile(ipItem.CrossSections[i], new MbPlacement3D(), null);
                if (sweptData is null)
                {
                    return null;
                }

                helpers.Add(sweptData);

                var profileContours = sweptData.GetContours();
                if (profileContours.elem_count == 0)
                {
                    return null;
                }

                var contour = profileContours.get_elem(0);
                contours.push_back(contour);
                helpers.Add(contour);
            }

            var spineCurve = IfcSurfaceCurveConverter.convCurve3D(ipItem.SpineCurve);
            if (spineCurve is null)
            {
                return null;
            }

            // Unlike the horizontal sectioned solid, this loft is guided by the converted spine
            // curve.
            var arrayParams = C3DHelpers.ConstructLoftedParams(startPlacements, contours, spineCurve);

            var solidPointer = new SptrMbSolid();
            var lastStatus = C3D.action_solid_c.LoftedSolid(arrayParams, solidPointer);

            if ((lastStatus == MbResultType.mrOK) || ((lastStatus == MbResultType.mrOperationProduceNonClosedResult) && (solidPointer is not null)))
            {
                return solidPointer.FromPointer();
            }
            else
            {
                creationErrorDetails.Add(lastStatus);
                return null;
            }
        }

        /// <summary>
        /// Lofts profiles placed along a horizontal directrix. Each DistanceAlong is turned into a
        /// curve parameter, offsets give the section point, the curve's binormal and tangent orient
        /// the placement, and every contour of every profile is added. The loft runs without a
        /// guide curve, relying on the placements alone.
        /// </summary>
        private static MbSolid? ConvSectionedSolidHorizontal(IIfcSectionedSolidHorizontal? ipItem, ICollection<Enum> creationErrorDetails)
        {
            var directrixCurve = IfcCurve3DConverter.convCurve3D(ipItem.Directrix);
            if (directrixCurve is null)
            {
                return null;
            }

            var compCurve = directrixCurve.AsMbContour3D();
            // A contour whose segments connect within 0.01 is replaced by its NURBS form, giving
            // one smooth parameterisation for the evaluations below.
            if (compCurve is not null && compCurve.CheckConnection(0.01))
            {
                directrixCurve = directrixCurve.NurbsCurve();
            }

            // The ratio of parameter length to metric length turns a distance along the curve into
            // a parameter. For a curve whose parameter span is 2 over a length of 100 m, the ratio
            // is 0.02, so DistanceAlong 50 maps to parameter 1.
            var lengthRatio = directrixCurve.GetParamLength() / directrixCurve.CalculateMetricLength();

            // Projection onto a default placement plane gives the plan-view curve, with its own
            // ratio for distances measured horizontally. It falls back to 1 when there is no
            // projection.
            var projVert = directrixCurve.GetProjection(new MbPlacement3D(), 1);
            var vertLengthRatio = projVert is not null ? projVert.GetParamLength() / projVert.CalculateMetricLength() : 1;

            var startPlacements = C3DHelpers.GetPlacement3DVector();
            var contours = C3DHelpers.GetContourVector();

            for (var i = 0; i < ipItem.CrossSectionPositions.Count; ++i)
            {
                var profile = ipItem.CrossSections[i];
                var position = ipItem.CrossSectionPositions[i];

                MbCartPoint3D pos = new MbCartPoint3D();
                double param = 0;

                // When distances are measured along the horizontal, the point comes from the plan
                // curve with z set to 0. The vertical offset is then added along global Z and the
                // lateral offset along negative global Y.
                if (position.AlongHorizontal.HasValue && (bool)position.AlongHorizontal.Value)
                {
                    if (projVert is not null)
                    {
                        param = (double)position.DistanceAlong.Value * vertLengthRatio;
                        var projVertCurvePos = new MbCartPoint();
                        projVert.PointOn(ref param, projVertCurvePos);
                        pos.Init(projVertCurvePos.GetX(), projVertCurvePos.GetY(), 0);

                        if (position.OffsetVertical.HasValue)
                        {
                            pos.Move(0, 0, (double)position.OffsetVertical.Value);
                        }

                        if (position.OffsetLateral.HasValue)
                        {
                            pos.Move(0, (double)-position.OffsetLateral.Value, 0);
                        }
                    }
                }

                // This path applies when distances are measured along the 3D curve, or when no
                // plan projection exists. A lateral offset moves the point against the binormal
                // and a vertical offset moves it along the principal normal, both normalised. For
                // example, a lateral offset of 2 moves the point 2 units along −binormal.
                if (!(position.AlongHorizontal.HasValue && (bool)position.AlongHorizontal.Value && projVert is not null))
                {
                    param = (double)position.DistanceAlong.Value * lengthRatio;
                    directrixCurve.PointOn(ref param, pos);

                    if (position.OffsetLateral.HasValue)
                    {
                        var xyDir = new MbVector3D();
                        directrixCurve.BNormal(ref param, xyDir);
                        xyDir.Normalize();
                        var xyDirInv = new MbVector3D(-xyDir.GetX(), -xyDir.GetY(), -xyDir.GetZ());
                        pos.Move(xyDirInv.Multiplication((double)position.OffsetLateral.Value));
                    }

                    if (position.OffsetVertical.HasValue)
                    {
                        var verDir = new MbVector3D();
                        directrixCurve.Normal(ref param, verDir);
                        verDir.Normalize();

                        pos.Move(verDir.Multiplication((double)position.OffsetVertical.Value));
                    }
                }

                // The negated binormal becomes the section's reference direction in both placement
                // forms.
                var posNorm = new MbVector3D();
                directrixCurve.BNormal(ref param, posNorm);
                posNorm.Normalize();
                posNorm.Invert();
                // Vertical sections pair that direction with global Z. Otherwise the placement
                // uses the tangent and the negated binormal at the same parameter.
                // FixedAxisVertical must carry a value, because it is read with .Value.
                if ((bool)ipItem.FixedAxisVertical.Value)
                {
                    startPlacements.push_back(new MbPlacement3D(posNorm, new MbVector3D(0, 0, 1), pos));
                }
                else
                {
                    var tangent = new MbVector3D();
                    directrixCurve.Tangent(ref param, tangent);

                    var pl = new MbPlacement3D();
                    pl.Init(pos, tangent, posNorm, false);
                    startPlacements.push_back(pl);
                }

                var sweptData = IfcProfileConverter.convProfile(profile, new MbPlacement3D(), null);

                if (sweptData is null)
                {
                    return null;
                }

                var profileContours = sweptData.GetContours();
                if (profileContours.elem_count == 0)
                {
                    return null;
                }

                // All contours of a profile are appended, so a profile with a hole adds two
                // contours for one placement and contours can outnumber startPlacements.
                for (ulong j = 0; j < profileContours.elem_count; ++j)
                {
                    contours.push_back(profileContours.get_elem(j));
                }
            }

            var arrayParams = C3DHelpers.ConstructLoftedParams(startPlacements, contours, null);

            var solidPointer = new SptrMbSolid();
            var lastStatus = C3D.action_solid_c.LoftedSolid(arrayParams, solidPointer);

            if (lastStatus == MbResultType.mrOK || (lastStatus ==
                    MbResultType.mrOperationProduceNonClosedResult && solidPointer is not null))
            {
                return solidPointer.FromPointer();
            }

            creationErrorDetails.Add(lastStatus);
            return null;
        }

        /// <summary>
        /// Converts a swept disk's directrix and trims it only when both StartParam and EndParam
        /// are present. The trim converter uses the model's angle factor, so angular parameters are
        /// converted before Trim maps them onto the curve.
        /// </summary>
        private static MbCurve3D? convSweptDiskSolidDirection(IIfcSweptDiskSolid ipItem)
        {
            var curve = IfcSurfaceCurveConverter.convCurve3D(ipItem.Directrix);

            if (curve is null)
            {
                return null;
            }

            if (ipItem.StartParam is not null && ipItem.EndParam is not null)
            {
                var angleConversionFactor = ipItem.Model.ModelFactors.AngleToRadiansConversionFactor;
                var trimmConverter = new BimTrimParamConverter(angleConversionFactor);

                trimmConverter.SetTrimm((double)ipItem.StartParam.Value);
                var start = trimmConverter.Trim(curve);
                trimmConverter.SetTrimm((double)ipItem.EndParam.Value);
                var end = trimmConverter.Trim(curve);

                return curve.Trimmed(start, end, 1, false);
            }

            return curve;
        }

        /// <summary>
        /// Sweeps a circle of Radius along the directrix. A positive InnerRadius gives a tube wall
        /// of radius − inner, and otherwise the disk is solid (wall 0). For Radius 0.05 and
        /// InnerRadius 0.04 the wall is 0.01. If the sweep fails and the curve is a connected
        /// contour, one retry is made on its NURBS form.
        /// </summary>
        private static MbSolid? convSweptDiskSolid(IIfcSweptDiskSolid ipItem, ILog logger,
            ICollection<Enum> creationErrorDetails)
        {
            var outerRadius = ipItem.Radius;
            double radius = (double)outerRadius.Value;
            double inner = (double)(ipItem.InnerRadius ?? 0);

            // An inner radius larger than the outer one is logged and returns null without an
            // error detail. Equal radii pass this check.
            if (inner > radius)
            {
                logger.Error(
                    $"Can't create solid for SweptDisk {ipItem.EntityLabel}, inner {inner}, outer {radius}");
                return null;
            }

            double wall = inner > 0 ? radius - inner : 0;

            var ifcCurve = IfcSurfaceCurveConverter.convCurve3D(ipItem.Directrix);
            if (ifcCurve is null)
            {
                return null;
            }

            MbCurve3D? curve = null;
            // Bounded directrices are used as converted and their StartParam and EndParam are not
            // applied. Only unbounded curves are trimmed here.
            if (ipItem.Directrix is IIfcBoundedCurve)
            {
                curve = ifcCurve;
            }
            else
            {
                if (ipItem.StartParam is not null && ipItem.EndParam is not null)
                {
                    var trimmConverter = new BimTrimParamConverter(ipItem.Model.ModelFactors.AngleToRadiansConversionFactor);
                    trimmConverter.SetTrimm((double)ipItem.StartParam.Value);
                    var tMin = trimmConverter.Trim(ifcCurve);
                    trimmConverter.SetTrimm((double)ipItem.EndParam.Value);
                    var tMax = trimmConverter.Trim(ifcCurve);

                    // Nearly equal trim parameters are widened to 1e−4 around their midpoint, so
                    // Trimmed gets a non-empty range. For tMin = tMax = 2 the range becomes
                    // 1.99995 to 2.00005.
                    if (Math.Abs(tMax - tMin) < 0.0001)
                    {
                        double mid = (tMin + tMax) / 2;
                        tMin = mid - 0.00005;
                        tMax = mid + 0.00005;
                    }

                    curve = ifcCurve.Trimmed(tMin, tMax, 1, false);
                }

                // Curve parameters are missed
                if (curve is null)
                {
                    curve = ifcCurve;
                }
            }

            var cLength = curve.CalculateMetricLength();
            MbMatrix3D? reverseTransform = null;
            // Very short curves are scaled up before sweeping and scaled back afterwards. coef is
            // chosen so that the scaled length just exceeds 1e−4. For a length of 2e−5, coef =
            // 5.000001, and radius and wall are multiplied by the same factor. The curve object
            // itself is transformed in place.
            if (cLength < 0.0001)
            {
                var coef = 0.0001 / cLength + 0.000001;
                var coefMatrix = new MbMatrix3D();
                coefMatrix.ScaleAxes(coef);
                reverseTransform = new MbMatrix3D();
                // reverseTransform is filled from coefMatrix by Div and is applied to the finished
                // solid to return it to model scale.
                coefMatrix.Div(reverseTransform);
                wall *= coef;
                radius *= coef;
                curve.GetMbSpaceItem().Transform(coefMatrix);
            }

            // calc swept data
            var p = curve.GetLimitPoint(1);
            var localSysPath = new MbPlacement3D();
            localSysPath.SetOrigin(p);
            var swepeData = GetCircleProfile(radius, localSysPath);

            var evParams = C3DHelpers.ConstructEvalutionShellParams(0, wall, true, false, false, true);

            MbSnameMaker nm = NameMakerFactory.Create();
            var name = C3DHelpers.GetNameMakerArrayUnsafe(0);
            name.Add(nm);

            MbSnameMaker bottomNm = NameMakerFactory.Create();
            MbSnameMaker topNm = NameMakerFactory.Create();

            // construct parameters
            var param = new MbEvolutionShellParams(
                swepeData,
                curve,
                evParams,
                bottomNm,
                name,
                topNm);
            // construct 3D solids
            var sweepingSolidPointer = new SptrMbSolid();
            var curRes = C3D.action_solid_c.EvolutionShell(param, sweepingSolidPointer);

            // These wrappers are passed to the native sweep only through param. KeepAlive stops
            // them from being collected before EvolutionShell has returned.
            GC.KeepAlive(evParams);
            GC.KeepAlive(topNm);
            GC.KeepAlive(bottomNm);

            if (curRes == MbResultType.mrOK || (curRes == MbResultType.mrOperationProduceNonClosedResult && sweepingSolidPointer is not null))
            {
                var res = sweepingSolidPointer.FromPointer();
                if (reverseTransform is not null)
                {
                    res.Transform(reverseTransform);
                }
                return res;
            }

            // The first failure is recorded even when the NURBS retry below then succeeds.
            creationErrorDetails.Add(curRes);

            var compCurve = curve.AsMbContour3D();
            if (compCurve is not null && compCurve.CheckConnection(0.01))
            {
                curve = curve.NurbsCurve();
                var evParams2 = C3DHelpers.ConstructEvalutionShellParams(0, wall, true, false, false, true);

                MbSnameMaker nm2 = NameMakerFactory.Create();
                var name2 = C3DHelpers.GetNameMakerArrayUnsafe(0);
                name2.Add(nm2);

                MbEvolutionShellParams param2 = new MbEvolutionShellParams(swepeData, curve, evParams2,
                    NameMakerFactory.Create(), name2, NameMakerFactory.Create());

                // construct 3D solids
                var sweepingSolidPointer2 = new SptrMbSolid();
                var curRes2 = C3D.action_solid_c.EvolutionShell(param2, sweepingSolidPointer2);

                // The retry accepts only mrOK, whereas the first attempt also accepted a
                // non-closed result.
                if (curRes2 == MbResultType.mrOK)
                {
                    var res = sweepingSolidPointer2.FromPointer();
                    if (reverseTransform is not null)
                    {
                        res.Transform(reverseTransform);
                    }
                    return res;
                }

                creationErrorDetails.Add(curRes2);
            }
            return null;
        }

        /// <summary>
        /// Builds the swept-disk profile as a closed contour containing one full circle of the
        /// given radius, placed at iPosition.
        /// </summary>
        private static MbSweptData GetCircleProfile(double radius, MbPlacement3D iPosition)
        {
            var arc = new MbArc(radius);

            var swept = new MbContour();
            swept.InitClosed(true);
            swept.AddSegment(arc.GetMbCurve());

            return new MbSweptData(iPosition, swept);
        }

        /// <summary>
        /// Detects one specific data pattern: the directrix is a trimmed curve on a circle, and it
        /// is the same entity, by EntityLabel, as the curve of the open profile that the reference
        /// surface extrudes. In that case the directrix is rebuilt as a 3D arc from its 2D
        /// conversion at a global placement, and true is returned so the caller can take the
        /// special path.
        /// </summary>
        private static bool IsBrokenIfcSurfaceCurveSweptAreaSolidSpecialCase(
            IIfcSurfaceCurveSweptAreaSolid ifcSurfaceCurveSweptAreaSolid,
            out MbCurve3D? speciallyProcessedDirectrix)
        {
            speciallyProcessedDirectrix = null;

            if (ifcSurfaceCurveSweptAreaSolid.Directrix is not IIfcTrimmedCurve ifcTrimmedCurve)
            {
                return false;
            }

            if (ifcSurfaceCurveSweptAreaSolid.ReferenceSurface
                    is not IIfcSurfaceOfLinearExtrusion ifcSurfaceOfLinearExtrusion
                || ifcSurfaceOfLinearExtrusion
                    .SweptCurve
                    is not IIfcArbitraryOpenProfileDef ifcArbitraryOpenProfileDef
                || ifcArbitraryOpenProfileDef.Curve is not IIfcTrimmedCurve ifcTrimmedCurveRepeated)
            {
                return false;
            }

            if (ifcTrimmedCurve.EntityLabel == ifcTrimmedCurveRepeated.EntityLabel
                && ifcTrimmedCurve.BasisCurve is IIfcCircle)
            {
                var curve2D = IfcCurve2DConverter.convCurve2D(ifcTrimmedCurve);
                var arc2D = MbArc.CreateByNative(curve2D.GetMbPlaneItem().Downcast(CstTypes.c3_plane), curve2D);
                var globalPlacement = new MbPlacement3D();
                speciallyProcessedDirectrix = new MbArc3D(arc2D, globalPlacement).AsMbCurve3D();
                return true;
            }

            return false;
        }

        /// <summary>
        /// Sweeps SweptArea along a directrix that lies on ReferenceSurface. The directrix comes
        /// from the special case, from a 3D conversion, or from a 2D curve mapped onto the surface;
        /// any other dimension returns null. The profile is placed at the start parameter with the
        /// curve tangent and a surface-derived normal, swept by EvolutionShell, and then moved by
        /// Position.
        /// </summary>
        private static MbSolid? convSurfaceCurveSweptAreaSolid(IIfcSurfaceCurveSweptAreaSolid? ipItem,
            ICollection<Enum> creationErrorDetails)
        {
            var surface = IfcSurfaceCurveConverter.convSurfaceC(ipItem.ReferenceSurface);
            if (surface is null)
            {
                return null;
            }

            var surfaceCurveDim = IfcSurfaceConverter.getIfcCurveDim(ipItem.Directrix);
            MbCurve3D? curve = null;
            var isBroken = IsBrokenIfcSurfaceCurveSweptAreaSolidSpecialCase(ipItem, out curve);
            if (isBroken)
            {
                // The special case is recorded as an error detail even though conversion continues
                // with the rebuilt arc.
                creationErrorDetails.Add(PilotSpecialErrorCodes.IfcSurfaceCurveSweptAreaSolidBrokenData);
            }
            else if (surfaceCurveDim == 3)
            {
                curve = IfcSurfaceCurveConverter.convCurve3D(ipItem.Directrix);
            }
            else if (surfaceCurveDim == 2)
            {
                curve = IfcSurfaceCurveConverter.getCurveOnSurface(ipItem.Directrix, surface);
            }
            else
            {
                return null;
            }

            if (curve is null)
            {
                return null;
            }

            var tMin = curve.GetTMin();
            var angleConversionFactor = ipItem.Model.ModelFactors.AngleToRadiansConversionFactor;
            var trimmConverter = new BimTrimParamConverter(angleConversionFactor);
            // A missing StartParam falls back to the curve's own TMin. The trim converter then
            // maps the value, applying the angle factor where the curve needs it.
            trimmConverter.SetTrimm(ipItem.StartParam.HasValue ? (double)ipItem.StartParam.Value : tMin);
            var param = trimmConverter.Trim(curve);

            var pCrCurve = curve;
            var cContour = pCrCurve.AsMbContour3D();
            if (cContour is not null && cContour.CheckConnection(0.01))
            {
                pCrCurve = pCrCurve.NurbsCurve();
            }

            var par = param;
            var pointOnProfile = pCrCurve.PointOn(ref par);

            var directionCurve = new MbVector3D();
            // par is reset from param before each evaluation because it is passed by ref and the
            // previous call may have changed it.
            par = param;
            pCrCurve.Tangent(ref par, directionCurve);

            var directionSurface = new MbVector3D();

            var surfCurve = curve.AsSurfaceCurve();

            // The rebuilt arc in the special case is not a surface curve, so its binormal serves
            // as the normal.
            if (isBroken)
            {
                pCrCurve.BNormal(ref par, directionSurface);
            }
            else if (surfCurve is not null)
            {
                surfCurve.SurfaceNormal(ref par, directionSurface);
            }
            else
            {
                // For a directrix that is not a surface curve, the curve's start limit point is
                // projected onto the surface from the surface's mid-parameters. surface.Normal is
                // then evaluated at the resulting u, v in every case of this branch, so it runs
                // after the fallback Normal call as well.
                var p = curve.GetLimitPoint(0);
                var u = surface.GetUMid();
                var v = surface.GetVMid();
                if (!surface.NearPointProjection(p, ref u, ref v, true))
                {
                    pCrCurve.Normal(ref par, directionSurface);
                }

                surface.Normal(new MbCartPoint(u, v), directionSurface);
            }

            var placement = new MbPlacement3D();
            var tmp1 = directionCurve;
            var normal = directionSurface;
            // The profile frame has its origin on the curve, one axis along the tangent and the
            // other along the chosen normal.
            placement.Init(pointOnProfile, tmp1, normal, false);

            var sweptData = IfcProfileConverter.convProfile(ipItem.SweptArea, placement, null);
            if (sweptData is null)
            {
                return null;
            }

            var evParams = C3DHelpers.ConstructEvalutionShellParams(0, 0, true, false, true);

            MbSnameMaker nm = NameMakerFactory.Create();
            MbSnameMaker nm1 = NameMakerFactory.Create();

            var name = C3DHelpers.GetNameMakerArrayUnsafe(0);
            name.Add(nm);

            // construct parameters
            var param2 = new MbEvolutionShellParams(
                sweptData,
                pCrCurve,
                evParams,
                nm,
                name,
                nm1);

            // construct 3D solids
            var sweepingSolidPointer = new SptrMbSolid();
            var res = C3D.action_solid_c.EvolutionShell(param2, sweepingSolidPointer);

            if (res == MbResultType.mrOK || (res == MbResultType.mrOperationProduceNonClosedResult && sweepingSolidPointer is not null))
            {
                var resSolid = sweepingSolidPointer.FromPointer();
                if (resSolid is not null && ipItem.Position is not null)
                {
                    var tmpMatrix = new MbMatrix3D();
                    IfcGeometryPrimitivesConverter.convPlacement3D(ipItem.Position).GetMatrixFrom(tmpMatrix);

                    resSolid.Transform(tmpMatrix);
                }
                return resSolid;
            }

            creationErrorDetails.Add(res);
            return null;
        }

        /// <summary>
        /// Sweeps SweptArea along the directrix with the profile frame fixed by the tangent at the
        /// start and the FixedReference direction. The curve is trimmed only when StartParam is
        /// present, with EndParam defaulting to TMax. Unlike the surface-curve path, StartParam and
        /// EndParam are used without the angle factor.
        /// </summary>
        private static MbSolid? convFixedReferenceSweptAreaSolid(IIfcFixedReferenceSweptAreaSolid? ipItem, ICollection<Enum> creationErrorDetails)
        {
            var ifcCurve = IfcSurfaceCurveConverter.convCurve3D(ipItem.Directrix);
            if (ifcCurve is null)
            {
                return null;
            }

            MbCurve3D? curve = ifcCurve;
            var tMin = ipItem.StartParam.HasValue ? (double)ipItem.StartParam.Value : ifcCurve.GetTMin();
            if (ipItem.StartParam.HasValue)
            {
                var tMax = ipItem.EndParam.HasValue ? (double)ipItem.EndParam.Value : ifcCurve.GetTMax();
                curve = ifcCurve.Trimmed(tMin, tMax, 1, false);
                if (curve is null)
                {
                    return null;
                }
            }

            var pCrCurve = curve;
            var cContour = pCrCurve.AsMbContour3D();
            if (cContour is not null && cContour.CheckConnection(0.01))
            {
                pCrCurve = pCrCurve.NurbsCurve();
            }

            // The start point is evaluated on the untrimmed ifcCurve, while the tangent is taken
            // from pCrCurve, which may be the trimmed or NURBS form, at the same tMin value.
            var param = tMin;
            var pointOnProfile = ifcCurve.PointOn(ref param);

            var directionCurve = new MbVector3D();
            var par = tMin;
            pCrCurve.Tangent(ref par, directionCurve);

            var direction = IfcGeometryPrimitivesConverter.convDirection3D(ipItem.FixedReference);

            var placement = new MbPlacement3D();
            placement.Init(pointOnProfile, directionCurve, direction, false);

            var sweptData = IfcProfileConverter.convProfile(ipItem.SweptArea, placement, null);
            if (sweptData is null)
            {
                return null;
            }

            var evParams = C3DHelpers.ConstructEvalutionShellParams(0, 0, true, false, true);

            MbSnameMaker nm = NameMakerFactory.Create();
            MbSnameMaker nm1 = NameMakerFactory.Create();

            var name = C3DHelpers.GetNameMakerArrayUnsafe(0);
            name.Add(nm);

            // construct parameters
            var param2 = new MbEvolutionShellParams(
                sweptData,
                pCrCurve,
                evParams,
                nm,
                name,
                nm1);

            // construct 3D solids
            var sweepingSolidPointer = new SptrMbSolid();
            var res = C3D.action_solid_c.EvolutionShell(param2, sweepingSolidPointer);

            if (res == MbResultType.mrOK || (res == MbResultType.mrOperationProduceNonClosedResult && sweepingSolidPointer is not null))
            {
                var resSld = sweepingSolidPointer.FromPointer();
                if (resSld is not null && ipItem.Position is not null)
                {
                    var tmpMatrix = new MbMatrix3D();
                    IfcGeometryPrimitivesConverter.convPlacement3D(ipItem.Position).GetMatrixFrom(tmpMatrix);

                    resSld.Transform(tmpMatrix);
                }
                return resSld;
            }

            creationErrorDetails.Add(res);
            return null;
        }

        /// <summary>
        /// Trims a converted curve by IFC parameters. For conics the parameters are multiplied by
        /// the model's angle factor, so degree values become radians. The sense is forward when the
        /// start is below the end.
        /// </summary>
        private static MbCurve3D? getTrimCurve(MbCurve3D pCurve, IIfcCurve ifcCurve, double pStartParam, double pEndParam)
        {
            if (pCurve is null)
            {
                return pCurve;
            }

            var startParam = double.MinValue;
            var endParam = double.MaxValue;

            if (ifcCurve is IIfcConic) // Angle unit is possible 
            {
                startParam = pStartParam * ifcCurve.Model.ModelFactors.AngleToRadiansConversionFactor;
                endParam = pEndParam * ifcCurve.Model.ModelFactors.AngleToRadiansConversionFactor;
            }
            else
            {
                startParam = pStartParam;
                endParam = pEndParam;
            }

            return trimCurve(pCurve, startParam, endParam, startParam < endParam);
        }

        /// <summary>
        /// double.Epsilon is the smallest positive double, so this is true only for differences
        /// below about 4.9e−324, which in practice means exact equality.
        /// </summary>
        private static bool AreEqual(double t1, double t2)
        {
            return Math.Abs(t1 - t2) < double.Epsilon;
        }

        /// <summary>
        /// Trims basis between t1 and t2, handling the special shapes first. A degenerate curve is
        /// returned whole. A closed curve is trimmed directly, with sense −1 reversing the
        /// direction. A curve whose ends touch with equal parameters is returned whole. Open curves
        /// have both parameters clamped to the curve's range. For a range of [0, 10], t1 = 12 and
        /// t2 = 15 both clamp to 10 and give null, while t1 = 8, t2 = 3 with sameSense false give
        /// Trimmed(8, 3, −1).
        /// </summary>
        private static MbCurve3D? trimCurve(MbCurve3D basis, double t1, double t2, bool sameSense)
        {
            if (basis.IsDegenerate(1e-10))
            {
                return basis;
            }

            if (basis.IsClosed())
            {
                return basis.Trimmed(t1, AreEqual(t1, t2) ? t1 : t2, sameSense ? 1 : -1, false);
            }

            if (basis.IsTouch(1e-10) && AreEqual(t1, t2))
            {
                // Degenerate case when no trim is required
                return basis;
            }
           
            t1 = Math.Clamp(t1, basis.GetTMin(), basis.GetTMax());
            t2 = Math.Clamp(t2, basis.GetTMin(), basis.GetTMax());

            if (AreEqual(t1, t2))
            {
                return null;
            }

            var tMin = Math.Min(t1, t2);
            var tMax = Math.Max(t1, t2);
            return basis.Trimmed(sameSense ? tMin : tMax, sameSense ? tMax : tMin, sameSense ? 1 : -1, false);
        }

        /// <summary>
        /// Builds a tapered extrusion as a loft between the start and end profiles. The start
        /// profile sits at an identity placement and the end profile at an identity placement moved
        /// by the extrusion vector; Position is applied to the finished solid. Both profiles must
        /// consist of exactly one curve, otherwise null is returned with no error detail.
        /// </summary>
        private static MbSolid? convExtrudedAreaSolidTapered(IIfcExtrudedAreaSolidTapered? ipItem, ICollection<Enum> creationErrorDetails)
        {
            if (ipItem.Position is null)
            {
                return null;
            }

            var startPosition = new MbPlacement3D();
            startPosition.Init();
            var startProfile = IfcProfileConverter.convProfile(ipItem.SweptArea, startPosition, null);

            if (startProfile is null || startProfile.CurvesCount() != 1)
            {
                return null;
            }

            var endPosition = new MbPlacement3D();
            endPosition.Init();
            var endProfile = IfcProfileConverter.convProfile(ipItem.EndSweptArea, endPosition, null);

            if (endProfile is null || endProfile.CurvesCount() != 1)
            {
                return null;
            }

            var contours = C3DHelpers.GetContourVector();
            contours.push_back(startProfile.GetContours().get_elem(0));
            contours.push_back(endProfile.GetContours().get_elem(0));

            var depth = (double)ipItem.Depth.Value;

            var extrusionDir = IfcGeometryPrimitivesConverter.convDirection3D(ipItem.ExtrudedDirection, true);
            extrusionDir.Multiplication(depth);
#pragma warning disable CS8629
            var startPlacement = new MbPlacement3D();
            startPlacement.Init();

            var moveMatrix = new MbMatrix3D();
            moveMatrix.Init();
            // The end placement is an identity placement moved by extrusionDir through moveMatrix,
            // so the loft's length and direction come from that vector.
            moveMatrix.Move(extrusionDir);

            var endPlacement = new MbPlacement3D();
            endPlacement.Init();
            endPlacement.Transform(moveMatrix);
#pragma warning restore CS8629 // Nullable value type may be null.

            var locations = C3DHelpers.GetPlacement3DVector();
            locations.push_back(startPlacement);
            locations.push_back(endPlacement);

            var loftedParams = C3DHelpers.ConstructLoftedParams(locations, contours, null);
            var solidPointer = new SptrMbSolid();
            var solidStatus = C3D.action_solid_c.LoftedSolid(loftedParams, solidPointer);

            // The Position matrix is computed before the loft status is checked and is applied
            // only on success.
            var position = IfcGeometryPrimitivesConverter.convPlacement3D(ipItem.Position).GetMatrixFrom();

            if (solidStatus == MbResultType.mrOK || (solidStatus == MbResultType.mrOperationProduceNonClosedResult && solidPointer is not null))
            {
                var res = solidPointer.FromPointer();
                if (res is null)
                {
                    return res;
                }
                res.Transform(position);
                return res;
            }

            creationErrorDetails.Add(solidStatus);
            return null;
        }

        /// <summary>
        /// Construct IfcConnectedFaceSet
        /// </summary>
        private static MbSolid? convFaceBasedSurfaceModel(IIfcFaceBasedSurfaceModel? ipItem, BimParsingContext context, IIfcGeometricRepresentationContext geometricRepresentationContext, ILog logger, ICollection<Enum> creationErrorDetails)
        {
            // The model's face sets are flattened into one list and converted together, then
            // united if there are several.
            var iapItems = ReadFaces(ipItem);
            return convConnectedFaceSets(iapItems, context, geometricRepresentationContext, logger, creationErrorDetails);
        }

        private static MbSolid? convShellBasedSurfaceModel(IIfcShellBasedSurfaceModel? ipItem, BimParsingContext context, IIfcGeometricRepresentationContext geometricRepresentationContext, ILog logger, ICollection<Enum> creationErrorDetails)
        {
            var iapItems = ReadFaces(ipItem);
            return convConnectedFaceSets(iapItems, context, geometricRepresentationContext, logger, creationErrorDetails);
        }

        /// <summary>
        /// Converts the outer shell as a polygonal brep and subtracts each void shell from it in
        /// turn. The difference uses enclosure checking and merges coplanar faces and collinear
        /// edges. A void that fails to convert is skipped without a record. A failed subtraction
        /// records its status and keeps the body from before that void, so a result may come back
        /// with some voids missing.
        /// </summary>
        private static MbSolid? convFacetedBrepWithVoids(IIfcFacetedBrepWithVoids? ipItem, BimParsingContext context, IIfcGeometricRepresentationContext geometricRepresentationContext, ILog logger, ICollection<Enum> creationErrorDetails)
        {
            MbSolid? outer = convConnectedFaceSet(ipItem.Outer, context, geometricRepresentationContext, true, logger, creationErrorDetails);
            if (outer is null)
            {
                return null;
            }

            foreach (var shell in ipItem.Voids)
            {
                MbSolid? inner = convConnectedFaceSet(shell, context, geometricRepresentationContext, true, logger, creationErrorDetails);
                if (inner is not null && outer is not null)
                {
                    bool bothClosed = outer.IsClosed() && inner.IsClosed();
                    MbBooleanFlags flags = new MbBooleanFlags();
                    flags.InitBoolean(bothClosed, true);
                    flags.SetEnclosureCheck(true);

                    flags.SetMergingFaces(true);
                    flags.SetMergingEdges(true);

                    MbSnameMaker nm = NameMakerFactory.Create();
                    MbBooleanOperationParams param = new MbBooleanOperationParams(OperationType.DifferenceSolid, flags,
                            nm, null);
                    SptrMbSolid result = new SptrMbSolid();
                    MbResultType res = C3D.action_solid_c.BooleanResult(outer.ToPointer(), MbeCopyMode.st_Duplicate, inner.ToPointer(), MbeCopyMode.st_Duplicate, param, result);

                    if (res == MbResultType.mrOK)
                    {
                        outer = result.FromPointer();
                    }
                    else
                    {
                        creationErrorDetails.Add(res);
                    }
                }
            }
            return outer;
        }

        /// <summary>
        /// Conversion path shared by faceted breps, brep voids and bare face sets. The shell
        /// factory reads the face set with the item's precision, and IfcBrepConverter turns the
        /// shell data into a solid. isPolygonal tells the factory whether to treat the faces as
        /// planar poly-loop faces.
        /// </summary>
        private static MbSolid? convConnectedFaceSet(IIfcConnectedFaceSet? item, BimParsingContext context, IIfcGeometricRepresentationContext geometricRepresentationContext, bool isPolygonal, ILog logger, ICollection<Enum> creationErrorDetails)
        {
            var shellFactory = new BimIfcShellByIfcConnectedFaceSetFactory(
                logger,
                creationErrorDetails,
                C3DHelpers.GetPrecisionForGeometricItem(item, geometricRepresentationContext));

            var brepConverter = new IfcBrepConverter(context, logger, creationErrorDetails);
            return brepConverter.Process(
                shellFactory.CreateBimShellData(item, isPolygonal));
        }

        private static MbSolid? convPolygonalFaceSet(IIfcPolygonalFaceSet? item, BimParsingContext context, IIfcGeometricRepresentationContext geometricRepresentationContext, ILog logger, ICollection<Enum> creationErrorDetails)
        {
            // Polygonal face sets use their own shell factory but the same IfcBrepConverter as
            // connected face sets.
            var shellFactory = new BimIfcShellByIfcPolygonalFaceSetFactory(
                logger,
                creationErrorDetails,
                C3DHelpers.GetPrecisionForGeometricItem(item, geometricRepresentationContext));

            var brepConverter = new IfcBrepConverter(context, logger, creationErrorDetails);
            return brepConverter.Process(
                shellFactory.CreateBimShellData(item));
        }

        /// <summary>
        /// Converts each face set on its own, via the brep path when faceted and via the
        /// surface-shell converter otherwise, and drops nulls. No successes gives null and one
        /// success is returned unchanged; several are united in one UnionSolid call. The finally
        /// block disposes the native array on both the success and the failure return.
        /// </summary>
        private static MbSolid? convConnectedFaceSets(List<IIfcConnectedFaceSet> iapItems, BimParsingContext context, IIfcGeometricRepresentationContext geometricRepresentationContext, ILog logger, ICollection<Enum> creationErrorDetails)
        {
            var solids = new List<MbSolid>();
            foreach (var item in iapItems)
            {
                if (IsFacetedShell(item))
                {
                    var solid = convConnectedFaceSet(item, context, geometricRepresentationContext, true, logger, creationErrorDetails);
                    if (solid is not null)
                    {
                        solids.Add(solid);
                    }
                }
                else
                {
                    var solid = convSurfaceShell(item, creationErrorDetails);
                    if (solid is not null)
                    {
                        solids.Add(solid);
                    }
                }
            }

            if (solids.Count == 0)
                return null;

            if (solids.Count == 1)
                return solids[0];

            MbSolid? resultSolid = null;

            var nameMaker = NameMakerFactory.Create();
            var solidsParr = solids.FromList();
            try
            {
                var operStatus = C3D.action_solid_c.UnionSolid(solidsParr, nameMaker, ref resultSolid);
                if (operStatus != MbResultType.mrOK)
                {
                    creationErrorDetails.Add(operStatus);
                    return null;
                }
                return resultSolid;
            }
            finally
            {
                solidsParr?.Dispose();
            }
        }

        private static MbSolid? convSurfaceShell(IIfcConnectedFaceSet ipShell, ICollection<Enum> creationErrorDetails)
        {
            return IfcShellBasedBrepConverter.convFacetedShell(ipShell, creationErrorDetails);
        }

        /// <summary>
        /// Returns false as soon as a face is an IIfcFaceSurface or any bound is not an
        /// IIfcPolyLoop. The inner break exits only the bounds loop, but the flag stays false. An
        /// empty face list counts as faceted.
        /// </summary>
        public static bool IsFacetedShell(IIfcConnectedFaceSet ipSet)
        {
            bool isFaceted = true;
            foreach (var face in ipSet.CfsFaces)
            {
                if (face is IIfcFaceSurface)
                {
                    isFaceted = false;
                    break;
                }
                else
                {
                    foreach (var bound in face.Bounds)
                    {
                        if (!(bound.Bound is IIfcPolyLoop))
                        {
                            isFaceted = false;
                            break;
                        }
                    }
                }
            }
            return isFaceted;
        }

        /// <summary>
        /// Each entry of FbsmFaces is cast to IIfcConnectedFaceSet by the typed foreach.
        /// </summary>
        public static List<IIfcConnectedFaceSet> ReadFaces(IIfcFaceBasedSurfaceModel faceBasedModel)
        {
            var faceBasedSurfaceModels = new List<IIfcConnectedFaceSet>();
            foreach (IIfcConnectedFaceSet face in faceBasedModel.FbsmFaces)
            {
                faceBasedSurfaceModels.Add(face);
            }

            return faceBasedSurfaceModels;
        }

        /// <summary>
        /// Keeps only closed or open shells, in boundary order. A shell that is neither is skipped
        /// without a record.
        /// </summary>
        public static List<IIfcConnectedFaceSet> ReadFaces(IIfcShellBasedSurfaceModel shellBasedSurfaceModel)
        {
            var shellBasedSurfaceModels = new List<IIfcConnectedFaceSet>();
            foreach (IIfcShell shell in shellBasedSurfaceModel.SbsmBoundary)
            {
                var closedShell = shell as IIfcClosedShell;
                var openShell = shell as IIfcOpenShell;
                if (closedShell is not null)
                {
                    shellBasedSurfaceModels.Add(closedShell);
                }
                else if (openShell is not null)
                {
                    shellBasedSurfaceModels.Add(openShell);
                }
            }
            return shellBasedSurfaceModels;
        }
    }
}
