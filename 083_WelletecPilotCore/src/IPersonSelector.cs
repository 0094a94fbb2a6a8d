/*
 * Disposable contract that asynchronously returns person records as a read-only list.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Core
{
    public interface IPersonSelector: IDisposable
    {
            Task<IReadOnlyList<DPerson>> SelectAsync();
    }
}
