/*
 * Enumerates kinds of geometric and modeling objects, each pinned to an explicit integer so values
 * do not shift when members are reordered. Members are banded by hundreds: points from 101, curves
 * from 201, surfaces from 301, annotations from 401 and complex elements from 501. Each band is
 * closed by a Free value at its upper bound.
 */
namespace Welletec.Pilot.BimServer.ParserOther3D;

internal enum MbeSpaceType
{
    /// <summary>
    /// Zero is the enum's default, so an unset field of this type reads as Undefined rather than as
    /// a real kind.
    /// </summary>
    st_Undefined = 0,
    st_SpaceItem = 1,

    // Points - 3
    // ------------------------------------------
    st_Point3D = 101,
    /// <summary>
    /// Upper bound of the point band, so a point kind falls in 101 to 200. The numbers from 102 to
    /// 199 are unassigned.
    /// </summary>
    st_FreePoint3D = 200,
    // ------------------------------------------

    // Curves - 3
    // ------------------------------------------
    st_Curve3D = 201,
    st_Line3D = 202,
    st_LineSegment3D = 203,

    st_Arc3D = 204,
    st_Spiral = 205,
    st_ConeSpiral = 206,
    st_CurveSpiral = 207,
    st_CrookedSpiral = 208,

    st_PolyCurve3D = 209,
    st_Polyline3D = 210,
    st_Nurbs3D = 211,
    st_Bezier3D = 212,
    st_Hermit3D = 213,
    st_CubicSpline3D = 214,

    st_PlaneCurve = 215,
    st_OffsetCurve3D = 216,
    st_TrimmedCurve3D = 217,
    st_ReparamCurve3D = 218,
    st_BridgeCurve3D = 219,

    st_CharacterCurve3D = 220,
    st_ContourOnSurface = 221,
    st_ContourOnPlane = 222,
    st_SurfaceCurve = 223,
    st_SilhouetteCurve = 224,
    st_SurfaceIntersectionCurve = 225,
    st_BSpline = 226,
    st_Contour3D = 227,
    st_CoonsDerivative = 228,

    /// <summary>
    /// Closes the curve band at 300. Curve kinds use 201 to 228, leaving 229 to 299 unassigned.
    /// </summary>
    st_FreeCurve3D = 300,
    // ------------------------------------------

    // Surfaces - 3
    // ------------------------------------------
    st_Surface = 301,
    st_ElementarySurface = 302,
    st_Plane = 303,

    st_ConeSurface = 304,
    st_CylinderSurface = 305,
    st_SphereSurface = 306,
    st_TorusSurface = 307,

    st_SweptSurface = 308,
    st_ExtrusionSurface = 309,
    st_RevolutionSurface = 310,
    st_EvolutionSurface = 311,
    st_ExactionSurface = 312,
    st_ExpansionSurface = 313,
    st_SpiralSurface = 314,

    st_RuledSurface = 315,
    st_SectorSurface = 316,

    st_PolySurface = 317,
    st_HermitSurface = 318,
    st_SplineSurface = 319,
    st_GridSurface = 320,
    st_TriBezierSurface = 321,
    st_SimplexSurface = 322,

    st_OffsetSurface = 323,
    st_DeformedSurface = 324,
    st_NurbsSurface = 325,

    st_CornerSurface = 326,
    st_CoverSurface = 327,
    st_CoonsPatchSurface = 328,
    st_GregoryPatchSurface = 329,

    st_LoftedSurface = 330,
    st_ElevationSurface = 331,
    st_MeshSurface = 332,
    st_GregorySurface = 333,
    st_SmoothSurface = 334,

    st_ChamferSurface = 335,
    st_FilletSurface = 336,
    st_ChannelSurface = 337,
    st_FullFilletSurface = 338,

    st_JoinSurface = 339,

    st_CurveBoundedSurface = 340,
    st_BendedUnbendedSurface = 341,
    st_CylindricBendedSurface = 342,
    st_CylindricUnbendedSurface = 343,
    st_ConicBendedSurface = 344,
    st_ConicUnbendedSurface = 345,
    st_GregoryRibbonPatchSurface = 346,

    st_ExplorationSurface = 347,
    st_SectionSurface = 348,
    st_SimplexSpline = 349,

    /// <summary>
    /// Closes the surface band at 400, above the surface kinds at 301 to 349.
    /// </summary>
    st_FreeSurface = 400,
    // ------------------------------------------

    // Annotations -  2D/3D
    // ------------------------------------------
    st_Legend = 401,
    st_Marker = 402,
    st_Thread = 403,
    st_Symbol = 404,
    st_PointsSymbol = 405,
    st_Rough = 406,
    st_Leader = 407,
    st_Dimension3D = 408,
    st_LinearDimension3D = 409,
    st_DiameterDimension3D = 410,
    st_RadialDimension3D = 411,
    st_AngularDimension3D = 412,
    
    st_PMI = 413,               // Product and Manufacturing Information

    /// <summary>
    /// Closes the annotation band at 500, above the annotation kinds at 401 to 413.
    /// </summary>
    st_FreeLegend = 500,
    // ------------------------------------------

    // Complex elements
    // ------------------------------------------
    st_Item = 501,
    st_AssistedItem = 502,
    st_PointFrame = 503,
    st_WireFrame = 504,
    st_Solid = 505,
    st_Instance = 506,
    st_Assembly = 507,

    st_Mesh = 508,
    
    st_SpaceInstance = 509,
    st_PlaneInstance = 510,
    st_Collection = 511,
    /// <summary>
    /// Last member and upper bound of the complex-element band, whose kinds run from 501 to 511.
    /// </summary>
    st_FreeItem = 600
    // ------------------------------------------
}
