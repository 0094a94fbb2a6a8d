/*
 * Declares a disposable service that runs an action tied to a Guid and returns a task.
 */
using System;
using System.Threading.Tasks;

namespace Welletec.Pilot.BimViewer.Data.BimModelSource
{
    public interface IBimCacheInitializationService : IDisposable
    {
        Task RunSingle(Guid id, Action method);
    }
}
