/*
 * Disposable contract for asynchronously writing one organisation unit record.
 */
using System;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Core
{
    public interface IOrgUnitUpdater: IDisposable
    {
        Task UpdateAsync(DOrganisationUnit organisationUnit);
    }
}
