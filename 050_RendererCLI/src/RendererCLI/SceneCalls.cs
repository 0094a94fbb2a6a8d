// Written from ISceneInterface's callers (041): the members of 050's Scene that its source does not
// hold (Scene.cs and Scene.2/.3/.4.cs hold about a third), in the form of theirs: each passes its call
// to the native renderer's function, which NativeScene (stubs/RendererCLI) holds.
#nullable enable
using System;
using System.Collections.Generic;
using System.Drawing;
using Welletec.Pilot.BimUtils;

namespace RendererCLI
{
	public unsafe partial class Scene : NativeScene
	{
		/// <summary>
		/// Every wrapper here follows one pattern. When the scene is disposed or holds no renderer
		/// pointer, it returns the default of its result type (0 here) without making any call.
		/// Otherwise it passes its arguments unchanged to the overload that takes the pointer
		/// first.
		/// </summary>
		public virtual unsafe int Initialize(ISceneFeedback feedback, IntPtr handle, int colorScheme, int language, bool graphicalDebugMode, string fontName, double fontSize, float dpiX, float dpiY)
		{
			// Disposal is tested before the pointer is read; the wrappers below repeat both guards
			// in this order.
			if (_isDisposed) return default;

			// Read once into a local, so the null test and the call use the same pointer even if
			// the field changes in between.
			var tmp_pRenderer = _pRenderer;
			if (tmp_pRenderer == null) return default;

			// The wrapper neither checks nor changes any argument, so a null feedback or font name
			// reaches the overload as given.
			var result = Initialize(tmp_pRenderer, feedback, handle, colorScheme, language, graphicalDebugMode, fontName, fontSize, dpiX, dpiY);

			// Keeps this scene reachable until the call has returned, so it cannot be collected
			// while the copied pointer is in use; it has to stay after the call.
			GC.KeepAlive(this);
			return result;
		}

		/// <summary>
		/// A skipped call registers nothing and raises no error, so the caller is not told.
		/// </summary>
		public virtual unsafe void AddBitmapResource(Bitmap bitmap, string textureId)
		{
			if (_isDisposed) return;

			var tmp_pRenderer = _pRenderer;
			if (tmp_pRenderer == null) return;

			AddBitmapResource(tmp_pRenderer, bitmap, textureId);

			GC.KeepAlive(this);
		}

		/// <summary>
		/// Gives 0 when skipped, the same value a caller would see if the renderer itself returned
		/// 0.
		/// </summary>
		public virtual unsafe uint AddClipPlane(Vector3d iPoint, Point3dfm iNormal, bool isPositionGlobal)
		{
			if (_isDisposed) return default;

			var tmp_pRenderer = _pRenderer;
			if (tmp_pRenderer == null) return default;

			var result = AddClipPlane(tmp_pRenderer, iPoint, iNormal, isPositionGlobal);

			GC.KeepAlive(this);
			return result;
		}

		/// <summary>
		/// T is passed on explicitly, so the generic overload gets the same type argument as this
		/// call.
		/// </summary>
		public virtual unsafe void AddCloudPoints<T>(T dataSource, string modelPartCacheDirectory, IfcNode iNode, Vector3d localOrigin, ModelPartPlacement modelPartPlacement, double scaling)
		{
			if (_isDisposed) return;

			var tmp_pRenderer = _pRenderer;
			if (tmp_pRenderer == null) return;

			AddCloudPoints<T>(tmp_pRenderer, dataSource, modelPartCacheDirectory, iNode, localOrigin, modelPartPlacement, scaling);

			GC.KeepAlive(this);
		}

		/// <summary>
		/// The node's visibility and selection are passed with it in the same call.
		/// </summary>
		public virtual unsafe void AddMeshes(IfcNode node, Vector3d localOrigin, ModelPartPlacement modelPartPlacement, bool isVisible, bool isSelected)
		{
			if (_isDisposed) return;

			var tmp_pRenderer = _pRenderer;
			if (tmp_pRenderer == null) return;

			AddMeshes(tmp_pRenderer, node, localOrigin, modelPartPlacement, isVisible, isSelected);

			GC.KeepAlive(this);
		}

		public virtual unsafe void AddTessellation(Tessellation iMesh)
		{
			if (_isDisposed) return;

			var tmp_pRenderer = _pRenderer;
			if (tmp_pRenderer == null) return;

			AddTessellation(tmp_pRenderer, iMesh);

			GC.KeepAlive(this);
		}

