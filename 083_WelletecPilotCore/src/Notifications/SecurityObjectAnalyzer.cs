/*
 * Wraps another change analyzer: notifications pass through unchanged, while subscribers are
 * filtered by whether each person may view the object. A subscriber is kept when they can view
 * both the old and the new state, or when the change moves the object into or out of the recycle
 * bin and they can view the side outside it.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Welletec.Pilot.Core.Notifications.Analyzers;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;

namespace Welletec.Pilot.Core.Notifications
{
    public class SecurityObjectAnalyzer : INotificationOnChangeAnalyzer
    {
        private readonly INotificationOnChangeAnalyzer _analyzer;
        private readonly IReadOnlyDictionary<int, INPerson> _persons;
        private readonly IObjectSecurity _objectSecurity;

        public SecurityObjectAnalyzer(INotificationOnChangeAnalyzer analyzer, IReadOnlyDictionary<int, INPerson> persons, IObjectSecurity objectSecurity)
        {
            _analyzer = analyzer;
            _persons = persons;
            _objectSecurity = objectSecurity;
        }

        public IEnumerable<DNotification> CreateNotifications(INChange change, long changesetId)
        {
            return _analyzer.CreateNotifications(change, changesetId);
        }

        public async Task<IReadOnlyCollection<int>> GetSubscribersAsync(INChange change)
        {
            var result = new List<int>();
            // Subscribers are checked one by one, with two awaited access checks each, so the cost
            // grows with the number of subscribers.
            var subscribers = await _analyzer.GetSubscribersAsync(change);
            if (subscribers == null)
                return new int[0];
            foreach (var subscriber in subscribers)
            {
                var hasOldAccess = await HasAccessAsync(subscriber, change.Old);
                var hasNewAccess = await HasAccessAsync(subscriber, change.New);
                if (hasOldAccess && hasNewAccess)
                {
                    result.Add(subscriber);
                    continue;
                }
                // A subscriber who could read the object before it went to the recycle bin is still
                // told about the deletion, even if the deleted state is no longer readable.
                if (hasOldAccess && change.New != null && change.New.StateInfo.State == ObjectState.InRecycleBin)
                {
                    result.Add(subscriber);
                }

                // A restore from the recycle bin goes to anyone who can view the restored object,
                // even without access to the deleted state.
                if (hasNewAccess && change.Old != null && change.Old.StateInfo.State == ObjectState.InRecycleBin)
                {
                    result.Add(subscriber);
                }
            }
            return result;
        }

        /// <summary>
        /// Resolves the person by Id and asks object security for their access level; the
        /// subscriber can view only if the View flag is set.
        /// </summary>
        private async Task<bool> HasAccessAsync(int subscriberId, INObject obj)
        {
            // A missing snapshot, such as Old on a newly created object, does not restrict anyone,
            // so only the other side decides.
            if (obj == null)
                return true;
            if (!_persons.TryGetValue(subscriberId, out var subscriber))
                return false;
            var access = await _objectSecurity.CalcAccessAsync(obj, AccessSubject.ByPerson(subscriber));
            return access.HasFlag(AccessLevel.View);
        }
    }
}
