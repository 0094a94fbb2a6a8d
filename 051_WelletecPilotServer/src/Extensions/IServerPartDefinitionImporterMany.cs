/*
 * Contract for a source that supplies a sequence of imported items of one type.
 */
using System.Collections.Generic;

namespace Welletec.Pilot.Server.Extensions
{
    internal interface IServerPartDefinitionImporterMany<T>
    {
        IEnumerable<T> GetImport();
    }
}
