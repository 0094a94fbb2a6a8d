/*
 * Extension methods that classify objects by the exact name of their type and work out the current
 * person's access level to an object. Each classifier compares the type name with one fixed
 * string, ordinal and case-sensitive. CalcAccess converts repository projections into data-layer
 * objects and leaves the decision to the object security service.
 */
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;
namespace Welletec.Pilot.Client
{
    using System.Linq;
    using Welletec.Pilot.ClientCore;
    using Welletec.Pilot.ProjectionsRepository;
    using Welletec.Pilot.Core;

    internal static class PObjectExtensions
    {
        public static bool IsTask(this IObject obj)
        {
            return obj.Type.Name == "Task";
        }

        public static bool IsTaskMessage(this IObject obj)
        {
            return obj.Type.Name == "Chat_message_type";
        }

        public static bool IsReport(this IObject obj)
        {
            return obj.Type.Name == "Report_6088AF81-061E-456E-9225-CF65B7B25368";
        }
        
        public static bool IsProjectFile(this IObject obj)
        {
            return obj.Type.Name == "File";
        }

        public static bool IsProjectFolder(this IObject obj)
        {
            return obj.Type.Name == "Project_folder";
        }

        public static AccessLevel CalcAccess(this ClientCore.IObject node, IProjectionsRepository repository, IObjectSecurity objectSecurity)
        {
            var currentPerson = repository.CurrentPerson();
            if (currentPerson == null)
            {
                // With no current person, no check is made and None is returned.
                return AccessLevel.None;
            }
            var units = repository.GetOrganisationUnits();
            // The organisation units keep their keys, and only each value is converted before the
            // check.
            return objectSecurity.CheckAccess(node.Source.DObject(),
                                              currentPerson.DPerson(),
                                              units.ToDictionary(x=>x.Key, x=>x.Value.DOrganisationUnit()));
        }
    }
}
