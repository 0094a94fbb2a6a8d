/*
 * Records administrator actions into the IJournalStorage passed with each call. Each method takes
 * the admin's IP address, login and a UTC timestamp, and the person and org-unit methods also take
 * the old and new states.
 */
using System;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Core;

namespace Welletec.Pilot.Server.ActionsLogger
{
  public interface IAdminActionLogger
  {
    Task LogMetadataChangeAsync(string adminIpAddress, string adminLogin, DateTime dateTimeUtc, IJournalStorage storage);
    
    Task LogPersonChangeAsync(string adminIpAddress, string adminLogin, DateTime dateTimeUtc, INPerson old, INPerson @new, IJournalStorage storage);
    
    Task LogOrgUnitChangeAsync(string adminIpAddress, string adminLogin, DateTime dateTimeUtc, INOrganisationUnit old, INOrganisationUnit @new, IJournalStorage storage); 
  }
}
