/*
 * Wraps an IUpdateScene so a caller can hold scene access as a disposable session. Every interface
 * member is forwarded unchanged to the wrapped instance, with arguments and return values passed
 * straight through, and Dispose only invokes the close callback given at construction. The session
 * keeps no state beyond these two references, so the order and validity rules for calls are those
 * of the wrapped scene. Calls made after Dispose still reach it because no closed flag is kept.
 */
using Welletec.Pilot.BimUtils;
using System;
using System.Collections.Generic;
using System.Drawing;

namespace Welletec.Pilot.BimViewer.Viewer.RenderView
{
    /// <summary>
    /// Being IDisposable lets a using block run the close callback when the block exits, including
    /// when a forwarded call throws.
    /// </summary>
    internal class UpdateSceneSession : IUpdateScene, IDisposable
    {
        /// <summary>
        /// Target of every forwarded call; readonly, so it is never replaced after construction.
        /// </summary>
        private readonly IUpdateScene _impl;
        /// <summary>
        /// Run once per Dispose call; the session never disposes _impl itself.
        /// </summary>
        private readonly Action _onClose;

        /// <summary>
        /// Neither argument is checked: a null impl fails with NullReferenceException at the first
        /// forwarded call, and a null onClose fails only when Dispose runs.
        /// </summary>
        public UpdateSceneSession(IUpdateScene impl, Action onClose)
        {
            _impl = impl;
            _onClose = onClose;
        }

        public void AddTessellation(Tessellation tessellation)
        {
            _impl.AddTessellation(tessellation);
        }

        public void AddMeshes(IfcNode node, Vector3d localOrigin, ModelPartPlacement modelPartPlacement, bool isVisible, bool isSelected)
        {
            _impl.AddMeshes(node, localOrigin, modelPartPlacement, isVisible, isSelected);
        }

        public void RemoveMesh(IfcNodeId id)
        {
            _impl.RemoveMesh(id);
        }

        /// <summary>
        /// T is inferred at this call site and passed on unchanged, so the wrapped scene sees the
        /// same generic instantiation the caller used.
        /// </summary>
        public void AddCloudPoints<T>(T dataSource, string modelPartCacheDirectory, IfcNode node, Vector3d localOrigin, ModelPartPlacement modelPartPlacement, double scaling)
        {
            _impl.AddCloudPoints(dataSource, modelPartCacheDirectory, node, localOrigin, modelPartPlacement, scaling);
        }

        public void ColorMesh(IfcNodeId id, byte r, byte g, byte b, byte a)
        {
            _impl.ColorMesh(id, r, g, b, a);
        }

        public void ColorMeshFromStyle(IfcNodeId id, byte r, byte g, byte b, byte a)
        {
            _impl.ColorMeshFromStyle(id, r, g, b, a);
        }

        public void UncolorMesh(IfcNodeId id)
        {
            _impl.UncolorMesh(id);
        }

        public void UncolorMeshFromStyle(IfcNodeId id)
        {
            _impl.UncolorMeshFromStyle(id);
        }

        public void SetMeshVisibility(IfcNodeId id, bool isVisible)
        {
            _impl.SetMeshVisibility(id, isVisible);
        }

        /// <summary>
        /// Returns whatever object type the wrapped scene reports for the mesh, with no
        /// translation.
        /// </summary>
        public MousePosIntersect.ObjectType SetMeshSelection(IfcNodeId id, bool isSelected)
        {
            return _impl.SetMeshSelection(id, isSelected);
        }

        public void OnMeshesSelectionComplete(bool selected)
        {
            _impl.OnMeshesSelectionComplete(selected);
        }

        /// <summary>
        /// The compiler binds the default for force from the static type at the call site. Callers
        /// holding an UpdateSceneSession get false from this declaration, while callers going
        /// through IUpdateScene get the interface's default.
        /// </summary>
        public void ZoomToFit(IfcNodeId[] ids, bool force = false)
        {
            _impl.ZoomToFit(ids, force);
        }

        public void ZoomToFitMesh(Point3dfm min, Point3dfm max)
        {
            _impl.ZoomToFitMesh(min, max);
        }

        public void CleanSingleMesh()
        {
            _impl.CleanSingleMesh();
        }

        public void SetCameraPosition(CameraPosition position)
        {
            _impl.SetCameraPosition(position);
        }

        public void SetCenterPoint(double x, double y, double z)
        {
            _impl.SetCenterPoint(x, y, z);
        }

        public void SetRenderOptions(RenderOptions options, MeasurementToolsSettings measureSets)
        {
            _impl.SetRenderOptions(options, measureSets);
        }

        public void Clear()
        {
            _impl.Clear();
        }

        public void SetFps(float fps)
        {
            _impl.SetFps(fps);
        }

        public void SetObjectsLoading()
        {
            _impl.SetObjectsLoading();
        }

        public void UpdateBvh()
        {
            _impl.UpdateBvh();
        }

        public void UpdateAllowedVirtualOrigins()
        {
            _impl.UpdateAllowedVirtualOrigins();
        }

        public void EnterPanoramaMode()
        {
            _impl.EnterPanoramaMode();
        }

        public void AddSphericalPanoramaImage(Bitmap bitmap, double[] rotationWxyz)
        {
            _impl.AddSphericalPanoramaImage(bitmap, rotationWxyz);
        }

        public void AddPerspectivePanoramaImage(Bitmap bitmap, double[] rotationWxyz, double focalLengthMeters, double principalPointXPx, double principalPointYPx, double pixelWidthMeters, double pixelHeightMeters)
        {
            _impl.AddPerspectivePanoramaImage(bitmap, rotationWxyz, focalLengthMeters, principalPointXPx, principalPointYPx, pixelWidthMeters, pixelHeightMeters);
        }

