/*
 * Contracts for objects that hand out the exports composed into them, either many or one.
 */
using System.Collections.Generic;

namespace Welletec.Pilot.ServerExtensions.SDK
{
    public interface IPartDefinitionImporterMany<T>
    {
        IEnumerable<T> GetImport();
    }

    public interface IPartDefinitionImporter<out T>
    {
        T GetImport();
    }
}
