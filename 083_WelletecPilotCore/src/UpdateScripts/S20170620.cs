/*
 * Adds an integer task-kind attribute to the task type and stamps each task object with a kind
 * value. UpdateAsync first makes sure taskType has the attribute. Then, for each enumerated object
 * of that type, it stores agreementKind when IsAgreement reads true and taskKind otherwise, and
 * saves the object through update.
 */
namespace Welletec.Pilot.Core.UpdateScripts
{
    #region

    using System;
    using System.Linq;
    using System.Threading.Tasks;

    using Welletec.Pilot.DataClasses;

    #endregion

    public static class S20170620
    {
        public const string TASK_KIND = "TaskKind_A87C8C5E-18EC-4D2A-B92B-8E596C8F3BDC";

        public static async Task UpdateAsync(
            Func<DObject, Task> update,
            IObjectsAllSelectorLimit selectorLimit,
            IObjectsGuidsSelector guidsSelector,
            MType taskType,
            int agreementKind,
            int taskKind)
        {
            // AddAttribute adds nothing when the type already has an attribute with this name, so
            // repeated runs do not add a second definition.
            AddAttribute(taskType, TASK_KIND, MAttrType.Integer);

            foreach (var selectedObject in selectorLimit.EnumerateToUpdate(guidsSelector).Where(x => x.TypeId == taskType.Id))
            {
                if (IsAgreement(selectedObject))
                    selectedObject.Attributes.Add(TASK_KIND, new DValue() { IntValue = agreementKind });
                else
                    selectedObject.Attributes.Add(TASK_KIND, new DValue() { IntValue = taskKind });
                await update(selectedObject);
            }
        }

        private static void AddAttribute(MType type, string name, MAttrType attrType, string attrTitle = null)
        {
            if (!type.Attributes.Exists(a => a.Name == name))
                type.Attributes.Add(CreateAttribute(name, attrType, attrTitle));
        }

        private static MAttribute CreateAttribute(string name, MAttrType type, string title = null)
        {
            // With no title given, GetTitle splits the name on spaces, or on underscores when
            // there is no space, and keeps the first piece; for TASK_KIND the title becomes
            // TaskKind.
            if (string.IsNullOrEmpty(title)) title = GetTitle(name);
            return new MAttribute { Name = name, Title = title, Type = type, ShowInTree = false };
        }

        private static string GetTitle(string name)
        {
            var words = name.Split(' ');
            if (words.Length == 1) words = name.Split('_');
            return words.FirstOrDefault();
        }

        /// <summary>
        /// A missing attribute counts as not an agreement; a present one is read through its string
        /// form, and bool.Parse throws unless that text is True or False, ignoring case.
        /// </summary>
        private static bool IsAgreement(DObject task)
        {
            DValue val;
            return task.Attributes.TryGetValue("TaskAgreement B4B97159-8CED-48F8-BED2-521E632F7A21", out val) 
                ? bool.Parse($"{val}") 
                : false;
        }

        public enum TaskKind
        {
            Task, Agreement, Acquaintance
        }
    }
}
