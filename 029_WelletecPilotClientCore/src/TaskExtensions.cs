/*
 * Task helpers that resolve executor, initiator and department positions, test a user's role on a
 * task, and build display names. A position id comes from the assigned person's main position when
 * a person is set, otherwise from an attribute parsed as an integer. Role checks compare those ids
 * with the user's positions. Display names show the Resources "you" string for the current person
 * and append an active vice from OrgUnitProvider in parentheses.
 */
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.Core;
using Welletec.Pilot.Core.Notifications;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.VisualElements.Properties;

namespace Welletec.Pilot.ClientCore
{
    public static class TaskExtensions
    {
        /// <summary>
        /// With no executor person, the named attribute must be present and its ToString() must
        /// parse as an int, or this call throws.
        /// </summary>
        public static int GetExecutorPosition(this ITask task)
        {
            return task.Executor != null ? task.Executor.MainPosition() : int.Parse(task.Attributes["Executor 7620B1D4-B476-4169-8401-6A0C3D3A22F3"].ToString());
        }

        /// <summary>
        /// Without the department attribute, the executor position's id is used; otherwise the
        /// attribute's Value is parsed as an int.
        /// </summary>
        public static int ExecutionDepartment(this ITask task)
        {
            return !task.Attributes.TryGetValue("ExecutionDepartment E3BA8854-0E65-4F1F-9E9B-53EC11A97161", out var value) ? task.ExecutorPosition.Id : int.Parse(value.Value.ToString());
        }

        public static int GetInitiatorPosition(this ITask task)
        {
            return task.Initiator != null ? task.Initiator.MainPosition() : int.Parse(task.Attributes["Initiator CEA10431-5A8C-4F2A-965B-E780A58142B7"].ToString());
        }

        public static bool CanRevoke(this ITask task)
        {
            return true;
        }

        public static string GetTitle(this ITask task)
        {
            return string.IsNullOrEmpty(task.Title) ? task.Description.LimitCharacters(150) : task.Title;
        }

        /// <summary>
        /// True when any of the user's position ids equals the executor position, so a user holding
        /// several positions matches through any of them.
        /// </summary>
        public static bool IsTaskExecutor(this ITask task, INPerson user)
        {
            var executorPosition = task.GetExecutorPosition();
            return user.Positions.Any(x=>x==executorPosition); 
        }

        /// <summary>
        /// orgUnits must contain the execution department id, because the indexer is used directly.
        /// The loop stops at the first boss whose id is among the user's positions, and an empty
        /// boss list gives false.
        /// </summary>
        public static bool IsBossOfOrgUnitExecutor(this ITask task, INPerson user, IReadOnlyDictionary<int, INOrganisationUnit> orgUnits)
        {
            var executorOrgUnit = task.ExecutionDepartment();
            var bosses = orgUnits[executorOrgUnit].GetBosses(orgUnits);
            var hasAccess = false;

            foreach (var boss in bosses)
            {
                hasAccess = user.Positions.Any(x => x == boss.Id);
                if (hasAccess)
                    break;
            }

            return hasAccess;
        }

        public static bool IsTaskInitiator(this ITask task, INPerson user)
        {
            var initiatorPosition = task.GetInitiatorPosition();
            return user.Positions.Any(x=>x==initiatorPosition);
        }

        /// <summary>
        /// False when the attribute is absent. When present, its value must parse as "True" or
        /// "False" in any letter case, or bool.Parse throws.
        /// </summary>
        public static bool HasValidationPhase(this ITask task)
        {
            return task.Attributes.TryGetValue("TaskWithValidationPhase 7A626A12-E416-4F1C-BC8B-70F178DFD264", out var phase) && bool.Parse(phase.Value.ToString());
        }

        /// <summary>
        /// With no initiator person, the title of the initiator position's unit is shown. Otherwise
        /// an initiator X with active vice Y gives "X (&lt;Vice&gt; Y)", where either name becomes
        /// the "you" string if it is the current person.
        /// </summary>
        public static string GetInitiatorDisplayName(this ITask task, IProjectionsRepository repository)
        {
            if (task.Initiator == null)
                return repository.GetOrganisationUnit(task.InitiatorPosition.Id).Title;

            var person = task.Initiator.Id == repository.CurrentPerson().Id ? Resources.YouString : task.Initiator.ActualName();
            var viceUser = GetActiveVice(task.InitiatorPosition, repository);
            if (viceUser != null)
            {
                var vice = viceUser.Id == repository.CurrentPerson().Id ? Resources.YouString : viceUser.ActualName();
                return person + " (" + Resources.Vice + " " + vice + ")";
            }

            return person;
        }

        /// <summary>
        /// Same shape as GetInitiatorDisplayName, applied to the executor person and the executor
        /// position.
        /// </summary>
        public static string GetExecutorDisplayName(this ITask task, IProjectionsRepository repository)
        {
            if (task.Executor == null)
                return repository.GetOrganisationUnit(task.ExecutorPosition.Id).Title;

            var person = task.Executor.Id == repository.CurrentPerson().Id ? Resources.YouString : task.Executor.ActualName();
            var viceUser = GetActiveVice(task.ExecutorPosition, repository);
            if (viceUser != null)
            {
                var executor = viceUser.Id == repository.CurrentPerson().Id ? Resources.YouString : viceUser.ActualName();
                return person + " (" + Resources.Vice + " " + executor + ")";
            }

            return person;
        }

        /// <summary>
        /// One entry per auditor unit, in order: the unit title when no person holds it, otherwise
        /// the person's name with a vice suffix as for initiators.
        /// </summary>
        public static List<string> GetAuditorsDisplayNames(this ITask task, IProjectionsRepository repository)
        {
            var auditors = new List<string>();
            foreach (var orgUnit in task.Auditors)
            {
                var person = repository.GetPersonOnOrganisationUnit(orgUnit.Id);
                if (person == null)
                    auditors.Add(orgUnit.Title);
                else
                {
                    var personName = person.Id == repository.CurrentPerson().Id ? Resources.YouString : person.ActualName();
                    var viceUser = GetActiveVice(orgUnit, repository);
                    if (viceUser != null)
                    {
                        var vice = viceUser.Id == repository.CurrentPerson().Id ? Resources.YouString : viceUser.ActualName();
                        auditors.Add(personName + " (" + Resources.Vice + " " + vice + ")");
                    }
                    else
                    {
                        auditors.Add(personName);
                    }
                }
            }

            return auditors;
        }

        /// <summary>
        /// Builds a new OrgUnitProvider on each call, passing the repository's GetPeople and
        /// GetOrganisationUnits methods rather than their results.
        /// </summary>
        private static INPerson GetActiveVice(INOrganisationUnit orgUnit, IProjectionsRepository repository)
        {
            var unitProvider = new OrgUnitProvider(repository.GetPeople, repository.GetOrganisationUnits);
            return unitProvider.GetActiveVice(orgUnit);
        }
    }
}
