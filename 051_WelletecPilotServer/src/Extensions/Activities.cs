/*
 * Two MEF importers collect every exported IServerActivity and IServerCommitActivity part. The
 * container fills each ImportMany field, then OnImportsSatisfied copies the sequence into a list,
 * so every GetImport call enumerates the same fixed snapshot.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using Welletec.Pilot.Common.Extensions;
using Welletec.Pilot.ServerExtensions.SDK;
using ImportPartDefinitionTypeAttribute = Welletec.Pilot.Common.Extensions.ImportPartDefinitionTypeAttribute;

namespace Welletec.Pilot.Server.Extensions
{
    [ImportPartDefinitionType]
    class ServerActivityImporter : Welletec.Pilot.Common.Extensions.IPartDefinitionImporterMany<IServerActivity>
    {
        [ImportMany(typeof(IServerActivity))]
        private IEnumerable<IServerActivity> _serverActivities;

        public IEnumerable<IServerActivity> GetImport()
        {
            return _serverActivities;
        }

        public void OnImportsSatisfied()
        {
            // The null-conditional keeps an unassigned field null instead of throwing, so
            // GetImport then returns null.
            _serverActivities = _serverActivities?.ToList();
        }
    }

    [ImportPartDefinitionType]
    class ServerCommitActivityImporter : Welletec.Pilot.Common.Extensions.IPartDefinitionImporterMany<IServerCommitActivity>
    {
        [ImportMany(typeof(IServerCommitActivity))]
        private IEnumerable<IServerCommitActivity> _serverActivities;

        public IEnumerable<IServerCommitActivity> GetImport()
        {
            return _serverActivities;
        }

        public void OnImportsSatisfied()
        {
            _serverActivities = _serverActivities?.ToList();
        }
    }
}
