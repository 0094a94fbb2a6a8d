/*
 * Person record extending IAuthUser with display and full names plus an override, position, group
 * and BossOf org unit ids, AllOrgUnits, comment, service info, email and phone, deleted, admin and
 * inactive flags, account state, UTC creation time, time zone and IdpId.
 */
using System;
using System.Collections.Generic;

namespace Welletec.Pilot.DataClasses
{
    public interface INPerson : IProvideDto<DPerson>, IClonableTo<DPerson>, IAuthUser
    {
        int Id { get; }

        bool IsInactive { get; }

        string DisplayName { get; }

        string FullName { get; }
        
        string FullNameOverride { get; }

        IReadOnlyList<int> Positions { get; }

        IReadOnlyList<int> Groups { get; }

        IReadOnlyList<int> BossOf { get; }

        IEnumerable<int> AllOrgUnits { get; }

        string Comment { get; }

        string ServiceInfo { get; }

        string Email { get; }

        string Phone { get; }

        bool IsDeleted { get; }

        bool IsAdmin { get; }

        long LastChange { get; }

        string AllowedIp { get; }
    
        AccountStates AccountState { get;  }
    
        DateTime CreatedUtc { get; }
    
        string TimeZone { get; }

        string IdpId { get; }
    }
}
