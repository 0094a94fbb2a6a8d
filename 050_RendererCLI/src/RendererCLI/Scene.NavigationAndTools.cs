/*
 * Wraps one native renderer behind the scene interface, forwarding camera navigation, dragging
 * manipulation, impulse movement, view cube, measurement, model part moving and frame rate calls
 * to native functions. The constructor allocates and constructs the renderer and stores its
 * pointer, which the wrappers read. Most wrappers first check the disposed flag, then copy the
 * pointer to a local and return a default when it is null, before calling the native function and
 * keeping the scene reachable. Dispose sets the flag, hands the pointer to a background deleter
 * thread and clears it, so guarded calls made afterward do nothing.
 */
using System;
using System.Threading;
using Welletec.Pilot.BimUtils;

namespace RendererCLI
{
	public unsafe partial class Scene : ISceneInterface
	{
		/// <summary>
		/// Native renderer returned by CreateRenderer; it is null when allocation failed and after
		/// ReleaseRenderer, and it is passed as the first argument of each native call.
		/// </summary>
		private RendererAPI.Renderer* _pRenderer;
		/// <summary>
		/// Set by ReleaseRenderer and read at the start of guarded wrappers; volatile so a read on
		/// another thread sees the latest write rather than a cached value.
		/// </summary>
		private volatile bool _isDisposed;

		/// <summary>
		/// Creates the native renderer.
		/// </summary>
		public Scene()
		{
			_isDisposed = false;

			// Reserves 8 bytes of native memory and passes them to CreateRenderer.
			var memory = (RendererAPI.Renderer*)NativeMethods.New(8UL);
			bool constructed = false;
			RendererAPI.Renderer* renderer;
			try
			{
				// When the allocation returns null the renderer stays null, and the guarded
				// wrappers then return early instead of calling into native code.
				renderer = memory != null ? CreateRenderer(memory) : null;
				constructed = true;
			}
			finally
			{
				// constructed is still false only when CreateRenderer threw, so the memory is
				// freed on that path and the exception still propagates out of the constructor.
				if (!constructed)
				{
					NativeMethods.Delete(memory, 8UL);
				}
			}

			_pRenderer = renderer;
			GC.KeepAlive(this);
		}

		private void ReleaseRenderer()
		{
			// Raising the flag before the pointer is cleared lets guarded wrappers return at their
			// first check rather than reach the pointer.
			_isDisposed = true;
			// The deleter gets the current pointer and runs on a new thread, so Dispose returns
			// without waiting for native teardown to finish.
			new Thread(new ThreadStart(new RenderDeleter(_pRenderer).DeletePtr)).Start();
			// Clearing the field makes a wrapper that already passed the disposed check still stop
			// at its null check.
			_pRenderer = null;
		}

		/// <summary>
		/// Resize the render area.
		/// </summary>
		public virtual unsafe void Resize(int width, int height)
		{
			if (_isDisposed) return;

			// The pointer is copied to a local so the null check and the native call use the same
			// value even if ReleaseRenderer clears the field in between.
			var tmp_pRenderer = _pRenderer;
			if (tmp_pRenderer == null) return;

			// A zero dimension is raised to 1 before the call; for example Resize(0, 600) sends 1
			// by 600.
			width = width != 0 ? width : 1;
			height = height != 0 ? height : 1;
			Resize(tmp_pRenderer, (ulong)width, (ulong)height);

			// Keeps the scene reachable until the native call has returned, so it cannot be
			// collected while its renderer is in use.
			GC.KeepAlive(this);
		}

		public virtual unsafe void Move(double iFromX, double iFromY, double iToX, double iToY)
		{
			if (_isDisposed) return;

			var tmp_pRenderer = _pRenderer;
			if (tmp_pRenderer == null) return;

			Move(tmp_pRenderer, iFromX, iFromY, iToX, iToY);

			GC.KeepAlive(this);
		}

		public virtual unsafe void DoDraggingManipulate(double iFromX, double iFromY, double iToX, double iToY)
		{
			if (_isDisposed) return;

			var tmp_pRenderer = _pRenderer;
			if (tmp_pRenderer == null) return;

			DoDraggingManipulate(tmp_pRenderer, iFromX, iFromY, iToX, iToY);

			GC.KeepAlive(this);
		}

