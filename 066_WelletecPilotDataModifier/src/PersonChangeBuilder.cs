/*
 * Collects person field updates into one DPersonUpdateInfo through chained setters, each of which
 * returns the builder. Only the inactive flag, comment, email, phone and time zone can be set
 * here.
 */
using System;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.DataModifier
{
    internal class PersonChangeBuilder : IPersonChangeBuilder, IPersonUpdateInfo
    {
        private readonly DPersonUpdateInfo _personUpdateInfo;

        public PersonChangeBuilder()
        {
            _personUpdateInfo = new DPersonUpdateInfo();
        }

        public IPersonChangeBuilder SetInactive(bool isInactive)
        {
            _personUpdateInfo.IsInactive = isInactive;
            return this;
        }

        public IPersonChangeBuilder SetComment(string comment)
        {
            _personUpdateInfo.Comment = comment;
            return this;
        }

        public IPersonChangeBuilder SetEmail(string email)
        {
            _personUpdateInfo.Email = email;
            return this;
        }

        public IPersonChangeBuilder SetPhone(string phone)
        {
            _personUpdateInfo.Phone = phone;
            return this;
        }

        public IPersonChangeBuilder SetTimeZone(string timezone)
        {
            _personUpdateInfo.TimeZone = timezone;
            return this;
        }

        /// <summary>
        /// Returns the builder's own instance, not a copy, so setters called later still change the
        /// object that was returned.
        /// </summary>
        public DPersonUpdateInfo GetPersonUpdateInfo()
        {
            return _personUpdateInfo;
        }
    }
}
