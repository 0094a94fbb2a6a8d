/*
 * An administrator account usable as an IAuthUser, with id, contacts, allowed IP, password hash
 * and access level.
 */
using System;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Server.Core
{
    public interface IAdministrator : IAuthUser
    {
        Guid Id { get; }
        string DisplayName { get; }
        string Email { get; }
        string Phone { get; }
        string AllowedIp { get; }
        string PasswordHash { get; }
        AdminAccess Access { get; }
    }
}
