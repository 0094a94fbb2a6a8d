/*
 * Splits the user action journal into a disposable reader, which filters actions by person, event
 * kinds, dates, object types and paging, and a writer that adds actions and also has
 * ITransactionStorage.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Server.Core
{
    public interface IJournalStorage : IJournalStorageReader, ITransactionStorage
    {
        Task AddUserActionAsync(DUserAction userAction);
    }

    public interface IJournalStorageReader : IDisposable
    {
        Task<List<DUserAction>> GetUserActionsAsync(int? personId,
            EventKind[] eventKinds,
            DateTime? startDate,
            DateTime? endDate,
            ulong? fromId,
            int count,
            int[] objectTypesIds);
    }
}
