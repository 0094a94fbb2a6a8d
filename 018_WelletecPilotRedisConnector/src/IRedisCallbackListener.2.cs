/*
 * Callback contract for incoming changes. Changesets, organisation units and people arrive through
 * Task-returning methods that the caller can await. Metadata, notifications, custom notifications,
 * rule matches and settings changes use synchronous void methods.
 */
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.RedisConnector.Dto;
using System.Threading.Tasks;

namespace Welletec.Pilot.RedisConnector
{
    public interface IRedisCallbackListener
    {
        Task OnChangesetProcessedAsync(DChangeset data);
        void OnMetadataChanged(DMetadataChangeset data);
        Task OnOrgUnitsChangedAsync(OrganisationUnitChangeset data);
        Task OnPeopleChangedAsync(PersonChangeset data);
        void OnNotification(RedisNotificationData data);
        void OnCustomNotification(RedisCustomNotificationData data);
        void OnRuleMatched(RedisRuleData data);
        void OnSettingsChangeNotification(RedisSettingChangeNotificationData data);
    }
}
