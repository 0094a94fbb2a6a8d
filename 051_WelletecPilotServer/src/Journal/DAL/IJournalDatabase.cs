/*
 * Contract for a journal of user actions: appending an action together with extra plugin lines,
 * and reading stored actions with filters and paging.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.DataClasses;
using System.Threading.Tasks;

namespace Welletec.Pilot.Server.Journal.DAL
{
    public interface IJournalDatabase : IDisposable
    {
        Task AddUserActionAsync(DUserAction userAction, string[] pluginAdditional);
        List<DUserAction> GetUserActions(int? personId, EventKind[] eventKinds, DateTime? startDate,
            DateTime? endDate, ulong? fromId, int count, int[] objectTypesIds);
    }
}
