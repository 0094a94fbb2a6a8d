using System;
using Welletec.Pilot.BimUtils;

namespace RendererCLI
{
	partial class Scene 
	{
		/// <summary>
		/// Clear meshes and update
		/// </summary>
		public virtual unsafe void    ClearMeshesAndUpdate()
		{
			if (_isDisposed) return;

			var tmp_pRenderer = _pRenderer;
			if (tmp_pRenderer == null) return;

			// After clearing, Draw repaints at once; Draw repeats the disposal checks on its own.
			ClearMeshesAndUpdate(tmp_pRenderer);
			Draw();
		}


		/// <summary>
		/// Sets current state as loading objects.
		/// </summary>
		public virtual unsafe  void SetObjectsLoading()
		{
			// No disposal or null guard before the native call.
			SetObjectsLoading(_pRenderer);

			GC.KeepAlive(this);
		}

	}

}
