/*
 * Changeset event context: object id, list of changes and error text.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.ServerExtensions.SDK
{
    public interface IChangesetContext : IBaseEventContext
    {
        /// <summary>
        /// 'new' hides the inherited EventKind, so access through IBaseEventContext resolves to a
        /// separate member.
        /// </summary>
        new EventKind EventKind { get; }

        Guid ObjectId { get; }

        IReadOnlyList<INChange> Changes { get; }

        string ErrorString { get; }
    }
}
