/*
 * Wraps a renderer scene so it can be called from several threads, with one ReaderWriterLockSlim
 * guarding the wrapped scene and two lifecycle flags. Initialize and Dispose take the write lock
 * and change the flags. Every other member takes the read lock, checks that the scene was
 * initialized and not yet disposed, and only then forwards the call to the inner scene. Otherwise
 * it returns a neutral value such as nothing, 0, -1, false, null or default. Because readers share
 * the lock, ordinary calls can run on the inner scene at the same time as each other; the lock
 * only keeps them from overlapping Initialize or Dispose. The expected order is construct,
 * Initialize returning 0, any number of scene calls, then Dispose; calls outside that window are
 * ignored.
 */
#nullable enable

using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading;
using Welletec.Pilot.BimUtils;
using RendererCLI;

namespace Welletec.Pilot.BimViewer.Viewer.RenderView
{
    /// <summary>
    /// Implements the same ISceneInterface it wraps, so callers can use it wherever the raw scene
    /// is expected. The lock decides when a call reaches the inner scene, and the flags decide
    /// whether it does at all.
    /// </summary>
    internal class SceneThreadSafeWrapper : ISceneInterface, IDisposable
    {
        /// <summary>
        /// The wrapped scene. Every public member reaches it, and Dispose disposes it, so the
        /// wrapper takes over ownership of its lifetime once constructed.
        /// </summary>
        private readonly ISceneInterface _sceneInterface;
        /// <summary>
        /// Writers (Initialize, Dispose) get exclusive access, and readers (all other calls) share
        /// it. SupportsRecursion lets a thread that already holds the lock enter it again, for
        /// example from a call that comes back into the wrapper on the same thread. The library
        /// does not allow a thread in read mode to upgrade to write mode even with recursion. So
        /// Initialize and Dispose must not be reached from inside another wrapped call on the same
        /// thread.
        /// </summary>
        private readonly ReaderWriterLockSlim _lock = new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);
        /// <summary>
        /// Set once by Dispose under the write lock and never cleared. After that, every gated
        /// member returns its neutral value, and Initialize returns -1.
        /// </summary>
        private bool _isDisposed;
        /// <summary>
        /// Becomes true only when the inner Initialize returns 0. Until then every gated member is
        /// a no-op, so calls made before a successful Initialize are lost rather than queued.
        /// </summary>
        private bool _isInitialized;

        /// <summary>
        /// Stores the scene reference as given, with no check here. The wrapper starts
        /// uninitialized and not disposed.
        /// </summary>
        public SceneThreadSafeWrapper(ISceneInterface sceneInterface)
        {
            _sceneInterface = sceneInterface;
        }
        
        /// <summary>
        /// Runs under the write lock, so it waits until every in-flight read-locked call has left
        /// and blocks new ones until it finishes. A non-zero result leaves _isInitialized false, so
        /// the wrapper stays inert and Initialize can be called again. Once disposed, it returns -1
        /// without calling the inner scene.
        /// </summary>
        public int Initialize(ISceneFeedback feedback, IntPtr handle, int colorScheme, int language, bool graphicalDebugMode,
            string fontName, double fontSize, float dpiX, float dpiY)
        {
            try
            {
                // Taken inside the try, so the finally that releases the write lock also runs on
                // the early return below and on exceptions from the inner Initialize.
                _lock.EnterWriteLock();
                if (_isDisposed)
                    return -1;

                var result = _sceneInterface.Initialize(feedback, handle, colorScheme, language, graphicalDebugMode, fontName, fontSize, dpiX, dpiY);
                // Only a result of exactly 0 counts as success. Any other code, for example 1 or
                // -1, is passed back to the caller with the wrapper still uninitialized.
                if (result == 0)
                    _isInitialized = true;

                return result;
            }
            finally
            {
                _lock.ExitWriteLock();
            }
        }

        /// <summary>
        /// Takes the write lock, so disposal waits for running read-locked calls such as Draw to
        /// finish, and no call can start against a half-disposed scene. There is no guard against a
        /// second call, so each call of Dispose disposes the inner scene again.
        /// </summary>
        public void Dispose()
        {
            try
            {
                _lock.EnterWriteLock();
                // Set before the inner Dispose runs. If that Dispose throws, the wrapper is still
                // marked disposed and every later call stays a no-op.
                _isDisposed = true;
                ((IDisposable)_sceneInterface).Dispose();
            }
            finally
            {
                _lock.ExitWriteLock();
            }
        }

        /// <summary>
        /// Dropped with no error when the scene is not ready, so a texture registered before
        /// Initialize succeeds never reaches the renderer.
        /// </summary>
        public void AddBitmapResource(Bitmap bitmap, string textureId)
        {
            try
            {
                // A read lock, not an exclusive one, so several threads can be inside the inner
                // scene through this and other read-locked members at the same time.
                _lock.EnterReadLock();
                if (_isDisposed || !_isInitialized)
                    return;

                _sceneInterface.AddBitmapResource(bitmap, textureId);
            }
            finally
            {
                _lock.ExitReadLock();
            }
        }

        /// <summary>
        /// Returns 0 instead of a plane id when the scene is not ready, so a caller that stores the
        /// id gets 0 in that case.
        /// </summary>
        public uint AddClipPlane(Vector3d iPoint, Point3dfm iNormal, bool isPositionGlobal)
        {
            try
            {
                _lock.EnterReadLock();
                if (_isDisposed || !_isInitialized)
                    return 0;

                return _sceneInterface.AddClipPlane(iPoint, iNormal, isPositionGlobal);
            }
            finally
            {
                _lock.ExitReadLock();
            }
        }

        /// <summary>
        /// Generic over the data source type. T is passed straight through to the inner
        /// AddCloudPoints, and the wrapper puts no constraint on it.
        /// </summary>
        public void AddCloudPoints<T>(T dataSource,
            string modelPartCacheDirectory, IfcNode iNode, Vector3d localOrigin, ModelPartPlacement modelPartPlacement, double scaling)
        {
            try
            {
                _lock.EnterReadLock();
                if (_isDisposed || !_isInitialized)
                    return;

                _sceneInterface.AddCloudPoints(dataSource, modelPartCacheDirectory, iNode, localOrigin, modelPartPlacement, scaling);
            }
            finally
            {
                _lock.ExitReadLock();
            }
        }

