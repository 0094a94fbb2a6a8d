/*
 * Extension helpers that read task attributes from changed objects: which side of a change to use,
 * whether a task is new or a version, whether it is past its deadline or in given states, and
 * whether a person holds its executor, initiator or copy-to position. The private readers return
 * null when the object or attribute is missing, so the public checks read it as false or not
 * outdated. The role checks build on each other, from executor and initiator up to auditor.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Core.Search
{
    internal static class DChangeEx
    {
        /// <summary>
        /// Picks the side of a change that exists and prefers the new object when both are present.
        /// A deletion (new is null) yields the old object, and a change with neither side yields
        /// null.
        /// </summary>
        public static INObject GetChanged(this INChange change)
        {
            INObject changed = null;
            if (change.Old != null && change.New == null)
                changed = change.Old;
            if (change.Old == null && change.New != null)
                changed = change.New;
            if (change.Old != null && change.New != null)
                changed = change.New;
            return changed;
        }

        /// <summary>
        /// A task with no deadline attribute never counts as outdated. The comparison is strict, so
        /// a deadline equal to the current UTC time is not yet outdated.
        /// </summary>
        public static bool IsOutdated(this INObject obj)
        {
            var deadline = obj.GetDeadline();
            if (deadline == null)
                return false;
            return deadline.Value < DateTime.UtcNow;
        }

        private static DateTime? GetDeadline(this INObject obj)
        {
            if (obj == null)
                return null;
            DValue deadlineDate;
            if (!obj.Attributes.TryGetValue("TaskDeadlineDate DE08B9D6-59AF-42BE-9DA9-2B327D439A05", out deadlineDate))
                return null;

            return deadlineDate.DateValue;
        }

        /// <summary>
        /// The stored integer is cast straight to State, so 2 becomes (State)2. A missing attribute
        /// or an empty integer gives null.
        /// </summary>
        private static State? GetState(this INObject obj)
        {
            if (obj == null)
                return null;
            DValue stateValue;
            if (!obj.Attributes.TryGetValue("TaskState B65D6C5B-7D8E-4055-852F-D1AAB060CD22", out stateValue))
                return null;
            if (!stateValue.IntValue.HasValue)
                return null;
            return (State)stateValue.IntValue.Value;
        }

        /// <summary>
        /// An object with no readable state matches none of the given states.
        /// </summary>
        public static bool IsStateOneOf(this INObject obj, HashSet<State> states)
        {
            var state = obj.GetState();
            if (state == null)
                return false;
            return states.Contains(state.Value);
        }

        /// <summary>
        /// Only the new side is inspected, so a deleted task never counts as a version. The flag
        /// must equal exactly 1.
        /// </summary>
        public static bool IsTaskVersion(this INChange change)
        {
            if (change.New == null)
                return false;
            DValue isVersion;

            if (change.New.Attributes.TryGetValue("TaskIsVersion_EECBDB6A-E16B-4BE6-B901-AF895301C8BD", out isVersion))
            {
                if (isVersion.IntValue == 1)
                    return true;
            }
            return false;
        }

        public static bool IsCreated(this INChange change)
        {
            return change.Old == null && change.New != null;
        }

        public static bool IsTaskExecutorOrInitiator(this INObject obj, INPerson person)
        {
            return IsTaskExecutor(obj, person) || IsTaskInitiator(obj, person);
        }

        public static bool IsTaskExecutorOrInitiatorOrAuditor(this INObject obj, INPerson person)
        {
            return IsTaskExecutorOrInitiator(obj, person) || IsTaskAuditor(obj, person);
        }

        /// <summary>
        /// The person matches when any of their positions, or any position they are boss of, equals
        /// the executor value. For example, positions {5}, BossOf {7} and executor 7 gives true.
        /// </summary>
        public static bool IsTaskExecutor(this INObject obj, INPerson person)
        {
            if (obj == null)
                return false;

            DValue executor;
            if (obj.Attributes.TryGetValue("Executor 7620B1D4-B476-4169-8401-6A0C3D3A22F3", out executor))
            {
                if (executor.IntValue != null)
                {
                    if (person.Positions.Any(p => p == executor.IntValue) ||
                        person.BossOf.Any(p => p == executor.IntValue))
                        return true;
                }
            }
  
            return false;
        }

        /// <summary>
        /// Unlike the executor check, boss relationships are not considered here. Only the person's
        /// own positions count.
        /// </summary>
        public static bool IsTaskInitiator(this INObject obj, INPerson person)
        {
            if (obj == null)
                return false;

            DValue initiator;
            if (obj.Attributes.TryGetValue("Initiator CEA10431-5A8C-4F2A-965B-E780A58142B7", out initiator))
            {
                if (initiator.IntValue != null && person.Positions.Any(p => p == initiator.IntValue))
                    return true;
            }

            return false;
        }

        
        /// <summary>
        /// The copy-to value is compared as strings, so each position is formatted with the
        /// invariant culture before intersecting. For example, position 42 becomes "42" and matches
        /// an array containing "42". A value that is not an array never matches.
        /// </summary>
        public static bool IsTaskAuditor(this INObject obj, INPerson person)
        {
            if (obj == null)
                return false;

            DValue taskCopyTo;
            if (obj.Attributes.TryGetValue("TaskByCopyTo 6B50090E-67DD-421E-8169-0BE25EB8F2E7", out taskCopyTo))
            {
                if (taskCopyTo.IsArray)
                {
                    var personPositions = person.Positions.Select(x => x.ToString(CultureInfo.InvariantCulture));
                    return personPositions.Intersect(taskCopyTo.ArrayValue).Any(); 
                }   
            }

            return false;
        }
    }
}
