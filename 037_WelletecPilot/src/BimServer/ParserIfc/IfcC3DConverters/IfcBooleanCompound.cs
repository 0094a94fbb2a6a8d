/*
 * Turns an IFC boolean clipping result into a C3D solid. Only the difference operator is accepted.
 * A first operand that is itself a clipping result is built recursively, so nested clippings are
 * applied innermost first. The second operand must be a half-space. A plain half-space is cut off
 * with ClipSolid. A polygonal bounded half-space is handled in three steps: its boundary is
 * extruded into a prism sized from the base body, the prism is clipped by the base surface, and
 * the clipped prism is subtracted from the base body. Problems are logged, result codes are
 * collected into the shared error collection, and null is returned.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.Bim.ParserIfc.IfcC3DConverters;
using Welletec.Pilot.Bim.ParserIfc.IfcC3DConverters.Types;
using Welletec.Pilot.BimServer.ParserCore;
using Welletec.Pilot.BimServer.ParserIfc.IfcC3DConverters;
using Welletec.Pilot.BimServer.ParserIfc.IfcC3DConverters.Types;
using Welletec.Pilot.BimServer.ParserIfc.IfcParsingContext;
using log4net;
using Microsoft.Extensions.Logging;
using Net;
using Xbim.Common.Geometry;
using Xbim.Ifc4.GeometricModelResource;
using Xbim.Ifc4.GeometryResource;
using Xbim.Ifc4.Interfaces;
using BimContext = Welletec.Pilot.BimServer.ParserIfc.IfcParsingContext.BimParsingContext;
using Math = System.Math;

namespace Welletec.Pilot.BimServer.ParserIfc.IfcC3DConverters
{
    public class IfcBooleanCompound
    {
        private log4net.ILog _logger;
        /// <summary>
        /// Collection shared with the caller; the static helpers called from here add failure
        /// result codes to it.
        /// </summary>
        private ICollection<Enum> _creationErrorDetails;
        
        public IfcBooleanCompound(ILog logger, ICollection<Enum> creationErrorDetails)
        {
            _logger = logger;
            _creationErrorDetails = creationErrorDetails;
        }


        public MbSolid ConvertFromBooleanClipping(IIfcBooleanClippingResult ifcBooleanClippingResult, BimContext context, IIfcGeometricRepresentationContext geometricContext)
        {
            return ConstructClipped(ifcBooleanClippingResult, context, geometricContext);
        }

        /// <summary>
        /// Returns null when the base surface or boundary cannot be converted. Otherwise it builds
        /// the prism, clips it and subtracts it from baseBody.
        /// </summary>
        private static MbSolid SubtractPolygonalHalfSpaceSolid(IIfcPolygonalBoundedHalfSpace ipItem,
                                          MbSolid baseBody,
                                          double precision, ILog logger, ICollection<Enum> creationErrorDetails)
        {
            var pBaseSurf = IfcSurfaceCurveConverter.convSurfaceC(ipItem.BaseSurface);
            if (pBaseSurf == null)
            {
                return null;
            }
            var contour2d = IfcCurve2DConverter.convContour2D(ipItem.PolygonalBoundary);
            if (contour2d == null)
            {
                return null;
            }
            var placement = IfcGeometryPrimitivesConverter.convPlacement3D(ipItem.Position);
            var extrusionSolid = createInfiniteExtrusionSolidForBoundedHalfSpace(contour2d, baseBody, placement, creationErrorDetails);
            // The sign is the reverse of ClipHalfSpace's mapping, because the part ClipSolid keeps
            // here is the part then removed from baseBody.
            var agreement = (bool)ipItem.AgreementFlag.Value ? -1 : 1;
            var clippedBody = C3DHelpers.ClipSolid(extrusionSolid, pBaseSurf, agreement, logger, ipItem.EntityLabel, creationErrorDetails);
            return IfcSolidsSubstraction.GetDifferenceSolid(baseBody,ipItem.EntityLabel, [clippedBody], precision, logger, creationErrorDetails);
        }
        
        private MbSolid ConstructClipped(IIfcBooleanClippingResult ifcBooleanClippingResult, BimContext context, IIfcGeometricRepresentationContext geometricContext)
        {
            if (ifcBooleanClippingResult.Operator != IfcBooleanOperator.DIFFERENCE)
            {
                _logger.Warn($"Error while parsing geometry of type BooleanClipingResult {ifcBooleanClippingResult.EntityLabel}, operation type must be difference");
                return null;
            }

            MbSolid baseGeometry = null;

            // Recursion unwinds a chain of clippings, each level clipping the solid returned by
            // the level below.
            if (ifcBooleanClippingResult.FirstOperand is IIfcBooleanClippingResult clippingResult)
            {
                baseGeometry = ConstructClipped(clippingResult, context, geometricContext);
            }
            else
            {
                baseGeometry = IfcSolidConverter.convSolid(ifcBooleanClippingResult.FirstOperand as IIfcRepresentationItem, context, geometricContext, _logger, _creationErrorDetails);
            }

            if (baseGeometry == null)
            {
                return null;
            }

            if (ifcBooleanClippingResult.SecondOperand is not IIfcHalfSpaceSolid ifcHalfSpaceSolid)
            {
                _logger.Warn($"Error while parsing geometry of type BooleanClipingResult {ifcBooleanClippingResult.EntityLabel}, expected type for second operand is IfcHalfSpaceSolid, but was {ifcBooleanClippingResult.SecondOperand.ExpressType.Name}");
                return null;
            }
            // Precision comes from the half-space item and the representation context, falling
            // back to the model's precision.
            var precision = C3DHelpers.GetPrecisionForGeometricItem(ifcHalfSpaceSolid, geometricContext);
            return ClipHalfSpaceSolid(baseGeometry, ifcHalfSpaceSolid, precision, _logger, _creationErrorDetails);

        }

        public static MbSolid ClipHalfSpaceSolid(MbSolid baseSolid, IIfcHalfSpaceSolid ipItem, double precision, ILog logger, ICollection<Enum> creationErrorDetails)
        {
            if (ipItem is IIfcPolygonalBoundedHalfSpace polygonalSolid)
            {
                return SubtractPolygonalHalfSpaceSolid(polygonalSolid, baseSolid, precision, logger, creationErrorDetails);
            }
            return ClipHalfSpace(ipItem, baseSolid, logger, creationErrorDetails);
        }

        private static MbSolid ClipHalfSpace(IIfcHalfSpaceSolid halfSpaceSolid, MbSolid baseGeometry,ILog logger, ICollection<Enum> creationErrorDetails)
        {
            var pBaseSurf = IfcSurfaceCurveConverter.convSurfaceC(halfSpaceSolid.BaseSurface);
            if (pBaseSurf == null)
            {
                return null;
            }

            // AgreementFlag true maps to agreement 1 and false to −1 for ClipSolid.
            var agreement = (bool)halfSpaceSolid.AgreementFlag.Value ? 1 : -1;
            return C3DHelpers.ClipSolid(baseGeometry, pBaseSurf, agreement, logger, halfSpaceSolid.EntityLabel, creationErrorDetails);
        }

        /// <summary>
        /// Extrudes the boundary contour along the placement's Z axis by the same length in both
        /// directions. The length is twice the larger of the base body's extents above and below
        /// the placement origin. For example, a local zMin of −3 and zMax of 5 give zNeg = 10 and
        /// zPos = 6, so the prism spans ±10. On failure, the result code is recorded and null is
        /// returned.
        /// </summary>
        private static MbSolid createInfiniteExtrusionSolidForBoundedHalfSpace(MbContour contour, MbSolid baseBody, MbPlacement3D placement, ICollection<Enum> creationErrorDetails)
        {
            var cube = new MbCube();
            // The box is measured in the placement's local frame, so the Z values are heights
            // along the extrusion axis.
            baseBody.CalculateLocalGabarit(placement, cube);
            var zNeg = Math.Max(cube.GetZMax() * 2, 0);
            var zPos = Math.Max(-cube.GetZMin() * 2, 0);
            var extrusionheight = Math.Max(zNeg, zPos);

            zPos = extrusionheight;
            zNeg = extrusionheight;

            var extruded = new MbSweptData(placement, contour);

            var extParams1 = new ExtrusionValues(zNeg, zPos);

            var nameMaker = NameMakerFactory.Create();
            var arrNameMakers = C3DHelpers.GetNameMakerArrayUnsafe(0);
            arrNameMakers.Add(nameMaker);
            
            var vecDir = placement.GetAxisZ();
            MbSolid extrudedSolid = null;
            var solidRes = action_solid_c.ExtrusionSolid(extruded, vecDir, null, null, false, extParams1, nameMaker, arrNameMakers, ref extrudedSolid);
            if (solidRes == MbResultType.rt_Success && extrudedSolid != null)
                return extrudedSolid;
            
            creationErrorDetails.Add(solidRes);
            return null;
        }
    }
}
