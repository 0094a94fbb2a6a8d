/*
 * Extends the task view with title, description, version flag, state, kind, auditors, executor
 * role and a start date, which is the only date this interface adds and is nullable.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.LocalStorage;

namespace Welletec.Pilot.ProjectionsRepository
{
    public interface ITask : INextTask
    {
        string Title { get; }
        string Description { get; }
        bool IsVersion { get; }

        State State { get; }
        TaskKind Kind { get; }
        IEnumerable<INOrganisationUnit> Auditors { get; }
        String ExecutorRole { get; }
        DateTime? DateOfStart { get; }
    }
}
