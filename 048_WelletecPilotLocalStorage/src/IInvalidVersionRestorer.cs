/*
 * Restores one object, using a read-only list of types.
 */
using System.Collections.Generic;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.LocalStorage
{
    public interface IInvalidVersionRestorer
    {
        void Restore(INObject obj, IReadOnlyList<INType> types);
    }
}
