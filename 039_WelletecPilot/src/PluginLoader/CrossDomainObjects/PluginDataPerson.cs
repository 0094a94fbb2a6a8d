/*
 * A settable person record passed by reference across application domains. Positions and
 * MainPosition hold IPosition objects, while Groups and AllOrgUnits hold int ids. Nothing here
 * keeps MainPosition inside Positions or keeps IsDeleted and IsInactive consistent.
 */
using System;
using System.Collections.ObjectModel;
using Welletec.Pilot.SDK;

namespace Welletec.Pilot.PluginLoader.CrossDomainObjects
{
    public class PluginDataPerson : MarshalByRefObject, IPerson
    {
        public int Id { get; set; }
        public string Login { get; set; }
        public string DisplayName { get; set; }
        public string FullName { get; set; }
        public ReadOnlyCollection<IPosition> Positions { get; set; }
        public ReadOnlyCollection<int> Groups { get; set; }
        public ReadOnlyCollection<int> AllOrgUnits { get; set; }
        public IPosition MainPosition { get; set; }
        public string Comment { get; set; }
        public string ServiceInfo { get; set; }
        public string Email { get; set; }
        public string Sid { get; set; }
        public bool IsDeleted { get; set; }
        public bool IsAdmin { get; set; }
        public string ActualName { get; set; }
        public DateTime CreatedUtc { get; set; }
        public bool IsInactive { get; set; }
        public string Phone { get; set; }
        public string TimeZone { get; set; }
    }
}
