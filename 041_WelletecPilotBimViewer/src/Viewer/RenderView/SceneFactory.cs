/*
 * Creates a new renderer scene wrapped in two exception wrappers that share the same error
 * handler.
 */
using System;
using RendererCLI;

namespace Welletec.Pilot.BimViewer.Viewer.RenderView
{
    internal class SceneFactory
    {
        public ISceneInterface CreateScene(Action<Exception> errorHandler)
        {
            return new SceneWinExceptionWrapper(new SceneExceptionWrapper(new Scene(), errorHandler), errorHandler);
        }
    }
}
