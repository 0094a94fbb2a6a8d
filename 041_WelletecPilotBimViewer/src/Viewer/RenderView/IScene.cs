/*
 * One render scene: updating it, unloading and placing model parts, bounding boxes, clip data,
 * camera, screenshots, textures, tab and docking state, measurements, moving model parts and point
 * cloud coloring. It exposes its controller and implements IDisposable. Measurement types and
 * model part move types are passed as plain ints.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Welletec.Pilot.Bim.SDK;
using Welletec.Pilot.BimUtils;
using Welletec.Pilot.BimViewer.Viewer.RealView;

namespace Welletec.Pilot.BimViewer.Viewer.RenderView
{
    public interface IScene : IDisposable
    {
        Adapters.RenderViewerController Controller { get; }
        /// <summary>
        /// forceUpdate defaults to false, and the call returns an IUpdateScene.
        /// </summary>
        IUpdateScene Update(bool forceUpdate = false);

        void UnloadModelPart(Guid modelPartId);

        /// <summary>
        /// The view box is computed for an array of node ids, while GetObjectsBBox chooses its
        /// objects by a flag.
        /// </summary>
        NodeViewBox GetMeshesViewBox(IfcNodeId[] ids, bool isAbsolutePosition);

        NodeViewBox GetObjectsBBox(bool iSelectedOnly, bool isAbsolutePosition);

        ClipPlane GetClipPlaneData(uint id);
        List<ClipBoxData> GetClipBoxesData();

        CameraPosition GetCurrentCameraPosition();

        /// <summary>
        /// Every parameter after the size is optional, so a call can pass only the width and
        /// height.
        /// </summary>
        Bitmap MakeScreenShot(
            int width,
            int height,
            bool transparentColor = false,
            ScreenshotOptions screenshotOptions = null,
            RenderOptions renderOptions = null);

        /// <summary>
        /// A Bitmap is registered under a string texture id.
        /// </summary>
        void AddBitmapResource(Bitmap bitmap, string textureId);
        void SetModelPartPlacement(Guid modelPartId, ModelPartPlacement placement);
        /// <summary>
        /// Placement, scaling and local origin each have their own setter per model part Guid. The
        /// movement lock can be read and set.
        /// </summary>
        void SetModelPartScaling(Guid modelPartId, double scaling);
        void SetModelPartLocalOrigin(Guid modelPartId, Vector3d localOrigin);
        bool GetModelPartMovementLock(Guid modelPartId);
        void SetModelPartMovementLock(Guid modelPartId, bool flag);
        void FocusScene();
        /// <summary>
        /// SetTabId and SetIsActive both receive the active tab id.
        /// </summary>
        void SetTabId(Guid tabId, Guid activeTabId);
        void SetIsActive(bool isActive, Guid activeTabId);
        /// <summary>
        /// Undocking passes a window handle as an IntPtr. Docking takes nothing.
        /// </summary>
        void OnUndocked(IntPtr handle);
        void OnDocked();

        /// <summary>
        /// The measurement type is read and set as an int.
        /// </summary>
        int MeasurementsGetType();
        void MeasurementsSetType(int type);
        void MeasurementsCancel();
        void MeasurementsClearSelection();
        string MeasurementsGetSelectedToolsText();
        bool MeasurementsHasSelectedTools();
        void MeasurementsSelectTool(uint measureId, int measurePointId);
        void MeasurementsDeleteSelectedEditControl();
        void MeasurementsDeleteSelectedTools();
        bool MeasurementsIsInputToolInProgress();
        void MoveModelPartSetType(int type);
        void MoveModelPartSpecifyModelPart(Guid modelPartId);
        void SetPointCloudColorSource(PointCloudColorSource type);
    }
}
