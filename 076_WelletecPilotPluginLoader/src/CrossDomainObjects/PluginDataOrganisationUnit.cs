/*
 * Copies the id, title, deletion flag and child list of a core NOrganisationUnit into an
 * IOrganisationUnit that other AppDomains reach by proxy.
 */
using System;
using System.Collections.ObjectModel;
using Welletec.Pilot.Core;
using Welletec.Pilot.SDK;

namespace Welletec.Pilot.PluginLoader.CrossDomainObjects
{
    public class PluginDataOrganisationUnit : MarshalByRefObject, IOrganisationUnit
    {
        public PluginDataOrganisationUnit(NOrganisationUnit organisationUnit)
        {
            Id = organisationUnit.Id;
            IsDeleted = organisationUnit.IsDeleted;
            Title = organisationUnit.Title;
            // Stores the collection object that NOrganisationUnit.Children returns, without
            // copying it.
            Children = organisationUnit.Children;
        }

        public ReadOnlyCollection<int> Children { get; private set; }
        public bool IsDeleted { get; private set; }
        public string Title { get; private set; }
        public int Id { get; private set; }
    }
}
