using System;
using Welletec.Pilot.BimUtils;

namespace RendererCLI
{
	public unsafe partial class Scene : ISceneInterface
	{
		/// <summary>
		/// Set clip plane selection.
		/// </summary>
		/// <param name="iId">Clip plane id</param>
		/// <param name="isSelected">Selection flag</param>
		public virtual unsafe  void    SetClipPlaneSelection(uint        iId,                                                                      bool                          isSelected)
		{
			if (_isDisposed) return;

			var tmp_pRenderer = _pRenderer;
			if (tmp_pRenderer == null) return;

			SetClipPlaneSelection(tmp_pRenderer, iId, isSelected);

			GC.KeepAlive(this);
		}

		/// <summary>
		/// Reset clip plane selection.
		/// </summary>
		public virtual unsafe  void    ResetClipPlaneSelection()
		{
			if (_isDisposed) return;

			var tmp_pRenderer = _pRenderer;
			if (tmp_pRenderer == null) return;

			ResetClipPlaneSelection(tmp_pRenderer);

			GC.KeepAlive(this);
		}

		/// <summary>
		/// Invert selected clip plane.
		/// </summary>
		/// <param name="iId">Clip plane id</param>
		public virtual unsafe  void    InvertClipPlane(uint        iId)
		{
			if (_isDisposed) return;

			var tmp_pRenderer = _pRenderer;
			if (tmp_pRenderer == null) return;

			InvertClipPlane(tmp_pRenderer, iId);

			GC.KeepAlive(this);
		}

		/// <summary>
		/// Delete selected clip plane.
		/// </summary>
		/// <param name="iId">Clip plane id</param>
		public virtual unsafe void DeleteClipPlane(uint        iId)
		{
			if (_isDisposed) return;

			var tmp_pRenderer = _pRenderer;
			if (tmp_pRenderer == null) return;

			DeleteClipPlane(tmp_pRenderer, iId);

			GC.KeepAlive(this);
		}

		/// <summary>
		/// Clear all clip planes.
		/// </summary>
		public virtual unsafe  void    ClearClipPlanes()
		{
			if (_isDisposed) return;

			var tmp_pRenderer = _pRenderer;
			if (tmp_pRenderer == null) return;

			ClearClipPlanes(tmp_pRenderer);

			GC.KeepAlive(this);
		}

		/// <summary>
		/// Set clip box selection
		/// </summary>
		/// <param name="iId">Clip box id</param>
		/// <param name="isSelected">Selection flag</param>
		public virtual unsafe int       SetClipBoxSelection(uint        iId,                                                                      bool                          isSelected)
		{
			// Disposed or missing renderer is reported as -1, distinct from whatever the native
			// call returns.
			if (_isDisposed) return -1;

			var tmp_pRenderer = _pRenderer;
			if (tmp_pRenderer == null) return -1;

			// The id is cast to int for the native call; ids above int.MaxValue wrap to negative
			// values.
			int result = SetClipBoxSelection(tmp_pRenderer, (int)iId, isSelected);

			GC.KeepAlive(this);
			return result;
		}

		/// <summary>
		/// Check clip box selection
		/// </summary>
		/// <param name="iId">Clip box id</param>
		public virtual unsafe  bool    IsClipBoxSelected(uint        iId)
		{
			// Unlike the guarded methods, this one passes _pRenderer without checking disposal or
			// null.
			var result = IsClipBoxSelected(_pRenderer, (int)iId);

			GC.KeepAlive(this);
			return result;
		}

		/// <summary>
		/// Delete all selected clip boxes
		/// </summary>
		public virtual unsafe void DeleteSelectedClipBoxes()
		{
			// No disposal or null guard here; the raw field goes straight to the native call.
			DeleteSelectedClipBoxes(_pRenderer);

			GC.KeepAlive(this);
		}

		/// <summary>
		/// Clear all clip boxes.
		/// </summary>
		public virtual unsafe  void    ClearClipBoxes()
		{
			if (_isDisposed) return;

			var tmp_pRenderer = _pRenderer;
			if (tmp_pRenderer == null) return;

			ClearClipBoxes(tmp_pRenderer);

			GC.KeepAlive(this);
		}

		/// <summary>
		/// Updates ray shooting acceleration structure
		/// </summary>
		public virtual unsafe  void UpdateBVH()
		{
			if (_isDisposed) return;

			var tmp_pRenderer = _pRenderer;
			if (tmp_pRenderer == null) return;

			UpdateBVH(tmp_pRenderer);

			GC.KeepAlive(this);
		}