        /// <summary>
        /// Mesh loading is ignored before initialization and after disposal. Nodes sent in that
        /// window are not added later by this wrapper.
        /// </summary>
        public void AddMeshes(IfcNode node, Vector3d localOrigin, ModelPartPlacement modelPartPlacement, bool isVisible, bool isSelected)
        {
            try
            {
                _lock.EnterReadLock();
                if (_isDisposed || !_isInitialized)
                    return;

                _sceneInterface.AddMeshes(node, localOrigin, modelPartPlacement, isVisible, isSelected);
            }
            finally
            {
                _lock.ExitReadLock();
            }
        }

        /// <summary>
        /// Returns 0 as the object id when not ready, matching AddClipPlane and AddTouchPoint.
        /// </summary>
        public uint AddRealViewObject(double originX, double originY, double originZ, double yaw, double pitch)
        {
            try
            {
                _lock.EnterReadLock();
                if (_isDisposed || !_isInitialized)
                    return 0;

                return _sceneInterface.AddRealViewObject(originX, originY, originZ, yaw, pitch);
            }
            finally
            {
                _lock.ExitReadLock();
            }
        }

        /// <summary>
        /// Forwards the tessellation as is. Like the other Add members it does nothing when the
        /// scene is not ready.
        /// </summary>
        public void AddTessellation(Tessellation iMesh)
        {
            try
            {
                _lock.EnterReadLock();
                if (_isDisposed || !_isInitialized)
                    return;

                _sceneInterface.AddTessellation(iMesh);
            }
            finally
            {
                _lock.ExitReadLock();
            }
        }

        /// <summary>
        /// nodeId is typed as ValueType, so any boxed struct is accepted here and forwarded
        /// unchanged. Returns 0 instead of an id when not ready.
        /// </summary>
        public uint AddTouchPoint(Point3dfm point, TouchPointColorSchemeClass colorScheme, TouchPointType touchPointType,
            ValueType nodeId)
        {
            try
            {
                _lock.EnterReadLock();
                if (_isDisposed || !_isInitialized)
                    return 0;

                return _sceneInterface.AddTouchPoint(point, colorScheme, touchPointType, nodeId);
            }
            finally
            {
                _lock.ExitReadLock();
            }
        }

        /// <summary>
        /// These one-line members go through DoWithReadLock or ReturnWithReadLock, so they share
        /// the same gate. Getters return default(T) when not ready: 0 for the int type here and
        /// false for the bool queries.
        /// </summary>
        public int MeasurementsGetType() => ReturnWithReadLock(_sceneInterface.MeasurementsGetType);
        public void MeasurementsSetType(int type) => DoWithReadLock(() => _sceneInterface.MeasurementsSetType(type));
        public void MeasurementsCancel() => DoWithReadLock(_sceneInterface.MeasurementsCancel);
        public void MeasurementsClearSelection() => DoWithReadLock(_sceneInterface.MeasurementsClearSelection);
        /// <summary>
        /// Through ReturnWithReadLock this yields default(string), which is null, when the scene is
        /// not ready, even though the return type is declared non-nullable.
        /// </summary>
        public string MeasurementsGetSelectedToolsText() => ReturnWithReadLock(_sceneInterface.MeasurementsGetSelectedToolsText);

        public bool MeasurementsHasSelectedTools() => ReturnWithReadLock(_sceneInterface.MeasurementsHasSelectedTools);

        /// <summary>
        /// A lambda is used here because arguments must be captured. The parameterless members pass
        /// the inner method as a method group, which binds to _sceneInterface when the wrapper
        /// member is called.
        /// </summary>
        public void MeasurementsSelectTool(uint measureId, int measurePointId)
            => DoWithReadLock(() => _sceneInterface.MeasurementsSelectTool(measureId, measurePointId));

        /// <summary>
        /// Forwarded only while the scene is initialized and not disposed; otherwise nothing is
        /// deleted.
        /// </summary>
        public void MeasurementsDeleteSelectedEditControl()
            => DoWithReadLock(() => _sceneInterface.MeasurementsDeleteSelectedEditControl());

        public void MeasurementsDeleteSelectedTools() => DoWithReadLock(() => _sceneInterface.MeasurementsDeleteSelectedTools());
        /// <summary>
        /// Returns false when not ready, so a caller treats an inert wrapper as having no input in
        /// progress.
        /// </summary>
        public bool MeasurementsIsInputToolInProgress() => ReturnWithReadLock(_sceneInterface.MeasurementsIsInputToolInProgress);
        public void MeasurementsTryInputPoint() => DoWithReadLock(_sceneInterface.MeasurementsTryInputPoint);
        public void MeasurementsRecalculate() => DoWithReadLock(_sceneInterface.MeasurementsRecalculate);

        /// <summary>
        /// The MoveModelPart members below all use the same read-lock gate. Setters are ignored
        /// when not ready and queries return 0 or false.
        /// </summary>
        public void MoveModelPartSetType(int type)
        {
            try
            {
                _lock.EnterReadLock();
                if (_isDisposed || !_isInitialized)
                    return;

                _sceneInterface.MoveModelPartSetType(type);
            }
            finally
            {
                _lock.ExitReadLock();
            }
        }

        /// <summary>
        /// Returns 0 when not ready, which a caller cannot tell apart from an inner result of 0.
        /// </summary>
        public int MoveModelPartGetType()
        {
            try
            {
                _lock.EnterReadLock();
                if (_isDisposed || !_isInitialized)
                    return 0;

                return _sceneInterface.MoveModelPartGetType();
            }
            finally
            {
                _lock.ExitReadLock();
            }
        }

        /// <summary>
        /// Returns false when not ready, so an inert scene reports that no model part is being
        /// specified.
        /// </summary>
        public bool MoveModelPartIsSpecifyingModelPart()
        {
            try
            {
                _lock.EnterReadLock();
                if (_isDisposed || !_isInitialized)
                    return false;

                return _sceneInterface.MoveModelPartIsSpecifyingModelPart();
            }
            finally
            {
                _lock.ExitReadLock();
            }
        }

        /// <summary>
        /// Returns false when not ready, the same fallback as MoveModelPartIsSpecifyingModelPart.
        /// </summary>
        public bool MoveModelPartIsSpecifyingPoints()
        {
            try
            {
                _lock.EnterReadLock();
                if (_isDisposed || !_isInitialized)
                    return false;

                return _sceneInterface.MoveModelPartIsSpecifyingPoints();
            }
            finally
            {
                _lock.ExitReadLock();
            }
        }

