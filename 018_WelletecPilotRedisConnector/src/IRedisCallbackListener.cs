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
    /// Represents a subscriber for changes that must trigger callback handlers
    /// </summary>
    public interface IRedisCallbackListener
    {
        /// <summary>
        /// Notify that some changes in database are processed
        /// </summary>
        /// <param name="data">Changeset data</param>
        Task OnChangesetProcessedAsync(DChangeset data);

        /// <summary>
        /// Notifies that some metadata changed
        /// </summary>
        /// <param name="data">Metadata changeset data</param>
        void OnMetadataChanged(DMetadataChangeset data);

        /// <summary>
        /// Notifies that some organisational unit or its property has changed
        /// </summary>
        /// <param name="data">Organisational unit changeset</param>
        Task OnOrgUnitsChangedAsync(OrganisationUnitChangeset data);

        /// <summary>
        /// Notifies that some person data has changed
        /// </summary>
        /// <param name="data">Person changeset</param>
        Task OnPeopleChangedAsync(PersonChangeset data);

        /// <summary>
        /// Notifies that there is a notification for current database
        /// </summary>
        /// <param name="data">Notification data</param>
        void OnNotification(RedisNotificationData data);

        /// <summary>
        /// Notifies that there is a custom notification for current database
        /// </summary>
        /// <param name="data">Custom notification data</param>
        void OnCustomNotification(RedisCustomNotificationData data);

        /// <summary>
        /// Called when a rule matched a changeset. The data holds the rule id and the changeset.
        /// </summary>
        void OnRuleMatched(RedisRuleData data);
        /// <summary>
        /// Called when settings changed for the logins and database named in the data.
        /// </summary>
        void OnSettingsChangeNotification(RedisSettingChangeNotificationData data);
    }
}
