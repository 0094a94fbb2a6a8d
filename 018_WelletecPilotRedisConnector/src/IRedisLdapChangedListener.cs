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
    ///<summary>
    /// Represents a subscriber for Ldap change notifications sent via Redis
    ///</summary>
    public interface IRedisLdapChangedListener
    {
        /// <summary>
        /// The call carries no data, so a listener has to reload whatever it depends on.
        /// </summary>
        void OnChange();
    }
}
