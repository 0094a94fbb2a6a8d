/*
 * MEF import holders for one value or for many. MEF calls OnImportsSatisfied once their imports
 * are set.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;

namespace Welletec.Pilot.PluginObjects
{
    interface IPartDefinitionImporterMany<T> : IPartImportsSatisfiedNotification
    {
        IEnumerable<T> GetImport();
    }

    interface IPartDefinitionImporter<T> : IPartImportsSatisfiedNotification
    {
        T GetImport();
    }
}
