/*
 * Disposable contract that asynchronously returns organisation units as a read-only list.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Core
{
    public interface IOrgUnitsSelector: IDisposable
    {
        Task<IReadOnlyList<DOrganisationUnit>> SelectAsync();
    }
}
