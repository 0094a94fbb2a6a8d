/*
 * Starts a System.Data.Common DbTransaction for message storage work.
 */
using System.Data.Common;

namespace Welletec.Pilot.LocalStorage.Messages
{
    interface IDatabaseTransaction
    {
        DbTransaction BeginTransaction();
    }
}
