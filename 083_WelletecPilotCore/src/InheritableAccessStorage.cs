/*
 * Declares the read operation for an object's effective access. Also provides an implementation
 * that returns only the object's own records, with nothing inherited, and exposes a null data
 * storage.
 */
using System.Collections.Generic;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Core
{
    public interface IInheritableAccessStorage
    {
        IReadOnlyCollection<AccessRecord> LoadAccess(INObject obj, bool ignoreSecretInfo = false);
    }

    public class DummyInheritableAccessStorage : IInheritableAccessStorage
    {
        public IReadOnlyCollection<AccessRecord> LoadAccess(INObject obj, bool ignoreSecretInfo = false)
        {
            return obj.Access;
        }

        public IInheritableAccessDataStorage DataStorage => null;
    }
}
