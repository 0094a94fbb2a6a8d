/*
 * Turns changeset-completed callbacks into the OnChangesetCompleted event, with the changeset
 * wrapped in event args. It fires either on a direct ChangesetCompleted call or as a Redis
 * callback through OnChangesetProcessedAsync. Every other listener callback does nothing and
 * either returns at once or returns an already completed task.
 */
using System;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.RedisConnector;
using Welletec.Pilot.RedisConnector.Dto;

namespace Welletec.Pilot.Server
{
    public class ChangesetCompletedNotifier : IChangesetCompletedNotifier
                                        , IChangesetListener, IRedisCallbackListener
    {
        public event EventHandler<ChangesetCompletedEventArgs> OnChangesetCompleted;

        public void ChangesetCompleted(INChangeset changeset)
        {
            // The null-conditional makes raising with no subscribers a no-op; handlers run
            // synchronously on the caller's thread.
            OnChangesetCompleted?.Invoke(this, new ChangesetCompletedEventArgs(changeset));
        }

        public Task OnChangesetProcessedAsync(DChangeset data)
        {
            // Handlers run before the completed task is returned, so the Redis side sees
            // completion only after they finish.
            ChangesetCompleted(data);
            return Task.CompletedTask;
        }

        public void OnCustomNotification(RedisCustomNotificationData data)
        {
        }

        public void OnMetadataChanged(DMetadataChangeset data)
        {
        }

        public void OnNotification(RedisNotificationData data)
        {
        }

        public Task OnOrgUnitsChangedAsync(OrganisationUnitChangeset data)
        {
            return Task.CompletedTask;
        }

        public Task OnPeopleChangedAsync(PersonChangeset data)
        {
            return Task.CompletedTask;
        }

        public void OnRuleMatched(RedisRuleData data)
        {
        }

        public void OnSettingsChangeNotification(RedisSettingChangeNotificationData data)
        {
        }
    }
}
