/*
 * Writable database state value; SetValue also takes the database name, a notify flag and a reason
 * string.
 */
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Server
{
    internal interface IDatabaseStateValue : IDatabaseStateValueReadOnly
    {
        void SetValue(DatabaseState value, string dbName, bool notify, string reason);
    }
}
