/*
 * Converts an IFC boundary-representation shell into a C3D MbSolid and records the problems it
 * meets as enum codes in a caller-supplied collection. ProcessCore runs topology and geometry
 * checks first. It then tries three strategies in order: grid building for polygonal shells,
 * object-container import for clean closed shells, and a general face-by-face path. The general
 * path centres the shell; in each pass it refines edge curves to surface intersections, projects
 * every bound into its surface's parameter space, bounds the surfaces into MbFace objects, and
 * stitches each connected component with precision that grows tenfold on failure. When a body is
 * to be formed, the pass repeats on copies scaled down tenfold per step and falls back to the
 * unscaled pass if downscaling gives no closed solid. Built faces that could not be stitched are
 * gathered into an open shell, and the chosen pass's matrix is applied to the final solid.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.Bim.ParserIfc.IfcC3DConverters.Types;
using Welletec.Pilot.BimServer.ParserCore;
using Welletec.Pilot.BimServer.ParserIfc.IfcParsingContext;
using log4net;
using Net;
using C3D = Net;
using Math = System.Math;

namespace Welletec.Pilot.BimServer.ParserIfc.IfcC3DConverters.Types.IfcBrep
{
    /// <summary>
    /// An instance holds a parsing context, a logger and the caller's error collection; methods add
    /// diagnostics either to that collection directly or to a per-pass set that ProcessCore merges
    /// into it later.
    /// </summary>
    public class IfcBrepConverter
    {
        /// <summary>
        /// Upper bound on downscale steps: with the unscaled pass at step -1, the general path runs
        /// at most eleven passes, at scales 1, 0.1, 0.01 and so on down to 1e-10.
        /// </summary>
        private const int MaxDownscaleRetryNumber = 10;
        /// <summary>
        /// Factor by which each downscale step multiplies the scale; CleanUpContour also uses it as
        /// the 10% increment of its gap tolerance candidates.
        /// </summary>
        private const double DownscaleStepScalingChange = 0.1; // 10%
        /// <summary>
        /// A stitching precision counts as usable only while the smallest face diagonal exceeds 25
        /// times it; AdjustStartStitchingPrecision and IsStitchingPrecisionValid both compare
        /// against this ratio.
        /// </summary>
        private const double PrecisionMultiplierToCompareWithMinFaceSize = 25;
        private readonly BimParsingContext _context;
        private ILog _logger;
        /// <summary>
        /// Shared with the caller through the constructor, so codes added here are visible outside;
        /// typed as Enum so project codes and raw kernel result codes can sit side by side.
        /// </summary>
        private ICollection<Enum> _creationErrorDetails;

        public IfcBrepConverter(BimParsingContext context, ILog logger, ICollection<Enum> creationErrorDetails)
        {
            _context = context;
            _logger = logger;
            _creationErrorDetails = creationErrorDetails;
        }

        /// <summary>
        /// Public entry point; wraps ProcessCore and records FailedToExtractAnyDataForSolid when
        /// nothing at all, not even an unconnected set of faces, could be produced.
        /// </summary>
        public MbSolid Process(BimIfcShellData shellData)
        {
            var mbSolid = ProcessCore(shellData);
            if (mbSolid == null)
                _creationErrorDetails.Add(PilotSpecialErrorCodes.FailedToExtractAnyDataForSolid);

            return mbSolid;
        }

        /// <summary>
        /// Strategies run in order: polygonal grid building, then container import, then the
        /// general path with stitching and downscale retries. An earlier strategy returns at once
        /// on success and otherwise falls through; codes from every strategy tried stay in the
        /// collection.
        /// </summary>
        private MbSolid ProcessCore(BimIfcShellData shellData)
        {
            shellData.CheckGeometry(_logger, _creationErrorDetails, out var someBaseSurfacesLost);
            var topologyIssues = shellData.CheckTopology();

            // Topology flags are reported as source errors; edge orientation problems get
            // different codes for closed and open shells.
            if (topologyIssues.HasFlag(ShellTopologyIssues.HasInconsistentEdgeOrientation))
                _creationErrorDetails.Add(shellData.IsClosed ? PilotSpecialErrorCodes.InconsistentEdgeOrientationClosedShellTopologySourceError : PilotSpecialErrorCodes.InconsistentEdgeOrientationOpenShellTopologySourceError);

            // Boundary edges are expected in an open shell, so they are reported only when the
            // shell claims to be closed.
            if (topologyIssues.HasFlag(ShellTopologyIssues.HasBoundaryEdges))
            {
                if (shellData.IsClosed)
                    _creationErrorDetails.Add(PilotSpecialErrorCodes.BoundaryEdgesInClosedShellTopologySourceError);
            }

            if (topologyIssues.HasFlag(ShellTopologyIssues.HasTShapedEdges))
                _creationErrorDetails.Add(PilotSpecialErrorCodes.ShellEdgeHasMoreThanTwoIncidentFacesTopologySourceError);

            if (topologyIssues.HasFlag(ShellTopologyIssues.EulerCharacteristicIsOdd))
                _creationErrorDetails.Add(PilotSpecialErrorCodes.EulerCharacteristicIsOddTopologySourceError);

            // Faces lacking complete initial data are skipped by BuildFaces; this flag turns off
            // body forming in the general path and the container import below, and is passed to
            // the polygonal check.
            var someSurfacesMissing = shellData.Faces.Any(f => !f.HasCompleteInitialData);
            if (someSurfacesMissing)
            {
                _logger.Error("Failed to create surfaces for some of the faces");
                _creationErrorDetails.Add(PilotSpecialErrorCodes.FailedToCreateSurfaceOfBrepFaceError);
            }

            if (shellData.IsPolygonalShell)
            {
                var solid = ProcessPolygonal(shellData, topologyIssues, someSurfacesMissing);
                if (solid != null)
                    return solid;
            }

            // Container import is kept for closed shells with every surface present and no serious
            // closed-shell issue; the context option can switch it off entirely.
            if (_context.UseOptimizedBrepModelBuildingAlgorithm && shellData.IsClosed && !someSurfacesMissing && !topologyIssues.HasSeriousIssuesForClosedShell())
            {
                var solid = ProcessExperimental(shellData);
                if (solid != null)
                    return solid;
            }

            // The general path works on a copy moved so that the approximate bounding box centre
            // sits at the origin; an empty box leaves moveToOrigin null.
            var boundingBox = shellData.ApproximateBoundingBox;
            MbVector3D moveToOrigin = null;
            if (!boundingBox.IsEmpty())
            {
                MbCartPoint3D p = new MbCartPoint3D();
                boundingBox.GetCenter(p);
                moveToOrigin = new MbVector3D(-p.GetX(), -p.GetY(), -p.GetZ());
            }

            // Two snapshots of pass state: current is overwritten by every pass, while prev is
            // filled only by the unscaled pass in the finally block, so it can be restored when
            // downscaling gives no closed solid.
            BimIfcShellData currentShellData = null;
            MbSolid currentSolidForm = null;
            bool currentSolidShouldBeTried = false;
            MbeStitchResType currentStitchResCode = MbeStitchResType.MB_INDEF;
            bool currentStitchTooLowPrecision = false;
            MbMatrix3D currentMoveMatrix = null;
            HashSet<Enum> currentSolidLocalErrors = null;

            BimIfcShellData prevShellData = null;
            MbSolid prevSolidForm = null;
            bool prevSolidShouldBeTried = false;
            MbeStitchResType prevStitchResCode = MbeStitchResType.MB_INDEF;
            bool prevStitchTooLowPrecision = false;
            MbMatrix3D prevMoveMatrix = null;

            HashSet<Enum> prevSolidLocalErrors = null;

            // Set once any downscaled pass gets past the precision cutoff; decides whether
            // DownscalingSuccessful or DownscalingUnsuccessful is emitted.
            bool someDownscaleES = false;

            // With a single face there is nothing to stitch: the loop stops after building it, and
            // the end fallback turns the face into the solid without the
            // FallenBackToUnconnectedSetOfFaces code.
            var singleFaceMode = shellData.Faces.Count == 1;

            // Body forming is tried only for shells declared closed with no edge shared by more
            // than two faces, and only when every face had complete data.
            var shouldTryToFormBodyByGeneralAlgorithmInitially = shellData.IsClosed
                                                                 && !topologyIssues.HasFlag(ShellTopologyIssues.HasTShapedEdges);

            var tryFormSolidGeneral = shouldTryToFormBodyByGeneralAlgorithmInitially && !someSurfacesMissing;
            // Any topology flag at all, not just a serious one, makes stitching accept an unclosed
            // result.
            var currentTopologyIssuesHaveNoSeriousProblems = topologyIssues == ShellTopologyIssues.None;

            // downscaleStep starts at -1 for the unscaled pass and stepScale at 1; the
            // for-increment moves both, so step 0 uses scale 0.1, step 1 uses 0.01, and so on.
            int downscaleStep = -1;
            double stepScale = 1;
            int prevShellBuildingFaceLosses = 0;

            // The unscaled pass always runs; further passes run only while a body is to be formed.
            // A continue still runs the increment and the finally block. The loop stops early in
            // single face mode, when a downscaled pass loses more faces than the last, or once
            // stitching gives acceptable solids.
            for (;
                 downscaleStep == -1 || tryFormSolidGeneral && downscaleStep < MaxDownscaleRetryNumber;
                 downscaleStep++, stepScale *= DownscaleStepScalingChange)
            {
                try
                {
                    // Each pass gets the shell through GetTransformedCopy at the pass's scale; the
                    // matrix returned with it is kept so the final solid can be transformed by it.
                    var preDsShellData = shellData.GetTransformedCopy(moveToOrigin, stepScale, out var preDsCentringMatrix);
                    // Downscaled passes stop once the scaled precision falls below 2e-10; only
                    // passes that get past this check count as downscaling for the final codes.
                    if (downscaleStep >= 0)
                    {
                        // break after limit downscaled
                        if (preDsShellData.Precision < 2e-10)
                            break;

                        _logger.Warn($"Downscale step {downscaleStep}");
                        someDownscaleES = true;
                    }

                    currentShellData = preDsShellData;
                    currentSolidForm = null;
                    currentSolidShouldBeTried = false;
                    currentStitchResCode = MbeStitchResType.MB_INDEF;
                    currentStitchTooLowPrecision = false;
                    currentMoveMatrix = preDsCentringMatrix;

                    // Errors of this pass go to a private set and reach the shared collection only
                    // if this pass is the one finally chosen, so abandoned passes leave no codes
                    // behind.
                    currentSolidLocalErrors = new HashSet<Enum>();

                    // this should be put here because the downscale tryings and results distinction by similarity
                    BuildEdges(currentShellData.EdgeMap, currentShellData.Precision, currentSolidLocalErrors);

                    var faces = currentShellData.Faces.ToList();

                    var numberOfLostFacesSingle = 0;
                    // Counts faces whose contours, bounded surface or geometry check failed in
                    // this pass.
                    BuildFaces(faces, currentSolidLocalErrors, ref numberOfLostFacesSingle);

                    if (singleFaceMode)
                        break;

                    // currentSolidForm was reset to null above, so after this break the result is
                    // not closed and the unscaled snapshot is restored.
                    if (downscaleStep >= 0 && numberOfLostFacesSingle > prevShellBuildingFaceLosses)
                    {
                        _logger.Error("Stopped downscaling as result gets worse");
                        break;
                    }

                    // Example: the unscaled pass loses 2 faces; step 0 loses 1, stores 1 here and
                    // is then skipped for its losses; a step 1 losing 3 would stop the loop.
                    prevShellBuildingFaceLosses = numberOfLostFacesSingle;

                    var facesPreview =
                        currentShellData.Faces.Select(f => f.MbFace)
                            .Where(f => f != null).ToList();
                    var faceBuildingWereSomeFacesLost = numberOfLostFacesSingle > 0;

                    // With no face built the pass yields nothing and the loop goes on to the next
                    // scale, if any.
                    if (!facesPreview.Any())
                    {
                        _logger.Warn("No faces were created");
                        continue;
                    }

                    // Downscaled passes are stitched only when every face was built; the unscaled
                    // pass stitches despite losses, but then without forming a body.
                    if (downscaleStep >= 0 && faceBuildingWereSomeFacesLost)
                    {
                        _logger.Warn("Cancel this downscale retry step because some faces were lost");
                        continue;
                    }

                    // V Stitching V

                    if (facesPreview.Count > 1)
                    {
                        // Stitching runs only with two or more built faces. A body is formed only
                        // when requested for the shell and no face was lost in this pass; an
                        // unclosed result is allowed whenever no body is formed or the topology
                        // has any reported issue.
                        bool tryFormSolidCurr = tryFormSolidGeneral && !faceBuildingWereSomeFacesLost;
                        bool allowUnclosedResult = !tryFormSolidCurr || !currentTopologyIssuesHaveNoSeriousProblems;

                        var stitchingResults = new List<(MbSolid, MbeStitchResType , bool, bool)>(); // solid, stitchingCode, veryLowStitchingPrecision, triedFormBody

                        // Every connected component starts stitching from the same precision, that
                        // of the current copy.
                        var precisionStitchStartAttempt = currentShellData.Precision;
                        bool currentAndAllSolidsArePermitted;
                        foreach (var facesComponent in currentShellData.GetSeparatedComponentsFaces())
                        {
                            var stitchingResult = StitchComponentFaces(facesComponent, tryFormSolidCurr, allowUnclosedResult, precisionStitchStartAttempt, out var stitchingResultCode, out var veryLowStitchingPrecision, out var triedFormBody);

                            stitchingResults.Add((stitchingResult, stitchingResultCode, veryLowStitchingPrecision, triedFormBody));
                        }

                        // A solid is acceptable when a body was requested and it is closed, or
                        // when no body was requested and it simply exists.
                        bool currentSolidIsPermitted(MbSolid resultSolid) => resultSolid != null && (tryFormSolidGeneral && resultSolid.IsClosed() || !tryFormSolidGeneral);

                        if (stitchingResults.Count == 1)
                        {
                            (currentSolidForm, var stitchingResultCode, var curStitchTooLowPrecision, var triedFormBody) = stitchingResults[0];

                            // With one component its stitch outcome becomes the pass outcome
                            // directly.
                            currentStitchResCode = stitchingResultCode;
                            currentStitchTooLowPrecision = curStitchTooLowPrecision;
                            currentSolidShouldBeTried = triedFormBody;

                            currentAndAllSolidsArePermitted = currentSolidIsPermitted(currentSolidForm);
                        }
                        else
                        {
                            // For several components the non-null pieces are merged, the first
                            // non-Ok code stands for the pass, low precision in any piece marks
                            // the pass, and body forming counts as tried only if every piece tried
                            // it.
                            _logger.Warn($"Shell defined at #{currentShellData.IfcLbl} has {stitchingResults.Count} unconnected parts");

                            currentSolidLocalErrors.Add(PilotSpecialErrorCodes.ShellHasUnconnectedPartsTopologySourceError);
                            
                            currentSolidForm = Welletec.Pilot.Bim.ParserIfc.IfcC3DConverters.Types.IfcHelpers.GetMergedSolid(stitchingResults.Where(r => r.Item1 != null).Select(r => r.Item1).ToList(), false, currentSolidLocalErrors);

                            currentStitchResCode = stitchingResults.All(r => r.Item2 == MbeStitchResType.Ok)
                                ? MbeStitchResType.Ok
                                : stitchingResults.First(r => r.Item2 != MbeStitchResType.Ok).Item2;

                            currentStitchTooLowPrecision = stitchingResults.Any(r => r.Item3);
                            currentSolidShouldBeTried = stitchingResults.All(r => r.Item4);

                            // The loop may stop only when each component's own result is
                            // acceptable, not merely the merged solid.
                            currentAndAllSolidsArePermitted = stitchingResults.All(r => currentSolidIsPermitted(r.Item1));
                        }

                        // ^ Stitching ^
                        if (currentAndAllSolidsArePermitted)
                            break; // optimistic assumption that if the only one connected unit and producing an allowed solid
                    }


                }
                finally
                {
                    // Runs on break and continue as well, so the unscaled pass is snapshotted
                    // however its iteration ends.
                    if (downscaleStep == -1)
                    {
                        prevShellData = currentShellData;
                        prevSolidForm = currentSolidForm;
                        prevSolidShouldBeTried = currentSolidShouldBeTried;
                        prevStitchResCode = currentStitchResCode;
                        prevStitchTooLowPrecision = currentStitchTooLowPrecision;
                        prevMoveMatrix = currentMoveMatrix;
                        prevSolidLocalErrors = currentSolidLocalErrors;
                    }
                }
            }

            // Closed here means a non-null solid, an Ok stitch code and a solid that reports
            // itself closed.
            var solidIsClosed = currentSolidForm != null && currentStitchResCode == MbeStitchResType.Ok && currentSolidForm.IsClosed();

            // A closed result whose final stitch did not form a body is flagged and treated as not
            // closed; after downscaling this brings back the unscaled snapshot.
            if (solidIsClosed && !currentSolidShouldBeTried)
            {
                _creationErrorDetails.Add(PilotSpecialErrorCodes.ClosedSolidWithoutTryFormBodyAfterDownscaling);
                solidIsClosed = false;
            }

            if (someDownscaleES && solidIsClosed)
                _creationErrorDetails.Add(PilotSpecialErrorCodes.DownscalingSuccessful);

            // When downscaling ran without a closed result, all pass state returns to the unscaled
            // pass, including its matrix and its error set.
            if (someDownscaleES && !solidIsClosed)
            {
                _creationErrorDetails.Add(PilotSpecialErrorCodes.DownscalingUnsuccessful);

                currentSolidForm = prevSolidForm;
                currentSolidShouldBeTried = prevSolidShouldBeTried;
                currentShellData = prevShellData;
                currentStitchResCode = prevStitchResCode;
                currentStitchTooLowPrecision = prevStitchTooLowPrecision;
                currentMoveMatrix = prevMoveMatrix;
                currentSolidLocalErrors = prevSolidLocalErrors;
            }

            // Only the chosen pass's local errors reach the shared collection.
            foreach (var e in currentSolidLocalErrors)
                _creationErrorDetails.Add(e);

            // Single face mode never stitches, so its code is still MB_INDEF and is not reported;
            // in the other cases MB_INDEF is reported when no stitching happened.
            if (!singleFaceMode && currentStitchResCode != MbeStitchResType.Ok)
            {
                _logger.Warn($"Final stitching result {currentStitchResCode}. Solid obtained: {currentSolidForm != null}. Shell label: {shellData.IfcLbl}");
                _creationErrorDetails.Add(currentStitchResCode);
            }

            // Checked against the original shell's declared closure, not against a copy.
            if (shellData.IsClosed && currentSolidForm != null && !currentSolidForm.IsClosed())
            {
                _logger.Warn($"The final result is not closed. Shell label: {shellData.IfcLbl}");
                _creationErrorDetails.Add(PilotSpecialErrorCodes.NotFullyClosedSolidForIfcClosedShell);
            }

            if (currentStitchTooLowPrecision)
                _creationErrorDetails.Add(PilotSpecialErrorCodes.VeryLowStitchingPrecision);

            // Without a stitched solid, the faces built in the chosen pass are gathered into an
            // open shell; if none were built the method returns null and Process records the
            // failure.
            if (currentSolidForm == null)
            {
                var facesNotNull = currentShellData.Faces.Select(f => f.MbFace)
                    .Where(f => f != null)
                    .ToList();
                if (facesNotNull.Count > 0)
                {
                    if (!singleFaceMode)
                    {
                        _logger.Warn("Fallen back to unconnected set of faces");
                        _creationErrorDetails.Add(PilotSpecialErrorCodes.FallenBackToUnconnectedSetOfFaces);
                    }

                    currentSolidForm = AddFacesToSolid(facesNotNull);
                }
            }

            // The chosen pass's matrix is applied to the result whether it was stitched or
            // gathered.
            if (currentSolidForm != null && currentMoveMatrix != null)
                currentSolidForm.Transform(currentMoveMatrix);

            return currentSolidForm;
        }

        /// <summary>
        /// Builds the whole shell in one kernel call from the grid that GetGrid gives, using
        /// GridSolid, then validates it with CheckAndFixPolygonalResult. A null return sends
        /// ProcessCore on to the other strategies; only success records
        /// UsedSimplifiedAlgorithmForPolygonalSolid.
        /// </summary>
        private MbSolid ProcessPolygonal(BimIfcShellData shellData, ShellTopologyIssues topologyIssues, bool someBaseSurfacesLost)
        {
            var grid = shellData.GetGrid();
            if (grid == null)
            {
                _creationErrorDetails.Add(PilotSpecialErrorCodes.CannotGetMeshForSimplifiedAlgorithmForPolygonal);
                return null;
            }

            var solidPtr = new SptrMbSolid();
            // The flags and name maker go straight into MbGridShellParams; a non-OK code and an
            // empty solid pointer both count as failure.
            var resultCode = C3D.action_solid_c.GridSolid(grid, new MbGridShellParams(false, true, false, false, NameMakerFactory.Create()), solidPtr);
            var mbSolid = resultCode == MbResultType.MB_OK
                ? GetStitchingSolidResult(solidPtr)
                : null;

            if (mbSolid != null)
                mbSolid = CheckAndFixPolygonalResult(mbSolid, shellData, topologyIssues, someBaseSurfacesLost);

            if (mbSolid == null)
            {
                _creationErrorDetails.Add(PilotSpecialErrorCodes.SimplifiedAlgorithmForPolygonalSolidFailed);
                return null;
            }

            _logger.Debug($"The solid for #{shellData.IfcLbl} was built by simplified algorithm for polygonal models");
            _creationErrorDetails.Add(PilotSpecialErrorCodes.UsedSimplifiedAlgorithmForPolygonalSolid);
            return mbSolid;
        }

        /// <summary>
        /// Closed results get their orientation verified. Open results from an open shell pass
        /// unchanged. Open results from a closed shell pass with
        /// NotFullyClosedSolidForIfcClosedShell when the source has serious issues or lost
        /// surfaces; otherwise more than 1500 faces are closed formally and fewer are rejected,
        /// which sends ProcessCore on to the other strategies.
        /// </summary>
        private MbSolid CheckAndFixPolygonalResult(MbSolid resSolid, BimIfcShellData shellData, ShellTopologyIssues topologyIssues, bool someBaseSurfacesLost)
        {
            if (resSolid.IsClosed())
            {
                VerifyOutwardOriented(resSolid);
            }
            else
            {
                if (shellData.IsClosed)
                {
                    if (topologyIssues.HasSeriousIssuesForClosedShell() || someBaseSurfacesLost)
                    {
                        if (shellData.Faces.Count > 1) // In C3D single-face solids are closed by default
                            _creationErrorDetails.Add(PilotSpecialErrorCodes.NotFullyClosedSolidForIfcClosedShell);
                    }
                    else
                    {
                        if (resSolid.GetFacesCount() > 1500)
                        {
                            // Marks the shell closed by flag only; its geometry is not changed.
                            resSolid.GetShell().SetClosed(true);
                            _creationErrorDetails.Add(PilotSpecialErrorCodes.HighPolyMeshBuiltBySimplifiedAlgorithmSetClosedFormally);
                        }
                        else
                        {
                            return null;
                        }
                    }
                }
            }

            return resSolid;
        }

        /// <summary>
        /// Imports the shell through the kernel converter from the container given by
        /// GetObContainer, with similar-face joining turned off. The solid must pass
        /// CheckAndFixObContainerResult; any failure records
        /// ExperimentalAlgorithmFailedToBuildSolid and returns null, so ProcessCore moves on to the
        /// general path.
        /// </summary>
        private MbSolid ProcessExperimental(BimIfcShellData shellData)
        {
            var obContainer = shellData.GetObContainer();
            if (obContainer == null)
            {
                _creationErrorDetails.Add(PilotSpecialErrorCodes.UnsupportedByExperimentalBuildSolidAlgorithm);
                return null;
            }

            var property = new ConvConvertorProperty3D();
            property.SetJoinsimilarfaces(false);
            var property3D = property.GetIconvertorProperty3D();
            // Transfer ownership to ConvConvertorProperty3D object
            var convertorPtr = new StdSharedPtrC3DConvUserObContainer(obContainer);

            var solidPtr = new SptrMbSolid();
            var resultCode = C3D.conv_ob_container_ext_c.ImportSolid(solidPtr, convertorPtr, property3D, null);

            // don't destruct property3D because it will be disposed during ImportSolid
            var mbSolid = GetStitchingSolidResult(solidPtr); // returned solid closed state is checked
            MbSolid resSolid = null;
            // The import counts only with an ok converter code, a solid and a non-null native
            // shell.
            if (resultCode == MbeConvResType.ok && mbSolid != null && !mbSolid.GetShell().IsNullNative)
                resSolid = CheckAndFixObContainerResult(mbSolid, shellData.Precision);

            if (resSolid == null)
            {
                _creationErrorDetails.Add(PilotSpecialErrorCodes.ExperimentalAlgorithmFailedToBuildSolid);
                return null;
            }

            // The coplanar merge is optional and keeps the existing shell if any of its own checks
            // fail.
            if (_context.UniteCoplanarFacesInBrepModels)
                UniteCoplanarFaces(mbSolid, shellData.Precision);

            _logger.Debug($"The solid for #{shellData.IfcLbl} was built by experimental algorithm");
            _creationErrorDetails.Add(PilotSpecialErrorCodes.UsedExperimentalAlgorithmForBuildingSolid);
            return resSolid;
        }

        /// <summary>
        /// Rejects the imported solid unless vertex tolerances are in bounds, each loop of each
        /// face is connected within precision, no face has wrong loop interposition and the faces
        /// form one connected set; orientation is then verified and reversed if needed.
        /// </summary>
        private MbSolid CheckAndFixObContainerResult(MbSolid resSolid, double precision)
        {
            if (!CheckVerticesTolerance(resSolid.GetShell(), precision))
                return null;

            var solidFaces = new List<MbFace>((int)resSolid.GetFacesCount());
            for (ulong i = 0; i < resSolid.GetFacesCount(); i++)
            {
                var face = resSolid.GetFace(i);
                for (ulong j = 0; j < face.GetLoopsCount(); j++)
                {
                    var loop = face.GetLoop(j);
                    // distance and gap both start at the shell precision and are passed by ref to
                    // the kernel check.
                    var distance = precision;
                    var gap = precision;
                    if (!C3D.check_geometry_c.CheckLoopConnection(face, loop, ref distance, ref gap))
                        return null;
                }

                if (!C3D.check_geometry_c.CheckLoopsInterposition(face))
                    return null;

                solidFaces.Add(face);
            }

            if (!AreFacesConnected(solidFaces))
                return null;

            VerifyOutwardOriented(resSolid);

            return resSolid;
        }

        /// <summary>
        /// Walks vertices by index until GetVertex returns null or a null native wrapper, and fails
        /// at the first vertex whose tolerance exceeds the limit.
        /// </summary>
        private bool CheckVerticesTolerance(MbFaceShell shell, double precision)
        {
            // The limit never drops below 1e-05: precision 1e-7 gives 1e-05, precision 1e-3 gives
            // 1e-3.
            var graniAlgorithmTol = Math.Max(1e-05, precision);
            for (ulong i = 0; ; i++)
            {
                var v = shell.GetVertex(i);
                if (v == null)
                    break;
                if (v.IsNullNative)
                    break;
                if (v.GetTolerance() > graniAlgorithmTol)
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Acts only when the kernel says the shell definitely faces inward; True or an
        /// undetermined answer leaves it alone.
        /// </summary>
        private void VerifyOutwardOriented(MbSolid solid)
        {
            if (C3D.check_geometry_c.IsOrientedOutward(solid.GetShell()) != ThreeStates.False)
                return;
            // Try to fix
            var shell = solid.GetShell().Duplicate();
            // The reversal is done on a duplicate and replaces the solid's shell only if the copy
            // is confirmed outward, so a failed fix leaves the solid as it was.
            shell.Reverse();
            if (C3D.check_geometry_c.IsOrientedOutward(shell) == ThreeStates.True)
                solid.SetShell(shell);
        }

        /// <summary>
        /// Stitches one connected component and optionally merges its coplanar faces; the out
        /// values pass straight through from StitchFacesBatch.
        /// </summary>
        private MbSolid StitchComponentFaces(List<MbFace> faces, bool tryFormSolidCurr, bool allowUnclosed, double precision, out MbeStitchResType stitchingResultCode, out bool veryLowStitchingPrecision, out bool triedFormBody)
        {
            var solidBodyPreview = StitchFacesBatch(faces, tryFormSolidCurr, allowUnclosed, precision, out stitchingResultCode, out veryLowStitchingPrecision, out triedFormBody);

            if (solidBodyPreview != null)
            {
                var closed = solidBodyPreview.IsClosed();
                if (_context.UniteCoplanarFacesInBrepModels)
                    UniteCoplanarFaces(solidBodyPreview, precision);
            }

            return solidBodyPreview;
        }

        /// <summary>
        /// Merges coplanar faces on a duplicate shell and swaps it in only when the faces were
        /// connected beforehand and the merged shell keeps vertex tolerances and loop
        /// interposition; any failure leaves the solid untouched.
        /// </summary>
        private void UniteCoplanarFaces(MbSolid solid, double precision)
        {
            var faces = new List<MbFace>((int)solid.GetFacesCount());
            for (ulong i = 0; i < solid.GetFacesCount(); i++)
                faces.Add(solid.GetFace(i));

            if (!AreFacesConnected(faces))
                return;

            var shell = solid.GetShell().Duplicate();
            // As soon as UnifyOwnComplanarFaces may change bloop items pregions which should be up to date, we turn on ConsiderLoopRegionsMoving
            if (!C3D.action_general_c.UnifyOwnComplanarFaces(shell, NameMakerFactory.Create(), true))
                return;

            if (!CheckVerticesTolerance(shell, precision))
                return;

            if (!CheckFaceLoopsInterposition(shell))
                return;

            solid.SetShell(shell);
        }

        /// <summary>
        /// True only when every face passes the kernel loop interposition check; a shell with no
        /// faces passes.
        /// </summary>
        private bool CheckFaceLoopsInterposition(MbFaceShell shell)
        {
            for (ulong i = 0; i < shell.GetFacesCount(); i++)
            {
                if (!C3D.check_geometry_c.CheckLoopsInterposition(shell.GetFace(i)))
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Copies the faces into a kernel face array sized up front and asks the kernel whether
        /// they form one connected set.
        /// </summary>
        private bool AreFacesConnected(List<MbFace> faces)
        {
            var faceArray = C3DHelpers.GetFaceArrayUnsafe(faces.Count);
            foreach (var f in faces)
                faceArray.Add(f);
            return C3D.check_geometry_c.CheckFacesConnection(faceArray);
        }

        /// <summary>
        /// Gathers faces into one shell without stitching; ProcessCore's fallback uses it so built
        /// faces survive when stitching gives nothing.
        /// </summary>
        private MbSolid AddFacesToSolid(List<MbFace> faces)
        {
            var faceShell = new MbFaceShell();
            foreach (var face in faces)
                faceShell.AddFace(face);
            faceShell.CheckClosed(false);
            return new MbSolid(faceShell, null);
        }


        /// <summary>
        /// Breadth-first walk over face adjacency from the first face with an MbFace, attaching
        /// faces one at a time through StitchShells without body forming. Faces without an MbFace
        /// are not attached but still pass the walk on; a face that fails to attach does not. First
        /// throws if no face has an MbFace.
        /// </summary>
        private MbSolid StitchFacesSequential(BimIfcShellData shellData, bool allowUnclosed)
        {
            BimIfcFace startFace = shellData.Faces.First(f => f.MbFace != null);
            var queue = new Queue<BimIfcFace>();
            queue.Enqueue(startFace);
            var processedItems = new HashSet<BimIfcFace> { startFace };

            MbSolid mbSolid = null;
            // Holds the smallest bounding-box diagonal among faces seen so far; StitchShells takes
            // it as the minimum face size.
            double biggestConnectedFacesDiagonalCube = double.MaxValue;
            while (queue.Any())
            {
                var currFace = queue.Dequeue();
                bool addedToSolid = false;
                if (currFace.MbFace != null)
                {
                    if (mbSolid == null)
                    {
                        var singleFaceShells = new MbFaceShell(currFace.MbFace);
                        singleFaceShells.CheckClosed(false);
                        mbSolid = new MbSolid(singleFaceShells, null);
                        double diag = mbSolid.GetCube().GetDiagonal();
                        biggestConnectedFacesDiagonalCube = Math.Min(biggestConnectedFacesDiagonalCube, diag);
                        addedToSolid = true;
                    }
                    else
                    {
                        var solidVector = C3DHelpers.GetSolidVector();
                        solidVector.push_back(mbSolid);
                        var singleFaceShells = new MbFaceShell(currFace.MbFace);
                        singleFaceShells.CheckClosed(false);
                        var singleFaceSolid = new MbSolid(singleFaceShells, null);
                        solidVector.push_back(singleFaceSolid);

                        double diag = singleFaceSolid.GetCube().GetDiagonal();
                        biggestConnectedFacesDiagonalCube = Math.Min(biggestConnectedFacesDiagonalCube, diag);

                        // Body forming is fixed off here, so allowUnclosedCurr is always true and
                        // each attachment may stay open.
                        const bool trySinlidFormBody = false;
                        bool allowUnclosedCurr = !trySinlidFormBody || allowUnclosed;
                        var res = StitchShells(solidVector, biggestConnectedFacesDiagonalCube, trySinlidFormBody, allowUnclosedCurr,
                            shellData.Precision, out _, out _, out _);

                        if (res != null)
                        {
                            _logger.Debug($"ATTACHED FACE {currFace.FaceId}");
                            mbSolid = res;
                            addedToSolid = true;
                        }
                        else
                        {
                            _logger.Error("!!! FAILED TO ATTACH FACE !!!");
                        }
                    }
                }

                if (addedToSolid || currFace.MbFace == null)
                {
                    foreach (var bound in currFace.Bounds)
                    {
                        foreach (var orientedEdge in bound.OrientedEdges)
                        {
                            // Each edge contributes only the first incident face other than the
                            // current one; the processed set keeps a face from being queued twice.
                            var nextFace = orientedEdge.Edge.IncidentFaces.FirstOrDefault(f => f != currFace);
                            if (nextFace != null)
                            {
                                if (!processedItems.Contains(nextFace))
                                {
                                    processedItems.Add(nextFace);
                                    queue.Enqueue(nextFace);
                                }
                            }
                        }
                    }
                }

            }

            return mbSolid;
        }


        /// <summary>
        /// Wraps each face in its own single-face solid and stitches them together. Empty input
        /// gives MB_EMPTY and null; a single face returns its own solid with MB_EMPTY and no body
        /// forming, without calling the stitcher.
        /// </summary>
        private MbSolid StitchFacesBatch(List<MbFace> faces, bool tryFormBody, bool allowUnclosed, double startPrecision, out MbeStitchResType outStitchResult, out bool veryLowStitchingPrecision, out bool finalTryFormBody)
        {
            if (!faces.Any())
            {
                outStitchResult = MbeStitchResType.MB_EMPTY;
                veryLowStitchingPrecision = false;
                finalTryFormBody = false;
                return null;
            }

            var solidVector = C3DHelpers.GetSolidVector();
            // Ends as the smallest face bounding-box diagonal, which bounds the usable stitching
            // precision.
            double biggestConnectedFacesDiagonalCube = double.MaxValue;
            foreach (var face in faces)
            {
                var faceShell = new MbFaceShell(face);
                faceShell.CheckClosed(false);
                var singleFaceSolid = new MbSolid(faceShell, null);
                solidVector.push_back(singleFaceSolid);
                double diag = singleFaceSolid.GetCube().GetDiagonal();
                biggestConnectedFacesDiagonalCube = Math.Min(biggestConnectedFacesDiagonalCube, diag);
            }

            if (faces.Count == 1)
            {
                // intercept single face situation 
                outStitchResult = MbeStitchResType.MB_EMPTY;
                veryLowStitchingPrecision = false;
                finalTryFormBody = false;
                return solidVector.get_elem(0);
            }

            return StitchShells(solidVector, biggestConnectedFacesDiagonalCube, tryFormBody, allowUnclosed, startPrecision, out outStitchResult, out veryLowStitchingPrecision, out finalTryFormBody);
        }

        /// <summary>
        /// Stitches at an adjusted start precision and, on failure, retries in series at coarser
        /// precision. Example with start 1e-6: a failure leads to retries at 1e-5, 1e-4 and 1e-3;
        /// success at 1e-3 leaves stepPrecision at 1e-2, above 1.001e-3, so
        /// veryLowStitchingPrecision is set, while success at 1e-4 leaves 1e-3 and does not set it.
        /// finalTryFormBody tells whether the last series still formed a body.
        /// </summary>
        private MbSolid StitchShells(StdVectorSptrMbSolid solids, double minFaceSize, bool tryFormBody, bool allowUnclosed,
            double startPrecision, out MbeStitchResType outStitchResult, out bool veryLowStitchingPrecision, out bool finalTryFormBody)
        {
            finalTryFormBody = tryFormBody;
            veryLowStitchingPrecision = false;
            startPrecision = AdjustStartStitchingPrecision(startPrecision, minFaceSize);

            var stitchParams = new MbShellStitchParams(NameMakerFactory.Create(), tryFormBody,
                startPrecision, true /* prevent shells to intersect during stitching */);
            var solidPtr = new SptrMbSolid();
            var stichkingResult = C3D.action_shell_c.StitchShells(solids, stitchParams, solidPtr);

            // The first attempt's solid stays the result unless a retry replaces it.
            var result = GetStitchingSolidResult(solidPtr);

            if (stichkingResult != MbeStitchResType.Ok)
            {
                _logger.Warn($"Attempt to stitch solid failed. Try form body: {tryFormBody}. Precision: {startPrecision}. Result: {stichkingResult}. Body obtained: {result != null}");
                double stepPrecision;
                bool currentTryFormBody = tryFormBody;
                // MB_FEW and MB_INVDATA are not cured by coarser precision, so after a
                // body-forming attempt the retry drops body forming at the same precision;
                // otherwise it starts ten times coarser.
                if (IsIrreparableViaDecreasingPrecisionResult(stichkingResult) && tryFormBody)
                {
                    currentTryFormBody = false;
                    stepPrecision = startPrecision;
                }
                else
                    stepPrecision = startPrecision * 10;

                var expRetryNumber = 1;

                DoStitchingRetrySeries(solids, currentTryFormBody, allowUnclosed, minFaceSize,
                    ref result, ref stepPrecision, ref stichkingResult, ref expRetryNumber);

                // If body forming still fails and an open result is allowed, one more series runs
                // without body forming from the start precision; the retry counter carries on for
                // the log.
                if (stichkingResult != MbeStitchResType.Ok && currentTryFormBody && allowUnclosed)
                {
                    // Try again but with only allowUnclosed if we were forming body prior
                    currentTryFormBody = false;
                    stepPrecision = startPrecision;
                    DoStitchingRetrySeries(solids, currentTryFormBody, allowUnclosed, minFaceSize,
                        ref result, ref stepPrecision, ref stichkingResult, ref expRetryNumber);
                }

                if (stichkingResult == MbeStitchResType.Ok && stepPrecision > startPrecision * 1000 + startPrecision)
                    veryLowStitchingPrecision = true;

                finalTryFormBody = currentTryFormBody;
            }

            outStitchResult = stichkingResult;

            return result;
        }

        /// <summary>
        /// Runs up to five stitches, each at ten times the last precision, stopping on success, on
        /// a code that coarser precision cannot fix, or when the precision gets too coarse for the
        /// smallest face. result, stepPrecision and stitchResult carry the kept outcome back to
        /// StitchShells.
        /// </summary>
        private void DoStitchingRetrySeries(StdVectorSptrMbSolid solids, bool isTryingToFormBody, bool allowUnclosed,
            double minFaceSize,
            ref MbSolid result, ref double stepPrecision, ref MbeStitchResType stitchResult, ref int retryDisplayNumber)
        {
            for (int i = 0; i < 5 && stitchResult != MbeStitchResType.Ok; ++i)
            {
                // A stitch that may neither form a body nor stay open is not retried.
                if (!isTryingToFormBody && !allowUnclosed)
                    break;

                if (!IsStitchingPrecisionValid(stepPrecision, minFaceSize))
                {
                    _logger.Info($"Prevented stitching with too low precision for this model ({stepPrecision})");
                    return;
                }

                var stitchParams = new MbShellStitchParams(NameMakerFactory.Create(), isTryingToFormBody,
                    stepPrecision, true /* prevent shells to intersect during stitching */);

                var solidPtr = new SptrMbSolid();
                MbeStitchResType stichkingResult = C3D.action_shell_c.StitchShells(solids, stitchParams, solidPtr);
                MbSolid resultCur = GetStitchingSolidResult(solidPtr);
                _logger.Warn($"Retry {retryDisplayNumber++}. Try form body: {isTryingToFormBody}. Precision: {stepPrecision}. Result: {stichkingResult}. Solid obtained: {resultCur != null}");

                // From the second retry on, a failing result is dropped and the series ends when
                // it loses a solid the previous one had, or falls from a partial stitch to
                // something else; the first retry always replaces the earlier result.
                bool discardCurrentResult = i > 0
                                            && stichkingResult != MbeStitchResType.Ok
                                            && ( result != null && resultCur == null
                                                || IsPartiallyStitchedResult(stitchResult) && !IsPartiallyStitchedResult(stichkingResult) );

                if (discardCurrentResult)
                {
                    _logger.Warn($"The last result was discarded");
                    return;
                }

                stitchResult = stichkingResult;
                result = resultCur;

                if (IsIrreparableViaDecreasingPrecisionResult(stitchResult))
                    return;

                // Multiplied even after success, so on exit stepPrecision is ten times the
                // precision that worked.
                stepPrecision = stepPrecision * 10;
            }
        }

        /// <summary>
        /// StitchedNotSolid and MB_BADSHELL count as partial results, preferred over other failures
        /// by the discard rule.
        /// </summary>
        private bool IsPartiallyStitchedResult(MbeStitchResType stitchResult)
        {
            return stitchResult == MbeStitchResType.StitchedNotSolid
                   || stitchResult == MbeStitchResType.MB_BADSHELL;
        }

        /// <summary>
        /// Codes that end a retry series at once, since coarser precision is not expected to change
        /// them.
        /// </summary>
        private bool IsIrreparableViaDecreasingPrecisionResult(MbeStitchResType stitchResult)
        {
            return stitchResult == MbeStitchResType.MB_FEW
                || stitchResult == MbeStitchResType.MB_INVDATA;
        }


        /// <summary>
        /// Turns a kernel smart pointer into a managed solid, giving null for an empty pointer or a
        /// null native object.
        /// </summary>
        private MbSolid GetStitchingSolidResult(SptrMbSolid pSolid)
        {
            if (pSolid.IsNullNative)
                return null;
            var solid = C3DExtentions.FromPointer(pSolid);
            if (solid == null || solid.IsNullNative)
                return null;
            return solid;
        }

        /// <summary>
        /// Lowers the start precision to a hundredth of the smallest face size when that size is at
        /// most 25 times the precision. Example: start 1e-3 and smallest face 0.02; 0.02 ≤ 0.025,
        /// so precision becomes 2e-4, and a later retry at 2e-3 fails IsStitchingPrecisionValid
        /// because 0.02 is not above 0.05.
        /// </summary>
        private double AdjustStartStitchingPrecision(double startStitchingPrecision, double minFaceSize)
        {
            if (minFaceSize <= startStitchingPrecision * PrecisionMultiplierToCompareWithMinFaceSize)
            {
                var newPrecisionValue = minFaceSize / 100;
                _logger.Info($"Adjust starting precision from {startStitchingPrecision} to {newPrecisionValue} because min face size is {minFaceSize}");
                return newPrecisionValue;
            }

            return startStitchingPrecision;
        }

        /// <summary>
        /// Strict comparison: a face exactly 25 times the precision already fails.
        /// </summary>
        private bool IsStitchingPrecisionValid(double stitchingPrecision, double minFaceSize)
        {
            return minFaceSize > stitchingPrecision * PrecisionMultiplierToCompareWithMinFaceSize;
        }

        /// <summary>
        /// Builds exact contours for each face with complete data, then MbFace objects for the face
        /// itself or for each part in SplitInto; faces without complete data are skipped and not
        /// counted as lost.
        /// </summary>
        private void BuildFaces(IEnumerable<BimIfcFace> faces, ICollection<Enum> creationErrorDetails, ref int numberOfLostFaces)
        {
            foreach (var face in faces)
            {
                if (!face.HasCompleteInitialData)
                    continue;

                BuildFaceContours(face, true, creationErrorDetails);

                if (face.SplitInto != null)
                {
                    foreach (var splittedPart in face.SplitInto)
                    {
                        PrepareMbFace(splittedPart, creationErrorDetails, ref numberOfLostFaces);
                    }
                }
                else
                {
                    PrepareMbFace(face, creationErrorDetails, ref numberOfLostFaces);
                }
            }
        }

        /// <summary>
        /// Makes at most two attempts: exact contour projection, then one rebuild with inexact
        /// projection if the contours or the bounded surface cannot be made. A failure on the
        /// second attempt counts the face as lost and leaves MbFace unset by this call. A built
        /// face goes through loop interposition repair and a geometry check before it is stored in
        /// face.MbFace.
        /// </summary>
        private void PrepareMbFace(BimIfcFace face, ICollection<Enum> creationErrorDetails, ref int numberOfLostFaces)
        {
            var triedInexact = false;
            MbSurface boundedSurface;

            for (; ; )
            {
                IReadOnlyList<MbContour> curves = face.ContoursPrepared;
                if (curves == null)
                {
                    if (!triedInexact)
                    {
                        _logger.Warn($"Couldn't build contours for face {face.FaceId}. Try fallback to inexact contour projection.");
                        triedInexact = true;
                        // try again
                        BuildFaceContours(face, false, creationErrorDetails);
                        continue;
                    }

                    _logger.Error($"Couldn't build contours for face {face.FaceId}.");
                    creationErrorDetails.Add(PilotSpecialErrorCodes.FailedToCreateContoursOfBrepFaceError);
                    numberOfLostFaces++;
                    return;
                }

                // Each prepared 2D contour is wrapped as an MbCurve and gathered into a kernel
                // array for BoundedSurface.
                var boundaryCurvesArray = C3DHelpers.FromList(curves.Select(c =>
                {
                    var curve = c.GetMbPlaneItem();
                    return MbCurve.CreateByNative(curve.Downcast(), curve, false);
                }).ToList());

                boundedSurface = null;
                // Clips the face's base surface by those contours; success needs an OK code and a
                // non-null native surface.
                var resultOffsetSurface = C3D.action_surface_c.BoundedSurface(face.SurfaceData.BaseSurface,
                    boundaryCurvesArray, ref boundedSurface);
                if (resultOffsetSurface == MbResultType.MB_OK && boundedSurface != null && !boundedSurface.IsNullNative)
                    break;

                if (!triedInexact)
                {
                    _logger.Warn($"Couldn't build bounded surface for face {face.FaceId}. Try fallback to inexact contour projection.");
                    triedInexact = true;
                    // try again
                    BuildFaceContours(face, false, creationErrorDetails);
                    continue;
                }

                _logger.Error($"Couldn't build bounded surface for face {face.FaceId}.");
                creationErrorDetails.Add(PilotSpecialErrorCodes.FailedToCreateCurveBoundedSurfaceOfBrepFaceError);
                numberOfLostFaces++;
                return;
            }

            var faceRes = new SptrMbFace();

            if (C3D.action_general_c.SurfaceFace(boundedSurface, faceRes))
            {
                var initialRes = C3DExtentions.FromPointer(faceRes);
                // When loop interposition is wrong, every loop is partially reversed once; if that
                // does not help they are reversed back and the face is kept with
                // WrongLoopsInterpositionError.
                if (!C3D.check_geometry_c.CheckLoopsInterposition(initialRes))
                {
                    _logger.Warn($"Wrong loops interposition in the face {face.FaceId}. Trying to fix...");

                    for (ulong i = 0; i < initialRes.GetLoopsCount(); i++)
                        initialRes.GetLoop(i).PartialReverse();

                    if (!C3D.check_geometry_c.CheckLoopsInterposition(initialRes))
                    {
                        _logger.Error($"Couldn't fix wrong loops interposition.");
                        creationErrorDetails.Add(PilotSpecialErrorCodes.WrongLoopsInterpositionError);

                        // revert to the initial state if fix failed
                        for (ulong i = 0; i < initialRes.GetLoopsCount(); i++)
                            initialRes.GetLoop(i).PartialReverse();
                    }
                }

                // A face failing the geometry check is counted as lost, unlike one whose loop
                // interposition could not be fixed.
                if (GetIsWrongGeometry(face, initialRes))
                {
                    _logger.Error($"The calculated geometry of face {face.FaceId} deemed wrong and discarded.");
                    creationErrorDetails.Add(PilotSpecialErrorCodes.WrongCalculatedGeometryOfFaceError);

                    numberOfLostFaces++;
                    return;
                }

                face.MbFace = initialRes;
            }
            else
            {
                // A face that SurfaceFace cannot create is only logged: no error code and no lost
                // count.
                _logger.Warn($"Cant create Face for entity {face.FaceId}");
            }
        }

        /// <summary>
        /// Flags a built face whose bounding box centre lies further than ten diagonals from the
        /// union of the base surface box and every bound edge curve box. Example: a union box with
        /// diagonal 2 accepts centres up to 20 away, so 25 is wrong. The surface box joins the
        /// union only when one of its sides has positive length.
        /// </summary>
        private bool GetIsWrongGeometry(BimIfcFace face, MbFace resFace)
        {
            // We compare Bounded Surface gabarit with edges calculated ones 
            var summaryGabarit = new MbCube();
            // check that is not default (0 0 0   0 0 0)
            var surfaceGabarit = face.SurfaceData.BaseSurface.GetGabarit();
            if (surfaceGabarit.GetLengthX() > 0 || surfaceGabarit.GetLengthY() > 0 || surfaceGabarit.GetLengthZ() > 0)
                face.SurfaceData.BaseSurface.AddYourGabaritTo(summaryGabarit);

            foreach (var bound in face.Bounds)
            {
                foreach (var edge in bound.OrientedEdges)
                {
                    edge.Edge.Curve.AddYourGabaritTo(summaryGabarit);
                }
            }

            var resCube = resFace.GetCube();
            MbCartPoint3D resCenter = new MbCartPoint3D();
            resCube.GetCenter(resCenter);
            if (summaryGabarit.DistanceToPoint(resCenter) > summaryGabarit.GetDiagonal() * 10)
                return true;

            return false;
        }

        /// <summary>
        /// Checks each bound's 3D loop for closure and connection at 1e-10, which only reports
        /// problems, then projects it into the surface parameter space. The first bound whose
        /// projection fails ends the method before PrepareContours. Afterwards each closed 2D loop
        /// with area below 1e-16 is reported as degenerate but kept.
        /// </summary>
        private void BuildFaceContours(BimIfcFace face, bool useExactContourProjection, ICollection<Enum> creationErrorDetails)
        {
            foreach (var bound in face.Bounds)
            {
                MbContour3D faceBoundContour = bound.Contour3D;
                faceBoundContour.CheckClosed(1e-10);
                if (!faceBoundContour.IsClosed())
                {
                    _logger.Warn($"Spatial loop isn't closed id={bound}");
                    creationErrorDetails.Add(PilotSpecialErrorCodes.SpatialLoopHasBigGaps);
                }

                if (!faceBoundContour.CheckConnection(1e-10))
                {
                    _logger.Warn($"Spatial loop isn't connected id={bound}");
                    creationErrorDetails.Add(PilotSpecialErrorCodes.SpatialLoopHasBigGaps);
                }

                bound.Contour2D = CreateBoundContourPiecewise(faceBoundContour, face, bound, useExactContourProjection, creationErrorDetails);

                if (bound.Contour2D == null)
                {
                    // generally no need to retry because it's already was
                    return;
                }
            }

            face.PrepareContours(_logger, creationErrorDetails);

            foreach (var bound in face.Bounds)
            {
                var c = bound.Contour2D;
                if (c.IsClosed() && Math.Abs(c.CalculateArea(0.12566370614359174)) < 1e-16)
                {
                    _logger.Error($"The face loop {bound} is degenerate");
                    creationErrorDetails.Add(PilotSpecialErrorCodes.DegenerateFaceLoopsGeometrySourceError);
                }
            }

        }

        /// <summary>
        /// Visits each edge once and compares its first and last incident faces; for an edge with
        /// one incident face both are the same face, so only the projection check runs.
        /// </summary>
        private void BuildEdges(IReadOnlyDictionary<IUnorientedEdgeId, BimIfcEdge> edgeMap, double precision, ICollection<Enum> creationErrorDetails)
        {
            foreach (var edgeKV in edgeMap)
            {
                var edge = edgeKV.Value;
                CheckSurfaceSurfaceConnection(edge, edge.IncidentFaces.First(), edge.IncidentFaces.Last(), precision, creationErrorDetails);
            }
        }

        /// <summary>
        /// Replaces the edge curve with the intersection of the two faces' base surfaces when it
        /// can be computed and agrees with the old curve. Faces without surface data are skipped.
        /// Projection onto the first surface runs even when both faces share one surface, so
        /// projection failures are reported for such edges too.
        /// </summary>
        private void CheckSurfaceSurfaceConnection(BimIfcEdge edge, BimIfcFace firstFace, BimIfcFace secondFace, double precision, ICollection<Enum> creationErrorDetails)
        {
            if (firstFace.SurfaceData == null || secondFace.SurfaceData == null ||
                 firstFace.SurfaceData.BaseSurface == null || secondFace.SurfaceData.BaseSurface == null)
                return;

            var firstCurve = edge.Curve;
            var firstSurfaceData = firstFace.SurfaceData;
            var secondSurfaceData = secondFace.SurfaceData;

            var projectedContourToFirstSurfaceCurve = ProjectCurve(firstCurve, firstSurfaceData.BaseSurface, edge.EdgeDataId, creationErrorDetails);
            if (projectedContourToFirstSurfaceCurve == null)
                return;

            if (firstFace.SurfaceId == secondFace.SurfaceId)
                return;

            var projectedContourToSecondSurfaceCurve = ProjectCurve(firstCurve, secondSurfaceData.BaseSurface, edge.EdgeDataId, creationErrorDetails);
            if (projectedContourToSecondSurfaceCurve == null)
                return;

            var newCurve = GetIntersectionCurve(firstCurve, firstSurfaceData.BaseSurface, projectedContourToFirstSurfaceCurve, secondSurfaceData.BaseSurface, projectedContourToSecondSurfaceCurve, precision, creationErrorDetails);
            if (newCurve != null)
                edge.Curve = newCurve;
        }

        /// <summary>
        /// Accepts only a single projection result that is a surface curve. A kernel math
        /// termination is recorded as BrepConverterCurve3DOnSurfaceProjectionError, otherwise the
        /// kernel result code itself is recorded; a wrong curve type is only logged.
        /// </summary>
        private MbCurve3D ProjectCurve(MbCurve3D edge, MbSurface surface, IUnorientedEdgeId edgeId, ICollection<Enum> creationErrorDetails)
        {
            if (edge == null || surface == null)
                return null;

            var results = C3DHelpers.GetCurve3DVect();
            var result = C3D.action_surface_curve_c.CurveProjection(surface, edge, null, true, false, results, C3D.Math.DefaultMathVersion());

            if (result != MbResultType.MB_OK || results.elem_count != 1)
            {
                _logger.Warn($"Can't create projection for {edgeId}. C3D result code: {result}");
                creationErrorDetails.Add(result == MbResultType.MB_MathBasedTermination ? PilotSpecialErrorCodes.BrepConverterCurve3DOnSurfaceProjectionError : result);
                return null;
            }

            var projcted = results.get_elem(0);
            if (projcted.GetMbSpaceItem().IsA() != MbeSpaceType.surface_curve)
            {
                _logger.Warn($"Can't find surface curve after projection");
                return null;
            }

            return projcted;
        }

        /// <summary>
        /// Samples the curve and projects each sample onto both surfaces, starting from the middle
        /// of each parameter range. Returns true at the first sample where the normals are
        /// collinear within π/100000 radians; samples that fail to project on either surface are
        /// skipped, and if all are skipped a warning is logged and false returned.
        /// </summary>
        private bool AreSurfacesCloseToBeComplanarNearCurve(MbCurve3D curve, MbSurface surface1, MbSurface surface2)
        {
            const double curvCheckTolerance = Math.PI / 100000;

            var points =
                new C3D.StdVectorMbCartPoint3D(); // Numbers of points is found empirically - There are checks with arcsines
            curve.GetPointsByEvenParamDelta(5, points); // For this surface ny parameters give is success with 3 but for curves/edges we want to be more accurate 

            var tryWasMade = false;
            // Check each point - if surface normals are parallel on both surfaces in that point, we can say that
            // the surfaces are close to be parallel as expected from the Deviation param.
            // Returning 'false' here allows to get additional precision (for particular edge)
            // Ex: for cassini like ruled surface of revolution generated by curve, borders of the surface need 
            // exact normal calculation or there will be a hole between connected faces
            for (ulong i = 0; i < points.elem_count; ++i)
            {
                MbCartPoint3D point = points.get_elem(i);

                var pu1 = surface1.GetUMid();
                var pv1 = surface1.GetVMid();

                if (!surface1.NearPointProjection(point, ref pu1, ref pv1, true))
                    continue;
                var normal1 = new MbVector3D();
                surface1.Normal(new MbCartPoint(pu1, pv1), normal1);

                var pu2 = surface2.GetUMid();
                var pv2 = surface2.GetVMid();

                if (!surface2.NearPointProjection(point, ref pu2, ref pv2, true))
                    continue;
                var normal2 = new MbVector3D();
                surface2.Normal(new MbCartPoint(pu2, pv2), normal2);

                if (normal1.Colinear(normal2, curvCheckTolerance))
                    return true;
                tryWasMade = true;
            }

            if (!tryWasMade)
                _logger.Warn("Couldn't check if surfaces are complanar near edge");

            return false;
        }

        /// <summary>
        /// Intersects the two surfaces between the endpoints of the edge's projections, guided by
        /// the original edge, and keeps the curve only when its tolerance is at most 100 times
        /// precision and it lies within 10 times precision of the original. Example: precision 1e-6
        /// accepts a gap up to 1e-4 and a deviation up to 1e-5. Near-coplanar surfaces without
        /// poles return null, so the original curve stays.
        /// </summary>
        private MbCurve3D GetIntersectionCurve(MbCurve3D curve, MbSurface surface1, MbCurve3D projected1, MbSurface surface2, MbCurve3D projected2,
            double precision, ICollection<Enum> creationErrorDetails)
        {
            // Check by points on curve, if surfaces are close to parallel, decline to check intersection (it's Ok in frame of task)

            // We can't use perpendicularity check because it's wrong for parallel surfaces with poles, for example axisymmetric revolution surfaces near symmetry axis 

            if (!surface1.HasPoles() && !surface2.HasPoles() && AreSurfacesCloseToBeComplanarNearCurve(curve, surface1, surface2))
                return null;

            // GetLimitPoint(1) and (2) give the start and end of each projected 2D curve, which
            // bound the intersection on each surface.
            MbCurve surface1Curve = projected1.AsSurfaceCurve().GetCurve();
            MbCartPoint firstStartBound = surface1Curve.GetLimitPoint(1);
            MbCartPoint firstEndBound = surface1Curve.GetLimitPoint(2);

            MbCurve surface2Curve = projected2.AsSurfaceCurve().GetCurve();
            MbCartPoint secondStartBound = surface2Curve.GetLimitPoint(1);
            MbCartPoint secondEndBound = surface2Curve.GetLimitPoint(2);

            // With poles on either surface, the flag passed right after the guide curve is
            // cleared.
            var useGuideCurve = surface1.HasPoles() || surface2.HasPoles();

            var intCurveParams = new MbIntCurveParams(firstStartBound, firstEndBound, true, secondStartBound, secondEndBound,
                true, curve, !useGuideCurve, true, NameMakerFactory.Create());

            var intRes = new MbIntCurveResults();
            var iresult = C3D.action_surface_curve_c.IntersectionCurve(surface1, surface2, intCurveParams, intRes);

            if (iresult == MbResultType.MB_OK)
            {
                var curve1 = C3DExtentions.FromPointer(intRes.GetCurve1());
                var curve2 = C3DExtentions.FromPointer(intRes.GetCurve2());

                var sCurve = new MbSurfaceIntersectionCurve(surface1, curve1, surface2, curve2,
                MbeCurveBuildType.smooth, true, true, null);
                
                var gap = sCurve.GetTolerance();
                var curveCalculated = sCurve.GetMbCurve3D();
                
                if (gap > precision * 100 || !AreNear(curve, curveCalculated, precision * 10))
                {
                    _logger.Error("The calculated faces intersection line deemed wrong and discarded.");
                    creationErrorDetails.Add(PilotSpecialErrorCodes.WrongCalculatedFacesIntersectionLineError);
                    return null;
                }

                return curveCalculated;
            }

            // Kernel failure codes go into the collection as they are.
            creationErrorDetails.Add(iresult);
            return null;
        }

        /// <summary>
        /// Projects each 3D segment of a bound onto the face's base surface and chains the 2D
        /// pieces into a closed contour. On periodic surfaces, junctions that jump by whole periods
        /// are closed by shifting or inverting segments; on surfaces with poles, jumps along a pole
        /// are bridged with line segments. The result then goes through CleanUpContour; any
        /// projection failure returns null.
        /// </summary>
        private MbContour CreateBoundContourPiecewise(MbContour3D faceBoundContour,
            BimIfcFace face, BimIfcBound bound, bool useExactProjection,
            ICollection<Enum> creationErrorDetails)
        {

            // True when both parameter points lie within 1e-10 of the same boundary the surface
            // marks as a pole: X is compared with the U limits and Y with the V limits.
            bool AreOnTheSamePole(MbCartPoint p0, MbCartPoint p1)
            {
                var srf = face.SurfaceData.BaseSurface;
                var umin = srf.GetUMin();
                var umax = srf.GetUMax();
                var vmin = srf.GetVMin();
                var vmax = srf.GetVMax();

                return srf.GetPoleUMin() && (Math.Abs(p0.GetX() - umin) < 1e-10) && (Math.Abs(p1.GetX() - umin) < 1e-10)
                || srf.GetPoleUMax() && (Math.Abs(p0.GetX() - umax) < 1e-10) && (Math.Abs(p1.GetX() - umax) < 1e-10)
                || srf.GetPoleVMin() && (Math.Abs(p0.GetY() - vmin) < 1e-10) && (Math.Abs(p1.GetY() - vmin) < 1e-10)
                || srf.GetPoleVMax() && (Math.Abs(p0.GetY() - vmax) < 1e-10) && (Math.Abs(p1.GetY() - vmax) < 1e-10);
            }

            // A gap counts when its squared length is at least 1e-20 plus Double.Epsilon, that is
            // about 1e-10 in length.
            bool IsDisconnection(MbVector disconnection) => disconnection.Length2() >= 1e-10 * 1e-10 + Double.Epsilon;

            var contourToPeriod = new MbContour();
            contourToPeriod.InitClosed(true);

            ulong faceBoundContourSegmentsCount = faceBoundContour.GetSegmentsCount();
            for (ulong i = 0; i < faceBoundContourSegmentsCount; i++)
            {
                var seg = faceBoundContour.GetSegment(i);
                var results = C3DHelpers.GetCurve3DVect();
                MbResultType res =
                    C3D.action_surface_curve_c.CurveProjection(face.SurfaceData.BaseSurface, seg, null, useExactProjection, false,
                        results, C3D.Math.DefaultMathVersion());
                // Each segment must project to exactly one curve; otherwise the kernel code is
                // recorded and the bound fails.
                if (res != MbResultType.MB_OK || results.elem_count != 1)
                {
                    _logger.Error($"Can't create bound contour for {face.SurfaceId}");
                    creationErrorDetails.Add(res);
                    return null;
                }
                var curveFor2dContour = results.get_elem(0).AsSurfaceCurve().GetCurve();
                contourToPeriod.SegmentsAdd(curveFor2dContour, true);
            }

            var periodicity = face.SurfaceData.BaseSurface.Periodicity();

            // The code treats periodicity 1 as U periodic, 2 as V periodic and 3 as both.
            var isUPeriodic = periodicity == 1 || periodicity == 3;
            var isVPeriodic = periodicity == 2 || periodicity == 3;

            // Junction repair needs two or more segments; index1 wraps, so the last segment's end
            // is compared with the first segment's start.
            if ((isUPeriodic || isVPeriodic) && faceBoundContourSegmentsCount > 1)
            {
                var uPeriod = isUPeriodic ? face.SurfaceData.BaseSurface.GetUPeriod() : -1d;
                var vPeriod = isVPeriodic ? face.SurfaceData.BaseSurface.GetVPeriod() : -1d;

                var firstSegWasMoved = false;
                for (ulong i = 0; i < faceBoundContourSegmentsCount; i++)
                {
                    var index0 = i;
                    var index1 = (i + 1) % faceBoundContourSegmentsCount;
                    MbCurve curveNearGap0 = contourToPeriod.GetSegment(index0);
                    MbCurve curveNearGap1 = contourToPeriod.GetSegment(index1);
                    var pointNearGap0 = curveNearGap0.GetLimitPoint(2);
                    var pointNearGap1 = curveNearGap1.GetLimitPoint(1);
                    var disconnection = pointNearGap0.Sub(pointNearGap1);
                    if (IsDisconnection(disconnection))
                    {
                        // Gaps along a pole are left to the pole bridging below; at the first
                        // junction this sets firstSegWasMoved.
                        if (AreOnTheSamePole(pointNearGap1, pointNearGap0))
                        {
                            if (i == 0)
                            {
                                firstSegWasMoved = true;
                            }
                        }
                        else
                        {
                            // If the next segment spans whole periods between its ends and its end
                            // meets the previous end, it is running backwards, so it is inverted
                            // instead of moved.
                            var segOnTheOtherEndOfContour = contourToPeriod.GetSegment(index1);
                            var pointNearGapNo = segOnTheOtherEndOfContour.GetLimitPoint(2);

                            var periodPointsDisconnection = isUPeriodic && IsMultipleOfFromZero(pointNearGapNo.GetX() - pointNearGap1.GetX(), uPeriod, out _)
                                                            || isVPeriodic && IsMultipleOfFromZero(pointNearGapNo.GetY() - pointNearGap1.GetY(), vPeriod, out _);

                            if (periodPointsDisconnection && !IsDisconnection(pointNearGap0.Sub(pointNearGapNo)))
                            {
                                segOnTheOtherEndOfContour.Inverse();
                                continue;
                            }

                            // Otherwise the gap is rounded to whole periods per periodic
                            // direction; a direction whose gap is not a whole multiple adds
                            // nothing. Example: U period 6.283, previous end at u=6.2, next start
                            // at u=-0.083; the gap is one period, so the next segment moves by
                            // +6.283.
                            double periodUDisconnectionCount = 0.0;
                            if (isUPeriodic && IsMultipleOfFromZero(disconnection.GetX(), uPeriod, out var periodUDisconnectionCountRounded))
                                periodUDisconnectionCount = periodUDisconnectionCountRounded;

                            double periodVDisconnectionCount = 0.0;
                            if (isVPeriodic && IsMultipleOfFromZero(disconnection.GetY(), vPeriod, out var periodVDisconnectionCountRounded))
                                periodVDisconnectionCount = periodVDisconnectionCountRounded;

                            var disconnectionX = isUPeriodic ? periodUDisconnectionCount * uPeriod : 0;
                            var disconnectionY = isVPeriodic ? periodVDisconnectionCount * vPeriod : 0;

                            if (disconnectionX != 0d || disconnectionY != 0d)
                            {
                                // At the closing junction the last segment is moved back instead,
                                // so the first segment stays put, unless firstSegWasMoved was set.
                                if (i == faceBoundContourSegmentsCount - 1 && !firstSegWasMoved)
                                {
                                    curveNearGap0.GetMbPlaneItem().Move(new MbVector(-disconnectionX, -disconnectionY));
                                }
                                else
                                {
                                    curveNearGap1.GetMbPlaneItem().Move(new MbVector(disconnectionX, disconnectionY));
                                }
                            }
                        }
                    }
                }
            }

            // Each junction whose ends are more than 1e-10 apart on the same pole gets a straight
            // segment inserted; the segment count is reread every pass because insertion lengthens
            // the contour.
            if (C3DExtentions.HasPoles(face.SurfaceData.BaseSurface))
            {
                //contour return into this form will have no gaps between segments
                for (ulong i = 0; i < contourToPeriod.GetSegmentsCount(); i++)
                {
                    var index0 = i;
                    var index1 = (i + 1) % contourToPeriod.GetSegmentsCount();
                    MbCurve curveNearGap0 = contourToPeriod.GetSegment(index0);
                    MbCurve curveNearGap1 = contourToPeriod.GetSegment(index1);
                    var pointNearGap0 = curveNearGap0.GetLimitPoint(2);
                    var pointNearGap1 = curveNearGap1.GetLimitPoint(1);
                    if (pointNearGap0.DistanceToPoint(pointNearGap1) > 1e-10 && AreOnTheSamePole(pointNearGap0, pointNearGap1))
                    {
                        contourToPeriod.SegmentsInsert(index1, new MbLineSegment(pointNearGap0, pointNearGap1).AsMbCurve());
                    }
                }
            }

            return CleanUpContour(contourToPeriod, bound, face, creationErrorDetails);
        }

        /// <summary>
        /// Returns the distances above 1e-10 between each segment end and the next segment start,
        /// including the closing junction from last to first; the two points are reused as output
        /// buffers.
        /// </summary>
        private List<double> GetGapsSizes(MbContour contour)
        {
            var gaps = new List<double>();
            var s = contour.GetSegmentsCount();
            var pc0 = new MbCartPoint();
            var pc1 = new MbCartPoint();


            for (ulong i = 0; i < s; i++)
            {
                var curveNearGap0 = contour.GetSegment(i);
                var curveNearGap1 = contour.GetSegment((i + 1) % s);
                curveNearGap0.GetLimitPoint(2, pc0);
                curveNearGap1.GetLimitPoint(1, pc1);
                var d = pc0.DistanceToPoint(pc1);
                if (d > 1e-10)
                {
                    gaps.Add(d);
                }
            }

            return gaps;
        }

        /// <summary>
        /// Closes gaps and removes self-intersections of a 2D loop. A loop whose biggest gap
        /// exceeds 1 parameter unit is rejected with null. Smaller gaps are tried in ascending
        /// order, each with up to nine gap-removal tolerances, stopping once the loop is closed
        /// within 1e-10; a loop still open is returned anyway with
        /// FailedToClosePlanarLoopGapsError.
        /// </summary>
        private MbContour CleanUpContour(MbContour contour, BimIfcBound bound, BimIfcFace face, ICollection<Enum> creationErrorDetails)
        {
            if (!contour.IsClosedContinuousC0(1e-10))
            {
                _logger.Warn($"Planar loop isn't closed. Bound id:{bound}");

                var gaps = GetGapsSizes(contour);
                gaps.Sort();
                var biggestGap = gaps.Last();
                if (biggestGap > 1)
                {
                    _logger.Error($"The gaps in the planar loop are too big.");
                    creationErrorDetails.Add(PilotSpecialErrorCodes.PlanarLoopHasBigGapsError);
                    // For self-intersecting revolution surfaces an extra code is recorded.
                    if (face.SurfaceData.IsSelfIntersectingRevolution)
                        creationErrorDetails.Add(PilotSpecialErrorCodes.SelfIntersectingRevolutionSurfaceProjectionFailedGeometrySourceError);
                    return null;
                }

                for (int i = 0; i < gaps.Count; ++i)
                {
                    // Tolerance candidates around a gap: the gap itself, then ±10%, ±20%, ±30% and
                    // ±40%. Example for 0.01: 0.01, 0.011, 0.009, 0.012, 0.008, 0.013, 0.007,
                    // 0.014, 0.006.
                    IEnumerable<double> EnumerateOffsetsCandidates(double gap)
                    {
                        yield return gap;

                        yield return gap + DownscaleStepScalingChange * gap;
                        yield return gap - DownscaleStepScalingChange * gap;

                        yield return gap + 2 * DownscaleStepScalingChange * gap;
                        yield return gap - 2 * DownscaleStepScalingChange * gap;

                        yield return gap + 0.3 * gap;
                        yield return gap - 0.3 * gap;

                        yield return gap + 4 * DownscaleStepScalingChange * gap;
                        yield return gap - 4 * DownscaleStepScalingChange * gap;
                    }

                    var gap = gaps[i];
                    var closed = false;
                    foreach (var candidate in EnumerateOffsetsCandidates(gap))
                    {
                        // The return value is not used; the closure check reads the contour itself
                        // after each call.
                        C3D.contour_graph_c.RemoveContourGaps(contour, candidate, false, true);
                        if (contour.IsClosedContinuousC0(1e-10))
                        {
                            closed = true;
                            break;
                        }
                    }

                    if (closed)
                    {
                        _logger.Debug($"All the gaps closed");
                        break;
                    }
                }

                if (!contour.IsClosedContinuousC0(1e-10))
                {
                    _logger.Error($"Not all the gaps closed");
                    creationErrorDetails.Add(PilotSpecialErrorCodes.FailedToClosePlanarLoopGapsError);
                }
            }

            // Self-intersections are replaced only when the kernel returns exactly one contour;
            // MB_TOO_SMALL_DATA and other codes keep the loop as it was.
            if (contour.IsSelfIntersect(1e-10, true))
            {
                _logger.Warn($"Planar loop has self-intersections. Bound id:{bound}");
                var par = new MbRemoveSelfIntParams(1e-10, 1e-10);
                var contours = C3DHelpers.GetContourVector();
                var res = C3D.action_curve_c.RemoveSelfIntersections(contour, par, contours);
                switch (res)
                {
                    case MbResultType.MB_OK:
                        if (contours.elem_count == 1)
                            contour = contours.get_elem(0);
                        break;
                    case MbResultType.MB_TOO_SMALL_DATA:
                        break;
                    default:
                        _logger.Warn($"Self intersection fix was failed = {res}");
                        break;
                }
            }

            return contour;
        }

        /// <summary>
        /// Wraps IsSpaceNear; GetIntersectionCurve calls it with ten times the shell precision.
        /// </summary>
        private bool AreNear(MbCurve3D firstCurve, MbCurve3D secondCurve, double precision)
        {
            return firstCurve.IsSpaceNear(secondCurve, precision, false, 0.6283185307179586);
        }

        /// <summary>
        /// True when span is a nonzero whole number of periods within
        /// ConvertorsSettings.PrecisionParameterValueDefault10em6, giving that number in the out
        /// value and 0 otherwise. Example with period 2π: span 4π gives true and 2; span π/2 rounds
        /// to 0 and gives false; span 3π is 1.5 periods and gives false.
        /// </summary>
        internal static bool IsMultipleOfFromZero(double span, double period, out double outSpanPeriodsRounded)
        {
            var periodsNumberDouble = span / period;
            var periodsNumberRounded = Math.Round(periodsNumberDouble);

            var spanIsMultipleOfPeriod = periodsNumberRounded != 0 && Math.Abs(periodsNumberDouble - periodsNumberRounded) < ConvertorsSettings.PrecisionParameterValueDefault10em6;
            outSpanPeriodsRounded = spanIsMultipleOfPeriod ? periodsNumberRounded : 0;
            return spanIsMultipleOfPeriod;
        }

    }
}