        /// <summary>
        /// The Guid is forwarded unchanged; the wrapper does no check on whether the part is
        /// loaded.
        /// </summary>
        public void MoveModelPartSpecifyModelPart(Guid modelPartId)
        {
            try
            {
                _lock.EnterReadLock();
                if (_isDisposed || !_isInitialized)
                    return;

                _sceneInterface.MoveModelPartSpecifyModelPart(modelPartId);
            }
            finally
            {
                _lock.ExitReadLock();
            }
        }

        /// <summary>
        /// Returns false when not ready, so a caller sees the click as not accepted.
        /// </summary>
        public bool MoveModelPartSpecifyPointClick()
        {
            try
            {
                _lock.EnterReadLock();
                if (_isDisposed || !_isInitialized)
                    return false;

                return _sceneInterface.MoveModelPartSpecifyPointClick();
            }
            finally
            {
                _lock.ExitReadLock();
            }
        }

        /// <summary>
        /// Undo and redo are forwarded only while the scene is usable; outside that window they do
        /// nothing.
        /// </summary>
        public void MoveModelPartUndoPoint()
        {
            try
            {
                _lock.EnterReadLock();
                if (_isDisposed || !_isInitialized)
                    return;

                _sceneInterface.MoveModelPartUndoPoint();
            }
            finally
            {
                _lock.ExitReadLock();
            }
        }

        public void MoveModelPartRedoPoint()
        {
            try
            {
                _lock.EnterReadLock();
                if (_isDisposed || !_isInitialized)
                    return;

                _sceneInterface.MoveModelPartRedoPoint();
            }
            finally
            {
                _lock.ExitReadLock();
            }
        }

        /// <summary>
        /// Clears through the inner scene under the shared read lock. It is not exclusive, so other
        /// read-locked calls may run at the same time.
        /// </summary>
        public void ClearClipPlanes()
        {
            try
            {
                _lock.EnterReadLock();
                if (_isDisposed || !_isInitialized)
                    return;

                _sceneInterface.ClearClipPlanes();
            }
            finally
            {
                _lock.ExitReadLock();
            }
        }

        /// <summary>
        /// No-op when not ready, like ClearClipPlanes.
        /// </summary>
        public void ClearClipBoxes()
        {
            try
            {
                _lock.EnterReadLock();
                if (_isDisposed || !_isInitialized)
                    return;

                _sceneInterface.ClearClipBoxes();
            }
            finally
            {
                _lock.ExitReadLock();
            }
        }

        /// <summary>
        /// Returns null, not an empty list, when not ready, so callers must handle null as well as
        /// an empty result.
        /// </summary>
        public List<ClipBoxData>? GetClipBoxesData()
        {
            try
            {
                _lock.EnterReadLock();
                if (_isDisposed || !_isInitialized)
                    return null;

                return _sceneInterface.GetClipBoxesData();
            }
            finally
            {
                _lock.ExitReadLock();
            }
        }

        /// <summary>
        /// Ignored before initialization and after disposal, so no meshes are cleared in that
        /// window.
        /// </summary>
        public void ClearMeshesAndUpdate()
        {
            try
            {
                _lock.EnterReadLock();
                if (_isDisposed || !_isInitialized)
                    return;

                _sceneInterface.ClearMeshesAndUpdate();
            }
            finally
            {
                _lock.ExitReadLock();
            }
        }

        /// <summary>
        /// Does nothing when not ready; real-view objects added through this wrapper only exist
        /// after a successful Initialize anyway.
        /// </summary>
        public void ClearRealViewObjects()
        {
            try
            {
                _lock.EnterReadLock();
                if (_isDisposed || !_isInitialized)
                    return;

                _sceneInterface.ClearRealViewObjects();
            }
            finally
            {
                _lock.ExitReadLock();
            }
        }

        /// <summary>
        /// Panorama mode entry and exit are gated like all other calls, so a skipped Enter followed
        /// by a forwarded Exit can happen if Initialize succeeds in between.
        /// </summary>
        public void EnterPanoramaMode()
        {
            try
            {
                _lock.EnterReadLock();
                if (_isDisposed || !_isInitialized)
                    return;

                _sceneInterface.EnterPanoramaMode();
            }
            finally
            {
                _lock.ExitReadLock();
            }
        }

        /// <summary>
        /// Bitmap and rotation components are forwarded unchanged; the wrapper does not normalize
        /// the rotation values.
        /// </summary>
        public void AddSphericalPanoramaImage(Bitmap bitmap, float rotationW, float rotationX, float rotationY, float rotationZ)
        {
            try
            {
                _lock.EnterReadLock();
                if (_isDisposed || !_isInitialized)
                    return;

                _sceneInterface.AddSphericalPanoramaImage(bitmap, rotationW, rotationX, rotationY, rotationZ);
            }
            finally
            {
                _lock.ExitReadLock();
            }
        }

        /// <summary>
        /// All ten arguments go straight to the inner scene. Nothing here checks units or ranges of
        /// the camera parameters.
        /// </summary>
        public void AddPerspectivePanoramaImage(Bitmap bitmap, float rotationW, float rotationX, float rotationY, float rotationZ,
            double focalLengthMeters, double principalPointXPx, double principalPointYPx, double pixelWidthMeters, double pixelHeightMeters)
        {
            try
            {
                _lock.EnterReadLock();
                if (_isDisposed || !_isInitialized)
                    return;

                _sceneInterface.AddPerspectivePanoramaImage(bitmap, rotationW, rotationX, rotationY, rotationZ,
                    focalLengthMeters, principalPointXPx, principalPointYPx, pixelWidthMeters, pixelHeightMeters);
            }
            finally
            {
                _lock.ExitReadLock();
            }
        }

        /// <summary>
        /// Forwarded only while the scene is usable; otherwise the flags are discarded.
        /// </summary>
        public void SetPanoramaVisibilityFlags(bool hidePanoramaImage, bool hidePointCloud)
        {
            try
            {
                _lock.EnterReadLock();
                if (_isDisposed || !_isInitialized)
                    return;

                _sceneInterface.SetPanoramaVisibilityFlags(hidePanoramaImage, hidePointCloud);
            }
            finally
            {
                _lock.ExitReadLock();
            }
        }

        public void ExitPanoramaMode()
        {
            try
            {
                _lock.EnterReadLock();
                if (_isDisposed || !_isInitialized)
                    return;

                _sceneInterface.ExitPanoramaMode();
            }
            finally
            {
                _lock.ExitReadLock();
            }
        }

        /// <summary>
        /// The int type code is forwarded without range checking.
        /// </summary>
        public void SetPointCloudColorSource(int type)
        {
            try
            {
                _lock.EnterReadLock();
                if (_isDisposed || !_isInitialized)
                    return;

                _sceneInterface.SetPointCloudColorSource(type);
            }
            finally
            {
                _lock.ExitReadLock();
            }
        }