		public virtual unsafe void SetDraggingManipulate(Welletec.Pilot.BimUtils.MousePosIntersect.ObjectType draggingManipulate)
		{
			if (_isDisposed) return;

			var tmp_pRenderer = _pRenderer;
			if (tmp_pRenderer == null) return;

			// The interface's index-style type is turned into the native single-bit flag before it
			// is passed.
			SetDraggingManipulate(tmp_pRenderer, CliTypeToIntersectType(draggingManipulate));

			GC.KeepAlive(this);
		}

		public virtual unsafe Welletec.Pilot.BimUtils.MousePosIntersect.ObjectType GetDraggingManipulate()
		{
			// After Dispose or with a null renderer this returns the enum's default value rather
			// than a manipulation type.
			if (_isDisposed) return default(Welletec.Pilot.BimUtils.MousePosIntersect.ObjectType);

			var tmp_pRenderer = _pRenderer;
			if (tmp_pRenderer == null) return default(Welletec.Pilot.BimUtils.MousePosIntersect.ObjectType);

			// The native flag is turned back into the interface's index value.
			var result = IntersectTypeToCliType(GetDraggingManipulate(tmp_pRenderer));

			GC.KeepAlive(this);
			return result;
		}

		public virtual unsafe void SetMoveByImpulseEnabled(bool value)
		{
			if (_isDisposed) return;

			var tmp_pRenderer = _pRenderer;
			if (tmp_pRenderer == null) return;

			SetMoveByImpulseEnabled(tmp_pRenderer, value);

			GC.KeepAlive(this);
		}

		public virtual unsafe void SetImpulseDirection(int dir, bool add)
		{
			if (_isDisposed) return;

			var tmp_pRenderer = _pRenderer;
			if (tmp_pRenderer == null) return;

			SetImpulseDirection(tmp_pRenderer, dir, add);

			GC.KeepAlive(this);
		}

		public virtual unsafe void SetIncreasedImpulse(bool value)
		{
			if (_isDisposed) return;

			var tmp_pRenderer = _pRenderer;
			if (tmp_pRenderer == null) return;

			SetIncreasedImpulse(tmp_pRenderer, value);

			GC.KeepAlive(this);
		}

		public virtual unsafe void Rotate(double iFromX, double iFromY, double iToX, double iToY, bool orbiting)
		{
			if (_isDisposed) return;

			var tmp_pRenderer = _pRenderer;
			if (tmp_pRenderer == null) return;

			Rotate(tmp_pRenderer, iFromX, iFromY, iToX, iToY, orbiting);

			GC.KeepAlive(this);
		}

		public virtual unsafe void Zoom(double iMouseX, double iMouseY, int iDelta, bool ignorePickResult)
		{
			if (_isDisposed) return;

			var tmp_pRenderer = _pRenderer;
			if (tmp_pRenderer == null) return;

			Zoom(tmp_pRenderer, iMouseX, iMouseY, iDelta, ignorePickResult);

			GC.KeepAlive(this);
		}

		public virtual unsafe void SetMousePointToCamera(double iMouseX, double iMouseY)
		{
			if (_isDisposed) return;

			var tmp_pRenderer = _pRenderer;
			if (tmp_pRenderer == null) return;

			SetMousePointToCamera(tmp_pRenderer, iMouseX, iMouseY);

			GC.KeepAlive(this);
		}

		public virtual unsafe void SetNavigationByMouseActive(bool isActive)
		{
			if (_isDisposed) return;

			var tmp_pRenderer = _pRenderer;
			if (tmp_pRenderer == null) return;

			SetNavigationByMouseActive(tmp_pRenderer, isActive);

			GC.KeepAlive(this);
		}

		public virtual unsafe void SetCenterPoint(double x, double y, double z)
		{
			if (_isDisposed) return;

			var tmp_pRenderer = _pRenderer;
			if (tmp_pRenderer == null) return;

			SetCenterPoint(tmp_pRenderer, x, y, z);

			GC.KeepAlive(this);
		}

		public virtual unsafe void ZoomToFit()
		{
			if (_isDisposed) return;

			var tmp_pRenderer = _pRenderer;
			if (tmp_pRenderer == null) return;

			ZoomToFit(tmp_pRenderer);

			GC.KeepAlive(this);
		}

