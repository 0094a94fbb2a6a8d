using System.Collections.Generic;

namespace Welletec.Pilot.PluginObjects
{
    /// <summary>
    /// Gives back every matching import.
    /// </summary>
    interface IPartDefinitionImporterMany<T>
    {
        IEnumerable<T> GetImport();
    }

    /// <summary>
    /// Gives back a single import.
    /// </summary>
    interface IPartDefinitionImporter<T>
    {
        T GetImport();
    }
}
