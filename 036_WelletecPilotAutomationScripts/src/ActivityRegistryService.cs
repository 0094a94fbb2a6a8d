/*
 * Holds the automation activities passed to Init and answers typed queries over them, and
 * separately exposes a fixed array of external activity types as a read-only view.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Welletec.Pilot.AutomationScripts
{
    public class ActivityRegistryService : IActivityRegistryService, IActivityRegistryReadonlyService
    {
        private List<IAutomationActivity> _activities;

        /// <summary>
        /// Before Init the field is null and an empty list comes back; after it, each call builds a
        /// new list of the activities assignable to T, in list order.
        /// </summary>
        public IReadOnlyList<T> GetActivitiesOfType<T>() => _activities?.OfType<T>().ToList() ?? new List<T>();
        /// <summary>
        /// The caller's list reference is stored, so later edits to that list show up in later
        /// queries.
        /// </summary>
        public void Init(List<IAutomationActivity> activities) => _activities = activities ?? throw new ArgumentNullException(nameof(activities));
    }

    public class ExternalActivityTypeService : IExternalActivityTypeService
    {
        private readonly Type[] _externalActivityTypes;

        /// <summary>
        /// Array.AsReadOnly wraps the constructor's array rather than copying it.
        /// </summary>
        public IReadOnlyList<Type> ExternalActivityTypes => Array.AsReadOnly(_externalActivityTypes);

        public ExternalActivityTypeService(Type[] externalActivityTypes) => 
            _externalActivityTypes = externalActivityTypes ?? throw new ArgumentNullException(nameof(externalActivityTypes));
    }
}
