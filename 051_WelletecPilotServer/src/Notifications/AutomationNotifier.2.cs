/*
 * Collects notifications raised by automation into a set and hands them back on request.
 * AutomationNotification defines equality over person, object id, message and notification name,
 * so raising the same notification twice keeps a single entry.
 */
using System.Collections.Generic;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.ServerExtensions.SDK;

namespace Welletec.Pilot.Server.Notifications
{
    internal class AutomationNotifier: IAutomationNotifierExt
    {
        private readonly HashSet<AutomationNotification> _notifications = new HashSet<AutomationNotification>();

        public void Notify(int personId, INObject obj, string message, string notificationName)
        {
            // HashSet.Add ignores an item equal to one already stored.
            _notifications.Add(new AutomationNotification(personId, obj, message, notificationName));
        }

        public IEnumerable<AutomationNotification> GetNotifications()
        {
            // Returns the set itself rather than a copy.
            return _notifications;
        }
    }

    public class AutomationNotification
    {
        public AutomationNotification(int personId, INObject obj, string message, string notificationName)
        {
            PersonId = personId;
            Obj = obj;
            Message = message;
            NotificationName = notificationName;
        }

        public int PersonId { get; }
        public INObject Obj { get; }
        public string Message { get; }
        public string NotificationName { get; }
        
        protected bool Equals(AutomationNotification other)
        {
            // Objects are compared by Id only, so two object instances with the same Id count as
            // the same notification.
            return PersonId == other.PersonId && Obj.Id.Equals(other.Obj.Id) && string.Equals(Message, other.Message) && Equals(NotificationName, other.NotificationName);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
                return false;
            if (ReferenceEquals(this, obj))
                return true;
            if (obj.GetType() != this.GetType())
                return false;
            return Equals((AutomationNotification) obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Combines the same four values as Equals, using the multiply-by-397-and-XOR
                // pattern. The unchecked block makes overflow wrap instead of throwing. Equal
                // notifications therefore always get equal hash codes.
                var hashCode = PersonId;
                hashCode = (hashCode * 397) ^ Obj.Id.GetHashCode();
                hashCode = (hashCode * 397) ^ (Message != null ? Message.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (NotificationName != null ? NotificationName.GetHashCode() : 0);
                return hashCode;
            }
        }
    }
}
