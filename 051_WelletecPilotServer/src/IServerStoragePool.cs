/*
 * Names the storage pool typed over the server reader, server writer and journal storage.
 */
using System;
using Welletec.Pilot.Server.Core;

namespace Welletec.Pilot.Server.Core
{
    public interface IServerStoragePool : IStoragePool<IServerStorageReader, IServerStorage, IJournalStorage>, IDisposable
    {
    }
}
