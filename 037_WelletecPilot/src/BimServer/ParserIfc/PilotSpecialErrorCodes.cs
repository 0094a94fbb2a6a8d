namespace Welletec.Pilot.BimServer.ParserIfc
{
    /// <summary>
    /// List of error codes added specifically for Pilot
    /// </summary>
    public enum PilotSpecialErrorCodes
    {
        /// <summary>
        /// Codes 1 to 47 are explicit and continuous. Keep existing numbers unchanged, since the
        /// values may be stored or logged.
        /// </summary>
        None = 0,
        
        /// <summary>
        /// IfcArbitraryOpenProfileDef violates template rule WR12:
        /// CurveDim = 2 : The profile should be a two dimensional curve
        /// </summary>
        IfcArbitraryOpenProfileDefWR12Violated = 1,

        /// <summary>
        /// IfcSurfaceCurveSweptAreaSolid SweptArea contains invalid data, where profile curve does not lie in reference surface
        /// </summary>
        IfcSurfaceCurveSweptAreaSolidBrokenData = 2,

        /// <summary>
        /// Some curve point projected onto surface was not projected successfully
        /// </summary>
        BrepConverterCurve3DOnSurfaceProjectionError = 3,

        /// <summary>
        /// Was unable to create an edge of a Brep face
        /// </summary>
        FailedToCreateEdgeOfBrepFaceError = 4,

        /// <summary>
        /// Was unable to create a surface for a Brep face
        /// </summary>
        FailedToCreateSurfaceOfBrepFaceError = 5,

        /// <summary>
        /// Was unable to create face contours of a Brep face
        /// </summary>
        FailedToCreateContoursOfBrepFaceError = 6,

        /// <summary>
        /// Was unable to instantiate a curved shape from a face surface geometry
        /// </summary>
        FailedToCreateCurveBoundedSurfaceOfBrepFaceError = 7,

        /// <summary>
        /// A loop that is inside some other loop comes out on top of it, it cannot be understood
        /// </summary>
        WrongLoopsInterpositionError = 8,

        /// <summary>
        /// C3D calculated a face geometry in a totally wrong position, not corresponding to the real geometry
        /// </summary>
        WrongCalculatedGeometryOfFaceError = 9,

        /// <summary>
        /// C3D calculated a face intersection line incorrectly, it does not pass thought the face at all and has a big
        /// deviation from the real one
        /// </summary>
        WrongCalculatedFacesIntersectionLineError = 10,

        /// <summary>
        /// Base loops of faces do not intersect (or we could not get this output from C3D), we should not consider
        /// such a model valid and consistent and therefore treat it as a shell with oriented edges
        /// </summary>
        FaceLoopsIntersectionError = 11,

        /// <summary>
        /// Planar loop has two almost neighbour edges with a big distance between them,
        /// which is likely an invalid model data
        /// </summary>
        PlanarLoopHasBigGapsError = 12,

        /// <summary>
        /// Reserved only for logging. Cannot be properly logged for now,
        /// because of the issues of adding edge curves to a loop
        /// </summary>
        FailedToClosePlanarLoopGapsError = 13,

        /// <summary>
        /// Due to a C3D drawback, not all resulted contours of a 3d curve projected on an edge
        /// are actually contours, so they cannot be discarded as some 3D proection artifacts.
        /// This error is generated when we encounter such a case. These clipping results cannot
        /// be discarded as false contours and need to be carefully examined.
        /// </summary>
        NonContourResultOf3DContourProjection = 14,

        /// <summary>
        /// IfcTrimmed curve has incorrect or insufficient trim point settings
        /// </summary>
        IncorrectTrimPointsInIfcTrimmedCurveSourceError = 15,

        /// <summary>
        /// Reserved only for logging. Cannot be properly logged for now,
        /// because of the issues of adding edge curves to a loop
        /// </summary>
        PolyLoopIsNotPlanarGeometrySourceError = 16,

        /// <summary>
        /// Reserved only for logging. Cannot be properly logged for now,
        /// because of the issues of adding edge curves to a loop
        /// </summary>
        EdgeCurveIsTooFarFromFaceSurfaceGeometrySourceError = 17,

        /// <summary>
        /// Reserved only for logging. Cannot be properly logged for now,
        /// because of the issues of adding edge curves to a loop
        /// </summary>
        VertexIsTooFarFromEdgeCurveGeometrySourceError = 18,

        /// <summary>
        /// Reserved only for logging. Cannot be properly logged for now,
        /// because of the issues of adding edge curves to a loop
        /// </summary>
        VertexIsTooFarFromFaceSurfaceGeometrySourceError = 19,

        /// <summary>
        /// The points of face loop polygons have too low precision to be trusted:
        /// using such a polygon can lead to data losses, such as geometric overlaps disappear.
        /// It is more responsible to set lower precision or just to ignore these inconsistent
        /// faces.
        /// </summary>
        DegenerateFaceLoopsGeometrySourceError = 20,

        /// <summary>
        /// Loops are incapable of being a single connected shape and/or form nested figures.
        /// This face has several outer loops - possibly a geometry source issue
        /// </summary>
        FaceHasMoreThanOneActualOuterLoopGeometrySourceError = 21,

        /// <summary>
        /// We could not walk along selfintersecting revolution surface
        /// </summary>
        SelfIntersectingRevolutionSurfaceGeometrySourceError = 22,

        /// <summary>
        /// We could not build a correct polygon for selfintersecting rev surface
        /// </summary>
        SelfIntersectingRevolutionSurfaceProjectionFailedGeometrySourceError = 23,

        /// <summary>
        /// Some of the shell edges are defined inconsistently across closed shell
        /// </summary>
        InconsistentEdgeOrientationClosedShellTopologySourceError = 24,

        /// <summary>
        /// Some of the shell edges are defined inconsistently across open shell
        /// </summary>
        InconsistentEdgeOrientationOpenShellTopologySourceError = 25,

        /// <summary>
        /// We register that there is a violation of manifoldness constraints in an IFC source b-rep model
        /// </summary>
        ShellEdgeHasMoreThanTwoIncidentFacesTopologySourceError = 26,

        /// <summary>
        /// A closed shell b-rep description does not form a closed shell because of some boundary edges
        /// </summary>
        BoundaryEdgesInClosedShellTopologySourceError = 27,

        /// <summary>
        /// Euler characteristic of a shell (V + F - E) is odd. This may be because of some broken data, because a regular solid model must
        /// have a zero Euler characteristic, at least; and it is an even number in any case.
        /// </summary>
        EulerCharacteristicIsOddTopologySourceError = 28,

        /// <summary>
        /// We find out that the faces supposed to build a solid form several unconnected sets of faces inside,
        /// that is why make further processing difficult and result in unpredictable results. We have to break
        /// the processing and consider such data broken.
        /// </summary>
        ShellHasUnconnectedPartsTopologySourceError = 29,

        /// <summary>
        /// General error when parsing and processing a complex IfcBooleanClippingResult object
        /// </summary>
        ParsingOfIfcBooleanClippingResultFailed = 30,

        /// <summary>
        /// Closed IfcBrep definitely not forming a watertight closed solid after attempt to form a body from shell closure data
        /// </summary>
        NotFullyClosedSolidForIfcClosedShell = 31,

        /// <summary>
        /// Inappropriately high stitching precision
        /// </summary>
        VeryLowStitchingPrecision = 32,

        /// <summary>
        /// Loops of closed solid do not form a correct CompoundSurface. The faces have been added as an unconnected
        /// set of surfaces, and a result may include some invalid results.
        /// </summary>
        FallenBackToUnconnectedSetOfFaces = 33,

        /// <summary>
        /// We fail to generate a solid or a compoundsurface for a solid model IFC object
        /// </summary>
        FailedToExtractAnyDataForSolid = 34,

        /// <summary>
        /// Reserved only for logging. Cannot be properly logged for now,
        /// because of the issues of adding edge curves to a loop
        /// </summary>
        SpatialLoopHasBigGaps = 35,

        /// <summary>
        /// On of the planar loops of an open b-rep has not been properly connected.
        /// So the shell was built partially before the flags are added to a loop
        /// BaseSurface curves.
        /// </summary>
        FaceLoopsAddedWithoutAccurateNestingVerification = 36,

        /// <summary>
        /// We had to downscale closed IfcBrep to be able to parse it,
        /// but unfortantely, in its resulting downscaled, but otherwise correct
        /// condition, it could not be treated as closed body by C3D. This entity has been parsed as an IfcClosedShell body.
        /// </summary>
        ClosedSolidWithoutTryFormBodyAfterDownscaling = 37,

        /// <summary>
        /// Records that a closed Brep was scaled down successfully so that it could be parsed.
        /// </summary>
        DownscalingSuccessful = 38,

        /// <summary>
        /// Records that scaling a closed Brep down did not succeed.
        /// </summary>
        DownscalingUnsuccessful = 39,

        /// <summary>
        /// Used experimental algorithm to build Brep solid in case of errors
        /// in standard algorithm
        /// </summary>
        UsedExperimentalAlgorithmForBuildingSolid = 40,

        /// <summary>
        /// Experimental algorithm failed to build Brep solid.
        /// We had in Brep model: planar, spherical, cylindrical, conical and toric faces.
        /// Or we had only two neighbors Brep flat faces.
        /// </summary>
        ExperimentalAlgorithmFailedToBuildSolid = 41,

        /// <summary>
        /// Experimental algorithm failed:
        /// Unsupported Ifc face type (not in [ifcFaceSurface, ifcSurfaceOfLinearExtrusion,
        /// ifcSurfaceOfRevolution]).
        /// Unsupported geometry (geometries are non-spherical or non-planar.
        /// Only spherical and planar supported)."
        /// </summary>
        UnsupportedByExperimentalBuildSolidAlgorithm = 42,

        /// <summary>
        /// We try to create a global mesh from all the faces of a Brep and connect the plane faces (that form a set of polygons)
        /// to the cylindrical, spherical and generic surface faces inside this mesh. This mesh then is split along identified polygons of
        /// the plane data. Contrary to other cases, we do not copy the existing Brep surfaces, but try to find the mesh chunks that correspond to the faces in most
        /// of the cases. With this approach we do not use the existing geomety details to eliminate extra tiny faces of the onld model,
        /// newly generated faces inside the previous surfaces which are tangent to them, but lie inside it in C3D Solid representation
        /// (which do not actually serve any purpose and which actually make harm at some operations such as intersections or union). We use the
        /// brute force method of getting low poly 3D polygonal represenation from data vertices and separate faces in it,
        /// which does not cause the mentioned problems, because we just mix the vertices of all the faces in a common pull
        /// and build the mesh anew. Contrary to the attempt to clean up the model by removing tiny 'sickness' faces, it becomes
        /// cleaner, but becomes some sort of independent unreproducible data. Fortunately this unreproducible state, which exist
        /// must treat differently due to the common sense in work with BRep models. This mesh is only used as intermediate
        /// step between brute force BREP models to exact BREP model restoration. The result of this operation is a pure
        /// mesh model (hence the error code), which is equivalent to polygonal data. So it must be treated differently
        /// at the following stackings of operations involving intersection or uniting operations.
        ///
        /// Currently used in connected plane and cylindrical sets processing
        /// </summary>
        UsedSimplifiedAlgorithmForPolygonalSolid = 43,

        /// <summary>
        /// The global mesh built from all available vertices of the Brep and found in it areas corresponding
        /// to the faces could not be used to build a valid high polygon mesh.
        /// This is a sign of invalid state of the parent geometry data.
        /// </summary>
        SimplifiedAlgorithmForPolygonalSolidFailed = 44,

        /// <summary>
        /// Due to some reasons, the mesh built as an intermediate step to solid high poly model could not be read as a valid mesh.
        /// This is a sign of invalid state of the parent geometry data.
        /// </summary>
        CannotGetMeshForSimplifiedAlgorithmForPolygonal = 45,

        /// <summary>
        /// Though the intermediary mesh was not formally watertight, it could be treated as a solid body, because the mesh nodes
        /// in this case are coincident and the closednes can be enforced by assigning manually the node edge indices that are intended to be so,
        /// but are not identical due to mesh generation inconsistency.
        ///
        /// Here we set such a closedness manually
        /// </summary>
        HighPolyMeshBuiltBySimplifiedAlgorithmSetClosedFormally = 46,

        /// <summary>
        /// We recognized an IfcOpenShell, because it has not specified the relevant object
        /// as closed explicitly. this opens opportuniteis to stitch models together by laminar join,
        /// because we can treat problematic not actually closed models as closed if they are tighly
        /// framed by openings
        /// </summary>
        DeclaredInSourceFileAsOpenShell = 47
    }
}