        /// <summary>
        /// The only member that checks its argument before the lock and before the lifecycle gate.
        /// A bad palette throws even on an uninitialized or disposed wrapper.
        /// </summary>
        public void SetPointCloudPalette(uint[] argbColors)
        {
            // Accepts 2 to 16 entries. A null array, or lengths 1 or 17, throw ArgumentException;
            // lengths 2 and 16 pass. A null array gets ArgumentException rather than
            // ArgumentNullException.
            if (argbColors == null || argbColors.Length < 2 || argbColors.Length > 16)
                throw new ArgumentException("Point cloud palette requires 2 to 16 ARGB colors.", nameof(argbColors));

            // A copy of the caller's array is captured by the lambda, so the caller changing its
            // array afterwards does not change the colors the scene receives in this call.
            var colors = (uint[])argbColors.Clone();
            DoWithReadLock(() => _sceneInterface.SetPointCloudPalette(colors));
        }

        /// <summary>
        /// Min and max are forwarded as given; their order is not checked here.
        /// </summary>
        public void SetPointCloudIntensityRange(float min, float max)
        {
            try
            {
                _lock.EnterReadLock();
                if (_isDisposed || !_isInitialized)
                    return;

                _sceneInterface.SetPointCloudIntensityRange(min, max);
            }
            finally
            {
                _lock.ExitReadLock();
            }
        }

        /// <summary>
        /// Same as the intensity range: values are forwarded unchecked, with isAutoAltitude passed
        /// alongside.
        /// </summary>
        public void SetPointCloudAltitudeRange(float min, float max, bool isAutoAltitude)
        {
            try
            {
                _lock.EnterReadLock();
                if (_isDisposed || !_isInitialized)
                    return;

                _sceneInterface.SetPointCloudAltitudeRange(min, max, isAutoAltitude);
            }
            finally
            {
                _lock.ExitReadLock();
            }
        }

        /// <summary>
        /// An unknown id is passed through; the wrapper keeps no record of which ids exist.
        /// </summary>
        public void DeleteClipPlane(uint iId)
        {
            try
            {
                _lock.EnterReadLock();
                if (_isDisposed || !_isInitialized)
                    return;

                _sceneInterface.DeleteClipPlane(iId);
            }
            finally
            {
                _lock.ExitReadLock();
            }
        }

        /// <summary>
        /// Forwarded only while usable; otherwise the object stays as it is in the inner scene.
        /// </summary>
        public void DeleteRealViewObject(uint objectId)
        {
            try
            {
                _lock.EnterReadLock();
                if (_isDisposed || !_isInitialized)
                    return;

                _sceneInterface.DeleteRealViewObject(objectId);
            }
            finally
            {
                _lock.ExitReadLock();
            }
        }

        /// <summary>
        /// Takes both the point id and the boxed node id, forwarding both unchanged.
        /// </summary>
        public void DeleteTouchPoint(uint iId, ValueType nodeId)
        {
            try
            {
                _lock.EnterReadLock();
                if (_isDisposed || !_isInitialized)
                    return;

                _sceneInterface.DeleteTouchPoint(iId, nodeId);
            }
            finally
            {
                _lock.ExitReadLock();
            }
        }

        /// <summary>
        /// Drawing before a successful Initialize or after Dispose just returns. Draw holds only
        /// the read lock, so other read-locked calls can run while a frame is drawn, but Dispose
        /// waits for the frame to finish.
        /// </summary>
        public void Draw()
        {
            try
            {
                _lock.EnterReadLock();
                if (_isDisposed || !_isInitialized)
                    return;

                _sceneInterface.Draw();
            }
            finally
            {
                _lock.ExitReadLock();
            }
        }

        /// <summary>
        /// Returns null when not ready as well as whatever the inner scene returns for an unknown
        /// id.
        /// </summary>
        public ClipPlane? GetClipPlaneData(uint iId)
        {
            try
            {
                _lock.EnterReadLock();
                if (_isDisposed || !_isInitialized)
                    return null;

                return _sceneInterface.GetClipPlaneData(iId);
            }
            finally
            {
                _lock.ExitReadLock();
            }
        }

        /// <summary>
        /// Returns null when not ready, so callers that save the camera must handle a missing
        /// position.
        /// </summary>
        public CameraPosition? GetCurrentCameraPosition()
        {
            try
            {
                _lock.EnterReadLock();
                if (_isDisposed || !_isInitialized)
                    return null;

                return _sceneInterface.GetCurrentCameraPosition();
            }
            finally
            {
                _lock.ExitReadLock();
            }
        }

        /// <summary>
        /// Reports 0 frames per second when not ready.
        /// </summary>
        public int GetFPS()
        {
            try
            {
                _lock.EnterReadLock();
                if (_isDisposed || !_isInitialized)
                    return 0;

                return _sceneInterface.GetFPS();
            }
            finally
            {
                _lock.ExitReadLock();
            }
        }

        /// <summary>
        /// Returns null when not ready. The ids array is forwarded as is, with no copy.
        /// </summary>
        public NodeViewBox? GetMeshesViewBox(IfcNodeId[] ids, bool isAbsolutePosition)
        {
            try
            {
                _lock.EnterReadLock();
                if (_isDisposed || !_isInitialized)
                    return null;

                return _sceneInterface.GetMeshesViewBox(ids, isAbsolutePosition);
            }
            finally
            {
                _lock.ExitReadLock();
            }
        }

        /// <summary>
        /// Returns null when not ready, regardless of the selection flag.
        /// </summary>
        public NodeViewBox? GetObjectsBBox(bool iSelectedOnly, bool isAbsolutePosition)
        {
            try
            {
                _lock.EnterReadLock();
                if (_isDisposed || !_isInitialized)
                    return null;

                return _sceneInterface.GetObjectsBBox(iSelectedOnly, isAbsolutePosition);
            }
            finally
            {
                _lock.ExitReadLock();
            }
        }

        /// <summary>
        /// Returns null when not ready.
        /// </summary>
        public Point2dim? GetTouchPointCoordinates(uint iId)
        {
            try
            {
                _lock.EnterReadLock();
                if (_isDisposed || !_isInitialized)
                    return null;

                return _sceneInterface.GetTouchPointCoordinates(iId);
            }
            finally
            {
                _lock.ExitReadLock();
            }
        }

