/*
 * Extension methods that read task data from an object's attribute dictionary and children. Task
 * versions are the children whose TypeId equals the parent's TypeId. Getters that index the
 * attributes directly fail when the key is absent. The TryGetValue getters fall back to an empty
 * string, DateTime.MaxValue, 0 or an empty list. ClearTaskVersions removes those same children
 * from a DObject.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Welletec.Pilot.DataClasses
{
    public static class TaskExtensions
    {
        /// <summary>
        /// The query is lazy, so the children are rescanned each time the result is enumerated.
        /// </summary>
        public static IEnumerable<Guid> TaskVersions(this INObject obj)
        {
            return obj.Children.Where(x => x.TypeId == obj.TypeId).Select(x => x.ObjectId);
        }

        public static Guid TaskVersion(this INObject obj, int index)
        {
            // Each call runs a new scan, and ElementAt throws when index is out of range: with
            // three versions, index 3 throws.
            return TaskVersions(obj).ElementAt(index);
        }

        public static int TaskVersionsCount(this INObject obj)
        {
            return TaskVersions(obj).Count();
        }

        public static int GetInitiatorPosition(this INObject obj)
        {
            // The value is parsed from its text form, so int.Parse throws on text that is not an
            // integer.
            return int.Parse(obj.Attributes["Initiator CEA10431-5A8C-4F2A-965B-E780A58142B7"].ToString());
        }

        public static int GetExecutorPosition(this INObject obj)
        {
            return int.Parse(obj.Attributes["Executor 7620B1D4-B476-4169-8401-6A0C3D3A22F3"].ToString());
        }

        public static string GetTaskTitle(this INObject obj)
        {
            DValue value;
            return obj.Attributes.TryGetValue("Title 578C65E3-A95E-44A5-942A-D3FA04956B82", out value)
                ? (string) value
                : string.Empty;
        }

        public static string GetTaskDescription(this INObject obj)
        {
            DValue value;
            return obj.Attributes.TryGetValue("Description 6589B3AC-CE5B-43B4-902B-F88A1F396E25", out value)
                ? (string)value
                : string.Empty;
        }

        public static DateTime GetTaskDeadline(this INObject obj)
        {
            DValue value;
            // A missing deadline becomes DateTime.MaxValue, so it orders after every real date.
            return obj.Attributes.TryGetValue("TaskDeadlineDate DE08B9D6-59AF-42BE-9DA9-2B327D439A05", out value) 
                ? (DateTime) value 
                : DateTime.MaxValue;
        }

        public static State GetTaskState(this INObject obj)
        {
            // The value is converted to long, narrowed to int, then cast to State.
            return (State) (int) (long) obj.Attributes["TaskState B65D6C5B-7D8E-4055-852F-D1AAB060CD22"];
        }

        public static int GetTaskStageOrder(this INObject obj)
        {
            DValue value;
            return obj.Attributes.TryGetValue("Order F06F94A0-2C3B-4C0C-B900-4AE422F2FAC7", out value) ? int.Parse(value.ToString()) : 0;
        }

        public static IEnumerable<int> GetAuditorPositions(this INObject obj)
        {
            DValue value;
            // A missing key, a null value and a null ArrayValue each yield an empty list.
            if (!obj.Attributes.TryGetValue("TaskByCopyTo 6B50090E-67DD-421E-8169-0BE25EB8F2E7", out value))
                return new List<int>();

            if (value == null)
                return new List<int>();

            if (value.ArrayValue == null)
                return new List<int>();

            // Parsing is deferred, so a non-numeric element throws only when the result is
            // enumerated.
            return value.ArrayValue.Select(a => int.Parse(a));
        }

        public static bool IsAgreement(this INObject obj)
        {
            // The ContainsKey check keeps the indexer from running on a missing key.
            return obj.Attributes.ContainsKey("TaskKind_A87C8C5E-18EC-4D2A-B92B-8E596C8F3BDC")
                   && obj.Attributes["TaskKind_A87C8C5E-18EC-4D2A-B92B-8E596C8F3BDC"].IntValue == (long)TaskKind.Agreement;
        }
        
        public static bool IsTask(this INObject obj)
        {
            // Only the key's presence is checked, so agreements count as tasks too.
            return obj.Attributes.ContainsKey("TaskKind_A87C8C5E-18EC-4D2A-B92B-8E596C8F3BDC");
        }

        public static bool IsTaskVersion(this INObject obj)
        {
            // The flag must be exactly 1; any other value is not a version.
            return obj.Attributes.ContainsKey("TaskIsVersion_EECBDB6A-E16B-4BE6-B901-AF895301C8BD") && obj.Attributes["TaskIsVersion_EECBDB6A-E16B-4BE6-B901-AF895301C8BD"].IntValue == 1;
        }

        public static void ClearTaskVersions(this DObject obj)
        {
            obj.Children.RemoveAll(x => x.TypeId == obj.TypeId);
        }
    }
}
