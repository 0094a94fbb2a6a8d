/*
 * Disposable contract for asynchronously writing one person record.
 */
using System;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Core
{
    public interface IPersonUpdater: IDisposable
    {
        Task UpdateAsync(DPerson person);
    }
}
