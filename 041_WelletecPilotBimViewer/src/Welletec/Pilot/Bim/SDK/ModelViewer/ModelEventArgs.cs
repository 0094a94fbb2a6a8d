using System;

namespace Welletec.Pilot.Bim.SDK.ModelViewer
{
    /// <summary>
    /// The viewer whose model was opened, loaded or closed.
    /// </summary>
    public class ModelEventArgs : EventArgs
    {
        public ModelEventArgs(IModelViewer modelViewer)
        {
            ModelViewer = modelViewer;
        }

        public IModelViewer ModelViewer { get; }
    }
}
