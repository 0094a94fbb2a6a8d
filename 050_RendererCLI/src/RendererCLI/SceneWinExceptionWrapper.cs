// Written from its caller (041 SceneFactory; no file holds it): the outer wrapper around 050's
// SceneExceptionWrapper for what the scene raises on the native (Windows) side; it adds nothing here.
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
