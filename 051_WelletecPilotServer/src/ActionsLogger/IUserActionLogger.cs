/*
 * Records actions from user sessions into the IJournalStorage passed with each call, so the caller
 * chooses where each entry is stored. Every method takes the client IP address and a UTC
 * timestamp. Most also take the acting INPerson, but the authentication-error method takes a login
 * string and the exception instead.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Core;

namespace Welletec.Pilot.Server.ActionsLogger
{
  public interface IUserActionLogger
  {
    /// <summary>
    /// Takes the same session id, license type, count and person as LogLicenseReleasingAsync below,
    /// so a consume entry and a release entry carry matching fields.
    /// </summary>
    Task LogLicenseConsumingAsync(string ipAddress, Guid sessionId, int licenseType, DateTime dateTimeUtc, int consumedCount, INPerson person, IJournalStorage storage);
    
    Task LogLicenseReleasingAsync(string ipAddress, Guid sessionId, int licenseType, DateTime dateTimeUtc, int consumedCount, INPerson person, IJournalStorage storage);
    
    Task LogAuthenticationErrorAsync(string ipAddress, string login, Exception ex, DateTime dateTimeUtc, IJournalStorage storage);
    
    Task LogSnapshotsDeletionAsync(string ipAddress, DateTime dateTimeUtc, IEnumerable<SnapshotsDeletionResult> snapshotsDeletionResults, INPerson person, IJournalStorage storage);
 
    Task LogFileReadAsync(string ipAddress, Guid fileId, DateTime dateTimeUtc, INObject obj, INType type, INPerson person, IJournalStorage storage);
    
    /// <summary>
    /// Takes an Exception alongside the changes, so an entry can record an error together with the
    /// changes it concerns.
    /// </summary>
    Task LogChangesAsync(string ipAddress, Guid identity, DateTime dateTimeUtc, IEnumerable<INChange> changes, INPerson person, Exception exception, IJournalStorage storage);
    
    /// <summary>
    /// Unlike the admin logger's method of the same name, this one identifies the actor by an
    /// INPerson (changedByPerson) rather than by an admin login string.
    /// </summary>
    Task LogPersonChangeAsync(string ipAddress, DateTime dateTimeUtc, INPerson old, INPerson @new, INPerson changedByPerson, IJournalStorage storage);
    
    Task LogOrgUnitChangeAsync(string ipAddress, DateTime dateTimeUtc, INOrganisationUnit old, INOrganisationUnit @new, INPerson changedByPerson, IJournalStorage storage);
  }
}
