/*
 * Reads task fields from an object's attribute dictionary by fixed keys and turns missing values
 * into defaults. A missing state becomes the repository's none state, a missing executor or
 * initiator becomes DOrganisationUnit.Null, and a missing deadline becomes DateTime.MaxValue,
 * while the other dates stay null. Dates are converted to local time, and state and org unit ids
 * are resolved through the repository the caller passes in.
 */
using System;
using System.Linq;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Client.TasksNext
{
    public static class NextTaskObjectExtensions
    {
        public static DateTime GetTaskCreated(this IObject source)
        {
            return source.Created.ToLocalTime();
        }

        public static INUserState GetTaskUserState(this IObject source, IProjectionsRepository repository)
        {
            if (!source.Attributes.TryGetValue("state", out var statusValue))
                return repository.GetUserState(SystemStates.NONE_STATE_ID);
            // A state attribute that exists but holds no Guid falls back to the same none state as
            // a missing attribute.
            return repository.GetUserState(statusValue.GuidValue ?? SystemStates.NONE_STATE_ID);
        }

        public static INOrganisationUnit GetTaskExecutor(this IObject source, IProjectionsRepository repository)
        {
            return source.GetOrgUnitsFromAttribute("executor", repository) ?? DOrganisationUnit.Null;
        }

        public static INOrganisationUnit GetTaskInitiator(this IObject source, IProjectionsRepository repository)
        {
            return source.GetOrgUnitsFromAttribute("initiator", repository) ?? DOrganisationUnit.Null;
        }

        public static DateTime? GetTaskDateOfAssignment(this IObject source)
        {
            return source.GetDateTimeFromAttribute("dateOfAssignment");
        }

        public static DateTime? GetTaskDateOfCompletion(this IObject source)
        {
            return source.GetDateTimeFromAttribute("dateOfCompletion");
        }

        public static DateTime GetTaskDeadline(this IObject source)
        {
            // MaxValue makes a task without a deadline compare later than any real deadline.
            return source.GetDateTimeFromAttribute("deadlineDate", DateTime.MaxValue);
        }

        private static INOrganisationUnit GetOrgUnitsFromAttribute(this IObject source, string attrName, IProjectionsRepository repository)
        {
            if (source.Attributes.TryGetValue(attrName, out var attr))
            {
                var ids = attr.ArrayIntValue;
                if (ids == null)
                    return null;
                // Only the first id is resolved because the Select is lazy, so ids [7, 12] look up
                // only unit 7; an empty array gives null, which the public getters map to
                // DOrganisationUnit.Null.
                return ids.Select(x => repository.GetOrganisationUnit(x)).FirstOrDefault();
            }
            else
            {
                return null;
            }
        }

        private static DateTime? GetDateTimeFromAttribute(this IObject source, string attrName)
        {
            if (!source.Attributes.TryGetValue(attrName, out var attr))
                return null;
            var date = attr.DateValue;
            // An attribute that exists but holds no date gives null, the same result as a missing
            // attribute.
            return date?.ToLocalTime();
        }

        private static DateTime GetDateTimeFromAttribute(this IObject source, string attrName, DateTime @default)
        {
            // The default is used both when the attribute is missing and when it holds no date.
            return source.GetDateTimeFromAttribute(attrName) ?? @default;
        }
    }
}