		/// <summary>
		/// Gives 0 when skipped; the touch-point wrappers below identify a point by this uint plus
		/// a node id boxed as ValueType.
		/// </summary>
		public virtual unsafe uint AddTouchPoint(Point3dfm point, TouchPointColorSchemeClass colorScheme, TouchPointType touchPointType, ValueType nodeId)
		{
			if (_isDisposed) return default;

			var tmp_pRenderer = _pRenderer;
			if (tmp_pRenderer == null) return default;

			var result = AddTouchPoint(tmp_pRenderer, point, colorScheme, touchPointType, nodeId);

			GC.KeepAlive(this);
			return result;
		}

		/// <summary>
		/// Like every void wrapper here, does nothing at all on a disposed scene.
		/// </summary>
		public virtual unsafe void MeasurementsCancel()
		{
			if (_isDisposed) return;

			var tmp_pRenderer = _pRenderer;
			if (tmp_pRenderer == null) return;

			MeasurementsCancel(tmp_pRenderer);

			GC.KeepAlive(this);
		}

		/// <summary>
		/// Gives null when skipped, although the string return type carries no nullable mark.
		/// </summary>
		public virtual unsafe string MeasurementsGetSelectedToolsText()
		{
			if (_isDisposed) return default;

			var tmp_pRenderer = _pRenderer;
			if (tmp_pRenderer == null) return default;

			var result = MeasurementsGetSelectedToolsText(tmp_pRenderer);

			GC.KeepAlive(this);
			return result;
		}

		public virtual unsafe void MoveModelPartSpecifyModelPart(Guid modelPartId)
		{
			if (_isDisposed) return;

			var tmp_pRenderer = _pRenderer;
			if (tmp_pRenderer == null) return;

			MoveModelPartSpecifyModelPart(tmp_pRenderer, modelPartId);

			GC.KeepAlive(this);
		}

		/// <summary>
		/// Gives null, not an empty list, when skipped.
		/// </summary>
		public virtual unsafe List<ClipBoxData>? GetClipBoxesData()
		{
			if (_isDisposed) return default;

			var tmp_pRenderer = _pRenderer;
			if (tmp_pRenderer == null) return default;

			var result = GetClipBoxesData(tmp_pRenderer);

			GC.KeepAlive(this);
			return result;
		}

		/// <summary>
		/// The four rotation floats go on in the order W, X, Y, Z; the compiler cannot catch two of
		/// them swapped at a call site.
		/// </summary>
		public virtual unsafe void AddSphericalPanoramaImage(Bitmap bitmap, float rotationW, float rotationX, float rotationY, float rotationZ)
		{
			if (_isDisposed) return;

			var tmp_pRenderer = _pRenderer;
			if (tmp_pRenderer == null) return;

			AddSphericalPanoramaImage(tmp_pRenderer, bitmap, rotationW, rotationX, rotationY, rotationZ);

			GC.KeepAlive(this);
		}

		/// <summary>
		/// All ten arguments are positional and, apart from the bitmap, numeric; the units in the
		/// names are not checked here.
		/// </summary>
		public virtual unsafe void AddPerspectivePanoramaImage(Bitmap bitmap, float rotationW, float rotationX, float rotationY, float rotationZ, double focalLengthMeters, double principalPointXPx, double principalPointYPx, double pixelWidthMeters, double pixelHeightMeters)
		{
			if (_isDisposed) return;

			var tmp_pRenderer = _pRenderer;
			if (tmp_pRenderer == null) return;

			AddPerspectivePanoramaImage(tmp_pRenderer, bitmap, rotationW, rotationX, rotationY, rotationZ, focalLengthMeters, principalPointXPx, principalPointYPx, pixelWidthMeters, pixelHeightMeters);

			GC.KeepAlive(this);
		}

		/// <summary>
		/// The array is passed as it is, with no length check here; a null array reaches the
		/// overload as null.
		/// </summary>
		public virtual unsafe void SetPointCloudPalette(uint[] argbColors)
		{
			if (_isDisposed) return;

			var tmp_pRenderer = _pRenderer;
			if (tmp_pRenderer == null) return;

			SetPointCloudPalette(tmp_pRenderer, argbColors);

			GC.KeepAlive(this);
		}