        public void ExitPanoramaMode()
        {
            _impl.ExitPanoramaMode();
        }

        public void SetPointCloudPalette(uint[] argbColors)
        {
            _impl.SetPointCloudPalette(argbColors);
        }

        public void SetPointCloudIntensityRange(float min, float max)
        {
            _impl.SetPointCloudIntensityRange(min, max);
        }

        public void SetPointCloudAltitudeRange(float min, float max, bool isAutoAltitude)
        {
            _impl.SetPointCloudAltitudeRange(min, max, isAutoAltitude);
        }

        public void SetModelPartMovementLock(Guid modelPartId, bool flag)
        {
            _impl.SetModelPartMovementLock(modelPartId, flag);
        }

        public void MeasurementsRecalculate()
        {
            _impl.MeasurementsRecalculate();
        }

        /// <summary>
        /// The returned id comes straight from the wrapped scene; this session neither records nor
        /// checks ids, so ids given to DeleteTouchPoint, SelectTouchPoint or SetTouchPointStatus go
        /// through as passed.
        /// </summary>
        public uint AddTouchPoint(Point3dfm placement, TouchPointColorSchemeClass colorScheme, TouchPointType touchPointType, IfcNodeId nodeId)
        {
            return _impl.AddTouchPoint(placement, colorScheme, touchPointType, nodeId);
        }

        public void DeleteTouchPoint(uint touchPointId, IfcNodeId nodeId)
        {
            _impl.DeleteTouchPoint(touchPointId, nodeId);
        }

        public void SelectTouchPoint(uint touchPointId, bool showInList, IfcNodeId id)
        {
            _impl.SelectTouchPoint(touchPointId, showInList, id);
        }

        public void UnselectTouchPoint()
        {
            _impl.UnselectTouchPoint();
        }

        public void SetTouchPointsVisibility(TouchPointType touchPointType, bool visible)
        {
            _impl.SetTouchPointsVisibility(touchPointType, visible);
        }

        public void SetTouchPointStatus(uint touchPointId, string statusName, IfcNodeId id)
        {
            _impl.SetTouchPointStatus(touchPointId, statusName, id);
        }

        /// <summary>
        /// Like AddClipBox, this returns the wrapped scene's id unchanged; InvertClipPlane and
        /// DeleteClipPlane forward their ids without matching them against ids issued here.
        /// </summary>
        public uint AddClipPlane(ClipPlane clipPlane)
        {
            return _impl.AddClipPlane(clipPlane);
        }

        public uint AddClipBox(ClipBoxData clipBox)
        {
            return _impl.AddClipBox(clipBox);
        }

        public void InvertClipPlane(uint clipPlaneId)
        {
            _impl.InvertClipPlane(clipPlaneId);
        }

        public void DeleteClipPlane(uint clipPlaneId)
        {
            _impl.DeleteClipPlane(clipPlaneId);
        }

        public void ClearClipPlanes()
        {
            _impl.ClearClipPlanes();
        }

        public void ClearClipBoxes()
        {
            _impl.ClearClipBoxes();
        }

        /// <summary>
        /// The list comes from the wrapped scene and is returned without being copied here, so the
        /// caller gets the same object the scene produced.
        /// </summary>
        public List<ClipBoxData> GetClipBoxesData()
        {
            return _impl.GetClipBoxesData();
        }

        public void DeleteSelectedClipBoxes()
        {
            _impl.DeleteSelectedClipBoxes();
        }

        /// <summary>
        /// The returned object id comes from the wrapped scene; SelectRealViewObject and
        /// DeleteRealViewObject pass ids back with no lookup in this session.
        /// </summary>
        public uint AddRealViewObject(double originX, double originY, double originZ, double yaw, double pitch)
        {
            return _impl.AddRealViewObject(originX, originY, originZ, yaw, pitch);
        }

        public void SelectRealViewObject(uint objectId, Guid photoId)
        {
            _impl.SelectRealViewObject(objectId, photoId);
        }

        public void DeleteRealViewObject(uint objectId)
        {
            _impl.DeleteRealViewObject(objectId);
        }

        public void ClearRealViewObjects()
        {
            _impl.ClearRealViewObjects();
        }

        /// <summary>
        /// Invokes only the callback: _impl stays alive and usable, and a second Dispose runs the
        /// callback a second time.
        /// </summary>
        public void Dispose()
        {
            _onClose();
        }

        public void SetEdgesColor(IfcNodeId id, byte r, byte g, byte b, byte a)
        {
            _impl.SetEdgesColor(id, r, g, b, a);
        }

        public void SetDisplayMode(IfcNodeId id, DisplayMode displayMode)
        {
            _impl.SetDisplayMode(id, displayMode);
        }

        public void SetCheckDepth(IfcNodeId id, bool isCheckDepth)
        {
            _impl.SetCheckDepth(id, isCheckDepth);
        }

        /// <summary>
        /// The tuple list is forwarded by reference; the session neither enumerates nor copies it.
        /// </summary>
        public void AddCollisionMeshes(IReadOnlyList<(Guid, MeshProperties, Tessellation)> meshes)
        {
            _impl.AddCollisionMeshes(meshes);
        }

        public void RemoveCollisionMeshes(IReadOnlyList<Guid> ids)
        {
            _impl.RemoveCollisionMeshes(ids);
        }

        /// <summary>
        /// Like every other forwarded member, this adds no behaviour between the caller and the
        /// wrapped scene.
        /// </summary>
        public void SetPanoramaVisibilityFlags(bool hidePanoramaImage, bool hidePointCloud)
        {
            _impl.SetPanoramaVisibilityFlags(hidePanoramaImage, hidePointCloud);
        }
    }
}
