using System;
using Welletec.Pilot.Server.Core;

namespace Welletec.Pilot.Server
{
    public interface IServerStoragePool : IStoragePool<IServerStorageReader, IServerStorage, IJournalStorage>, IDisposable
    {
    }
}
