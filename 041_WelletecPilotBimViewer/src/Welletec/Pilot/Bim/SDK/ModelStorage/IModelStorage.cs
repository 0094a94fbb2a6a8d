using System;

namespace Welletec.Pilot.Bim.SDK.ModelStorage
{
    /// <summary>
    /// The stored data of one model, for add-ins and reports; loaded once the model is known.
    /// </summary>
    public interface IModelStorage
    {
        bool IsLoaded { get; }

        event EventHandler Loaded;
    }
}
