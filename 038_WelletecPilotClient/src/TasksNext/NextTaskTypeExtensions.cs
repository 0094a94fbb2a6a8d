using System.Linq;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataClasses.Configuration;

namespace Welletec.Pilot.Client.TasksNext
{
    public static class NextTaskTypeExtensions
    {
        /// <summary>
        /// Whether a task of this type may be given to a department: as its "executor" attribute's
        /// configuration allows; a type without that attribute sets no limit.
        /// </summary>
        public static bool IsDepartmentsAllowed(this INType taskType)
        {
            var executor = taskType.Attributes.FirstOrDefault(a => a.Name == "executor");
            if (executor == null)
                return true;
            return OrgUnitAttributeConfiguration.Parse(executor.Configuration).AllowDepartments;
        }
    }
}
