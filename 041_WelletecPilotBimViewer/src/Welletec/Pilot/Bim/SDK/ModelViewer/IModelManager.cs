using System;
using System.Collections.Generic;

namespace Welletec.Pilot.Bim.SDK.ModelViewer
{
    /// <summary>
    /// The viewers of the open models: those showing a model, and the opening, loading and
    /// closing of models.
    /// </summary>
    public interface IModelManager
    {
        IEnumerable<IModelViewer> GetViewers(Guid modelId);

        event EventHandler<ModelEventArgs> ModelOpened;

        event EventHandler<ModelEventArgs> ModelLoaded;

        event EventHandler<ModelEventArgs> ModelClosed;
    }
}
