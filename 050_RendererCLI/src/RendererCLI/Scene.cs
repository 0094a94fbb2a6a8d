/*
 * Forwards Draw to the native renderer, doing nothing once the scene is disposed or while its
 * renderer pointer is null.
 */
using System;
using Welletec.Pilot.BimUtils;

namespace RendererCLI
{
    public unsafe partial class Scene : ISceneInterface
    {
        /// <summary>
        /// Draw
        /// </summary>
        public virtual unsafe  void          Draw()
        {
            if (_isDisposed) return;

            var tmp_pRenderer = _pRenderer;
            if (tmp_pRenderer == null) return;

            Draw(tmp_pRenderer);

            GC.KeepAlive(this);
        }
    }
}
