/*
 * Four MEF importers share one shape. Each collects every export of one contract into a field: the
 * server API factories, two user action log extension contracts and user action appenders. After
 * composition, OnImportsSatisfied copies the field into a list, so GetImport returns a stable
 * collection. A field the container never assigned stays null.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using Welletec.Pilot.Common.Extensions;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;
using Welletec.Pilot.ServerExtensions.SDK;
using ImportPartDefinitionTypeAttribute = Welletec.Pilot.Common.Extensions.ImportPartDefinitionTypeAttribute;

namespace Welletec.Pilot.Server.Extensions
{
    /// <summary>
    /// Collects every IServerApiFactory export; the result may hold several factories, not one.
    /// </summary>
    [ImportPartDefinitionType]
    class ServerApiFactoryImporter : Welletec.Pilot.Common.Extensions.IPartDefinitionImporterMany<IServerApiFactory>
    {
        [ImportMany(typeof(IServerApiFactory))]
        private IEnumerable<IServerApiFactory> _serverApiFactory;

        public IEnumerable<IServerApiFactory> GetImport()
        {
            return _serverApiFactory;
        }

        public void OnImportsSatisfied()
        {
            _serverApiFactory = _serverApiFactory?.ToList();
        }
    }

    /// <summary>
    /// Collects exports of the first user action log extension contract.
    /// </summary>
    [ImportPartDefinitionType]
    class ServerUserLogExtensionImporter : Welletec.Pilot.Common.Extensions.IPartDefinitionImporterMany<IUserActionLogExtension>
    {
        [ImportMany(typeof(IUserActionLogExtension))]
        private IEnumerable<IUserActionLogExtension> _extensions;

        public IEnumerable<IUserActionLogExtension> GetImport()
        {
            return _extensions;
        }

        public void OnImportsSatisfied()
        {
            _extensions = _extensions?.ToList();
        }
    }

    /// <summary>
    /// Separate from the importer above: a part appears here only if it exports
    /// IUserActionLogExtension2, and a part exporting both contracts appears in both.
    /// </summary>
    [ImportPartDefinitionType]
    class ServerUserLogExtensionImporter2 : Welletec.Pilot.Common.Extensions.IPartDefinitionImporterMany<IUserActionLogExtension2>
    {
        [ImportMany(typeof(IUserActionLogExtension2))]
        private IEnumerable<IUserActionLogExtension2> _extensions;

        public IEnumerable<IUserActionLogExtension2> GetImport()
        {
            return _extensions;
        }

        public void OnImportsSatisfied()
        {
            _extensions = _extensions?.ToList();
        }
    }

    /// <summary>
    /// Collects user action appenders under their own contract, independent of the log extension
    /// importers.
    /// </summary>
    [ImportPartDefinitionType]
    class ServerUserLogAppenderImporter : Welletec.Pilot.Common.Extensions.IPartDefinitionImporterMany<IUserActionAppender>
    {
        [ImportMany(typeof(IUserActionAppender))]
        private IEnumerable<IUserActionAppender> _extensions;

        public IEnumerable<IUserActionAppender> GetImport()
        {
            return _extensions;
        }

        public void OnImportsSatisfied()
        {
            _extensions = _extensions?.ToList();
        }
    }
}
