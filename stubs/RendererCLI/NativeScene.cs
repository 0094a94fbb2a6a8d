// Stand-in for the native renderer (Welletec.Pilot.Render.dll) under RendererCLI (050): the renderer and
// its functions, which 050's Scene calls. Plain: it draws nothing; each function answers its default
// (Initialize 0, no hit, no box), the camera is the one last set (a default camera before), a screenshot
// an empty image of the asked size, the clip boxes none.
#nullable enable
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;
using Welletec.Pilot.BimUtils;

namespace RendererAPI
{
    public struct Renderer
    {
    }
}

namespace std
{
    public struct LongRecord16D
    {
    }
}

namespace render
{
    public class RayIntersectResult
    {
        public enum ObjectType : uint
        {
            None = 0
        }
    }
}

public static unsafe class NativeMethods
{
    public static void* New(ulong size) => (void*)Marshal.AllocHGlobal((IntPtr)(long)size);

    public static void Delete(void* memory, ulong size) => Marshal.FreeHGlobal((IntPtr)memory);

    public static void DeleteArray(sbyte* array) { }

    public static void InvokeAction(long action) { }
}

namespace RendererCLI
{
    public enum PointType : byte
    {
    }

    public enum PointCloudColorSourceType : byte
    {
    }

    public static class ExceptionHelpers
    {
        public static Exception SetStackTrace(Exception exception, string stackTrace) => exception;
    }

    public unsafe class RenderDeleter
    {
        private readonly RendererAPI.Renderer* _renderer;

        public RenderDeleter(RendererAPI.Renderer* renderer)
        {
            _renderer = renderer;
        }

        public void DeletePtr()
        {
            if (_renderer != null)
            {
                NativeScene.CameraPositions.TryRemove((IntPtr)_renderer, out _);
                NativeMethods.Delete(_renderer, 8UL);
            }
        }
    }

    /// <summary>
    /// The native action an ActionBridge (050) holds.
    /// </summary>
    public class NativeAction
    {
        protected void ReleaseAction() { }
    }

    /// <summary>
    /// The native renderer's functions, each taking the renderer 050's Scene made.
    /// </summary>
    public unsafe class NativeScene
    {
        /// <summary>
        /// The camera each renderer was last given.
        /// </summary>
        internal static readonly ConcurrentDictionary<IntPtr, CameraPosition> CameraPositions = new ConcurrentDictionary<IntPtr, CameraPosition>();

        protected static RendererAPI.Renderer* CreateRenderer(RendererAPI.Renderer* memory) => memory;

