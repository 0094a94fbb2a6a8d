using System;
using System.Threading.Tasks;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.LicenseCoreShared;
using Welletec.Pilot.Server.Api.Contracts;
using Welletec.Pilot.Server.Core.gRPC.Events;
using Welletec.Pilot.Server.Core.gRPC;
using Welletec.Pilot.Server.Core.gRPC.Sessions;
using Welletec.Pilot.Transport;
using Welletec.Pilot.RedisConnector.Dto;

namespace Welletec.Pilot.RedisConnector
{
    /// <summary>
    /// Represents a subscriber for file archive related notifications
    /// </summary>
    public interface IRedisFileArchiveListener
    {
        /// <summary>
        /// Notifies that a new file archive is added to the database
        /// </summary>
        /// <param name="faId">File archive id</param>
        /// <param name="folder">File archive record</param>
        /// <param name="faName">Name of file archive fold</param>
        Task OnFileArchiveAddedAsync(Guid faId, FileArchiveRecord folder, string faName);

        /// <summary>
        /// Notifies that a file archive with given id has been deleted
        /// </summary>
        /// <param name="faId">File archive id</param>
        Task OnFileArchiveDeletedAsync(Guid faId);

        /// <summary>
        /// Notifies that a file archive with given id is back and writable
        /// </summary>
        /// <param name="faId">File archive id</param>
        Task OnFileArchiveIsWritableAsync(Guid faId);
    }
}
