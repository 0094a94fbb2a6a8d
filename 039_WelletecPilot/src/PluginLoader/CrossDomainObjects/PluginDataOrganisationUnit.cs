/*
 * A settable organisation unit description for plugins. Child units and people are referenced by
 * int id, not by object.
 */
using System.Collections.ObjectModel;
using Welletec.Pilot.SDK;

namespace Welletec.Pilot.PluginLoader.CrossDomainObjects
{
    public class PluginDataOrganisationUnit : IOrganisationUnit
    {
        public ReadOnlyCollection<int> Children { get; set; }
        public int Kind { get; set; }
        public bool IsPosition { get; set; }
        public bool IsChief { get; set; }
        public bool IsDeleted { get; set; }
        public bool IsCanceled { get; set; }
        public string Title { get; set; }
        public int Id { get; set; }
        /// <summary>
        /// Person is a single id. VicePersons, GroupPersons and PermanentVicePersons are separate
        /// id lists with no overlap checks.
        /// </summary>
        public int Person { get; set; }
        public ReadOnlyCollection<int> VicePersons { get; set; }
        public ReadOnlyCollection<int> GroupPersons { get; set; }
        public ReadOnlyCollection<int> PermanentVicePersons { get; set; }
    }
}
