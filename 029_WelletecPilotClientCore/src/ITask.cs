/*
 * Task view extending INextTask with title, description, kind, state, auditors and executor role.
 * DateOfStart is nullable, so a task may have no start date.
 */
using Welletec.Pilot.DataClasses;
using System;
using System.Collections.Generic;

namespace Welletec.Pilot.ClientCore
{
    public interface ITask : INextTask
    {
        string Title { get; }
        string Description { get; }
        bool IsVersion { get; }
        TaskKind Kind { get; }

        State State { get; }
        IEnumerable<INOrganisationUnit> Auditors { get; }
        string ExecutorRole { get; }
        DateTime? DateOfStart { get; }
    }
}
