/*
 * Exposes the file storage together with a factory for file load operations.
 */
using Welletec.Pilot.LocalStorage;

namespace Welletec.Pilot.ProjectionsRepository
{
    public interface IFileContext
    {
        IFileLoadOperationFactory GetFileLoadOperationFactory();
        IFileStorage GetFileStorage();
    }
}
