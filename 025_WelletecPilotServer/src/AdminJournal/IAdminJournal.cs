/*
 * Declares the admin journal, which records administrator events and reads them back with filters.
 * Events are logged by kind through LogEventAsync, or through dedicated calls for a failed login,
 * which carries the exception message, and for an administrator being added, deleted or changed,
 * which carries DAdminChangedAdditional. Every write takes the acting user name, the IP and the
 * time from the caller.
 */
using System;
using System.Collections.Generic;
using System.Security.Principal;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Core.gRPC;

namespace Welletec.Pilot.Server.AdminJournal
{
    public interface IAdminJournal : IStartupInitializable
    {
        /// <summary>
        /// Filters by user name, IP, an optional date range and a set of event kinds; fromId is
        /// nullable, so a query can start with no anchor entry, and count bounds the result.
        /// </summary>
        Task<List<DAdminAction>> GetAdminActionsAsync(
            string userName,
            string ip,
            DateTime? startDate,
            DateTime? endDate,
            AdminEventKind[] events,
            ulong? fromId,
            int count);

        Task LogEventAsync(
            AdminEventKind kind,
            string userName, 
            string ip, 
            DateTime dateTime);

        Task LogFailedLoginAsync(
            string userName,
            string ip,
            DateTime dateTime, 
            string exceptionMessage);

        Task LogAdminAddedAsync(
            string creatorUserName,
            string creatorIp,
            DateTime dateTime,
            DAdminChangedAdditional dAdminChangedAdditional);

        Task LogAdminDeletedAsync(
            string creatorUserName,
            string creatorIp,
            DateTime dateTime,
            DAdminChangedAdditional dAdminChangedAdditional);

        Task LogAdminChangedAsync(
            string creatorUserName,
            string creatorIp,
            DateTime dateTime,
            DAdminChangedAdditional dAdminChangedAdditional);
    }
}
