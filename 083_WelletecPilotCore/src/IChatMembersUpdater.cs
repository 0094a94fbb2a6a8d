/*
 * Disposable contract for asynchronously writing one chat member record.
 */
using System;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Core
{
    public interface IChatMembersUpdater : IDisposable
    {
        Task UpdateAsync(DChatMember chatMember);
    }
}
