/*
 * Builds C3D elementary solids from IFC constructive solid geometry primitives. convCsg converts
 * the primitive's Position into a placement once and dispatches on the primitive's interface type.
 * Each converter turns the IFC dimensions into a few reference points: the placement origin plus
 * its axes scaled by the dimensions. It then asks ElementarySolid for a box, pyramid, cylinder,
 * cone or sphere through GetParams. On a non-Ok result the error code goes into
 * creationErrorDetails and null is returned. convBoundingBox follows the same scheme but is called
 * directly with a placement supplied by the caller.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.BimServer.ParserCore;
using Welletec.Pilot.BimServer.ParserIfc.IfcC3DConverters;
using Net;
using Xbim.Ifc4.Interfaces;

namespace Welletec.Pilot.Bim.ParserIfc.IfcC3DConverters.Types
{
    public static class IfcCsgConverter
    {
        /// <summary>
        /// Each call creates its own name maker for the elementary solid. The shell type is handed
        /// over by reference.
        /// </summary>
        private static MbElementarySolidParams GetParams(ElementaryShellType type, StdVectorMbCartPoint3D points)
        {
            var snms = NameMakerFactory.Create();
            return new MbElementarySolidParams(ref type, points, snms);
        }

        /// <summary>
        /// Uses the caller's placement, not a position from the bounding box. With XDim 2, YDim 3,
        /// ZDim 1 and an identity placement, the points are (0,0,0), (2,0,0), (0,3,0) and (0,0,1),
        /// giving a 2×3×1 box.
        /// </summary>
        public static MbSolid convBoundingBox(IIfcBoundingBox ipItem, MbPlacement3D iPlace,
            ICollection<Enum> creationErrorDetails)
        {
            var x = (double)ipItem.XDim.Value;
            var y = (double)ipItem.YDim.Value;
            var z = (double)ipItem.ZDim.Value;
            var vecx = iPlace.GetAxisX();
            vecx.Multiplication(x);
            var vecy = iPlace.GetAxisY();
            vecy.Multiplication(y);
            var vecz = iPlace.GetAxisZ();
            vecz.Multiplication(z);
            // For est_Box the order is the corner followed by the ends of the three edges leaving
            // it along X, Y and Z.
            var point = C3DHelpers.GetPointVector3D();
            point.push_back(iPlace.GetOrigin());
            point.push_back(iPlace.GetOrigin().Addition(vecx));
            point.push_back(iPlace.GetOrigin().Addition(vecy));
            point.push_back(iPlace.GetOrigin().Addition(vecz));
            var ob = new MbElementarySolidResults();
            var error = action_solid_c.ElementarySolid(GetParams(ElementaryShellType.est_Box, point), ob);
            if (error == MbResultType.Ok)
                return ob.GetResultSolid().FromPointer();

            creationErrorDetails.Add(error);
            return null;
        }

        /// <summary>
        /// Uses the same four-point box scheme as convBoundingBox but reads XLength, YLength and
        /// ZLength.
        /// </summary>
        private static MbSolid convBlock(IIfcBlock ipItem, MbPlacement3D iPlace, ICollection<Enum> creationErrorDetails)
        {
            var x = (double)ipItem.XLength.Value;
            var y = (double)ipItem.YLength.Value;
            var z = (double)ipItem.ZLength.Value;
            var axisX = iPlace.GetAxisX();
            var axisY = iPlace.GetAxisY();
            var axisZ = iPlace.GetAxisZ();
            axisX.Multiplication(x);
            axisY.Multiplication(y);
            axisZ.Multiplication(z);
            var point = C3DHelpers.GetPointVector3D();
            point.push_back(iPlace.GetOrigin());
            point.push_back(iPlace.GetOrigin().Addition(axisX));
            point.push_back(iPlace.GetOrigin().Addition(axisY));
            point.push_back(iPlace.GetOrigin().Addition(axisZ));
            var ob = new MbElementarySolidResults();
            var error = action_solid_c.ElementarySolid(GetParams(ElementaryShellType.est_Box, point), ob);
            if (error == MbResultType.Ok)
                return ob.GetResultSolid().FromPointer();

            creationErrorDetails.Add(error);
            return null;
        }

        /// <summary>
        /// Passes five points: the four base corners in order, then the apex. With XLength 4,
        /// YLength 2, Height 3 and an identity placement, the base is (0,0,0), (4,0,0), (4,2,0),
        /// (0,2,0) and the apex is (2,1,3).
        /// </summary>
        private static MbSolid convRectangularPyramid(IIfcRectangularPyramid ipItem, MbPlacement3D iPlace,
            ICollection<Enum> creationErrorDetails)
        {
            var x = (double)ipItem.XLength.Value;
            var y = (double)ipItem.YLength.Value;
            var vecx = iPlace.GetAxisX();
            vecx.Multiplication(x);
            var vecy = iPlace.GetAxisY();
            vecy.Multiplication(y);
            // Half vectors locate the centre of the base, above which the apex is raised by the
            // height.
            var vecxHalf = new MbVector3D(vecx);
            vecxHalf.Multiplication(0.5);
            var vecyHalf = new MbVector3D(vecy);
            vecyHalf.Multiplication(0.5);
            var height = (double)ipItem.Height.Value;
            var vecz = iPlace.GetAxisZ();
            vecz.Multiplication(height);
            var point = C3DHelpers.GetPointVector3D();
            point.push_back(iPlace.GetOrigin());
            point.push_back(iPlace.GetOrigin().Addition(vecx));
            point.push_back(iPlace.GetOrigin().Addition(vecx.Addition(vecy)));
            point.push_back(iPlace.GetOrigin().Addition(vecy));
            point.push_back(iPlace.GetOrigin().Addition(vecxHalf.Addition(vecyHalf).Addition(vecz)));
            var ob = new MbElementarySolidResults();
            var error = action_solid_c.ElementarySolid(GetParams(ElementaryShellType.est_Pyramid, point), ob);
            if (error == MbResultType.Ok)
                return ob.GetResultSolid().FromPointer();

            creationErrorDetails.Add(error);
            return null;
        }

        /// <summary>
        /// Points are the base centre, the top centre raised by Height along Z, and a rim point at
        /// Radius along X. With Radius 0.5 and Height 2 they are (0,0,0), (0,0,2) and (0.5,0,0).
        /// </summary>
        private static MbSolid convRightCircularCylinder(IIfcRightCircularCylinder ipItem, MbPlacement3D iPlace,
            ICollection<Enum> creationErrorDetails)
        {
            var height = (double)ipItem.Height.Value;
            var vecz = iPlace.GetAxisZ();
            vecz.Multiplication(height);
            var radius = (double)ipItem.Radius.Value;
            var vecx = iPlace.GetAxisX();
            vecx.Multiplication(radius);
            var point = C3DHelpers.GetPointVector3D();
            point.push_back(iPlace.GetOrigin());
            point.push_back(iPlace.GetOrigin().Addition(vecz));
            point.push_back(iPlace.GetOrigin().Addition(vecx));
            var ob = new MbElementarySolidResults();
            var error = action_solid_c.ElementarySolid(GetParams(ElementaryShellType.est_Cylinder, point), ob);
            if (error == MbResultType.Ok)
                return ob.GetResultSolid().FromPointer();

            creationErrorDetails.Add(error);
            return null;
        }

        /// <summary>
        /// Unlike the cylinder, the first point is the apex at Height along Z. Next comes the base
        /// centre at the origin, then a base rim point at BottomRadius along X.
        /// </summary>
        private static MbSolid convRightCircularCone(IIfcRightCircularCone ipItem, MbPlacement3D iPlace,
            ICollection<Enum> creationErrorDetails)
        {
            var height = (double)ipItem.Height.Value;
            var vecz = iPlace.GetAxisZ();
            vecz.Multiplication(height);
            var radius = (double)ipItem.BottomRadius.Value;
            var vecx = iPlace.GetAxisX();
            vecx.Multiplication(radius);
            var point = C3DHelpers.GetPointVector3D();
            point.push_back(iPlace.GetOrigin().Addition(vecz));
            point.push_back(iPlace.GetOrigin());
            point.push_back(iPlace.GetOrigin().Addition(vecx));
            var ob = new MbElementarySolidResults();
            var error = action_solid_c.ElementarySolid(GetParams(ElementaryShellType.est_Cone, point), ob);
            if (error == MbResultType.Ok)
                return ob.GetResultSolid().FromPointer();

            creationErrorDetails.Add(error);
            return null;
        }

        /// <summary>
        /// Points are the centre, a point Radius along Z and a point Radius along X. For Radius 1
        /// at the origin these are (0,0,0), (0,0,1) and (1,0,0).
        /// </summary>
        private static MbSolid convSphere(IIfcSphere ipItem, MbPlacement3D iPlace, ICollection<Enum> creationErrorDetails)
        {
            var radius = (double)ipItem.Radius.Value;
            var vecz = iPlace.GetAxisZ();
            vecz.Multiplication(radius);
            var vecx = iPlace.GetAxisX();
            vecx.Multiplication(radius);
            var point = C3DHelpers.GetPointVector3D();
            point.push_back(iPlace.GetOrigin());
            point.push_back(iPlace.GetOrigin().Addition(vecz));
            point.push_back(iPlace.GetOrigin().Addition(vecx));
            var ob = new MbElementarySolidResults();
            var error = action_solid_c.ElementarySolid(GetParams(ElementaryShellType.est_Sphere, point), ob);
            if (error == MbResultType.Ok)
                return ob.GetResultSolid().FromPointer();

            creationErrorDetails.Add(error);
            return null;
        }

        /// <summary>
        /// The placement is built once from Position and shared by whichever converter matches.
        /// </summary>
        public static MbSolid convCsg(IIfcCsgPrimitive3D ipItem, ICollection<Enum> creationErrorDetails)
        {
            var placement = IfcGeometryPrimitivesConverter.convPlacement3D(ipItem.Position);

            switch (ipItem)
            {
                case IIfcBlock b:
                    return convBlock(b, placement, creationErrorDetails);
                case IIfcRectangularPyramid p:
                    return convRectangularPyramid(p, placement, creationErrorDetails);
                case IIfcRightCircularCone c:
                    return convRightCircularCone(c, placement, creationErrorDetails);
                case IIfcRightCircularCylinder c:
                    return convRightCircularCylinder(c, placement, creationErrorDetails);
                case IIfcSphere s:
                    return convSphere(s, placement, creationErrorDetails);
            }

            // Any primitive not matched by the cases above raises NotSupportedException instead of
            // returning null.
            throw new NotSupportedException();
        }
    }
}
