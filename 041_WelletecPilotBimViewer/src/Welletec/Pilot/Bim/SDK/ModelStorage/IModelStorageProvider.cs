using System;

namespace Welletec.Pilot.Bim.SDK.ModelStorage
{
    /// <summary>
    /// Gives the storage of a model by the model's id.
    /// </summary>
    public interface IModelStorageProvider
    {
        IModelStorage GetStorage(Guid modelId);
    }
}
