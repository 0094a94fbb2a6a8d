/*
 * Declares journal storage for user actions. The writer appends a DUserAction, and the reader
 * filters by optional person, start and end dates and starting id, as well as by event kinds,
 * object types and a count.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Server.Journal.DAL
{
    public interface IJournalStorage : IJournalStorageReader, IDisposable, ITransactionStorage
    {
        void AddUserAction(DUserAction userAction);
    }

    public interface IJournalStorageReader : IDisposable
    {
        List<DUserAction> GetUserActions(int? personId, EventKind[] eventKinds, DateTime? startDate, DateTime? endDate, ulong? fromId, int count, int[] objectTypesIds);
    }
}
