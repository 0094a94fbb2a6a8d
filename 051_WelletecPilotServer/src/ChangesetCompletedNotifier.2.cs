/*
 * Republishes completed changesets as one .NET event, OnChangesetCompleted, whether they arrive as
 * a direct ChangesetCompleted call or as a processed-changeset callback from Redis; other Redis
 * notifications are ignored.
 */
using System;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.RedisConnector;
using Welletec.Pilot.RedisConnector.Dto;

namespace Welletec.Pilot.Server
{
    public class ChangesetCompletedEventArgs : EventArgs
    {
        public INChangeset Changeset { get; }

        public ChangesetCompletedEventArgs(INChangeset changeset)
        {
            Changeset = changeset;
        }
    }

    public class ChangesetCompletedNotifier : IChangesetCompletedNotifier, IChangesetListener, IRedisCallbackListener
    {
        public event EventHandler<ChangesetCompletedEventArgs> OnChangesetCompleted;

        public void ChangesetCompleted(INChangeset changeset)
        {
            // With no subscribers the null-conditional call does nothing; otherwise every handler
            // runs synchronously on the calling thread before this returns.
            OnChangesetCompleted?.Invoke(this, new ChangesetCompletedEventArgs(changeset));
        }

        public Task OnChangesetProcessedAsync(DChangeset data)
        {
            // The DChangeset is passed as an INChangeset, so it raises the same event; the
            // returned task is already completed because the handlers ran synchronously.
            ChangesetCompleted(data);
            return Task.CompletedTask;
        }

        public void OnCustomNotification(RedisCustomNotificationData data){}
        
        public void OnMetadataChanged(DMetadataChangeset data){}

        public void OnNotification(RedisNotificationData data){}

        public Task OnOrgUnitsChangedAsync(OrganisationUnitChangeset data)
        {
            return Task.CompletedTask;
        }

        public Task OnPeopleChangedAsync(PersonChangeset data)
        {
            return Task.CompletedTask;
        }

        public void OnRuleMatched(RedisRuleData data) {}

        public void OnSettingsChangeNotification(RedisSettingChangeNotificationData data){}
    }
}
