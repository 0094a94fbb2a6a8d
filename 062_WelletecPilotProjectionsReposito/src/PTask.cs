/*
 * Wraps a task object for the older task generation and gives callers the helpers to read it.
 * PTask builds on the next-task view, reading its added values either through the Source extension
 * methods or from the Attributes dictionary by fixed keys. PTaskExtensions tests and converts an
 * IObject into such a task, and forwards position lookups to the Source. It also builds display
 * names for the initiator, executor and auditors, resolving positions, people and active vices
 * through the repository.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Common;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.Core;
using Welletec.Pilot.Core.Notifications;
using Welletec.Pilot.ProjectionsRepository.Properties;

namespace Welletec.Pilot.ProjectionsRepository
{
    /// <summary>
    /// The older task generation's view of a task object: the next-task view plus the title, state,
    /// auditors and role the older task attributes hold (see DataClasses.TaskExtensions).
    /// </summary>
    internal class PTask : PNextTask, ITask
    {
        /// <summary>
        /// Kept to turn auditor position ids into organisation units; the base class receives the
        /// same repository.
        /// </summary>
        private readonly IProjectionsRepository _repository;

        public PTask(Guid id, IProjectionsRepository repository, IContextThreadDispatcher dispatcher)
            : base(id, repository, dispatcher)
        {
            _repository = repository;
        }

        public string Title => Source.GetTaskTitle();
        public string Description => Source.GetTaskDescription();
        public bool IsVersion => Source.IsTaskVersion();
        public State State => Source.GetTaskState();
        /// <summary>
        /// With no TaskKind attribute, or one whose IntValue is null, the kind is TaskKind.Task;
        /// otherwise the stored integer is cast, so an IntValue of 1 gives (TaskKind)1.
        /// </summary>
        public TaskKind Kind => Attributes.TryGetValue("TaskKind_A87C8C5E-18EC-4D2A-B92B-8E596C8F3BDC", out var kind) && kind?.IntValue != null ? (TaskKind)kind.IntValue.Value : TaskKind.Task;
        /// <summary>
        /// Each auditor position id goes through GetOrganisationUnit, and ids that resolve to null
        /// are dropped; a new list is built on every read.
        /// </summary>
        public IEnumerable<INOrganisationUnit> Auditors => Source.GetAuditorPositions().Select(_repository.GetOrganisationUnit).Where(x => x != null).ToList();
        /// <summary>
        /// A missing attribute, or a null value under the key, gives null.
        /// </summary>
        public string ExecutorRole => Attributes.TryGetValue("ExecutorRole B9628414-E52A-483A-98B0-58C11ED1756B", out var role) ? role?.StrValue : null;
        public DateTime? DateOfStart => Attributes.TryGetValue("DateOfStart_697B8750-588C-4D70-8BCB-0F0D2BFDDEF0", out var start) ? start?.DateValue : null;
    }

    /// <summary>
    /// The older task generation's calls on objects and tasks.
    /// </summary>
    public static class PTaskExtensions
    {
        public static bool IsTask(this IObject obj)
        {
            return obj.Source.IsTask();
        }

        public static ITask ToTask(this IObject obj)
        {
            // The task gets no dispatcher, and Init hands it the object's Source, so its
            // properties read the same data as the object.
            var task = new PTask(obj.Id, obj.GetRepository(), null);
            task.Init(obj.Source);
            return task;
        }

        public static int GetExecutorPosition(this ITask task)
        {
            return task.Source.GetExecutorPosition();
        }

        public static int GetInitiatorPosition(this ITask task)
        {
            return task.Source.GetInitiatorPosition();
        }

        /// <summary>
        /// True when the user holds a boss position of the task's execution department (the
        /// executor's position when the task names none).
        /// </summary>
        public static bool IsBossOfOrgUnitExecutor(this ITask task, INPerson user, IReadOnlyDictionary<int, INOrganisationUnit> orgUnits)
        {
            // The execution department comes from the attribute's value through its string form,
            // so a stored 42 gives department 42. Without the attribute, the executor's position
            // id is used.
            var department = task.Attributes.TryGetValue("ExecutionDepartment E3BA8854-0E65-4F1F-9E9B-53EC11A97161", out var value) ? int.Parse(value.Value.ToString()) : task.ExecutorPosition.Id;
            // False when the department id is not a key of orgUnits; otherwise true once any boss
            // that TaskHelper.GetBosses returns has an id among the user's positions.
            return orgUnits.TryGetValue(department, out var orgUnit) && TaskHelper.GetBosses(orgUnit, orgUnits).Any(boss => user.Positions.Contains(boss.Id));
        }

        public static string GetInitiatorDisplayName(this ITask task, IProjectionsRepository repository)
        {
            // Without a person on the position, the position's own title is shown.
            return task.Initiator == null
                ? repository.GetOrganisationUnit(task.InitiatorPosition.Id).Title
                : GetDisplayName(task.Initiator, task.InitiatorPosition, repository);
        }

        public static string GetExecutorDisplayName(this ITask task, IProjectionsRepository repository)
        {
            return task.Executor == null
                ? repository.GetOrganisationUnit(task.ExecutorPosition.Id).Title
                : GetDisplayName(task.Executor, task.ExecutorPosition, repository);
        }

        public static List<string> GetAuditorsDisplayNames(this ITask task, IProjectionsRepository repository)
        {
            // An occupied auditor position is shown as its person's display name; a vacant one is
            // shown by its title.
            return task.Auditors.Select(orgUnit =>
            {
                var person = repository.GetPersonOnOrganisationUnit(orgUnit.Id);
                return person == null ? orgUnit.Title : GetDisplayName(person, orgUnit, repository);
            }).ToList();
        }

        // "You" for the current person, else the name; an active vice of the position follows in brackets.
        private static string GetDisplayName(INPerson person, INOrganisationUnit position, IProjectionsRepository repository)
        {
            var current = repository.CurrentPerson().Id;
            var name = person.Id == current ? Resources.YouString : person.ActualName();
            // The vice is awaited synchronously on the calling thread. The result is the name
            // alone, or the name followed by " (", Resources.Vice, the vice's name or
            // Resources.YouString, and ")".
            var vice = new OrgUnitProvider(repository.GetPeople, repository.GetOrganisationUnits).GetActiveViceAsync(position).GetAwaiter().GetResult();
            return vice == null ? name : name + " (" + Resources.Vice + " " + (vice.Id == current ? Resources.YouString : vice.ActualName()) + ")";
        }

        public static bool CanRevoke(this ITask task)
        {
            return true;
        }

        public static bool HasValidationPhase(this ITask task)
        {
            // True only when the attribute exists and its value's string form parses as true;
            // bool.Parse ignores case, so "True" and "true" both count.
            return task.Attributes.TryGetValue("TaskWithValidationPhase 7A626A12-E416-4F1C-BC8B-70F178DFD264", out var phase) && bool.Parse(phase.Value.ToString());
        }

        public static bool IsTaskInitiator(this ITask task, INPerson user)
        {
            // Compares against the initiator position id read from the Source, not against the
            // InitiatorPosition property.
            var initiatorPosition = task.Source.GetInitiatorPosition();
            return user.Positions.Any(x => x == initiatorPosition);
        }
    }
}
