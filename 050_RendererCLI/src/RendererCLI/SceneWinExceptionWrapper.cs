// Stand-in for RendererCLI (050): the outer wrapper that catches what the scene raises on the native
// (Windows) side and hands it to the error handler; here the managed wrapper's own behaviour, a failed call answers its default.
#nullable enable
using System;

namespace RendererCLI
{
    public class SceneWinExceptionWrapper : SceneExceptionWrapper
    {
        public SceneWinExceptionWrapper(ISceneInterface scene, Action<Exception> errorHandler)
            : base(scene, errorHandler)
        {
        }
    }
}
