/*
 * Internal by default, since it has no access modifier; asynchronously processes a changeset and
 * returns a sequence of Guids.
 */
using Welletec.Pilot.DataClasses;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Welletec.Pilot.Server.Rules
{
    interface IChangeRuleProcessor
    {
        Task<IEnumerable<Guid>> ProcessAsync(DChangesetData changesetData);
    }
}