        /// <summary>
        /// No-op when not ready.
        /// </summary>
        public void InvertClipPlane(uint iId)
        {
            try
            {
                _lock.EnterReadLock();
                if (_isDisposed || !_isInitialized)
                    return;

                _sceneInterface.InvertClipPlane(iId);
            }
            finally
            {
                _lock.ExitReadLock();
            }
        }

        /// <summary>
        /// Returns null instead of a bitmap when not ready. The rendering for the screenshot
        /// happens while only the read lock is held.
        /// </summary>
        public Bitmap? MakeScreenBitmap(int width, int height, bool transparentColor, ScreenshotOptions screenshotOptions, RenderOptions renderOptions)
        {
            try
            {
                _lock.EnterReadLock();
                if (_isDisposed || !_isInitialized)
                    return null;

                return _sceneInterface.MakeScreenBitmap(width, height, transparentColor, screenshotOptions, renderOptions);
            }
            finally
            {
                _lock.ExitReadLock();
            }
        }

        /// <summary>
        /// The position is dropped when not ready.
        /// </summary>
        public void SaveMousePos(int x, int y)
        {
            try
            {
                _lock.EnterReadLock();
                if (_isDisposed || !_isInitialized)
                    return;

                _sceneInterface.SaveMousePos(x, y);
            }
            finally
            {
                _lock.ExitReadLock();
            }
        }

        /// <summary>
        /// Returns null when not ready, so hover handlers see the same result as no hit.
        /// </summary>
        public MousePosIntersect? MouseHover(double iMouseX, double iMouseY, bool showContour)
        {
            try
            {
                _lock.EnterReadLock();
                if (_isDisposed || !_isInitialized)
                    return null;

                return _sceneInterface.MouseHover(iMouseX, iMouseY, showContour);
            }
            finally
            {
                _lock.ExitReadLock();
            }
        }

        /// <summary>
        /// Returns null when not ready, like MouseHover.
        /// </summary>
        public MousePosIntersect? MousePos(double iMouseX, double iMouseY)
        {
            try
            {
                _lock.EnterReadLock();
                if (_isDisposed || !_isInitialized)
                    return null;

                return _sceneInterface.MousePos(iMouseX, iMouseY);
            }
            finally
            {
                _lock.ExitReadLock();
            }
        }

        /// <summary>
        /// Camera pan is ignored when not ready.
        /// </summary>
        public void Move(double iFromX, double iFromY, double iToX, double iToY)
        {
            try
            {
                _lock.EnterReadLock();
                if (_isDisposed || !_isInitialized)
                    return;

                _sceneInterface.Move(iFromX, iFromY, iToX, iToY);
            }
            finally
            {
                _lock.ExitReadLock();
            }
        }

        /// <summary>
        /// Goes through DoWithReadLock, so it has the same gate as the longer members.
        /// </summary>
        public void DoDraggingManipulate(double iFromX, double iFromY, double iToX, double iToY)
            => DoWithReadLock(() => _sceneInterface.DoDraggingManipulate(iFromX, iFromY, iToX, iToY));

        public void SetDraggingManipulate(MousePosIntersect.ObjectType draggingManipulate)
            => DoWithReadLock(() => _sceneInterface.SetDraggingManipulate(draggingManipulate));

        /// <summary>
        /// Through ReturnWithReadLock this gives default(MousePosIntersect.ObjectType) when not
        /// ready.
        /// </summary>
        public MousePosIntersect.ObjectType GetDraggingManipulate()
            => ReturnWithReadLock(_sceneInterface.GetDraggingManipulate);

        /// <summary>
        /// Custom and style colors have separate remove calls. Each is forwarded only while usable.
        /// </summary>
        public void RemoveCustomColor(ValueType iObjectId)
        {
            try
            {
                _lock.EnterReadLock();
                if (_isDisposed || !_isInitialized)
                    return;

                _sceneInterface.RemoveCustomColor(iObjectId);
            }
            finally
            {
                _lock.ExitReadLock();
            }
        }

        public void RemoveStyleColor(ValueType iObjectId)
        {
            try
            {
                _lock.EnterReadLock();
                if (_isDisposed || !_isInitialized)
                    return;

                _sceneInterface.RemoveStyleColor(iObjectId);
            }
            finally
            {
                _lock.ExitReadLock();
            }
        }

        /// <summary>
        /// The boxed mesh id is forwarded unchanged.
        /// </summary>
        public void RemoveMesh(ValueType iMeshId)
        {
            try
            {
                _lock.EnterReadLock();
                if (_isDisposed || !_isInitialized)
                    return;

                _sceneInterface.RemoveMesh(iMeshId);
            }
            finally
            {
                _lock.ExitReadLock();
            }
        }

        /// <summary>
        /// No-op when not ready, so a part unloaded after Dispose is not touched in the
        /// already-disposed inner scene.
        /// </summary>
        public void UnloadModelPart(Guid modelPartId)
        {
            try
            {
                _lock.EnterReadLock();
                if (_isDisposed || !_isInitialized)
                    return;

                _sceneInterface.UnloadModelPart(modelPartId);
            }
            finally
            {
                _lock.ExitReadLock();
            }
        }

        /// <summary>
        /// Ignored when not ready.
        /// </summary>
        public void ResetClipPlaneSelection()
        {
            try
            {
                _lock.EnterReadLock();
                if (_isDisposed || !_isInitialized)
                    return;

                _sceneInterface.ResetClipPlaneSelection();
            }
            finally
            {
                _lock.ExitReadLock();
            }
        }
        
        /// <summary>
        /// Returns 0 when not ready. The SetClipBoxSelection overload falls back to -1 instead, so
        /// the two fallbacks differ.
        /// </summary>
        public int AddClipBox(IfcNodeId[] ids, Point3dfm iPoint, Point3dfm iNormal)
        {
            try
            {
                _lock.EnterReadLock();
                if (_isDisposed || !_isInitialized)
                    return 0;

                return _sceneInterface.AddClipBox(ids, iPoint, iNormal);
            }
            finally
            {
                _lock.ExitReadLock();
            }
        }

        /// <summary>
        /// Same gate and 0 fallback as the other AddClipBox overload.
        /// </summary>
        public int AddClipBox(ClipBoxData clipBox)
        {
            try
            {
                _lock.EnterReadLock();
                if (_isDisposed || !_isInitialized)
                    return 0;

                return _sceneInterface.AddClipBox(clipBox);
            }
            finally
            {
                _lock.ExitReadLock();
            }
        }

