/*
 * Immutable record of an organisation-unit change that implements IOrgUnitChangedContext. The
 * constructor stores the common event fields, the changed unit's id as OrgUnitId and the list of
 * attribute changes as OrgUnitChangeData.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.ServerExtensions.SDK;

namespace Welletec.Pilot.Server.Journal
{
    internal class OrgUnitChangeContext : IOrgUnitChangedContext
    {
        public OrgUnitChangeContext(EventKind eventKind,
            DateTime serverDateTime,
            string login,
            string address,
            int changedOrgUnitId,
            IReadOnlyList<AttributeChangeData> changeData)
        {
            EventKind = eventKind;
            ServerDateTime = serverDateTime;
            Login = login;
            IpAddress = address;
            OrgUnitId = changedOrgUnitId;
            // Only the list reference is assigned, so later changes to that list show through this
            // property.
            OrgUnitChangeData = changeData;
        }

        public EventKind EventKind { get; }
        public DateTime ServerDateTime { get; }
        public string Login { get; }
        public string IpAddress { get; }
        public int OrgUnitId { get; }
        public IReadOnlyList<AttributeChangeData> OrgUnitChangeData { get; }
    }
}
