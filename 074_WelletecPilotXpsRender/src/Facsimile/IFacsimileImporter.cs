using System;

namespace Welletec.Pilot.XpsRender.Facsimile
{
    /// <summary>
    /// Loads a document's facsimiles; LoadAsync raises OnLoaded with them or with the load error.
    /// </summary>
    public interface IFacsimileImporter
    {
        EventHandler<FacsimileLoadedEventArgs> OnLoaded { get; set; }
        void LoadAsync();
    }
}
