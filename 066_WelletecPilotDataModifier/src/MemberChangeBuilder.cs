/*
 * Accumulates one member change for a chat through chained setters, then hands out the chat id and
 * change as a pair. The subclass marks the change as an addition.
 */
using System;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.DataModifier
{
    public class MemberChangeBuilder : IMemberChangeBuilder, IMemberChangeProvider
    {
        protected readonly Guid _chatId;
        protected readonly int _personId;
        /// <summary>
        /// A single change instance, written by every setter and returned by `GetChange` itself
        /// rather than as a copy.
        /// </summary>
        protected readonly DMemberChange _change = new DMemberChange();

        public MemberChangeBuilder(Guid chatId, int personId)
        {
            _chatId = chatId;
            _personId = personId;
            // The person id is set up front, so a builder whose setters are never called still
            // yields a change naming that person.
            _change.PersonId = personId;
        }

        /// <summary>
        /// Each setter writes one flag and returns the same builder, so calls can be chained in any
        /// order.
        /// </summary>
        public IMemberChangeBuilder SetIsDeleted(bool isDeleted)
        {
            _change.IsDeleted = isDeleted;
            return this;
        }

        public IMemberChangeBuilder SetIsAdmin(bool isAdmin)
        {
            _change.IsAdmin = isAdmin;
            return this;
        }

        public IMemberChangeBuilder SetNotifications(bool isOn)
        {
            _change.IsNotifiable = isOn;
            return this;
        }

        public IMemberChangeBuilder SetIsViewerOnly(bool isViewerOnly)
        {
            _change.IsViewerOnly = isViewerOnly;
            return this;
        }

        /// <summary>
        /// Setters called after this still alter the returned change, because it is the same
        /// object.
        /// </summary>
        public Tuple<Guid, DMemberChange> GetChange()
        {
            return new Tuple<Guid, DMemberChange>(_chatId, _change);
        }
    }

    class NewMemberChangeBuilder : MemberChangeBuilder
    {
        public NewMemberChangeBuilder(Guid chatId, int personId) : base(chatId, personId)
        {
            // Set in the constructor, so any builder of this type reports an added member.
            _change.IsAdded = true;
        }
    }
}