		/// <summary>
		/// Min and max are not compared here; their order is left to the renderer.
		/// </summary>
		public virtual unsafe void SetPointCloudIntensityRange(float min, float max)
		{
			if (_isDisposed) return;

			var tmp_pRenderer = _pRenderer;
			if (tmp_pRenderer == null) return;

			SetPointCloudIntensityRange(tmp_pRenderer, min, max);

			GC.KeepAlive(this);
		}

		/// <summary>
		/// Same range handling as the intensity range, with the auto-altitude flag passed
		/// alongside.
		/// </summary>
		public virtual unsafe void SetPointCloudAltitudeRange(float min, float max, bool isAutoAltitude)
		{
			if (_isDisposed) return;

			var tmp_pRenderer = _pRenderer;
			if (tmp_pRenderer == null) return;

			SetPointCloudAltitudeRange(tmp_pRenderer, min, max, isAutoAltitude);

			GC.KeepAlive(this);
		}

		/// <summary>
		/// Takes the uint id from AddTouchPoint and a boxed node id; nothing happens when skipped.
		/// </summary>
		public virtual unsafe void DeleteTouchPoint(uint iId, ValueType nodeId)
		{
			if (_isDisposed) return;

			var tmp_pRenderer = _pRenderer;
			if (tmp_pRenderer == null) return;

			DeleteTouchPoint(tmp_pRenderer, iId, nodeId);

			GC.KeepAlive(this);
		}

		/// <summary>
		/// Gives null when skipped, so null does not by itself mean the id was unknown.
		/// </summary>
		public virtual unsafe ClipPlane? GetClipPlaneData(uint iId)
		{
			if (_isDisposed) return default;

			var tmp_pRenderer = _pRenderer;
			if (tmp_pRenderer == null) return default;

			var result = GetClipPlaneData(tmp_pRenderer, iId);

			GC.KeepAlive(this);
			return result;
		}

		/// <summary>
		/// Gives null when skipped; a position read here can be passed back through
		/// SetNewCameraPosition.
		/// </summary>
		public virtual unsafe CameraPosition? GetCurrentCameraPosition()
		{
			if (_isDisposed) return default;

			var tmp_pRenderer = _pRenderer;
			if (tmp_pRenderer == null) return default;

			var result = GetCurrentCameraPosition(tmp_pRenderer);

			GC.KeepAlive(this);
			return result;
		}

		/// <summary>
		/// The id array goes on unchanged; null when skipped.
		/// </summary>
		public virtual unsafe NodeViewBox? GetMeshesViewBox(IfcNodeId[] ids, bool isAbsolutePosition)
		{
			if (_isDisposed) return default;

			var tmp_pRenderer = _pRenderer;
			if (tmp_pRenderer == null) return default;

			var result = GetMeshesViewBox(tmp_pRenderer, ids, isAbsolutePosition);

			GC.KeepAlive(this);
			return result;
		}

		/// <summary>
		/// Null when skipped; the flags choose selected objects only and absolute position.
		/// </summary>
		public virtual unsafe NodeViewBox? GetObjectsBBox(bool iSelectedOnly, bool isAbsolutePosition)
		{
			if (_isDisposed) return default;

			var tmp_pRenderer = _pRenderer;
			if (tmp_pRenderer == null) return default;

			var result = GetObjectsBBox(tmp_pRenderer, iSelectedOnly, isAbsolutePosition);

			GC.KeepAlive(this);
			return result;
		}

		/// <summary>
		/// Null when skipped.
		/// </summary>
		public virtual unsafe Point2dim? GetTouchPointCoordinates(uint iId)
		{
			if (_isDisposed) return default;

			var tmp_pRenderer = _pRenderer;
			if (tmp_pRenderer == null) return default;

			var result = GetTouchPointCoordinates(tmp_pRenderer, iId);

			GC.KeepAlive(this);
			return result;
		}

		/// <summary>
		/// Width and height are passed without range checks; null when skipped.
		/// </summary>
		public virtual unsafe Bitmap? MakeScreenBitmap(int width, int height, bool transparentColor, ScreenshotOptions screenshotOptions, RenderOptions renderOptions)
		{
			if (_isDisposed) return default;

			var tmp_pRenderer = _pRenderer;
			if (tmp_pRenderer == null) return default;

			var result = MakeScreenBitmap(tmp_pRenderer, width, height, transparentColor, screenshotOptions, renderOptions);

			GC.KeepAlive(this);
			return result;
		}

