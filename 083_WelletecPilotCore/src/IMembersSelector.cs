/*
 * Disposable contract reading a chat's members from a given UTC date, with flags to include
 * deleted members and viewers.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Core
{
    public interface IMembersSelector: IDisposable
    {
        Task<List<DChatMember>> SelectAsync(Guid chatId, DateTime dateFromUtc, bool withDeleted = false, bool withViewers = false);
    }
}
