/*
 * Manages server administrator accounts: listing them, looking one up by login, and creating,
 * updating and deleting them. It also supplies admin-side settings: the OIDC server, the admin
 * event kinds to ignore and the authentication mode. Through its base interfaces it takes part in
 * startup initialisation and disposal.
 */
using System.Collections.Generic;
using Welletec.Pilot.Server.Core;
using Welletec.Pilot.Server.Core.gRPC;
using System;
using Welletec.Pilot.Common.Connection;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Server
{
  public interface IServerAdminConfiguration : IStartupInitializable, IDisposable
  {
    IEnumerable<IAdministrator> GetServerAdministrators();

    IAdministrator GetAdministrator(string login);

    /// <summary>
    /// Create and Update take the same ten arguments, so for an update the Guid id decides which
    /// account is changed.
    /// </summary>
    void CreateAdministrator(Guid id, string login, string displayName, string sid, string uidDn, string email, string phone, string allowedIp, string password, AdminAccess access);

    void UpdateAdministrator(Guid id, string login, string displayName, string sid, string uidDn, string email, string phone, string allowedIp, string password, AdminAccess access);

    void DeleteAdministrator(Guid id);

    IOidcServer GetOidcServer();

    HashSet<AdminEventKind> GetIgnoreAdminEvents();

    AuthenticationMode GetAuthenticationMode();
  }
}