		public virtual unsafe void ClickViewCubeBtn(uint id)
		{
			if (_isDisposed) return;

			var tmp_pRenderer = _pRenderer;
			if (tmp_pRenderer == null) return;

			ClickViewCubeBtn(tmp_pRenderer, id);

			GC.KeepAlive(this);
		}

		public virtual unsafe void SaveMousePos(int x, int y)
		{
			if (_isDisposed) return;

			var tmp_pRenderer = _pRenderer;
			if (tmp_pRenderer == null) return;

			SaveMousePos(tmp_pRenderer, x, y);

			GC.KeepAlive(this);
		}

		public virtual unsafe int MeasurementsGetType()
		{
			// Returns 0 when disposed or without a renderer.
			if (_isDisposed) return 0;

			var tmp_pRenderer = _pRenderer;
			if (tmp_pRenderer == null) return 0;

			int result = MeasurementsGetType(tmp_pRenderer);

			GC.KeepAlive(this);
			return result;
		}

		public virtual unsafe void MeasurementsSetType(int type)
		{
			if (_isDisposed) return;

			var tmp_pRenderer = _pRenderer;
			if (tmp_pRenderer == null) return;

			MeasurementsSetType(tmp_pRenderer, type);

			GC.KeepAlive(this);
		}

		public virtual unsafe void MeasurementsCancelEditing()
		{
			if (_isDisposed) return;

			var tmp_pRenderer = _pRenderer;
			if (tmp_pRenderer == null) return;

			MeasurementsCancelEditing(tmp_pRenderer);

			GC.KeepAlive(this);
		}

		public virtual unsafe void MeasurementsClearSelection()
		{
			if (_isDisposed) return;

			var tmp_pRenderer = _pRenderer;
			if (tmp_pRenderer == null) return;

			MeasurementsClearSelection(tmp_pRenderer);

			GC.KeepAlive(this);
		}

		public virtual unsafe bool MeasurementsHasSelectedTools()
		{
			if (_isDisposed) return false;

			var tmp_pRenderer = _pRenderer;
			if (tmp_pRenderer == null) return false;

			bool result = MeasurementsHasSelectedTools(tmp_pRenderer);

			GC.KeepAlive(this);
			return result;
		}

		public virtual unsafe void MeasurementsSelectTool(uint measureId, int measurePointId)
		{
			if (_isDisposed) return;

			var tmp_pRenderer = _pRenderer;
			if (tmp_pRenderer == null) return;

			MeasurementsSelectTool(tmp_pRenderer, measureId, measurePointId);

			GC.KeepAlive(this);
		}

		public virtual unsafe void MeasurementsDeleteSelectedEditControl()
		{
			if (_isDisposed) return;

			var tmp_pRenderer = _pRenderer;
			if (tmp_pRenderer == null) return;

			MeasurementsDeleteSelectedEditControl(tmp_pRenderer);

			GC.KeepAlive(this);
		}

		public virtual unsafe void MeasurementsDeleteSelectedTools()
		{
			if (_isDisposed) return;

			var tmp_pRenderer = _pRenderer;
			if (tmp_pRenderer == null) return;

			MeasurementsDeleteSelectedTools(tmp_pRenderer);

			GC.KeepAlive(this);
		}

		public virtual unsafe bool MeasurementsIsInputToolInProgress()
		{
			if (_isDisposed) return false;

			var tmp_pRenderer = _pRenderer;
			if (tmp_pRenderer == null) return false;

			bool result = MeasurementsIsInputToolInProgress(tmp_pRenderer);

			GC.KeepAlive(this);
			return result;
		}

		public virtual unsafe void MeasurementsTryInputPoint()
		{
			if (_isDisposed) return;

			var tmp_pRenderer = _pRenderer;
			if (tmp_pRenderer == null) return;

			MeasurementsTryInputPoint(tmp_pRenderer);

			GC.KeepAlive(this);
		}

		public virtual unsafe void MeasurementsRecalculate()
		{
			if (_isDisposed) return;

			var tmp_pRenderer = _pRenderer;
			if (tmp_pRenderer == null) return;

			MeasurementsRecalculate(tmp_pRenderer);

			GC.KeepAlive(this);
		}