		/// <summary>
		/// Takes the same coordinates as MousePos below, plus whether a contour is shown; both give
		/// null when skipped.
		/// </summary>
		public virtual unsafe MousePosIntersect? MouseHover(double iMouseX, double iMouseY, bool showContour)
		{
			if (_isDisposed) return default;

			var tmp_pRenderer = _pRenderer;
			if (tmp_pRenderer == null) return default;

			var result = MouseHover(tmp_pRenderer, iMouseX, iMouseY, showContour);

			GC.KeepAlive(this);
			return result;
		}

		public virtual unsafe MousePosIntersect? MousePos(double iMouseX, double iMouseY)
		{
			if (_isDisposed) return default;

			var tmp_pRenderer = _pRenderer;
			if (tmp_pRenderer == null) return default;

			var result = MousePos(tmp_pRenderer, iMouseX, iMouseY);

			GC.KeepAlive(this);
			return result;
		}

		/// <summary>
		/// Custom and style colours each have their own remove and set wrappers, all taking the
		/// same boxed object id.
		/// </summary>
		public virtual unsafe void RemoveCustomColor(ValueType iObjectId)
		{
			if (_isDisposed) return;

			var tmp_pRenderer = _pRenderer;
			if (tmp_pRenderer == null) return;

			RemoveCustomColor(tmp_pRenderer, iObjectId);

			GC.KeepAlive(this);
		}

		public virtual unsafe void RemoveStyleColor(ValueType iObjectId)
		{
			if (_isDisposed) return;

			var tmp_pRenderer = _pRenderer;
			if (tmp_pRenderer == null) return;

			RemoveStyleColor(tmp_pRenderer, iObjectId);

			GC.KeepAlive(this);
		}

		/// <summary>
		/// Mesh wrappers from here take the mesh id as ValueType, so any value type compiles as an
		/// id once it is boxed.
		/// </summary>
		public virtual unsafe void RemoveMesh(ValueType iMeshId)
		{
			if (_isDisposed) return;

			var tmp_pRenderer = _pRenderer;
			if (tmp_pRenderer == null) return;

			RemoveMesh(tmp_pRenderer, iMeshId);

			GC.KeepAlive(this);
		}

		/// <summary>
		/// The model-part wrappers identify the part by Guid.
		/// </summary>
		public virtual unsafe void UnloadModelPart(Guid modelPartId)
		{
			if (_isDisposed) return;

			var tmp_pRenderer = _pRenderer;
			if (tmp_pRenderer == null) return;

			UnloadModelPart(tmp_pRenderer, modelPartId);

			GC.KeepAlive(this);
		}

		/// <summary>
		/// Two overloads: this one takes node ids with a point and a normal, the next a ClipBoxData
		/// like those GetClipBoxesData returns; both give 0 when skipped.
		/// </summary>
		public virtual unsafe int AddClipBox(IfcNodeId[] ids, Point3dfm iPoint, Point3dfm iNormal)
		{
			if (_isDisposed) return default;

			var tmp_pRenderer = _pRenderer;
			if (tmp_pRenderer == null) return default;

			var result = AddClipBox(tmp_pRenderer, ids, iPoint, iNormal);

			GC.KeepAlive(this);
			return result;
		}

		public virtual unsafe int AddClipBox(ClipBoxData clipBox)
		{
			if (_isDisposed) return default;

			var tmp_pRenderer = _pRenderer;
			if (tmp_pRenderer == null) return default;

			var result = AddClipBox(tmp_pRenderer, clipBox);

			GC.KeepAlive(this);
			return result;
		}

		public virtual unsafe void SetCheckDepth(ValueType iMeshId, bool isCheckDepth)
		{
			if (_isDisposed) return;

			var tmp_pRenderer = _pRenderer;
			if (tmp_pRenderer == null) return;

			SetCheckDepth(tmp_pRenderer, iMeshId, isCheckDepth);

			GC.KeepAlive(this);
		}

		/// <summary>
		/// Channels are ints passed without clamping, whereas SetEdgesColor takes bytes.
		/// </summary>
		public virtual unsafe void SetCustomColor(ValueType iObjectId, int r, int g, int b, int a)
		{
			if (_isDisposed) return;

			var tmp_pRenderer = _pRenderer;
			if (tmp_pRenderer == null) return;

			SetCustomColor(tmp_pRenderer, iObjectId, r, g, b, a);

			GC.KeepAlive(this);
		}