        /// <summary>
        /// Returns -1 when not ready, unlike the 0 used by AddClipBox.
        /// </summary>
        public int SetClipBoxSelection(uint clipBoxId, bool isSelected)
        {
            try
            {
                _lock.EnterReadLock();
                if (_isDisposed || !_isInitialized)
                    return -1;

                return _sceneInterface.SetClipBoxSelection(clipBoxId, isSelected);
            }
            finally
            {
                _lock.ExitReadLock();
            }
        }

        /// <summary>
        /// Returns false when not ready, so every box reads as unselected.
        /// </summary>
        public bool IsClipBoxSelected(uint clipBoxId)
        {
            try
            {
                _lock.EnterReadLock();
                if (_isDisposed || !_isInitialized)
                    return false;

                return _sceneInterface.IsClipBoxSelected(clipBoxId);
            }
            finally
            {
                _lock.ExitReadLock();
            }
        }

        /// <summary>
        /// No-op when not ready.
        /// </summary>
        public void DeleteSelectedClipBoxes()
        {
            try
            {
                _lock.EnterReadLock();
                if (_isDisposed || !_isInitialized)
                    return;

                _sceneInterface.DeleteSelectedClipBoxes();
            }
            finally
            {
                _lock.ExitReadLock();
            }
        }

        /// <summary>
        /// No-op when not ready.
        /// </summary>
        public void ResetRealViewObjectSelection()
        {
            try
            {
                _lock.EnterReadLock();
                if (_isDisposed || !_isInitialized)
                    return;

                _sceneInterface.ResetRealViewObjectSelection();
            }
            finally
            {
                _lock.ExitReadLock();
            }
        }

        /// <summary>
        /// A resize that arrives before Initialize succeeds is dropped. The new size reaches the
        /// scene only on the next Resize after that.
        /// </summary>
        public void Resize(int width, int height)
        {
            try
            {
                _lock.EnterReadLock();
                if (_isDisposed || !_isInitialized)
                    return;

                _sceneInterface.Resize(width, height);
            }
            finally
            {
                _lock.ExitReadLock();
            }
        }

        /// <summary>
        /// Forwarded with the orbiting flag only while usable.
        /// </summary>
        public void Rotate(double iFromX, double iFromY, double iToX, double iToY, bool orbiting)
        {
            try
            {
                _lock.EnterReadLock();
                if (_isDisposed || !_isInitialized)
                    return;

                _sceneInterface.Rotate(iFromX, iFromY, iToX, iToY, orbiting);
            }
            finally
            {
                _lock.ExitReadLock();
            }
        }

        /// <summary>
        /// Ignored when not ready.
        /// </summary>
        public void SetClipPlaneSelection(uint iId, bool isSelected)
        {
            try
            {
                _lock.EnterReadLock();
                if (_isDisposed || !_isInitialized)
                    return;

                _sceneInterface.SetClipPlaneSelection(iId, isSelected);
            }
            finally
            {
                _lock.ExitReadLock();
            }
        }

        /// <summary>
        /// Ignored when not ready.
        /// </summary>
        public void SelectRealViewObject(uint objectId)
        {
            try
            {
                _lock.EnterReadLock();
                if (_isDisposed || !_isInitialized)
                    return;

                _sceneInterface.SelectRealViewObject(objectId);
            }
            finally
            {
                _lock.ExitReadLock();
            }
        }

        /// <summary>
        /// The point is forwarded unchanged only while usable.
        /// </summary>
        public void SetCenterPoint(double x, double y, double z)
        {
            try
            {
                _lock.EnterReadLock();
                if (_isDisposed || !_isInitialized)
                    return;

                _sceneInterface.SetCenterPoint(x, y, z);
            }
            finally
            {
                _lock.ExitReadLock();
            }
        }

        /// <summary>
        /// Ignored when not ready.
        /// </summary>
        public void SetCheckDepth(ValueType iMeshId, bool isCheckDepth)
        {
            try
            {
                _lock.EnterReadLock();
                if (_isDisposed || !_isInitialized)
                    return;

                _sceneInterface.SetCheckDepth(iMeshId, isCheckDepth);
            }
            finally
            {
                _lock.ExitReadLock();
            }
        }

        /// <summary>
        /// Color channels are ints here and are forwarded without clamping, unlike SetEdgesColor,
        /// whose byte parameters limit each channel to 0–255.
        /// </summary>
        public void SetCustomColor(ValueType iObjectId, int r, int g, int b, int a)
        {
            try
            {
                _lock.EnterReadLock();
                if (_isDisposed || !_isInitialized)
                    return;

                _sceneInterface.SetCustomColor(iObjectId, r, g, b, a);
            }
            finally
            {
                _lock.ExitReadLock();
            }
        }

        /// <summary>
        /// Same int channels and gate as SetCustomColor.
        /// </summary>
        public void SetStyleColor(ValueType iObjectId, int r, int g, int b, int a)
        {
            try
            {
                _lock.EnterReadLock();
                if (_isDisposed || !_isInitialized)
                    return;

                _sceneInterface.SetStyleColor(iObjectId, r, g, b, a);
            }
            finally
            {
                _lock.ExitReadLock();
            }
        }

        /// <summary>
        /// A DPI change before initialization is dropped; the DPI given to Initialize is what the
        /// scene starts with.
        /// </summary>
        public void SetDesktopDpi(float dpiX, float dpiY)
        {
            try
            {
                _lock.EnterReadLock();
                if (_isDisposed || !_isInitialized)
                    return;

                _sceneInterface.SetDesktopDpi(dpiX, dpiY);
            }
            finally
            {
                _lock.ExitReadLock();
            }
        }

        /// <summary>
        /// Ignored when not ready.
        /// </summary>
        public void SetDisplayMode(ValueType iMeshId, DisplayMode displayMode)
        {
            try
            {
                _lock.EnterReadLock();
                if (_isDisposed || !_isInitialized)
                    return;

                _sceneInterface.SetDisplayMode(iMeshId, displayMode);
            }
            finally
            {
                _lock.ExitReadLock();
            }
        }

        /// <summary>
        /// Byte channels, so values outside 0–255 cannot reach the inner scene through this member.
        /// </summary>
        public void SetEdgesColor(ValueType iMeshId, byte r, byte g, byte b, byte a)
        {
            try
            {
                _lock.EnterReadLock();
                if (_isDisposed || !_isInitialized)
                    return;

                _sceneInterface.SetEdgesColor(iMeshId, r, g, b, a);
            }
            finally
            {
                _lock.ExitReadLock();
            }
        }


