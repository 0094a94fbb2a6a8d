/*
 * Asynchronous callbacks for a file archive being added, deleted or becoming writable, each keyed
 * by the archive id.
 */
using System;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.RedisConnector
{
    public interface IRedisFileArchiveListener
    {
        Task OnFileArchiveAddedAsync(Guid faId, FileArchiveRecord folder, string faName);

        Task OnFileArchiveDeletedAsync(Guid faId);

        Task OnFileArchiveIsWritableAsync(Guid faId);
    }
}