		public virtual unsafe void SetStyleColor(ValueType iObjectId, int r, int g, int b, int a)
		{
			if (_isDisposed) return;

			var tmp_pRenderer = _pRenderer;
			if (tmp_pRenderer == null) return;

			SetStyleColor(tmp_pRenderer, iObjectId, r, g, b, a);

			GC.KeepAlive(this);
		}

		/// <summary>
		/// Takes the same DPI pair that Initialize receives.
		/// </summary>
		public virtual unsafe void SetDesktopDpi(float dpiX, float dpiY)
		{
			if (_isDisposed) return;

			var tmp_pRenderer = _pRenderer;
			if (tmp_pRenderer == null) return;

			SetDesktopDpi(tmp_pRenderer, dpiX, dpiY);

			GC.KeepAlive(this);
		}

		public virtual unsafe void SetDisplayMode(ValueType iMeshId, DisplayMode displayMode)
		{
			if (_isDisposed) return;

			var tmp_pRenderer = _pRenderer;
			if (tmp_pRenderer == null) return;

			SetDisplayMode(tmp_pRenderer, iMeshId, displayMode);

			GC.KeepAlive(this);
		}

		public virtual unsafe void SetEdgesColor(ValueType iMeshId, byte r, byte g, byte b, byte a)
		{
			if (_isDisposed) return;

			var tmp_pRenderer = _pRenderer;
			if (tmp_pRenderer == null) return;

			SetEdgesColor(tmp_pRenderer, iMeshId, r, g, b, a);

			GC.KeepAlive(this);
		}

		/// <summary>
		/// Scaling is passed as given; AddCloudPoints also takes a scaling for the part it adds.
		/// </summary>
		public virtual unsafe void SetModelPartScaling(Guid modelPartId, double scaling)
		{
			if (_isDisposed) return;

			var tmp_pRenderer = _pRenderer;
			if (tmp_pRenderer == null) return;

			SetModelPartScaling(tmp_pRenderer, modelPartId, scaling);

			GC.KeepAlive(this);
		}

		/// <summary>
		/// Local origin uses the same Vector3d type that AddMeshes and AddCloudPoints take.
		/// </summary>
		public virtual unsafe void SetModelPartLocalOrigin(Guid modelPartId, Vector3d localOrigin)
		{
			if (_isDisposed) return;

			var tmp_pRenderer = _pRenderer;
			if (tmp_pRenderer == null) return;

			SetModelPartLocalOrigin(tmp_pRenderer, modelPartId, localOrigin);

			GC.KeepAlive(this);
		}

		/// <summary>
		/// Gives false when skipped, the same answer as an unlocked part.
		/// </summary>
		public virtual unsafe bool GetModelPartMovementLock(Guid modelPartId)
		{
			if (_isDisposed) return default;

			var tmp_pRenderer = _pRenderer;
			if (tmp_pRenderer == null) return default;

			var result = GetModelPartMovementLock(tmp_pRenderer, modelPartId);

			GC.KeepAlive(this);
			return result;
		}

		/// <summary>
		/// The @ lets the C# keyword lock serve as the parameter name.
		/// </summary>
		public virtual unsafe void SetModelPartMovementLock(Guid modelPartId, bool @lock)
		{
			if (_isDisposed) return;

			var tmp_pRenderer = _pRenderer;
			if (tmp_pRenderer == null) return;

			SetModelPartMovementLock(tmp_pRenderer, modelPartId, @lock);

			GC.KeepAlive(this);
		}

		/// <summary>
		/// Gives the default of ModelPartPlacement when skipped; the return type has no nullable
		/// mark.
		/// </summary>
		public virtual unsafe ModelPartPlacement GetModelPartPlacement(Guid modelPartId)
		{
			if (_isDisposed) return default;

			var tmp_pRenderer = _pRenderer;
			if (tmp_pRenderer == null) return default;

			var result = GetModelPartPlacement(tmp_pRenderer, modelPartId);

			GC.KeepAlive(this);
			return result;
		}

		public virtual unsafe void SetModelPartPlacement(Guid modelPartId, ModelPartPlacement placement)
		{
			if (_isDisposed) return;

			var tmp_pRenderer = _pRenderer;
			if (tmp_pRenderer == null) return;

			SetModelPartPlacement(tmp_pRenderer, modelPartId, placement);

			GC.KeepAlive(this);
		}