		public virtual unsafe void MoveModelPartSetType(int type)
		{
			if (_isDisposed) return;

			var tmp_pRenderer = _pRenderer;
			if (tmp_pRenderer == null) return;

			MoveModelPartSetType(tmp_pRenderer, type);

			GC.KeepAlive(this);
		}

		public virtual unsafe int MoveModelPartGetType()
		{
			if (_isDisposed) return 0;

			var tmp_pRenderer = _pRenderer;
			if (tmp_pRenderer == null) return 0;

			int result = MoveModelPartGetType(tmp_pRenderer);

			GC.KeepAlive(this);
			return result;
		}

		public virtual unsafe bool MoveModelPartIsSpecifyingModelPart()
		{
			if (_isDisposed) return false;

			var tmp_pRenderer = _pRenderer;
			if (tmp_pRenderer == null) return false;

			bool result = MoveModelPartIsSpecifyingModelPart(tmp_pRenderer);

			GC.KeepAlive(this);
			return result;
		}

		public virtual unsafe bool MoveModelPartIsSpecifyingPoints()
		{
			if (_isDisposed) return false;

			var tmp_pRenderer = _pRenderer;
			if (tmp_pRenderer == null) return false;

			bool result = MoveModelPartIsSpecifyingPoints(tmp_pRenderer);

			GC.KeepAlive(this);
			return result;
		}

		public virtual unsafe bool MoveModelPartSpecifyPointClick()
		{
			if (_isDisposed) return false;

			var tmp_pRenderer = _pRenderer;
			if (tmp_pRenderer == null) return false;

			bool result = MoveModelPartSpecifyPointClick(tmp_pRenderer);

			GC.KeepAlive(this);
			return result;
		}

		public virtual unsafe void MoveModelPartUndoPoint()
		{
			// Unlike the guarded wrappers, this passes _pRenderer straight to native code with no
			// disposed or null check; the same holds for the redo, FPS getter and FPS setter
			// below.
			MoveModelPartUndoPoint(_pRenderer);

			GC.KeepAlive(this);
		}

		public virtual unsafe void MoveModelPartRedoPoint()
		{
			MoveModelPartRedoPoint(_pRenderer);

			GC.KeepAlive(this);
		}

		public virtual unsafe int GetFPS()
		{
			int result = GetFPS(_pRenderer);

			GC.KeepAlive(this);
			return result;
		}

		public virtual unsafe void SetFps(float fps)
		{
			SetFps(_pRenderer, fps);

			GC.KeepAlive(this);
		}

		/// <summary>
		/// Maps a single-bit native flag to its 1-based bit position: bit index-1 set gives index,
		/// for indexes 1 through 11.
		/// </summary>
		private static Welletec.Pilot.BimUtils.MousePosIntersect.ObjectType IntersectTypeToCliType(render.RayIntersectResult.ObjectType type)
		{
			uint typeBit = (uint)type;
			// For example a native value of 4 equals 1 << 2 and matches at index 3; zero, values
			// with several bits set, and bits above bit 10 match nothing and fall through to the
			// default.
			for (int index = 1; index <= 11; index++)
			{
				if (typeBit == 1u << (index - 1))
				{
					return (Welletec.Pilot.BimUtils.MousePosIntersect.ObjectType)index;
				}
			}
			return default(Welletec.Pilot.BimUtils.MousePosIntersect.ObjectType);
		}

		/// <summary>
		/// Inverse of IntersectTypeToCliType: index 3 becomes 1 &lt;&lt; 2, which is 4, and any
		/// index outside 1 through 11, including 0, yields the native default.
		/// </summary>
		private static render.RayIntersectResult.ObjectType CliTypeToIntersectType(Welletec.Pilot.BimUtils.MousePosIntersect.ObjectType type)
		{
			int index = (int)type;
			if (index < 1 || index > 11)
			{
				return default(render.RayIntersectResult.ObjectType);
			}
			return (render.RayIntersectResult.ObjectType)(1u << (index - 1));
		}

		protected virtual void Dispose(bool disposing)
		{
			// Only an explicit Dispose releases the renderer; a false argument leaves it
			// untouched.
			if (disposing)
			{
				ReleaseRenderer();
			}
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
			GC.KeepAlive(this);
		}
	}
}