        /// <summary>
        /// The target rate is forwarded only while usable.
        /// </summary>
        public void SetFps(float fps)
        {
            try
            {
                _lock.EnterReadLock();
                if (_isDisposed || !_isInitialized)
                    return;

                _sceneInterface.SetFps(fps);
            }
            finally
            {
                _lock.ExitReadLock();
            }
        }

        /// <summary>
        /// The scale is forwarded without checks for zero or negative values.
        /// </summary>
        public void SetModelPartScaling(Guid modelPartId, double scaling)
        {
            try
            {
                _lock.EnterReadLock();
                if (_isDisposed || !_isInitialized)
                    return;

                _sceneInterface.SetModelPartScaling(modelPartId, scaling);
            }
            finally
            {
                _lock.ExitReadLock();
            }
        }

        /// <summary>
        /// Forwarded only while usable.
        /// </summary>
        public void SetModelPartLocalOrigin(Guid modelPartId, Vector3d localOrigin)
        {
            try
            {
                _lock.EnterReadLock();
                if (_isDisposed || !_isInitialized)
                    return;

                _sceneInterface.SetModelPartLocalOrigin(modelPartId, localOrigin);
            }
            finally
            {
                _lock.ExitReadLock();
            }
        }

        /// <summary>
        /// Returns false when not ready, so an inert scene reports parts as unlocked.
        /// </summary>
        public bool GetModelPartMovementLock(Guid modelPartId)
            => ReturnWithReadLock(() => _sceneInterface.GetModelPartMovementLock(modelPartId));

        public void SetModelPartMovementLock(Guid modelPartId, bool @lock)
            => DoWithReadLock(() => _sceneInterface.SetModelPartMovementLock(modelPartId, @lock));

        /// <summary>
        /// The direction code and add flag are forwarded unchanged.
        /// </summary>
        public void SetImpulseDirection(int dir, bool add)
        {
            try
            {
                _lock.EnterReadLock();
                if (_isDisposed || !_isInitialized)
                    return;

                _sceneInterface.SetImpulseDirection(dir, add);
            }
            finally
            {
                _lock.ExitReadLock();
            }
        }

        /// <summary>
        /// Ignored when not ready.
        /// </summary>
        public void SetIncreasedImpulse(bool value)
        {
            try
            {
                _lock.EnterReadLock();
                if (_isDisposed || !_isInitialized)
                    return;

                _sceneInterface.SetIncreasedImpulse(value);
            }
            finally
            {
                _lock.ExitReadLock();
            }
        }

        /// <summary>
        /// Gives default(ModelPartPlacement) when not ready, rather than the part's real placement.
        /// </summary>
        public ModelPartPlacement GetModelPartPlacement(Guid modelPartId)
            => ReturnWithReadLock(() => _sceneInterface.GetModelPartPlacement(modelPartId));

        /// <summary>
        /// The placement is forwarded only while usable; it is ignored otherwise.
        /// </summary>
        public void SetModelPartPlacement(Guid modelPartId, ModelPartPlacement placement)
            => DoWithReadLock(() => _sceneInterface.SetModelPartPlacement(modelPartId, placement));

        /// <summary>
        /// Ignored when not ready.
        /// </summary>
        public void SetMousePointToCamera(double iMouseX, double iMouseY)
        {
            try
            {
                _lock.EnterReadLock();
                if (_isDisposed || !_isInitialized)
                    return;

                _sceneInterface.SetMousePointToCamera(iMouseX, iMouseY);
            }
            finally
            {
                _lock.ExitReadLock();
            }
        }

        /// <summary>
        /// Ignored when not ready.
        /// </summary>
        public void SetMoveByImpulseEnabled(bool value)
        {
            try
            {
                _lock.EnterReadLock();
                if (_isDisposed || !_isInitialized)
                    return;

                _sceneInterface.SetMoveByImpulseEnabled(value);
            }
            finally
            {
                _lock.ExitReadLock();
            }
        }

        /// <summary>
        /// A camera restore requested before initialization is dropped rather than applied later.
        /// </summary>
        public void SetNewCameraPosition(CameraPosition newCameraPosition)
        {
            try
            {
                _lock.EnterReadLock();
                if (_isDisposed || !_isInitialized)
                    return;

                _sceneInterface.SetNewCameraPosition(newCameraPosition);
            }
            finally
            {
                _lock.ExitReadLock();
            }
        }

        /// <summary>
        /// Ignored when not ready.
        /// </summary>
        public void SetObjectsLoading()
        {
            try
            {
                _lock.EnterReadLock();
                if (_isDisposed || !_isInitialized)
                    return;

                _sceneInterface.SetObjectsLoading();
            }
            finally
            {
                _lock.ExitReadLock();
            }
        }

        /// <summary>
        /// Both settings objects are forwarded only while usable, so options set before Initialize
        /// succeeds do not reach the scene.
        /// </summary>
        public void SetRenderOptions(RenderOptions iRenderOptions, MeasurementToolsSettings measureSets)
        {
            try
            {
                _lock.EnterReadLock();
                if (_isDisposed || !_isInitialized)
                    return;

                _sceneInterface.SetRenderOptions(iRenderOptions, measureSets);
            }
            finally
            {
                _lock.ExitReadLock();
            }
        }

        /// <summary>
        /// Returns default(MousePosIntersect.ObjectType) when not ready, the same fallback as
        /// GetDraggingManipulate.
        /// </summary>
        public MousePosIntersect.ObjectType SetSelection(ValueType iMeshId, bool isSelected)
        {
            try
            {
                _lock.EnterReadLock();
                if (_isDisposed || !_isInitialized)
                    return default;

                return _sceneInterface.SetSelection(iMeshId, isSelected);
            }
            finally
            {
                _lock.ExitReadLock();
            }
        }

        /// <summary>
        /// Ignored when not ready.
        /// </summary>
        public void SetTouchPointSelection(uint iPointId, bool isSelected, ValueType id)
        {
            try
            {
                _lock.EnterReadLock();
                if (_isDisposed || !_isInitialized)
                    return;

                _sceneInterface.SetTouchPointSelection(iPointId, isSelected, id);
            }
            finally
            {
                _lock.ExitReadLock();
            }
        }

        /// <summary>
        /// The status string is forwarded unchanged, including null.
        /// </summary>
        public void SetTouchPointStatus(uint iPointId, string iStatus, ValueType id)
        {
            try
            {
                _lock.EnterReadLock();
                if (_isDisposed || !_isInitialized)
                    return;

                _sceneInterface.SetTouchPointStatus(iPointId, iStatus, id);
            }
            finally
            {
                _lock.ExitReadLock();
            }
        }

