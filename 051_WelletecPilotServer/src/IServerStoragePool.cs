using System;
using Welletec.Pilot.Server.Core;

namespace Welletec.Pilot.Server
{
    public interface IServerStoragePool : IStoragePool<IServerStorageReader, IServerStorage>, IDisposable
    {
        /// <summary>
        /// Hooks are exposed on the pool so subscribers outlive any single writer.
        /// </summary>
        IServerStorageHooks Hooks { get; }
    }
}
