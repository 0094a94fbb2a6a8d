using System.Collections.Generic;

namespace Welletec.Pilot.Common.Extensions
{
    /// <summary>
    /// Implemented by importer classes (marked with ImportPartDefinitionTypeAttribute); returns
    /// all exports of T that one extension host found.
    /// </summary>
    public interface IPartDefinitionImporterMany<T>
    {
        IEnumerable<T> GetImport();
    }
}