		public virtual unsafe void SetNewCameraPosition(CameraPosition newCameraPosition)
		{
			if (_isDisposed) return;

			var tmp_pRenderer = _pRenderer;
			if (tmp_pRenderer == null) return;

			SetNewCameraPosition(tmp_pRenderer, newCameraPosition);

			GC.KeepAlive(this);
		}

		/// <summary>
		/// Render options and measurement settings are always set together in one call.
		/// </summary>
		public virtual unsafe void SetRenderOptions(RenderOptions iRenderOptions, MeasurementToolsSettings measureSets)
		{
			if (_isDisposed) return;

			var tmp_pRenderer = _pRenderer;
			if (tmp_pRenderer == null) return;

			SetRenderOptions(tmp_pRenderer, iRenderOptions, measureSets);

			GC.KeepAlive(this);
		}

		/// <summary>
		/// Gives the default ObjectType when skipped.
		/// </summary>
		public virtual unsafe MousePosIntersect.ObjectType SetSelection(ValueType iMeshId, bool isSelected)
		{
			if (_isDisposed) return default;

			var tmp_pRenderer = _pRenderer;
			if (tmp_pRenderer == null) return default;

			var result = SetSelection(tmp_pRenderer, iMeshId, isSelected);

			GC.KeepAlive(this);
			return result;
		}

		/// <summary>
		/// Takes the same point id and boxed id pair as DeleteTouchPoint.
		/// </summary>
		public virtual unsafe void SetTouchPointSelection(uint iPointId, bool isSelected, ValueType id)
		{
			if (_isDisposed) return;

			var tmp_pRenderer = _pRenderer;
			if (tmp_pRenderer == null) return;

			SetTouchPointSelection(tmp_pRenderer, iPointId, isSelected, id);

			GC.KeepAlive(this);
		}

		public virtual unsafe void SetTouchPointStatus(uint iPointId, string iStatus, ValueType id)
		{
			if (_isDisposed) return;

			var tmp_pRenderer = _pRenderer;
			// The status string is passed as given, null included.
			if (tmp_pRenderer == null) return;

			SetTouchPointStatus(tmp_pRenderer, iPointId, iStatus, id);

			GC.KeepAlive(this);
		}

		public virtual unsafe void SetVisible(ValueType iMeshId, bool isVisible)
		{
			if (_isDisposed) return;

			var tmp_pRenderer = _pRenderer;
			if (tmp_pRenderer == null) return;

			SetVisible(tmp_pRenderer, iMeshId, isVisible);

			GC.KeepAlive(this);
		}

		/// <summary>
		/// The two corners are passed in min, max order without being checked.
		/// </summary>
		public virtual unsafe void ZoomToFitSpecificArea(Point3dfm min, Point3dfm max)
		{
			if (_isDisposed) return;

			var tmp_pRenderer = _pRenderer;
			if (tmp_pRenderer == null) return;

			ZoomToFitSpecificArea(tmp_pRenderer, min, max);

			GC.KeepAlive(this);
		}

		/// <summary>
		/// The force flag is passed through unchanged.
		/// </summary>
		public virtual unsafe void ZoomToFitForMeshesIds(IfcNodeId[] ids, bool force)
		{
			if (_isDisposed) return;

			var tmp_pRenderer = _pRenderer;
			if (tmp_pRenderer == null) return;

			ZoomToFitForMeshesIds(tmp_pRenderer, ids, force);

			GC.KeepAlive(this);
		}

		/// <summary>
		/// Takes Guid ids, unlike the boxed ids of the mesh wrappers above.
		/// </summary>
		public virtual unsafe void RemoveCollisionMeshes(IReadOnlyList<Guid> ids)
		{
			if (_isDisposed) return;

			var tmp_pRenderer = _pRenderer;
			if (tmp_pRenderer == null) return;

			RemoveCollisionMeshes(tmp_pRenderer, ids);

			GC.KeepAlive(this);
		}

		/// <summary>
		/// The tuple element names are for callers only; the list goes on as it is.
		/// </summary>
		public virtual unsafe void AddCollisionMeshes(IReadOnlyList<(Guid Id, MeshProperties Props, Tessellation Tess)> meshes)
		{
			if (_isDisposed) return;

			var tmp_pRenderer = _pRenderer;
			if (tmp_pRenderer == null) return;

			AddCollisionMeshes(tmp_pRenderer, meshes);

			GC.KeepAlive(this);
		}
	}
}