        /// <summary>
        /// Ignored when not ready.
        /// </summary>
        public void SetTouchPointsVisibility(TouchPointType touchPointType, bool visible)
        {
            try
            {
                _lock.EnterReadLock();
                if (_isDisposed || !_isInitialized)
                    return;

                _sceneInterface.SetTouchPointsVisibility(touchPointType, visible);
            }
            finally
            {
                _lock.ExitReadLock();
            }
        }

        /// <summary>
        /// Ignored when not ready; mesh visibility in the scene is left unchanged.
        /// </summary>
        public void SetVisible(ValueType iMeshId, bool isVisible)
        {
            try
            {
                _lock.EnterReadLock();
                if (_isDisposed || !_isInitialized)
                    return;

                _sceneInterface.SetVisible(iMeshId, isVisible);
            }
            finally
            {
                _lock.ExitReadLock();
            }
        }

        /// <summary>
        /// Ignored when not ready.
        /// </summary>
        public void SetNavigationByMouseActive(bool isActive)
        {
            try
            {
                _lock.EnterReadLock();
                if (_isDisposed || !_isInitialized)
                    return;

                _sceneInterface.SetNavigationByMouseActive(isActive);
            }
            finally
            {
                _lock.ExitReadLock();
            }
        }

        /// <summary>
        /// Runs the rebuild under the shared read lock, so other read-locked calls may still enter
        /// the scene during it.
        /// </summary>
        public void UpdateBVH()
        {
            try
            {
                _lock.EnterReadLock();
                if (_isDisposed || !_isInitialized)
                    return;

                _sceneInterface.UpdateBVH();
            }
            finally
            {
                _lock.ExitReadLock();
            }
        }

        /// <summary>
        /// Ignored when not ready.
        /// </summary>
        public void UpdateAllowedVirtualOrigins()
        {
            try
            {
                _lock.EnterReadLock();
                if (_isDisposed || !_isInitialized)
                    return;

                _sceneInterface.UpdateAllowedVirtualOrigins();
            }
            finally
            {
                _lock.ExitReadLock();
            }
        }

        /// <summary>
        /// The wheel delta and pick flag are forwarded unchanged.
        /// </summary>
        public void Zoom(double iMouseX, double iMouseY, int iDelta, bool ignorePickResult)
        {
            try
            {
                _lock.EnterReadLock();
                if (_isDisposed || !_isInitialized)
                    return;

                _sceneInterface.Zoom(iMouseX, iMouseY, iDelta, ignorePickResult);
            }
            finally
            {
                _lock.ExitReadLock();
            }
        }

        /// <summary>
        /// Ignored when not ready.
        /// </summary>
        public void ZoomToFit()
        {
            try
            {
                _lock.EnterReadLock();
                if (_isDisposed || !_isInitialized)
                    return;

                _sceneInterface.ZoomToFit();
            }
            finally
            {
                _lock.ExitReadLock();
            }
        }

        /// <summary>
        /// The corner points are forwarded without checking that min is below max.
        /// </summary>
        public void ZoomToFitSpecificArea(Point3dfm min, Point3dfm max)
        {
            try
            {
                _lock.EnterReadLock();
                if (_isDisposed || !_isInitialized)
                    return;

                _sceneInterface.ZoomToFitSpecificArea(min, max);
            }
            finally
            {
                _lock.ExitReadLock();
            }
        }

        /// <summary>
        /// The ids array and force flag are forwarded unchanged.
        /// </summary>
        public void ZoomToFitForMeshesIds(IfcNodeId[] ids, bool force)
        {
            try
            {
                _lock.EnterReadLock();
                if (_isDisposed || !_isInitialized)
                    return;

                _sceneInterface.ZoomToFitForMeshesIds(ids, force);
            }
            finally
            {
                _lock.ExitReadLock();
            }
        }

        /// <summary>
        /// Ignored when not ready.
        /// </summary>
        public void ClickViewCubeBtn(uint id)
        {
            try
            {
                _lock.EnterReadLock();
                if (_isDisposed || !_isInitialized)
                    return;

                _sceneInterface.ClickViewCubeBtn(id);
            }
            finally
            {
                _lock.ExitReadLock();
            }
        }

        /// <summary>
        /// The whole read-only list is handed to the inner scene in one call. Nothing is added when
        /// not ready.
        /// </summary>
        public void AddCollisionMeshes(IReadOnlyList<(Guid Id, MeshProperties Props, Tessellation Tess)> meshes)
        {
            try
            {
                _lock.EnterReadLock();
                if (_isDisposed || !_isInitialized)
                    return;

                _sceneInterface.AddCollisionMeshes(meshes);
            }
            finally
            {
                _lock.ExitReadLock();
            }
        }

        /// <summary>
        /// Ignored when not ready.
        /// </summary>
        public void RemoveCollisionMeshes(IReadOnlyList<Guid> ids)
        {
            try
            {
                _lock.EnterReadLock();
                if (_isDisposed || !_isInitialized)
                    return;

                _sceneInterface.RemoveCollisionMeshes(ids);
            }
            finally
            {
                _lock.ExitReadLock();
            }
        }

        /// <summary>
        /// Shared gate for the expression-bodied void members: take the read lock, skip when not
        /// ready, otherwise run the delegate. The finally releases the lock even if the delegate
        /// throws.
        /// </summary>
        private void DoWithReadLock(Action action)
        {
            try
            {
                _lock.EnterReadLock();

                // Checked after the lock is taken, so Dispose or Initialize cannot change the
                // flags between this check and the call.
                if (_isDisposed || !_isInitialized)
                    return;

                action();
            }
            finally
            {
                _lock.ExitReadLock();
            }
        }

        /// <summary>
        /// Shared gate for the expression-bodied getters. It returns default(T) when not ready, for
        /// example 0 for int, false for bool and null for reference types.
        /// </summary>
        private T? ReturnWithReadLock<T>(Func<T> func)
        {
            // Declared outside the try so the value can be returned after the finally has released
            // the lock.
            T? result;
            try
            {
                _lock.EnterReadLock();

                // This early return still runs the finally, so the read lock is released before
                // default is handed back.
                if (_isDisposed || !_isInitialized)
                    return default;

                result = func();
            }
            finally
            {
                _lock.ExitReadLock();
            }

            // Reached only when func ran and returned normally; an exception from func goes to the
            // caller after the lock is released.
            return result;
        }
    }
}