		/// <summary>
		/// Updates allowed virtual origins
		/// </summary>
		public virtual unsafe  void UpdateAllowedVirtualOrigins()
		{
			if (_isDisposed) return;

			var tmp_pRenderer = _pRenderer;
			if (tmp_pRenderer == null) return;

			UpdateAllowedVirtualOrigins(tmp_pRenderer);

			GC.KeepAlive(this);
		}

		/// <summary>
		/// Set touch points visibility
		/// </summary>
		public virtual unsafe void SetTouchPointsVisibility(TouchPointType touchPointType, bool visible)
		{
			if (_isDisposed) return;

			var tmp_pRenderer = _pRenderer;
			if (tmp_pRenderer == null) return;

			// The public enum is narrowed through byte, so only its low eight bits reach the
			// native PointType.
			SetTouchPointsVisibility(tmp_pRenderer, (PointType)(byte)touchPointType, visible);

			GC.KeepAlive(this);
		}

		/// <summary>
		/// Adds real view object.
		/// </summary>
		/// <param name="originX">Point X</param>
		/// <param name="originY">Point Y</param>
		/// <param name="originZ">Point Z</param>
		/// <param name="yaw">Yaw</param>
		/// <param name="pitch">Pitch</param>
		/// <returns>The identifier.</returns>
		public virtual unsafe uint                       AddRealViewObject(double originX,  double originY, double originZ, double yaw, double pitch)
		{
			// No disposal or null guard; the field is passed as is to the native call.
			var result = AddRealViewObject(_pRenderer, originX, originY, originZ, yaw, pitch);

			GC.KeepAlive(this);
			return result;
		}


		/// <summary>
		/// Sets real view object selection state.
		/// </summary>
		/// <param name="objectId">Object identifier</param>
		public virtual unsafe  void            SelectRealViewObject(uint        objectId)
		{
			// Called without a disposal or null guard.
			SelectRealViewObject(_pRenderer, objectId);

			GC.KeepAlive(this);
		}

		/// <summary>
		/// Deletes real view object.
		/// </summary>
		/// <param name="objectId">Object identifier</param>
		public virtual unsafe  void            DeleteRealViewObject(uint        objectId)
		{
			DeleteRealViewObject(_pRenderer, objectId);

			GC.KeepAlive(this);
		}

		/// <summary>
		/// Resets real view object selection state for all objects.
		/// </summary>
		public virtual unsafe void            ResetRealViewObjectSelection()
		{
			ResetRealViewObjectSelection(_pRenderer);

			GC.KeepAlive(this);
		}

		/// <summary>
		/// Deletes all real view objects.
		/// </summary>
		public virtual unsafe  void            ClearRealViewObjects()
		{
			ClearRealViewObjects(_pRenderer);

			GC.KeepAlive(this);
		}

		/// <summary>
		/// Activates panorama viewing mode.
		/// </summary>
		public virtual unsafe  void            EnterPanoramaMode()
		{
			// Panorama calls in this group skip the disposal and null checks used elsewhere.
			EnterPanoramaMode(_pRenderer);

			GC.KeepAlive(this);
		}

		/// <summary>
		/// Sets which parts should be hidden in panoramic mode.
		/// </summary>
		/// <param name="hidePanoramaImage">true to hide panorama image</param>
		/// <param name="hidePointCloud">true to hide point cloud</param>
		public virtual unsafe  void            SetPanoramaVisibilityFlags(bool hidePanoramaImage, bool hidePointCloud)
		{
			SetPanoramaVisibilityFlags(_pRenderer, hidePanoramaImage, hidePointCloud);

			GC.KeepAlive(this);
		}

		/// <summary>
		/// Deactivates panorama viewing mode.
		/// </summary>
		public virtual unsafe void ExitPanoramaMode()
		{
			ExitPanoramaMode(_pRenderer);

			GC.KeepAlive(this);
		}

		/// <summary>
		/// Sets point cloud color source
		/// </summary>
		/// <param name="type">Color source type.</param>
		public virtual unsafe void SetPointCloudColorSource(int type)
		{
			// The int is truncated to a byte before conversion, so values outside 0..255 wrap.
			SetPointCloudColorSource(_pRenderer, (PointCloudColorSourceType)(byte)type);

			GC.KeepAlive(this);
		}

	}

	

}
