/*
 * Drives the 3D view by node ids: colors and clearing them, clip planes and clip boxes, zoom and
 * camera, screenshots and remark touch points. AddClipPlane returns a uint id, which
 * InvertClipPlane and RemoveClipPlane take back. Clip boxes also return a uint but are read back
 * only as a whole through GetClipBoxesData.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Welletec.Pilot.Bim.SDK;
using Welletec.Pilot.BimUtils;

namespace Welletec.Pilot.BimViewer.Viewer.RenderView
{
    public interface IRenderInteraction
    {
        void CleanSingleMesh();

        /// <summary>
        /// Takes a file path and a pixel size, and returns the Bitmap as well.
        /// </summary>
        Bitmap GetScreenShot(ScreenshotOptions options, string screenShotPath, int width, int height);

        /// <summary>
        /// Custom colors and style colors have their own set and clear methods, each taking a
        /// sequence of node ids.
        /// </summary>
        void SetCustomColor(IEnumerable<IfcNodeId> ids, Bim.SDK.Color color);

        void SetStyleColor(IEnumerable<IfcNodeId> ids, Bim.SDK.Color color);

        void ClearColors(IEnumerable<IfcNodeId> ids);

        void ClearStyleColors(IEnumerable<IfcNodeId> ids);

        uint AddClipPlane(ClipPlane clipPlan);

        uint AddClipBox(ClipBoxData clipPlan);

        void InvertClipPlane(uint clipPlaneId);

        void RemoveClipPlane(uint clipPlaneId);

        IDictionary<uint, ClipPlane> GetClipPlanes();

        /// <summary>
        /// One zoom takes node ids with a force flag, the other takes an explicit min and max
        /// corner.
        /// </summary>
        void ZoomToFit(IEnumerable<IfcNodeId> nodes, bool force);

        void ZoomToFitMesh(Point3dfm min, Point3dfm max);

        void SetCameraPosition(CameraPosition position);

        CameraPosition GetCameraPosition();

        void ClearClipPlanes();

        void ClearClipBoxes();

        IEnumerable<ClipBoxData> GetClipBoxesData();

        /// <summary>
        /// Selecting takes a remark id and a node id and reports the outcome as a bool. Unselecting
        /// takes only the node id.
        /// </summary>
        bool SelectTouchPoint(Guid remarkId, IfcNodeId nodeId);
        void UnselectTouchPoint(IfcNodeId id);
    }
}
