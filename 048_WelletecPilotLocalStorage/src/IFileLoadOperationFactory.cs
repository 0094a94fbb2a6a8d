/*
 * Creates one file load operation for a given INFile description.
 */
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.LocalStorage
{
    public interface IFileLoadOperationFactory
    {
        IFileLoadOperation Create(INFile file);
    }
}