        protected static void Draw(RendererAPI.Renderer* renderer) { }
        protected static void SetClipPlaneSelection(RendererAPI.Renderer* renderer, uint iId, bool isSelected) { }
        protected static void ResetClipPlaneSelection(RendererAPI.Renderer* renderer) { }
        protected static void InvertClipPlane(RendererAPI.Renderer* renderer, uint iId) { }
        protected static void DeleteClipPlane(RendererAPI.Renderer* renderer, uint iId) { }
        protected static void ClearClipPlanes(RendererAPI.Renderer* renderer) { }
        protected static int SetClipBoxSelection(RendererAPI.Renderer* renderer, int iId, bool isSelected) => default;
        protected static bool IsClipBoxSelected(RendererAPI.Renderer* renderer, int iId) => default;
        protected static void DeleteSelectedClipBoxes(RendererAPI.Renderer* renderer) { }
        protected static void ClearClipBoxes(RendererAPI.Renderer* renderer) { }
        protected static void UpdateBVH(RendererAPI.Renderer* renderer) { }
        protected static void UpdateAllowedVirtualOrigins(RendererAPI.Renderer* renderer) { }
        protected static void SetTouchPointsVisibility(RendererAPI.Renderer* renderer, PointType pointType, bool visible) { }
        protected static uint AddRealViewObject(RendererAPI.Renderer* renderer, double originX, double originY, double originZ, double yaw, double pitch) => default;
        protected static void SelectRealViewObject(RendererAPI.Renderer* renderer, uint objectId) { }
        protected static void DeleteRealViewObject(RendererAPI.Renderer* renderer, uint objectId) { }
        protected static void ResetRealViewObjectSelection(RendererAPI.Renderer* renderer) { }
        protected static void ClearRealViewObjects(RendererAPI.Renderer* renderer) { }
        protected static void EnterPanoramaMode(RendererAPI.Renderer* renderer) { }
        protected static void SetPanoramaVisibilityFlags(RendererAPI.Renderer* renderer, bool hidePanoramaImage, bool hidePointCloud) { }
        protected static void ExitPanoramaMode(RendererAPI.Renderer* renderer) { }
        protected static void SetPointCloudColorSource(RendererAPI.Renderer* renderer, PointCloudColorSourceType type) { }
        protected static void ClearMeshesAndUpdate(RendererAPI.Renderer* renderer) { }
        protected static void SetObjectsLoading(RendererAPI.Renderer* renderer) { }
        protected static void Resize(RendererAPI.Renderer* renderer, ulong width, ulong height) { }
        protected static void Move(RendererAPI.Renderer* renderer, double iFromX, double iFromY, double iToX, double iToY) { }
        protected static void DoDraggingManipulate(RendererAPI.Renderer* renderer, double iFromX, double iFromY, double iToX, double iToY) { }
        protected static void SetDraggingManipulate(RendererAPI.Renderer* renderer, render.RayIntersectResult.ObjectType draggingManipulate) { }
        protected static render.RayIntersectResult.ObjectType GetDraggingManipulate(RendererAPI.Renderer* renderer) => default;
        protected static void SetMoveByImpulseEnabled(RendererAPI.Renderer* renderer, bool value) { }
        protected static void SetImpulseDirection(RendererAPI.Renderer* renderer, int dir, bool add) { }
        protected static void SetIncreasedImpulse(RendererAPI.Renderer* renderer, bool value) { }
        protected static void Rotate(RendererAPI.Renderer* renderer, double iFromX, double iFromY, double iToX, double iToY, bool orbiting) { }
        protected static void Zoom(RendererAPI.Renderer* renderer, double iMouseX, double iMouseY, int iDelta, bool ignorePickResult) { }
        protected static void SetMousePointToCamera(RendererAPI.Renderer* renderer, double iMouseX, double iMouseY) { }
        protected static void SetNavigationByMouseActive(RendererAPI.Renderer* renderer, bool isActive) { }
        protected static void SetCenterPoint(RendererAPI.Renderer* renderer, double x, double y, double z) { }
        protected static void ZoomToFit(RendererAPI.Renderer* renderer) { }
        protected static void ClickViewCubeBtn(RendererAPI.Renderer* renderer, uint id) { }
        protected static void SaveMousePos(RendererAPI.Renderer* renderer, int x, int y) { }
        protected static int MeasurementsGetType(RendererAPI.Renderer* renderer) => default;
        protected static void MeasurementsSetType(RendererAPI.Renderer* renderer, int type) { }
        protected static void MeasurementsCancelEditing(RendererAPI.Renderer* renderer) { }
        protected static void MeasurementsClearSelection(RendererAPI.Renderer* renderer) { }
        protected static bool MeasurementsHasSelectedTools(RendererAPI.Renderer* renderer) => default;
        protected static void MeasurementsSelectTool(RendererAPI.Renderer* renderer, uint measureId, int measurePointId) { }
        protected static void MeasurementsDeleteSelectedEditControl(RendererAPI.Renderer* renderer) { }
        protected static void MeasurementsDeleteSelectedTools(RendererAPI.Renderer* renderer) { }
        protected static bool MeasurementsIsInputToolInProgress(RendererAPI.Renderer* renderer) => default;
        protected static void MeasurementsTryInputPoint(RendererAPI.Renderer* renderer) { }
        protected static void MeasurementsRecalculate(RendererAPI.Renderer* renderer) { }
        protected static void MoveModelPartSetType(RendererAPI.Renderer* renderer, int type) { }
        protected static int MoveModelPartGetType(RendererAPI.Renderer* renderer) => default;
        protected static bool MoveModelPartIsSpecifyingModelPart(RendererAPI.Renderer* renderer) => default;
        protected static bool MoveModelPartIsSpecifyingPoints(RendererAPI.Renderer* renderer) => default;
        protected static bool MoveModelPartSpecifyPointClick(RendererAPI.Renderer* renderer) => default;
        protected static void MoveModelPartUndoPoint(RendererAPI.Renderer* renderer) { }
        protected static void MoveModelPartRedoPoint(RendererAPI.Renderer* renderer) { }
        protected static int GetFPS(RendererAPI.Renderer* renderer) => default;
        protected static void SetFps(RendererAPI.Renderer* renderer, float fps) { }
        protected static int Initialize(RendererAPI.Renderer* renderer, ISceneFeedback feedback, IntPtr handle, int colorScheme, int language, bool graphicalDebugMode, string fontName, double fontSize, float dpiX, float dpiY) => default;
        protected static void AddBitmapResource(RendererAPI.Renderer* renderer, Bitmap bitmap, string textureId) { }
        protected static uint AddClipPlane(RendererAPI.Renderer* renderer, Vector3d iPoint, Point3dfm iNormal, bool isPositionGlobal) => default;
        protected static void AddCloudPoints<T>(RendererAPI.Renderer* renderer, T dataSource, string modelPartCacheDirectory, IfcNode iNode, Vector3d localOrigin, ModelPartPlacement modelPartPlacement, double scaling) { }
        protected static void AddMeshes(RendererAPI.Renderer* renderer, IfcNode node, Vector3d localOrigin, ModelPartPlacement modelPartPlacement, bool isVisible, bool isSelected) { }
        protected static void AddTessellation(RendererAPI.Renderer* renderer, Tessellation iMesh) { }
        protected static uint AddTouchPoint(RendererAPI.Renderer* renderer, Point3dfm point, TouchPointColorSchemeClass colorScheme, TouchPointType touchPointType, ValueType nodeId) => default;
        protected static void MeasurementsCancel(RendererAPI.Renderer* renderer) { }
        protected static string MeasurementsGetSelectedToolsText(RendererAPI.Renderer* renderer) => default;
        protected static void MoveModelPartSpecifyModelPart(RendererAPI.Renderer* renderer, Guid modelPartId) { }
        protected static List<ClipBoxData>? GetClipBoxesData(RendererAPI.Renderer* renderer) => new List<ClipBoxData>();
        protected static void AddSphericalPanoramaImage(RendererAPI.Renderer* renderer, Bitmap bitmap, float rotationW, float rotationX, float rotationY, float rotationZ) { }
        protected static void AddPerspectivePanoramaImage(RendererAPI.Renderer* renderer, Bitmap bitmap, float rotationW, float rotationX, float rotationY, float rotationZ, double focalLengthMeters, double principalPointXPx, double principalPointYPx, double pixelWidthMeters, double pixelHeightMeters) { }
        protected static void SetPointCloudPalette(RendererAPI.Renderer* renderer, uint[] argbColors) { }
        protected static void SetPointCloudIntensityRange(RendererAPI.Renderer* renderer, float min, float max) { }
        protected static void SetPointCloudAltitudeRange(RendererAPI.Renderer* renderer, float min, float max, bool isAutoAltitude) { }
        protected static void DeleteTouchPoint(RendererAPI.Renderer* renderer, uint iId, ValueType nodeId) { }
        protected static ClipPlane? GetClipPlaneData(RendererAPI.Renderer* renderer, uint iId) => default;
        protected static CameraPosition? GetCurrentCameraPosition(RendererAPI.Renderer* renderer) => CameraPositions.GetValueOrDefault((IntPtr)renderer) ?? new CameraPosition();
        protected static NodeViewBox? GetMeshesViewBox(RendererAPI.Renderer* renderer, IfcNodeId[] ids, bool isAbsolutePosition) => default;
        protected static NodeViewBox? GetObjectsBBox(RendererAPI.Renderer* renderer, bool iSelectedOnly, bool isAbsolutePosition) => default;
        protected static Point2dim? GetTouchPointCoordinates(RendererAPI.Renderer* renderer, uint iId) => default;
        protected static Bitmap? MakeScreenBitmap(RendererAPI.Renderer* renderer, int width, int height, bool transparentColor, ScreenshotOptions screenshotOptions, RenderOptions renderOptions) => new Bitmap(width, height);
        protected static MousePosIntersect? MouseHover(RendererAPI.Renderer* renderer, double iMouseX, double iMouseY, bool showContour) => default;
        protected static MousePosIntersect? MousePos(RendererAPI.Renderer* renderer, double iMouseX, double iMouseY) => default;
        protected static void RemoveCustomColor(RendererAPI.Renderer* renderer, ValueType iObjectId) { }
        protected static void RemoveStyleColor(RendererAPI.Renderer* renderer, ValueType iObjectId) { }
        protected static void RemoveMesh(RendererAPI.Renderer* renderer, ValueType iMeshId) { }
        protected static void UnloadModelPart(RendererAPI.Renderer* renderer, Guid modelPartId) { }
        protected static int AddClipBox(RendererAPI.Renderer* renderer, IfcNodeId[] ids, Point3dfm iPoint, Point3dfm iNormal) => default;
        protected static int AddClipBox(RendererAPI.Renderer* renderer, ClipBoxData clipBox) => default;
        protected static void SetCheckDepth(RendererAPI.Renderer* renderer, ValueType iMeshId, bool isCheckDepth) { }
        protected static void SetCustomColor(RendererAPI.Renderer* renderer, ValueType iObjectId, int r, int g, int b, int a) { }
        protected static void SetStyleColor(RendererAPI.Renderer* renderer, ValueType iObjectId, int r, int g, int b, int a) { }
        protected static void SetDesktopDpi(RendererAPI.Renderer* renderer, float dpiX, float dpiY) { }
        protected static void SetDisplayMode(RendererAPI.Renderer* renderer, ValueType iMeshId, DisplayMode displayMode) { }
        protected static void SetEdgesColor(RendererAPI.Renderer* renderer, ValueType iMeshId, byte r, byte g, byte b, byte a) { }
        protected static void SetModelPartScaling(RendererAPI.Renderer* renderer, Guid modelPartId, double scaling) { }
        protected static void SetModelPartLocalOrigin(RendererAPI.Renderer* renderer, Guid modelPartId, Vector3d localOrigin) { }
        protected static bool GetModelPartMovementLock(RendererAPI.Renderer* renderer, Guid modelPartId) => default;
        protected static void SetModelPartMovementLock(RendererAPI.Renderer* renderer, Guid modelPartId, bool @lock) { }
        protected static ModelPartPlacement GetModelPartPlacement(RendererAPI.Renderer* renderer, Guid modelPartId) => default;
        protected static void SetModelPartPlacement(RendererAPI.Renderer* renderer, Guid modelPartId, ModelPartPlacement placement) { }
        protected static void SetNewCameraPosition(RendererAPI.Renderer* renderer, CameraPosition newCameraPosition) => CameraPositions[(IntPtr)renderer] = newCameraPosition;
        protected static void SetRenderOptions(RendererAPI.Renderer* renderer, RenderOptions iRenderOptions, MeasurementToolsSettings measureSets) { }
        protected static MousePosIntersect.ObjectType SetSelection(RendererAPI.Renderer* renderer, ValueType iMeshId, bool isSelected) => default;
        protected static void SetTouchPointSelection(RendererAPI.Renderer* renderer, uint iPointId, bool isSelected, ValueType id) { }
        protected static void SetTouchPointStatus(RendererAPI.Renderer* renderer, uint iPointId, string iStatus, ValueType id) { }
        protected static void SetVisible(RendererAPI.Renderer* renderer, ValueType iMeshId, bool isVisible) { }
        protected static void ZoomToFitSpecificArea(RendererAPI.Renderer* renderer, Point3dfm min, Point3dfm max) { }
        protected static void ZoomToFitForMeshesIds(RendererAPI.Renderer* renderer, IfcNodeId[] ids, bool force) { }
        protected static void AddCollisionMeshes(RendererAPI.Renderer* renderer, IReadOnlyList<(Guid Id, MeshProperties Props, Tessellation Tess)> meshes) { }
        protected static void RemoveCollisionMeshes(RendererAPI.Renderer* renderer, IReadOnlyList<Guid> ids) { }
    }
}
